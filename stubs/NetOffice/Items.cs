// Stand-in for the NetOffice Outlook object model (Outlook is a host program that can't run here):
// the item classes, their attachments and the recurrence pattern.
using System;
using System.IO;
using System.Linq;
using NetOffice.OutlookApi.Enums;
using NetOffice.OutlookApi.Model;

namespace NetOffice.OutlookApi
{
    /// <summary>
    /// Members common to every item class. Fields are read from the item's data under the
    /// Outlook property name; Parent is the item's folder (null for an item from a .msg file).
    /// </summary>
    public abstract class OutlookItem : COMObject
    {
        internal OutlookItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        protected OutlookItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        internal ItemNode N => (ItemNode)Data;

        public string EntryID => N.Id;

        public object Parent => N.Folder == null ? null : new MAPIFolder(this, N.Folder);

        public _NameSpace Session => new NameSpace(this);

        public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);

        public string MessageClass => N.MessageClass;

        /// <summary>Unset text fields read as empty, as in Outlook.</summary>
        public string Subject => S() ?? string.Empty;

        public string Body => S() ?? string.Empty;

        public string ConversationTopic => S() ?? Subject;

        public string Categories => S() ?? string.Empty;

        /// <summary>The HTML body; without one, Outlook renders the text body as HTML.</summary>
        internal string Html => S("HTMLBody") ?? "<html><body><pre>" + System.Net.WebUtility.HtmlEncode(Body) + "</pre></body></html>";

        public DateTime CreationTime => D();

        public DateTime LastModificationTime => D();

        public OlDownloadState DownloadState => E(OlDownloadState.olFullItem);

        public OlSensitivity Sensitivity => E(OlSensitivity.olNormal);

        public OlImportance Importance => E(OlImportance.olImportanceNormal);

        public string Mileage => S() ?? string.Empty;

        public string BillingInformation => S() ?? string.Empty;

        public string Companies => S() ?? string.Empty;

        /// <summary>The Size field, else the size of the item as a .msg file.</summary>
        public int Size => N["Size"] != null ? I() : MsgFile.ToBytes(N).Length;

        public Attachments Attachments => new Attachments(this);

        /// <summary>Writes the item as a .msg file (the only format here).</summary>
        public void SaveAs(string path, object type = null)
        {
            // The type argument is ignored and a .msg file is always written, whereas in Outlook
            // it chooses the format, such as text, HTML or .msg.
            MsgFile.Save(N, path);
        }

        /// <summary>No inspector window can be shown here.</summary>
        public void Display(object modal = null)
        {
        }

        /// <summary>No printer is reachable here.</summary>
        public void PrintOut()
        {
        }

        /// <summary>Moves the item; it gets a new entry id, as with MAPI.</summary>
        public object Move(MAPIFolder destFldr)
        {
            Box.MoveItem(N, (FolderNode)destFldr.Data);
            return Create(destFldr, N);
        }

        public void Delete()
        {
            Box.DeleteItem(N);
        }

        /// <summary>An unsaved reply or forward of this item.</summary>
        internal ItemNode Respond(string prefix, string messageClass, bool toSender, bool toAll)
        {
            var response = new ItemNode { Id = string.Empty };
            response["class"] = messageClass;
            response["Subject"] = prefix + ConversationTopic;
            response["Body"] = "\r\n\r\n-----Original Message-----\r\n" + Body;
            if (toSender && N.Sender != null)
            {
                var recipient = new Node();
                recipient["name"] = N.Sender["name"];
                recipient["address"] = N.Sender["address"];
                response.Recipients.Add(recipient);
            }
            if (toAll)
            {
                response.Recipients.AddRange(N.Recipients.Where(r => r["type"] != "3"));
            }
            if (!toSender)
            {
                response.Attachments.AddRange(N.Attachments);
            }
            return response;
        }

        /// <summary>The proxy class for an item's message class (a plain COMObject for other classes).</summary>
        internal static COMObject Create(COMObject parentObject, ItemNode node)
        {
            // Journal entries (IPM.Activity), distribution lists (IPM.DistList) and reports
            // (REPORT.*) fall through to a plain COMObject here, whereas Outlook gives them
            // JournalItem, DistListItem and ReportItem objects.
            var kind = node.MessageClass.ToUpperInvariant();
            if (kind.StartsWith("IPM.SCHEDULE.MEETING"))
            {
                return new MeetingItem(parentObject, node);
            }
            if (kind.StartsWith("IPM.APPOINTMENT"))
            {
                return new AppointmentItem(parentObject, node);
            }
            if (kind.StartsWith("IPM.CONTACT"))
            {
                return new ContactItem(parentObject, node);
            }
            if (kind.StartsWith("IPM.TASKREQUEST"))
            {
                return new TaskRequestItem(parentObject, node);
            }
            if (kind.StartsWith("IPM.TASK"))
            {
                return new TaskItem(parentObject, node);
            }
            if (kind.StartsWith("IPM.STICKYNOTE"))
            {
                return new NoteItem(parentObject, node);
            }
            if (kind.StartsWith("IPM.POST"))
            {
                return new PostItem(parentObject, node);
            }
            if (kind == "IPM" || kind.StartsWith("IPM.NOTE"))
            {
                return new MailItem(parentObject, node);
            }
            return new COMObject(parentObject, node);
        }
    }

    /// <summary>A mail message. To, CC and BCC list the recipients' names.</summary>
    public class MailItem : OutlookItem
    {
        internal MailItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public MailItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        public string To => N.Names(1);

        public string CC => N.Names(2);

        public string BCC => N.Names(3);

        public string HTMLBody => Html;

        public OlBodyFormat BodyFormat => E(S("HTMLBody") != null ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain);

        public OlFlagStatus FlagStatus => E(OlFlagStatus.olNoFlag);

        public Recipients Recipients => new Recipients(this);

        public bool Sent => N["Sent"] != null ? B() : N["SentOn"] != null;

        public DateTime SentOn => D();

        public bool Submitted => B();

        public DateTime ReceivedTime => D();

        public MailItem Forward() => new MailItem(this, Respond("FW: ", "IPM.Note", false, false));

        public MailItem Reply() => new MailItem(this, Respond("RE: ", "IPM.Note", true, false));

        public MailItem ReplyAll() => new MailItem(this, Respond("RE: ", "IPM.Note", true, true));
    }

    /// <summary>A meeting request, response or cancellation; AssociatedAppointment names its calendar item.</summary>
    public class MeetingItem : OutlookItem
    {
        internal MeetingItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public MeetingItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        public string SenderName => N.Sender?["name"] ?? string.Empty;

        public OlFlagStatus FlagStatus => E(OlFlagStatus.olNoFlag);

        public Recipients Recipients => new Recipients(this);

        public bool Sent => N["Sent"] != null ? B() : N["SentOn"] != null;

        public DateTime SentOn => D();

        public DateTime ReceivedTime => D();

        public AppointmentItem GetAssociatedAppointment(bool addToCalendar)
        {
            // The addToCalendar argument is ignored: only an appointment already in the mailbox
            // under the AssociatedAppointment entry id is found, else null, whereas Outlook, given
            // true, adds the meeting to the default Calendar folder.
            var appointment = N["AssociatedAppointment"] == null ? null : Box.FindItem(N["AssociatedAppointment"]);
            return appointment == null ? null : new AppointmentItem(this, appointment);
        }

        public MeetingItem Forward() => new MeetingItem(this, Respond("FW: ", N.MessageClass, false, false));

        public MailItem Reply() => new MailItem(this, Respond("RE: ", "IPM.Note", true, false));

        public MailItem ReplyAll() => new MailItem(this, Respond("RE: ", "IPM.Note", true, true));
    }

    /// <summary>An appointment; recipients of type 1/2/3 are the required/optional attendees/resources.</summary>
    public class AppointmentItem : OutlookItem
    {
        internal AppointmentItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public AppointmentItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        public DateTime Start => D();

        public DateTime End => D();

        public string Location => S();

        public bool IsRecurring => N.Recurrence != null;

        public OlRecurrenceState RecurrenceState => E(IsRecurring ? OlRecurrenceState.olApptMaster : OlRecurrenceState.olApptNotRecurring);

        public bool ReminderSet => B();

        public int ReminderMinutesBeforeStart => I();

        public OlBusyStatus BusyStatus => E(OlBusyStatus.olBusy);

        public OlMeetingStatus MeetingStatus => E(OlMeetingStatus.olNonMeeting);

        public OlResponseStatus ResponseStatus => E(OlResponseStatus.olResponseNone);

        public string Organizer => S() ?? N.Sender?["name"];

        public string RequiredAttendees => N.Names(1);

        public string OptionalAttendees => N.Names(2);

        public string Resources => N.Names(3);

        public Recipients Recipients => new Recipients(this);

        /// <summary>
        /// The pattern only reads the appointment's recurrence data, so calling this does not make
        /// a non-recurring appointment recurring, as it does in Outlook.
        /// </summary>
        public RecurrencePattern GetRecurrencePattern() => new RecurrencePattern(this);
    }

    /// <summary>The recurrence of an appointment.</summary>
    public class RecurrencePattern : COMObject
    {
        internal RecurrencePattern(AppointmentItem parentObject)
            : base(parentObject, parentObject.Data)
        {
        }

        public bool NoEndDate => ((ItemNode)Data).Recurrence["end"] == null && ((ItemNode)Data).Recurrence["count"] == null;

        public DateTime PatternStartDate => Mailbox.Date(Data["Start"]).Date;

        /// <summary>The end given, else the day of the last of count occurrences.</summary>
        public DateTime PatternEndDate => ((ItemNode)Data).Recurrence["end"] != null ? Mailbox.Date(((ItemNode)Data).Recurrence["end"]).Date : ((ItemNode)Data).Occurrences().Last().Date;

        /// <summary>The occurrence starting exactly at <paramref name="startDate"/>; fails when there is none.</summary>
        public AppointmentItem GetOccurrence(DateTime startDate)
        {
            var master = (ItemNode)Data;
            if (master.Recurrence == null || !master.Occurrences().TakeWhile(start => start <= startDate).Contains(startDate))
            {
                throw Mailbox.NotFound("Occurrence at " + Mailbox.Text(startDate));
            }
            return new AppointmentItem(this, master.Occurrence(startDate));
        }
    }

    /// <summary>A contact. HomeAddress and BusinessAddress are composed from their parts unless given.</summary>
    public class ContactItem : OutlookItem
    {
        internal ContactItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public ContactItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        public string FirstName => S();

        public string MiddleName => S();

        public string LastName => S();

        public string JobTitle => S();

        public string OfficeLocation => S();

        public string Email1Address => S();

        public string Email2Address => S();

        public string Email3Address => S();

        public string HomeTelephoneNumber => S();

        public string MobileTelephoneNumber => S();

        public string BusinessTelephoneNumber => S();

        public string HomeFaxNumber => S();

        public string BusinessFaxNumber => S();

        public string OtherFaxNumber => S();

        public string BusinessHomePage => S();

        public string WebPage => S();

        public string BusinessAddressStreet => S();

        public string BusinessAddressCity => S();

        public string BusinessAddressState => S();

        public string BusinessAddressPostalCode => S();

        public string BusinessAddressCountry => S();

        public string BusinessAddress => S() ?? Compose("Business");

        public string HomeAddressStreet => S();

        public string HomeAddressCity => S();

        public string HomeAddressState => S();

        public string HomeAddressPostalCode => S();

        public string HomeAddressCountry => S();

        public string HomeAddress => S() ?? Compose("Home");

        private string Compose(string kind)
        {
            var cityLine = string.Join(" ", new[] { "City", "State", "PostalCode" }.Select(p => N[kind + "Address" + p]).Where(v => v != null));
            var lines = new[] { N[kind + "AddressStreet"], cityLine, N[kind + "AddressCountry"] }.Where(v => !string.IsNullOrEmpty(v));
            return string.Join("\r\n", lines);
        }
    }

    /// <summary>A task.</summary>
    public class _TaskItem : OutlookItem
    {
        internal _TaskItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public _TaskItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        public DateTime StartDate => D();

        public DateTime DueDate => D();

        public DateTime DateCompleted => D();

        public DateTime ReminderTime => D();

        public bool ReminderSet => B();

        public bool IsRecurring => B();

        public bool TeamTask => B();

        public int TotalWork => I();

        public int ActualWork => I();

        public int PercentComplete => I();

        public string Owner => S();

        public string Delegator => S();

        public OlTaskStatus Status => E(OlTaskStatus.olTaskNotStarted);

        public OlTaskOwnership Ownership => E(OlTaskOwnership.olNewTask);
    }

    /// <summary>A task.</summary>
    public class TaskItem : _TaskItem
    {
        internal TaskItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public TaskItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }
    }

    /// <summary>A task request, update, acceptance or decline.</summary>
    public class _TaskRequestItem : OutlookItem
    {
        internal _TaskRequestItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public _TaskRequestItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }
    }

    /// <summary>A task request, update, acceptance or decline.</summary>
    public class TaskRequestItem : _TaskRequestItem
    {
        internal TaskRequestItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public TaskRequestItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }
    }

    /// <summary>A post in a folder.</summary>
    public class PostItem : OutlookItem
    {
        internal PostItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public PostItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        public string HTMLBody => Html;

        public MailItem Forward() => new MailItem(this, Respond("FW: ", "IPM.Note", false, false));
    }

    /// <summary>A sticky note.</summary>
    public class NoteItem : OutlookItem
    {
        internal NoteItem(COMObject parentObject, ItemNode node)
            : base(parentObject, node)
        {
        }

        public NoteItem(COMObject replacedObject)
            : base(replacedObject)
        {
        }
    }

    /// <summary>The attachments of an item (1-based).</summary>
    public class Attachments : COMObject
    {
        internal Attachments(OutlookItem parentObject)
            : base(parentObject, parentObject.Data)
        {
        }

        public int Count => ((ItemNode)Data).Attachments.Count;

        public Attachment this[int index] => new Attachment(this, At(((ItemNode)Data).Attachments, index));
    }

    /// <summary>An attachment: a file, or an item that is saved as a .msg file.</summary>
    public class Attachment : COMObject
    {
        internal Attachment(COMObject parentObject, AttachmentNode node)
            : base(parentObject, node)
        {
        }

        public Attachment(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        private AttachmentNode N => (AttachmentNode)Data;

        public OlAttachmentType Type => N.Type;

        public string FileName => N.FileName;

        public string DisplayName => N["name"] ?? (N.Item != null ? N.Item["Subject"] : N.FileName);

        public int Index => N.Owner.Attachments.IndexOf(N) + 1;

        public int Size => (N.Data ?? MsgFile.ToBytes(N.Item)).Length;

        public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);

        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, N.Data ?? MsgFile.ToBytes(N.Item));
        }
    }
}
