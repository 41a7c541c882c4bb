// Stand-in for the Windows service control manager, the driver's event signals and session
// changes. It runs a service program through its own Main, starts the services that Main hands
// to ServiceBase.Run, then reads commands from standard input:
//   signal NAME      sets the named event Global\NAME (Mono's named events do not cross processes)
//   session REASON   passes a session change, e.g. session SessionLogon
//   stop             stops the services and ends, as does the end of input
using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace ServiceHost
{
    static class Program
    {
        private static ServiceBase[] s_services = new ServiceBase[0];

        /// <summary>
        /// Runs the service program named by the first argument, passing it the rest.
        /// </summary>
        static void Main(string[] args)
        {
            // Mono's ServiceBase.Run hands the services to this callback when it is set.
            FieldInfo runService = typeof(ServiceBase).GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic);
            runService.SetValue(null, Delegate.CreateDelegate(runService.FieldType,
                typeof(Program).GetMethod("TakeServices", BindingFlags.Static | BindingFlags.NonPublic)));
            MethodInfo main = Assembly.LoadFrom(args[0]).EntryPoint;
            main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { args.Skip(1).ToArray() });

            Call("OnStart", new object[] { new string[0] });
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                SessionChangeReason reason;
                if (words[0] == "signal" && words.Length == 2)
                {
                    using (var driverEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + words[1]))
                    {
                        driverEvent.Set();
                    }
                }
                else if (words[0] == "session" && words.Length == 2 && Enum.TryParse(words[1], out reason))
                {
                    object description = Activator.CreateInstance(typeof(SessionChangeDescription),
                        BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { reason, 1 }, null);
                    Call("OnSessionChange", new[] { description });
                }
                else
                {
                    Console.WriteLine("unknown command: " + line);
                }
            }
            Call("OnStop", new object[0]);
        }

        private static void TakeServices(ServiceBase[] services)
        {
            s_services = services;
        }

        private static void Call(string method, object[] arguments)
        {
            foreach (ServiceBase service in s_services)
            {
                typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, arguments);
            }
        }
    }
}
