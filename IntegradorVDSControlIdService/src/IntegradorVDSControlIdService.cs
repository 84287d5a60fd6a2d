/*
 * Runs as a Windows service that hosts eight WCF services in one process, each in its own
 * ServiceHost. OnStart creates and opens every host in a fixed order, and OnStop closes them in
 * that same order and clears each field. The hosts are built from a service type alone, so their
 * endpoints come from configuration rather than from this code. The installer class registers the
 * process under the same service name that InitializeComponent sets.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.IO.Ports;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceProcess;

namespace IntegradorVDSControlIdService
{
    class IntegradorVDSControlIdService : ServiceBase
    {
        /// <summary>
        /// There is one host per service type; a null field means that host is not open.
        /// </summary>
        private ServiceHost serviceHost;
        private ServiceHost serviceHostForAcesso;
        private ServiceHost serviceHostHikvision;
        private ServiceHost serviceHostBravas;
        private ServiceHost serviceHostZKteco;
        private ServiceHost serviceHostIntelbras;
        private ServiceHost serviceHostAlphadigi;
        private ServiceHost serviceHostTotem;

        public IntegradorVDSControlIdService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each block closes any host still held before replacing it, so a second start without a
        /// stop doesn't leave an old host bound to the same address. If one Open throws, the
        /// exception leaves OnStart, and the hosts opened before it stay open.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            if (serviceHost != null) serviceHost.Close();
            serviceHost = new ServiceHost(typeof(ControlIdService));
            serviceHost.Open();

            if (serviceHostForAcesso != null) serviceHostForAcesso.Close();
            serviceHostForAcesso = new ServiceHost(typeof(ForAcessoService));
            serviceHostForAcesso.Open();

            if (serviceHostHikvision != null) serviceHostHikvision.Close();
            serviceHostHikvision = new ServiceHost(typeof(HikvisionService));
            serviceHostHikvision.Open();

            if (serviceHostBravas != null) serviceHostBravas.Close();
            serviceHostBravas = new ServiceHost(typeof(BravasService));
            serviceHostBravas.Open();

            if (serviceHostZKteco != null) serviceHostZKteco.Close();
            serviceHostZKteco = new ServiceHost(typeof(ZKtecoService));
            serviceHostZKteco.Open();

            if (serviceHostIntelbras != null) serviceHostIntelbras.Close();
            serviceHostIntelbras = new ServiceHost(typeof(IntelbrasService));
            serviceHostIntelbras.Open();

            if (serviceHostAlphadigi != null) serviceHostAlphadigi.Close();
            serviceHostAlphadigi = new ServiceHost(typeof(AlphadigiService));
            serviceHostAlphadigi.Open();

            

            if (serviceHostTotem != null) serviceHostTotem.Close();
            serviceHostTotem = new ServiceHost(typeof(API.TotemService));
            // The CORS behavior is added before Open because a WCF host's description can no
            // longer be changed once it is open.
            serviceHostTotem.Description.Behaviors.Add(new Support.CorsServiceBehavior());
            serviceHostTotem.Open();
        }

        /// <summary>
        /// Each host is closed and its field set to null, so a later OnStart finds nothing to close
        /// and builds fresh hosts.
        /// </summary>
        protected override void OnStop()
        {
            if (serviceHost != null)
            {
                serviceHost.Close();
                serviceHost = null;
            }

            if (serviceHostForAcesso != null)
            {
                serviceHostForAcesso.Close();
                serviceHostForAcesso = null;
            }

            if (serviceHostHikvision != null)
            {
                serviceHostHikvision.Close();
                serviceHostHikvision = null;
            }

            if (serviceHostBravas != null)
            {
                serviceHostBravas.Close();
                serviceHostBravas = null;
            }

            if (serviceHostZKteco != null)
            {
                serviceHostZKteco.Close();
                serviceHostZKteco = null;
            }

            if (serviceHostIntelbras != null)
            {
                serviceHostIntelbras.Close();
                serviceHostIntelbras = null;
            }

            if (serviceHostAlphadigi != null)
            {
                serviceHostAlphadigi.Close();
                serviceHostAlphadigi = null;
            }

            if (serviceHostTotem != null)
            {
                serviceHostTotem.Close();
                serviceHostTotem = null;
            }

        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the component container only on an explicit dispose, then lets ServiceBase
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The name set here has to match the ServiceName in the installer below, or the service
        /// control manager won't find this service under the installed name.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Integrador";
        }
    }

    /// <summary>
    /// RunInstaller(true) lets installation tools find this class and register the service.
    /// </summary>
    [RunInstaller(true)]
    public class IntegradorVDSControlIdServiceInstaller : Installer
    {
        public IntegradorVDSControlIdServiceInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            // Configurar o ServiceProcessInstaller
            processInstaller.Account = ServiceAccount.LocalSystem;
            // The credentials stay null because the LocalSystem account needs none.
            processInstaller.Username = null;
            processInstaller.Password = null;

            // Configurar o ServiceInstaller
            serviceInstaller.ServiceName = "Integrador";
            serviceInstaller.DisplayName = "Integrador Service";
            // Automatic start makes Windows start the service at boot without a manual start.
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            serviceInstaller.Description = "Integrador Control Id";

            // Adicionar ambos os instaladores à coleção do instalador
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }


}
