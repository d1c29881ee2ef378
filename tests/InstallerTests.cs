/*
 * Tests the setup wizard form by working it through Wizard, which gives each test a fresh local
 * store and opens the form on its own UI thread. Wizard also points installDirectory at a new
 * temporary folder. Tests select pages, type into boxes and click buttons, and Until waits for a
 * result while closing message boxes and noting their text. Results are checked in labels and
 * buttons, in settings read back through EnterpriseSetup, in IIS configuration through
 * ServerManager, and in what loopback activation, SMTP and TCP servers receive. One test calls
 * EnterpriseUpgrade.IsSuccess directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Belvador;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using pribeDor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The setup wizard's window on its own UI thread, worked as a user works it: pages chosen,
    /// boxes filled, buttons clicked. Message boxes and dialogs it opens are noted and closed. It
    /// needs a display: the one in DISPLAY, else an Xvfb started for the test run.
    /// </summary>
    sealed class Wizard : IDisposable
    {
        public readonly Form1 Form;
        /// <summary>
        /// Path returned by TestDatabase.Fresh before the form opens; the first-start test expects
        /// the store file there and the same path in the sqliteLogAndDBPath setting.
        /// </summary>
        public readonly string StorePath;
        /// <summary>
        /// One note per distinct dialog, written as its title, then ": " and its message text when
        /// it has one.
        /// </summary>
        public readonly List<string> Dialogs = new List<string>();
        readonly Thread _Ui;

        public Wizard()
        {
            // Reset before the form is built, so the form's start sees the new store.
            StorePath = TestDatabase.Fresh(null);
            Form = TestDisplay.OpenWindow(() => new Form1(), out _Ui);
            // Written after the form's constructor has run, so checks on installed files look at
            // an empty folder that belongs to this test.
            Set("installDirectory", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wizard-install-" + Guid.NewGuid().ToString("N"))).FullName);
        }

        public T Get<T>(string field)
        {
            // Reads a private field of Form1 by name; an unknown name makes the GetValue call
            // throw on the null FieldInfo.
            return (T)typeof(Form1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        public void Set(string field, object value)
        {
            // Writes the field on the calling thread, without going through the UI thread.
            typeof(Form1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Form, value);
        }

        public void Do(Action action)
        {
            Form.Invoke(action);
        }

        public void Type(string textBox, string text)
        {
            // Setting Text on the UI thread raises the box's TextChanged as typing would.
            Do(() => Get<TextBox>(textBox).Text = text);
        }

        /// <summary>Opens a page by its tab, as the user can.</summary>
        public void Show(string page)
        {
            // Selects the TabPage held in the named field, so a page can be reached without the
            // buttons that lead to it.
            Do(() => Get<TabControl>("DBConnectionTab").SelectedTab = Get<TabPage>(page));
        }

        public string Page
        {
            // Name of the selected tab, read on the UI thread.
            get { string name = null; Do(() => name = Get<TabControl>("DBConnectionTab").SelectedTab.Name); return name; }
        }

        /// <summary>Clicks without waiting, so a dialog the click opens does not hold the test.</summary>
        public void Click(string button)
        {
            Form.BeginInvoke(new Action(() => Get<Button>(button).PerformClick()));
        }

        /// <summary>Clicks the button with the mouse through the X server (xdotool), as a user clicks it.</summary>
        public void MouseClick(string button)
        {
            System.Drawing.Point p = System.Drawing.Point.Empty;
            // Centre of the button in screen coordinates: a 100 by 30 button whose client origin
            // is at (200, 300) gives (250, 315).
            Do(() => { Button b = Get<Button>(button); p = b.PointToScreen(new System.Drawing.Point(b.Width / 2, b.Height / 2)); });
            // Waits for xdotool to exit, so the click has reached the X server before the method
            // returns.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", string.Format("mousemove {0} {1} click 1", p.X, p.Y)) { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>Waits for the condition (read on the UI thread), closing dialogs meanwhile.</summary>
        public bool Until(Func<bool> condition, int seconds = 30)
        {
            // Unlike ClientWindow.Until, it sleeps before each check, so the first check comes
            // after 200 ms.
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(200);
                CloseDialogs();
                bool met = false;
                Do(() => met = condition());
                if (met) return true;
            }
            return false;
        }

        void CloseDialogs()
        {
            Form[] open;
            // Copying OpenForms can throw InvalidOperationException when a form opens or closes at
            // the same moment; that round is skipped and the next poll tries again.
            try { open = Application.OpenForms.Cast<Form>().ToArray(); }
            catch (InvalidOperationException) { return; }
            foreach (Form dialog in open.Where(f => f != Form && f.IsHandleCreated && !f.IsDisposed))
            {
                FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                // A box with an empty title and the text "Send Inactivity is Required" gives ":
                // Send Inactivity is Required", the exact note the gateway behaviour test expects.
                string note = dialog.Text + (text != null ? ": " + text.GetValue(dialog) : "");
                // A dialog still open at the next poll would be noted again, so duplicate notes
                // are dropped.
                lock (Dialogs) if (!Dialogs.Contains(note)) Dialogs.Add(note);
                // The handle can be destroyed between the filter and this call, which throws
                // InvalidOperationException; that dialog is already closing.
                try { dialog.BeginInvoke(new Action(dialog.Close)); } catch (InvalidOperationException) { }
            }
        }

        /// <summary>Waits for the window to close, closing dialogs meanwhile.</summary>
        public bool WaitClosed(int seconds = 30)
        {
            // Keeps closing dialogs, such as a final message box, that would otherwise keep the UI
            // thread from ending.
            for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end && _Ui.IsAlive; Thread.Sleep(200))
                CloseDialogs();
            return !_Ui.IsAlive;
        }

        public void Dispose()
        {
            if (!Form.IsDisposed)
                try { Form.BeginInvoke(new Action(Form.Close)); } catch (InvalidOperationException) { }
            // Up to 50 rounds of 100 ms (about five seconds) close any dialog that closing the
            // form opens; Dispose returns even if the thread is still alive then.
            for (int i = 0; i < 50 && _Ui.IsAlive; i++) { CloseDialogs(); Thread.Sleep(100); }
        }
    }

    public class InstallerTests
    {
        /// <summary>
        /// Tab page names in the order the form's TabControl holds them.
        /// </summary>
        static readonly string[] Pages = { "tabWelcome", "tbActKey", "ServInstaller", "tbWebSiteInfo", "tbCreateDBConf", "tbSMTP", "tbEmailGatewayBehavior", "tbFirewallRules", "tbStartEnterpriseService" };

        static string Setting(string name)
        {
            // Reads back a setting the wizard wrote to the local store.
            return EnterpriseSetup.Find(name).Value;
        }

        [Fact]
        public void WindowOpensWithEveryPageAndItsControls()
        {
            using (Wizard w = new Wizard())
            {
                string[] pages = null;
                w.Do(() => pages = w.Get<TabControl>("DBConnectionTab").TabPages.Cast<TabPage>().Select(p => p.Name).ToArray());
                Assert.Equal(Pages, pages);
                Assert.Equal("tabWelcome", w.Page);
                // Every control the code names is created and placed on a page.
                foreach (FieldInfo f in typeof(Form1).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => typeof(Control).IsAssignableFrom(f.FieldType)))
                    Assert.True(w.Get<Control>(f.Name)?.Parent != null, f.Name);
                // The SSL choice offers "False" then "True" as strings.
                Assert.Equal(new[] { "False", "True" }, w.Get<ComboBox>("cmbxUseSSL").Items.Cast<string>());
            }
        }

        [Fact]
        public void FirstStartCreatesTheLocalStoreFromTheScript()
        {
            using (Wizard w = new Wizard())
            {
                Assert.True(File.Exists(w.StorePath));
                Assert.Equal(w.StorePath, Setting("sqliteLogAndDBPath"));
                // The log sits in the store's own folder.
                Assert.Contains("Database Created", File.ReadAllText(Path.Combine(Path.GetDirectoryName(w.StorePath), "EnterpriseSetup.log")));
            }
        }

        [Fact]
        public void PrerequisiteCheckReportsEachPrerequisite()
        {
            // Mono keeps HKLM in files under MONO_REGISTRY_PATH: seed .NET 4.5.2 and MVC 4 there.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"))).FullName);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                key.SetValue("Release", 379893);
            // Only the key's existence is seeded, so it is created and closed with no values.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Installer\Dependencies\Microsoft.ASP.NET.mvc_runtime,v4").Dispose();

            using (Wizard w = new Wizard())
            {
                w.Click("btnValidationCheck");
                // Done when the IIS label is black and the message box saying IIS is not running
                // has been noted.
                Assert.True(w.Until(() => w.Get<Label>("lblIIS").ForeColor == System.Drawing.Color.Black && w.Dialogs.Any(d => d.StartsWith("IIS NOT RUNNING"))));
                w.Do(() =>
                {
                    Assert.Equal(System.Drawing.Color.ForestGreen, w.Get<Label>("lblNet").ForeColor);
                    Assert.Equal(System.Drawing.Color.ForestGreen, w.Get<Label>("lblMVC4").ForeColor);
                    // The failed IIS check leaves the validation flag false and the start button
                    // disabled.
                    Assert.False(w.Get<bool>("validationCheck"));
                    Assert.False(w.Get<Button>("btnGetStarted").Enabled);
                });
                Assert.Contains(w.Dialogs, d => d.StartsWith("Invalid Operating system"));
            }
        }

        [Fact]
        public void OnlineActivationIsRefusedThenTheManualPathAppears()
        {
            int port = ClientAppTests.FreePort();
            using (Wizard w = new Wizard())
            {
                // themeDict is static, so changing it after the form opens redirects the
                // activation request to the loopback server on the chosen port.
                Form1.themeDict["Retrievekey"] = "http://127.0.0.1:" + port + "/Activation?key=";
                w.Show("tbActKey");
                w.Type("txtActKey", "TEST-KEY");
                using (ActivationServer.ActivationServer server = new ActivationServer.ActivationServer("http://127.0.0.1:" + port + "/"))
                {
                    w.Click("btnActivate");
                    Assert.True(w.Until(() => w.Get<Label>("lblActText").Text.StartsWith("Incorrect activation key") && w.Get<Button>("btnActivate").Enabled));
                    // Exactly one request reached the activation server.
                    Assert.Equal(1, server.Requests);
                }
                // A refused key leaves the stored activation key empty.
                Assert.Equal("", Setting("activationKey"));

                // With the activation server out of reach, the manual path is offered.
                w.Click("btnActivate");
                Assert.True(w.Until(() => w.Get<TextBox>("txtManKey").Visible && w.Get<Button>("btnManualActivation").Visible));
                w.Do(() =>
                {
                    // The text to send by hand is base64 of the key, the machine name and a
                    // trailing separator.
                    Assert.Equal("TEST-KEY|" + Environment.MachineName + "|", Encoding.UTF8.GetString(Convert.FromBase64String(w.Get<TextBox>("txtUxEncodedKey").Text)));
                    Assert.False(w.Get<Button>("btnActivationNext").Enabled);
                });
            }
        }

        [Fact]
        public void ManualKeyForAnotherMachineIsRefusedAndWritesNoKeyFile()
        {
            using (Wizard w = new Wizard())
            {
                // Nothing listens on a newly freed port, so online activation fails and the manual
                // controls appear.
                Form1.themeDict["Retrievekey"] = "http://127.0.0.1:" + ClientAppTests.FreePort() + "/Activation?key=";
                w.Show("tbActKey");
                w.Click("btnActivate");
                Assert.True(w.Until(() => w.Get<Button>("btnManualActivation").Visible));

                // A manual key naming another machine, base64 encoded as the form expects.
                w.Type("txtManKey", Convert.ToBase64String(Encoding.UTF8.GetBytes("EnterpriseBasic|ANOTHER-MACHINE|2026-01-01")));
                w.Click("btnManualActivation");
                Assert.True(w.Until(() => w.Get<Label>("lblActText").Text.Contains("Invalid offline activation key")));
                w.Do(() => Assert.False(w.Get<Button>("btnActivationNext").Enabled));
                string serverFolder = Path.Combine(w.Get<string>("installDirectory"), "Enterprise Server");
                // No key file was written; a missing folder counts as empty.
                Assert.Empty(Directory.Exists(serverFolder) ? Directory.GetFiles(serverFolder) : new string[0]);
                Assert.Equal("", Setting("activationKey"));
            }
        }

        [Fact]
        public void WebsiteStepCreatesSiteAndPoolInIISButInstallsNoFilesWithoutActivation()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "website-" + Guid.NewGuid().ToString("N"))).FullName;
            using (Wizard w = new Wizard())
            {
                w.Show("tbWebSiteInfo");
                w.Type("txtWebsitePhysicalPath", folder);
                w.Type("IISConfig_HostName_TextBox", "portal.local");
                w.Type("txtWebSitePort", "8080");
                w.Click("btnWebSiteSave");
                // label41 gaining text marks the end of the website step.
                Assert.True(w.Until(() => w.Get<Label>("label41").Text != ""));

                string siteName = Form1.themeDict["SiteName"];
                Site site = new ServerManager().Sites[siteName];
                ApplicationPool pool = new ServerManager().ApplicationPools[siteName + "_AppPool"];
                // The binding takes the form "*:port:host" from the typed port and host name.
                Assert.Equal("*:8080:portal.local", site.BindingInformation);
                Assert.Equal(siteName + "_AppPool", site.Applications.First().ApplicationPoolName);
                Assert.Equal("v4.0", pool.ManagedRuntimeVersion);
                Assert.Equal(ManagedPipelineMode.Integrated, pool.ManagedPipelineMode);
                Assert.Equal("8080", Setting("WebSitePort"));
                // The licence gate refused: the site's files were not installed.
                Assert.Empty(Directory.GetFileSystemEntries(folder));
                w.Do(() => Assert.False(w.Get<Button>("btnAfterWebSiteDone").Enabled));
            }
        }

        [Fact]
        public void SmtpTestSendsItsMail()
        {
            // Started directly on port 2525, without StartSmtp's retries.
            using (var smtp = netDumbster.smtp.SimpleSmtpServer.Start(2525))
            using (Wizard w = new Wizard())
            {
                w.Show("tbSMTP");
                w.Type("txtSMTPHost", "127.0.0.1");
                w.Type("txtPort", "2525");
                w.Type("txtFEmailAddy", "gateway@localhost");
                w.Type("txtFName", "Gateway");
                w.Type("txtReturnPath", "admin@localhost");
                w.Click("btnTestSmtpServer");
                Assert.True(w.Until(() => w.Get<Label>("SMTPNote").Text == "Email Sent Successfully" && smtp.ReceivedEmail.Any(m => m.Headers["Subject"] == "SMTP Email Server Test")));
                w.Do(() => Assert.True(w.Get<Button>("btnSMTPUpdate").Enabled));
                // The test mail goes to the return path typed into the form.
                Assert.Contains("admin@localhost", smtp.ReceivedEmail.First(m => m.Headers["Subject"] == "SMTP Email Server Test").Headers["To"]);
            }
        }

        [Fact]
        public void ServiceTestMessageReachesTheGatewayPort_ThenFinishRecordsCompletedAndCloses()
        {
            // Port 0 lets the OS choose a free port, which is typed into the firewall step.
            TcpListener gateway = new TcpListener(IPAddress.Loopback, 0);
            gateway.Start();
            byte[] received = new byte[64];
            int length = 0;
            // Accepts one connection, reads once, answers with one byte, and holds the connection
            // two seconds before closing it.
            Thread listener = new Thread(() =>
            {
                using (TcpClient client = gateway.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // A single read of up to 64 bytes; length keeps what that read returned for
                    // the checks after the window closes.
                    length = stream.Read(received, 0, received.Length);
                    stream.Write(new byte[] { 1 }, 0, 1);
                    Thread.Sleep(2000);
                }
            }) { IsBackground = true };
            listener.Start();

            using (Wizard w = new Wizard())
            {
                // The firewall step takes the port; its COM object cannot be made here, so it ends in its message.
                w.Show("tbFirewallRules");
                w.Type("txtInboundPort", ((IPEndPoint)gateway.LocalEndpoint).Port.ToString());
                w.Click("BtnFirewallFinish");
                Assert.True(w.Until(() => w.Get<Button>("btn_ToServerTest").Enabled));
                w.Click("btn_ToServerTest");
                // The posted click and this typing are queued to the same UI thread in order, so
                // the page changes before the host is typed.
                w.Type("txtGatewayHost", "127.0.0.1");
                w.Click("btnTestGatewayService");
                Assert.True(w.Until(() => w.Get<Button>("btnFinalPage").Visible));
                w.Do(() =>
                {
                    Assert.Contains("Message Received", w.Get<Label>("label54").Text);
                    Assert.False(w.Get<Button>("btnTestGatewayService").Enabled);
                });

                // Finish records completed and closes.
                w.MouseClick("btnFinalPage");
                Assert.True(w.WaitClosed());
                Assert.Equal("true", Setting("completed"));
                Assert.Contains(w.Dialogs, d => d.StartsWith("Setup Complete"));
            }
            gateway.Stop();
            // The bytes are read in machine order by BitConverter: a 32-bit value at offset 0, a
            // byte at 8 and a 16-bit value at 12.
            Assert.Equal(44, length);
            Assert.Equal(3420u, BitConverter.ToUInt32(received, 0));
            Assert.Equal(2, received[8]);
            Assert.Equal(2, BitConverter.ToUInt16(received, 12));
        }

        [Fact]
        public void GatewayBehaviourNamesTheMissingChoice()
        {
            using (Wizard w = new Wizard())
            {
                w.Show("tbEmailGatewayBehavior");
                w.Type("txtAddressListen", "0.0.0.0");
                w.Type("txtInboundRetention", "30");
                w.Click("btnFinish");
                Assert.True(w.Until(() => w.Dialogs.Count > 0));
                // The only dialog has an empty title, so its note starts with ": ".
                Assert.Equal(new[] { ": Send Inactivity is Required" }, w.Dialogs);
            }
        }

        [Fact]
        public void LicenceGateRefusesKeysThatAreNotAValidActivationOfThisMachine()
        {
            Func<string, string> key = text => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            string folder = Path.GetTempPath();
            // Refused in turn: another machine's key, an unknown edition, a number as edition, a
            // trial dated 61 days ago, and text that is not base64.
            Assert.False(EnterpriseUpgrade.IsSuccess(key("EnterpriseBasic|ANOTHER-MACHINE|2026-01-01"), folder));
            Assert.False(EnterpriseUpgrade.IsSuccess(key("NoSuchEdition|" + Environment.MachineName + "|2026-01-01"), folder));
            Assert.False(EnterpriseUpgrade.IsSuccess(key("250|" + Environment.MachineName + "|2026-01-01"), folder));
            Assert.False(EnterpriseUpgrade.IsSuccess(key("EnterpriseTrial|" + Environment.MachineName + "|" + DateTime.Now.AddDays(-61).ToString()), folder));
            Assert.False(EnterpriseUpgrade.IsSuccess("not base64!", folder));
        }

        [Fact]
        public void NavigationGoesBackAndForth()
        {
            using (Wizard w = new Wizard())
            {
                // PerformClick runs inside Do, so the handler has returned before the page is
                // compared; a dialog opened by a handler would block here.
                Action<string, string> step = (button, page) =>
                {
                    w.Do(() => w.Get<Button>(button).PerformClick());
                    Assert.Equal(page, w.Page);
                };
                step("btnUpdateKey", "tbActKey");
                // Jumps straight to the page the next chain of buttons starts from.
                w.Show("ServInstaller");
                step("CreateSrvByPassbtn", "tbWebSiteInfo");
                step("btn_ServInstaller", "ServInstaller");
                step("btn_BackTotbActKey", "tbActKey");
                w.Show("tbEmailGatewayBehavior");
                step("ByPassPage4", "tbFirewallRules");
                step("ByPassPage5", "tbStartEnterpriseService");
                step("btn_BackTotbFirewall", "tbFirewallRules");
                step("btnBackFirewall", "tbEmailGatewayBehavior");
                step("btnPage2", "tbSMTP");
                step("btnPage1", "tbCreateDBConf");
                step("btn_BackTotbWebSiteInfo", "tbWebSiteInfo");
            }
        }

    }
}
