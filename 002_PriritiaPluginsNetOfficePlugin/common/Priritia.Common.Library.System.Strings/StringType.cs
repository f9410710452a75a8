/*
 * Wraps a string with value equality, ordinal and case-sensitive or not per instance. Equals,
 * GetHashCode and == all use the same comparer, so values that compare equal also hash alike.
 */
using System;

namespace Priritia.Common.Library.System.Strings
{
    /// <summary>
    /// Immutable, strongly typed string with value equality, so that ids and URIs of different
    /// kinds can't be mixed up. The flag says whether equality is case-sensitive.
    /// </summary>
    public class StringType
    {
        private readonly string m_str;
        private readonly bool m_caseSensitive;

        protected StringType(string str, bool caseSensitive)
        {
            m_str = str;
            m_caseSensitive = caseSensitive;
        }

        private StringComparer Comparer
        {
            get { return m_caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase; }
        }

        public static bool IsNullOrEmpty(StringType value)
        {
            // A wrapper around a null string also counts as empty.
            return (object)value == null || string.IsNullOrEmpty(value.m_str);
        }

        public static bool operator ==(StringType left, StringType right)
        {
            // ReferenceEquals makes null == null true without calling Equals; a null left side
            // otherwise gives false.
            return ReferenceEquals(left, right) || ((object)left != null && left.Equals(right));
        }

        public static bool operator !=(StringType left, StringType right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            var other = obj as StringType;
            // Only the text is compared, so different StringType subclasses with the same text
            // compare equal.
            return (object)other != null && Comparer.Equals(m_str, other.m_str);
        }

        public override int GetHashCode()
        {
            // A null string hashes to 0, which fits two null strings comparing equal.
            return m_str == null ? 0 : Comparer.GetHashCode(m_str);
        }

        public override string ToString()
        {
            return m_str;
        }
    }
}
