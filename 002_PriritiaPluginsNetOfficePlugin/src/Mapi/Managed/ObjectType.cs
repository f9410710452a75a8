/*
 * Object type codes: folders are 3 and messages are 5.
 */
namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    public enum ObjectType : uint
    {
        MapiFolder = 3,
        MapiMessage = 5
    }
}
