using System.Runtime.InteropServices;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Managed copy of one SPropValue, taken by the type in its property tag, so it stays valid
    /// once the native buffer is freed.
    /// </summary>
    public class MapiProp : IPropValue
    {
        private readonly object m_value;

        internal MapiProp(SPropValue propValue)
        {
            Tag = propValue.UlPropTag;
            switch ((PropTag) (propValue.UlPropTag & 0xFFFF))
            {
                case PropTag.PtUnicode: m_value = Marshal.PtrToStringUni(propValue.Value.LpszW); break;
                case PropTag.PtString8: m_value = Marshal.PtrToStringAnsi(propValue.Value.LpszA); break;
                case PropTag.PtBinary: m_value = propValue.Value.Bin.AsBytes; break;
                case PropTag.PtBoolean: m_value = propValue.Value.B != 0; break;
                case PropTag.PtLong: m_value = propValue.Value.L; break;
                case PropTag.PtI8: m_value = propValue.Value.Li; break;
            }
        }

        /// <summary>
        /// The property tag.
        /// </summary>
        public uint Tag { get; private set; }

        public string AsString => m_value as string ?? m_value?.ToString();

        public byte[] AsBinary => m_value as byte[];

        public bool AsBool => m_value is bool value && value;
    }
}
