using System.Collections.Generic;
using System.Linq;

namespace Priritia.Common.Logging
{
    /// <summary>
    /// Key/value diagnostic context attached to exceptions and log lines. Adding an existing key
    /// replaces its value.
    /// </summary>
    public class LoggingProperties : Dictionary<string, object>
    {
        public new void Add(string key, object value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Copies the entries of another list. With replace false, keys already present keep their
        /// value.
        /// </summary>
        public void Add(LoggingProperties properties, bool replace = true)
        {
            foreach (KeyValuePair<string, object> property in properties)
            {
                if (replace || !ContainsKey(property.Key))
                    this[property.Key] = property.Value;
            }
        }

        public override string ToString()
        {
            return string.Join(", ", this.Select(property => property.Key + "=" + property.Value));
        }
    }
}
