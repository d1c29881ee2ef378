/*
 * Walks the user through the later steps of a setup wizard. It styles the buttons from a theme
 * dictionary, stores SQL Server connection details and writes config files, tests and saves SMTP
 * settings and gateway behavior settings, opens a firewall port, and restarts the gateway service
 * and probes it over TCP. Progress for each step is stored as a "true" value in an EnterpriseSetup
 * row of a local SQLite database, opened through Database.UsingProvider("SQLite", ...). Account
 * theme and config data go to SQL Server, using a connection string built from the form's text
 * boxes. Long steps run on a new thread with en-US culture and send UI changes back through Invoke
 * or BeginInvoke. The style helpers read the color fields that SetFormColors fills, so
 * SetFormColors needs to run first for buttons to get theme colors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Belvador;
using EllaTix;

namespace pribeDor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Fills the given theme with the SMTP box values and fixed defaults, then saves it. It is
        /// called from btnTestSmtpServer_Click inside the SqlServer provider scope, right before
        /// SetAccountThemePreferenceTypeLink uses the same object.
        /// </summary>
        private void SetAccountTheme(AccountTheme accttheme)
        {
            accttheme.AccountID = 1;
            // An empty or whitespace host name box falls back to the loopback address.
            accttheme.Domain = !string.IsNullOrWhiteSpace(IISConfig_HostName_TextBox.Text) ? IISConfig_HostName_TextBox.Text : "127.0.0.1";
            accttheme.Theme = "Default";
            accttheme.SMTP = txtSMTPHost.Text;
            accttheme.SMTPPort = txtPort.Text.ToInt();
            accttheme.SMTPUser = txtUser.Text;
            // Only the stored copy is encrypted; the box keeps the plain text, which the SMTP test
            // reads.
            accttheme.SMTPPassword = Cryptography.Encrypt(txtPassword.Text);
            accttheme.oldSMTPFriendlyName = txtFName.Text;
            // The combo item is a boolean; btnTestAndCreateDB_Click sets it to true when it
            // pre-fills the SMTP boxes.
            accttheme.SMTPUseSSL = cmbxUseSSL.SelectedItem.ToBool();
            accttheme.SMTPDefaultFrom = txtFEmailAddy.Text;
            accttheme.CurrentEULA = "1.0.1.0";
            accttheme.FromPhone = null;
            accttheme.SMTPFriendlyName = txtFName.Text;
            accttheme.PasswordLifetime = -1;
            accttheme.MaxFailedLogins = -1;
            accttheme.SMTPReturnPath = txtReturnPath.Text;
            accttheme.SendSubscriptionNotification = true;
            accttheme.SendMaintenanceNotification = true;
            accttheme.MinPasswordLength = 8;
            accttheme.PasswordRequiresMixed = false;
            accttheme.PasswordRequiresSpecial = false;
            accttheme.DefaultPremiumDays = 36500;
            accttheme.SendWebhookNotification = true;
            accttheme.IsActive = true;
            accttheme.EnableDashboard = true;
            accttheme.AllowPushNotification = false;
            accttheme.EnableClassic = false;
            accttheme.Save();
        }
        /// <summary>
        /// Turns "r,g,b" strings from themeDict into the three button colors. For example
        /// "0,120,215" splits to [0,120,215] and gives the opaque Color.FromArgb(0,120,215). A
        /// missing key throws KeyNotFoundException, a non-integer part throws FormatException from
        /// int.Parse, and fewer than three parts throw on indexing. Parts beyond the third are
        /// ignored, and a part outside 0–255 makes FromArgb throw ArgumentException.
        /// </summary>
        private void SetFormColors()
        {
            List<int> btnBackColorCode = themeDict["btnBackColor"].Split(',').Select(int.Parse).ToList();
            List<int> btnBackColorFocusCode = themeDict["btnBackColorFocus"].Split(',').Select(int.Parse).ToList();
            List<int> btnBackColorSkipCode = themeDict["btnBackColorSkip"].Split(',').Select(int.Parse).ToList();

            btnBackColor = Color.FromArgb(btnBackColorCode[0], btnBackColorCode[1], btnBackColorCode[2]);
            btnBackColorFocus = Color.FromArgb(btnBackColorFocusCode[0], btnBackColorFocusCode[1], btnBackColorFocusCode[2]);
            btnBackColorSkip = Color.FromArgb(btnBackColorSkipCode[0], btnBackColorSkipCode[1], btnBackColorSkipCode[2]);
        }

        /// <summary>
        /// Sets the starting look of every wizard page's buttons, grouped page by page. The button
        /// to press first gets the focus color, bypass buttons get the skip color, and the rest get
        /// the default color. The click handlers below later move the focus style to the next
        /// step's button.
        /// </summary>
        private void SetFormStyles()
        {
            SetBtnFocus(btnGetStarted);

            SetBtnDefault(btnTestCredentials);
            SetBtnDefault(btnValidationCheck);
            SetBtnDefault(btnUpdateKey);
            SetBtnFocus(btnActivate);
            SetBtnDefault(btnActivationNext);
            SetBtnDefault(btnManualActivation);

            SetBtnFocus(CreateSrvbtn);
            SetBtnDefault(CreateSrvNextbtn);
            SetBtnDefault(btn_BackTotbActKey);
            SetBtnSkip(CreateSrvByPassbtn);

            SetBtnFocus(btnWebSiteSave);
            SetBtnDefault(btnPathBrowse);
            SetBtnDefault(btnAfterWebSiteDone);
            SetBtnDefault(btn_ServInstaller);

            SetBtnFocus(btnCreateDatabase);
            SetBtnDefault(fillDataBaseButton);
            SetBtnDefault(btnTestAndCreateDB);
            SetBtnDefault(btn_BackTotbWebSiteInfo);
            SetBtnSkip(byPassPage2);

            SetBtnFocus(btnTestSmtpServer);
            SetBtnDefault(btnSMTPUpdate);
            SetBtnDefault(btnPage1);
            SetBtnSkip(button3);

            SetBtnFocus(btnFinish);
            SetBtnDefault(btn_ToFirewall);
            SetBtnDefault(btnPage2);
            SetBtnSkip(ByPassPage4);

            SetBtnFocus(BtnFirewallFinish);
            SetBtnDefault(btn_ToServerTest);
            SetBtnDefault(btnBackFirewall);
            SetBtnSkip(ByPassPage5);

            SetBtnFocus(btnTestGatewayService);
            SetBtnDefault(btnFinalPage);
            SetBtnDefault(btn_BackTotbFirewall);

        }

        /// <summary>
        /// The focus style is the themed focus color with white text. It marks the button the user
        /// should press next.
        /// </summary>
        private void SetBtnFocus(Button btnElement)
        {
            btnElement.BackColor = btnBackColorFocus;
            btnElement.ForeColor = Color.White;
        }

        /// <summary>
        /// The default style is the themed base color with black text. It is used for buttons that
        /// are not the current step.
        /// </summary>
        private void SetBtnDefault(Button btnElement)
        {
            btnElement.BackColor = btnBackColor;
            btnElement.ForeColor = Color.Black;
        }

        /// <summary>
        /// The skip style, used for the bypass buttons, is the themed skip color with white text.
        /// </summary>
        private void SetBtnSkip(Button btnElement)
        {
            btnElement.BackColor = btnBackColorSkip;
            btnElement.ForeColor = Color.White;
        }
        /// <summary>
        /// Adds preference links to the theme, each pointing at accttheme.AccountThemeID with a
        /// default value and both override flags set. Each block runs only when its local flag is
        /// false. With the flags as set, links for types 1, 2, 4 and 5 are saved, types 3, 10 and
        /// 12 are not, and type 14 is saved with no check. The caller runs SetAccountTheme, which
        /// saves the theme, before calling this.
        /// </summary>
        private void SetAccountThemePreferenceTypeLink(AccountTheme accttheme)
        {
            bool IsDateFormatPreferenceSaved = false;
            bool IsTimeFormatPreferenceSaved = false;
            bool IscustomCssFormatPreferenceSaved = true;
            bool IsLeftMenuDefaultFormatPreferenceSaved = false;
            bool IsPageSizeFormatPreferenceSaved = false;
            bool IsMobilePreferenceSaved = true;
            bool IsAccessibleFormatPreferenceSaved = true;
            if (!IsDateFormatPreferenceSaved)
            {
                AccountThemePreferenceTypeLink dateatpl = new AccountThemePreferenceTypeLink();
                dateatpl.AccountThemeID = accttheme.AccountThemeID;
                dateatpl.PreferenceTypeID = 1;
                // .NET custom date pattern: two-digit month, two-digit day and four-digit year,
                // e.g. 03/07/2024.
                dateatpl.DefaultValue = "MM/dd/yyyy";
                dateatpl.AccountCanOverride = true;
                dateatpl.CustomerCanOverride = true;
                dateatpl.Save();
            }
            if (!IsTimeFormatPreferenceSaved)
            {
                AccountThemePreferenceTypeLink timeatpl = new AccountThemePreferenceTypeLink();
                timeatpl.AccountThemeID = accttheme.AccountThemeID;
                timeatpl.PreferenceTypeID = 2;
                // Pattern for a 12-hour clock with the AM/PM designator, e.g. 3:05 PM.
                timeatpl.DefaultValue = "h:mm tt";
                timeatpl.AccountCanOverride = true;
                timeatpl.CustomerCanOverride = true;
                timeatpl.Save();
            }
            if (!IscustomCssFormatPreferenceSaved)
            {
                AccountThemePreferenceTypeLink customcssatpl = new AccountThemePreferenceTypeLink();
                customcssatpl.AccountThemeID = accttheme.AccountThemeID;
                customcssatpl.PreferenceTypeID = 3;
                customcssatpl.DefaultValue = "/content/Overview/css/custom.css";
                customcssatpl.AccountCanOverride = true;
                customcssatpl.CustomerCanOverride = true;
                customcssatpl.Save();
            }
            if (!IsLeftMenuDefaultFormatPreferenceSaved)
            {
                AccountThemePreferenceTypeLink leftmenudefaultatpl = new AccountThemePreferenceTypeLink();
                leftmenudefaultatpl.AccountThemeID = accttheme.AccountThemeID;
                leftmenudefaultatpl.PreferenceTypeID = 4;
                leftmenudefaultatpl.DefaultValue = "List";
                leftmenudefaultatpl.AccountCanOverride = true;
                leftmenudefaultatpl.CustomerCanOverride = true;
                leftmenudefaultatpl.Save();
            }
            if (!IsPageSizeFormatPreferenceSaved)
            {
                AccountThemePreferenceTypeLink pagesizeatpl = new AccountThemePreferenceTypeLink();
                pagesizeatpl.AccountThemeID = accttheme.AccountThemeID;
                pagesizeatpl.PreferenceTypeID = 5;
                pagesizeatpl.DefaultValue = "1";
                pagesizeatpl.AccountCanOverride = true;
                pagesizeatpl.CustomerCanOverride = true;
                pagesizeatpl.Save();
            }
            if (!IsMobilePreferenceSaved)
            {
                AccountThemePreferenceTypeLink mobilepreferenceatpl = new AccountThemePreferenceTypeLink();
                mobilepreferenceatpl.AccountThemeID = accttheme.AccountThemeID;
                mobilepreferenceatpl.PreferenceTypeID = 10;
                mobilepreferenceatpl.DefaultValue = "false";
                mobilepreferenceatpl.AccountCanOverride = true;
                mobilepreferenceatpl.CustomerCanOverride = true;
                mobilepreferenceatpl.Save();
            }
            if (!IsAccessibleFormatPreferenceSaved)
            {
                AccountThemePreferenceTypeLink highcontrastpreferenceatpl = new AccountThemePreferenceTypeLink();
                highcontrastpreferenceatpl.AccountThemeID = accttheme.AccountThemeID;
                highcontrastpreferenceatpl.PreferenceTypeID = 12;
                highcontrastpreferenceatpl.DefaultValue = "false";
                highcontrastpreferenceatpl.AccountCanOverride = true;
                highcontrastpreferenceatpl.CustomerCanOverride = true;
                highcontrastpreferenceatpl.Save();
            }
            // This link has no guarding flag, so it is saved on every call.
            AccountThemePreferenceTypeLink analyticsAlertAgeAtpl = new AccountThemePreferenceTypeLink();
            analyticsAlertAgeAtpl.AccountThemeID = accttheme.AccountThemeID;
            analyticsAlertAgeAtpl.PreferenceTypeID = 14;
            analyticsAlertAgeAtpl.DefaultValue = "1";
            analyticsAlertAgeAtpl.AccountCanOverride = true;
            analyticsAlertAgeAtpl.CustomerCanOverride = true;
            analyticsAlertAgeAtpl.Save();
        }
        /// <summary>
        /// Saves the database settings and moves the wizard to the SMTP tab. The box values are
        /// copied to fields on the UI thread. A worker thread then saves the connection data in
        /// SQLite, writes the web and service config files, pre-fills the SMTP boxes from
        /// themeDict, and marks AddedDataBase. The finally block always re-enables the button on
        /// the UI thread. Only on success does it pass the activation key and pid to
        /// setConfigValues and switch tabs.
        /// </summary>
        private void btnTestAndCreateDB_Click(object sender, EventArgs e)
        {
            LoadSMTPValues();
            btnTestAndCreateDB.Enabled = false;
            LoadingGif2.Visible = true;
            // The worker reads these fields rather than the controls, because controls may only be
            // touched from the UI thread.
            server = txtbxServerName.Text;
            databaseName = txtbxDBName.Text;
            userName = txtbxUserName.Text;
            password = txtbxPassword.Text;

            Thread t = new Thread(() =>
            {
                EnterpriseSetup es;
                // These locals are captured by the lambdas and read in finally, so they need
                // starting values. They are passed on only when isSuccess is true.
                string activationKey = "";
                string pid = "";
                bool isSuccess = false;

                // Example for the string below: a password of a;b is quoted to 'a;b'. The
                // connection string becomes Server=s;Database=d;Uid=u;Pwd='a;b'; and
                // SecurityElement.Escape writes it into the attribute as Pwd=&apos;a;b&apos;.
                try
                {
                    // The config XML is built by string formatting; the password is quoted for the
                    // connection string and the connection string is escaped for the XML attribute.
                    DBConnection = string.Format("<connectionStrings> <add name=\"SqlServer\" connectionString=\"{0}\" /> </connectionStrings>", SecurityElement.Escape(string.Format("Server={0};Database={1};Uid={2};Pwd={3};", server, databaseName, userName, QuoteConnValue(password))));

                    Database.UsingProvider("SQLite", () =>
                    {

                        // Get activation values to be added to the DB later on
                        Database.DefaultProvider.ConnectionString = $@"Data Source={sqlitePath}";

                        // An exception anywhere in this block reaches the outer catch before any
                        // config file is written, leaves isSuccess false and keeps the wizard on
                        // this tab.
                        es = EnterpriseSetup.Find("activationKey");
                        activationKey = es.Value;

                        es = EnterpriseSetup.Find("pid");
                        pid = es.Value;

                        es = EnterpriseSetup.Find("DatabaseServerName");
                        es.Value = server;
                        es.Save();

                        es = EnterpriseSetup.Find("DatabaseConnectionString");
                        es.Value = DBConnection;
                        es.Save();

                        es = EnterpriseSetup.Find("DatabaseName");
                        es.Value = databaseName;
                        es.Save();

                        es = EnterpriseSetup.Find("DatabaseServerUserName");
                        es.Value = userName;
                        es.Save();

                        es = EnterpriseSetup.Find("DatabaseServerPassword");
                        es.Value = password;
                        es.Save();

                        es = EnterpriseSetup.Find("FinalDBVersion");
                        // FinalDBVersion records the version of the running setup assembly.
                        es.Value = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        es.Save();
                    });

                    // These calls run after the SQLite scope has closed, so the setup rows are
                    // already saved before the files are written.
                    CreateWebConf(DBConnection, server, databaseName, userName, password);
                    CreateServiceConf(DBConnection, server, databaseName, userName, password);

                    // A failure while pre-filling or marking the step is logged, then rethrown as
                    // a new Exception with the same message, so the outer catch shows it. The
                    // original stack trace is not carried over.
                    try
                    {
                        // Invoke blocks the worker until the SMTP boxes are filled on the UI
                        // thread.
                        btnTestAndCreateDB.Invoke(new Action(() =>
                        {
                            txtSMTPHost.Text = themeDict["SMTPHost"];
                            txtPort.Text = themeDict["SMTPPort"];
                            txtUser.Text = themeDict["SMTPUser"];
                            txtPassword.Text = themeDict["SMTPPassword"];
                            cmbxUseSSL.SelectedItem = true;
                            txtFEmailAddy.Text = themeDict["SMTPFriendlyEmail"];
                            txtFName.Text = themeDict["SMTPFROMNAME"];
                            txtReturnPath.Text = themeDict["SMTPReturnPath"];
                        }));

                        Database.UsingProvider("SQLite", () =>
                        {
                            Database.DefaultProvider.ConnectionString = $@"Data Source={sqlitePath}";

                            es = EnterpriseSetup.Find("AddedDataBase");
                            es.Value = "true";
                            es.Save();
                        });
                        Log($"Database Connections Added Successfully {DateTime.UtcNow}");
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        Log($"Database Connection failed{DateTime.UtcNow}");
                        throw new Exception(ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // The finally block marshals back to the UI thread. The button comes back
                    // whether or not the step worked.
                    btnTestAndCreateDB.Invoke(new Action(() =>
                    {
                        btnTestAndCreateDB.Enabled = true;
                        LoadingGif2.Visible = false;

                        if (isSuccess)
                        {
                            setConfigValues(pid, activationKey);
                            DBConnectionTab.SelectedTab = tbSMTP;
                        }
                    }));
                }
            });
            // Formatting on the worker thread, such as DateTime.UtcNow in log text and the version
            // string, follows en-US instead of the machine culture.
            t.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            t.Start();
        }
        /// <summary>
        /// Only marks the SMTP step done and moves to the gateway behavior tab. The SMTP values
        /// were already written into the account theme by btnTestSmtpServer_Click.
        /// </summary>
        private void btnSMTPUpdate_Click(object sender, EventArgs e)
        {
            Database.UsingProvider("SQLite", () =>
            {
                Database.DefaultProvider.ConnectionString = $@"Data Source={sqlitePath}";
                EnterpriseSetup es = EnterpriseSetup.Find("AddedSMTP");
                es.Value = "true";
                es.Save();
            });
            Log($"Added SMTP Information Successfully {DateTime.UtcNow}");
            DBConnectionTab.SelectedTab = tbEmailGatewayBehavior;
        }
        /// <summary>
        /// Runs on the UI thread. It validates the gateway behavior fields, writes seven ConfigData
        /// rows to SQL Server and marks the step in SQLite. It then disables this button and
        /// highlights the firewall button. Any failed check or database error lands in the catch,
        /// which logs it and shows the message. The loading image is hidden in every case.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            try
            {
                LoadingGif4.Visible = true;
                // The checks run in order, so only the first missing field is reported.
                if (String.IsNullOrWhiteSpace(txtAddressListen.Text)) throw new Exception("Address to Listen on is Required");
                if (String.IsNullOrWhiteSpace(txtInboundRetention.Text)) throw new Exception("Inbound Packet Retuention is Required");
                // The null-conditional makes an empty selection count as missing instead of
                // throwing.
                if (String.IsNullOrWhiteSpace(cmbSendInactive.SelectedItem?.ToString())) throw new Exception("Send Inactivity is Required");
                if (String.IsNullOrWhiteSpace(cmbSendSubNote.SelectedItem?.ToString())) throw new Exception("Send Subscription is Required");
                if (String.IsNullOrWhiteSpace(cmbMaintenanceNote.SelectedItem?.ToString())) throw new Exception("Send Maintenance Notifications is Required");

                Database.UsingProvider("SqlServer", () =>
                {
                    // Only the password goes through QuoteConnValue; the server, database and user
                    // parts are inserted as typed.
                    Database.DefaultProvider.ConnectionString = $"Server={txtbxServerName.Text};Database={txtbxDBName.Text};Uid={txtbxUserName.Text};Pwd={QuoteConnValue(txtbxPassword.Text)};";

                    // All seven rows are looked up before any is changed, and the seven saves
                    // follow after all values are set.
                    ConfigData sendAdsData = ConfigData.Find("SendAds");
                    ConfigData sendInactivityData = ConfigData.Find("SendInactivityNotifications");
                    ConfigData sendSubNoticationsData = ConfigData.Find("SendSubscriptionNotifications");
                    ConfigData sendMaintenaceNoticationsData = ConfigData.Find("SendMaintenanceNotifications");
                    ConfigData addressesData = ConfigData.Find("Addresses");
                    ConfigData inboundSettingsData = ConfigData.Find("InboundSettings");
                    ConfigData outboundSettingsData = ConfigData.Find("OutboundSettings");

                    // SendAds is always "False" and OutboundSettings always "none"; the other five
                    // come from the form.
                    sendAdsData.Value = "False";
                    sendInactivityData.Value = cmbSendInactive.SelectedItem.ToString();
                    sendSubNoticationsData.Value = cmbSendSubNote.SelectedItem.ToString();
                    sendMaintenaceNoticationsData.Value = cmbMaintenanceNote.SelectedItem.ToString();
                    addressesData.Value = txtAddressListen.Text;
                    inboundSettingsData.Value = txtInboundRetention.Text;
                    outboundSettingsData.Value = "none";

                    sendAdsData.Save();
                    sendInactivityData.Save();
                    sendSubNoticationsData.Save();
                    sendMaintenaceNoticationsData.Save();
                    addressesData.Save();
                    inboundSettingsData.Save();
                    outboundSettingsData.Save();
                });
                label48.Invoke(new Action(() =>
                {
                    label48.Text = "Success";
                    LoadingGif4.Visible = false;
                }));
                Database.UsingProvider("SQLite", () =>
                {
                    Database.DefaultProvider.ConnectionString = $@"Data Source={sqlitePath}";
                    EnterpriseSetup es = EnterpriseSetup.Find("AddedEmailGatewayBehavior");
                    es.Value = "true";
                    es.Save();
                });

                Log($"Added SMTP and Gateway Behavior {DateTime.UtcNow}");
                btnFinish.Enabled = false;
                SetBtnDefault(btnFinish);
                btn_ToFirewall.Enabled = true;
                SetBtnFocus(btn_ToFirewall);
            }
            catch (Exception ex)
            {
                Log($"Failed Adding SMTP and Gateway Behavior {ex.Message} {DateTime.UtcNow}");
                MessageBox.Show(ex.Message);
            }
            finally
            {
                LoadingGif4.Visible = false;
            }
        }
        /// <summary>
        /// Quotes a connection string value only when it needs it. A value with none of ; ' " = and
        /// no leading or trailing whitespace is returned unchanged, e.g. abc123, or "" for an empty
        /// string. Otherwise a value with no single quote is wrapped in single quotes: p;w becomes
        /// 'p;w'. A value with a single quote is wrapped in double quotes, with inner double quotes
        /// doubled: a"b'c becomes "a""b'c". A null value throws at IndexOfAny.
        /// </summary>
        private static string QuoteConnValue(string value)
        {
            if (value.IndexOfAny(new[] { ';', '\'', '"', '=' }) < 0 && value.Trim() == value) return value;
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
        private void btnPage1_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbCreateDBConf;
        }
        private void btnPage2_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbSMTP;
        }

        private void btnPage3_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Sends a test mail on a worker thread. Without waiting for it, the UI thread saves the
        /// account theme and its preference links to SQL Server and reloads the gateway behavior
        /// boxes from ConfigData. The theme is saved whatever the test's outcome. A successful send
        /// enables the SMTP save button; a failure re-enables the test button.
        /// </summary>
        private void btnTestSmtpServer_Click(object sender, EventArgs e)
        {
            SMTPNote.Text = "";
            // The SSL choice and the boxes are read here on the UI thread, before the worker
            // thread starts.
            bool isSSLON = cmbxUseSSL.SelectedItem.ToBool();
            // All box values are copied here so the worker never reads a control.
            string host = txtSMTPHost.Text, port = txtPort.Text, user = txtUser.Text, password = txtPassword.Text, from = txtFEmailAddy.Text, fromName = txtFName.Text, returnPath = txtReturnPath.Text;
            btnTestSmtpServer.Enabled = false;
            SetBtnDefault(btnTestSmtpServer);
            Thread t = new Thread(() =>
            {
                try
                {
                    // BeginInvoke queues the UI change and does not wait, so the send starts at
                    // once.
                    tbSMTP.BeginInvoke(new Action(() =>
                    {

                        LoadingGif3.Visible = true;
                    }));

                    SmtpClient sc = new SmtpClient(host);
                    sc.Port = port.ToInt();
                    sc.Credentials = new NetworkCredential(user, password);

                    if (isSSLON)
                    {
                        sc.EnableSsl = true;
                    }
                    else
                    {
                        sc.EnableSsl = false;
                    }

                    // An invalid from or return path address makes MailAddress throw
                    // FormatException. The catch below handles it like a failed send.
                    MailMessage mail = new MailMessage();
                    mail.From = new MailAddress(from, fromName);
                    // The test mail is addressed to the return path box, with the friendly name as
                    // display name.
                    mail.To.Add(new MailAddress(returnPath, fromName));
                    mail.Subject = "SMTP Email Server Test";
                    mail.Body = "This is a test message.";
                    mail.IsBodyHtml = true;

                    sc.Send(mail);
                    tbSMTP.BeginInvoke(new Action(() =>
                    {
                        // After success the test button stays disabled, and the save button
                        // becomes the focused step.
                        btnSMTPUpdate.Enabled = true;
                        SetBtnFocus(btnSMTPUpdate);
                        SMTPNote.Text = "Email Sent Successfully";
                        LoadingGif3.Visible = false;
                    }));
                }
                catch (Exception ex)
                {
                    tbSMTP.BeginInvoke(new Action(() =>
                    {
                        btnTestSmtpServer.Enabled = true;
                        SetBtnFocus(btnTestSmtpServer);
                        LoadingGif3.Visible = false;
                    }));
                    Log($"Test Email failed to send {ex.Message} {DateTime.UtcNow}");
                    MessageBox.Show(ex.Message);
                }
            });

            t.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            t.Start();

            // This block runs on the UI thread right after the worker starts, at the same time as
            // the mail send.
            Database.UsingProvider("SqlServer", () =>
            {
                Database.DefaultProvider.ConnectionString = $"Server={txtbxServerName.Text};Database={txtbxDBName.Text};Uid={txtbxUserName.Text};Pwd={QuoteConnValue(txtbxPassword.Text)};";


                // A fresh theme is kept only when no theme rows exist; otherwise it is replaced by
                // AccountTheme.Load(1).
                AccountTheme accttheme = new AccountTheme();
                accttheme.AccountID = 1L;
                if (AccountTheme.LoadAll().Count > 0)
                {
                    accttheme = AccountTheme.Load(1);
                }

                SetAccountTheme(accttheme);
                SetAccountThemePreferenceTypeLink(accttheme);

                // The boxes are pre-filled only when an Addresses value is already stored, so
                // settings saved earlier reappear on the gateway behavior tab.
                if (!String.IsNullOrWhiteSpace(ConfigData.Find("Addresses").Value))
                {
                    cmbSendInactive.SelectedItem = ConfigData.Find("SendInactivityNotifications").Value;
                    cmbSendSubNote.SelectedItem = ConfigData.Find("SendSubscriptionNotifications").Value;
                    cmbMaintenanceNote.SelectedItem = ConfigData.Find("SendMaintenanceNotifications").Value;
                    txtAddressListen.Text = ConfigData.Find("Addresses").Value;
                    txtInboundRetention.Text = ConfigData.Find("InboundSettings").Value;
                }
            });
        }
        private void btnBackFirewall_Click(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbEmailGatewayBehavior;
        }
        /// <summary>
        /// Opens the inbound port in the firewall on a worker thread and marks AddedFirewallRules.
        /// The finally block always enables and highlights the next button. The firewall button is
        /// disabled only after success, so it can be retried after a failure.
        /// </summary>
        private void BtnFirewallFinish_Click(object sender, EventArgs e)
        {
            LoadingGif5.Visible = true;
            Thread t = new Thread(() =>
            {
                bool isSuccess = false;
                try
                {
                    // The parsed port is kept in the inboundPort field, and
                    // btnTestGatewayService_Click later uses it as the target port.
                    inboundPort = txtInboundPort.Text.ToInt();
                    openFireWallPort(inboundPort);

                    Database.UsingProvider("SQLite", () =>
                    {
                        Database.DefaultProvider.ConnectionString = $@"Data Source={sqlitePath}";
                        EnterpriseSetup es = EnterpriseSetup.Find("AddedFirewallRules");
                        es.Value = "true";
                        es.Save();
                    });
                    Log($"Created FireWall Rule Successfully {DateTime.UtcNow}");
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    Log($"Failed Creating Firewall Rule {ex.Message} {DateTime.UtcNow}");
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    LoadingGif5.Invoke(new Action(() =>
                    {
                        LoadingGif5.Visible = false;
                        if (isSuccess) BtnFirewallFinish.Enabled = false;
                        SetBtnDefault(BtnFirewallFinish);
                        btn_ToServerTest.Enabled = true;
                        SetBtnFocus(btn_ToServerTest);
                    }));
                }
            });

            t.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            t.Start();
        }

        /// <summary>
        /// Checks the gateway end to end on a worker thread. For an update install it first
        /// restarts the web site. It then restarts the service, resolves the gateway host and sends
        /// one TCP request with version-2 headers. Success hides the test button's focus style and
        /// shows the final page button. Any failure re-enables the test button so it can be
        /// retried.
        /// </summary>
        private void btnTestGatewayService_Click(object sender, EventArgs e)
        {
            btnTestGatewayService.Enabled = false;
            LoadingGif6.Visible = true;
            Thread t = new Thread(() =>
            {
                bool isSuccess = false;
                try
                {
                    if (_InstallationType == "Update")
                    {
                        RestartWebSite();
                    }
                    RunServiceController();
                    string host = txtGatewayHost.Text;
                    int port = inboundPort;
                    long aPNID = 3420;

                    label54.Invoke(new Action(() =>
                    {
                        label54.Text += $"\r\nAttempting {host}:{port}";
                    }));
                    IPAddress ip = Dns.GetHostAddresses(host)[0];
                    label54.Invoke(new Action(() =>
                    {
                        label54.Text += $"\r\nDNS Resolve: {ip.ToString()}";
                    }));
                    IPEndPoint serverEndPoint = new IPEndPoint(ip, port);

                    TryTCPMessage(serverEndPoint, aPNID, 2);
                    isSuccess = true;

                }
                catch (Exception ex)
                {
                    Log($"Service Test Failed {ex.Message} {DateTime.UtcNow}");
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // This Invoke is on the form itself, so the final UI update runs on its
                    // thread.
                    Invoke(new Action(() =>
                    {
                        if (isSuccess)
                        {
                            btnTestGatewayService.Enabled = false;
                            SetBtnDefault(btnTestGatewayService);
                            btnFinalPage.Visible = true;
                            SetBtnFocus(btnFinalPage);
                        }
                        else
                            btnTestGatewayService.Enabled = true;
                        LoadingGif6.Visible = false;
                    }));
                }
            });

            t.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            t.Start();
        }

        /// <summary>
        /// Marks the whole setup completed in SQLite. For installs other than updates, it shows
        /// FormPopup2 modally before the application exits. The dialog is shown inside the SQLite
        /// provider scope, so the scope stays open until it closes.
        /// </summary>
        private void btnFinalPage_Click(object sender, EventArgs e)
        {
            Database.UsingProvider("SQLite", () =>
            {
                Database.DefaultProvider.ConnectionString = $@"Data Source={sqlitePath}";
                EnterpriseSetup es = EnterpriseSetup.Find("completed");
                es.Value = "true";
                es.Save();

                if (_InstallationType != "Update")
                {
                    FormPopup2 fp = new FormPopup2();
                    fp.StartPosition = FormStartPosition.CenterParent;
                    fp.ShowDialog();
                }
            });

            Application.Exit();
        }
        /// <summary>
        /// Connects to the endpoint and sends one 44-byte request. It then polls for any reply and
        /// treats the first read of one or more bytes as success; the reply's content is not
        /// examined. A failed connect, a read error or no reply all throw, and
        /// btnTestGatewayService_Click catches and reports them.
        /// </summary>
        private void TryTCPMessage(IPEndPoint serverEndPoint, long gatewayID, int version)
        {
            TcpClient tcpClient = new TcpClient();

            try
            {
                tcpClient.Connect(serverEndPoint);
                Log($"Able to Connect to TCP Client Successful {DateTime.UtcNow}");
            }
            catch (Exception)
            {
                Log($"TCP connection failed. Attempt aborted {DateTime.UtcNow}");
                throw new Exception("TCP connection failed. Attempt aborted.");
            }
            label54.Invoke(new Action(() =>
            {
                label54.Text += $"\r\nTCP Connect Success";
            }));

            NetworkStream n = tcpClient.GetStream();
            // FillRequestHeader writes only the first 16 bytes; the remaining 28 stay zero. The
            // request has message type 2 and a message count of 0.
            byte[] sendBuffer = new byte[44];
            FillRequestHeader(sendBuffer, version, gatewayID, 2, 0);
            n.Write(sendBuffer, 0, sendBuffer.Length);
            n.Flush();
            label54.Invoke(new Action(() =>
            {
                label54.Text += $"\r\nMessage sent.";
            }));

            // The 0x1000 (4096) byte buffer is only read into; the code uses nothing but the
            // length.
            byte[] bytes = new byte[0x1000];
            int length = 0;
            // The loop makes 20 checks. After each empty check, i is decremented and the thread
            // sleeps 1000 ms, so a silent server is given about 20 seconds. A break skips the
            // sleep.
            for (int i = 20; i > 0; i--, Thread.Sleep(1000))
            {
                length = 0;
                try
                {
                    // Checking DataAvailable first keeps Read from blocking while nothing has
                    // arrived.
                    if (n.DataAvailable)
                        length = n.Read(bytes, 0, 0x1000);
                }
                catch
                {
                    Log($"a socket error has occured {DateTime.UtcNow}");
                    throw new Exception("a socket error has occured");
                }

                if (length > 0)
                {
                    break;
                }
            }

            tcpClient.Close();

            if (length > 0)
            {
                label54.Invoke(new Action(() =>
                {
                    label54.Text += $"\r\nMessage Received";
                }));
                Log($"Message Received {DateTime.UtcNow}");
            }
            else
            {
                Log($"Timeout Occurred {DateTime.UtcNow}");
                throw new Exception("Timeout");
            }
        }
        /// <summary>
        /// Fills the 16-byte request header. BitConverter uses the machine's byte order, which is
        /// little-endian on usual Windows hardware. For example, aPNID 3420 (0x0D5C) gives bytes 5C
        /// 0D 00 00 at offsets 0–3, and requestType 2 gives 02 00 at 12–13. Convert.ToUInt32 throws
        /// OverflowException for a negative aPNID or one above uint.MaxValue.
        /// </summary>
        private static void FillRequestHeader(byte[] buffer, int version, long aPNID, int requestType, int messageCount)
        {

            // Version 2
            // 000-003 = GatewayID
            // 004-007 = 0
            // 008-009 = 2
            // 010-011 = Packet Length
            // 012-013 = Message Type
            // 014-015 = Message Count

            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(aPNID)), 0, buffer, 0, 4);
            if (version == 1)
            {
                // Version 1
                // 000-003 = GatewayID
                // 004-007 = GatewayID
                // 008-008 = 1
                // 010-011 = Packet Length
                // 012-013 = Message Type
                // 014-015 = Message Count

                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(aPNID)), 0, buffer, 4, 4);
                // In the version-1 layout, byte 9 is not written and keeps whatever the buffer
                // held there.
                buffer[8] = 1;
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(0)), 0, buffer, 4, 4);
                buffer[8] = 2;
                buffer[9] = 0;
            }
            // The length field is the constant 50, written as bytes 32 00.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(50)), 0, buffer, 10, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(requestType)), 0, buffer, 12, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(messageCount)), 0, buffer, 14, 2);
        }
        [STAThread]
        private void btnStartIIS_Click(object sender, EventArgs e)
        {
            try
            {
                // Sysnative lets a 32-bit process reach the 64-bit inetsrv folder. From a 64-bit
                // process this alias does not exist, so Start throws and the message is shown.
                System.Diagnostics.Process.Start(@"C:\Windows\Sysnative\inetsrv\InetMgr.exe");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// First stops the "Wireless Gateway Server" service if it exists and is running. Then, if
        /// "Enterprise Wireless Gateway Server" exists, it stops that service when running and
        /// starts it again. Each stop or start waits up to 45 seconds, and WaitForStatus throws a
        /// timeout exception past that. "Service is Running" is appended whenever no exception
        /// occurs, including when neither service is found. Failures are logged, noted in the
        /// label, and rethrown with the same message.
        /// </summary>
        private void RunServiceController()
        {
            try
            {
                ServiceController service;

                if (DoesServiceExist("Wireless Gateway Server", Environment.MachineName))
                {
                    service = new ServiceController("Wireless Gateway Server");
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        TimeSpan timeout = new TimeSpan(0, 0, 45);
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                    }
                }
                if (DoesServiceExist("Enterprise Wireless Gateway Server", Environment.MachineName))
                {
                    Log($"Enterprise Wireless Gateway Server already exists on machine name: {Environment.MachineName}. {DateTime.UtcNow}");
                    service = new ServiceController("Enterprise Wireless Gateway Server");
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        TimeSpan timeout = new TimeSpan(0, 0, 45);
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                    // The service was stopped just above if it had been running, so this start
                    // runs whenever the service is found and is not running.
                    if (service != null && service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        TimeSpan timeout = new TimeSpan(0, 0, 45);
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }
                }

                label54.Invoke(new Action(() =>
                {
                    label54.Text += $"\r\nService is Running";
                }));

            }
            catch (Exception ex)
            {
                Log($"RunServiceController failed {ex.Message} {DateTime.UtcNow}");
                label54.Invoke(new Action(() =>
                {
                    label54.Text += $"\r\nService failed to start";
                }));
                throw new Exception(ex.Message);
            }
        }
    }
}
