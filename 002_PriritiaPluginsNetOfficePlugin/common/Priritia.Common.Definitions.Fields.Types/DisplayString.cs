using Priritia.Common.Library.System.Strings;

namespace Priritia.Common.Definitions.Fields.Types
{
    /// <summary>
    /// Location path shown to the user, its parts separated by "\".
    /// </summary>
    public class DisplayString : StringType
    {
        private DisplayString(string str)
            : base(str, true)
        {
        }

        public static DisplayString Wrap(string str)
        {
            return new DisplayString(str);
        }

        /// <summary>
        /// This path with one more part appended.
        /// </summary>
        public DisplayString Combine(string part)
        {
            return new DisplayString(string.IsNullOrEmpty(ToString()) ? part : ToString() + "\\" + part);
        }
    }
}
