using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Deployment.WindowsInstaller;

namespace CDS.CustomAction
{
    /// <summary>
    /// Calls into the Search Platform plug-ins library of an installation.
    /// </summary>
    internal static class PluginsMethods
    {
        /// <summary>
        /// Function pointer to the ShutdownOutlookConnector function.
        /// </summary>
        /// <returns>Returns an HRESULT value that indicates success or failure.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int ShutdownOutlookConnectorDelegate();

        /// <summary>
        /// Asks the Outlook connector of an installation to shut down gracefully.
        /// </summary>
        /// <param name="installLocation">The install location.</param>
        public static void ShutdownOutlookConnector(string installLocation)
        {
            using (var pluginsLibrary = new Library())
            {
                if (pluginsLibrary.Init(Path.Combine(installLocation, "SearchPlatformPlugIns.dll"), null) != ActionResult.Success)
                {
                    return;
                }

                var shutdownOutlookConnectorDelegate = (ShutdownOutlookConnectorDelegate)pluginsLibrary.GetProcedure("ShutdownOutlookConnector", typeof(ShutdownOutlookConnectorDelegate));
                if (shutdownOutlookConnectorDelegate != null)
                {
                    shutdownOutlookConnectorDelegate();
                }
            }
        }
    }
}
