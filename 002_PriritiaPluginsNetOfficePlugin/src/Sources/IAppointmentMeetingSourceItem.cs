using Priritia.Plugins.NetOfficePlugin.Mapi.Items;

namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    /// <summary>
    /// Interface for appointments and meetings.
    /// </summary>
    public interface IAppointmentMeetingSourceItem
    {
        /// <summary>
        /// Get the calendar.
        /// </summary>
        Calendar Calendar { get; }
    }
}
