// Stand-in for the Windows Installer's part: loads CDS.CustomAction.dll, builds a Session from the
// command line, calls the named custom action and prints its log, its messages and its result.
// Usage: CustomActionRunner.exe <ActionName> [NAME=value ...] [CustomActionData=<data>]
namespace CustomActionRunner
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Microsoft.Deployment.WindowsInstaller;

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: CustomActionRunner.exe <ActionName> [NAME=value ...] [CustomActionData=<data>]");
                return 2;
            }

            var properties = new Dictionary<string, string>();
            for (var i = 1; i < args.Length; i++)
            {
                var equals = args[i].IndexOf('=');
                properties[equals < 0 ? args[i] : args[i].Substring(0, equals)] = equals < 0 ? string.Empty : args[i].Substring(equals + 1);
            }

            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CDS.CustomAction.dll"));
            var action = assembly.GetType("CDS.CustomAction.CustomActions").GetMethod(args[0], BindingFlags.Public | BindingFlags.Static);
            if (action == null || action.GetCustomAttribute<CustomActionAttribute>() == null)
            {
                Console.Error.WriteLine("no custom action " + args[0]);
                return 2;
            }

            ActionResult result;
            try
            {
                result = (ActionResult)action.Invoke(null, new object[] { new Session(properties, Console.Out) });
            }
            catch (TargetInvocationException exception)
            {
                // The installer logs an exception that a custom action lets out, and the action fails.
                Console.WriteLine(exception.InnerException);
                result = ActionResult.Failure;
            }

            Console.WriteLine("result: " + result);
            return result == ActionResult.Failure ? 1 : 0;
        }
    }
}
