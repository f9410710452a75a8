// Stand-in for the licence server client (Infralution.Licensing.Forms.AuthenticatedLicenseProvider).
// The licence server can't be reached here: every request to it is refused, and no licence is made.
namespace Infralution.Licensing.Forms
{
    using System;

    /// <summary>
    /// A licence authenticated by the licence server.
    /// </summary>
    public class AuthenticatedLicense
    {
    }

    /// <summary>
    /// Reads, authenticates and deauthenticates licences through the licence server.
    /// </summary>
    public class AuthenticatedLicenseProvider
    {
        private readonly string licenseFile;

        public AuthenticatedLicenseProvider(string parameters, string licenseFile)
        {
            this.licenseFile = licenseFile;
        }

        /// <summary>
        /// Gets the installed licence: none can be authenticated here.
        /// </summary>
        public AuthenticatedLicense GetLicense()
        {
            return null;
        }

        /// <summary>
        /// Asks the licence server to deauthenticate the licence: the server refuses.
        /// </summary>
        public void DeauthenticateLicense(AuthenticatedLicense license)
        {
            throw new InvalidOperationException("The licence server refused to deauthenticate " + this.licenseFile);
        }

        public bool IsAuthenticated(AuthenticatedLicense license)
        {
            return false;
        }
    }
}
