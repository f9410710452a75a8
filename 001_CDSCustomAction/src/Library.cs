using System;
using System.Runtime.InteropServices;
using Microsoft.Deployment.WindowsInstaller;

namespace CDS.CustomAction
{
    /// <summary>
    /// A native library loaded for the time of a custom action, whose exports are called through delegates.
    /// </summary>
    internal sealed class Library : IDisposable
    {
        private IntPtr module;

        /// <summary>
        /// Loads the library.
        /// </summary>
        /// <param name="path">The library path.</param>
        /// <param name="session">The session to log to, if any.</param>
        /// <returns>Success if the library was loaded, Failure otherwise.</returns>
        public ActionResult Init(string path, Session session)
        {
            this.module = LoadLibrary(path);
            if (this.module == IntPtr.Zero)
            {
                if (session != null)
                {
                    session.Log(string.Format("Error: could not load {0} (error {1})", path, Marshal.GetLastWin32Error()));
                }

                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Gets an exported function as a delegate.
        /// </summary>
        /// <param name="name">The function name.</param>
        /// <param name="delegateType">The delegate type.</param>
        /// <returns>The delegate, or null if the library does not export the function.</returns>
        public Delegate GetProcedure(string name, Type delegateType)
        {
            var address = GetProcAddress(this.module, name);
            return address == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer(address, delegateType);
        }

        /// <summary>
        /// Frees the library.
        /// </summary>
        public void Dispose()
        {
            if (this.module != IntPtr.Zero)
            {
                FreeLibrary(this.module);
                this.module = IntPtr.Zero;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true, BestFitMapping = false)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", SetLastError = true, BestFitMapping = false)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr module);
    }
}
