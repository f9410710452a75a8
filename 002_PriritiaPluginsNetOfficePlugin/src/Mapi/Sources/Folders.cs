using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Priritia.Common.Library.Exception;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using NetOffice.OutlookApi;
using _Folders=NetOffice.OutlookApi._Folders;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Sources
{
	/// <summary>
	/// This class contains a collection of folders
	/// </summary>
	public class Folders : IEnumerable<Folder>, System.IDisposable
	{
		/// <summary>
		/// Static, so disposal of all Folders instances across the process is serialized, not just
		/// one instance.
		/// </summary>
		private static readonly object FolderDisposeLock = new object();

		private readonly Session m_session;
		private readonly StoreId m_storeId;
		private _Folders m_mapiFolders;
		private Folder[] m_folders;
		private bool m_isDisposing;
		private bool m_isDisposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="Folders"/> class.
		/// </summary>
		/// <param name="mapiFolders">A mapi folder</param>
		/// <param name="session">Outlook Mapi Session</param>
		/// <param name="storeId">The Id of the store containing the folder</param>
		public Folders(_Folders mapiFolders, Session session, StoreId storeId)
		{
			if (mapiFolders == null)
				throw new System.ArgumentNullException("mapiFolders");

			m_mapiFolders = mapiFolders;
			m_session = session;
			m_storeId = storeId;
			// Count is fixed at construction; folders added to or removed from the MAPI collection
			// later are not reflected.
			m_folders = new Folder[mapiFolders.Count];
		}

		/// <summary>
		/// Gets the number of folders
		/// </summary>
		public int Count
		{
			get
			{
				if (m_isDisposing || m_isDisposed)
					throw new OutlookMapiException("This folder instance is disposed.").Describe("StoreID", m_storeId);
				

				return m_folders.Length;
			}
		}

		/// <summary>
		/// Gets a folder at the specified index's cache
		/// </summary>
		public Folder this[int index]
		{
			get
			{
				if (m_isDisposing || m_isDisposed)
					throw new OutlookMapiException("This folder instance is disposed.").Describe("StoreID", m_storeId);

				// Index is 1-based like the COM collection; ElementAt(index - 1) throws for 0 or
				// for index above Count.
				Folder folder = m_folders.ElementAt(index - 1);
				if (folder == null)
				{
					// Folder wrappers are created lazily and cached, so repeated access returns
					// the same instance and opens only one COM proxy per slot.
					folder = new Folder(m_mapiFolders[index], m_session, m_storeId);
					m_folders[index - 1] = folder;
				}

				return folder;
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

			lock (FolderDisposeLock)
			{
				// A second Dispose finds everything already released.
				if (m_isDisposed)
					return;

				// Count and the indexer check these flags, so calls during or after disposal throw
				// instead of touching released proxies.
				m_isDisposing = true;

				foreach (var folder in m_folders)
				{
					if (folder != null)
						folder.Dispose();
				}

				m_folders = null;

				m_mapiFolders.Dispose();
				m_mapiFolders = null;
				
				m_isDisposing = false;
				m_isDisposed = true;
			}
		}
		#endregion

		#region IEnumerable<Folder> Members

		/// <summary>
		/// Gets the enumerator over the enumeration. Do not use this method, otherwise we can reach Outlook COM proxies limits.
		/// A COM proxy is used to get/create a folder.
		/// </summary>
		public IEnumerator<Folder> GetEnumerator()
		{
			// Enumeration always throws; callers must loop the indexer from 1 to Count.
			throw new System.NotSupportedException("Enumeration not supported in this collection to avoid too many COM proxies connexions on foldres. Use indexer instead.");
		}
		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
	}
}
