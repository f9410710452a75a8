using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static Priritia.Common.Definitions.Fields.Fields;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Common.Definitions.Fields.Types;
using NetOffice;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Priritia.Common.Definitions.Uri;
using _Items=NetOffice.OutlookApi._Items;
using MAPIFolder=NetOffice.OutlookApi.MAPIFolder;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Sources
{
	/// <summary>
	/// Represent a Folder
	/// </summary>
	public class Folder : ISubSource, IDisposable
	{
		/// <summary>
		/// This class is use to increase performance, since we cache COM proxies in the Folders class.
		/// Without this class, we would call GetHashCode on 2 objects of type NetOffice.OutlookApi.MAPIFolder;
		/// The call GetHashCode would be done on the COMObjectsCache class.
		/// </summary>
		public class FolderWrapper : MAPIFolder
		{
			public FolderWrapper(COMObject item) : base(item)
			{
			}
		}

		private readonly FolderWrapper m_folder;
		private readonly Session m_session;
		private readonly StoreId m_storeId;

		/// <summary>
		/// Initializes a new instance of the <see cref="Folder"/> class.
		/// </summary>
		/// <param name="folder">Interaction wrapper over Outlook Mapi folder</param>
		/// <param name="session">Outlook Mapi Session</param>
		/// <param name="storeId">The Id of the store containing this folder</param>
		public Folder(MAPIFolder folder, Session session, StoreId storeId)
		{
			m_folder = new FolderWrapper(folder);
			m_session = session;
			m_storeId = storeId;
		}

		/// <summary>
		/// Gets folder's FolderUri
		/// </summary>
		public FolderUri FolderUri
		{
			get
			{
				CheckIsInitialized();

				// Upper bound on how many parents are visited; a hierarchy deeper than 100 levels
				// ends in the OutlookMapiException below instead of looping forever.
				int loopProtection = 100;

				var ids = new List<FolderId>();
				MAPIFolder folder = m_folder;
				// Every parent proxy taken on the walk, released before the getter returns.
				var parents = new List<COMObject>();

				// Get a reference to the root Folder
				while (loopProtection-- > 0)
				{
					MAPIFolder parentFolder = null;
					NameSpace nameSpace = null;
					COMObject comObject = null;
					try
					{
						// Parent is either another MAPIFolder or the NameSpace at the top; each is
						// tried with "as", so a parent of any other type leaves both null and ends
						// the walk through the else branch below.
						comObject = folder.Parent as COMObject;
						parents.Add(comObject);
						parentFolder = comObject as MAPIFolder;
						nameSpace = comObject as NameSpace;
					}
					catch (COMException ex)
					{
						// Handle returning true means the error must propagate; otherwise it is
						// only logged and both casts stay null, so the walk stops at the current
						// folder.
						if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
							throw;

						ex.Handle(Logger.Level.Exception, "MAPI folder parent is null.", LoggingProperties);
					}

					// Last folder
					if (nameSpace != null)
					{
						// Reverse the array, since the root is last
						ids.Reverse();

						// The NameSpace parent is reached only above the root folder, so the
						// root's own EntryID is never added to ids.
						var folderUri = new FolderUri(
							new StoreId(folder.StoreID),
							ids.ToArray());

						parents.ForEach(p => p?.Dispose());
						return folderUri;
					}
					else
						ids.Add(new FolderId(folder.EntryID));

					// This is a special consideration for SharePoint... 
					// The parent of a folder is..."itself" for some reason. 
					// The loop continues because parentFolder.Parent is supposed to go all the way up, but this creates an infinite loop.
					// There are ways to mitigate this, but errors are also thrown when attempting to loop, creating more strange issues.
					// So the real approach is to detect this and exit when this behaviour appears.
					if (parentFolder != null && parentFolder.EntryID != folder.EntryID)
						folder = parentFolder;
					else // Exit here
					{
						// Reverse the array, since the root is last
						ids.Reverse();

						// ids was built child first, so after Reverse the nearest-to-root folder
						// comes first; for a folder C under B under root R, ids becomes [B, C].
						var folderUri = new FolderUri(
							new StoreId(folder.StoreID),
							ids.ToArray());

						parents.ForEach(p => p?.Dispose());

						return folderUri;
					}
				}

				parents.ForEach(p => p?.Dispose());
				throw new OutlookMapiException("Could not get URI of MAPI folder.").Describe(LoggingProperties);
			}
		}

		/// <summary>
		/// Gets current MAPI folder's store
		/// </summary>
		public Store Store
		{
			get
			{
				try
				{
					return m_session.GetStoreFromId(m_storeId);
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
			} 
		}

		/// <summary>
		/// Gets current folder subfolders
		/// </summary>
		public Folders Folders
		{
			get
			{
				try
				{
					CheckIsInitialized();

					return new Folders(m_folder.Folders, m_session, m_storeId);
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
			} 
		}

		/// <summary>
		/// Gets current MAPI folder's name
		/// </summary>
		public string Name
		{
			get
			{
				try
				{
					CheckIsInitialized();

					return m_folder.Name;
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets current MAPI folder's EntryId
		/// </summary>
		public FolderId EntryId
		{
			get
			{
				try
				{
					CheckIsInitialized();

					return new FolderId(m_folder.EntryID);
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
			} 
		}

		/// <summary>
		/// Gets whether or not current MAPI folder is the root folder
		/// </summary>
		public bool IsRoot
		{
			get
			{
				COMObject comObject = null;

				try
				{
					CheckIsInitialized();

					comObject = m_folder.Parent as COMObject;
					// The parent proxy is disposed in finally on every path, including the thrown
					// OutlookInvalidTypeException.
					if (comObject is MAPIFolder)
						return false;

					if (comObject is NameSpace)
						return true;

					// A parent that is neither a folder nor the NameSpace is treated as an error
					// rather than reported as non-root.
					throw new OutlookInvalidTypeException("Invalid type for parent of folder.").Describe(LoggingProperties);
				}
				catch (COMException ex)
				{
					if(MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
				finally 
				{
					if (comObject != null) comObject.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets Mapi folder items
		/// </summary>
		public _Items MapiItems
		{
			get
			{
				try
				{
					CheckIsInitialized();

					return m_folder.Items;
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets folder's MAPI path
		/// </summary>
		public string FullFolderPath
		{
			get
			{
				try
				{
					CheckIsInitialized();

					return m_folder.FullFolderPath;
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets folder displayed location.
		/// </summary>
		public DisplayString DisplayLocation
		{
			get
			{
				COMObject parent = null;
				try
				{
					CheckIsInitialized();

					parent = m_folder.Parent as COMObject;
					var mapiFolder = parent as MAPIFolder;
					// Leading backslashes are trimmed, so a parent path like "\\Mailbox\Inbox"
					// becomes "Mailbox\Inbox".
					if (mapiFolder != null)
						return DisplayString.Wrap(mapiFolder.FolderPath.TrimStart('\\'));

					var store = parent as NetOffice.OutlookApi.Store;
					if (store != null)
						return DisplayString.Wrap(store.DisplayName.TrimStart('\\'));

					var nameSpace = parent as NameSpace;
					// Null rather than an empty string when the folder sits directly under the
					// NameSpace.
					if (nameSpace != null)
						return null;

					throw new OutlookInvalidTypeException("Unknown folder parent type.").Describe(LoggingProperties).Describe("parentType", parent != null ? parent.GetType() : null, true);
					
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
				finally
				{
					if (parent != null)
						parent.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets folder location.
		/// </summary>
		public string Location
		{
			get
			{
				COMObject parent = null;
				try
				{
					CheckIsInitialized();

					// Same resolution as DisplayLocation, but returning the plain string instead
					// of a DisplayString.
					parent = m_folder.Parent as COMObject;
					var mapiFolder = parent as MAPIFolder;
					if (mapiFolder != null)
						return mapiFolder.FolderPath.TrimStart('\\');

					var store = parent as NetOffice.OutlookApi.Store;
					if (store != null)
						return store.DisplayName.TrimStart('\\');

					var nameSpace = parent as NameSpace;
					if (nameSpace != null)
						return null;

					throw new OutlookInvalidTypeException("Unknown folder parent type.").Describe(LoggingProperties).Describe("parentType", parent != null ? parent.GetType() : null, true);
					
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
				finally
				{
					if (parent != null)
						parent.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets folder document title
		/// </summary>
		public string Title
		{
			get
			{
				try
				{
					CheckIsInitialized();

					return m_folder.Name;
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
			}
		}

        /// <summary>
        /// Gets folder name
        /// </summary>
        public string DisplayName
        {
            get
            {
                try
                {
                    CheckIsInitialized();

                    return m_folder.Name;
                }
                catch (COMException ex)
                {
                    if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
                        throw;

                    throw new OutlookMapiException(ex).Describe(LoggingProperties);
                }
            }
        }

		/// <summary>
		/// Gets folder's type
		/// </summary>
		public MapiFolderType FolderType
		{
			get
			{
				try
				{
					CheckIsInitialized();

					OlItemType itemType = m_folder.DefaultItemType;

					switch (itemType)
					{
						case OlItemType.olAppointmentItem: return MapiFolderType.Appointment;
						case OlItemType.olContactItem: return MapiFolderType.Contact;
						case OlItemType.olJournalItem: return MapiFolderType.Journal;
						case OlItemType.olMailItem: return MapiFolderType.Mail;
						case OlItemType.olNoteItem: return MapiFolderType.Note;
						case OlItemType.olTaskItem: return MapiFolderType.Task;
						default: return MapiFolderType.Unknown;
					}
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					throw new OutlookMapiException(ex).Describe(LoggingProperties);
				}
			}
		}

		/// <summary>
		/// Gets logging properties associated with current MAPI folder
		/// </summary>
		public LoggingProperties LoggingProperties
		{
			get
			{
				// Each property is read in its own try so one failing COM call still leaves the
				// others logged; this getter never throws COMException and so can be used inside
				// the catch blocks of the other members.
				var logProperties = new LoggingProperties();

				try
				{
					string fullFolderPath = m_folder.FullFolderPath.TrimStart('\\');
					logProperties.Add("FullFolderPath", fullFolderPath);
				}
				catch (COMException) { }

				try
				{
					logProperties.Add("StoreID", m_folder.StoreID);
				}
				catch (COMException) { }

				try
				{
					logProperties.Add("EntryID", m_folder.EntryID);
				}
				catch (COMException) { }

				// Guarantees at least one entry even when every COM read failed.
				if (logProperties.Count == 0)
					logProperties.Add("Folder", "Unknown");

				return logProperties;
			}
		}

		/// <summary>
		/// Gets current folder's entry id
		/// </summary>
		public ISubSourceId SourceName => EntryId;

		/// <summary>
		/// Gets current MAPI object
		/// </summary>
		internal MAPIFolder MapiFolder
		{
			get
			{
				CheckIsInitialized();
				return m_folder;
			}
		}

		/// <summary>
		/// Gets if the folder is hidden from UI. 
		/// </summary>
		internal bool IsHidden
		{
			get
			{
				PropertyAccessor accessor = null;
				try
				{
					accessor = MapiFolder.PropertyAccessor;
					// Returns false when the property is absent (null); a COM error that Handle
					// does not rethrow is also reported as not hidden.
					object hiddenProperty = accessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x10F4000B");
					return hiddenProperty != null && ((bool)hiddenProperty);
				}
				catch (COMException ex)
				{
					if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
						throw;

					return false;
				}
				finally
				{
					if (accessor != null)
						accessor.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets the folder type (By Id)
		/// </summary>
		/// <returns>A EmailFolderType with the value of the selected folder</returns>
		public EmailFolderType Type()
		{
			try
			{
				// Store is re-resolved from the session on each access, so this method looks it up
				// twice.
				if (Store == null)
					return EmailFolderType.Undefined;

				return Store.TypeOf(this);
			}
			catch (COMException ex)
			{
				if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
					throw;

				throw new OutlookMapiException(ex).Describe(LoggingProperties);
			}
		}

		/// <summary>
		/// Gets if the folder is a special one to ignore.
		/// Ie: Calendar Birthdays Calendars, PeopleHubSync, Conversation Items, Suggested Contacts
		/// </summary>
		public bool IsIgnoredSpecial()
		{
			try
			{
				var store = Store;
				// A missing store means the folder is not ignored.
				return store != null && store.IsIgnoredSpecial(this);
			}
			catch (COMException ex)
			{
				if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
					throw;

				throw new OutlookMapiException(ex).Describe(LoggingProperties);
			}
		}

		/// <summary>
		/// Verify if the folder and/or child folders can be indexed by the current source
		/// </summary>
		public bool IsEnumerable(OutlookSource outlookSource)
		{
			try
			{
				// Only this folder and its direct children are checked; grandchildren are not
				// searched.
				if (outlookSource.IsFolderSupported(this))
					return true;

				using (Folders childrenFolders = Folders)
				{
					for (int i = 1; i <= childrenFolders.Count; i++)
					{
						// Each child is disposed right after the check, and disposing the Folders
						// collection afterwards skips it since it is already released.
						using (Folder folder = childrenFolders[i])
						{
							if (outlookSource.IsFolderSupported(folder))
								return true;
						}
					}
				}

				return false;
			}
			catch (COMException ex)
			{
				if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
					throw;

				throw new OutlookMapiException(ex).Describe(LoggingProperties);
			}
		}

		#region IDisposable Members
		/// <summary>
		/// Release used resources
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Release used resources
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false</param>
		private void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			if (m_folder != null)
				m_folder.Dispose();
		}
		#endregion

		private void CheckIsInitialized()
		{
			// Every COM-reading member calls this first so use after Dispose fails with an
			// OutlookMapiException instead of a COM error.
			if (m_folder == null || m_folder.IsCurrentlyDisposing || m_folder.IsDisposed)
				throw new OutlookMapiException("Folder is not initialized or is disposed").Describe(LoggingProperties);
		}
	}
}
