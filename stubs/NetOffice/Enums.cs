// Stand-in for the NetOffice Outlook object model (Outlook is a host program that can't run here):
// the Outlook enumerations the plug-in uses, with Outlook's values.
namespace NetOffice.OutlookApi.Enums
{
    public enum OlDownloadState { olHeaderOnly = 0, olFullItem = 1 }

    public enum OlSensitivity { olNormal = 0, olPersonal = 1, olPrivate = 2, olConfidential = 3 }

    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }

    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public enum OlFlagStatus { olNoFlag = 0, olFlagComplete = 1, olFlagMarked = 2 }

    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }

    public enum OlExchangeStoreType
    {
        olPrimaryExchangeMailbox = 0, olExchangeMailbox = 1, olExchangePublicFolder = 2, olNotExchange = 3,
        olAdditionalExchangeMailbox = 4
    }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9,
        olFolderContacts = 10, olFolderJournal = 11, olFolderNotes = 12, olFolderTasks = 13, olFolderDrafts = 16,
        olPublicFoldersAllPublicFolders = 18, olFolderConflicts = 19, olFolderSyncIssues = 20, olFolderLocalFailures = 21,
        olFolderServerFailures = 22, olFolderJunk = 23, olFolderRssFeeds = 25, olFolderToDo = 28, olFolderManagedEmail = 29,
        olFolderSuggestedContacts = 30
    }

    /// <summary>
    /// This stub's OlItemType stops at olPostItem; Outlook's enumeration also has
    /// olDistributionListItem = 7.
    /// </summary>
    public enum OlItemType
    {
        olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olJournalItem = 4, olNoteItem = 5,
        olPostItem = 6
    }

    public enum OlBusyStatus { olFree = 0, olTentative = 1, olBusy = 2, olOutOfOffice = 3, olWorkingElsewhere = 4 }

    public enum OlMeetingStatus
    {
        olNonMeeting = 0, olMeeting = 1, olMeetingReceived = 3, olMeetingCanceled = 5, olMeetingReceivedAndCanceled = 7
    }

    public enum OlResponseStatus
    {
        olResponseNone = 0, olResponseOrganized = 1, olResponseTentative = 2, olResponseAccepted = 3,
        olResponseDeclined = 4, olResponseNotResponded = 5
    }

    public enum OlTaskStatus { olTaskNotStarted = 0, olTaskInProgress = 1, olTaskComplete = 2, olTaskWaiting = 3, olTaskDeferred = 4 }

    public enum OlTaskOwnership { olNewTask = 0, olDelegatedTask = 1, olOwnTask = 2 }

    public enum OlRecurrenceState { olApptNotRecurring = 0, olApptMaster = 1, olApptOccurrence = 2, olApptException = 3 }

    /// <summary>
    /// This stub has only six of Outlook's members; Outlook also defines
    /// olExchangeOrganizationAddressEntry = 4, olOutlookContactAddressEntry = 10,
    /// olOutlookDistributionListAddressEntry = 11, olLdapAddressEntry = 20 and olOtherAddressEntry
    /// = 40.
    /// </summary>
    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0, olExchangeDistributionListAddressEntry = 1, olExchangePublicFolderAddressEntry = 2,
        olExchangeAgentAddressEntry = 3, olExchangeRemoteUserAddressEntry = 5, olSmtpAddressEntry = 30
    }
}
