/*
 * Bit values for which element data to provide. 1, 2 and 4 are separate bits, so PROVIDE_CONTENT |
 * PROVIDE_PROPERTIES gives 3.
 */
namespace Interop.IndexingPlugins
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("F5A85764-3211-4ECD-A8D6-D791181F7BAB")]
    public enum ElementDataFlags
    {
        PROVIDE_NONE = 0,
        PROVIDE_CONTENT = 1,
        PROVIDE_PROPERTIES = 2,
        PROVIDE_INFO = 4
    }
}
