/*
 * Implicit values 0, 1 and 2 by declaration order, so these are distinct choices, not combinable
 * bits.
 */
namespace Interop.IndexingPlugins
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("B8BC0F6C-B38F-4BD7-812B-737862EBC03F")]
    public enum EnumerationFlags
    {
        ENUM_NONE,
        ENUM_SOURCES,
        ENUM_DOCUMENTS
    }
}
