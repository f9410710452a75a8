using System.Collections;
using System.Linq;
using Priritia.Common.Logging;

namespace Priritia.Common.Library.Exception
{
    /// <summary>
    /// Adds diagnostic context to an exception, kept as text in its Data, and logs it. Every method
    /// returns the exception it is called on, so calls chain and "throw e.Describe(...)" compiles.
    /// A description is appended to the "Description" entry; requireLog writes the exception to
    /// the debug log at once.
    /// </summary>
    public static class ExceptionExtension
    {
        private const string DescriptionKey = "Description";
        private static readonly Logger Log = LoggingFactory.GetLogger();

        public static T Describe<T>(this T exception, LoggingProperties properties, bool requireLog = false)
            where T : global::System.Exception
        {
            return Add(exception, null, properties, requireLog);
        }

        public static T Describe<T>(this T exception, string description, LoggingProperties properties, bool requireLog = false)
            where T : global::System.Exception
        {
            return Add(exception, description, properties, requireLog);
        }

        /// <summary>
        /// The value is generic so that (key, string, bool) binds here rather than to the
        /// (description, key, value) overload.
        /// </summary>
        public static T Describe<T, TValue>(this T exception, string key, TValue value, bool requireLog = false)
            where T : global::System.Exception
        {
            return Add(exception, null, new LoggingProperties { { key, value } }, requireLog);
        }

        public static T Describe<T>(this T exception, string description, string key, object value, bool requireLog = false)
            where T : global::System.Exception
        {
            return Add(exception, description, new LoggingProperties { { key, value } }, requireLog);
        }

        /// <summary>
        /// Adds the properties to the exception and logs the message with the exception at the
        /// given level.
        /// </summary>
        public static T Handle<T>(this T exception, Logger.Level level, string message = null, LoggingProperties properties = null)
            where T : global::System.Exception
        {
            Add(exception, null, properties, false);
            Log.Log(level, Format(message, exception));
            return exception;
        }

        private static T Add<T>(T exception, string description, LoggingProperties properties, bool requireLog)
            where T : global::System.Exception
        {
            IDictionary data = exception.Data;
            if (description != null)
                data[DescriptionKey] = data.Contains(DescriptionKey) ? data[DescriptionKey] + " " + description : description;

            if (properties != null)
            {
                foreach (var property in properties)
                    data[property.Key] = property.Value?.ToString();
            }

            if (requireLog)
                Log.Log(Logger.Level.Debug, Format(description, exception));

            return exception;
        }

        private static string Format(string message, global::System.Exception exception)
        {
            string data = string.Join(", ", exception.Data.Keys.Cast<object>().Select(key => key + "=" + exception.Data[key]));
            return string.Format("{0}{1}: {2} [{3}]", message == null ? null : message + " ", exception.GetType().Name, exception.Message, data);
        }
    }
}
