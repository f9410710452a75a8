using System;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
	/// <summary>Classed designating an attachement uri.</summary>
	public class AttachmentUri : ItemUri, ISubDocumentUri
	{
		#region Properties

		/// <summary>
		/// The same id is also passed to the base as the uri's sub document id.
		/// </summary>
		public AttachmentId AttachmentId { get; private set; }

		#endregion

		#region Constructor and disposal

		/// <summary>Instantiate a new attachement uri based on a source item uri.</summary>
		/// <param name="itemUri">The source item uri.</param>
		/// <param name="attachmentId">The attachment id to use.</param>
		public AttachmentUri(ItemUri itemUri, AttachmentId attachmentId)
			: base(itemUri.StoreId, itemUri.FolderIds, itemUri.ItemId, attachmentId)
		{
			// Any sub document id already on itemUri is replaced by this attachment id.
			AttachmentId = attachmentId;
		}

		/// <summary>Instantiate a new attachment uri.</summary>
		/// <param name="attachmentId">The attachment id.</param>
		/// <param name="itemId">The item id.</param>
		/// <param name="storeId">The store id containing the item.</param>
		/// <param name="folderIds">The folder ids containing the item.</param>
		public AttachmentUri(StoreId storeId, FolderId[] folderIds, ItemId itemId, AttachmentId attachmentId)
			: base(storeId, folderIds, itemId, attachmentId)
		{
			AttachmentId = attachmentId;
		}

		#endregion

		#region Debug

		/// <summary>
		/// Appends the attachment's file name after "|", for example "Mailbox\Inbox\Quarterly
		/// report|figures.xlsx".
		/// </summary>
		public override string DebugUri
		{
			get
			{
				if (m_debugUri != null)
					return m_debugUri;

				var session = Session.GetSession(Session.CreationOption.DoNotCreate, null);
				if (session == null)
					return "No session";

				try
				{
					var debugUri = String.Empty;

					using (var store = session.GetStoreFromId(StoreId))
					{
						if (store != null)
							debugUri = store.DisplayLocation;
					}

					foreach (var folderId in FolderIds)
					{
						using (var folder = session.GetFolderFromId(folderId, StoreId))
						{
							debugUri += "\\" + folder.DisplayName;
						}
					}

					using (var item = session.GetItem(this))
					{
						debugUri += "\\" + item.DisplayName;

						// The attachment is read through the open item, so it must be looked up
						// inside the item's using block.
						using (var attachment = item.GetAttachment(AttachmentId))
						{
							debugUri += "|" + attachment.Filename;
						}
					}

					return (m_debugUri = debugUri);
				}
				catch (Exception)
				{
					// If the item or the attachment cannot be found, the result is "Error" and
					// nothing is cached.
					return "Error";
				}
				finally
				{
					session.Dispose();
				}
			}
		}

		#endregion

		#region Logging properties

		public override LoggingProperties LoggingProperties
		{
			get
			{
				var loggingProperties = base.LoggingProperties;
				loggingProperties.Add("AttachmentId", AttachmentId);
				return loggingProperties;
			}
		}

		#endregion

		#region Parsing

		/// <summary>Parses a generic uri into an attachment uri.</summary>
		/// <param name="uri">The uri to parse.</param>
		/// <param name="throwOnError">Whether to throw an exception on errors.</param>
		/// <returns>The attachment uri.</returns>
		public new static AttachmentUri Parse(SysUri uri, bool throwOnError = true)
		{
			var outlookUri = OutlookUri.Parse(uri);
			// Only an attachment uri passes. A plain item uri or an occurrence uri does not.
			var attachmentUri = outlookUri as AttachmentUri;
			if (attachmentUri != null)
				return attachmentUri;

			if (throwOnError)
			{
				throw new OutlookInvalidUriException("Could not parse attachment URI.")
					.Describe(outlookUri.LoggingProperties);
			}

			return null;
		}

		#endregion
	}
}
