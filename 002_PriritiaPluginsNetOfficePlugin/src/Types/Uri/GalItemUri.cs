using System;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
	/// <summary>Class designating a gal (Global Address List) item (aka contact) uri value.</summary>
	public class GalItemUri : SysUri, IDocumentUri
	{
		#region Private members

		/// <summary>
		/// Cache for DebugUri. It is set only after a successful lookup.
		/// </summary>
		protected string m_debugUri;

		#endregion

		#region Properties

		/// <summary>Gets the gal item id.</summary>
		/// <value>The gal item id.</value>
		public GalItemId GalItemId { get; private set; }

		#endregion

		#region Constructor and disposal

		/// <summary>Instantiate a new contact based input gal item id.</summary>
		/// <param name="galItemId">contains the item id and the table entry id.</param>
		protected GalItemUri(GalItemId galItemId) : base(galItemId.ToString())
		{
			// The uri text is the gal item id's string form, so the two always match.
			GalItemId = galItemId;
		}

		#endregion

		#region Debug and logging

		/// <summary>
		/// Gives the directory location and the contact's display name, for example "Global Address
		/// List\Jane Smith".
		/// </summary>
		public string DebugUri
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
					using (var contact = session.GetGalItem(this))
					{
						return (m_debugUri = contact.Location + "\\" + contact.DisplayName);
					}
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

		public LoggingProperties LoggingProperties
		{
			get
			{
				// Reading these properties also reads DebugUri, which looks up the contact until
				// one lookup succeeds.
				return new LoggingProperties
				{
					{ "GalItemId", GalItemId },
					{ "DebugUri", DebugUri }
				};
			}
		}

		#endregion

		#region Parsing

		/// <summary>Parses a generic uri into an gal item uri.</summary>
		/// <param name="uri">The uri to parse.</param>
		/// <param name="throwOnError">Whether to throw an exception on errors.</param>
		/// <returns>The gal item uri.</returns>
		public static GalItemUri Parse(SysUri uri, bool throwOnError = true)
		{
			// A gal item uri is the entry's bare id: the source uri (empty) and the outlook uris,
			// whose parts are separated by "\", are no gal item uri.
			if (!StringType.IsNullOrEmpty(uri) && uri.ToString().IndexOf("\\", StringComparison.Ordinal) < 0)
				return new GalItemUri(new GalItemId(uri.ToString()));

			if (throwOnError)
			{
				throw new OutlookInvalidUriException("Could not parse gal item URI.")
					.Describe("URI", uri);
			}

			return null;
		}

		#endregion
	}
}
