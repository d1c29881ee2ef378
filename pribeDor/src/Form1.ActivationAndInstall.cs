/*
 * Runs several steps of an installer wizard on a Windows Forms form: activating with an online or
 * offline key, unpacking and registering the web site and the gateway service, creating and
 * filling a SQL Server database, and moving between tabs. Long steps run on background threads set
 * to en-US culture, and they mostly hand control updates back to the UI thread through Invoke.
 * Choices are saved as EnterpriseSetup records looked up by name, and later steps read fields that
 * earlier ones fill in, such as activationKey, sqlitePath, ConnectionStr and WebsitePhysicalPath.
 * Activation keys are Base64 of UTF-8 text split on '|', and the methods here read the machine
 * name from field 1 and the issue date from field 2. Buttons are enabled only after the step
 * before them succeeds, which sets the order the user follows.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Net;
using Microsoft.Web.Administration;
using System.Data.Sql;
using System.Data.SqlClient;
using Belvador;
using EllaTix;

namespace pribeDor
{
    public partial class Form1 : Form
    {

       
        /// <summary>
        /// The pool name is the theme's SiteName plus "_AppPool". A stopped pool only needs the
        /// site cycled and the pool started; a running pool is stopped first. Any exception, such
        /// as a missing site or pool name, is logged with a note that the portal must be restarted
        /// by hand, and is not rethrown.
        /// </summary>
        private void RestartWebSite()
        {
            try
            {
                string iisState = "";
                ServerManager mgr = new ServerManager();
                // State is the ObjectState value as text, so it is compared by name with
                // "Stopped".
                iisState = mgr.ApplicationPools[themeDict["SiteName"] + "_AppPool"].State.ToString();
                if (iisState == "Stopped")
                {
                    mgr.Sites[themeDict["SiteName"]].Stop();
                    mgr.Sites[themeDict["SiteName"]].Start();
                    mgr.ApplicationPools[themeDict["SiteName"] + "_AppPool"].Start();
                }
                else
                {
                    mgr.ApplicationPools[themeDict["SiteName"] + "_AppPool"].Stop();
                    mgr.Sites[themeDict["SiteName"]].Stop();
                    // The state is read again until the pool reports Stopped, so the site and pool
                    // are started only after the pool has fully stopped.
                    while (iisState != "Stopped")
                    {
                        iisState = mgr.ApplicationPools[themeDict["SiteName"] + "_AppPool"].State.ToString();
                    }
                    mgr.Sites[themeDict["SiteName"]].Start();
                    mgr.ApplicationPools[themeDict["SiteName"] + "_AppPool"].Start();
                }
            }
            catch
            {
                Log("Could not restart Enterprise Portal. It will need to be restarted manually.");

            }
        }
        /// <summary>
        /// This handler closes the whole application.
        /// </summary>
        private void btnCreateDatabase_Click_1(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.Exit();
        }
        /// <summary>
        /// The key check runs on a worker thread. The button stays disabled and the spinner stays
        /// visible until the thread reports success, a rejected key or a failed lookup.
        /// </summary>
        private void btnActivate_Click(object sender, EventArgs e)
        {
            btnActivate.Enabled = false; SetBtnDefault(btnActivate);
            LoadingGif.Visible = true;
            lblActText.Text = "Validating Activation key";
            Thread T = new Thread((object keys) =>
            {
                // version stays empty, so the third field of every token built here is empty.
                string version = "";
                XDocument doc = XDocument.Load(Directorys + "\\EnterpriseSetup.xml");
                // The protocol setting applies process-wide and is set before the key service is
                // called over the network.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    // The Enterprise Server folder under installDirectory is where ProgramLevel
                    // later writes the machine key file.
                    bool exists = System.IO.Directory.Exists(installDirectory + "/" + "Enterprise Server");
                    if (!exists) System.IO.Directory.CreateDirectory(installDirectory + "/" + "Enterprise Server");

                    // The token is Base64 of "key|machine|version". For key "ABC" on machine
                    // "HOST", the text encoded is "ABC|HOST|".
                    string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}|{1}|{2}", keys, Environment.MachineName, version)));
                    // The Retrievekey theme entry is used as a prefix, and the token is appended
                    // to it as is.
                    string link = string.Format(themeDict["Retrievekey"].ToString() + "{0}", token);
                    // The reply document replaces the local one loaded above, and only the reply's
                    // Result element is read after this.
                    doc = XDocument.Load(link);
                    // Single throws unless there is exactly one Result element, and that sends the
                    // flow to the manual activation branch below.
                    activationKey = doc.Descendants("Result").Single().Value;
                    // The exact text "Activation Failed" means the key was rejected. Any other
                    // result is treated as a Base64 activation key.
                    if (activationKey.Equals("Activation Failed"))
                    {
                        tbActKey.Invoke(new Action(() =>
                        {
                            lblActText.Text = string.Empty;
                            lblActText.Text = string.Format("Incorrect activation key. Try typing it in again.\r\nIf your problem persists please contact support.");
                            btnActivate.Enabled = true;SetBtnFocus(btnActivate);
                            LoadingGif.Visible = false;
                            Log("Activate Enterprise Key Failed at " + DateTime.UtcNow.ToStringSafe());
                        }));
                    }
                    else
                    {
                       
                        // Decoding throws for a reply that is not valid Base64, which also leads
                        // to the manual activation branch.
                        string[] activationSplit = Encoding.UTF8.GetString(Convert.FromBase64String(activationKey)).Split('|');
                        string pID = "";
                        string actKey = "";
                        tbActKey.Invoke(new Action(() =>
                        {
                            lblActText.Text = string.Empty;
                            lblActText.Text = "Activation key verified successfully.";
                            // Both records must already exist; Find returning null makes the Save
                            // calls below throw.
                            EnterpriseSetup setup = EnterpriseSetup.Find("activationKey");
                            EnterpriseSetup setup0 = EnterpriseSetup.Find("pid");
                            string newKey = string.Format("{0}", keys);
                            setup.Value = activationKey;
                            setup.Save();
                            // A stored pid that is non-empty and different from the typed key
                            // means an existing installation is switching keys. Only then are the
                            // upgrade check and setConfigValues run. On first activation, or when
                            // the same key is entered again, only the pid is saved.
                            if (newKey != setup0.Value && !string.IsNullOrEmpty(setup0.Value))
                            {

                                setup0.Value = string.Format("{0}", keys);
                                setup0.Save();
                                EnterpriseUpgrade.IsSuccess(activationKey, txtWebsitePhysicalPath.Text);
                                lblActText.Text = "The Enterprise Activation Key has been replaced successfully.";
                                //Log that the key was replaced with new key
                                Log("Enterprise Key update success " + DateTime.UtcNow.ToStringSafe());
                                pID = setup0.Value;
                                actKey = setup.Value;
                                setConfigValues(pID, actKey);
                            }
                            else
                            {
                                setup0.Value = string.Format("{0}", keys);
                                setup0.Save();
                            }

                            // An exception rethrown here passes back out of Invoke to the worker
                            // thread, where the outer catch switches the form to manual
                            // activation.
                            try
                            {
                                btnActivationNext.Enabled = true;
                                SetBtnFocus(btnActivationNext);
                                LoadingGif.Visible = false;
                                //Log that the key was verified for the first time
                                Log("Activate Enterprise Key generation success " + DateTime.UtcNow.ToStringSafe());
                            }
                            catch (Exception er)
                            {
                               
                                lblActText.Text = string.Empty;
                                lblActText.Text = "Local key generation failed. Please try again.";
                                LoadingGif.Visible = false;
                                throw new Exception(er.Message);
                            }
                       }));
                        
                    }
                }
                catch (Exception)
                {
                    // Any failure in the online path, whether from the network, the reply format
                    // or Base64 decoding, disables the online buttons and shows the offline
                    // activation fields.
                    tbActKey.Invoke(new Action(() =>
                    {btnActivate.Enabled = false;  SetBtnDefault(btnActivate);
                        btnActivationNext.Enabled = false; SetBtnDefault(btnActivationNext);
                        lblActText.Text = string.Empty;
                        lblActText.Text = "Unable to verify key against online database.";
                        Log("Unable to verify key against online database " + DateTime.UtcNow.ToStringSafe());

                        // ManualActivation holds '|'-separated instructions, and each piece is
                        // appended to the label on its own line.
                        string[] man = themeDict["ManualActivation"].ToString().Split('|');
                        for (int i = 0; i < man.Length; i++)
                        {
                            lblActText.Text += (string.Format(" {0}\r\n", man[i]));
                        }
                        label44.Visible = true; label45.Visible = true; txtManKey.Visible = true; btnManualActivation.Visible = true;
                        LoadingGif.Visible = false; txtUxEncodedKey.Visible = true;
                        // The encoded request uses the same key|machine|version format as the
                        // online token, built from the key box text and the empty version.
                        txtUxEncodedKey.Text = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}|{1}|{2}", txtActKey.Text, Environment.MachineName, version)));
                        ActKey_ManKey_ToolTip.Visible = true;
                    }));
                }

                // For a key update, the site and service are restarted after the attempt, whatever
                // the activation outcome was.
                if (_InstallationType == "UpdateKey")
                {
                    RestartWebSite();
                    RunServiceController();
                }
            });

            // A fixed en-US culture makes culture-dependent parsing and formatting in the thread
            // independent of the machine's regional settings.
            T.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            // The key text is read on the UI thread and passed in as the thread argument.
            T.Start(txtActKey.Text);

        }
        /// <summary>
        /// In key update mode activation is the last step, so the form closes instead of moving to
        /// the service tab.
        /// </summary>
        private void btnActivationNext_Click(object sender, EventArgs e)
        {
            if (_InstallationType == "UpdateKey")
                this.Close();
            else
                DBConnectionTab.SelectedTab = ServInstaller;
        }
        /// <summary>
        /// The key file name is the machine name in Base64 with the '=' padding removed, plus
        /// ".ky". For "HOST" that gives "SE9TVA.ky". When a copy exists both under Directorys and
        /// under the install folder, the Directorys copy is read. Otherwise the manual key is
        /// checked and written under the install folder. _ProgramLevel changes only when field 1
        /// matches this machine and field 0 parses as an eProgramLevel name. Otherwise it keeps its
        /// earlier value.
        /// </summary>
        public eProgramLevel ProgramLevel(string manKey, out string key)
        {
            key = string.Empty;
            string keyFile = Directorys + "\\" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Environment.MachineName)).TrimEnd('=') + ".ky";
            string keyPath = installDirectory + "\\Enterprise Server\\" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Environment.MachineName)).TrimEnd('=') + ".ky";

            if (File.Exists(keyFile) && File.Exists(keyPath))
            {

                key = File.ReadAllText(keyFile);
                string[] keys = Encoding.UTF8.GetString(Convert.FromBase64String(key)).Split('|');

                eProgramLevel tmpLevel;

                if (keys.Length >= 2 && keys[1] == Environment.MachineName && Enum.TryParse<eProgramLevel>(keys[0], out tmpLevel))
                {
                    _ProgramLevel = tmpLevel;
                }

            } //goes here if there is not key file in enteriprise server directory
            else
            {
                // Decoding and indexing throw for a manual key that is not Base64 or has no second
                // field. A key issued for another machine leaves the level untouched.
                string spilt3 = Encoding.UTF8.GetString(Convert.FromBase64String(manKey)).Split('|')[1];
                if (spilt3 == Environment.MachineName)
                {
                    // Only the install-folder copy is written here, and it is read straight back
                    // so that the same validation as above applies to it.
                    createKeyFile(keyPath, manKey); //create the key file, software will read it next
                    // The text read back ends with the line break written by createKeyFile.
                    // Convert.FromBase64String ignores that whitespace.
                    key = File.ReadAllText(keyPath);
                    string[] keys = Encoding.UTF8.GetString(Convert.FromBase64String(key)).Split('|');

                    eProgramLevel tmpLevel;

                    if (keys.Length >= 2 && keys[1] == Environment.MachineName && Enum.TryParse<eProgramLevel>(keys[0], out tmpLevel))
                    {
                        _ProgramLevel = tmpLevel;
                    }
                }

            }

            // Callers compare this with eProgramLevel.Expired, so a value left over from an
            // earlier call also counts.
            return _ProgramLevel;
        }
        /// <summary>
        /// Any existing file is replaced. A write failure is reported with a message box and not
        /// rethrown, so the caller's following read is what fails.
        /// </summary>
        private static void createKeyFile(string fullFilePath, string arg)
        {
            try
            {
                if (File.Exists(fullFilePath)) File.Delete(fullFilePath);
                StreamWriter sw = File.CreateText(fullFilePath);
                sw.WriteLine(arg);
                sw.Close();
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to Save Key File.");
            }
        }
        /// <summary>
        /// The check runs on a worker thread, with fixed pauses so the progress message stays
        /// visible before the result is shown.
        /// </summary>
        private void btnManualActivation_Click(object sender, EventArgs e)
        {

            // This try covers only creating and starting the thread. Exceptions inside the thread
            // body are not caught by it.
            try
            {
                Thread G = new Thread(() =>
                {
                    string WebKey;

                    tbActKey.Invoke(new Action(() =>
                    {
                        lblActText.Text = string.Empty;
                        LoadingGif.Visible = true;
                        lblActText.Text = " Verifing activation key.";
                   }));
                    Thread.Sleep(6000);

                    // Any level other than Expired, including one left from an earlier check, is
                    // accepted.
                    if (ProgramLevel(txtManKey.Text, out WebKey) != eProgramLevel.Expired)
                    {
                        tbActKey.Invoke(new Action(() =>
                        {
                            lblActText.Text = string.Empty;
                            lblActText.Text = " Activation key verified successfully.";
                            Log("Activation key verified successfully " + DateTime.UtcNow.ToStringSafe());
                            EnterpriseSetup setup = EnterpriseSetup.Find("activationKey");
                            // WebKey is the full key file text, trailing line break included, and
                            // it becomes both the stored and the in-memory activation key.
                            setup.Value = WebKey;
                            setup.Save();
                            activationKey = WebKey;
                        }));
                        Thread.Sleep(2000);
                        tbActKey.Invoke(new Action(() =>
                        {
                            btnManualActivation.Enabled = false;
                            btnActivate.Enabled = false;SetBtnDefault(btnActivate);
                            LoadingGif.Visible = false;
                            btnActivationNext.Enabled = true;
                            SetBtnFocus(btnActivationNext);
                        }));
                    }
                    else
                    {
                        // A rejected offline key leaves Next disabled, so the wizard cannot move
                        // on until a key passes.
                        tbActKey.Invoke(new Action(() =>
                        {

                            lblActText.Text = string.Empty;
                            lblActText.Text = " Invalid offline activation key.";
                            LoadingGif.Visible = false;
                        }));

                      
                        tbActKey.Invoke(new Action(() =>
                        {
                            btnActivationNext.Enabled = false;
                            SetBtnDefault(btnActivationNext);
                        }));
                    }
                });

                G.Start();
            }
            catch (Exception)
            {
                btnManualActivation.Enabled = true;
                LoadingGif.Visible = false; lbWarning.Visible = false;
            }
           
        }
        /// <summary>
        /// The site settings are saved on the UI thread first. Then a worker thread unpacks
        /// Website.zip into the chosen folder and creates the IIS site. Any exception before the
        /// thread starts, such as a missing record or an IP entry with no '-', re-enables the
        /// button.
        /// </summary>
        private void btnWebSiteSave_Click(object sender, EventArgs e)
        {
          
            try
            {
                LoadingGif1.Visible = true; lbWarning.Visible = true;
                label41.Text = "";
                btnWebSiteSave.Enabled = false; SetBtnDefault(btnWebSiteSave);
                WebsitePhysicalPath = txtWebsitePhysicalPath.Text;
                EnterpriseSetup setup = EnterpriseSetup.Find("WebSitePhysicalPath");
                setup.Value = WebsitePhysicalPath;
                setup.Save();
                strWebsitename = themeDict["SiteName"];
                strhostname = IISConfig_HostName_TextBox.Text;
                setup = EnterpriseSetup.Find("WebSiteHostName");
                setup.Value = strhostname;
                setup.Save();
                ipString = cmboWebSiteIpAddress.Text.Split('-');
                setup = EnterpriseSetup.Find("WebSiteIpAddress");
                // The stored value is the list position, not the address text.
                setup.Value = cmboWebSiteIpAddress.SelectedIndex.ToString();
                setup.Save();
                stripaddress = ipString[1].Trim();
                webSitePort = txtWebSitePort.Text;
                setup = EnterpriseSetup.Find("WebSitePort");
                setup.Value = webSitePort;
                setup.Save();
               Thread T = new Thread(() =>
               {
                   bool zipExtractWorked = false;
                   try
                   {
                       bindinginfo = stripaddress + ":" + webSitePort + ":" + strhostname;
                       // Extraction happens only when the upgrade check passes. If the check
                       // fails, zipExtractWorked stays false and the red unzip message is shown.
                       if (EnterpriseUpgrade.IsSuccess(activationKey, txtWebsitePhysicalPath.Text))
                       {
                               try
                               {
                                   zipExtractWorked = ZipArchiveExtensions.ExtractToDirectory(Directorys + "\\ConfigData\\WebSite\\Website.zip", WebsitePhysicalPath, true, "");

                                   if (zipExtractWorked)
                                   {
                                       // AddedWebSite is recorded only after extraction reports
                                       // success.
                                       setup = EnterpriseSetup.Find("AddedWebSite");
                                       setup.Value = "true";
                                       setup.Save();
                                       Log("Successfully installed WebServer data " + DateTime.UtcNow.ToStringSafe());
                                   }
                               }
                               catch (Exception ex)
                               {
                                   btnWebSiteSave.Invoke(new Action(() =>
                                   {
                                       btnWebSiteSave.Enabled = true;
                                       SetBtnFocus(btnWebSiteSave);
                                       Log(ex.Message + ". " + Directorys + " could not extract to " + WebsitePhysicalPath + ". " + DateTime.UtcNow.ToStringSafe());
                                   }));
                               }
                       }
                       // The site is added whatever the extraction outcome was.
                       AddSite(strWebsitename, "http", bindinginfo, WebsitePhysicalPath, "v4.0");

                       label41.Invoke(new Action(() =>
                       {
                           if (zipExtractWorked)
                           {
                               label41.ForeColor = Color.Black;
                               label41.Text = "New website  " + strWebsitename + " added successfully";
                           }
                           else
                           {
                               label41.ForeColor = Color.Red;
                               label41.Text = "Failed to UnZip. Try another location or make sure you have permissions to modify the folder.";
                           }
                       }));

                   }
                   catch (Exception T_exp)
                   {
                       btnWebSiteSave.Enabled = true;
                       SetBtnFocus(btnWebSiteSave);
                       MessageBox.Show(T_exp.Message);
                       Log(T_exp.Message + DateTime.UtcNow.ToStringSafe());
                   }
                   finally
                   {
                       // The finally block always hides the progress indicators, but Done is
                       // enabled only after a successful extraction.
                       btnAfterWebSiteDone.Invoke(new Action(() =>
                       {
                           if(zipExtractWorked)btnAfterWebSiteDone.Enabled = true;
                           SetBtnFocus(btnAfterWebSiteDone);
                           LoadingGif1.Visible = false; lbWarning.Visible = false;
                       }));
                   }
               });
                // Gives the worker thread the same fixed culture as the other worker threads.
                T.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                T.Start();
            }
            catch (Exception e_exp)
            {
                btnWebSiteSave.Enabled = true;
                SetBtnFocus(btnWebSiteSave);
                MessageBox.Show(e_exp.Message);
                Log("Failed Adding the site to EnterpriseSetup Database " + DateTime.UtcNow.ToStringSafe());
            }
           
        }
        /// <summary>
        /// Moves the wizard on to the database configuration tab.
        /// </summary>
        private void btnAfterWebSiteDone_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbCreateDBConf;
        }
        private void btnPathBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.ShowNewFolderButton = true;
            if (fbd.ShowDialog() == DialogResult.OK)
                txtWebsitePhysicalPath.Text = fbd.SelectedPath;
        }
        /// <summary>
        /// Errors are shown and logged but not rethrown, so callers carry on after a failed
        /// creation.
        /// </summary>
        private void CreateSQLITEDB()
        {
            try
            {

                // creates database
                sqlitePath = Database.DefaultProvider.ConnectionString.Substring(Database.DefaultProvider.ConnectionString.IndexOf('=') + 1);

                // sqlitePath was just taken as the text after the first '=' of the default
                // connection string. "Data Source=C:\data\e.db" gives "C:\data\e.db". Its folder
                // must exist before the create script runs.
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(sqlitePath));

                Log("Creating DB Directory: " + sqlitePath);

                Database.ExecuteNonQuery(DataBaseScript.CreateScript);

                // The SQLite path is stored so later steps can find the local store.
                EnterpriseSetup doc0 = EnterpriseSetup.Find("sqliteLogAndDBPath");
                doc0.Value = sqlitePath;
                doc0.Save();

                Log("Database Created");
            }
            catch (Exception exp)
            {
                
                MessageBox.Show("Error creating Database");
                Log(exp.Message);
            }     
        }
        /// <summary>
        /// Opens an IIS Manager help page with the system's default handler.
        /// </summary>
        private void label53_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.iis.net/learn/get-started/getting-started-with-iis/getting-started-with-the-iis-manager-in-iis-7-and-iis-8");
        }

        /// <summary>
        /// Skips the database steps. The web and service config files are still written from the
        /// connection fields already held, before the SMTP tab opens.
        /// </summary>
        private void byPassPage2_Click(object sender, EventArgs e)
        {
            LoadSMTPValues();

            CreateWebConf(DBConnection, server, databaseName, userName, password);
            CreateServiceConf(DBConnection, server, databaseName, userName, password);

            DBConnectionTab.SelectedTab = tbSMTP;
        }

        /// <summary>
        /// The popup's returnValue decides whether the SQL Server database is read. The tab moves
        /// on either way.
        /// </summary>
        private void ByPassPage3_Click(object sender, EventArgs e)
        {
            bool authority = false;
            FormPopup fPop = new FormPopup();
            fPop.StartPosition = FormStartPosition.CenterParent;
            fPop.ShowDialog();
            authority = fPop.returnValue;
            
            if (authority)
            {
                Database.UsingProvider("SqlServer", () =>
                {
                    // Only the password goes through QuoteConnValue; the server, database and user
                    // text are inserted as typed.
                    Database.DefaultProvider.ConnectionString = string.Format("Server={0};Database={1};Uid={2};Pwd={3};", txtbxServerName.Text, txtbxDBName.Text, txtbxUserName.Text, QuoteConnValue(txtbxPassword.Text));

                    //AccountTheme create
                    if (AccountTheme.LoadAll().Count == 0)
                    {
                        // A default theme for account 1 is created only when the table has no
                        // themes at all.
                        AccountTheme accountTheme = new AccountTheme();
                        accountTheme.AccountID = 1;
                        SetAccountTheme(accountTheme);
                        SetAccountThemePreferenceTypeLink(accountTheme);
                    }

                    //Load EG values
                    if (!string.IsNullOrWhiteSpace(ConfigData.Find("Addresses").Value))
                    {
                        // Gateway settings are copied into the form only when Addresses holds
                        // text, so an unconfigured database leaves the controls as they are.
                        cmbSendInactive.SelectedItem = ConfigData.Find("SendInactivityNotifications").Value; 
                        cmbSendSubNote.SelectedItem = ConfigData.Find("SendSubscriptionNotifications").Value; 
                        cmbMaintenanceNote.SelectedItem = ConfigData.Find("SendMaintenanceNotifications").Value;
                        txtAddressListen.Text = ConfigData.Find("Addresses").Value;
                        txtInboundRetention.Text = ConfigData.Find("InboundSettings").Value;
                    }
                });
            }
            DBConnectionTab.SelectedTab = tbEmailGatewayBehavior;
        }

        private void ByPassPage4_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbFirewallRules;
        }

        private void ByPassPage5_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbStartEnterpriseService;
        }

        /// <summary>
        /// Any existing old-name and current-name gateway services are stopped and uninstalled
        /// first. Then the service files are unpacked and the service is installed again. Success
        /// is judged by whether the service then exists.
        /// </summary>
        private void CreateSrvbtn_Click(object sender, EventArgs e)
        {
            try
            {
                LoadingGif7.Visible = true;
                CreateSrvbtn.Enabled = false; SetBtnDefault(CreateSrvbtn);
                bool ServiceCreated = false;

                string ExtractPath = installDirectory;

                ServiceController SC = null;

                if (DoesServiceExist("Wireless Gateway Server", Environment.MachineName))
                {
                    SC = new ServiceController("Wireless Gateway Server");
                    if (SC.Status == ServiceControllerStatus.Running)
                    {
                        // The wait allows 45 seconds. A service that has not stopped by then makes
                        // WaitForStatus throw, which ends in the outer catch.
                        SC.Stop();
                        TimeSpan timeout = new TimeSpan(0, 0, 45);
                        SC.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                    CreateService.UnInstall("Wireless Gateway Server", "UnInstallService.bat", Directorys + "\\ConfigData\\Batch\\");
                    Log("Successfully uninstalled gateway service (Wireless Gateway Server)" + DateTime.UtcNow.ToStringSafe());
                }

                if (DoesServiceExist("Enterprise Wireless Gateway Server", Environment.MachineName))
                {
                    SC = new ServiceController("Enterprise Wireless Gateway Server");
                    if (SC.Status == ServiceControllerStatus.Running)
                    {
                        SC.Stop();
                        TimeSpan timeout = new TimeSpan(0, 0, 45);
                        SC.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                    CreateService.UnInstall("Enterprise Wireless Gateway Server", "UnInstallService.bat", Directorys + "\\ConfigData\\Batch\\");
                    Log("Successfully uninstalled gateway service (Enterprise Wireless Gateway Server)" + DateTime.UtcNow.ToStringSafe());
                }

                //copy everything over
                try
                {
                    string entryPathResult = "";
                    // The final argument is an empty string.
                    bool zipExtractWorked = ZipArchiveExtensions.ExtractToDirectory(Directorys + "\\ConfigData\\WebSite\\Enterprise Server.zip", ExtractPath, true, entryPathResult);
                    if (zipExtractWorked)
                    {
                        // The WebService flag goes into the local SQLite store at sqlitePath.
                        Database.UsingProvider("SQLite", () =>
                        {
                            Database.DefaultProvider.ConnectionString = "Data Source=" + sqlitePath;
                            EnterpriseSetup setup = EnterpriseSetup.Find("WebService");
                            setup.Value = "true";
                            setup.Save();
                        });
                        Log("Successfully unzipped gateway service " + DateTime.UtcNow.ToStringSafe());
                    }
                }
                catch (Exception x)
                {
                    Log(x.Message + ". " + Directorys + " could not extract to " + ExtractPath + ". " + DateTime.UtcNow.ToStringSafe());
                    // Without its files the service is not installed; the outer catch reports the failure.
                    throw;
                }

                // The executable path expects the archive to place its files in an Enterprise
                // Server folder under installDirectory.
                CreateService.Install(ExtractPath + "\\Enterprise Server\\" + "WirelessGatewayServer.exe", "Enterprise Wireless Gateway Server", "InstallService.bat", Directorys + "\\ConfigData\\Batch\\");
                // Success is decided by looking the service up again, not by anything Install
                // returns.
                ServiceCreated = DoesServiceExist("Enterprise Wireless Gateway Server", Environment.MachineName);

                // On failure the create button is enabled again so the step can be retried.
                if (!ServiceCreated)
                {
                    LoadingGif7.Visible = false;
                    CreateSrvbtn.Enabled = true;
                    lblGatewayService.Text = "Enterprise Wireless Gateway Service failed to be created";
                    lblGatewayService.Visible = true;
                    System.Windows.Forms.MessageBox.Show("Failed to create Gateway Service on " + Environment.MachineName + ". ");
                    Log("Failed to install gateway service " + DateTime.UtcNow.ToStringSafe());
                }
                else
                {
                    LoadingGif7.Visible = false;
                    CreateSrvNextbtn.Enabled = true; SetBtnFocus(CreateSrvNextbtn);
                    lblGatewayService.Text = "Enterprise Wireless Gateway Service created successfully";
                    lblGatewayService.Visible = true; CreateSrvbtn.Enabled = false;
                    SetBtnDefault(CreateSrvbtn);
                    Log("Successfully installed gateway service on " + Environment.MachineName + ". " + DateTime.UtcNow.ToStringSafe());
                }
            }
            catch (Exception)
            {
                Log("Failed to install gateway service " + DateTime.UtcNow.ToStringSafe());
                MessageBox.Show("Failed to create Gateway Service on " + Environment.MachineName + ". ");
                LoadingGif7.Visible = false;
            }
        }

        /// <summary>
        /// The comparison is an exact, case-sensitive match on ServiceName. If the services cannot
        /// be listed, the failure is logged and the service counts as missing.
        /// </summary>
        private bool DoesServiceExist(string serviceName, string machineName)
        {
            try
            {
                ServiceController[] _services = ServiceController.GetServices(machineName);
                var service = _services.FirstOrDefault(s => s.ServiceName == serviceName);
                return service != null;
            }
            catch
            {
                Log("Failed to check for service " + DateTime.UtcNow.ToStringSafe());
                return false;
            }
        }

        /// <summary>
        /// The key's field 2 is its issue date. Updates are allowed until one year and one day
        /// after that date. A missing record, bad Base64, a missing field or an unparsable date all
        /// return false.
        /// </summary>
        private bool CanStillUpdate()
        {
            bool canUpdate = false;
            try
            {
                EnterpriseSetup setup = EnterpriseSetup.Find("activationKey");
                if (setup != null)
                {
                    string[] key = Encoding.UTF8.GetString(Convert.FromBase64String(setup.Value)).Split('|');

                    DateTime KeyIssueDate = new DateTime();
                    DateTime expDate = new DateTime();
                    KeyIssueDate = key[2].ToDateTime();
                    expDate = KeyIssueDate.AddYears(1).AddDays(1);
                    if (DateTime.Now < expDate)
                    {
                        canUpdate = true;
                    }
                }
            }
            catch (Exception)
            {
                return canUpdate;
            }

            return canUpdate;
        }

        /// <summary>
        /// Unlike CanStillUpdate, decoding and parsing errors here are not caught. A missing record
        /// returns the text of DateTime's default value, formatted by the current culture.
        /// </summary>
        private string GetInstallationDate()
        {
            DateTime KeyIssueDate = new DateTime();
            EnterpriseSetup setup = EnterpriseSetup.Find("activationKey");
            if (setup != null)
            {
                string[] key = Encoding.UTF8.GetString(Convert.FromBase64String(setup.Value)).Split('|');
                KeyIssueDate = key[2].ToDateTime().Date;
            }

            return KeyIssueDate.ToString();
            
           
        }
        
        /// <summary>
        /// Hides the service status label before moving on to the web site tab.
        /// </summary>
        private void CreateSrvNextbtn_Click(object sender, EventArgs e)
        {
            lblGatewayService.Visible = false;
            DBConnectionTab.SelectedTab = tbWebSiteInfo;
        }
        /// <summary>
        /// Skips service creation and goes straight to the web site tab.
        /// </summary>
        private void CreateSrvByPassbtn_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbWebSiteInfo;
        }

        /// <summary>
        /// A worker thread tests the connection. If the test succeeds, test-and-create is offered.
        /// If it throws, the database is created unless the error text or the status label says it
        /// is already there and sys.databases confirms it. The fill button is shown only when this
        /// run created the database and it now exists.
        /// </summary>
        private void btnCreateDatabase_Click(object sender, EventArgs e)
        {
            LoadingGif2.Visible = true;
            label47.Text = "";
            string dbName = txtbxDBName.Text;
            // The password is quoted with QuoteConnValue before going into the connection string.
            ConnectionStr = string.Format("Server={0};Database={1};Uid={2};Pwd={3};", txtbxServerName.Text, txtbxDBName.Text, txtbxUserName.Text, QuoteConnValue(txtbxPassword.Text));


            Thread TestCreate = new Thread(() =>
            {
                bool createWorked = false;
                try
                {
                    TestConnection(ConnectionStr); 
                    btnTestAndCreateDB.Invoke(new Action(() =>
                    {
                        btnTestAndCreateDB.Enabled = true; SetBtnFocus(btnTestAndCreateDB);
                        btnCreateDatabase.Enabled = false;SetBtnDefault(btnCreateDatabase); LoadingGif2.Visible = false;
                    }));
                }
                catch (Exception e_exp)
                {
                    bool createDb = true;
                    // Only these two texts lead to the existence check. Any other test failure
                    // leaves createDb true.
                    if(e_exp.Message == "This database is up to date." || label47.Text == "Database already exist.")
                    {
                        // Quotes in the name are doubled for the SQL literal, so a'b becomes
                        // 'a''b'.
                        if (ExecuteScalar("select COUNT(*) from sys.databases where name = '" + dbName.Replace("'", "''") + "'").ToBool())
                            createDb = false;
                    }

                    try
                    {
                        if(createDb)
                            createDB(dbName);
                    }
                    catch
                    {
                        // If creation fails, the message shown is the one from the earlier
                        // connection test, not from the create call.
                        MessageBox.Show(e_exp.Message);
                    }
                    finally
                    {
                        try
                        {
                            // The database is looked up again, whatever happened above, to decide
                            // which button to offer.
                            createWorked = ExecuteScalar("select COUNT(*) from sys.databases where name = '" + dbName.Replace("'", "''") + "'").ToBool();

                            if (createWorked && createDb)
                            {
                                Invoke(new Action(() =>
                                {
                                    fillDataBaseButton.Visible = true;
                                    fillDataBaseButton.Enabled = true;
                                    SetBtnFocus(fillDataBaseButton);
                                    btnCreateDatabase.Enabled = false;
                                    SetBtnDefault(btnCreateDatabase);
                                    LoadingGif2.Visible = false;
                                }));
                            }
                            else
                            {
                                btnTestAndCreateDB.Invoke(new Action(() =>
                                {
                                    btnTestAndCreateDB.Enabled = true;
                                    SetBtnFocus(btnTestAndCreateDB);
                                    fillDataBaseButton.Visible = false;
                                    SetBtnDefault(fillDataBaseButton);
                                    LoadingGif2.Visible = false;
                                }));
                            }
                        }
                        catch(Exception)
                        {
                            // If the lookup itself fails, the create button is enabled again.
                            Invoke(new Action(() =>
                            {
                                btnCreateDatabase.Enabled = true;
                                SetBtnFocus(btnCreateDatabase);
                                LoadingGif2.Visible = false;
                            }));
                        }
                    }
                }
            });


            // Gives the worker thread the same fixed culture as the other worker threads.
            TestCreate.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            TestCreate.Start();
        }

        /// <summary>
        /// An update that keeps the existing database only tests the connection and records the
        /// running assembly's version as FinalDBVersion, on the UI thread. Otherwise the scripts in
        /// the theme's CreatePath folder are run on a worker thread.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            LoadingGif2.Visible = true;
            if(_InstallationType == "Update" && !ckbNewDatabase.Checked)
            {
                try
                {
                    ConnectionStr = string.Format("Server={0};Database={1};Uid={2};Pwd={3};", txtbxServerName.Text, txtbxDBName.Text, txtbxUserName.Text, QuoteConnValue(txtbxPassword.Text));
                    TestConnection(ConnectionStr);
                    Database.UsingProvider("SQLite", () =>
                   {
                       Database.DefaultProvider.ConnectionString = "Data Source=" + sqlitePath;
                       EnterpriseSetup setup = EnterpriseSetup.Find("FinalDBVersion");
                       // The version saved is the installer assembly's own version.
                       setup.Value = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                       setup.Save();
                   });
                    LoadingGif2.Visible = false;
                    fillDataBaseButton.Enabled = false;
                    btnTestAndCreateDB.Enabled = true;
                }
                catch (Exception T_exp)
                {
                    LoadingGif2.Visible = false;
                    label47.Text = "Failed to update database.";
                    MessageBox.Show(T_exp.GetBaseException().Message);
                }
            }
            else
            {
                Thread createDB = new Thread(() =>
                {
                    // The placeholders are in a different order, but the values match the string
                    // built in the update branch.
                    ConnectionStr = string.Format("Server={0};Database={3};Uid={1};Pwd={2};", txtbxServerName.Text, txtbxUserName.Text, QuoteConnValue(txtbxPassword.Text), txtbxDBName.Text);
                    try
                    {
                        // The folder is Directorys with the CreatePath theme entry appended
                        // directly, so the entry must supply its own leading separator.
                        RunScriptFromFolder(ConnectionStr, Directorys + themeDict["CreatePath"]);

                        btnTestAndCreateDB.Invoke(new Action(() =>
                        {
                            label47.Text = "Database fill complete.";
                            btnTestAndCreateDB.Enabled = true;
                            fillDataBaseButton.Visible = false;
                            LoadingGif2.Visible = false;
                        }));
                    }
                    catch (Exception T_exp)
                    {
                        LoadingGif2.Invoke(new Action(() =>
                        {
                            LoadingGif2.Visible = false;
                            label47.Text = "Database failed to fill.";
                            // A login failure, matched without regard to case, gets a retry hint.
                            // Other failures show the innermost exception's message.
                            if(T_exp.Message.ToLower().Contains("the login failed"))
                                MessageBox.Show("Database connection failed. If this is a new database it may not be ready to except new connections. Please try again.");
                            else
                                MessageBox.Show(T_exp.GetBaseException().Message);
                        }));
                    }
                });
                createDB.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                createDB.Start();
            }
        }

        /// <summary>
        /// Writes the web and service config files as byPassPage2 does, but without reloading the
        /// SMTP values first.
        /// </summary>
        private void Renew_Activation_Key_Click(object sender, EventArgs e)
        {
            CreateWebConf(DBConnection, server, databaseName, userName, password);
            CreateServiceConf(DBConnection, server, databaseName, userName, password);
            DBConnectionTab.SelectedTab = tbSMTP;
        }

        private void btn_backtbAckKey_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbActKey;
        }

        private void btn_BackTotbWebSiteInfo_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbWebSiteInfo;
        }

        private void btn_BackTotbFirewall_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbFirewallRules;
        }

        private void btn_BackTotbActKey_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbActKey;
        }
    }
}
