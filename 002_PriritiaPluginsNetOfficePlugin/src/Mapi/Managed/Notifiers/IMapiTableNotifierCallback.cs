/*
 * Receives table-change notices as OnTableArgs through its single method.
 */
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Table;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers
{
    public interface IMapiTableNotifierCallback
    {
        void OnTableModified(OnTableArgs args);
    }
}
