/*
 * Extraction options as separate bits, so both together give 3; zero, meaning no option, has no
 * named member.
 */
namespace Interop.IndexingPlugins
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("581A8AEC-F412-4876-B8DD-2DC72DEC282F")]
    public enum ExtractionFlags
    {
        EXTRACT_SUB_DOCUMENTS = 1,
        EXTRACT_KEEP_FORMATING = 2
    }
}
