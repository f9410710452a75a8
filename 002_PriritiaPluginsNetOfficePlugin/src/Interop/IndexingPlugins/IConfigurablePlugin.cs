/*
 * COM interface, called through IUnknown, through which a plugin receives its configuration as an
 * IPropertyList interface pointer in SetConfig.
 */
namespace Interop.IndexingPlugins
{
    using Interop.GalvoviaShared;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("31402B11-8FB4-4B0E-8AC9-FA734FADB760"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConfigurablePlugin
    {
        void SetConfig([In, MarshalAs(UnmanagedType.Interface)] IPropertyList PluginConfig);
    }
}
