using System;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
	/// <summary>Class designating an item uri.</summary>
	public class ItemUri : FolderUri, IDocumentUri
	{
		#region Properties

		/// <summary>
		/// The same id is also passed to the base as the uri's item id.
		/// </summary>
		public ItemId ItemId { get; private set; }

		#endregion

		#region Constructor and disposal

		/// <summary>Copy ctor overload taking an item uri.</summary>
		/// <param name="itemUri">The uri to copy.</param>
		public ItemUri(ItemUri itemUri)
			: base(itemUri.StoreId, itemUri.FolderIds, itemUri.ItemId)
		{
			// No sub document id is passed on, so copying an attachment or occurrence uri gives a
			// plain item uri.
			ItemId = itemUri.ItemId;
		}

		/// <summary>Copy ctor overload taking a folder uri.</summary>
		/// <param name="folderUri">The uri to copy.</param>
		/// <param name="itemId">The item id to use.</param>
		public ItemUri(FolderUri folderUri, ItemId itemId)
			: base(folderUri.StoreId, folderUri.FolderIds, itemId)
		{
			ItemId = itemId;
		}

		/// <summary>Instantiate a new item uri.</summary>
		/// <param name="itemId">The item id.</param>
		/// <param name="storeId">The store id containing the item.</param>
		/// <param name="folderId">The folder id containing the item.</param>
		/// <param name="subDocumentId">The optional sub document id, null otherwise.</param>
		public ItemUri(StoreId storeId, FolderId folderId, ItemId itemId, SubDocumentId subDocumentId = null)
			: base(storeId, folderId, itemId, subDocumentId)
		{
			ItemId = itemId;
		}

		/// <summary>
		///     Instantiate a new item uri.
		/// </summary>
		/// <param name="itemId">The item id.</param>
		/// <param name="storeId">The store id containing the item.</param>
		/// <param name="folderIds">The folder ids containing the item.</param>
		/// <param name="subDocumentId">The optional sub document id, null otherwise.</param>
		public ItemUri(StoreId storeId, FolderId[] folderIds, ItemId itemId, SubDocumentId subDocumentId = null)
			: base(storeId, folderIds, itemId, subDocumentId)
		{
			ItemId = itemId;
		}

		#endregion

		#region Debug

		/// <summary>
		/// Extends the folder path with the item's display name, for example
		/// "Mailbox\Inbox\Quarterly report".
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

					// The item is looked up from the whole uri. If it cannot be found, the result
					// is "Error" and nothing is cached.
					using (var item = session.GetItem(this))
					{
						debugUri += "\\" + item.DisplayName;
					}

					return (m_debugUri = debugUri);
				}
				catch (Exception)
				{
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
				// Added after the base entries, so the log shows the store, the folder path and
				// then the item.
				loggingProperties.Add("ItemId", ItemId);
				return loggingProperties;
			}
		}

		#endregion

		#region Parsing

		/// <summary>Parses a generic uri into an outlook uri, which might have sub-classed the original.</summary>
		/// <param name="uri">The uri to parse.</param>
		/// <param name="throwOnError">Whether to throw an exception on errors.</param>
		/// <returns>The item uri.</returns>
		public new static ItemUri Parse(SysUri uri, bool throwOnError = true)
		{
			var outlookUri = OutlookUri.Parse(uri);
			// AttachmentUri and AppointmentOccurrenceUri derive from ItemUri, so they also pass
			// this cast.
			var itemUri = outlookUri as ItemUri;
			if (itemUri != null)
				return itemUri;

			if (throwOnError)
			{
				throw new OutlookInvalidUriException("Could not parse item URI.")
					.Describe(outlookUri.LoggingProperties);
			}

			// Reached only when throwOnError is false.
			return null;
		}

		#endregion

		#region Attachments

		/// <summary>Creates an attachment uri, linked to the item.</summary>
		/// <param name="attachmentId">The attachment id.</param>
		/// <returns>The attachment uri.</returns>
		public AttachmentUri Join(AttachmentId attachmentId)
		{
			// The attachment uri keeps this item's store, folder path and item id.
			return new AttachmentUri(this, attachmentId);
		}

		#endregion
	}
}
