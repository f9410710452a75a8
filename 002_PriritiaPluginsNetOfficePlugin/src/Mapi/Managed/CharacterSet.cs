namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
	/// <summary>Describe a character set.</summary>
	public enum CharacterSet : uint
	{
		Ansi = 0,
		/// <summary>
		/// The base type is uint so that this high-bit value fits.
		/// </summary>
		Unicode = 0x80000000,
	}
}
