using System;
using System.Globalization;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
	/// <summary>Sub document id designating one occurrence of a recurring appointment.</summary>
	public class AppointmentOccurrenceId : SubDocumentId
	{
		#region Private members

		/// <summary>
		/// Seven fraction digits keep the full tick value, so Wrap(ToString) rebuilds the same
		/// Start. The format holds no time zone, so a parsed Start has DateTimeKind.Unspecified.
		/// </summary>
		private const string DateTimeFormat = "yyyy-MM-dd@HH:mm:ss.fffffff";

		#endregion

		#region Properties

		/// <summary>Gets the start of the occurrence.</summary>
		public DateTime Start { get; private set; }

		#endregion

		#region Constructor and disposal

		/// <summary>Instantiate a new appointment occurrence id.</summary>
		/// <param name="start">The start of the occurrence.</param>
		public AppointmentOccurrenceId(DateTime start)
			: base(start.ToString(DateTimeFormat, CultureInfo.InvariantCulture))
		{
			// Start keeps the given Kind, even though the id text does not record it.
			Start = start;
		}

		#endregion

		#region Wrapping

		/// <summary>Wraps a generic sub document id into an appointment occurrence id.</summary>
		/// <param name="subDocumentId">The sub document id to wrap.</param>
		/// <param name="throwOnError">Whether to throw an exception on errors.</param>
		/// <returns>The appointment occurrence id, null if none.</returns>
		public static AppointmentOccurrenceId Wrap(ISubDocumentId subDocumentId, bool throwOnError = true)
		{
			// A null id gives null whatever throwOnError is.
			if (subDocumentId != null)
				return Wrap(subDocumentId.ToString(), throwOnError);

			return null;
		}

		/// <summary>Parses a string into an appointment occurrence id.</summary>
		/// <param name="subDocumentId">The sub document id to parse.</param>
		/// <param name="throwOnError">Whether to throw an exception on errors.</param>
		/// <returns>The appointment occurrence id, null if it could not be parsed.</returns>
		public static AppointmentOccurrenceId Wrap(string subDocumentId, bool throwOnError = true)
		{
			try
			{
				// The invariant culture keeps parsing from depending on the user's locale. Only
				// FormatException is caught, so a null string still throws ArgumentNullException.
				var start = DateTime.ParseExact(subDocumentId, DateTimeFormat, CultureInfo.InvariantCulture);
				return new AppointmentOccurrenceId(start);
			}
			catch (FormatException exception)
			{
				if (throwOnError)
				{
					throw new OutlookMapiException(exception)
						.Describe("Could not parse appointment occurrence id.", "SubDocumentId", subDocumentId, true);
				}

				// Reached only when throwOnError is false and the text does not match
				// DateTimeFormat.
				return null;
			}
		}

		#endregion
	}
}
