// Lab stand-in for a TechPoint unit: entry point (mono TechPointUnit.exe [--conf FILE] [--key value]...).
using System;
using System.Threading;

namespace BelsaNex.Stubs.TechPointUnit
{
    /// <summary>
    /// Starts one stand-in unit and serves until SIGTERM or Ctrl-C.
    /// </summary>
    public static class Program
    {
        private const string MONO_POSIX = ", Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";

        private const string USAGE =
            "usage: mono TechPointUnit.exe [--conf|--config FILE] [--KEY VALUE | --KEY=VALUE]...\n" +
            "  FILE defaults to unit.conf beside the program; keys: name product vendor version address\n" +
            "  netmask gateway mac dhcp password restart-silence port";

        public static int Main(string[] args)
        {
            if (args.Length == 1 && (args[0] == "--help" || args[0] == "-h"))
            {
                Console.WriteLine(USAGE);
                return 0;
            }

            TpUnitSettings settings;
            try
            {
                settings = TpUnitSettings.FromArgs(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("TechPointUnit: " + ex.Message);
                Console.Error.WriteLine(USAGE);
                return 2;
            }

            try
            {
                using (var unit = new TpUnit(settings))
                {
                    HookStopSignals(unit.Stop);
                    unit.Run();
                }
            }
            catch (Exception ex)
            {
                Log("Failed: {0}", ex.Message);
                return 1;
            }

            Log("Stopped");
            return 0;
        }

        /// <summary>
        /// One line to stdout, with the time.
        /// </summary>
        public static void Log(string format, params object[] args)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + string.Format(format, args));
            Console.Out.Flush();
        }

        /// <summary>
        /// Under Mono, SIGTERM and SIGINT are caught through Mono.Posix's UnixSignal (loaded by
        /// name, so the build needs no Mono assembly); elsewhere Ctrl-C through CancelKeyPress.
        /// </summary>
        private static void HookStopSignals(Action stop)
        {
            Type signalType = Type.GetType("Mono.Unix.UnixSignal" + MONO_POSIX);
            Type signumType = Type.GetType("Mono.Unix.Native.Signum" + MONO_POSIX);
            if (signalType == null || signumType == null)
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    Log("Ctrl-C: stopping");
                    stop();
                };
                return;
            }

            foreach (string name in new[] { "SIGTERM", "SIGINT" })
            {
                var signal = (WaitHandle)Activator.CreateInstance(signalType, Enum.Parse(signumType, name));
                string signalName = name;
                new Thread(() =>
                {
                    signal.WaitOne();
                    Log("{0}: stopping", signalName);
                    stop();
                }) { IsBackground = true }.Start();
            }
        }
    }
}
