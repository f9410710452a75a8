using System;
using System.Runtime.InteropServices;
using Priritia.Common.Library;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Types;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using NetOffice;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    /// <summary>
    /// Mapi period properties (start, end, reminder and billing) of an item.
    /// </summary>
    public class Period
    {

        #region Constructors / Destructor

        /// <summary>
        /// Constructs a Mapi Period.
        /// </summary>
        /// <param name="item">The Mapi Item.</param>
        protected internal Period(Item item, IPeriodWrapper periodWrapper)
        {
            // Item is used only to build logging details; all period values are read through the
            // wrapper.
            Item = item;
            PeriodWrapper = periodWrapper;
        }

        #endregion

        #region Interface

        /// <summary>
        /// Gets the item recurence.
        /// </summary>
        public virtual bool IsRecurring
        {
            get
            {
                try
                {
                    return PeriodWrapper.IsRecurring;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Returns the item start  date.
        /// </summary>
        public virtual DateTime StartDate
        {
            get
            {
                try
                {
                    // NullDateTime marks "no start" and maps to MinValue, which PushInto treats as
                    // absent. Any other value is converted to UTC.
                    return PeriodWrapper.Start != Item.NullDateTime ? PeriodWrapper.Start.ToUniversalTime() : DateTime.MinValue;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Returns the item end date.
        /// </summary>
        public virtual DateTime EndDate
        {
            get
            {
                try
                {
                    // The same rule as StartDate applies: NullDateTime becomes MinValue, and
                    // anything else becomes UTC.
                    return PeriodWrapper.End != Item.NullDateTime ? PeriodWrapper.End.ToUniversalTime() : DateTime.MinValue;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Returns the item reminder date.
        /// </summary>
        public virtual DateTime ReminderDate
        {
            get
            {
                try
                {
                    // ReminderSet is checked first, so a stale reminder time on an item without a
                    // reminder is never reported.
                    if (!PeriodWrapper.ReminderSet)
                    {
                        return DateTime.MinValue;
                    }
                    // For appointments, ReminderTime is Start minus the reminder minutes, so it is
                    // NullDateTime only when no reminder is set.
                    return PeriodWrapper.ReminderTime != Item.NullDateTime ? PeriodWrapper.ReminderTime.ToUniversalTime() : DateTime.MinValue;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// The indicated distance of the task. 
        /// The indicated Distance has no units of measurement and is typically 
        /// specified by text, such as "1633 miles." The indicated Distance is 
        /// informational only; it does not indicate a reimbursable amount.
        /// </summary>
        public virtual string Mileage
        {
            get
            {
                try
                {
                    return PeriodWrapper.Mileage;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// The billing information for the associated with the Outlook item.
        /// The content of this information is arbitrary and may be used for client-specific tracking purposes.
        /// </summary>
        public virtual string BillingInformation
        {
            get
            {
                try
                {
                    return PeriodWrapper.BillingInformation;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Returns a list of contacts that are related to this journal entry. 
        /// This information is stored in the Outlook object model in the Contacts property of the JournalItem.
        /// Supported only for Calendar journal types.
        /// </summary>
        public String Companies
        {
            get
            {
                try
                {
                    return PeriodWrapper.Companies;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }
        #endregion Interface

        #region Private properties

        /// <summary>
        /// Returns the logging properties.
        /// Use this to help debug issues in the logging.
        /// </summary>
        public LoggingProperties LoggingProperties
        {
            get
            {
                // This getter must never fail, because it is called from inside exception
                // handlers. Each lookup below is therefore guarded on its own.
                var logProps = new LoggingProperties();

                Folder folder = null;
                Mapi.Sources.Store store = null;

                try
                {
                    // Items that have no parent folder, or do not implement it, just contribute no
                    // folder details.
                    folder = Item.ParentFolder;
                }
                catch (COMException)
                {
                    // Not an error
                }
                catch (OutlookMapiException) 
                {
                    // Mask ParentFolder is not implemented
                }

                try
                {
                    // A store that cannot be reached is skipped, so a missing store does not hide
                    // the original error.
                    store = Item.Store;
                }
                catch (COMException)
                {
                }

                if (folder != null)
                {
                    logProps.Add(folder.LoggingProperties);
                }

                if (store != null)
                {
                    logProps.Add(store.LoggingProperties);
                }

                // "Item" is set to "Unknown" only when neither folder nor store gave any details,
                // so the log entry is never empty.
                if (logProps.Count == 0)
                {
                    logProps.Add("Item", "Unknown");
                }

                // The runtime type name is always added, which tells apart the item kinds that
                // share this class.
                logProps.Add("Type", GetType().Name);

                return logProps;
            }
        }


        /// <summary>
        /// Gets the Mapi Item.
        /// </summary>
        private Item Item { get; set; }

        /// <summary>
        /// Gets the item wrapper.
        /// </summary>
        private IPeriodWrapper PeriodWrapper { get; set; }

        #endregion Private properties

        #region File search implementation

        /// <summary>
        /// Pushes the wanted properties into the document info.
        /// </summary>
        /// <param name="outputProperties">The property list where the properties will be pushed into.</param>
        /// <param name="extractionElseSource">True if 'documentInfo' is for extraction, false for source.</param>
        public void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            try
            {
                // Period properties are only pushed for extraction; for source, nothing is added.
                if (extractionElseSource)
                {
                    // The last lambda is a condition: dates equal to MinValue (no value) are left
                    // out rather than indexed as year 1.
                    outputProperties.SafeAddProperty("periodenddate", () => EndDate, () => LoggingProperties, () => EndDate != DateTime.MinValue);
                    outputProperties.SafeAddProperty("periodstartdate", () => StartDate, () => LoggingProperties, () => StartDate != DateTime.MinValue);
                    outputProperties.SafeAddProperty("periodreminderdate", () => ReminderDate, () => LoggingProperties, () => ReminderDate != DateTime.MinValue);
                    // The recurring flag is only added when the item recurs, and then always with
                    // the value true; non-recurring items carry no such property.
                    outputProperties.SafeAddProperty("periodisrecurring", () => true, () => LoggingProperties, () => IsRecurring);
                    // The billing fields have no condition, so they are added even when empty.
                    outputProperties.SafeAddProperty("billingmileage", () => Mileage, () => LoggingProperties);
                    outputProperties.SafeAddProperty("billinginformation", () => BillingInformation, () => LoggingProperties);
                    outputProperties.SafeAddProperty("billingcompany", () => Companies, () => LoggingProperties);
                }
            }
            catch (COMException e)
            {
                // Properties added before a COM error stay in the list. After a non-rethrown
                // error, the remaining ones are skipped and the failure is logged at debug level.
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }

                // Known issues can be ignored.
                e.Handle(Logger.Level.Debug, "Failed to add some properties.", LoggingProperties);
            }
        }

        /// <summary>
        /// Pushes the document info (source) into the search engine document info.
        /// </summary>
        /// <param name="outputContentStream">The output content where the conten will be pushed into.</param>
        /// <param name="outputType">The output content type.</param>
        public void PushInto(System.IO.Stream outputContentStream, DocumentContentType outputType)
        {
            // Period has no raw content of its own, so every output type is rejected.
            throw new NotSupportedException().Describe("Unknown output content type.", "type", outputType);
        }

        #endregion SourceItemEnvelope wrapper interface

        #region Item wrapper interface

        /// <summary>
        /// Mapi Period wrapper.
        /// </summary>
        public interface IPeriodWrapper : Item.IItemWrapper, IDisposable
        {
            #region IPeriodWrapper properties

            /// <summary>
            /// Gets the reminder time of the item.
            /// </summary>
            DateTime ReminderTime
            {
                get;
            }

            /// <summary>
            /// gets the item reminder
            /// </summary>
            bool ReminderSet
            {
                get;
            }

            /// <summary>
            /// The indicated distance of the task. 
            /// The indicated Distance has no units of measurement and is typically 
            /// specified by text, such as "1633 miles." The indicated Distance is 
            /// informational only; it does not indicate a reimbursable amount.
            /// </summary>
            string Mileage
            {
                get;
            }

            /// <summary>
            /// The billing information for the associated with the Outlook item.
            /// The content of this information is arbitrary and may be used for client-specific tracking purposes.
            /// </summary>
            string BillingInformation
            {
                get;
            }

            /// <summary>
            /// Returns a list of contacts that are related to this journal entry. 
            /// This information is stored in the Outlook object model in the Contacts property of the JournalItem.
            /// Supported only for Calendar journal types.
            /// </summary>
            String Companies
            {
                get;
            }

            /// <summary>
            /// Gets or sets the start date.
            /// </summary>
            DateTime Start
            {
                get;
            }

            /// <summary>
            /// Gets or sets the end date.
            /// </summary>
            DateTime End
            {
                get;
            }

            /// <summary>
            /// Gets or sets a boolean specifying whether the item is marked as recurring
            /// </summary>
            bool IsRecurring
            {
                get;
            }
            #endregion IPeriodWrapper properties
        }
        #endregion Item wrapper interface
    }
}
