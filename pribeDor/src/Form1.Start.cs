using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using Belvador;
using EllaTix;

namespace pribeDor
{
    public partial class Form1 : Form
    {
        private Color btnBackColor;
        private Color btnBackColorFocus;
        private Color btnBackColorSkip;
        private string sqlitePath;
        private eProgramLevel _ProgramLevel;
        private bool validationCheck;
        private string strhostname;
        private string[] ipString;
        private string stripaddress;
        private string webSitePort;
        private static readonly object _LogLock = new object();

        /// <summary>
        /// The wizard runs from its own folder (Directorys), which holds EnterpriseSetup.xml and
        /// ConfigData; the folder above it is the installation folder, where the gateway server
        /// goes into "Enterprise Server". The local store is the SQLite file the app.config's
        /// SQLite connection string names; it is created on the first start.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            Directorys = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            installDirectory = Path.GetDirectoryName(Directorys);
            themeDict = XDocument.Load(Path.Combine(Directorys, "EnterpriseSetup.xml")).Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);

            sqlitePath = Database.DefaultProvider.ConnectionString.Substring(Database.DefaultProvider.ConnectionString.IndexOf('=') + 1);
            if (!File.Exists(sqlitePath))
                CreateSQLITEDB();
            activationKey = EnterpriseSetup.Find("activationKey").Value;

            SetFormColors();
            SetFormStyles();

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        cmboWebSiteIpAddress.Items.Add(nic.Name + " - " + address.Address);
            cmboWebSiteIpAddress.SelectedIndex = 0;
            cmbxUseSSL.SelectedIndex = 0;
        }

        /// <summary>Appends a line to EnterpriseSetup.log beside the local store.</summary>
        private void Log(string message)
        {
            lock (_LogLock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(Path.GetDirectoryName(sqlitePath), "EnterpriseSetup.log"), DateTime.UtcNow.ToString("u") + " " + message + Environment.NewLine);
                }
                catch (Exception)
                {
                    // A log that cannot be written does not stop the step that logs.
                }
            }
        }
    }
}
