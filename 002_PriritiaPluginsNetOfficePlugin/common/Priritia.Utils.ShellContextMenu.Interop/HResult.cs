namespace Priritia.Utils.ShellContextMenu.Interop
{
    /// <summary>
    /// HRESULT values returned by COM methods declared with PreserveSig.
    /// </summary>
    public enum HResult
    {
        Ok = 0
    }
}
