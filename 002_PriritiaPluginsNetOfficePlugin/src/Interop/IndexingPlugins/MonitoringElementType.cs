/*
 * Implicit values: source is 0 and document is 1. This tells monitor callbacks what a URI names.
 */
namespace Interop.IndexingPlugins
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("52DEB971-EB2B-4AAE-9C8E-9F4FFA170D0F")]
    public enum MonitoringElementType
    {
        ELEMENT_TYPE_SOURCE,
        ELEMENT_TYPE_DOCUMENT
    }
}
