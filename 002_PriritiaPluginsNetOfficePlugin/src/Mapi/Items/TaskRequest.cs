using System;
using System.IO;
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

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
	/// <summary>
	/// Represents a task request item.
	/// </summary>
	internal class TaskRequest : Envelope, IMailSourceItem
	{
		/// <summary>
		/// Initializes a new instance of the TaskRequest class.
		/// </summary>
		/// <param name="item">The wrapped task request item.</param>
		/// <param name="session">Session.</param>
		/// <param name="storeId">Identifier of the task request's mail store.</param>
		protected internal TaskRequest(NetOffice.COMObject item, Session session, StoreId storeId)
			: base(session, storeId)
		{
			// The one wrapper serves as both the item wrapper and the envelope wrapper for the
			// base classes.
			Item = new TaskRequestItemWrapper(item);
		}

		#region Task specific properties

		/// <summary>
		/// Gets the submit date, which is not available for task requests.
		/// </summary>
		public override DateTime SubmitDate
		{
			get
			{
				try
				{
                    // A task request has no submit date, so DateTime.MinValue is always returned
                    // in its place.
                    return DateTime.MinValue;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets the delivery date, which is not available for task requests.
		/// </summary>
		public override DateTime DeliveryDate
		{
			get
			{
				try
				{
					// A task request has no delivery date, so DateTime.MinValue is always returned
					// in its place.
					return DateTime.MinValue;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					if (MapiExceptionHandler.Handle(e, null, LoggingProperties)) throw;
					throw new Types.Exceptions.OutlookMapiException(e).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets the wrapped task request.
		/// </summary>
		protected internal TaskRequestItemWrapper Item { get; private set; }

		/// <summary>
		/// The base Item and Envelope read their fields through these two properties, and both
		/// return the same wrapper.
		/// </summary>
		protected override Item.IItemWrapper ItemWrapper
		{
			get { return Item; }
		}

		protected override Envelope.IEnvelopeWrapper EnvelopeWrapper
		{
			get { return Item; }
		}

		#endregion

		#region MailItem methods

		/// <summary>
		/// Prints out the task request.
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
		/// Displays the task request.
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

		/// <summary>
		/// Moves the task request.
		/// </summary>
		/// <param name="destFldr">Destination folder.</param>
		/// <returns>Moved task request.</returns>
		public override object Move(Mapi.Sources.Folder destFldr)
		{
			try
			{
				// The move is done by the client in the target store folder, and the item the
				// client returns is passed back to the caller.
				return Item.Move(destFldr.MapiFolder);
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
			// Task requests add no properties of their own; everything comes from the envelope.
			base.PushInto(outputProperties, extractionElseSource);
		}

		/// <summary>
		/// Deduces information about the indexable items from the item and its attachment(s).
		/// </summary>
		/// <param name="documentInfo">Object in which the item information is returned.</param>
		public override void PushInto(IDocumentInfo documentInfo)
		{
			base.PushInto(documentInfo);
		}

		/// <summary>
		/// Adds output content of one of the specified types for each embedded item.
		/// </summary>
		/// <param name="outputContentStream">Destination output content stream.</param>
		/// <param name="outputType">One output content requested (if unknown type is requested, then provide one). Can be one of the item's content types or OutlookPlugin.OutputContentTypes.TextHtml. If null, then ParseContentTypes should be used to get the type desired.</param>
		public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
		{
			// Task requests have no content handling of their own, so every output type goes to
			// the envelope's handling.
			base.PushInto(outputContentStream, outputType);
		}

		#endregion

		/// <summary>
		/// Fills the envelope interface for a task request. Fields the request does not provide get
		/// fixed empty values.
		/// </summary>
		public class TaskRequestItemWrapper : TaskRequestItem, Envelope.IEnvelopeWrapper, Item.IItemWrapper
		{
			public TaskRequestItemWrapper(object item): base((NetOffice.COMObject)item)
			{}

			public string To
			{
				// To, CC and BCC are always empty strings, and FlagStatus is always olNoFlag.
				get { return string.Empty; }
			}

			public string CC
			{
				get { return string.Empty; }
			}

			public string BCC
			{
				get { return string.Empty;}
			}

			public OlFlagStatus FlagStatus
			{
				get { return OlFlagStatus.olNoFlag; }
			}
			
			public Recipients Recipients
			{
				// Recipients is always null, so any code reading it through the envelope must
				// handle null.
				get { return null; }
			}

			/// <summary>
			/// The remaining members forward explicitly to the members that the wrapper inherits
			/// from TaskRequestItem.
			/// </summary>
			string Envelope.IEnvelopeWrapper.ConversationTopic
			{
				get { return ConversationTopic; }
			}

			string Envelope.IEnvelopeWrapper.Body
			{
				get { return Body; }
			}

			NetOffice.OutlookApi.Attachments Envelope.IEnvelopeWrapper.Attachments
			{
				get { return Attachments; }
			}

			string Item.IItemWrapper.EntryID
			{
				get { return EntryID; }
			}

			object Item.IItemWrapper.Parent
			{
				get { return Parent; }
			}

			string Item.IItemWrapper.Subject
			{
				get { return Subject; }
			}

			PropertyAccessor Item.IItemWrapper.PropertyAccessor
			{
				get { return PropertyAccessor; }
			}

			_NameSpace Item.IItemWrapper.Session
			{
				get { return Session; }
			}

			DateTime Item.IItemWrapper.LastModificationTime
			{
				get { return LastModificationTime; }
			}

			DateTime Item.IItemWrapper.CreationTime
			{
				get { return CreationTime; }
			}

			string Item.IItemWrapper.MessageClass
			{
				get { return MessageClass; }
			}

			OlDownloadState Item.IItemWrapper.DownloadState
			{
				get { return DownloadState; }
			}

			int Item.IItemWrapper.Size
			{
				get { return Size; }
			}

			string Item.IItemWrapper.Categories
			{
				get { return Categories; }
			}

			OlSensitivity Item.IItemWrapper.Sensitivity
			{
				get { return Sensitivity; }
			}

			OlImportance Item.IItemWrapper.Importance
			{
				get { return Importance; }
			}
		}
	}
}
