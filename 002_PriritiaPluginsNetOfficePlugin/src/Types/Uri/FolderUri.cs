using System;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
	/// <summary>A uri to designate a folder.</summary>
	public class FolderUri : StoreUri, ISubSourceUri
	{
		#region Properties

		/// <summary>
		/// Path of folder ids from the top of the store down to this folder. The deepest folder is
		/// last.
		/// </summary>
		public FolderId[] FolderIds { get; private set; }

		public FolderId FolderId
		{
			// The last path entry. On an empty path, such as the one Parent returns for a
			// top-level folder, this throws IndexOutOfRangeException.
			get { return FolderIds[FolderIds.Length - 1]; }
		}

		#endregion

		#region Constructor and disposal

		/// <summary>Instantiate a new folder uri.</summary>
		/// <param name="folderId">The folder id.</param>
		/// <param name="storeId">The store id containing the folder.</param>
		/// <param name="itemId">The uri's user id, if any.</param>
		/// <param name="subDocumentId">The uri's sub document id, if any.</param>
		public FolderUri(StoreId storeId, FolderId folderId, ItemId itemId = null, SubDocumentId subDocumentId = null) :
			this(storeId, new[] { folderId }, itemId, subDocumentId) { }

		/// <summary> Instantiate a new folder uri.</summary>
		/// <param name="folderIds">The folder ids.</param>
		/// <param name="storeId">The store id containing the folder.</param>
		/// <param name="itemId">The uri's user id, if any.</param>
		/// <param name="subDocumentId">The uri's sub document id, if any.</param>
		public FolderUri(StoreId storeId, FolderId[] folderIds, ItemId itemId = null,
			SubDocumentId subDocumentId = null)
			: base(storeId, folderIds, itemId, subDocumentId)
		{
			// The caller's array is stored as it is, so changing it later also changes this uri's
			// path.
			FolderIds = folderIds;
		}

		/// <summary>Copy ctor overload taking a folder id.</summary>
		/// <param name="folderUri">The folder uri to copy.</param>
		/// <param name="folderId">The folder id to use.</param>
		public FolderUri(FolderUri folderUri, FolderId folderId)
			: this(folderUri.StoreId, folderId) { }

		/// <summary>Copy ctor overload taking folder ids.</summary>
		/// <param name="folderUri">The folder uri to copy.</param>
		/// <param name="folderIds">The folder ids to use.</param>
		public FolderUri(FolderUri folderUri, FolderId[] folderIds)
			: this(folderUri.StoreId, folderIds) { }

		/// <summary>Copy ctor overload taking a base class uri.</summary>
		/// <param name="folderUri">The folder ur to copy.</param>
		public FolderUri(FolderUri folderUri)
			: base(folderUri.StoreId, folderUri.FolderIds)
		{
			// The copy shares the source's folder id array. Item and sub document ids are not
			// carried over.
			FolderIds = folderUri.FolderIds;
		}

		#endregion

		#region Debug

		/// <summary>
		/// Builds a path such as "Mailbox\Inbox\Projects" from the store location and each folder's
		/// display name. Only a successful result is cached, so "No session" and "Error" are worked
		/// out again on the next read.
		/// </summary>
		public override string DebugUri
		{
			get
			{
				if (m_debugUri != null)
					return m_debugUri;

				// DoNotCreate keeps a diagnostic read from starting a session. With no session,
				// the text "No session" is returned instead.
				var session = Session.GetSession(Session.CreationOption.DoNotCreate, null);
				if (session == null)
					return "No session";

				try
				{
					var debugUri = String.Empty;

					using (var store = session.GetStoreFromId(StoreId))
					{
						// With no store found, the prefix stays empty and the path starts with
						// "\".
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

					return (m_debugUri = debugUri);
				}
				catch (Exception)
				{
					// Any failure while reading names becomes "Error", so this property never
					// throws to logging code.
					return "Error";
				}
				finally
				{
					// Runs on every exit once a session was obtained, both on success and on
					// "Error".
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
				// The whole folder id array is logged under the "FolderId" key.
				loggingProperties.Add("FolderId", FolderIds);
				return loggingProperties;
			}
		}

		#endregion

		#region Parsing

		/// <summary>Parses a generic uri into an outlook uri, which might have sub-classed the original.</summary>
		/// <param name="uri">The uri to parse.</param>
		/// <param name="throwOnError">Whether to throw an exception on errors.</param>
		/// <returns>The folder uri.</returns>
		public new static FolderUri Parse(SysUri uri, bool throwOnError = true)
		{
			var outlookUri = OutlookUri.Parse(uri);
			// OutlookUri.Parse may return a derived type such as ItemUri or AttachmentUri. These
			// also pass this cast.
			var folderUri = outlookUri as FolderUri;
			if (folderUri != null)
				return folderUri;

			if (throwOnError)
			{
				throw new OutlookInvalidUriException("Could not parse folder URI.")
					.Describe(outlookUri.LoggingProperties);
			}

			// Reached only when throwOnError is false.
			return null;
		}

		#endregion

		#region Hierarchy

		/// <summary>Return a folder uri of the current uri's parent.</summary>
		/// <returns>The new folder uri.</returns>
		public FolderUri Parent()
		{
			// A top-level folder's parent is an empty path.
			if (FolderIds.Length <= 1)
				return new FolderUri(this, new FolderId[0]);

			var folderIds = new FolderId[FolderIds.Length - 1];
			for (var i = 0; i < FolderIds.Length - 1; i++)
				folderIds[i] = FolderIds[i];
			// For example, [A, B, C] becomes [A, B]. Only the store and folders are kept.
			return new FolderUri(this, folderIds);
		}

		/// <summary>Return a folder uri of the folder with the specified folder id.</summary>
		/// <param name="folderId">The folder id to use.</param>
		/// <returns>The new folder uri.</returns>
		public FolderUri Join(FolderId folderId)
		{
			var folderIds = new FolderId[FolderIds.Length + 1];
			for (var i = 0; i < FolderIds.Length; i++)
				folderIds[i] = FolderIds[i];
			// For example, [A, B] joined with C gives [A, B, C].
			folderIds[FolderIds.Length] = folderId;
			return new FolderUri(this, folderIds);
		}


		/// <summary>Return an item uri of the item with the specified item id.</summary>
		/// <param name="itemId">The item id to use.</param>
		/// <returns>The new item uri.</returns>
		public ItemUri Join(ItemId itemId)
		{
			// The item uri keeps this uri's store and folder path.
			return new ItemUri(this, itemId);
		}

		#endregion
	}
}
