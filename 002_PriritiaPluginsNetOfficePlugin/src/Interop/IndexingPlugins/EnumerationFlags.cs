namespace Interop.IndexingPlugins
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("B8BC0F6C-B38F-4BD7-812B-737862EBC03F"), TypeIdentifier("F47B32CC-F12D-4B55-8694-5C246F9C5EF2", "Interop.IndexingPlugins.EnumerationFlags")]
    public enum EnumerationFlags
    {
        /// <summary>
        /// Sequential values 0, 1, 2, not bits. ENUM_SOURCES|ENUM_DOCUMENTS gives 3, which is no
        /// member.
        /// </summary>
        ENUM_NONE,
        ENUM_SOURCES,
        ENUM_DOCUMENTS
    }
}
