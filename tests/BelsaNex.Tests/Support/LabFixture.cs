using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BelsaNex.Services;
using BelsaNex.ViewModels;
using BelsaNex.WinForms;
using Unity;
using Xunit;

namespace BelsaNex.Tests.Support
{
    [CollectionDefinition("Lab")]
    public class LabCollection : ICollectionFixture<LabFixture>
    {
    }

    /// <summary>
    /// The program as Program.Main joins it (container, shell, Configuration view), made once on
    /// the UI thread, working against the lab's units (stubs/lab, run inside belsa-pc).
    /// </summary>
    public class LabFixture : IDisposable
    {
        public const string TECHPOINT_IP = "10.77.0.2";
        public const string TECHNODE1_IP = "10.77.0.3";
        public const string TECHNODE2_IP = "10.77.0.4";

        public IUnityContainer Container { get; private set; }
        public FormMain Shell { get; private set; }

        public LabFixture()
        {
            Ui.Run(() =>
            {
                Container = Program.CreateContainer();
                Shell = Program.OpenShell(Container);
                Shell.Show();
            });
        }

        public static string LabDir
        {
            get { return Environment.GetEnvironmentVariable("BELSA_LAB_DIR") ?? "/tmp/belsa-lab"; }
        }

        public static string UnitFolder(string unitFolder)
        {
            return Path.Combine(LabDir, unitFolder);
        }

        public static string RepoFile(string relativePath)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "BelsaNex.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, relativePath);
        }

        public T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>
        /// Searches TechNodes through the ADDP service and returns the one at the address.
        /// </summary>
        public TechNodeDevice FindTechNode(string ipAddress)
        {
            IAddpService service = Resolve<IAddpService>();
            int count = service.SearchDevices();
            return Enumerable.Range(0, count).Select(service.GetTechNodeDeviceAt).SingleOrDefault(d => d.IpAddress == ipAddress);
        }

        /// <summary>
        /// Searches TechPoints (again while the unit is silent after a restart) and returns the
        /// one found.
        /// </summary>
        public TechPointDevice FindTechPoint()
        {
            ITechPointDeviceService service = Resolve<ITechPointDeviceService>();
            for (int attempt = 0; attempt < 3; attempt++)
            {
                if (service.SearchDevices() > 0)
                    return (TechPointDevice)service.GetDeviceAt(0);
            }
            return null;
        }

        /// <summary>
        /// Releases the ADDP COM object on the UI thread, which the runtime would otherwise do
        /// from its finalizer after that thread is gone.
        /// </summary>
        public void Dispose()
        {
            Ui.Run(() =>
            {
                Shell.Dispose();
                Marshal.FinalReleaseComObject(Resolve<IAddpService>().AddpComWrapper);
            });
        }
    }
}
