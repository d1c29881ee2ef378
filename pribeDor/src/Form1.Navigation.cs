using pribeDor.Properties;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;


using System.Security.Principal;

using System.Xml.XPath;

using System.ServiceProcess;
using System.Drawing;
using System.DirectoryServices;
using System.Security.Permissions;



namespace pribeDor
{
    public partial class Form1 : Form
    {
        private void btn_backtbServInstaller_Click(object sender, EventArgs e)
        {
            //Back button from Start SQL Service, Take user back to Start SQL Server page
            DBConnectionTab.SelectedTab = ServInstaller;
        }

        private void btn_ToFirewall_Click(object sender, EventArgs e)
        {
            //go from Start SQL to Windows Firewall Configuration Help
            DBConnectionTab.SelectedTab = tbFirewallRules;
        }

        private void btn_ToServerTest_Click(object sender, EventArgs e)
        {
            //go from Windows Firewall Configuration Help to test server connectivity
            DBConnectionTab.SelectedTab = tbStartEnterpriseService;
        }

        private void linkLabelInstallGuide_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string enterpriseInstallGuide = "Enterprise Installation Guide.pdf";
            // installDirectory is joined with forward slashes; Path.Combine then appends the file
            // name after the trailing separator.
            string subFolderPath = installDirectory + "/Enterprise Configuration Utility/ConfigData/UserGuides/";

            string enterpriseInstall = Path.Combine(subFolderPath, enterpriseInstallGuide);

            try
            {
                // If opening the PDF throws, the catch tries a second guide name in the same
                // folder; if that also fails, the user is told the guide could not be opened.
                Process.Start(enterpriseInstall);
            }
            catch
            {
                // Second guide name, also a PDF in the same folder.
                enterpriseInstallGuide = "Dalneto 900MHz Enterprise Software Guide.pdf";
                enterpriseInstall = Path.Combine(subFolderPath, enterpriseInstallGuide);
                try
                {
                    Process.Start(enterpriseInstall);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("The installation guide could not be opened: " + ex.Message);
                }
            }
        }

        private void btnGetStarted_Click(object sender, EventArgs e)
        {
            // A repair install always goes to the service test tab, even when prerequisites are
            // met, and so does any failed prerequisite check.
            if (ArePreReqsMet() == true && _InstallationType != "Repair")
            {
                DBConnectionTab.SelectedTab = tbActKey;
            }
            else
            {
                DBConnectionTab.SelectedTab = ServInstaller;      // Service Test Tab
                // Hidden here because this path never passed through the activation tab, so there
                // is nothing to go back to.
                btn_BackTotbActKey.Visible = false;
            }

        }

        private void btnUpdateKey_Click(object sender, EventArgs e)
        {
            //Installation type will be "UpdateKey" if this button is clicked, value is checked during activation switch below
            _InstallationType = "UpdateKey";

            DBConnectionTab.SelectedTab = tbActKey;
            // In the key update path the activation step ends the wizard, so its next button is
            // relabelled.
            btnActivationNext.Text = "Close";
        }

        private void btnValidationCheck_Click(object sender, EventArgs e)
        {

            // The result is stored so that btnTestCredentials_Click can require both checks
            // without re-running them.
            validationCheck = ArePreReqsMet();
            if (validationCheck == true && databaseConnectionValid == true)
            {
                btnGetStarted.Enabled = true;
                pnlPreReq.Visible = false;
            }
            else if (validationCheck == true && databaseConnectionValid == false)
            {
                // Prerequisites passed but credentials are not yet verified, so the panel hides
                // and the test button keeps its current state.
                pnlPreReq.Visible = false;
            }

        }
        private void btnTestCredentials_Click(object sender, EventArgs e)
        {
            // Server and user are inserted as typed (a semicolon there changes how the
            // connection string is parsed); the password is quoted.
            ConnectionStr = string.Format("Server={0};Uid={1};Pwd={2};",
            txtServerNameTest.Text, txtUserNameTest.Text, QuoteConnValue(txtPasswordTest.Text));

            ConnectionTest(ConnectionStr);

            // Get Started unlocks only after both prerequisites and connection succeed;
            // ConnectionTest is expected to set databaseConnectionValid.
            if (validationCheck == true && databaseConnectionValid == true)
            {
                btnGetStarted.Enabled = true;
                SetBtnFocus(btnGetStarted);
            }
        }

        // Set which button default value, used when green checkmark is given or when a cred is changed
        private void TxtConnectionTest_TextChanged(object sender, EventArgs e)
        {
            imgSQL.Image = new Bitmap(Resources.Alert);
            lblSQL.Text = "Database Connection: Not Verified";
            lblSQL.ForeColor = System.Drawing.Color.Black;
            // Any edit to a credential field invalidates the last successful test, so Get Started
            // stays locked until the test runs again.
            databaseConnectionValid = false;

            btnTestCredentials.Enabled = true;
            btnGetStarted.Enabled = false;
            SetBtnDefault(btnGetStarted);
        }


        private void Form1_Load(object sender, EventArgs e)
        {
        }

        private void ActKey_AutoKey_ToolTip_Click(object sender, EventArgs e)
        {

        }

        private void label40_Click(object sender, EventArgs e)
        {

        }

        private void LoadingGif_Click(object sender, EventArgs e)
        {

        }

        private void txtActKey_TextChanged(object sender, EventArgs e)
        {

        }



        private void ActKey_ManKey_ToolTip_Click(object sender, EventArgs e)
        {

        }

        private void label45_Click(object sender, EventArgs e)
        {

        }

        private void label44_Click(object sender, EventArgs e)
        {

        }

        private void txtUxEncodedKey_TextChanged(object sender, EventArgs e)
        {

        }

        private void txtManKey_TextChanged(object sender, EventArgs e)
        {

        }

        private void lblActText_Click(object sender, EventArgs e)
        {

        }

        private void LoadingGif7_Click(object sender, EventArgs e)
        {

        }

        private void ckbNewDatabase_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbNewDatabase.Checked)
            {
                // Cleared so the user must enter a new name before creating.
                txtbxDBName.Text = "";
                fillDataBaseButton.Text = "Fill Database";
                fillDataBaseButton.Enabled = false;
                SetBtnDefault(fillDataBaseButton);

                btnCreateDatabase.Enabled = true;
                SetBtnFocus(btnCreateDatabase);
            }
            else
            {
                //Update will rebuild constraints and ensure needed data exists
                _InstallationType = "Update";

                // This throws KeyNotFoundException if themeDict has no "DatabaseName" entry.
                txtbxDBName.Text = themeDict["DatabaseName"];
                fillDataBaseButton.Text = "Update Database";
                fillDataBaseButton.Enabled = true;
                SetBtnFocus(fillDataBaseButton);

                btnCreateDatabase.Enabled = false;
                SetBtnDefault(btnCreateDatabase);
            }
        }

        private void label7_Click(object sender, EventArgs e)
        {

        }

        private void label39_Click2(object sender, EventArgs e)
        {
            DBConnectionTab.SelectedTab = tbCreateDBConf;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
