using System;

namespace Priritia.Plugins.NetOfficePlugin.Libs.VCard
{
	/// <summary>Describe a vcard e-mail address's type (phone, e-mail, internet, etc).</summary>
	[Flags]
	public enum EmailAddressType_enum
	{
		/// <summary>Not specified.</summary>
		NotSpecified = 0,
		/// <summary>preferred address.</summary>
		Preferred = 1 << 0,
		/// <summary>Internet address.</summary>
		Internet = 1 << 1,
		/// <summary>Unknown X.400 address.</summary>
		X400 = 1 << 2,
	} ;

	/// <summary>Describe a vcard delivery address's type (phone, e-mail, internet, etc).</summary>
	[Flags]
	public enum DeliveryAddressType_enum
	{
		/// <summary>The undefined.</summary>
		NotSpecified = 0,
		/// <summary>The preferred.</summary>
		Preferred = 1 << 0,
		/// <summary>The domestic.</summary>
		Domestic = 1 << 1,
		/// <summary>The ineternational.</summary>
		Ineternational = 1 << 2,
		/// <summary>The postal.</summary>
		Postal = 1 << 3,
		/// <summary>The parcel.</summary>
		Parcel = 1 << 4,
		/// <summary>The home.</summary>
		Home = 1 << 5,
		/// <summary>The work.</summary>
		Work = 1 << 6,
	} ;

	/// <summary>Describe a vcard phone number's type (phone, fax, message, etc).</summary>
	[Flags]
	public enum PhoneNumberType_enum
	{
		/// <summary>The undefined.</summary>
		NotSpecified = 0,
		/// <summary>The preferred.</summary>
		Preferred = 1 << 0,
		/// <summary>The home.</summary>
		Home = 1 << 1,
		/// <summary>The msg.</summary>
		Msg = 1 << 2,
		/// <summary>The work.</summary>
		Work = 1 << 3,
		/// <summary>The voice.</summary>
		Voice = 1 << 4,
		/// <summary>The fax.</summary>
		Fax = 1 << 5,
		/// <summary>The cellular.</summary>
		Cellular = 1 << 6,
		/// <summary>The video.</summary>
		Video = 1 << 7,
		/// <summary>The pager.</summary>
		Pager = 1 << 8,
		/// <summary>The bbs.</summary>
		BBS = 1 << 9,
		/// <summary>The modem.</summary>
		Modem = 1 << 10,
		/// <summary>The car.</summary>
		Car = 1 << 11,
		/// <summary>The isdn.</summary>
		ISDN = 1 << 12,
		/// <summary>The pcs.</summary>
		PCS = 1 << 13,
	} ;
}
