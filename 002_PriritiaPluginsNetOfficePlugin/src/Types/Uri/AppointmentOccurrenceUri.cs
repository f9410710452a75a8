using System;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
	/// <summary>Class designating a sub document uri.</summary>
	public class AppointmentOccurrenceUri : ItemUri, ISubDocumentUri
	{
		#region Properties

		/// <summary>
		/// The same id is also passed to the base as the uri's sub document id.
		/// </summary>
		public AppointmentOccurrenceId AppointmentOccurrenceId { get; private set; }

		#endregion

		#region Constructor and disposal

		/// <summary>Instantiate a new appointment occurrence uri.</summary>
		/// <param name="itemUri">The item uri containing the appointment's occurrence.</param>
		/// <param name="appointmentOccurrenceId">The appointment occurrence id to use.</param>
		public AppointmentOccurrenceUri(ItemUri itemUri, AppointmentOccurrenceId appointmentOccurrenceId)
			: base(itemUri.StoreId, itemUri.FolderIds, itemUri.ItemId, appointmentOccurrenceId)
		{
			// Any sub document id already on itemUri is replaced by the occurrence id.
			AppointmentOccurrenceId = appointmentOccurrenceId;
		}

		/// <summary>Instantiate a new appointment occurrence uri.</summary>
		/// <param name="storeId">The store id containing the item.</param>
		/// <param name="folderIds">The folder ids containing the item.</param>
		/// <param name="itemId">The item id containing the appointment.</param>
		/// <param name="appointmentOccurrenceId">The appointment occurrence id to use.</param>
		public AppointmentOccurrenceUri(StoreId storeId, FolderId[] folderIds, ItemId itemId,
			AppointmentOccurrenceId appointmentOccurrenceId)
			: base(storeId, folderIds, itemId, appointmentOccurrenceId)
		{
			AppointmentOccurrenceId = appointmentOccurrenceId;
		}

		#endregion

		#region Debug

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

					// Looks up the recurring item itself, not the single occurrence.
					using (var item = session.GetItem(this))
					{
						debugUri += "\\" + item.DisplayName;
					}

					// The occurrence is not opened. Its id text is appended after "|".
					debugUri += "|" + AppointmentOccurrenceId;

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
				// Logged under the generic "SubDocumentId" key rather than under the property's
				// own name.
				loggingProperties.Add("SubDocumentId", AppointmentOccurrenceId);
				return loggingProperties;
			}
		}

		#endregion

		#region Parsing

		/// <summary>Parses a generic uri into an appointment occurrence uri.</summary>
		/// <param name="uri">The uri to parse.</param>
		/// <param name="throwOnError">Whether to throw an exception on errors.</param>
		/// <returns>The appointment occurrence sub document uri.</returns>
		public new static AppointmentOccurrenceUri Parse(SysUri uri, bool throwOnError = true)
		{
			var outlookUri = OutlookUri.Parse(uri);
			// Only an occurrence uri passes. A plain item uri or an attachment uri does not.
			var appointmentOccurrenceUri = outlookUri as AppointmentOccurrenceUri;
			if (appointmentOccurrenceUri != null)
				return appointmentOccurrenceUri;

			if (throwOnError)
			{
				throw new OutlookInvalidUriException("Could not parse subDocument URI.")
					.Describe(outlookUri.LoggingProperties);
			}

			return null;
		}

		#endregion
	}
}
