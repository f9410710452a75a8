using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Interop.GalvoviaShared;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Logging;
using Priritia.Plugins.CommonPlugin.Exceptions;

namespace Priritia.Common.Library.COM
{
    /// <summary>
    /// Plug-in side of a host property list.
    /// </summary>
    public class PropertyList
    {
        public PropertyList(IPropertyList inner)
        {
            Inner = inner;
        }

        /// <summary>
        /// The host's list the properties are added to.
        /// </summary>
        public IPropertyList Inner { get; }

        /// <summary>
        /// Adds a property unless the condition is false or the value is null. Both are evaluated
        /// here, so a failing getter costs only its own property: the failure is logged with the
        /// context and the call returns. COM errors and offline errors are left to the caller.
        /// Typed strings are added as text and string lists as string arrays.
        /// </summary>
        public void SafeAddProperty<T>(string name, Func<T> value, Func<LoggingProperties> context, Func<bool> condition = null)
        {
            try
            {
                if (condition != null && !condition())
                    return;

                object result = value();
                if (result is StringType)
                    result = result.ToString();
                else if (result is IEnumerable<string>)
                    result = ((IEnumerable<string>)result).ToArray();

                if (result != null)
                    Inner.Add(name, result);
            }
            catch (global::System.Exception e) when (!(e is COMException) && !(e is PluginOfflineException))
            {
                e.Describe("Property", name).Handle(Logger.Level.Warn, "Failed to add a property.", context());
            }
        }
    }
}
