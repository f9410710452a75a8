// Stand-in for the Windows Installer host (Microsoft.Deployment.WindowsInstaller): the members the
// custom actions use. The installer is a host program that does not exist here.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Result a custom action returns to the installer.
    /// </summary>
    public enum ActionResult
    {
        Success,
        Failure,
        NotExecuted,
        SkipRemainingActions,
    }

    /// <summary>
    /// Kind of message sent to the installer (INSTALLMESSAGE), combined with the icon flags.
    /// </summary>
    [Flags]
    public enum InstallMessage
    {
        User = 0x03000000,
    }

    /// <summary>
    /// Marks a method the installer may call as a custom action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    /// <summary>
    /// A message record; its format string is the text shown.
    /// </summary>
    public class Record
    {
        public string FormatString { get; set; }
    }

    /// <summary>
    /// The data the installer hands to a deferred custom action: "key=value" pairs separated by ';',
    /// a part without '=' being a key with no value.
    /// </summary>
    public class CustomActionData : Dictionary<string, string>
    {
        public CustomActionData(string data)
        {
            foreach (var part in (data ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = part.IndexOf('=');
                this[equals < 0 ? part : part.Substring(0, equals)] = equals < 0 ? null : part.Substring(equals + 1);
            }
        }
    }

    /// <summary>
    /// The installer session: its properties, its log and its user interface.
    /// </summary>
    public class Session
    {
        private readonly IDictionary<string, string> properties;
        private readonly TextWriter output;

        /// <summary>
        /// Creates a session over the given properties, writing its log and messages to <paramref name="output"/>.
        /// </summary>
        public Session(IDictionary<string, string> properties, TextWriter output)
        {
            this.properties = properties;
            this.output = output;
            string data;
            this.properties.TryGetValue("CustomActionData", out data);
            this.CustomActionData = new CustomActionData(data);
        }

        public CustomActionData CustomActionData { get; private set; }

        /// <summary>
        /// Gets or sets a property; an unset property reads as an empty string, as in the installer.
        /// </summary>
        public string this[string property]
        {
            get
            {
                string value;
                return this.properties.TryGetValue(property, out value) ? value : string.Empty;
            }

            set
            {
                this.properties[property] = value;
            }
        }

        public void Log(string msg)
        {
            this.output.WriteLine("log: " + msg);
        }

        public void Log(string format, params object[] args)
        {
            this.Log(string.Format(format, args));
        }

        /// <summary>
        /// Shows a message to the user; the installer's user interface is this session's output.
        /// </summary>
        public void Message(InstallMessage messageType, Record record)
        {
            this.output.WriteLine("message ({0}, flags 0x{1:X}): {2}", messageType & (InstallMessage)unchecked((int)0xFF000000), (int)messageType & 0xFFFFFF, record.FormatString);
        }
    }
}
