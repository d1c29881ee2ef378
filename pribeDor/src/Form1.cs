/*
 * Drives an installer and configuration wizard for a web site, its gateway service and its SQL
 * Server database. It first checks prerequisites: the OS version, the MVC 4 registry key, the .NET
 * 4.5 release key, the W3SVC service and the SQL login's language. It then creates the database,
 * or upgrades it by running script folders in version order, and writes the connection string into
 * the service and web config templates. It also sets up the IIS site and pool, opens a firewall
 * port, fills in SMTP fields and stores enterprise licence settings. The form's text boxes supply
 * server, database, user and password; sqlConnStr is set by the connection checks before
 * DataBaseVersion reads it, and ConnectionStr, set by createDB, is what ExecuteNonQuery and
 * ExecuteScalar connect with.
 */
using Microsoft.Win32;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Belvador;
using EllaTix;
using System.Data.SqlClient;

namespace pribeDor
{
    public partial class Form1 : Form
    {
        #region variables
        /// <summary>
        /// Install mode; the code compares it with "Update" (which allows an existing database and
        /// loads stored SMTP values) and "Repair" (which also loads stored SMTP values).
        /// </summary>
        private string _InstallationType;
        string installDirectory;
        string activationKey;
        string WebsitePhysicalPath = "";
        string ConnectionStr;
        string DBConnection;
        string servicePath; 
        string server;
        string databaseName;
        string userName;
        string password;
        /// <summary>
        /// Base folder that all template and upgrade paths are built on; it is static, so every
        /// form instance shares it.
        /// </summary>
        public static string Directorys;
        int inboundPort;
        private Version codeVersion = null;
        //Used in the the code. Do not remove or change
        string poolName = "";
        string strWebsitename;
        string bindinginfo;
        private TextBox txtbxPassword;
        private TextBox txtbxUserName;
        private TextBox txtbxDBName;
        private TextBox txtbxServerName;
        private ComboBox cmbxUseSSL;
        private TextBox txtReturnPath;
        private TextBox txtFName;
        private TextBox txtPassword;
        private TextBox txtUser;
        private TextBox txtPort;
        private TextBox txtSMTPHost;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label label50;
        private TextBox txtFEmailAddy;
        private Panel pnlPreReq;
        private System.Windows.Forms.Label lblOS;
        private System.Windows.Forms.Label lblSQL;
        private System.Windows.Forms.Label lblNet;
        private System.Windows.Forms.Label lblMVC4;
        private System.Windows.Forms.Label lblIIS;
        private System.Windows.Forms.Label imgNet;
        private System.Windows.Forms.Label imgMVC4;
        private System.Windows.Forms.Label imgIIS;
        private System.Windows.Forms.Label imgOS;
        private Button btnTestCredentials;
        private TextBox txtPasswordTest;
        private TextBox txtUserNameTest;
        private TextBox txtServerNameTest;
        /// <summary>
        /// Set only by ConnectionTest: true when the test login's default language is English,
        /// false after any other result or error.
        /// </summary>
        private bool databaseConnectionValid;
        private System.Windows.Forms.Label imgSQL;
        /// <summary>
        /// Connection string shared between the connection checks and the DataBaseVersion getter,
        /// which uses it as the provider connection string. TestConnection must assign it before
        /// reading DataBaseVersion.
        /// </summary>
        private string sqlConnStr;

        /// <summary>
        /// Static key-to-string settings (paths, SMTP defaults). Indexing a missing key throws
        /// KeyNotFoundException, so every key read here must be present.
        /// </summary>
        public static Dictionary<string, string> themeDict;

        
        #endregion
        #region FormsPages
            #region Initial_Setup
            #region Set_ActivationKey
            /// <summary>
            /// Stores the enterprise type, key and expiration as app settings in the target
            /// database. The key comes from pid, and the type and expiration are parsed from the
            /// activation key. Any failure is only logged: bad Base64, fewer than three '|' fields,
            /// an unparsable date or a database error.
            /// </summary>
            public void setConfigValues(string pid, string activationKey)
        {
            try
            {
                 // The parameter shadows the activationKey field. The text is Base64 of UTF-8 and
                 // is split on '|'; field 0 is the type and field 2 the base date, and field 1 is
                 // not read here.
                 string[] contractArray = Encoding.UTF8.GetString(Convert.FromBase64String(activationKey)).Split('|');
                var EnterpriseType = contractArray[0];
                var EnterpriseKey = pid;
                var EnterpriseExpiration = contractArray[2];
                // Only the two trial types get a dated expiry: base date plus 60 days for
                // EnterpriseTrial, or plus 380 for EnterpriseLite. For example, a base date D in
                // EnterpriseTrial stores D+60 days, formatted with DateTime.ToString in the
                // current culture.
                if (EnterpriseType == "EnterpriseTrial" || EnterpriseType == "EnterpriseLite")
                {
                    var trialDays = 380;
                    if (EnterpriseType == "EnterpriseTrial")
                    {
                        trialDays = 60;
                    }
                    var date = EnterpriseExpiration.ToDateTime();
                    date = date.AddDays(trialDays);
                    EnterpriseExpiration = date.ToString();
                }
                else
                {
                    // Every other type stores an empty expiration.
                    EnterpriseExpiration = "";
                }
                // The connection string is built from the database page's text boxes, so those
                // must hold the target server and database before this runs.
                EllaTix.Database.UsingProvider("SqlServer", () =>
                {
                    EllaTix.Database.DefaultProvider.ConnectionString= string.Format("Server={0};Database={1};Uid={2};Pwd={3};", txtbxServerName.Text, txtbxDBName.Text,
                              txtbxUserName.Text, QuoteConnValue(txtbxPassword.Text));
                    

                    ConfigData.SetAppSettings("EnterpriseType", EnterpriseType);
                    ConfigData.SetAppSettings("EnterpriseKey", EnterpriseKey);
                    ConfigData.SetAppSettings("EnterpriseExpiration", EnterpriseExpiration);
                   
                });

            }
            catch
            {
                // Errors are swallowed here, so callers cannot tell from the return whether the
                // settings were written.
                Log("Could not save Enterprise config values.");
            }
        }
            #endregion
            #region Pre_Req
            /// <summary>
            /// Checks each prerequisite, updates its icon and label colour, and shows a message for
            /// each failure. Returns false only when MVC 4, .NET 4.5 or IIS failed and the
            /// OverridePreReq app setting is not true.
            /// </summary>
            public bool ArePreReqsMet()
        {
            Bitmap Failed = new Bitmap(pribeDor.Properties.Resources.Failed);
            Bitmap Found = new Bitmap(pribeDor.Properties.Resources.Found);
            Bitmap Alert = new Bitmap(pribeDor.Properties.Resources.Alert);
            bool Met = true;
            // An unsupported OS only raises an alert and leaves Met untouched, so it never blocks
            // the install by itself.
            if (!isValidOS())
            {
                imgOS.Image = Alert;
                lblOS.ForeColor = System.Drawing.Color.Black;
                MessageBox.Show("The Operating system is unsupported.  Only Windows Server 2012, Windows 10, or later are supported. Current OS may cause unexpected issues. Install at your own risk.", "Invalid Operating system", MessageBoxButtons.OK);

            }
            else
            {
                imgOS.Image = Found;
                lblOS.ForeColor = System.Drawing.Color.ForestGreen;
            }
            if (!isMVC4Installed())
            {
                imgMVC4.Image = Failed;
                lblMVC4.ForeColor = System.Drawing.Color.Black;
                MessageBox.Show(" ASP.NET MVC 4 is not installed, please install before continuing", "Missing Pre-requisite", MessageBoxButtons.OK);
                Met = false;
            }
            else
            {
                imgMVC4.Image = Found;
                lblMVC4.ForeColor = System.Drawing.Color.ForestGreen;
            }
            if (!isFourPointFive())
            {
                imgNet.Image = Failed;
                lblNet.ForeColor = System.Drawing.Color.Black;
                // Answering Yes opens the download page through the shell and continues with Met
                // false. Answering No shows a notice and ends the process with exit code 2.
                if (MessageBox.Show("you must install .net 4.5 to continue this proccess. Do you want to install .net 4.5", ".Net 4.5 Not Installed", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    Process install = new Process();
                    try
                    {
                        install.StartInfo.UseShellExecute = true;
                        install.StartInfo.FileName = ("http://www.microsoft.com/en-us/download/details.aspx?id=30653");
                        install.Start();
                    }
                    catch (Exception ex)
                    {
                        Log(ex.Message);
                        MessageBox.Show("This will shut down your configuration utility", "", MessageBoxButtons.OK);
                        // If the download page cannot be launched, the tool logs the error and
                        // exits with code 1011.
                        Environment.Exit(1011);
                    }
                }
                else
                {
                    MessageBox.Show("This will shut down your configuration utility", "", MessageBoxButtons.OK);
                    Environment.Exit(2);
                }
                // Reached only after Yes, since both exit paths terminate the process first.
                Met = false;
            }
            else
            {
                imgNet.Image = Found;
                lblNet.ForeColor = System.Drawing.Color.ForestGreen;
            }
            if (!isIISRunning())
            {
                imgIIS.Image = Failed;
                lblIIS.ForeColor = System.Drawing.Color.Black;
                MessageBox.Show("IIS Is either not running or installed", "IIS NOT RUNNING", MessageBoxButtons.OK);
                Met = false;
            }
            else
            {
                imgIIS.Image = Found;
                lblIIS.ForeColor = System.Drawing.Color.ForestGreen;
            }
            // Reading OverridePreReq through ToBool lets a configured true value proceed past
            // failed checks.
            if (!Met && !ConfigurationManager.AppSettings["OverridePreReq"].ToBool())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// MVC 4 counts as installed when this dependency key exists in the 32-bit registry view;
        /// its values are not read.
        /// </summary>
        public static bool isMVC4Installed()
        {
            using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey subKey = hive.OpenSubKey("SOFTWARE\\Classes\\Installer\\Dependencies\\Microsoft.ASP.NET.mvc_runtime,v4"))
                {
                    if (subKey != null)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Accepts major version 10, or version 6.3 only when ProductOptions reports "ServerNT".
        /// Registry value names are case-insensitive, so "ProductTYPE" finds ProductType. Any other
        /// version returns false.
        /// </summary>
        public static bool isValidOS()
        {
            OperatingSystem os;
            try
            {
                os = Environment.OSVersion;
                //win10
                if (os.Version.Major == 10)
                {
                    return true;
                }
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(" An error occured while detecting your OS: \n" + ex.Message, "ERROR",
                                               MessageBoxButtons.YesNo);
                return false;
            }

            //Version 6.3, server editions only
            if (os.Version.Major == 6 && os.Version.Minor == 3)
            {
                // The 32-bit view is opened explicitly so the same key path is read from both 32-
                // and 64-bit processes.
                using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey key =
                        hive.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\ProductOptions"))
                    {
                        // Convert.ToString turns a missing value into an empty string, which fails
                        // the "ServerNT" comparison.
                        string productType = Convert.ToString(key.GetValue("ProductTYPE"));
                        if (productType.Equals("ServerNT"))
                            return true;
                    }
                   
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the W3SVC service exists and is in the Running state. A missing service
        /// throws inside the try and yields false, as does a stopped or paused one.
        /// </summary>
        public static bool isIISRunning()
        {
            try
            {
                ServiceController controller = new ServiceController("W3SVC");
                if (controller != null)
                {
                    if (controller.Status == ServiceControllerStatus.Running)
                        return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Reads the .NET 4 Full "Release" DWORD and maps it through CheckFor45DotVersion.
        /// </summary>
        public static bool isFourPointFive()
        {
            using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey subKey = hive.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {

                    // Convert.ToInt32 of a missing value gives 0, which maps to the "No ..."
                    // string.
                    int key = Convert.ToInt32(subKey.GetValue("Release"));
                    var version = CheckFor45DotVersion(key);
                    // Every success string starts with a version number, and only the fallback
                    // contains "no" once lowercased. For example, 378675 gives "4.5.1 or later"
                    // and returns true, while 300000 gives the fallback and returns false.
                    if (!version.ToLower().Contains("no"))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Thresholds are checked from highest to lowest so the first match is the newest version
        /// reached. For example, 379000 fails the first test, passes the second and returns "4.5.1
        /// or later".
        /// </summary>
        private static string CheckFor45DotVersion(int releaseKey)
        {
            if (releaseKey >= 379893)
            {
                return "4.5.2 or later";
            }
            if (releaseKey >= 378675)
            {
                return "4.5.1 or later";
            }
            if (releaseKey >= 378389)
            {
                return "4.5 or later";
            }
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return "No 4.5 or later version detected";
        }

        /// <summary>
        /// Adds a TCP and a UDP globally-open-port entry, both named, enabled and with scope all,
        /// to the current firewall profile. It does so only when no existing entry already uses
        /// inboundPort, and then reports the outcome on label50.
        /// </summary>
        private void openFireWallPort(int inboundPort)
        {
            NetFwTypeLib.INetFwMgr fwMgr = null;
            NetFwTypeLib.INetFwOpenPorts openPorts;
            // If the inbound port is already open, no rules are added.
            bool add3000 = false;

            try
            {
                // The firewall manager is created late-bound from its COM ProgID, so no
                // compile-time COM class reference is needed.
                Type tFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(tFwMgr);
                openPorts = fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;
                // Only the port number is compared, so an existing entry of either protocol on
                // that port counts as already open.
                foreach (NetFwTypeLib.INetFwOpenPort p in openPorts)
                {
                    if (p.Port == inboundPort)
                        add3000 = true;
                }
            }
            catch (Exception ex)
            {
                // Both catch blocks rethrow a plain Exception carrying only the message, so
                // callers see neither the original exception type nor its stack.
                throw new Exception(ex.Message);
            }
            try
            {
                if (!add3000)
                {
                    NetFwTypeLib.INetFwProfile profile;
                    NetFwTypeLib.INetFwOpenPort myOpenPort, myOpenPortUdp;

                    // Each rule needs its own FWOpenPort object, so one is made per protocol from
                    // the same type.
                    Type t = Type.GetTypeFromProgID("HNetCfg.FWOpenPort");

                    myOpenPort = (NetFwTypeLib.INetFwOpenPort)Activator.CreateInstance(t);
                    myOpenPortUdp = (NetFwTypeLib.INetFwOpenPort)Activator.CreateInstance(t);

                    profile = fwMgr.LocalPolicy.CurrentProfile;

                    myOpenPort.Scope = NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                    myOpenPort.Enabled = true;
                    myOpenPort.Protocol = NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                    myOpenPort.Name = "Enterprise Gateway Server Tcp Inbound Port";
                    myOpenPort.Port = inboundPort;

                    myOpenPortUdp.Scope = NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                    myOpenPortUdp.Enabled = true;
                    myOpenPortUdp.Protocol = NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
                    myOpenPortUdp.Name = "Enterprise Gateway Server Udp Inbound Port";
                    myOpenPortUdp.Port = inboundPort;

                    profile.GloballyOpenPorts.Add(myOpenPort);
                    profile.GloballyOpenPorts.Add(myOpenPortUdp);
                    // label50 is updated through Invoke so the write runs on the control's UI
                    // thread whichever thread calls this method.
                    label50.Invoke(new Action(() =>
                    {
                        label50.Text = string.Format("inbound port: {0} is now able to recieve traffic.", inboundPort);
                    }));
                }
                else
                    label50.Invoke(new Action(() =>
                    {
                        label50.Text = string.Format("inbound port: {0} is already an open port", inboundPort);
                    }));
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
            #endregion
            #region VerifyConnection
            /// <summary>
            /// Reads and writes the database schema version stored as the "DBVersion" config value.
            /// The getter sets the provider connection string to sqlConnStr; the setter assigns
            /// none itself and uses whatever the current provider connection is.
            /// </summary>
            private System.Version DataBaseVersion
        {
            get
            {
                string version = string.Empty;
                EllaTix.Database.UsingProvider("SqlServer", () =>
                {
                    EllaTix.Database.DefaultProvider.ConnectionString = sqlConnStr;
                try
                {
                    
                    if (!string.IsNullOrWhiteSpace(ConfigData.Find("DBVersion").Value))
                        version = ConfigData.FindValue("DBVersion");
                    else
                    {
                        ConfigData info = ConfigData.Find("DBVersion");
                        info.Value = "4.0.0.0";
                        info.Save();
                        version = ConfigData.FindValue("DBVersion");
                    }
                }
                catch (Exception ex)
                {
                    // When the config table or file cannot be opened, the version is written as
                    // the running assembly's version, so no upgrade is found to be needed. Any
                    // other error is rethrown with its message only.
                    if (ex.Message.Contains("no such table") || ex.Message.Contains("unable to open database file"))
                    {
                        DataBaseVersion = Assembly.GetExecutingAssembly().GetName().Version;
                        version = DataBaseVersion.ToString();
                    }
                    else
                        throw new Exception(ex.Message);
                }
                });

                // An empty result falls back to 3.1.2.6. A non-empty string that is not a valid
                // version makes the Version constructor throw.
                if (String.IsNullOrEmpty(version))
                    return new Version(3, 1, 2, 6);
                else return new Version(version);
            }
            // Saves the value through ConfigData.Find("DBVersion"), so that entry must already
            // exist or be creatable by Find.
            set
            {
                ConfigData version = ConfigData.Find("DBVersion");
                version.Value = value.ToString();
                version.Save();
            }
        }

        /// <summary>
        /// Validates the form fields, rejects an existing database unless the install type is
        /// "Update", and then brings the schema up to the running code version. Outcomes such as
        /// "already exists" and "up to date" are reported by throwing. The catch rewrites known SQL
        /// messages into friendlier ones before rethrowing.
        /// </summary>
        private void TestConnection(string ConnectionStr)
        {
            try
            {

                if (txtbxDBName.Text.Length == 0)
                    throw new Exception("Database Name is required");
                if (txtbxServerName.Text.Length == 0)
                    throw new Exception("Server  Name is required");
                // This check connects at server level, with no Database key, so it works before
                // the target database exists.
                if (CheckDatabaseExists(string.Format("Server={0};Uid={1};Pwd={2};", txtbxServerName.Text,
                                                                                   txtbxUserName.Text,
                                                                                   QuoteConnValue(txtbxPassword.Text)), txtbxDBName.Text) && _InstallationType != "Update")
                {
                    label47.Text = "Database already exist.";
                    throw new Exception("This database already exists.");
                }
                else
                {
                    // Must be set before DataBaseVersion is read, because the getter uses it as
                    // the connection string.
                    sqlConnStr = string.Format("Server={0};Database={1};Uid={2};Pwd={3};", txtbxServerName.Text, txtbxDBName.Text,
                                                                                           txtbxUserName.Text, QuoteConnValue(txtbxPassword.Text));
                    var codeVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    var dbVersion = DataBaseVersion;
                    // Every subfolder name under the upgrade path must parse as a Version, or the
                    // sort below throws.
                    string[] directorys = Directory.GetDirectories(Directorys + themeDict["UpgradePath"]);
                    string[] tempdir = new string[directorys.Length];
                    // Equal versions are reported by throwing. When the database is newer than the
                    // code, neither branch runs and nothing changes.
                    if (codeVersion == dbVersion)
                    {

                        label47.Text = "This database is up to date.";
                        throw new Exception("This database is up to date.");
                    }
                    else if (codeVersion > dbVersion)
                    {
                        // Strips the base path so only the version-named folder remains.
                        for (int i = 0; i < directorys.Length; i++)
                        {
                            tempdir[i] = directorys[i].Replace(Directorys + "\\ConfigData\\Upgrade Installation\\", "");
                        }
                        Array.Sort(tempdir, (a, b) => new Version(a).CompareTo(new Version(b)));
                        EllaTix.Database.UsingProvider("SqlServer", () =>
                        {
                            EllaTix.Database.DefaultProvider.ConnectionString = sqlConnStr;
                            // Folders run in version order. Because DataBaseVersion is only updated
                            // after the loop, every folder newer than the starting version runs.
                            for (int i = 0; i < tempdir.Length; i++)
                            {
                                if (DataBaseVersion < new Version(tempdir[i]))
                                {
                                    RunScriptFromFolder(ConnectionStr, Directorys + "\\ConfigData\\Upgrade Installation\\" + tempdir[i]);
                                }
                            }
                            // The version is recorded only after every folder succeeds. A failed
                            // script leaves the old version stored, so those folders run again on
                            // the next attempt.
                            label47.Text = "Database upgraded from version '" + dbVersion + "' to version '" + codeVersion + "'";
                            DataBaseVersion = codeVersion;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Message matching is by prefix or suffix on the SQL Server text, so a localized
                // or reworded message falls to the generic branch.
                if (ex.Message.StartsWith("Login failed for user"))
                {
                    Log("Login failed for user" + DateTime.UtcNow);
                    throw new Exception(string.Format("Login Failed:\r\nCommon reasones why this could happen is a misspelled username or password.\r\nPlease check both and try again. "));
                }
                else if (ex.Message.EndsWith("(provider: SQL Network Interfaces, error: 26 - Error Locating Server/Instance Specified)"))
                {
                    Log("(provider: SQL Network Interfaces, error: 26 - Error Locating Server/Instance Specified)" + DateTime.UtcNow);
                    throw new Exception(string.Format("SQL Network Interfaces, error: 26\r\nCommon reason for this error Server does not exist or instance of the server is not started"));

                }
                else if (ex.Message.StartsWith("This database already exists."))
                {
                    Log("Database failed to create. Database Name already in use. " + DateTime.UtcNow);
                    throw new Exception(string.Format("Failed to create Database:\r\nDatabase " + txtbxDBName.Text + " already Exists. Delete or rename and try again."));
                }
                else
                {
                    Log(ex.Message + DateTime.UtcNow);
                    throw new Exception(ex.Message);
                }
            }
        }
            #endregion
            #region DatabaseSetup
        /// <summary>
        /// Verifies the test login and checks that its default language is English, then shows the
        /// result on the SQL prerequisite row. Success disables the test button and hides the
        /// prerequisite panel.
        /// </summary>
        private void ConnectionTest(string ConnectionStr)
        {
            try
            {
                if (txtServerNameTest.Text.Length == 0)
                    throw new Exception("Server  Name is required");

                // Server-level connection with no database, built from the test-page fields.
                sqlConnStr = string.Format("Server={0};Uid={1};Pwd={2};", txtServerNameTest.Text, txtUserNameTest.Text, QuoteConnValue(txtPasswordTest.Text));
                bool isEnglish = false;
                EllaTix.Database.UsingProvider("SqlServer", () =>
                {
                  
                    using (SqlConnection con = new SqlConnection(sqlConnStr))
                    {
                        // The login name is passed as a parameter. A name with no row in
                        // sys.sql_logins makes ExecuteScalar return null, whose ToString throws,
                        // so that case ends in the Failed state below.
                        string query = "SELECT default_language_name FROM sys.sql_logins WHERE Name = @name";
                        SqlCommand command = new SqlCommand(query, con);
                        command.Parameters.AddWithValue("@name", txtUserNameTest.Text ?? string.Empty);
                        using (command)
                        {
                            con.Open();
                            var result = command.ExecuteScalar();
                            // Accepts "english" or "us_english" in any letter case.
                            if (result.ToString().ToLower() == "english" || result.ToString().ToLower() == "us_english")
                            {
                                isEnglish = true;
                            }
                        }
                    }
                    
                    if (isEnglish)
                    {
                        imgSQL.Image = new Bitmap(pribeDor.Properties.Resources.Found);
                        lblSQL.ForeColor = System.Drawing.Color.ForestGreen;
                        lblSQL.Text = "Database Connection: Verified";
                        databaseConnectionValid = true;
                        // After a verified login the button stays disabled, so re-testing needs
                        // something else to enable it.
                        btnTestCredentials.Enabled = false;
                        pnlPreReq.Visible = false;
                    }
                    else
                    {
                        imgSQL.Image = new Bitmap(pribeDor.Properties.Resources.Failed);
                        lblSQL.ForeColor = System.Drawing.Color.Black;
                        lblSQL.Text = "User Name language is not set to us_english";
                        databaseConnectionValid = false;
                        btnTestCredentials.Enabled = true;
                        pnlPreReq.Visible = true;
                    }
                });
                   
            }
            catch (Exception)
            {
                    // Any error, including connection or login failure, shows Failed without a
                    // message and does not change the button or the panel.
                    imgSQL.Image = new Bitmap(pribeDor.Properties.Resources.Failed);
                    lblSQL.Text = "Database Connection: Failed";
                    databaseConnectionValid = false;
            }
        }

        /// <summary>
        /// Returns whether a database with this name exists on the server. It opens and disposes
        /// its own connection, and the connection string needs no Database key.
        /// </summary>
        public static bool CheckDatabaseExists(string connectionString, string databaseName)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            using (conn)
            {
                // The query yields 1 or 0, which ToBool turns into the result.
                string query = "IF EXISTS(SELECT * FROM master.dbo.sysdatabases where name = @name)BEGIN SELECT 1 END ELSE BEGIN SELECT 0 END";
                SqlCommand command = new SqlCommand(query, conn);
                command.Parameters.AddWithValue("@name", databaseName ?? string.Empty);
                using (command)
                {
                    conn.Open();
                    return command.ExecuteScalar().ToBool();
                }
            }
        }

            #endregion
            #region Final
        /// <summary>
        /// Builds the gateway service config from the template under Directorys by swapping its
        /// connectionStrings block for DBConnection. It replaces any existing config in the install
        /// folder and records that path in servicePath. The server, dbName, userName and password
        /// parameters are not read here.
        /// </summary>
        private void CreateServiceConf(string DBConnection, string server, string dbName, string userName, string password)
        {

            #region WirelessGateway Server


            var str = File.ReadAllText(Directorys + "\\ConfigData\\Enterprise_Service Config\\WirelessGatewayServer1.exe1.config");
            // Without Singleline, '.' stops at '\n', so only a block written on one line or spread
            // over exactly three lines matches. A block of any other shape is left as it is. "$"
            // is doubled so Regex.Replace does not read it as a group substitution.
            str = Regex.Replace(str, @"\<connectionStrings.+(\n.+\n)?.+<\/connectionStrings>", DBConnection.Replace("$", "$$"));



            // The old file is removed first so the write below creates a fresh file.
            if (File.Exists(installDirectory + "/Enterprise Server/WirelessGatewayServer.exe.config"))
            {
                File.Delete(installDirectory + "/Enterprise Server/WirelessGatewayServer.exe.config");
            }

            // servicePath keeps the forward-slash path exactly as written to disk.
            servicePath = installDirectory + "/Enterprise Server/WirelessGatewayServer.exe.config";
            File.WriteAllText(installDirectory + "/Enterprise Server/WirelessGatewayServer.exe.config", str);
            label47.Invoke(new Action(() =>
            {
                label47.Text = "WirelessGatewayServer.exe.config created Successfully.";
            }));
            Log("WirelessGatewayServer.exe.config created Successfully " + DateTime.UtcNow);
            #endregion


        }

        /// <summary>
        /// Rewrites Web.config in place under the site's physical path, swapping its
        /// connectionStrings block with the same regex and "$" escaping as the service config. The
        /// path comes from the WebsitePhysicalPath field, or from the theme settings when the field
        /// is blank.
        /// </summary>
        private void CreateWebConf(string DBConnection, string server, string dbName, string userName, string password)
        {
            // A blank or whitespace field falls back to themeDict["WebSitePhysicalPath"].
            string path = string.IsNullOrWhiteSpace(WebsitePhysicalPath) ? themeDict["WebSitePhysicalPath"].ToString() : WebsitePhysicalPath;
            var str = File.ReadAllText(path + "\\Web.config");
            // Same pattern as the service config: a connectionStrings block on one line or on
            // exactly three lines.
            str = Regex.Replace(str, @"\<connectionStrings.+(\n.+\n)?.+<\/connectionStrings>", DBConnection.Replace("$", "$$"));
            if (File.Exists(path + "\\Web.config"))
            {
                File.Delete(path + "\\Web.config");
                File.WriteAllText(path + "\\Web.config", str);
                label47.Invoke(new Action(() =>
                {
                    label47.Text = "Web.config created Successfully.";
                }));
                Log("Web.config created Successfully " + DateTime.UtcNow);
            }
            else
            {
                // Microsoft.Win32.SaveFileDialog is the WPF dialog, and the name the user picks is
                // read from FileName after it closes.
                Microsoft.Win32.SaveFileDialog saveFileDialog5 = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog5.FileName = "Web";
                saveFileDialog5.DefaultExt = ".config";
                saveFileDialog5.Filter = "All Files|*.*";
                saveFileDialog5.InitialDirectory = path;
                saveFileDialog5.ShowDialog();
                string filename = saveFileDialog5.FileName;
                // The file is written on a BackgroundWorker, so this method returns before that
                // write finishes.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler((s, eh) =>
                {
                    if (File.Exists(filename))
                        File.Delete(filename);
                    using (StreamWriter sw = File.CreateText(filename))
                    {
                        sw.Write(str);
                        Log("Web.config created Successfully " + DateTime.UtcNow);
                    }
                });
                worker.RunWorkerAsync(str);


            }
        }

        /// <summary>
        /// Opens a new connection from the ConnectionStr field for each call and disposes both
        /// command and connection afterward. ConnectionStr must be set first, for example by
        /// createDB.
        /// </summary>
        public void ExecuteNonQuery(string sql)
        {
            var conn = new SqlConnection(ConnectionStr);
            var cmd = new SqlCommand(sql, conn);
            using (cmd.Connection)
            using (cmd)
            {
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same connection handling as ExecuteNonQuery; returns the first column of the first row,
        /// or null when there are no rows.
        /// </summary>
        public object ExecuteScalar(string sql)
        {
            var conn = new SqlConnection(ConnectionStr);
            var cmd = new SqlCommand(sql, conn);
            using (cmd.Connection)
            using (cmd)
            {
                cmd.Connection.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Creates the database on the master connection with a fixed collation and auto-close off,
        /// then waits up to 60 seconds for it to report a collation. ConnectionStr stays pointed at
        /// master after this returns, so later ExecuteNonQuery calls use master until the field is
        /// assigned again.
        /// </summary>
        public void createDB(string dbName)
        {
            ConnectionStr = string.Format("Server={0};Database=master;Uid={1};Pwd={2};", txtbxServerName.Text, txtbxUserName.Text, QuoteConnValue(txtbxPassword.Text));
            try
            {
                // Escapes the name for the two contexts it is used in. For example, "a]b" becomes
                // "[a]]b]" as an identifier, and "O'Brien" becomes "'O''Brien'" as a string
                // literal.
                string quotedName = "[" + dbName.Replace("]", "]]") + "]";
                string literalName = "'" + dbName.Replace("'", "''") + "'";
                ExecuteNonQuery("CREATE DATABASE " + quotedName + " COLLATE SQL_Latin1_GENERAL_CP1_CI_AS");
                ExecuteNonQuery("ALTER DATABASE " + quotedName + " SET auto_Close Off");
                // Existence is read once, right after creation, and it alone decides which message
                // is shown.
                var result = ExecuteScalar("select COUNT(*) from sys.databases where name = " + literalName).ToBool();
                // The loop polls every 250 ms until collation_name is non-blank or 60 seconds
                // pass. A timeout is not reported as an error.
                DateTime end = DateTime.UtcNow.AddSeconds(60);
                while (DateTime.UtcNow < end)
                {
                    if (!string.IsNullOrWhiteSpace(ExecuteScalar("Select sys.databases.collation_name from sys.databases where name = " + literalName) as String))
                    {
                        break;
                    }
                    else
                        Thread.Sleep(250);
                }
                // Both outcomes are written to label47 through Invoke so they reach the UI thread.
                if (result)
                    label47.Invoke(new Action(() =>
                    {
                        label47.Text = "Created " + dbName + " Database Successfully";
                    }));
                else
                    label47.Invoke(new Action(() =>
                    {
                        label47.Text = "Failed creating " + dbName + " Database.";
                    }));
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Writes from the stream's current position to its end, creating or overwriting destPath.
        /// The caller keeps ownership of the stream.
        /// </summary>
        public void CopyStream(Stream stream, string destPath)
        {
            using (var fileStream = new FileStream(destPath, FileMode.Create, FileAccess.Write))
            {
                stream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Runs every script file in the given folder, except batch files,
        /// against the database, split on the SPLITONME marker.
        /// </summary>
        /// <param name="connectstr"></param>
        /// <param name="path">the folder that holds the scripts</param>
        private void RunScriptFromFolder(string connectstr, string path)
        {
            // Scripts run through ExecuteNonQuery, so they use the ConnectionStr field.
            DirectoryInfo DI = new DirectoryInfo(path);
            try
            {
                string ScriptText = string.Empty;

                // GetFiles does not promise any order, so scripts in one folder must not depend on
                // running in a set sequence.
                foreach (FileInfo y in DI.GetFiles())
                {
                    if (y.Extension != ".bat")
                    {
                        ScriptText = File.ReadAllText(y.FullName);
                        // For example, the text "A SPLITONME B" runs "A " and then " B" as two
                        // separate commands.
                        foreach (var command in ScriptText.Split(new string[] { "SPLITONME" }, StringSplitOptions.RemoveEmptyEntries))
                        {

                            if (string.IsNullOrWhiteSpace(command))
                            {
                                continue;
                            }
                            try
                            {
                                ExecuteNonQuery(command);
                            }
                            catch (Exception e)
                            {
                                // The first failing command is logged with its full text and stops
                                // the folder, and later files are not run.
                                Log("failed to run this script: " + command + " " + DateTime.UtcNow.ToString());
                                throw new Exception(e.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the innermost exception's message is passed on.
                throw new Exception(ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Splits a script on "GO" separator lines and returns the non-blank pieces. A separator is
        /// a line holding only GO in any case, optionally followed by a count and a "--" comment,
        /// with tabs or line breaks around it but no spaces. For example, "SELECT 1\nGO\nSELECT 2"
        /// yields "SELECT 1" and "SELECT 2". Trim strips spaces, CR and LF but not tabs.
        /// </summary>
        static IEnumerable<String> SplitSqlStatements(string sqlScript)
        {
            // Split by "GO" statements
            var statements = Regex.Split(
                    sqlScript,
                    @"^[\t\r\n]*GO[\t\r\n]*\d*[\t\r\n]*(?:--.*)?$",
                    RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase);

            // Remove empties, trim, and return
            return statements
                .Where(x => !String.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim(' ', '\r', '\n'));
        }
            #endregion
            #region WebsiteSetup
            #region IISSetup
        /// <summary>
        /// Linear scan of the manager's sites that stops at the first name matching exactly,
        /// case-sensitively.
        /// </summary>
        public bool IsWebsiteExists(string strWebsitename, ServerManager serverMgr)
        {
            bool exists = false;
            SiteCollection exiweb = serverMgr.Sites;

            foreach (Site s in exiweb)
            {
                if (s.Name == strWebsitename.ToString())
                {
                    exists = true;
                    break;
                }
                else
                    exists = false;


            }
            return exists;
        }

        /// <summary>
        /// Creates the application pool first, then the site bound to that pool, and commits both
        /// together. The physical path comes from the WebsitePhysicalPath field rather than the
        /// path parameter. A duplicate site is reported in a message box instead of being thrown.
        /// </summary>
        private void AddSite(String siteName, String protocal, String bindinginfo, String path, String runtimeVersion)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                // Names containing any character IIS rejects fail early with a clear message.
                char[] illegalNames = SiteCollection.InvalidSiteNameCharacters();
                if (siteName.IndexOfAny(illegalNames) > -1)
                {
                    throw new Exception(string.Format("Invalid Site Name: {0}", siteName));
                }
                // The pool name is the site name plus "_AppPool". AddAppPool recovers the site
                // name by cutting at the last '_'.
                poolName = siteName + "_AppPool";
                // The pool is added through the same ServerManager, so the site's CommitChanges
                // also commits the pool.
                this.AddAppPool(serverManager, poolName, runtimeVersion, ManagedPipelineMode.Integrated);

                try
                {
                    // A site created this way has one root application, which First() picks up.
                    Site site = serverManager.Sites.Add(siteName, protocal, bindinginfo, WebsitePhysicalPath);
                    site.Applications.First().ApplicationPoolName = poolName;
                    site.ServerAutoStart = true;
                    // A single commit applies the pool and the site together; nothing reaches IIS
                    // until here.
                    serverManager.CommitChanges();
                }
                catch (Exception ex)
                {
                    // Only the duplicate-site message is handled; any other error is rethrown with
                    // its message only.
                    if (ex.Message.ToLower().Contains("cannot add duplicate collection entry of type 'site'"))
                        MessageBox.Show(siteName + " Already Exists");
                    else
                        throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds a pool with the given runtime and pipeline mode. If the pool already exists, it
        /// removes the site named by the pool and then the pool, committing after each, and re-adds
        /// the pool. Removal errors are only logged. The re-added pool is saved by the caller's
        /// next CommitChanges.
        /// </summary>
        private void AddAppPool(ServerManager sm, String poolName, String runtimeVersion, ManagedPipelineMode piplineMode)
        {
            try
            {
                ApplicationPool appPool = sm.ApplicationPools.Add(poolName);
                appPool.ManagedRuntimeVersion = runtimeVersion;
                appPool.ManagedPipelineMode = piplineMode;
            }
            catch (Exception ex)
            {
                // The duplicate check is a lowercase message match on "add duplicate".
                if (ex.Message.ToLower().Contains("add duplicate"))
                {
                    // For example, "Portal_AppPool" gives "Portal", and "My_Site_AppPool" gives
                    // "My_Site" because the cut is at the last underscore.
                    var siteName = poolName.Substring(0, poolName.LastIndexOf('_'));
                    try
                    {
                        Site site = sm.Sites[siteName];
                        // One-second pauses separate each IIS change and commit; they add several
                        // seconds to every rebuild of a duplicate pool.
                        Thread.Sleep(1000);
                        sm.Sites.Remove(site);
                        Thread.Sleep(1000);
                        sm.CommitChanges();
                        Thread.Sleep(1000);
                    }
                    catch (Exception e)
                    {
                        Log(e.Message);
                    }
                    try
                    {
                        ApplicationPool pool = sm.ApplicationPools[poolName];
                        Thread.Sleep(1000);
                        sm.ApplicationPools.Remove(pool);
                        Thread.Sleep(1000);
                        sm.CommitChanges();
                        Thread.Sleep(1000);
                    }
                    catch (Exception e)
                    {
                        Log(e.Message);
                    }
                    // Errors from this re-add are not caught here and go to the caller.
                    ApplicationPool appPool = sm.ApplicationPools.Add(poolName);
                    Thread.Sleep(1000);
                    appPool.ManagedRuntimeVersion = runtimeVersion;
                    Thread.Sleep(1000);
                    appPool.ManagedPipelineMode = piplineMode;
                    Thread.Sleep(1000);

                }
                else
                    throw new Exception(ex.Message);
            }
        }
        #endregion
            #region SMTPSetup
        /// <summary>
        /// Fills the SMTP page. For "Update" or "Repair" with a stored record it loads theme record
        /// 1 from the database on the form's connection fields; otherwise it uses theme defaults.
        /// The two stored-record branches set the same fields the same way.
        /// </summary>
        private void LoadSMTPValues()
        {
            EllaTix.Database.UsingProvider("SqlServer", () =>
            {
                EllaTix.Database.DefaultProvider.ConnectionString = string.Format("Server={0};Database={1};Uid={2};Pwd={3};", txtbxServerName.Text, txtbxDBName.Text,
                              txtbxUserName.Text, QuoteConnValue(txtbxPassword.Text));
                // AccountTheme.Load(1) runs inside the provider block so it uses the connection
                // string set just above.
                var smtpVals = AccountTheme.Load(1);
                if (_InstallationType == "Update" && smtpVals != null)
                {
                    txtSMTPHost.Text = smtpVals.SMTP;
                    txtPort.Text = smtpVals.SMTPPort.ToString();
                    txtUser.Text = smtpVals.SMTPUser;
                    try
                    {
                        // If reading the plain-text password throws, the stored SMTPPassword value
                        // is shown instead.
                        txtPassword.Text = smtpVals.SMTPPasswordPlainText;
                    }
                    catch
                    {
                        txtPassword.Text = smtpVals.SMTPPassword;
                    }
                    txtFEmailAddy.Text = smtpVals.SMTPDefaultFrom;
                    txtFName.Text = smtpVals.SMTPFriendlyName;
                    txtReturnPath.Text = smtpVals.SMTPReturnPath;
                    // The stored SSL flag is converted to a combo index through Extensions.ToInt.
                    cmbxUseSSL.SelectedIndex = Extensions.ToInt(smtpVals.SMTPUseSSL);
                }
                else if (_InstallationType == "Repair" && smtpVals != null)
                {
                    txtSMTPHost.Text = smtpVals.SMTP;
                    txtPort.Text = smtpVals.SMTPPort.ToString();
                    txtUser.Text = smtpVals.SMTPUser;
                    try
                    {
                        txtPassword.Text = smtpVals.SMTPPasswordPlainText;
                    }
                    catch
                    {
                        txtPassword.Text = smtpVals.SMTPPassword;
                    }
                    txtFEmailAddy.Text = smtpVals.SMTPDefaultFrom;
                    txtFName.Text = smtpVals.SMTPFriendlyName;
                    txtReturnPath.Text = smtpVals.SMTPReturnPath;
                    cmbxUseSSL.SelectedIndex = Extensions.ToInt(smtpVals.SMTPUseSSL);
                }
                else
                {
                    // Every key read here must exist in themeDict, or the indexer throws.
                    txtSMTPHost.Text = themeDict["SMTPHost"];
                    txtPort.Text = themeDict["SMTPPort"];
                    txtUser.Text = themeDict["SMTPUser"];
                    txtPassword.Text = themeDict["SMTPPassword"];
                    txtFEmailAddy.Text = themeDict["SMTPFriendlyEmail"];
                    txtFName.Text = themeDict["SMTPFROMNAME"];
                    txtReturnPath.Text = themeDict["SMTPReturnPath"];
                    // New installs always start with the first SSL option selected.
                    cmbxUseSSL.SelectedIndex = 0;
                }
            });
        }
            #endregion
            #endregion
            #endregion
            #endregion
    }
}
