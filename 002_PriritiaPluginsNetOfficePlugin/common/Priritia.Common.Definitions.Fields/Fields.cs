namespace Priritia.Common.Definitions.Fields
{
    /// <summary>
    /// Field values shared by the platform; they are indexed as their integer values.
    /// </summary>
    public static class Fields
    {
        /// <summary>
        /// Role of a folder in its store.
        /// </summary>
        public enum EmailFolderType
        {
            Undefined,
            Normal,
            Inbox,
            Outbox,
            SentMail,
            DeletedItems,
            Draft,
            Calendar,
            Contacts,
            Tasks,
            Notes,
            Journal
        }

        /// <summary>
        /// Kind of items a folder holds. Mbox and Inbox name mail folders, Calendar names
        /// appointment folders.
        /// </summary>
        public enum MapiFolderType
        {
            Unknown,
            Mail,
            Mbox = Mail,
            Inbox = Mail,
            Appointment,
            Calendar = Appointment,
            Contact,
            Task,
            Note,
            Journal
        }

        /// <summary>
        /// Follow-up flag of a message.
        /// </summary>
        public enum EmailFlag
        {
            None,
            Mark,
            Complete
        }

        /// <summary>
        /// Subject area of a source.
        /// </summary>
        public enum Topic
        {
            Messaging,
            AddressBook,
            Calendar,
            Tasks,
            StickyNote
        }

        /// <summary>
        /// Free/busy state of a period.
        /// </summary>
        public enum PeriodBusyStatus
        {
            Free,
            Tentative,
            Busy,
            OutOfOffice
        }

        /// <summary>
        /// State of a meeting and of the user's response.
        /// </summary>
        public enum MeetingStatus
        {
            NoStatus,
            Organized,
            Accepted,
            Declined,
            Tentative,
            Cancelled
        }

        /// <summary>
        /// Colour label of an appointment; other labels are carried as their integer value.
        /// </summary>
        public enum MeetingLabel
        {
            None
        }

        /// <summary>
        /// Progress of a task.
        /// </summary>
        public enum TaskStatus
        {
            NotStarted,
            InProgress,
            Completed,
            Waiting,
            Deferred
        }

        /// <summary>
        /// Who owns a task.
        /// </summary>
        public enum TaskOwnership
        {
            Own,
            Assigned,
            Delegated
        }
    }
}
