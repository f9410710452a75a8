using Priritia.Common.Definitions.Uri;
using Priritia.Common.Logging;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Sources
{
    /// <summary>
    /// Interface for a sub source
    /// </summary>
	public interface ISubSource
	{
        /// <summary>
        /// Logger.
        /// </summary>
        LoggingProperties LoggingProperties
        {
            // Read-only logging settings for this sub source.
            get;
        }

        /// <summary>
        /// Get the SourceName
        /// </summary>
        ISubSourceId SourceName
        {
            // Read-only identifier of this sub source.
            get;
        }
    }
}
