/*
 * Exposes the sender, recipients, flag, conversation topic, account address, body and attachments
 * of an Outlook item through an abstract wrapper that each subclass supplies, and pushes them into
 * a property list or a content stream. Recipient fields arrive as display-name strings separated
 * by "; ". GetRecipientsWithAddressString matches those names against the item's Recipients
 * collection, and GetAddressFromRecipient turns each match into "Name <address>". Almost every COM
 * access uses one error pattern: the COMException goes to MapiExceptionHandler.Handle first, and
 * the result decides whether it is rethrown or wrapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Priritia.Common.Definitions.Fields;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Conversion;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    /// <summary>
    /// Subclasses must provide EnvelopeWrapper, SubmitDate and DeliveryDate; every property here
    /// reads through EnvelopeWrapper, so it must be usable before any of them is called.
    /// </summary>
    internal abstract class Envelope : Item
    {
        #region Interfaces (1) 

        /// <summary>
        /// The COM-facing surface read by Envelope; To, CC and BCC are expected as display names
        /// joined by "; ", which is the separator GetRecipientsWithAddressString splits on.
        /// </summary>
        public interface IEnvelopeWrapper : IItemWrapper
        {
            #region Properties (8) 

            string To { get; }
            string CC { get; }
            string BCC { get; }
            NetOffice.OutlookApi.Enums.OlFlagStatus FlagStatus { get; }
            string ConversationTopic { get; }
            string Body { get; }
            NetOffice.OutlookApi.Attachments Attachments { get; }
            NetOffice.OutlookApi.Recipients Recipients { get; }

            #endregion Properties 
        }

        #endregion Interfaces 

        #region Constructors (1) 

        protected Envelope(Session session, StoreId storeId) : base(session, storeId)
        {
        }

        #endregion Constructors 

        #region Properties (7) 

        /// <summary>
        /// Returns the Sender member's Address as-is, with no "Name &lt;address&gt;" formatting,
        /// unlike To, ToCc and ToBcc.
        /// </summary>
        public virtual string From
        {
            get
            {
                try
                {
                    return Sender.Address;
                }
				catch(System.Runtime.InteropServices.COMException e)
				{
					// If the handler returns true the original COMException is rethrown with its
					// stack intact; otherwise it is replaced by an OutlookMapiException described
					// with the logging properties, and the other accessors repeat this pattern.
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
            }
        }

        public virtual string To
        {
            get
            {
                try {
                    // Rewrites the display-name list so each name that matches a Recipient object
                    // becomes "Name <address>"; names that do not match stay unchanged.
                    return GetRecipientsWithAddressString(EnvelopeWrapper.To);
                }
				catch(System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
            }
        }
        public virtual string ToCc
        {
            get
            {
                try
                {
                    return GetRecipientsWithAddressString(EnvelopeWrapper.CC);
                }
				catch(System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
            }
        }
        public virtual string ToBcc
        {
            get
            {
                try
                {
                    return GetRecipientsWithAddressString(EnvelopeWrapper.BCC);
                }
				catch(System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
            }
        }

        /// <summary>
        /// PushInto uses this value to pick between the "sentmail" and "receivedmail" property
        /// names.
        /// </summary>
        public virtual bool IsCurrentUser
        {
            get
            {
                try
                {
                    return Sender.IsCurrentUser;
                }
				catch(System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
            }
        }
        /// <summary>
        /// Returns true unless a subclass overrides it; PushInto emits it as "ismessage".
        /// </summary>
        public virtual bool IsMessage
        {
            get
            {
                try
                {
                    return true;
                }
				catch(System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
            }
        }
        public virtual Fields.EmailFlag Flag
        {
            get
            {
                try {
                    // Maps the three known Outlook flag states; any other status value falls to
                    // default and reports None.
                    switch (EnvelopeWrapper.FlagStatus) {
                    case NetOffice.OutlookApi.Enums.OlFlagStatus.olNoFlag:      
                        return Fields.EmailFlag.None;

                    case NetOffice.OutlookApi.Enums.OlFlagStatus.olFlagComplete:       
                        return Fields.EmailFlag.Complete;

                    case NetOffice.OutlookApi.Enums.OlFlagStatus.olFlagMarked:       
                        return Fields.EmailFlag.Mark;

                    default:
                        return Fields.EmailFlag.None;
                    }
                }
				catch(System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
            }
        }

        /// <summary>
        /// Resolution order: the session's current user's SMTP address, then the Exchange primary
        /// SMTP address, then the entry's own address, and finally this item's Address.
        /// </summary>
        public virtual string AccountEmail
        {
            get
            {
				NetOffice.OutlookApi.Recipient currentUser = null;
                NetOffice.OutlookApi._NameSpace oSession = null;
				try
                {
               // A COMException while reaching the session or current user is not fatal unless the
               // handler asks for a rethrow; currentUser stays null and the code falls through to
               // this.Address.
               try
						{
							oSession = EnvelopeWrapper.Session;
							currentUser = oSession.CurrentUser;
						}
						catch(System.Runtime.InteropServices.COMException e)
						{
							if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
							currentUser = null;
						}

                    if (currentUser != null) {
                        using (var addressEntry = currentUser.AddressEntry) {
                            // Address entries whose type is not "EX" already carry a usable
                            // address, so the current user's Address is returned directly.
                            if (addressEntry.Type != "EX") {
                                return currentUser.Address;
                            }
                            try {
                                // For Exchange entries the primary SMTP address is preferred; if
                                // GetExchangeUser yields null, control leaves both using blocks
                                // and reaches the this.Address fallback.
                                using (var exchangeUser = addressEntry.GetExchangeUser()) {
                                    if (exchangeUser != null) {
                                        return exchangeUser.PrimarySmtpAddress;
                                    }
                                }
                            }
							catch(System.Runtime.InteropServices.COMException e)
							{
								if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
                                // Falls back to the entry's own address when the Exchange lookup
                                // throws and the handler does not ask for a rethrow.
                                return addressEntry.Address;
                            }
                        }
                    }

                    return this.Address;
                }
				catch(System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
				finally
				{
					// Runs on every path, including the early returns inside the using blocks, so
					// the current-user and session COM wrappers are always disposed; addressEntry
					// is disposed by its own using.
					if (currentUser != null) currentUser.Dispose();
					if (oSession != null) oSession.Dispose();
				}
            }
        }

        public virtual string Thread
        {
            get
            {
                try
                {
                    // Reports the conversation topic as the thread value.
                    return EnvelopeWrapper.ConversationTopic;
                }
				catch(System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
            }
        }

        #endregion Properties 

        #region Methods (5) 

        /// <summary>
        /// Supplied by each subclass; all To/CC/BCC, flag, topic, body and attachment reads go
        /// through it.
        /// </summary>
        protected abstract IEnvelopeWrapper EnvelopeWrapper { get; }


        // Public Methods (3) 

        public abstract DateTime SubmitDate { get; }
        public abstract DateTime DeliveryDate { get; }
        /// <summary>
        /// Base properties are added first; Appointments add nothing more, Meetings skip from/to,
        /// and only extraction mode adds the remaining fields.
        /// </summary>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource) {
            base.PushInto(outputProperties, extractionElseSource);
            try {
                if (this is Appointment) {
                    return;
                }
                if (!(this is Meeting)) {
                    // Values are passed as lambdas so each getter runs inside SafeAddProperty
                    // rather than here.
                    outputProperties.SafeAddProperty("from", () => From, () => LoggingProperties);
                    outputProperties.SafeAddProperty("to", () => To, () => LoggingProperties);
                }
                if (extractionElseSource) {
                    outputProperties.SafeAddProperty("tocc", () => ToCc, () => LoggingProperties);
                    outputProperties.SafeAddProperty("tobcc", () => ToBcc, () => LoggingProperties);
                    outputProperties.SafeAddProperty("thread", () => Thread, () => LoggingProperties);
                    outputProperties.SafeAddProperty("ismessage", () => IsMessage, () => LoggingProperties);
                    // The flag is emitted as the integer value of EmailFlag.
                    outputProperties.SafeAddProperty("flag", () => (int)Flag, () => LoggingProperties);
                    // The extra predicate is false when the date equals DateTime.MinValue, which
                    // the subclasses' dates are compared against here.
                    outputProperties.SafeAddProperty("datesent", () => SubmitDate, () => LoggingProperties, () => SubmitDate != DateTime.MinValue);
                    outputProperties.SafeAddProperty("datereceived", () => DeliveryDate, () => LoggingProperties, () => DeliveryDate != DateTime.MinValue);
                    // IsCurrentUser is evaluated eagerly here to choose the property name, so a
                    // COMException from it reaches this method's catch; properties added before
                    // that point remain in the list.
                    outputProperties.SafeAddProperty(IsCurrentUser ? "sentmail" : "receivedmail", () => true, () => LoggingProperties);
                    outputProperties.SafeAddProperty("accountemail", () => AccountEmail, () => LoggingProperties);
                }
            }
			catch(System.Runtime.InteropServices.COMException e)
			{
				if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
				// Unless the handler asks for a rethrow, a COM failure during population is only
				// logged as a warning and the partially filled list is kept.
				e.Handle(Priritia.Common.Logging.Logger.Level.Warning, "Failed to add some properties.", LoggingProperties);
			}
        }

        /// <summary>
        /// Plain text is written in UTF-16 (Encoding.Unicode), HTML is the body converted by ToHtml
        /// and written in UTF-8, and any other type is handled by the base class.
        /// </summary>
        public override void PushInto(Stream outputContentStream, Priritia.Common.Definitions.SearchPlatform.DocumentContentType outputType) {
            if (outputType == OutlookPlugin.OutputContentTypes.TextPlain) {
                // Disposing the StreamWriter also closes outputContentStream by default, so the
                // caller cannot write to it afterwards.
                using (var outputContentWriter = new StreamWriter(outputContentStream, Encoding.Unicode)) {
                    outputContentWriter.Write(EnvelopeWrapper.Body);
                }
                return;
            }
            if (outputType == OutlookPlugin.OutputContentTypes.TextHtml) {
                using (var outputContentWriter = new StreamWriter(outputContentStream, Encoding.UTF8)) {
                    outputContentWriter.Write(EnvelopeWrapper.Body.ToHtml());
                }
                return;
            }
            base.PushInto(outputContentStream, outputType);
        }
        // Protected Methods (2) 

        protected internal override Attachments GetAttachments()
        {
            try
            {
                // Wraps the COM attachment collection with this envelope as its owner.
                return new Attachments(EnvelopeWrapper.Attachments, this);
            }
			catch(System.Runtime.InteropServices.COMException e)
			{
				if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
				throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
			}
        }

        protected override NetOffice.OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId)
        {
            try
            {
                // attachmentId.Index is passed to the COM indexer unchanged, so it must already
                // use the collection's own numbering.
                return EnvelopeWrapper.Attachments[attachmentId.Index];
            }
			catch(System.Runtime.InteropServices.COMException e)
			{
				if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
				throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
			}
        }

        // Private Methods (2) 
        /// <summary>
        /// Retrieves all recipients for a given string and returns the names of recipients followed by their e-mail addresses.
        /// </summary>
        /// <param name="recipientsString">The recipients.</param>
        /// <returns>Recipients followed by their address strings</returns>
        private string GetRecipientsWithAddressString(string recipientsString)
        {
            // Null or empty input is returned unchanged, without touching the Recipients
            // collection.
            if (string.IsNullOrEmpty(recipientsString))
            {
                return recipientsString;
            }
            using (var recipientsObject = EnvelopeWrapper.Recipients)
            {
                // With no recipient objects there is nothing to resolve, so the raw display string
                // is returned.
                if (recipientsObject == null || recipientsObject.Count == 0)
                    return recipientsString;
                // Construct a map of recipients where the key is the recipient's name as seen by Outlook, and the value is the object representing
                // the recipient.
                var recipientObjects = new Dictionary<string, NetOffice.OutlookApi.Recipient>();
                // The COM collection is 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= recipientsObject.Count; i++)
                {
                    try {
                        var recipient = recipientsObject[i];

                        // When names repeat, the first recipient wins; a recipient that throws is
                        // skipped, and its name later passes through unresolved.
                        if (!recipientObjects.ContainsKey(recipient.Name))
                            recipientObjects.Add(recipient.Name, recipient);
                    }
					catch(System.Runtime.InteropServices.COMException)
					{
					}
                }

                // The split is on "; " exactly, so "A;B" stays one entry, while empty pieces are
                // dropped; for example "A; B", with only A matched, becomes "A <a-address>; B".
                var recipientsArray = recipientsString.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries);
                var recipientStrings = recipientsArray.Select(recipientName =>
                    recipientObjects.ContainsKey(recipientName) ? GetAddressFromRecipient(recipientObjects[recipientName]) : recipientName);

                // Entries are joined again with the same "; " separator, so the output keeps the
                // order of the input string.
                return string.Join("; ", recipientStrings);
            }
        }

        /// <summary>
        /// Returns "Name &lt;address&gt;" when an address is found, otherwise just the entry's
        /// Name.
        /// </summary>
        private string GetAddressFromRecipient(NetOffice.OutlookApi.Recipient recipient) {   
            using (var addressEntry = recipient.AddressEntry) {
                string address = null;
                // Entries that are not "EX" already hold their internet address.
                if (addressEntry.Type != "EX") {
                    address = addressEntry.Address;
                    return !string.IsNullOrEmpty(address) ? string.Format("{0} <{1}>", addressEntry.Name, address) : addressEntry.Name;
                }
                try
                {
                    // For Exchange entries the primary SMTP address is tried first; a null
                    // Exchange user or a COM failure leaves address null.
                    using (var exchangeUser = addressEntry.GetExchangeUser())
                    {
                        if (exchangeUser != null)
                        {
                            address = exchangeUser.PrimarySmtpAddress;
                        }
                    }
                }
				catch(System.Runtime.InteropServices.COMException)
				{
                    // if we can't get the primary address, we will use the address gotten from this addressEntry
                }

                // Falls back to the entry's own Address only when the Exchange lookup produced
                // nothing.
                if (string.IsNullOrEmpty(address))
                {
                    try {
                        address = addressEntry.Address;
                    }
					catch(System.Runtime.InteropServices.COMException)
					{
						// not great because it will return simply the name instead of name <email>
					}
                }

                // Empty or missing addresses yield the bare name, so callers cannot rely on the
                // angle-bracket form being present.
                return !string.IsNullOrEmpty(address) ? string.Format("{0} <{1}>", addressEntry.Name, address) : addressEntry.Name; 
            }
        }

        #endregion Methods 
    }
}
