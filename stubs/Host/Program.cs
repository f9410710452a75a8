// Stand-in for the indexing host ("Search Platform"): it does the host's part and no more. It creates
// the Outlook plug-in, hands it the host's entry point, collects the source and extractor descriptors,
// creates sources and extractors through their factories, makes one host request per run and prints
// what comes back, one line per item. The Outlook stand-in reads its mailbox file from OUTLOOK_STUB_MAILBOX.
namespace SearchPlatformHost
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    using Interop.GalvoviaShared;
    using Interop.IndexingPlugins;
    using NetOffice.OutlookApi.Model;
    using Priritia.Common.Logging;
    using Priritia.Plugins.CommonPlugin;
    using Priritia.Plugins.NetOfficePlugin;

    internal static class Program
    {
        private const string Usage = @"usage: SearchPlatformHost.exe <command> [arguments] [options]
  list                                          sources (id, topic, IsAvailable) and extractors (in types, out types, formats)
  config <source-or-extractor> name=value ...   SetConfig with these values (true/false -> bool, integers -> int, else string)
  formats <source-id> <uri>                     GetDocumentContentFormats
  enum <source-id> [uri] [--depth N]            source properties of uri, then EnumElements down N levels (default: all)
  data <source-id> <uri> [format] [--save file] GetDocumentData: content (a stream is saved to a file), info, properties
  extract <uri-or-msg-file> <in-type> [--format mapi|filename] [--out text/plain]
                                                ExtractData: properties, body and sub-documents
  monitor <source-id> <seconds> [changes-file]  StartMonitoring, apply the file's changes to the mailbox (see
                                                stubs/NetOffice/sample-changes.txt), print each callback until the
                                                seconds are over, StopMonitoring; --exclude uri: a folder not indexed
options: --config name=value (repeatable; SetConfig before the request), --log NotImportant|Debug|Info|Warn|Error
Formats are mapi, stream, storage, filename or a {GUID}. Extractors are named by class (see list) or by an input type.
The Outlook stand-in reads the mailbox file named by the environment variable OUTLOOK_STUB_MAILBOX.";

        private static readonly Dictionary<string, string> Formats = new Dictionary<string, string>
        {
            { "mapi", "{8D165F8B-BED4-4A3A-BCC5-1EDC81602317}" },
            { "stream", "{0000000C-0000-0000-C000-000000000046}" },
            { "storage", "{0000000B-0000-0000-C000-000000000046}" },
            { "filename", "{A629DB2A-136F-48AF-8015-7C92ECD69F10}" }
        };

        private static readonly List<Plugin.SourceDescriptor> Sources = new List<Plugin.SourceDescriptor>();
        private static readonly List<Plugin.ExtractorDescriptor> Extractors = new List<Plugin.ExtractorDescriptor>();
        private static readonly HostPropertyList Config = new HostPropertyList();
        private static readonly Dictionary<string, string> Options = new Dictionary<string, string>();
        private static TextWriter m_out = Console.Out;
        private static bool m_failed;

        private static int Main(string[] args)
        {
            var arguments = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--") || i + 1 == args.Length)
                    arguments.Add(args[i]);
                else if (args[i] == "--config")
                    AddConfig(args[++i]);
                else
                    Options[args[i].Substring(2)] = args[++i];
            }

            if (arguments.Count == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            if (Options.TryGetValue("log", out string level))
                Logger.MinimumLevel = (Logger.Level)Enum.Parse(typeof(Logger.Level), level, true);

            Try("", () => Run(arguments));
            return m_failed ? 1 : 0;
        }

        private static void Run(List<string> arguments)
        {
            Plugin plugin = new OutlookPlugin();
            plugin.Initialize(new EntryPoint());
            plugin.PushInto(Sources);
            plugin.PushInto(Extractors);
            string Argument(int index) => index < arguments.Count ? arguments[index] : null;

            switch (arguments[0])
            {
                case "list":
                    List();
                    break;
                case "config":
                    arguments.Skip(2).ToList().ForEach(AddConfig);
                    object target = Create(Argument(1));
                    Configure(target, "");
                    (target as IDisposable)?.Dispose();
                    break;
                case "formats":
                    UseSource(Argument(1), source => Line("formats: " + FormatNames(source.GetDocumentContentFormats(Argument(2))?.Select(f => f.ToString()) ?? new string[0])));
                    break;
                case "enum":
                    UseSource(Argument(1), source => Enumerate(source, Argument(2), Options.TryGetValue("depth", out string depth) ? int.Parse(depth) : int.MaxValue));
                    break;
                case "data":
                    UseSource(Argument(1), source => Data(source, Argument(2), Argument(3)));
                    break;
                case "extract":
                    string format = FormatGuid(Options.TryGetValue("format", out string name) ? name : File.Exists(Argument(1)) ? "filename" : "mapi");
                    object content = SameFormat(format, "filename") ? Path.GetFullPath(Argument(1)) : Argument(1);
                    Extract(Argument(1), Argument(2), format, content, Options.TryGetValue("out", out string output) ? output : "text/plain", "");
                    break;
                case "monitor":
                    UseSource(Argument(1), source => Monitor(Argument(1), source, int.Parse(Argument(2)), Argument(3)));
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    m_failed = true;
                    break;
            }
        }

        /// <summary>
        /// Each source with its availability, each extractor with what it reads and writes.
        /// </summary>
        private static void List()
        {
            foreach (Plugin.SourceDescriptor descriptor in Sources)
            {
                using (DocumentSourceMonitor source = descriptor.Create())
                {
                    Line("source " + descriptor.SourceId + " topic=" + descriptor.Topic);
                    Try("  ", () => Line("  IsAvailable=" + source.IsAvailable()));
                }
            }

            foreach (Plugin.ExtractorDescriptor descriptor in Extractors)
            {
                IDocumentExtractor extractor = descriptor.Create();
                Line("extractor " + extractor.GetType().Name + " in=" + string.Join(",", descriptor.InputContentTypes) +
                     " out=" + string.Join(",", descriptor.OutputContentTypes) +
                     " formats=" + FormatNames(descriptor.InputContentFormats.Select(f => f.ToString())));
                (extractor as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// A source by its id or an extractor by its class name or one of its input types.
        /// </summary>
        private static object Create(string id)
        {
            Plugin.SourceDescriptor source = Sources.FirstOrDefault(d => string.Equals(d.SourceId, id, StringComparison.OrdinalIgnoreCase));
            if (source != null)
                return source.Create();

            foreach (Plugin.ExtractorDescriptor descriptor in Extractors)
            {
                IDocumentExtractor extractor = descriptor.Create();
                if (string.Equals(extractor.GetType().Name, id, StringComparison.OrdinalIgnoreCase) ||
                    descriptor.InputContentTypes.Any(t => string.Equals(t.ToString(), id, StringComparison.OrdinalIgnoreCase)))
                    return extractor;
                (extractor as IDisposable)?.Dispose();
            }

            throw new ArgumentException("no source or extractor " + id);
        }

        /// <summary>
        /// Creates the source, applies the configuration and runs the request if it is available.
        /// </summary>
        private static void UseSource(string id, Action<DocumentSourceMonitor> request)
        {
            var source = Create(id) as DocumentSourceMonitor ?? throw new ArgumentException("no source " + id);
            using (source)
            {
                Configure(source, "");
                bool available = source.IsAvailable();
                Line("source " + id + " IsAvailable=" + available);
                if (available)
                    request(source);
                else
                    m_failed = true;
            }
        }

        /// <summary>
        /// Hands the configuration to the plug-in; an error is printed and the request goes on, as
        /// configuration errors are not fatal to the host.
        /// </summary>
        private static void Configure(object plugin, string indent)
        {
            if (Config.GetCount() == 0)
                return;

            Line(indent + "SetConfig on " + plugin.GetType().Name + ": " +
                 string.Join(", ", Enumerable.Range(0, Config.GetCount()).Select(i => Config.GetName(i) + "=" + Show(Config.GetValue(i)))));
            Action setConfig = plugin is IDocumentExtractor extractor ? () => extractor.SetConfig(Config) : (Action)(() => ((IConfigurablePlugin)plugin).SetConfig(Config));
            if (Try(indent + "  ", setConfig))
                Line(indent + "  accepted (the plug-in offers no way to read its configuration back)");
        }

        private static void AddConfig(string setting)
        {
            int equals = setting.IndexOf('=');
            string value = equals < 0 ? "" : setting.Substring(equals + 1);
            Config.Add(equals < 0 ? setting : setting.Substring(0, equals),
                       bool.TryParse(value, out bool flag) ? flag : int.TryParse(value, out int number) ? (object)number : value);
        }

        /// <summary>
        /// The source properties of the URI, then what lies below it, level by level; the
        /// sub-sources' properties come with the enumeration.
        /// </summary>
        private static void Enumerate(DocumentSourceMonitor source, string uri, int depth)
        {
            if (!string.IsNullOrEmpty(uri))
            {
                var properties = new HostPropertyList();
                Line("properties of source " + uri);
                Try("  ", () => source.GetSourceProperties(uri, properties));
                PrintProperties(properties, "  ");
            }

            EnumerateBelow(source, uri, depth);
        }

        private static void EnumerateBelow(DocumentSourceMonitor source, string uri, int depth)
        {
            var callback = new EnumCallback();
            Line("EnumElements " + (string.IsNullOrEmpty(uri) ? "(top level)" : uri));
            Try("  ", () => source.EnumElements(uri, callback, EnumerationFlags.ENUM_SOURCES | EnumerationFlags.ENUM_DOCUMENTS));
            if (depth > 1)
            {
                foreach (string subSource in callback.Sources)
                    EnumerateBelow(source, subSource, depth - 1);
            }
        }

        private static void Data(DocumentSourceMonitor source, string uri, string format)
        {
            format = format == null ? source.GetDocumentContentFormats(uri)?.FirstOrDefault()?.ToString() : FormatGuid(format);
            Line("GetDocumentData " + uri + " in format " + FormatNames(new[] { format }));
            var info = new DocumentInfo();
            var properties = new HostPropertyList();
            object content = source.GetDocumentData(uri, ElementDataFlags.PROVIDE_CONTENT | ElementDataFlags.PROVIDE_INFO | ElementDataFlags.PROVIDE_PROPERTIES,
                                                    info, properties, format, new StateControl());
            PrintContent(content, "", Options.TryGetValue("save", out string path) ? path : Path.Combine(Path.GetTempPath(), "SearchPlatformHost-content"));
            PrintInfo(info, "");
            PrintProperties(properties, "");
        }

        /// <summary>
        /// Extracts with the extractor registered for the content type and format; the
        /// sub-documents, which arrive during the call, are printed after the properties and body.
        /// </summary>
        internal static void Extract(string uri, string contentType, string format, object content, string outputType, string indent)
        {
            Plugin.ExtractorDescriptor descriptor = FindExtractor(contentType, format) ??
                throw new ArgumentException("no extractor takes " + contentType + " in format " + FormatNames(new[] { format }));
            IDocumentExtractor extractor = descriptor.Create();
            Line(indent + "ExtractData " + uri + " (" + contentType + ", " + FormatNames(new[] { format }) + ") with " +
                 extractor.GetType().Name + " to " + outputType);
            try
            {
                Configure(extractor, indent);
                var properties = new HostPropertyList();
                var output = new MemoryStream();
                TextWriter outer = m_out;
                m_out = new StringWriter();
                Exception error = null;
                try
                {
                    extractor.ExtractData(uri, contentType, format, content, outputType, new Priritia.Common.Library.COM.ComStream(output), properties,
                                          new ExtractCallback(extractor, uri, format, content, outputType, indent + "  "),
                                          ExtractionFlags.EXTRACT_SUB_DOCUMENTS, 0);
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    string subDocuments = m_out.ToString();
                    m_out = outer;
                    PrintProperties(properties, indent + "  ");
                    Line(indent + "  body (" + output.Length + " bytes)" + (output.Length == 0 ? "" : ":"));
                    foreach (string line in output.Length == 0 ? new string[0] : Decode(output.ToArray()).Split('\n'))
                        Line(indent + "  | " + line.TrimEnd('\r'));
                    m_out.Write(subDocuments);
                }

                if (error != null)
                    PrintError(error, indent + "  ");
            }
            finally
            {
                (extractor as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// The extractor whose input types cover the content type most closely ("ipm.note" covers
        /// "IPM.Note" and "IPM.Note.X") and which reads the format.
        /// </summary>
        internal static Plugin.ExtractorDescriptor FindExtractor(string contentType, string format)
        {
            return (from descriptor in Extractors
                    where descriptor.InputContentFormats.Any(f => SameFormat(f.ToString(), format))
                    from type in descriptor.InputContentTypes.Select(t => t.ToString())
                    where contentType != null && (contentType.Equals(type, StringComparison.OrdinalIgnoreCase) ||
                                                  contentType.StartsWith(type + ".", StringComparison.OrdinalIgnoreCase))
                    orderby type.Length descending
                    select descriptor).FirstOrDefault();
        }

        /// <summary>
        /// Monitors while the changes are made to the stand-in mailbox, one by one; the callbacks
        /// they cause are printed as they come.
        /// </summary>
        private static void Monitor(string id, DocumentSourceMonitor source, int seconds, string changes)
        {
            if (Options.TryGetValue("exclude", out string excluded))
                Plugin.Services.ConfigManager.User.Engine.SearchPlatform.GetSourceFromSourceId(id).ExcludedSources.Add(excluded);
            source.StartMonitoring(new MonitorCallback(), null, null);
            Line("monitoring for " + seconds + " s");
            foreach (string change in changes == null ? new string[0] : File.ReadAllLines(changes).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                Line("change " + change);
                Try("  ", () => Mailbox.Current.Apply(change));
            }
            Thread.Sleep(seconds * 1000);
            source.StopMonitoring();
            Line("monitoring stopped");
        }

        internal static void Line(string text)
        {
            m_out.WriteLine(text);
        }

        /// <summary>
        /// Runs a request part; its error is printed and the run ends failed.
        /// </summary>
        internal static bool Try(string indent, Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                PrintError(e, indent);
                return false;
            }
        }

        private static void PrintError(Exception error, string indent)
        {
            m_failed = true;
            for (Exception e = error; e != null; e = e.InnerException)
            {
                Line(indent + "error: " + e.GetType().FullName + " (0x" + e.HResult.ToString("X8") + "): " + e.Message);
                foreach (DictionaryEntry entry in e.Data)
                    Line(indent + "  " + entry.Key + " = " + entry.Value);
                if (Logger.MinimumLevel <= Logger.Level.Debug)
                    Line(e.StackTrace);
            }
        }

        internal static void PrintInfo(IDocumentInfo info, string indent)
        {
            if (info != null)
                Line(indent + "info: ContentType=" + info.ContentType + " Date=" + Show(info.Date) + " Hash=" + info.Hash +
                     " VolatileSubDocuments=" + info.VolatileSubDocuments);
        }

        internal static void PrintProperties(IPropertyList properties, string indent)
        {
            int count = properties == null ? 0 : properties.GetCount();
            Line(indent + count + " properties");
            for (int i = 0; i < count; i++)
                Line(indent + "  " + properties.GetName(i) + " = " + Show(properties.GetValue(i)));
        }

        /// <summary>
        /// A stream is read to its end, summarised and saved to the path given (".msg" or ".txt"
        /// added); other content is printed as it is.
        /// </summary>
        internal static void PrintContent(object content, string indent, string savePath)
        {
            var stream = content as IStream;
            if (stream == null)
            {
                Line(indent + "content: " + (content == null ? "(none)" : content.GetType().Name + " " + content));
                return;
            }

            var data = new MemoryStream();
            var buffer = new byte[65536];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                int count;
                do
                {
                    stream.Read(buffer, buffer.Length, read);
                    count = Marshal.ReadInt32(read);
                    data.Write(buffer, 0, count);
                }
                while (count > 0);
            }
            finally
            {
                Marshal.FreeHGlobal(read);
                (content as IDisposable)?.Dispose();
            }

            byte[] bytes = data.ToArray();
            bool compound = bytes.Length > 4 && BitConverter.ToUInt32(bytes, 0) == 0xE011CFD0;
            string summary = compound ? "compound file (.msg)" : "text: " + Show(Decode(bytes).Split('\n')[0].TrimEnd('\r'));
            if (savePath != null && !Path.HasExtension(savePath))
                savePath += compound ? ".msg" : ".txt";
            if (savePath != null)
            {
                File.WriteAllBytes(savePath, bytes);
                summary += ", saved to " + savePath;
            }

            Line(indent + "content: IStream, " + bytes.Length + " bytes, " + summary);
        }

        /// <summary>
        /// Text with a byte order mark, UTF-16 without one (many zero high bytes), else UTF-8.
        /// </summary>
        private static string Decode(byte[] bytes)
        {
            int zeros = Enumerable.Range(0, bytes.Length / 2).Count(i => bytes[2 * i + 1] == 0);
            var encoding = zeros > bytes.Length / 4 ? System.Text.Encoding.Unicode : System.Text.Encoding.UTF8;
            return new StreamReader(new MemoryStream(bytes), encoding, true).ReadToEnd();
        }

        private static string Show(object value)
        {
            switch (value)
            {
                case null:
                    return "(null)";
                case string text:
                    return text.Replace("\r", "\\r").Replace("\n", "\\n");
                case DateTime date:
                    return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case Array array:
                    return "[" + string.Join("; ", array.Cast<object>().Select(Show)) + "]";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture) + " (" + value.GetType().Name + ")";
            }
        }

        internal static string FormatGuid(string name)
        {
            return name != null && Formats.TryGetValue(name.ToLowerInvariant(), out string guid) ? guid : name;
        }

        internal static bool SameFormat(string format, string other)
        {
            return string.Equals(FormatGuid(format), FormatGuid(other), StringComparison.OrdinalIgnoreCase);
        }

        internal static string FormatNames(IEnumerable<string> formats)
        {
            return string.Join(", ", formats.Select(f => Formats.Keys.FirstOrDefault(name => SameFormat(name, f)) ?? f ?? "(none)"));
        }
    }
}
