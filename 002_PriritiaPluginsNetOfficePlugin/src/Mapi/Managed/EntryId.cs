using System;
using System.Linq;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Binary MAPI entry id. Its text is the upper-case hex form Outlook uses for EntryID and
    /// StoreID, so it can be compared with them.
    /// </summary>
    public class EntryId
    {
        public EntryId(byte[] bytes)
        {
            Bytes = bytes;
        }

        /// <summary>
        /// The raw entry id.
        /// </summary>
        public byte[] Bytes { get; private set; }

        public override string ToString()
        {
            return BitConverter.ToString(Bytes).Replace("-", string.Empty);
        }

        public override bool Equals(object obj)
        {
            var entryId = obj as EntryId;
            return entryId != null && Bytes.SequenceEqual(entryId.Bytes);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
