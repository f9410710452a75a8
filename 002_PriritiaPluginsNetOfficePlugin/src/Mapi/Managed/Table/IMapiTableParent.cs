/*
 * Receives table changes with the same signature as IMapiTableNotifierCallback.
 */
namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Table
{
    public interface IMapiTableParent
    {
        void OnTableModified(OnTableArgs args);
    }
}
