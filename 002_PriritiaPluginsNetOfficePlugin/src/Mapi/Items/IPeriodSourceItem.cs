/*
 * Declares a single read-only member for items that can supply a Period.
 */
namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
	public interface IPeriodSourceItem
	{
		Period Period { get; }
	}
}
