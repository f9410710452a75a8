using System;
using System.IO;
using System.Security.Permissions;
using System.Text;
using Priritia.Common.Definitions.Fields;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Conversion;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Interop.IndexingPlugins;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using TaskStatus = Priritia.Common.Definitions.Fields.Fields.TaskStatus;
using TaskOwnership = Priritia.Common.Definitions.Fields.Fields.TaskOwnership;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
	/// <summary>
	/// Represents a task item.
	/// </summary>
	internal class Task : Item, ITaskSourceItem, IPeriodSourceItem
	{
		/// <summary>
		/// Initializes a new instance of the Task class.
		/// </summary>
		/// <param name="item">The wrapped task item.</param>
		/// <param name="session">Session.</param>
		/// <param name="storeId">Identifier of the task's mail store.</param>
		protected internal Task(NetOffice.COMObject item, Session session, StoreId storeId)
			: base(session, storeId)
		{
			// The wrapper must exist before Period is built, because Period reads the task's
			// dates, reminder and recurrence through it.
			Item = new TaskItemWrapper(item);
			Period = new Period(this, Item);
		}

		#region ITaskSourceItem Members

		/// <summary>
		/// Tasks are shown by their due date; a task with no due date falls back to the base item's
		/// display date. The result is always in UTC.
		/// </summary>
		public override DateTime DisplayDate
		{
			get
			{
				DateTime displayDate;
				try
				{
					// DueDate is read once into a local so the comparison and the conversion use
					// the same value and cost one COM call instead of two.
					DateTime dueDate = Item.DueDate;
					// NullDateTime is the value the mail client returns for an unset date, so it
					// is never converted and never indexed as a real time.
					displayDate = (dueDate != NullDateTime ? dueDate.ToUniversalTime() : base.DisplayDate);
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					// When the handler returns true the original COM exception is rethrown
					// unchanged; otherwise it is wrapped in an OutlookMapiException carrying this
					// item's logging properties.
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}

				return displayDate;
			}
		}

		#endregion

		#region Task specific properties

		/// <summary>
		/// Gets the total amount of work required to complete this task.
		/// </summary>
		public int TotalWork
		{
			get
			{
				try
				{
					return Item.TotalWork;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets the amount of work actually done on this task.
		/// </summary>
		public int ActualWork
		{
			get
			{
				try
				{
					return Item.ActualWork;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets the percent of task completed.
		/// </summary>
		public int PercentComplete
		{
			get
			{
				try
				{
					// The task already gives the percentage (0 to 100).
					return Item.PercentComplete;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets the name of the person who owns the task.
		/// </summary>
		public string Owner
		{
			get
			{
				try
				{
					return Item.Owner;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets the name of the person who assigned the task.
		/// </summary>
		public string Delegator
		{
			get
			{
				try
				{
					return Item.Delegator;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets the due date in UTC, or DateTime.MinValue when the task has no due date.
		/// </summary>
		public virtual DateTime DueDate
		{
			get
			{
				DateTime dueDate;
				try
				{
					// An unset due date becomes DateTime.MinValue, which PushInto uses as the
					// signal to leave the taskduedate property out.
					dueDate = (Item.DueDate != NullDateTime ? Item.DueDate.ToUniversalTime() : DateTime.MinValue);
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}

				return dueDate;
			}
		}

		/// <summary>
		/// Gets the date and time that the task was marked complete.
		/// </summary>
		public virtual DateTime DateCompleted
		{
			get
			{
				DateTime dateCompleted;
				try
				{
					// An unset completion date becomes DateTime.MinValue, so tasks that were never
					// completed get no taskcompletiondate property.
					dateCompleted = (Item.DateCompleted != NullDateTime ? Item.DateCompleted.ToUniversalTime() : DateTime.MinValue);
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}

				return dateCompleted;
			}
		}

		/// <summary>
		/// Gets a value that indicates if the task is a team task.
		/// </summary>
		public bool TeamTask
		{
			get
			{
				try
				{
					return Item.TeamTask;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets a value that indicates the current state of the task.
		/// </summary>
		public TaskStatus Status
		{
			get
			{
				try
				{
					// Each client status maps one to one onto the search platform's TaskStatus;
					// any other value is reported as invalid instead of being indexed under a
					// guessed status.
					switch (Item.Status)
					{
						case OlTaskStatus.olTaskNotStarted: return TaskStatus.NotStarted;
						case OlTaskStatus.olTaskInProgress: return TaskStatus.InProgress;
						case OlTaskStatus.olTaskComplete: return TaskStatus.Completed;
						case OlTaskStatus.olTaskWaiting: return TaskStatus.Waiting;
						case OlTaskStatus.olTaskDeferred: return TaskStatus.Deferred;
						// This OutlookMapiException is not a COMException, so the catch below lets
						// it pass to the caller unchanged.
						default: throw new Types.Exceptions.OutlookMapiException().Describe("Invalid task status.", "Status", Item.Status, true);
					}
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets a value that indicates the ownership of the task.
		/// </summary>
		public TaskOwnership Ownership
		{
			get
			{
				try
				{
					// olNewTask is indexed as Assigned; any value outside the three known
					// ownerships is reported as invalid.
					switch (Item.Ownership)
					{
						case OlTaskOwnership.olNewTask: return TaskOwnership.Assigned;
						case OlTaskOwnership.olDelegatedTask: return TaskOwnership.Delegated;
						case OlTaskOwnership.olOwnTask: return TaskOwnership.Own;
						default: throw new Types.Exceptions.OutlookMapiException().Describe("Invalid task ownership.", "Ownership", Item.Ownership, true);
					}
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets the period of the task.
		/// </summary>
		public Period Period { get; private set; }

		/// <summary>
		/// Gets the wrapped task.
		/// </summary>
		protected internal TaskItemWrapper Item { get; private set; }

		/// <summary>
		/// The base Item reads its common fields through this wrapper, so it must return the same
		/// object that this class casts to _TaskItem.
		/// </summary>
		protected override Item.IItemWrapper ItemWrapper
		{
			get { return Item; }
		}

		#endregion

		#region MailItem methods

		/// <summary>
		/// Prints out the task.
		/// </summary>
		public override void PrintOut()
		{
			try
			{
				Item.PrintOut();
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
				throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
			}
		}

		/// <summary>
		/// Displays the task.
		/// </summary>
		/// <param name="modal">Whether the window is modal.</param>
		public override void Display(object modal)
		{
			try
			{
				Item.Display(modal);
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
				throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
			}
		}

		#endregion

		#region Item methods

		/// <summary>
		/// Gets a stream for the unconverted content (document text and tags) of the item. 
		/// The caller should dispose this stream once it is not used anymore.
		/// </summary>
		/// <returns>Stream to the unconverted contents(document text and tags) of the item.</returns>
		public override Stream ContentStream()
		{
			// Build file name.
			string fileName = Path.GetTempFileName();
			try
			{
				Item.SaveAs(fileName);
			}
			catch
			{
				File.Delete(fileName);
				throw;
			}
			// The stream owns the temporary file written by SaveAs; the caller disposes the stream
			// when done with it.
			return new TempFileStream(fileName);
		}

		/// <summary>
		/// Adds properties to the specified output property list.
		/// </summary>
		/// <param name="outputProperties">Destination property list.</param>
		/// <param name="extractionElseSource">If true perform extraction else perform source indexing.</param>
		public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
		{
			// Common item properties and the period's properties are added first, whatever the
			// mode; the task-specific ones below are added only during extraction.
			base.PushInto(outputProperties, extractionElseSource);

			Period.PushInto(outputProperties, extractionElseSource);

			try
			{
				if (extractionElseSource)
				{
					// Task specific properties.
                    outputProperties.SafeAddProperty("tasktotalwork", () => TotalWork, () => LoggingProperties);
                    outputProperties.SafeAddProperty("taskactualwork", () => ActualWork, () => LoggingProperties);
                    outputProperties.SafeAddProperty("taskpercentcomplete", () => PercentComplete, () => LoggingProperties);
                    outputProperties.SafeAddProperty("taskowner", () => Owner, () => LoggingProperties);
                    outputProperties.SafeAddProperty("taskdelegator", () => Delegator, () => LoggingProperties);
                    // The last delegate is a condition: the property is added only when the task
                    // has a due date.
                    outputProperties.SafeAddProperty("taskduedate", () => DueDate, () => LoggingProperties, () => (DueDate != DateTime.MinValue));
                    outputProperties.SafeAddProperty("taskcompletiondate", () => DateCompleted, () => LoggingProperties, () => (DateCompleted != DateTime.MinValue));
                    // taskisteam is added as true only for team tasks and is left out otherwise,
                    // never stored as false.
                    outputProperties.SafeAddProperty("taskisteam", () => true, () => LoggingProperties, () => TeamTask);
                    // Status and ownership are stored as the integer value of the search
                    // platform's enums, not the client's enum values.
                    outputProperties.SafeAddProperty("taskstatus", () => (int)Status, () => LoggingProperties);
                    outputProperties.SafeAddProperty("taskownership", () => (int)Ownership, () => LoggingProperties);
				}
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
				// Here a COM failure is logged instead of thrown, so the item is still indexed
				// with whatever properties were added before the failure.
				e.Handle(Logger.Level.Error, "Failed to add some properties.", LoggingProperties);
			}
		}

		/// <summary>
		/// Deduces information about the indexable items from the item and its attachment(s).
		/// </summary>
		/// <param name="documentInfo">Object in which the item information is returned.</param>
		public override void PushInto(IDocumentInfo documentInfo)
		{
			base.PushInto(documentInfo);

			try
			{
				// A recurring task marks its sub-documents as volatile, because its occurrences
				// can change without the item itself being replaced.
				documentInfo.VolatileSubDocuments = Period.IsRecurring;
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
				throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
			}
		}

		/// <summary>
		/// Adds output content of one of the specified types for each embedded item.
		/// </summary>
		/// <param name="outputContentStream">Destination output content stream.</param>
		/// <param name="outputType">One output content requested (if unknown type is requested, then provide one). Can be one of the item's content types or OutlookPlugin.OutputContentTypes.TextHtml. If null, then ParseContentTypes should be used to get the type desired.</param>
		public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
		{
			// Plain text is written as UTF-16 and HTML as UTF-8; every other content type is
			// handled by the base item.
			if (outputType == OutlookPlugin.OutputContentTypes.TextPlain)
			{
				// Disposing the writer also closes outputContentStream, so nothing can be written
				// to it after this block.
				using (var sw = new StreamWriter(outputContentStream, Encoding.Unicode))
				{
					sw.Write(Item.Body);
				}
			}
			else if (outputType == OutlookPlugin.OutputContentTypes.TextHtml)
			{
				using (var sw = new StreamWriter(outputContentStream, Encoding.UTF8))
				{
					// The plain-text body is converted to HTML; the task's own formatted body is
					// not used.
					sw.Write(Item.Body.ToHtml());
				}
			}
			else
			{
				base.PushInto(outputContentStream, outputType);
			}
		}

		/// <summary>
		/// Gets the attachments on this item.
		/// </summary>
		/// <returns>A wrapper around the item's Attachment collection object.</returns>
		protected internal override Attachments GetAttachments()
		{
			try
			{
				return new Attachments(Item.Attachments, this);
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
				throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
			}
		}

		/// <summary>
		/// Gets the attachment with the specified identifier from the item.
		/// </summary>
		/// <param name="attachmentId">Attachment identifier.</param>
		protected override NetOffice.OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId)
		{
			try
			{
				// The attachment identifier's Index is passed straight to the client's Attachments
				// collection.
				return Item.Attachments[attachmentId.Index];
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
				throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
			}
		}

		#endregion

		/// <summary>
		/// Exposes the task item through the period and item interfaces; the task's start date and
		/// due date serve as the period's start and end.
		/// </summary>
		public class TaskItemWrapper : TaskItem, Period.IPeriodWrapper, Item.IItemWrapper
		{
			public TaskItemWrapper(object item): base((NetOffice.COMObject)item)
			{}

			public DateTime Start
			{
				get { return StartDate; }
			}

			public DateTime End
			{
				// End is the raw due date, without the NullDateTime check or the UTC conversion
				// that DueDate applies.
				get { return DueDate; }
			}

			/// <summary>
			/// Explicit implementations forward to the members of the same name that the wrapper
			/// inherits from TaskItem.
			/// </summary>
			DateTime Period.IPeriodWrapper.ReminderTime
			{
				get { return ReminderTime; }
			}

			bool Period.IPeriodWrapper.ReminderSet
			{
				get { return ReminderSet; }
			}

			string Period.IPeriodWrapper.Mileage
			{
				get { return Mileage; }
			}

			string Period.IPeriodWrapper.BillingInformation
			{
				get { return BillingInformation; }
			}

			string Period.IPeriodWrapper.Companies
			{
				get { return Companies; }
			}

			bool Period.IPeriodWrapper.IsRecurring
			{
				get { return IsRecurring; }
			}

			string IItemWrapper.EntryID
			{
				get { return EntryID; }
			}

			object IItemWrapper.Parent
			{
				get { return Parent; }
			}

			string IItemWrapper.Subject
			{
				get { return Subject; }
			}

			PropertyAccessor IItemWrapper.PropertyAccessor
			{
				get { return PropertyAccessor; }
			}

			NetOffice.OutlookApi._NameSpace IItemWrapper.Session
			{
				get { return Session; }
			}

			DateTime IItemWrapper.LastModificationTime
			{
				get { return LastModificationTime; }
			}

			DateTime IItemWrapper.CreationTime
			{
				get { return CreationTime; }
			}

			string IItemWrapper.MessageClass
			{
				get { return MessageClass; }
			}

			OlDownloadState IItemWrapper.DownloadState
			{
				get { return DownloadState; }
			}

			int IItemWrapper.Size
			{
				get { return Size; }
			}

			string IItemWrapper.Categories
			{
				get { return Categories; }
			}

			OlSensitivity IItemWrapper.Sensitivity
			{
				get { return Sensitivity; }
			}

			OlImportance IItemWrapper.Importance
			{
				get { return Importance; }
			}
		}
	}
}
