using Priritia.Utils;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Interface to ease use of heterogeneous collections of SPropValue (and subclasses),
    /// as well as to get the underlying object value (and not the SPropValue abstraction layer) when desired.
    /// </summary>
    public interface IPropValue
    {
        /// <summary>
        /// Value formatted as string.
        /// </summary>
        string AsString { get; }

        /// <summary>
        /// Value as a binary array.
        /// </summary>
        byte[] AsBinary { get; }

        /// <summary>
        /// Value as a boolean.
        /// </summary>
        bool AsBool { get; }

        
    }
}
