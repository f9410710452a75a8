namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    /// <summary>
    /// Marks the items the calendar source indexes: appointments.
    /// </summary>
    public interface IAppointmentSourceItem
    {
    }
}
