using System;
using System.Windows.Forms;
using Unity;
using BelsaNex.Services;
using BelsaNex.WinForms;

namespace BelsaNex
{
    public static class Program
    {
        /// <summary>
        /// The main entry point: builds the container, opens the shell with the Configuration view
        /// and runs it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            using (IUnityContainer container = CreateContainer())
            {
                Application.Run(OpenShell(container));
            }
        }

        /// <summary>
        /// Registers the program's services, each as a single instance.
        /// </summary>
        public static IUnityContainer CreateContainer()
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterSingleton<IEventMonitorService, EventMonitorService>();
            container.RegisterSingleton<IShellService, FormMain>();
            container.RegisterSingleton<IDocumentManager, DocumentManagerService>();
            container.RegisterSingleton<IAddpService, AddpService>();
            container.RegisterSingleton<ITechPointDeviceService, TechPointDeviceService>();
            container.RegisterSingleton<ISampleTextEditorDocumentType, SampleTextEditorDocumentFactory>();
            return container;
        }

        /// <summary>
        /// Registers the document types with the document manager, opens the Configuration view
        /// and returns the shell.
        /// </summary>
        public static FormMain OpenShell(IUnityContainer container)
        {
            IShellService shell = container.Resolve<IShellService>();
            container.Resolve<IDocumentManager>().Register((IDocumentFactory)container.Resolve<ISampleTextEditorDocumentType>());
            Configuration configuration = container.Resolve<Configuration>();
            configuration.WindowState = FormWindowState.Maximized;
            shell.OpenForm(configuration);
            return (FormMain)shell;
        }
    }
}
