namespace pribeDor
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.DBConnectionTab = new System.Windows.Forms.TabControl();
            this.tabWelcome = new System.Windows.Forms.TabPage();
            this.labelCaption1 = new System.Windows.Forms.Label();
            this.pnlPreReq = new System.Windows.Forms.Panel();
            this.imgOS = new System.Windows.Forms.Label();
            this.lblOS = new System.Windows.Forms.Label();
            this.imgNet = new System.Windows.Forms.Label();
            this.lblNet = new System.Windows.Forms.Label();
            this.imgMVC4 = new System.Windows.Forms.Label();
            this.lblMVC4 = new System.Windows.Forms.Label();
            this.imgIIS = new System.Windows.Forms.Label();
            this.lblIIS = new System.Windows.Forms.Label();
            this.imgSQL = new System.Windows.Forms.Label();
            this.lblSQL = new System.Windows.Forms.Label();
            this.labelCaption2 = new System.Windows.Forms.Label();
            this.txtServerNameTest = new System.Windows.Forms.TextBox();
            this.labelCaption3 = new System.Windows.Forms.Label();
            this.txtUserNameTest = new System.Windows.Forms.TextBox();
            this.labelCaption4 = new System.Windows.Forms.Label();
            this.txtPasswordTest = new System.Windows.Forms.TextBox();
            this.btnValidationCheck = new System.Windows.Forms.Button();
            this.btnTestCredentials = new System.Windows.Forms.Button();
            this.linkLabelInstallGuide = new System.Windows.Forms.LinkLabel();
            this.btnGetStarted = new System.Windows.Forms.Button();
            this.btnUpdateKey = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.tbActKey = new System.Windows.Forms.TabPage();
            this.labelCaption5 = new System.Windows.Forms.Label();
            this.txtActKey = new System.Windows.Forms.TextBox();
            this.btnActivate = new System.Windows.Forms.Button();
            this.LoadingGif = new System.Windows.Forms.PictureBox();
            this.lblActText = new System.Windows.Forms.Label();
            this.label44 = new System.Windows.Forms.Label();
            this.txtUxEncodedKey = new System.Windows.Forms.TextBox();
            this.label45 = new System.Windows.Forms.Label();
            this.txtManKey = new System.Windows.Forms.TextBox();
            this.ActKey_ManKey_ToolTip = new System.Windows.Forms.PictureBox();
            this.btnManualActivation = new System.Windows.Forms.Button();
            this.btnActivationNext = new System.Windows.Forms.Button();
            this.ServInstaller = new System.Windows.Forms.TabPage();
            this.labelCaption6 = new System.Windows.Forms.Label();
            this.CreateSrvbtn = new System.Windows.Forms.Button();
            this.LoadingGif7 = new System.Windows.Forms.PictureBox();
            this.lblGatewayService = new System.Windows.Forms.Label();
            this.btn_BackTotbActKey = new System.Windows.Forms.Button();
            this.CreateSrvByPassbtn = new System.Windows.Forms.Button();
            this.CreateSrvNextbtn = new System.Windows.Forms.Button();
            this.tbWebSiteInfo = new System.Windows.Forms.TabPage();
            this.labelCaption7 = new System.Windows.Forms.Label();
            this.txtWebsitePhysicalPath = new System.Windows.Forms.TextBox();
            this.btnPathBrowse = new System.Windows.Forms.Button();
            this.labelCaption8 = new System.Windows.Forms.Label();
            this.IISConfig_HostName_TextBox = new System.Windows.Forms.TextBox();
            this.labelCaption9 = new System.Windows.Forms.Label();
            this.cmboWebSiteIpAddress = new System.Windows.Forms.ComboBox();
            this.labelCaption10 = new System.Windows.Forms.Label();
            this.txtWebSitePort = new System.Windows.Forms.TextBox();
            this.btnWebSiteSave = new System.Windows.Forms.Button();
            this.btnStartIIS = new System.Windows.Forms.Button();
            this.LoadingGif1 = new System.Windows.Forms.PictureBox();
            this.lbWarning = new System.Windows.Forms.Label();
            this.label41 = new System.Windows.Forms.Label();
            this.btn_ServInstaller = new System.Windows.Forms.Button();
            this.btnAfterWebSiteDone = new System.Windows.Forms.Button();
            this.tbCreateDBConf = new System.Windows.Forms.TabPage();
            this.labelCaption11 = new System.Windows.Forms.Label();
            this.txtbxServerName = new System.Windows.Forms.TextBox();
            this.labelCaption12 = new System.Windows.Forms.Label();
            this.txtbxDBName = new System.Windows.Forms.TextBox();
            this.labelCaption13 = new System.Windows.Forms.Label();
            this.txtbxUserName = new System.Windows.Forms.TextBox();
            this.labelCaption14 = new System.Windows.Forms.Label();
            this.txtbxPassword = new System.Windows.Forms.TextBox();
            this.ckbNewDatabase = new System.Windows.Forms.CheckBox();
            this.btnCreateDatabase = new System.Windows.Forms.Button();
            this.fillDataBaseButton = new System.Windows.Forms.Button();
            this.btnTestAndCreateDB = new System.Windows.Forms.Button();
            this.LoadingGif2 = new System.Windows.Forms.PictureBox();
            this.label47 = new System.Windows.Forms.Label();
            this.btn_BackTotbWebSiteInfo = new System.Windows.Forms.Button();
            this.byPassPage2 = new System.Windows.Forms.Button();
            this.tbSMTP = new System.Windows.Forms.TabPage();
            this.labelCaption15 = new System.Windows.Forms.Label();
            this.txtSMTPHost = new System.Windows.Forms.TextBox();
            this.labelCaption16 = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.labelCaption17 = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.labelCaption18 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.labelCaption19 = new System.Windows.Forms.Label();
            this.txtFEmailAddy = new System.Windows.Forms.TextBox();
            this.labelCaption20 = new System.Windows.Forms.Label();
            this.txtFName = new System.Windows.Forms.TextBox();
            this.labelCaption21 = new System.Windows.Forms.Label();
            this.txtReturnPath = new System.Windows.Forms.TextBox();
            this.labelCaption22 = new System.Windows.Forms.Label();
            this.cmbxUseSSL = new System.Windows.Forms.ComboBox();
            this.btnTestSmtpServer = new System.Windows.Forms.Button();
            this.LoadingGif3 = new System.Windows.Forms.PictureBox();
            this.SMTPNote = new System.Windows.Forms.Label();
            this.btnPage1 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.btnSMTPUpdate = new System.Windows.Forms.Button();
            this.tbEmailGatewayBehavior = new System.Windows.Forms.TabPage();
            this.labelCaption23 = new System.Windows.Forms.Label();
            this.txtAddressListen = new System.Windows.Forms.TextBox();
            this.labelCaption24 = new System.Windows.Forms.Label();
            this.txtInboundRetention = new System.Windows.Forms.TextBox();
            this.labelCaption25 = new System.Windows.Forms.Label();
            this.cmbSendInactive = new System.Windows.Forms.ComboBox();
            this.labelCaption26 = new System.Windows.Forms.Label();
            this.cmbSendSubNote = new System.Windows.Forms.ComboBox();
            this.labelCaption27 = new System.Windows.Forms.Label();
            this.cmbMaintenanceNote = new System.Windows.Forms.ComboBox();
            this.btnFinish = new System.Windows.Forms.Button();
            this.LoadingGif4 = new System.Windows.Forms.PictureBox();
            this.label48 = new System.Windows.Forms.Label();
            this.btnPage2 = new System.Windows.Forms.Button();
            this.ByPassPage4 = new System.Windows.Forms.Button();
            this.btn_ToFirewall = new System.Windows.Forms.Button();
            this.tbFirewallRules = new System.Windows.Forms.TabPage();
            this.labelCaption28 = new System.Windows.Forms.Label();
            this.txtInboundPort = new System.Windows.Forms.TextBox();
            this.BtnFirewallFinish = new System.Windows.Forms.Button();
            this.LoadingGif5 = new System.Windows.Forms.PictureBox();
            this.label50 = new System.Windows.Forms.Label();
            this.btnBackFirewall = new System.Windows.Forms.Button();
            this.ByPassPage5 = new System.Windows.Forms.Button();
            this.btn_ToServerTest = new System.Windows.Forms.Button();
            this.tbStartEnterpriseService = new System.Windows.Forms.TabPage();
            this.labelCaption29 = new System.Windows.Forms.Label();
            this.txtGatewayHost = new System.Windows.Forms.TextBox();
            this.btnTestGatewayService = new System.Windows.Forms.Button();
            this.LoadingGif6 = new System.Windows.Forms.PictureBox();
            this.label54 = new System.Windows.Forms.Label();
            this.btn_BackTotbFirewall = new System.Windows.Forms.Button();
            this.btnFinalPage = new System.Windows.Forms.Button();
            this.DBConnectionTab.SuspendLayout();
            this.tabWelcome.SuspendLayout();
            this.tbActKey.SuspendLayout();
            this.ServInstaller.SuspendLayout();
            this.tbWebSiteInfo.SuspendLayout();
            this.tbCreateDBConf.SuspendLayout();
            this.tbSMTP.SuspendLayout();
            this.tbEmailGatewayBehavior.SuspendLayout();
            this.tbFirewallRules.SuspendLayout();
            this.tbStartEnterpriseService.SuspendLayout();
            this.pnlPreReq.SuspendLayout();
            this.SuspendLayout();
            // 
            // DBConnectionTab
            // 
            this.DBConnectionTab.Controls.Add(this.tabWelcome);
            this.DBConnectionTab.Controls.Add(this.tbActKey);
            this.DBConnectionTab.Controls.Add(this.ServInstaller);
            this.DBConnectionTab.Controls.Add(this.tbWebSiteInfo);
            this.DBConnectionTab.Controls.Add(this.tbCreateDBConf);
            this.DBConnectionTab.Controls.Add(this.tbSMTP);
            this.DBConnectionTab.Controls.Add(this.tbEmailGatewayBehavior);
            this.DBConnectionTab.Controls.Add(this.tbFirewallRules);
            this.DBConnectionTab.Controls.Add(this.tbStartEnterpriseService);
            this.DBConnectionTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DBConnectionTab.Location = new System.Drawing.Point(0, 0);
            this.DBConnectionTab.Name = "DBConnectionTab";
            this.DBConnectionTab.SelectedIndex = 0;
            this.DBConnectionTab.Size = new System.Drawing.Size(760, 520);
            this.DBConnectionTab.TabIndex = 0;
            // 
            // tabWelcome
            // 
            this.tabWelcome.Controls.Add(this.labelCaption1);
            this.tabWelcome.Controls.Add(this.pnlPreReq);
            this.tabWelcome.Controls.Add(this.labelCaption2);
            this.tabWelcome.Controls.Add(this.txtServerNameTest);
            this.tabWelcome.Controls.Add(this.labelCaption3);
            this.tabWelcome.Controls.Add(this.txtUserNameTest);
            this.tabWelcome.Controls.Add(this.labelCaption4);
            this.tabWelcome.Controls.Add(this.txtPasswordTest);
            this.tabWelcome.Controls.Add(this.btnValidationCheck);
            this.tabWelcome.Controls.Add(this.btnTestCredentials);
            this.tabWelcome.Controls.Add(this.linkLabelInstallGuide);
            this.tabWelcome.Controls.Add(this.btnGetStarted);
            this.tabWelcome.Controls.Add(this.btnUpdateKey);
            this.tabWelcome.Controls.Add(this.btnExit);
            this.tabWelcome.Location = new System.Drawing.Point(4, 22);
            this.tabWelcome.Name = "tabWelcome";
            this.tabWelcome.Padding = new System.Windows.Forms.Padding(3);
            this.tabWelcome.Size = new System.Drawing.Size(752, 494);
            this.tabWelcome.TabIndex = 0;
            this.tabWelcome.Text = "Welcome";
            this.tabWelcome.UseVisualStyleBackColor = true;
            // 
            // tbActKey
            // 
            this.tbActKey.Controls.Add(this.labelCaption5);
            this.tbActKey.Controls.Add(this.txtActKey);
            this.tbActKey.Controls.Add(this.btnActivate);
            this.tbActKey.Controls.Add(this.LoadingGif);
            this.tbActKey.Controls.Add(this.lblActText);
            this.tbActKey.Controls.Add(this.label44);
            this.tbActKey.Controls.Add(this.txtUxEncodedKey);
            this.tbActKey.Controls.Add(this.label45);
            this.tbActKey.Controls.Add(this.txtManKey);
            this.tbActKey.Controls.Add(this.ActKey_ManKey_ToolTip);
            this.tbActKey.Controls.Add(this.btnManualActivation);
            this.tbActKey.Controls.Add(this.btnActivationNext);
            this.tbActKey.Location = new System.Drawing.Point(4, 22);
            this.tbActKey.Name = "tbActKey";
            this.tbActKey.Padding = new System.Windows.Forms.Padding(3);
            this.tbActKey.Size = new System.Drawing.Size(752, 494);
            this.tbActKey.TabIndex = 1;
            this.tbActKey.Text = "Activation";
            this.tbActKey.UseVisualStyleBackColor = true;
            // 
            // ServInstaller
            // 
            this.ServInstaller.Controls.Add(this.labelCaption6);
            this.ServInstaller.Controls.Add(this.CreateSrvbtn);
            this.ServInstaller.Controls.Add(this.LoadingGif7);
            this.ServInstaller.Controls.Add(this.lblGatewayService);
            this.ServInstaller.Controls.Add(this.btn_BackTotbActKey);
            this.ServInstaller.Controls.Add(this.CreateSrvByPassbtn);
            this.ServInstaller.Controls.Add(this.CreateSrvNextbtn);
            this.ServInstaller.Location = new System.Drawing.Point(4, 22);
            this.ServInstaller.Name = "ServInstaller";
            this.ServInstaller.Padding = new System.Windows.Forms.Padding(3);
            this.ServInstaller.Size = new System.Drawing.Size(752, 494);
            this.ServInstaller.TabIndex = 2;
            this.ServInstaller.Text = "Gateway Service";
            this.ServInstaller.UseVisualStyleBackColor = true;
            // 
            // tbWebSiteInfo
            // 
            this.tbWebSiteInfo.Controls.Add(this.labelCaption7);
            this.tbWebSiteInfo.Controls.Add(this.txtWebsitePhysicalPath);
            this.tbWebSiteInfo.Controls.Add(this.btnPathBrowse);
            this.tbWebSiteInfo.Controls.Add(this.labelCaption8);
            this.tbWebSiteInfo.Controls.Add(this.IISConfig_HostName_TextBox);
            this.tbWebSiteInfo.Controls.Add(this.labelCaption9);
            this.tbWebSiteInfo.Controls.Add(this.cmboWebSiteIpAddress);
            this.tbWebSiteInfo.Controls.Add(this.labelCaption10);
            this.tbWebSiteInfo.Controls.Add(this.txtWebSitePort);
            this.tbWebSiteInfo.Controls.Add(this.btnWebSiteSave);
            this.tbWebSiteInfo.Controls.Add(this.btnStartIIS);
            this.tbWebSiteInfo.Controls.Add(this.LoadingGif1);
            this.tbWebSiteInfo.Controls.Add(this.lbWarning);
            this.tbWebSiteInfo.Controls.Add(this.label41);
            this.tbWebSiteInfo.Controls.Add(this.btn_ServInstaller);
            this.tbWebSiteInfo.Controls.Add(this.btnAfterWebSiteDone);
            this.tbWebSiteInfo.Location = new System.Drawing.Point(4, 22);
            this.tbWebSiteInfo.Name = "tbWebSiteInfo";
            this.tbWebSiteInfo.Padding = new System.Windows.Forms.Padding(3);
            this.tbWebSiteInfo.Size = new System.Drawing.Size(752, 494);
            this.tbWebSiteInfo.TabIndex = 3;
            this.tbWebSiteInfo.Text = "Website";
            this.tbWebSiteInfo.UseVisualStyleBackColor = true;
            // 
            // tbCreateDBConf
            // 
            this.tbCreateDBConf.Controls.Add(this.labelCaption11);
            this.tbCreateDBConf.Controls.Add(this.txtbxServerName);
            this.tbCreateDBConf.Controls.Add(this.labelCaption12);
            this.tbCreateDBConf.Controls.Add(this.txtbxDBName);
            this.tbCreateDBConf.Controls.Add(this.labelCaption13);
            this.tbCreateDBConf.Controls.Add(this.txtbxUserName);
            this.tbCreateDBConf.Controls.Add(this.labelCaption14);
            this.tbCreateDBConf.Controls.Add(this.txtbxPassword);
            this.tbCreateDBConf.Controls.Add(this.ckbNewDatabase);
            this.tbCreateDBConf.Controls.Add(this.btnCreateDatabase);
            this.tbCreateDBConf.Controls.Add(this.fillDataBaseButton);
            this.tbCreateDBConf.Controls.Add(this.btnTestAndCreateDB);
            this.tbCreateDBConf.Controls.Add(this.LoadingGif2);
            this.tbCreateDBConf.Controls.Add(this.label47);
            this.tbCreateDBConf.Controls.Add(this.btn_BackTotbWebSiteInfo);
            this.tbCreateDBConf.Controls.Add(this.byPassPage2);
            this.tbCreateDBConf.Location = new System.Drawing.Point(4, 22);
            this.tbCreateDBConf.Name = "tbCreateDBConf";
            this.tbCreateDBConf.Padding = new System.Windows.Forms.Padding(3);
            this.tbCreateDBConf.Size = new System.Drawing.Size(752, 494);
            this.tbCreateDBConf.TabIndex = 4;
            this.tbCreateDBConf.Text = "Database";
            this.tbCreateDBConf.UseVisualStyleBackColor = true;
            // 
            // tbSMTP
            // 
            this.tbSMTP.Controls.Add(this.labelCaption15);
            this.tbSMTP.Controls.Add(this.txtSMTPHost);
            this.tbSMTP.Controls.Add(this.labelCaption16);
            this.tbSMTP.Controls.Add(this.txtPort);
            this.tbSMTP.Controls.Add(this.labelCaption17);
            this.tbSMTP.Controls.Add(this.txtUser);
            this.tbSMTP.Controls.Add(this.labelCaption18);
            this.tbSMTP.Controls.Add(this.txtPassword);
            this.tbSMTP.Controls.Add(this.labelCaption19);
            this.tbSMTP.Controls.Add(this.txtFEmailAddy);
            this.tbSMTP.Controls.Add(this.labelCaption20);
            this.tbSMTP.Controls.Add(this.txtFName);
            this.tbSMTP.Controls.Add(this.labelCaption21);
            this.tbSMTP.Controls.Add(this.txtReturnPath);
            this.tbSMTP.Controls.Add(this.labelCaption22);
            this.tbSMTP.Controls.Add(this.cmbxUseSSL);
            this.tbSMTP.Controls.Add(this.btnTestSmtpServer);
            this.tbSMTP.Controls.Add(this.LoadingGif3);
            this.tbSMTP.Controls.Add(this.SMTPNote);
            this.tbSMTP.Controls.Add(this.btnPage1);
            this.tbSMTP.Controls.Add(this.button3);
            this.tbSMTP.Controls.Add(this.btnSMTPUpdate);
            this.tbSMTP.Location = new System.Drawing.Point(4, 22);
            this.tbSMTP.Name = "tbSMTP";
            this.tbSMTP.Padding = new System.Windows.Forms.Padding(3);
            this.tbSMTP.Size = new System.Drawing.Size(752, 494);
            this.tbSMTP.TabIndex = 5;
            this.tbSMTP.Text = "SMTP";
            this.tbSMTP.UseVisualStyleBackColor = true;
            // 
            // tbEmailGatewayBehavior
            // 
            this.tbEmailGatewayBehavior.Controls.Add(this.labelCaption23);
            this.tbEmailGatewayBehavior.Controls.Add(this.txtAddressListen);
            this.tbEmailGatewayBehavior.Controls.Add(this.labelCaption24);
            this.tbEmailGatewayBehavior.Controls.Add(this.txtInboundRetention);
            this.tbEmailGatewayBehavior.Controls.Add(this.labelCaption25);
            this.tbEmailGatewayBehavior.Controls.Add(this.cmbSendInactive);
            this.tbEmailGatewayBehavior.Controls.Add(this.labelCaption26);
            this.tbEmailGatewayBehavior.Controls.Add(this.cmbSendSubNote);
            this.tbEmailGatewayBehavior.Controls.Add(this.labelCaption27);
            this.tbEmailGatewayBehavior.Controls.Add(this.cmbMaintenanceNote);
            this.tbEmailGatewayBehavior.Controls.Add(this.btnFinish);
            this.tbEmailGatewayBehavior.Controls.Add(this.LoadingGif4);
            this.tbEmailGatewayBehavior.Controls.Add(this.label48);
            this.tbEmailGatewayBehavior.Controls.Add(this.btnPage2);
            this.tbEmailGatewayBehavior.Controls.Add(this.ByPassPage4);
            this.tbEmailGatewayBehavior.Controls.Add(this.btn_ToFirewall);
            this.tbEmailGatewayBehavior.Location = new System.Drawing.Point(4, 22);
            this.tbEmailGatewayBehavior.Name = "tbEmailGatewayBehavior";
            this.tbEmailGatewayBehavior.Padding = new System.Windows.Forms.Padding(3);
            this.tbEmailGatewayBehavior.Size = new System.Drawing.Size(752, 494);
            this.tbEmailGatewayBehavior.TabIndex = 6;
            this.tbEmailGatewayBehavior.Text = "Gateway Behaviour";
            this.tbEmailGatewayBehavior.UseVisualStyleBackColor = true;
            // 
            // tbFirewallRules
            // 
            this.tbFirewallRules.Controls.Add(this.labelCaption28);
            this.tbFirewallRules.Controls.Add(this.txtInboundPort);
            this.tbFirewallRules.Controls.Add(this.BtnFirewallFinish);
            this.tbFirewallRules.Controls.Add(this.LoadingGif5);
            this.tbFirewallRules.Controls.Add(this.label50);
            this.tbFirewallRules.Controls.Add(this.btnBackFirewall);
            this.tbFirewallRules.Controls.Add(this.ByPassPage5);
            this.tbFirewallRules.Controls.Add(this.btn_ToServerTest);
            this.tbFirewallRules.Location = new System.Drawing.Point(4, 22);
            this.tbFirewallRules.Name = "tbFirewallRules";
            this.tbFirewallRules.Padding = new System.Windows.Forms.Padding(3);
            this.tbFirewallRules.Size = new System.Drawing.Size(752, 494);
            this.tbFirewallRules.TabIndex = 7;
            this.tbFirewallRules.Text = "Firewall";
            this.tbFirewallRules.UseVisualStyleBackColor = true;
            // 
            // tbStartEnterpriseService
            // 
            this.tbStartEnterpriseService.Controls.Add(this.labelCaption29);
            this.tbStartEnterpriseService.Controls.Add(this.txtGatewayHost);
            this.tbStartEnterpriseService.Controls.Add(this.btnTestGatewayService);
            this.tbStartEnterpriseService.Controls.Add(this.LoadingGif6);
            this.tbStartEnterpriseService.Controls.Add(this.label54);
            this.tbStartEnterpriseService.Controls.Add(this.btn_BackTotbFirewall);
            this.tbStartEnterpriseService.Controls.Add(this.btnFinalPage);
            this.tbStartEnterpriseService.Location = new System.Drawing.Point(4, 22);
            this.tbStartEnterpriseService.Name = "tbStartEnterpriseService";
            this.tbStartEnterpriseService.Padding = new System.Windows.Forms.Padding(3);
            this.tbStartEnterpriseService.Size = new System.Drawing.Size(752, 494);
            this.tbStartEnterpriseService.TabIndex = 8;
            this.tbStartEnterpriseService.Text = "Test Service";
            this.tbStartEnterpriseService.UseVisualStyleBackColor = true;
            // 
            // labelCaption1
            // 
            this.labelCaption1.Location = new System.Drawing.Point(15, 15);
            this.labelCaption1.Name = "labelCaption1";
            this.labelCaption1.Size = new System.Drawing.Size(700, 20);
            this.labelCaption1.TabIndex = 1;
            this.labelCaption1.Text = "Check the prerequisites and test the SQL Server login, then press Get Started.";
            // 
            // imgOS
            // 
            this.imgOS.Image = pribeDor.Properties.Resources.Alert;
            this.imgOS.Location = new System.Drawing.Point(15, 5);
            this.imgOS.Name = "imgOS";
            this.imgOS.Size = new System.Drawing.Size(24, 20);
            this.imgOS.TabIndex = 2;
            this.imgOS.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblOS
            // 
            this.lblOS.Location = new System.Drawing.Point(49, 5);
            this.lblOS.Name = "lblOS";
            this.lblOS.Size = new System.Drawing.Size(400, 20);
            this.lblOS.TabIndex = 3;
            this.lblOS.Text = "Operating System";
            // 
            // imgNet
            // 
            this.imgNet.Image = pribeDor.Properties.Resources.Alert;
            this.imgNet.Location = new System.Drawing.Point(15, 35);
            this.imgNet.Name = "imgNet";
            this.imgNet.Size = new System.Drawing.Size(24, 20);
            this.imgNet.TabIndex = 4;
            this.imgNet.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblNet
            // 
            this.lblNet.Location = new System.Drawing.Point(49, 35);
            this.lblNet.Name = "lblNet";
            this.lblNet.Size = new System.Drawing.Size(400, 20);
            this.lblNet.TabIndex = 5;
            this.lblNet.Text = ".NET Framework 4.5";
            // 
            // imgMVC4
            // 
            this.imgMVC4.Image = pribeDor.Properties.Resources.Alert;
            this.imgMVC4.Location = new System.Drawing.Point(15, 65);
            this.imgMVC4.Name = "imgMVC4";
            this.imgMVC4.Size = new System.Drawing.Size(24, 20);
            this.imgMVC4.TabIndex = 6;
            this.imgMVC4.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblMVC4
            // 
            this.lblMVC4.Location = new System.Drawing.Point(49, 65);
            this.lblMVC4.Name = "lblMVC4";
            this.lblMVC4.Size = new System.Drawing.Size(400, 20);
            this.lblMVC4.TabIndex = 7;
            this.lblMVC4.Text = "ASP.NET MVC 4";
            // 
            // imgIIS
            // 
            this.imgIIS.Image = pribeDor.Properties.Resources.Alert;
            this.imgIIS.Location = new System.Drawing.Point(15, 95);
            this.imgIIS.Name = "imgIIS";
            this.imgIIS.Size = new System.Drawing.Size(24, 20);
            this.imgIIS.TabIndex = 8;
            this.imgIIS.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblIIS
            // 
            this.lblIIS.Location = new System.Drawing.Point(49, 95);
            this.lblIIS.Name = "lblIIS";
            this.lblIIS.Size = new System.Drawing.Size(400, 20);
            this.lblIIS.TabIndex = 9;
            this.lblIIS.Text = "IIS";
            // 
            // imgSQL
            // 
            this.imgSQL.Image = pribeDor.Properties.Resources.Alert;
            this.imgSQL.Location = new System.Drawing.Point(15, 125);
            this.imgSQL.Name = "imgSQL";
            this.imgSQL.Size = new System.Drawing.Size(24, 20);
            this.imgSQL.TabIndex = 10;
            this.imgSQL.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblSQL
            // 
            this.lblSQL.Location = new System.Drawing.Point(49, 125);
            this.lblSQL.Name = "lblSQL";
            this.lblSQL.Size = new System.Drawing.Size(400, 20);
            this.lblSQL.TabIndex = 11;
            this.lblSQL.Text = "Database Connection: Not Verified";
            // 
            // pnlPreReq
            // 
            this.pnlPreReq.Controls.Add(this.imgOS);
            this.pnlPreReq.Controls.Add(this.lblOS);
            this.pnlPreReq.Controls.Add(this.imgNet);
            this.pnlPreReq.Controls.Add(this.lblNet);
            this.pnlPreReq.Controls.Add(this.imgMVC4);
            this.pnlPreReq.Controls.Add(this.lblMVC4);
            this.pnlPreReq.Controls.Add(this.imgIIS);
            this.pnlPreReq.Controls.Add(this.lblIIS);
            this.pnlPreReq.Controls.Add(this.imgSQL);
            this.pnlPreReq.Controls.Add(this.lblSQL);
            this.pnlPreReq.Location = new System.Drawing.Point(15, 45);
            this.pnlPreReq.Name = "pnlPreReq";
            this.pnlPreReq.Size = new System.Drawing.Size(700, 160);
            this.pnlPreReq.TabIndex = 12;
            // 
            // labelCaption2
            // 
            this.labelCaption2.Location = new System.Drawing.Point(15, 215);
            this.labelCaption2.Name = "labelCaption2";
            this.labelCaption2.Size = new System.Drawing.Size(220, 20);
            this.labelCaption2.TabIndex = 13;
            this.labelCaption2.Text = "SQL Server:";
            // 
            // txtServerNameTest
            // 
            this.txtServerNameTest.Location = new System.Drawing.Point(245, 215);
            this.txtServerNameTest.Name = "txtServerNameTest";
            this.txtServerNameTest.Size = new System.Drawing.Size(300, 20);
            this.txtServerNameTest.TabIndex = 14;
            this.txtServerNameTest.TextChanged += new System.EventHandler(this.TxtConnectionTest_TextChanged);
            // 
            // labelCaption3
            // 
            this.labelCaption3.Location = new System.Drawing.Point(15, 245);
            this.labelCaption3.Name = "labelCaption3";
            this.labelCaption3.Size = new System.Drawing.Size(220, 20);
            this.labelCaption3.TabIndex = 15;
            this.labelCaption3.Text = "User name:";
            // 
            // txtUserNameTest
            // 
            this.txtUserNameTest.Location = new System.Drawing.Point(245, 245);
            this.txtUserNameTest.Name = "txtUserNameTest";
            this.txtUserNameTest.Size = new System.Drawing.Size(300, 20);
            this.txtUserNameTest.TabIndex = 16;
            this.txtUserNameTest.TextChanged += new System.EventHandler(this.TxtConnectionTest_TextChanged);
            // 
            // labelCaption4
            // 
            this.labelCaption4.Location = new System.Drawing.Point(15, 275);
            this.labelCaption4.Name = "labelCaption4";
            this.labelCaption4.Size = new System.Drawing.Size(220, 20);
            this.labelCaption4.TabIndex = 17;
            this.labelCaption4.Text = "Password:";
            // 
            // txtPasswordTest
            // 
            this.txtPasswordTest.PasswordChar = '*';
            this.txtPasswordTest.Location = new System.Drawing.Point(245, 275);
            this.txtPasswordTest.Name = "txtPasswordTest";
            this.txtPasswordTest.Size = new System.Drawing.Size(300, 20);
            this.txtPasswordTest.TabIndex = 18;
            this.txtPasswordTest.TextChanged += new System.EventHandler(this.TxtConnectionTest_TextChanged);
            // 
            // btnValidationCheck
            // 
            this.btnValidationCheck.Location = new System.Drawing.Point(15, 305);
            this.btnValidationCheck.Name = "btnValidationCheck";
            this.btnValidationCheck.Size = new System.Drawing.Size(160, 26);
            this.btnValidationCheck.TabIndex = 19;
            this.btnValidationCheck.Text = "Check Prerequisites";
            this.btnValidationCheck.UseVisualStyleBackColor = false;
            this.btnValidationCheck.Click += new System.EventHandler(this.btnValidationCheck_Click);
            // 
            // btnTestCredentials
            // 
            this.btnTestCredentials.Location = new System.Drawing.Point(185, 305);
            this.btnTestCredentials.Name = "btnTestCredentials";
            this.btnTestCredentials.Size = new System.Drawing.Size(160, 26);
            this.btnTestCredentials.TabIndex = 20;
            this.btnTestCredentials.Text = "Test Credentials";
            this.btnTestCredentials.UseVisualStyleBackColor = false;
            this.btnTestCredentials.Click += new System.EventHandler(this.btnTestCredentials_Click);
            // 
            // linkLabelInstallGuide
            // 
            this.linkLabelInstallGuide.Location = new System.Drawing.Point(355, 305);
            this.linkLabelInstallGuide.Name = "linkLabelInstallGuide";
            this.linkLabelInstallGuide.Size = new System.Drawing.Size(160, 20);
            this.linkLabelInstallGuide.TabIndex = 21;
            this.linkLabelInstallGuide.Text = "Installation Guide";
            this.linkLabelInstallGuide.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelInstallGuide_LinkClicked);
            // 
            // btnGetStarted
            // 
            this.btnGetStarted.Enabled = false;
            this.btnGetStarted.Location = new System.Drawing.Point(15, 341);
            this.btnGetStarted.Name = "btnGetStarted";
            this.btnGetStarted.Size = new System.Drawing.Size(160, 26);
            this.btnGetStarted.TabIndex = 22;
            this.btnGetStarted.Text = "Get Started";
            this.btnGetStarted.UseVisualStyleBackColor = false;
            this.btnGetStarted.Click += new System.EventHandler(this.btnGetStarted_Click);
            // 
            // btnUpdateKey
            // 
            this.btnUpdateKey.Location = new System.Drawing.Point(185, 341);
            this.btnUpdateKey.Name = "btnUpdateKey";
            this.btnUpdateKey.Size = new System.Drawing.Size(160, 26);
            this.btnUpdateKey.TabIndex = 23;
            this.btnUpdateKey.Text = "Update Activation Key";
            this.btnUpdateKey.UseVisualStyleBackColor = false;
            this.btnUpdateKey.Click += new System.EventHandler(this.btnUpdateKey_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(355, 341);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(160, 26);
            this.btnExit.TabIndex = 24;
            this.btnExit.Text = "Exit";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnCreateDatabase_Click_1);
            // 
            // labelCaption5
            // 
            this.labelCaption5.Location = new System.Drawing.Point(15, 15);
            this.labelCaption5.Name = "labelCaption5";
            this.labelCaption5.Size = new System.Drawing.Size(220, 20);
            this.labelCaption5.TabIndex = 25;
            this.labelCaption5.Text = "Activation key:";
            // 
            // txtActKey
            // 
            this.txtActKey.Location = new System.Drawing.Point(245, 15);
            this.txtActKey.Name = "txtActKey";
            this.txtActKey.Size = new System.Drawing.Size(300, 20);
            this.txtActKey.TabIndex = 26;
            this.txtActKey.TextChanged += new System.EventHandler(this.txtActKey_TextChanged);
            // 
            // btnActivate
            // 
            this.btnActivate.Location = new System.Drawing.Point(555, 15);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(120, 26);
            this.btnActivate.TabIndex = 27;
            this.btnActivate.Text = "Activate";
            this.btnActivate.UseVisualStyleBackColor = false;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // LoadingGif
            // 
            this.LoadingGif.Visible = false;
            this.LoadingGif.Image = pribeDor.Properties.Resources.Loading;
            this.LoadingGif.Location = new System.Drawing.Point(685, 15);
            this.LoadingGif.Name = "LoadingGif";
            this.LoadingGif.Size = new System.Drawing.Size(24, 24);
            this.LoadingGif.TabIndex = 28;
            this.LoadingGif.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.LoadingGif.Click += new System.EventHandler(this.LoadingGif_Click);
            // 
            // lblActText
            // 
            this.lblActText.Location = new System.Drawing.Point(15, 51);
            this.lblActText.Name = "lblActText";
            this.lblActText.Size = new System.Drawing.Size(700, 90);
            this.lblActText.TabIndex = 29;
            this.lblActText.Text = "Enter your activation key and press Activate.";
            this.lblActText.Click += new System.EventHandler(this.lblActText_Click);
            // 
            // label44
            // 
            this.label44.Visible = false;
            this.label44.Location = new System.Drawing.Point(15, 151);
            this.label44.Name = "label44";
            this.label44.Size = new System.Drawing.Size(220, 20);
            this.label44.TabIndex = 30;
            this.label44.Text = "Encoded key (send it to support):";
            this.label44.Click += new System.EventHandler(this.label44_Click);
            // 
            // txtUxEncodedKey
            // 
            this.txtUxEncodedKey.Visible = false;
            this.txtUxEncodedKey.ReadOnly = true;
            this.txtUxEncodedKey.Location = new System.Drawing.Point(245, 151);
            this.txtUxEncodedKey.Name = "txtUxEncodedKey";
            this.txtUxEncodedKey.Size = new System.Drawing.Size(440, 20);
            this.txtUxEncodedKey.TabIndex = 31;
            this.txtUxEncodedKey.TextChanged += new System.EventHandler(this.txtUxEncodedKey_TextChanged);
            // 
            // label45
            // 
            this.label45.Visible = false;
            this.label45.Location = new System.Drawing.Point(15, 181);
            this.label45.Name = "label45";
            this.label45.Size = new System.Drawing.Size(220, 20);
            this.label45.TabIndex = 32;
            this.label45.Text = "Offline activation key:";
            this.label45.Click += new System.EventHandler(this.label45_Click);
            // 
            // txtManKey
            // 
            this.txtManKey.Visible = false;
            this.txtManKey.Location = new System.Drawing.Point(245, 181);
            this.txtManKey.Name = "txtManKey";
            this.txtManKey.Size = new System.Drawing.Size(440, 20);
            this.txtManKey.TabIndex = 33;
            this.txtManKey.TextChanged += new System.EventHandler(this.txtManKey_TextChanged);
            // 
            // ActKey_ManKey_ToolTip
            // 
            this.ActKey_ManKey_ToolTip.Visible = false;
            this.ActKey_ManKey_ToolTip.Image = pribeDor.Properties.Resources.Help;
            this.ActKey_ManKey_ToolTip.Location = new System.Drawing.Point(695, 181);
            this.ActKey_ManKey_ToolTip.Name = "ActKey_ManKey_ToolTip";
            this.ActKey_ManKey_ToolTip.Size = new System.Drawing.Size(24, 24);
            this.ActKey_ManKey_ToolTip.TabIndex = 34;
            this.ActKey_ManKey_ToolTip.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.ActKey_ManKey_ToolTip.Click += new System.EventHandler(this.ActKey_ManKey_ToolTip_Click);
            // 
            // btnManualActivation
            // 
            this.btnManualActivation.Visible = false;
            this.btnManualActivation.Location = new System.Drawing.Point(15, 215);
            this.btnManualActivation.Name = "btnManualActivation";
            this.btnManualActivation.Size = new System.Drawing.Size(160, 26);
            this.btnManualActivation.TabIndex = 35;
            this.btnManualActivation.Text = "Manual Activation";
            this.btnManualActivation.UseVisualStyleBackColor = false;
            this.btnManualActivation.Click += new System.EventHandler(this.btnManualActivation_Click);
            // 
            // btnActivationNext
            // 
            this.btnActivationNext.Enabled = false;
            this.btnActivationNext.Location = new System.Drawing.Point(15, 251);
            this.btnActivationNext.Name = "btnActivationNext";
            this.btnActivationNext.Size = new System.Drawing.Size(120, 26);
            this.btnActivationNext.TabIndex = 36;
            this.btnActivationNext.Text = "Next";
            this.btnActivationNext.UseVisualStyleBackColor = false;
            this.btnActivationNext.Click += new System.EventHandler(this.btnActivationNext_Click);
            // 
            // labelCaption6
            // 
            this.labelCaption6.Location = new System.Drawing.Point(15, 15);
            this.labelCaption6.Name = "labelCaption6";
            this.labelCaption6.Size = new System.Drawing.Size(700, 20);
            this.labelCaption6.TabIndex = 37;
            this.labelCaption6.Text = "Install the Enterprise Wireless Gateway Server service.";
            // 
            // CreateSrvbtn
            // 
            this.CreateSrvbtn.Location = new System.Drawing.Point(15, 45);
            this.CreateSrvbtn.Name = "CreateSrvbtn";
            this.CreateSrvbtn.Size = new System.Drawing.Size(160, 26);
            this.CreateSrvbtn.TabIndex = 38;
            this.CreateSrvbtn.Text = "Install Service";
            this.CreateSrvbtn.UseVisualStyleBackColor = false;
            this.CreateSrvbtn.Click += new System.EventHandler(this.CreateSrvbtn_Click);
            // 
            // LoadingGif7
            // 
            this.LoadingGif7.Visible = false;
            this.LoadingGif7.Image = pribeDor.Properties.Resources.Loading;
            this.LoadingGif7.Location = new System.Drawing.Point(185, 45);
            this.LoadingGif7.Name = "LoadingGif7";
            this.LoadingGif7.Size = new System.Drawing.Size(24, 24);
            this.LoadingGif7.TabIndex = 39;
            this.LoadingGif7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.LoadingGif7.Click += new System.EventHandler(this.LoadingGif7_Click);
            // 
            // lblGatewayService
            // 
            this.lblGatewayService.Visible = false;
            this.lblGatewayService.Location = new System.Drawing.Point(15, 81);
            this.lblGatewayService.Name = "lblGatewayService";
            this.lblGatewayService.Size = new System.Drawing.Size(700, 20);
            this.lblGatewayService.TabIndex = 40;
            // 
            // btn_BackTotbActKey
            // 
            this.btn_BackTotbActKey.Location = new System.Drawing.Point(15, 111);
            this.btn_BackTotbActKey.Name = "btn_BackTotbActKey";
            this.btn_BackTotbActKey.Size = new System.Drawing.Size(120, 26);
            this.btn_BackTotbActKey.TabIndex = 41;
            this.btn_BackTotbActKey.Text = "Back";
            this.btn_BackTotbActKey.UseVisualStyleBackColor = false;
            this.btn_BackTotbActKey.Click += new System.EventHandler(this.btn_BackTotbActKey_Click);
            // 
            // CreateSrvByPassbtn
            // 
            this.CreateSrvByPassbtn.Location = new System.Drawing.Point(145, 111);
            this.CreateSrvByPassbtn.Name = "CreateSrvByPassbtn";
            this.CreateSrvByPassbtn.Size = new System.Drawing.Size(120, 26);
            this.CreateSrvByPassbtn.TabIndex = 42;
            this.CreateSrvByPassbtn.Text = "Skip";
            this.CreateSrvByPassbtn.UseVisualStyleBackColor = false;
            this.CreateSrvByPassbtn.Click += new System.EventHandler(this.CreateSrvByPassbtn_Click);
            // 
            // CreateSrvNextbtn
            // 
            this.CreateSrvNextbtn.Enabled = false;
            this.CreateSrvNextbtn.Location = new System.Drawing.Point(275, 111);
            this.CreateSrvNextbtn.Name = "CreateSrvNextbtn";
            this.CreateSrvNextbtn.Size = new System.Drawing.Size(120, 26);
            this.CreateSrvNextbtn.TabIndex = 43;
            this.CreateSrvNextbtn.Text = "Next";
            this.CreateSrvNextbtn.UseVisualStyleBackColor = false;
            this.CreateSrvNextbtn.Click += new System.EventHandler(this.CreateSrvNextbtn_Click);
            // 
            // labelCaption7
            // 
            this.labelCaption7.Location = new System.Drawing.Point(15, 15);
            this.labelCaption7.Name = "labelCaption7";
            this.labelCaption7.Size = new System.Drawing.Size(220, 20);
            this.labelCaption7.TabIndex = 44;
            this.labelCaption7.Text = "Website folder:";
            // 
            // txtWebsitePhysicalPath
            // 
            this.txtWebsitePhysicalPath.Location = new System.Drawing.Point(245, 15);
            this.txtWebsitePhysicalPath.Name = "txtWebsitePhysicalPath";
            this.txtWebsitePhysicalPath.Size = new System.Drawing.Size(300, 20);
            this.txtWebsitePhysicalPath.TabIndex = 45;
            // 
            // btnPathBrowse
            // 
            this.btnPathBrowse.Location = new System.Drawing.Point(555, 15);
            this.btnPathBrowse.Name = "btnPathBrowse";
            this.btnPathBrowse.Size = new System.Drawing.Size(120, 26);
            this.btnPathBrowse.TabIndex = 46;
            this.btnPathBrowse.Text = "Browse...";
            this.btnPathBrowse.UseVisualStyleBackColor = false;
            this.btnPathBrowse.Click += new System.EventHandler(this.btnPathBrowse_Click);
            // 
            // labelCaption8
            // 
            this.labelCaption8.Location = new System.Drawing.Point(15, 51);
            this.labelCaption8.Name = "labelCaption8";
            this.labelCaption8.Size = new System.Drawing.Size(220, 20);
            this.labelCaption8.TabIndex = 47;
            this.labelCaption8.Text = "Host name:";
            // 
            // IISConfig_HostName_TextBox
            // 
            this.IISConfig_HostName_TextBox.Location = new System.Drawing.Point(245, 51);
            this.IISConfig_HostName_TextBox.Name = "IISConfig_HostName_TextBox";
            this.IISConfig_HostName_TextBox.Size = new System.Drawing.Size(300, 20);
            this.IISConfig_HostName_TextBox.TabIndex = 48;
            // 
            // labelCaption9
            // 
            this.labelCaption9.Location = new System.Drawing.Point(15, 81);
            this.labelCaption9.Name = "labelCaption9";
            this.labelCaption9.Size = new System.Drawing.Size(220, 20);
            this.labelCaption9.TabIndex = 49;
            this.labelCaption9.Text = "IP address:";
            // 
            // cmboWebSiteIpAddress
            // 
            this.cmboWebSiteIpAddress.Items.AddRange(new object[] { "All Unassigned - *" });
            this.cmboWebSiteIpAddress.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmboWebSiteIpAddress.Location = new System.Drawing.Point(245, 81);
            this.cmboWebSiteIpAddress.Name = "cmboWebSiteIpAddress";
            this.cmboWebSiteIpAddress.Size = new System.Drawing.Size(300, 21);
            this.cmboWebSiteIpAddress.TabIndex = 50;
            // 
            // labelCaption10
            // 
            this.labelCaption10.Location = new System.Drawing.Point(15, 112);
            this.labelCaption10.Name = "labelCaption10";
            this.labelCaption10.Size = new System.Drawing.Size(220, 20);
            this.labelCaption10.TabIndex = 51;
            this.labelCaption10.Text = "Port:";
            // 
            // txtWebSitePort
            // 
            this.txtWebSitePort.Location = new System.Drawing.Point(245, 112);
            this.txtWebSitePort.Name = "txtWebSitePort";
            this.txtWebSitePort.Size = new System.Drawing.Size(300, 20);
            this.txtWebSitePort.TabIndex = 52;
            this.txtWebSitePort.Text = "80";
            // 
            // btnWebSiteSave
            // 
            this.btnWebSiteSave.Location = new System.Drawing.Point(15, 142);
            this.btnWebSiteSave.Name = "btnWebSiteSave";
            this.btnWebSiteSave.Size = new System.Drawing.Size(160, 26);
            this.btnWebSiteSave.TabIndex = 53;
            this.btnWebSiteSave.Text = "Create Website";
            this.btnWebSiteSave.UseVisualStyleBackColor = false;
            this.btnWebSiteSave.Click += new System.EventHandler(this.btnWebSiteSave_Click);
            // 
            // btnStartIIS
            // 
            this.btnStartIIS.Location = new System.Drawing.Point(185, 142);
            this.btnStartIIS.Name = "btnStartIIS";
            this.btnStartIIS.Size = new System.Drawing.Size(160, 26);
            this.btnStartIIS.TabIndex = 54;
            this.btnStartIIS.Text = "Open IIS Manager";
            this.btnStartIIS.UseVisualStyleBackColor = false;
            this.btnStartIIS.Click += new System.EventHandler(this.btnStartIIS_Click);
            // 
            // LoadingGif1
            // 
            this.LoadingGif1.Visible = false;
            this.LoadingGif1.Image = pribeDor.Properties.Resources.Loading;
            this.LoadingGif1.Location = new System.Drawing.Point(355, 142);
            this.LoadingGif1.Name = "LoadingGif1";
            this.LoadingGif1.Size = new System.Drawing.Size(24, 24);
            this.LoadingGif1.TabIndex = 55;
            this.LoadingGif1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // lbWarning
            // 
            this.lbWarning.Visible = false;
            this.lbWarning.Location = new System.Drawing.Point(389, 142);
            this.lbWarning.Name = "lbWarning";
            this.lbWarning.Size = new System.Drawing.Size(250, 20);
            this.lbWarning.TabIndex = 56;
            this.lbWarning.Text = "This can take a few minutes.";
            // 
            // label41
            // 
            this.label41.Location = new System.Drawing.Point(15, 178);
            this.label41.Name = "label41";
            this.label41.Size = new System.Drawing.Size(700, 20);
            this.label41.TabIndex = 57;
            // 
            // btn_ServInstaller
            // 
            this.btn_ServInstaller.Location = new System.Drawing.Point(15, 208);
            this.btn_ServInstaller.Name = "btn_ServInstaller";
            this.btn_ServInstaller.Size = new System.Drawing.Size(120, 26);
            this.btn_ServInstaller.TabIndex = 58;
            this.btn_ServInstaller.Text = "Back";
            this.btn_ServInstaller.UseVisualStyleBackColor = false;
            this.btn_ServInstaller.Click += new System.EventHandler(this.btn_backtbServInstaller_Click);
            // 
            // btnAfterWebSiteDone
            // 
            this.btnAfterWebSiteDone.Enabled = false;
            this.btnAfterWebSiteDone.Location = new System.Drawing.Point(145, 208);
            this.btnAfterWebSiteDone.Name = "btnAfterWebSiteDone";
            this.btnAfterWebSiteDone.Size = new System.Drawing.Size(120, 26);
            this.btnAfterWebSiteDone.TabIndex = 59;
            this.btnAfterWebSiteDone.Text = "Next";
            this.btnAfterWebSiteDone.UseVisualStyleBackColor = false;
            this.btnAfterWebSiteDone.Click += new System.EventHandler(this.btnAfterWebSiteDone_Click);
            // 
            // labelCaption11
            // 
            this.labelCaption11.Location = new System.Drawing.Point(15, 15);
            this.labelCaption11.Name = "labelCaption11";
            this.labelCaption11.Size = new System.Drawing.Size(220, 20);
            this.labelCaption11.TabIndex = 60;
            this.labelCaption11.Text = "SQL Server:";
            // 
            // txtbxServerName
            // 
            this.txtbxServerName.Location = new System.Drawing.Point(245, 15);
            this.txtbxServerName.Name = "txtbxServerName";
            this.txtbxServerName.Size = new System.Drawing.Size(300, 20);
            this.txtbxServerName.TabIndex = 61;
            // 
            // labelCaption12
            // 
            this.labelCaption12.Location = new System.Drawing.Point(15, 45);
            this.labelCaption12.Name = "labelCaption12";
            this.labelCaption12.Size = new System.Drawing.Size(220, 20);
            this.labelCaption12.TabIndex = 62;
            this.labelCaption12.Text = "Database name:";
            // 
            // txtbxDBName
            // 
            this.txtbxDBName.Location = new System.Drawing.Point(245, 45);
            this.txtbxDBName.Name = "txtbxDBName";
            this.txtbxDBName.Size = new System.Drawing.Size(300, 20);
            this.txtbxDBName.TabIndex = 63;
            // 
            // labelCaption13
            // 
            this.labelCaption13.Location = new System.Drawing.Point(15, 75);
            this.labelCaption13.Name = "labelCaption13";
            this.labelCaption13.Size = new System.Drawing.Size(220, 20);
            this.labelCaption13.TabIndex = 64;
            this.labelCaption13.Text = "User name:";
            // 
            // txtbxUserName
            // 
            this.txtbxUserName.Location = new System.Drawing.Point(245, 75);
            this.txtbxUserName.Name = "txtbxUserName";
            this.txtbxUserName.Size = new System.Drawing.Size(300, 20);
            this.txtbxUserName.TabIndex = 65;
            // 
            // labelCaption14
            // 
            this.labelCaption14.Location = new System.Drawing.Point(15, 105);
            this.labelCaption14.Name = "labelCaption14";
            this.labelCaption14.Size = new System.Drawing.Size(220, 20);
            this.labelCaption14.TabIndex = 66;
            this.labelCaption14.Text = "Password:";
            // 
            // txtbxPassword
            // 
            this.txtbxPassword.PasswordChar = '*';
            this.txtbxPassword.Location = new System.Drawing.Point(245, 105);
            this.txtbxPassword.Name = "txtbxPassword";
            this.txtbxPassword.Size = new System.Drawing.Size(300, 20);
            this.txtbxPassword.TabIndex = 67;
            // 
            // ckbNewDatabase
            // 
            this.ckbNewDatabase.Checked = true;
            this.ckbNewDatabase.Location = new System.Drawing.Point(15, 135);
            this.ckbNewDatabase.Name = "ckbNewDatabase";
            this.ckbNewDatabase.Size = new System.Drawing.Size(160, 24);
            this.ckbNewDatabase.TabIndex = 68;
            this.ckbNewDatabase.Text = "New database";
            this.ckbNewDatabase.CheckedChanged += new System.EventHandler(this.ckbNewDatabase_CheckedChanged);
            // 
            // btnCreateDatabase
            // 
            this.btnCreateDatabase.Location = new System.Drawing.Point(15, 169);
            this.btnCreateDatabase.Name = "btnCreateDatabase";
            this.btnCreateDatabase.Size = new System.Drawing.Size(160, 26);
            this.btnCreateDatabase.TabIndex = 69;
            this.btnCreateDatabase.Text = "Create Database";
            this.btnCreateDatabase.UseVisualStyleBackColor = false;
            this.btnCreateDatabase.Click += new System.EventHandler(this.btnCreateDatabase_Click);
            // 
            // fillDataBaseButton
            // 
            this.fillDataBaseButton.Visible = false;
            this.fillDataBaseButton.Location = new System.Drawing.Point(185, 169);
            this.fillDataBaseButton.Name = "fillDataBaseButton";
            this.fillDataBaseButton.Size = new System.Drawing.Size(160, 26);
            this.fillDataBaseButton.TabIndex = 70;
            this.fillDataBaseButton.Text = "Fill Database";
            this.fillDataBaseButton.UseVisualStyleBackColor = false;
            this.fillDataBaseButton.Click += new System.EventHandler(this.button3_Click);
            // 
            // btnTestAndCreateDB
            // 
            this.btnTestAndCreateDB.Enabled = false;
            this.btnTestAndCreateDB.Location = new System.Drawing.Point(355, 169);
            this.btnTestAndCreateDB.Name = "btnTestAndCreateDB";
            this.btnTestAndCreateDB.Size = new System.Drawing.Size(160, 26);
            this.btnTestAndCreateDB.TabIndex = 71;
            this.btnTestAndCreateDB.Text = "Save Connection";
            this.btnTestAndCreateDB.UseVisualStyleBackColor = false;
            this.btnTestAndCreateDB.Click += new System.EventHandler(this.btnTestAndCreateDB_Click);
            // 
            // LoadingGif2
            // 
            this.LoadingGif2.Visible = false;
            this.LoadingGif2.Image = pribeDor.Properties.Resources.Loading;
            this.LoadingGif2.Location = new System.Drawing.Point(525, 169);
            this.LoadingGif2.Name = "LoadingGif2";
            this.LoadingGif2.Size = new System.Drawing.Size(24, 24);
            this.LoadingGif2.TabIndex = 72;
            this.LoadingGif2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // label47
            // 
            this.label47.Location = new System.Drawing.Point(15, 205);
            this.label47.Name = "label47";
            this.label47.Size = new System.Drawing.Size(700, 20);
            this.label47.TabIndex = 73;
            // 
            // btn_BackTotbWebSiteInfo
            // 
            this.btn_BackTotbWebSiteInfo.Location = new System.Drawing.Point(15, 235);
            this.btn_BackTotbWebSiteInfo.Name = "btn_BackTotbWebSiteInfo";
            this.btn_BackTotbWebSiteInfo.Size = new System.Drawing.Size(120, 26);
            this.btn_BackTotbWebSiteInfo.TabIndex = 74;
            this.btn_BackTotbWebSiteInfo.Text = "Back";
            this.btn_BackTotbWebSiteInfo.UseVisualStyleBackColor = false;
            this.btn_BackTotbWebSiteInfo.Click += new System.EventHandler(this.btn_BackTotbWebSiteInfo_Click);
            // 
            // byPassPage2
            // 
            this.byPassPage2.Location = new System.Drawing.Point(145, 235);
            this.byPassPage2.Name = "byPassPage2";
            this.byPassPage2.Size = new System.Drawing.Size(120, 26);
            this.byPassPage2.TabIndex = 75;
            this.byPassPage2.Text = "Skip";
            this.byPassPage2.UseVisualStyleBackColor = false;
            this.byPassPage2.Click += new System.EventHandler(this.byPassPage2_Click);
            // 
            // labelCaption15
            // 
            this.labelCaption15.Location = new System.Drawing.Point(15, 15);
            this.labelCaption15.Name = "labelCaption15";
            this.labelCaption15.Size = new System.Drawing.Size(220, 20);
            this.labelCaption15.TabIndex = 76;
            this.labelCaption15.Text = "SMTP host:";
            // 
            // txtSMTPHost
            // 
            this.txtSMTPHost.Location = new System.Drawing.Point(245, 15);
            this.txtSMTPHost.Name = "txtSMTPHost";
            this.txtSMTPHost.Size = new System.Drawing.Size(300, 20);
            this.txtSMTPHost.TabIndex = 77;
            // 
            // labelCaption16
            // 
            this.labelCaption16.Location = new System.Drawing.Point(15, 45);
            this.labelCaption16.Name = "labelCaption16";
            this.labelCaption16.Size = new System.Drawing.Size(220, 20);
            this.labelCaption16.TabIndex = 78;
            this.labelCaption16.Text = "Port:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(245, 45);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(300, 20);
            this.txtPort.TabIndex = 79;
            // 
            // labelCaption17
            // 
            this.labelCaption17.Location = new System.Drawing.Point(15, 75);
            this.labelCaption17.Name = "labelCaption17";
            this.labelCaption17.Size = new System.Drawing.Size(220, 20);
            this.labelCaption17.TabIndex = 80;
            this.labelCaption17.Text = "User:";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(245, 75);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(300, 20);
            this.txtUser.TabIndex = 81;
            // 
            // labelCaption18
            // 
            this.labelCaption18.Location = new System.Drawing.Point(15, 105);
            this.labelCaption18.Name = "labelCaption18";
            this.labelCaption18.Size = new System.Drawing.Size(220, 20);
            this.labelCaption18.TabIndex = 82;
            this.labelCaption18.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Location = new System.Drawing.Point(245, 105);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(300, 20);
            this.txtPassword.TabIndex = 83;
            // 
            // labelCaption19
            // 
            this.labelCaption19.Location = new System.Drawing.Point(15, 135);
            this.labelCaption19.Name = "labelCaption19";
            this.labelCaption19.Size = new System.Drawing.Size(220, 20);
            this.labelCaption19.TabIndex = 84;
            this.labelCaption19.Text = "From address:";
            // 
            // txtFEmailAddy
            // 
            this.txtFEmailAddy.Location = new System.Drawing.Point(245, 135);
            this.txtFEmailAddy.Name = "txtFEmailAddy";
            this.txtFEmailAddy.Size = new System.Drawing.Size(300, 20);
            this.txtFEmailAddy.TabIndex = 85;
            // 
            // labelCaption20
            // 
            this.labelCaption20.Location = new System.Drawing.Point(15, 165);
            this.labelCaption20.Name = "labelCaption20";
            this.labelCaption20.Size = new System.Drawing.Size(220, 20);
            this.labelCaption20.TabIndex = 86;
            this.labelCaption20.Text = "From name:";
            // 
            // txtFName
            // 
            this.txtFName.Location = new System.Drawing.Point(245, 165);
            this.txtFName.Name = "txtFName";
            this.txtFName.Size = new System.Drawing.Size(300, 20);
            this.txtFName.TabIndex = 87;
            // 
            // labelCaption21
            // 
            this.labelCaption21.Location = new System.Drawing.Point(15, 195);
            this.labelCaption21.Name = "labelCaption21";
            this.labelCaption21.Size = new System.Drawing.Size(220, 20);
            this.labelCaption21.TabIndex = 88;
            this.labelCaption21.Text = "Return path (the test mail goes here):";
            // 
            // txtReturnPath
            // 
            this.txtReturnPath.Location = new System.Drawing.Point(245, 195);
            this.txtReturnPath.Name = "txtReturnPath";
            this.txtReturnPath.Size = new System.Drawing.Size(300, 20);
            this.txtReturnPath.TabIndex = 89;
            // 
            // labelCaption22
            // 
            this.labelCaption22.Location = new System.Drawing.Point(15, 225);
            this.labelCaption22.Name = "labelCaption22";
            this.labelCaption22.Size = new System.Drawing.Size(220, 20);
            this.labelCaption22.TabIndex = 90;
            this.labelCaption22.Text = "Use SSL:";
            // 
            // cmbxUseSSL
            // 
            this.cmbxUseSSL.Items.AddRange(new object[] { "False", "True" });
            this.cmbxUseSSL.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbxUseSSL.Location = new System.Drawing.Point(245, 225);
            this.cmbxUseSSL.Name = "cmbxUseSSL";
            this.cmbxUseSSL.Size = new System.Drawing.Size(300, 21);
            this.cmbxUseSSL.TabIndex = 91;
            // 
            // btnTestSmtpServer
            // 
            this.btnTestSmtpServer.Location = new System.Drawing.Point(15, 256);
            this.btnTestSmtpServer.Name = "btnTestSmtpServer";
            this.btnTestSmtpServer.Size = new System.Drawing.Size(160, 26);
            this.btnTestSmtpServer.TabIndex = 92;
            this.btnTestSmtpServer.Text = "Send Test Mail";
            this.btnTestSmtpServer.UseVisualStyleBackColor = false;
            this.btnTestSmtpServer.Click += new System.EventHandler(this.btnTestSmtpServer_Click);
            // 
            // LoadingGif3
            // 
            this.LoadingGif3.Visible = false;
            this.LoadingGif3.Image = pribeDor.Properties.Resources.Loading;
            this.LoadingGif3.Location = new System.Drawing.Point(185, 256);
            this.LoadingGif3.Name = "LoadingGif3";
            this.LoadingGif3.Size = new System.Drawing.Size(24, 24);
            this.LoadingGif3.TabIndex = 93;
            this.LoadingGif3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // SMTPNote
            // 
            this.SMTPNote.Location = new System.Drawing.Point(219, 256);
            this.SMTPNote.Name = "SMTPNote";
            this.SMTPNote.Size = new System.Drawing.Size(400, 20);
            this.SMTPNote.TabIndex = 94;
            // 
            // btnPage1
            // 
            this.btnPage1.Location = new System.Drawing.Point(15, 292);
            this.btnPage1.Name = "btnPage1";
            this.btnPage1.Size = new System.Drawing.Size(120, 26);
            this.btnPage1.TabIndex = 95;
            this.btnPage1.Text = "Back";
            this.btnPage1.UseVisualStyleBackColor = false;
            this.btnPage1.Click += new System.EventHandler(this.btnPage1_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(145, 292);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(120, 26);
            this.button3.TabIndex = 96;
            this.button3.Text = "Skip";
            this.button3.UseVisualStyleBackColor = false;
            this.button3.Click += new System.EventHandler(this.ByPassPage3_Click);
            // 
            // btnSMTPUpdate
            // 
            this.btnSMTPUpdate.Enabled = false;
            this.btnSMTPUpdate.Location = new System.Drawing.Point(275, 292);
            this.btnSMTPUpdate.Name = "btnSMTPUpdate";
            this.btnSMTPUpdate.Size = new System.Drawing.Size(120, 26);
            this.btnSMTPUpdate.TabIndex = 97;
            this.btnSMTPUpdate.Text = "Next";
            this.btnSMTPUpdate.UseVisualStyleBackColor = false;
            this.btnSMTPUpdate.Click += new System.EventHandler(this.btnSMTPUpdate_Click);
            // 
            // labelCaption23
            // 
            this.labelCaption23.Location = new System.Drawing.Point(15, 15);
            this.labelCaption23.Name = "labelCaption23";
            this.labelCaption23.Size = new System.Drawing.Size(220, 20);
            this.labelCaption23.TabIndex = 98;
            this.labelCaption23.Text = "Address to listen on:";
            // 
            // txtAddressListen
            // 
            this.txtAddressListen.Location = new System.Drawing.Point(245, 15);
            this.txtAddressListen.Name = "txtAddressListen";
            this.txtAddressListen.Size = new System.Drawing.Size(300, 20);
            this.txtAddressListen.TabIndex = 99;
            // 
            // labelCaption24
            // 
            this.labelCaption24.Location = new System.Drawing.Point(15, 45);
            this.labelCaption24.Name = "labelCaption24";
            this.labelCaption24.Size = new System.Drawing.Size(220, 20);
            this.labelCaption24.TabIndex = 100;
            this.labelCaption24.Text = "Inbound packet retention:";
            // 
            // txtInboundRetention
            // 
            this.txtInboundRetention.Location = new System.Drawing.Point(245, 45);
            this.txtInboundRetention.Name = "txtInboundRetention";
            this.txtInboundRetention.Size = new System.Drawing.Size(300, 20);
            this.txtInboundRetention.TabIndex = 101;
            // 
            // labelCaption25
            // 
            this.labelCaption25.Location = new System.Drawing.Point(15, 75);
            this.labelCaption25.Name = "labelCaption25";
            this.labelCaption25.Size = new System.Drawing.Size(220, 20);
            this.labelCaption25.TabIndex = 102;
            this.labelCaption25.Text = "Send inactivity notifications:";
            // 
            // cmbSendInactive
            // 
            this.cmbSendInactive.Items.AddRange(new object[] { "True", "False" });
            this.cmbSendInactive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSendInactive.Location = new System.Drawing.Point(245, 75);
            this.cmbSendInactive.Name = "cmbSendInactive";
            this.cmbSendInactive.Size = new System.Drawing.Size(300, 21);
            this.cmbSendInactive.TabIndex = 103;
            // 
            // labelCaption26
            // 
            this.labelCaption26.Location = new System.Drawing.Point(15, 106);
            this.labelCaption26.Name = "labelCaption26";
            this.labelCaption26.Size = new System.Drawing.Size(220, 20);
            this.labelCaption26.TabIndex = 104;
            this.labelCaption26.Text = "Send subscription notifications:";
            // 
            // cmbSendSubNote
            // 
            this.cmbSendSubNote.Items.AddRange(new object[] { "True", "False" });
            this.cmbSendSubNote.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSendSubNote.Location = new System.Drawing.Point(245, 106);
            this.cmbSendSubNote.Name = "cmbSendSubNote";
            this.cmbSendSubNote.Size = new System.Drawing.Size(300, 21);
            this.cmbSendSubNote.TabIndex = 105;
            // 
            // labelCaption27
            // 
            this.labelCaption27.Location = new System.Drawing.Point(15, 137);
            this.labelCaption27.Name = "labelCaption27";
            this.labelCaption27.Size = new System.Drawing.Size(220, 20);
            this.labelCaption27.TabIndex = 106;
            this.labelCaption27.Text = "Send maintenance notifications:";
            // 
            // cmbMaintenanceNote
            // 
            this.cmbMaintenanceNote.Items.AddRange(new object[] { "True", "False" });
            this.cmbMaintenanceNote.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMaintenanceNote.Location = new System.Drawing.Point(245, 137);
            this.cmbMaintenanceNote.Name = "cmbMaintenanceNote";
            this.cmbMaintenanceNote.Size = new System.Drawing.Size(300, 21);
            this.cmbMaintenanceNote.TabIndex = 107;
            // 
            // btnFinish
            // 
            this.btnFinish.Location = new System.Drawing.Point(15, 168);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(160, 26);
            this.btnFinish.TabIndex = 108;
            this.btnFinish.Text = "Save";
            this.btnFinish.UseVisualStyleBackColor = false;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // LoadingGif4
            // 
            this.LoadingGif4.Visible = false;
            this.LoadingGif4.Image = pribeDor.Properties.Resources.Loading;
            this.LoadingGif4.Location = new System.Drawing.Point(185, 168);
            this.LoadingGif4.Name = "LoadingGif4";
            this.LoadingGif4.Size = new System.Drawing.Size(24, 24);
            this.LoadingGif4.TabIndex = 109;
            this.LoadingGif4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // label48
            // 
            this.label48.Location = new System.Drawing.Point(219, 168);
            this.label48.Name = "label48";
            this.label48.Size = new System.Drawing.Size(400, 20);
            this.label48.TabIndex = 110;
            // 
            // btnPage2
            // 
            this.btnPage2.Location = new System.Drawing.Point(15, 204);
            this.btnPage2.Name = "btnPage2";
            this.btnPage2.Size = new System.Drawing.Size(120, 26);
            this.btnPage2.TabIndex = 111;
            this.btnPage2.Text = "Back";
            this.btnPage2.UseVisualStyleBackColor = false;
            this.btnPage2.Click += new System.EventHandler(this.btnPage2_Click);
            // 
            // ByPassPage4
            // 
            this.ByPassPage4.Location = new System.Drawing.Point(145, 204);
            this.ByPassPage4.Name = "ByPassPage4";
            this.ByPassPage4.Size = new System.Drawing.Size(120, 26);
            this.ByPassPage4.TabIndex = 112;
            this.ByPassPage4.Text = "Skip";
            this.ByPassPage4.UseVisualStyleBackColor = false;
            this.ByPassPage4.Click += new System.EventHandler(this.ByPassPage4_Click);
            // 
            // btn_ToFirewall
            // 
            this.btn_ToFirewall.Enabled = false;
            this.btn_ToFirewall.Location = new System.Drawing.Point(275, 204);
            this.btn_ToFirewall.Name = "btn_ToFirewall";
            this.btn_ToFirewall.Size = new System.Drawing.Size(120, 26);
            this.btn_ToFirewall.TabIndex = 113;
            this.btn_ToFirewall.Text = "Next";
            this.btn_ToFirewall.UseVisualStyleBackColor = false;
            this.btn_ToFirewall.Click += new System.EventHandler(this.btn_ToFirewall_Click);
            // 
            // labelCaption28
            // 
            this.labelCaption28.Location = new System.Drawing.Point(15, 15);
            this.labelCaption28.Name = "labelCaption28";
            this.labelCaption28.Size = new System.Drawing.Size(220, 20);
            this.labelCaption28.TabIndex = 114;
            this.labelCaption28.Text = "Gateway inbound port:";
            // 
            // txtInboundPort
            // 
            this.txtInboundPort.Location = new System.Drawing.Point(245, 15);
            this.txtInboundPort.Name = "txtInboundPort";
            this.txtInboundPort.Size = new System.Drawing.Size(300, 20);
            this.txtInboundPort.TabIndex = 115;
            this.txtInboundPort.Text = "3000";
            // 
            // BtnFirewallFinish
            // 
            this.BtnFirewallFinish.Location = new System.Drawing.Point(15, 45);
            this.BtnFirewallFinish.Name = "BtnFirewallFinish";
            this.BtnFirewallFinish.Size = new System.Drawing.Size(160, 26);
            this.BtnFirewallFinish.TabIndex = 116;
            this.BtnFirewallFinish.Text = "Open Port";
            this.BtnFirewallFinish.UseVisualStyleBackColor = false;
            this.BtnFirewallFinish.Click += new System.EventHandler(this.BtnFirewallFinish_Click);
            // 
            // LoadingGif5
            // 
            this.LoadingGif5.Visible = false;
            this.LoadingGif5.Image = pribeDor.Properties.Resources.Loading;
            this.LoadingGif5.Location = new System.Drawing.Point(185, 45);
            this.LoadingGif5.Name = "LoadingGif5";
            this.LoadingGif5.Size = new System.Drawing.Size(24, 24);
            this.LoadingGif5.TabIndex = 117;
            this.LoadingGif5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // label50
            // 
            this.label50.Location = new System.Drawing.Point(15, 81);
            this.label50.Name = "label50";
            this.label50.Size = new System.Drawing.Size(700, 20);
            this.label50.TabIndex = 118;
            // 
            // btnBackFirewall
            // 
            this.btnBackFirewall.Location = new System.Drawing.Point(15, 111);
            this.btnBackFirewall.Name = "btnBackFirewall";
            this.btnBackFirewall.Size = new System.Drawing.Size(120, 26);
            this.btnBackFirewall.TabIndex = 119;
            this.btnBackFirewall.Text = "Back";
            this.btnBackFirewall.UseVisualStyleBackColor = false;
            this.btnBackFirewall.Click += new System.EventHandler(this.btnBackFirewall_Click);
            // 
            // ByPassPage5
            // 
            this.ByPassPage5.Location = new System.Drawing.Point(145, 111);
            this.ByPassPage5.Name = "ByPassPage5";
            this.ByPassPage5.Size = new System.Drawing.Size(120, 26);
            this.ByPassPage5.TabIndex = 120;
            this.ByPassPage5.Text = "Skip";
            this.ByPassPage5.UseVisualStyleBackColor = false;
            this.ByPassPage5.Click += new System.EventHandler(this.ByPassPage5_Click);
            // 
            // btn_ToServerTest
            // 
            this.btn_ToServerTest.Enabled = false;
            this.btn_ToServerTest.Location = new System.Drawing.Point(275, 111);
            this.btn_ToServerTest.Name = "btn_ToServerTest";
            this.btn_ToServerTest.Size = new System.Drawing.Size(120, 26);
            this.btn_ToServerTest.TabIndex = 121;
            this.btn_ToServerTest.Text = "Next";
            this.btn_ToServerTest.UseVisualStyleBackColor = false;
            this.btn_ToServerTest.Click += new System.EventHandler(this.btn_ToServerTest_Click);
            // 
            // labelCaption29
            // 
            this.labelCaption29.Location = new System.Drawing.Point(15, 15);
            this.labelCaption29.Name = "labelCaption29";
            this.labelCaption29.Size = new System.Drawing.Size(220, 20);
            this.labelCaption29.TabIndex = 122;
            this.labelCaption29.Text = "Gateway host:";
            // 
            // txtGatewayHost
            // 
            this.txtGatewayHost.Location = new System.Drawing.Point(245, 15);
            this.txtGatewayHost.Name = "txtGatewayHost";
            this.txtGatewayHost.Size = new System.Drawing.Size(300, 20);
            this.txtGatewayHost.TabIndex = 123;
            this.txtGatewayHost.Text = "localhost";
            // 
            // btnTestGatewayService
            // 
            this.btnTestGatewayService.Location = new System.Drawing.Point(15, 45);
            this.btnTestGatewayService.Name = "btnTestGatewayService";
            this.btnTestGatewayService.Size = new System.Drawing.Size(200, 26);
            this.btnTestGatewayService.TabIndex = 124;
            this.btnTestGatewayService.Text = "Start and Test Service";
            this.btnTestGatewayService.UseVisualStyleBackColor = false;
            this.btnTestGatewayService.Click += new System.EventHandler(this.btnTestGatewayService_Click);
            // 
            // LoadingGif6
            // 
            this.LoadingGif6.Visible = false;
            this.LoadingGif6.Image = pribeDor.Properties.Resources.Loading;
            this.LoadingGif6.Location = new System.Drawing.Point(225, 45);
            this.LoadingGif6.Name = "LoadingGif6";
            this.LoadingGif6.Size = new System.Drawing.Size(24, 24);
            this.LoadingGif6.TabIndex = 125;
            this.LoadingGif6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // label54
            // 
            this.label54.Location = new System.Drawing.Point(15, 81);
            this.label54.Name = "label54";
            this.label54.Size = new System.Drawing.Size(700, 200);
            this.label54.TabIndex = 126;
            // 
            // btn_BackTotbFirewall
            // 
            this.btn_BackTotbFirewall.Location = new System.Drawing.Point(15, 291);
            this.btn_BackTotbFirewall.Name = "btn_BackTotbFirewall";
            this.btn_BackTotbFirewall.Size = new System.Drawing.Size(120, 26);
            this.btn_BackTotbFirewall.TabIndex = 127;
            this.btn_BackTotbFirewall.Text = "Back";
            this.btn_BackTotbFirewall.UseVisualStyleBackColor = false;
            this.btn_BackTotbFirewall.Click += new System.EventHandler(this.btn_BackTotbFirewall_Click);
            // 
            // btnFinalPage
            // 
            this.btnFinalPage.Visible = false;
            this.btnFinalPage.Location = new System.Drawing.Point(145, 291);
            this.btnFinalPage.Name = "btnFinalPage";
            this.btnFinalPage.Size = new System.Drawing.Size(120, 26);
            this.btnFinalPage.TabIndex = 128;
            this.btnFinalPage.Text = "Finish";
            this.btnFinalPage.UseVisualStyleBackColor = false;
            this.btnFinalPage.Click += new System.EventHandler(this.btnFinalPage_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 520);
            this.Controls.Add(this.DBConnectionTab);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Enterprise Setup";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.DBConnectionTab.ResumeLayout(false);
            this.tabWelcome.ResumeLayout(false);
            this.tbActKey.ResumeLayout(false);
            this.ServInstaller.ResumeLayout(false);
            this.tbWebSiteInfo.ResumeLayout(false);
            this.tbCreateDBConf.ResumeLayout(false);
            this.tbSMTP.ResumeLayout(false);
            this.tbEmailGatewayBehavior.ResumeLayout(false);
            this.tbFirewallRules.ResumeLayout(false);
            this.tbStartEnterpriseService.ResumeLayout(false);
            this.pnlPreReq.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl DBConnectionTab;
        private System.Windows.Forms.TabPage tabWelcome;
        private System.Windows.Forms.Label labelCaption1;
        private System.Windows.Forms.Label labelCaption2;
        private System.Windows.Forms.Label labelCaption3;
        private System.Windows.Forms.Label labelCaption4;
        private System.Windows.Forms.Button btnValidationCheck;
        private System.Windows.Forms.LinkLabel linkLabelInstallGuide;
        private System.Windows.Forms.Button btnGetStarted;
        private System.Windows.Forms.Button btnUpdateKey;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.TabPage tbActKey;
        private System.Windows.Forms.Label labelCaption5;
        private System.Windows.Forms.TextBox txtActKey;
        private System.Windows.Forms.Button btnActivate;
        private System.Windows.Forms.PictureBox LoadingGif;
        private System.Windows.Forms.Label lblActText;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.TextBox txtUxEncodedKey;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.TextBox txtManKey;
        private System.Windows.Forms.PictureBox ActKey_ManKey_ToolTip;
        private System.Windows.Forms.Button btnManualActivation;
        private System.Windows.Forms.Button btnActivationNext;
        private System.Windows.Forms.TabPage ServInstaller;
        private System.Windows.Forms.Label labelCaption6;
        private System.Windows.Forms.Button CreateSrvbtn;
        private System.Windows.Forms.PictureBox LoadingGif7;
        private System.Windows.Forms.Label lblGatewayService;
        private System.Windows.Forms.Button btn_BackTotbActKey;
        private System.Windows.Forms.Button CreateSrvByPassbtn;
        private System.Windows.Forms.Button CreateSrvNextbtn;
        private System.Windows.Forms.TabPage tbWebSiteInfo;
        private System.Windows.Forms.Label labelCaption7;
        private System.Windows.Forms.TextBox txtWebsitePhysicalPath;
        private System.Windows.Forms.Button btnPathBrowse;
        private System.Windows.Forms.Label labelCaption8;
        private System.Windows.Forms.TextBox IISConfig_HostName_TextBox;
        private System.Windows.Forms.Label labelCaption9;
        private System.Windows.Forms.ComboBox cmboWebSiteIpAddress;
        private System.Windows.Forms.Label labelCaption10;
        private System.Windows.Forms.TextBox txtWebSitePort;
        private System.Windows.Forms.Button btnWebSiteSave;
        private System.Windows.Forms.Button btnStartIIS;
        private System.Windows.Forms.PictureBox LoadingGif1;
        private System.Windows.Forms.Label lbWarning;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Button btn_ServInstaller;
        private System.Windows.Forms.Button btnAfterWebSiteDone;
        private System.Windows.Forms.TabPage tbCreateDBConf;
        private System.Windows.Forms.Label labelCaption11;
        private System.Windows.Forms.Label labelCaption12;
        private System.Windows.Forms.Label labelCaption13;
        private System.Windows.Forms.Label labelCaption14;
        private System.Windows.Forms.CheckBox ckbNewDatabase;
        private System.Windows.Forms.Button btnCreateDatabase;
        private System.Windows.Forms.Button fillDataBaseButton;
        private System.Windows.Forms.Button btnTestAndCreateDB;
        private System.Windows.Forms.PictureBox LoadingGif2;
        private System.Windows.Forms.Button btn_BackTotbWebSiteInfo;
        private System.Windows.Forms.Button byPassPage2;
        private System.Windows.Forms.TabPage tbSMTP;
        private System.Windows.Forms.Label labelCaption15;
        private System.Windows.Forms.Label labelCaption16;
        private System.Windows.Forms.Label labelCaption17;
        private System.Windows.Forms.Label labelCaption18;
        private System.Windows.Forms.Label labelCaption19;
        private System.Windows.Forms.Label labelCaption20;
        private System.Windows.Forms.Label labelCaption21;
        private System.Windows.Forms.Label labelCaption22;
        private System.Windows.Forms.Button btnTestSmtpServer;
        private System.Windows.Forms.PictureBox LoadingGif3;
        private System.Windows.Forms.Label SMTPNote;
        private System.Windows.Forms.Button btnPage1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button btnSMTPUpdate;
        private System.Windows.Forms.TabPage tbEmailGatewayBehavior;
        private System.Windows.Forms.Label labelCaption23;
        private System.Windows.Forms.TextBox txtAddressListen;
        private System.Windows.Forms.Label labelCaption24;
        private System.Windows.Forms.TextBox txtInboundRetention;
        private System.Windows.Forms.Label labelCaption25;
        private System.Windows.Forms.ComboBox cmbSendInactive;
        private System.Windows.Forms.Label labelCaption26;
        private System.Windows.Forms.ComboBox cmbSendSubNote;
        private System.Windows.Forms.Label labelCaption27;
        private System.Windows.Forms.ComboBox cmbMaintenanceNote;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.PictureBox LoadingGif4;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.Button btnPage2;
        private System.Windows.Forms.Button ByPassPage4;
        private System.Windows.Forms.Button btn_ToFirewall;
        private System.Windows.Forms.TabPage tbFirewallRules;
        private System.Windows.Forms.Label labelCaption28;
        private System.Windows.Forms.TextBox txtInboundPort;
        private System.Windows.Forms.Button BtnFirewallFinish;
        private System.Windows.Forms.PictureBox LoadingGif5;
        private System.Windows.Forms.Button btnBackFirewall;
        private System.Windows.Forms.Button ByPassPage5;
        private System.Windows.Forms.Button btn_ToServerTest;
        private System.Windows.Forms.TabPage tbStartEnterpriseService;
        private System.Windows.Forms.Label labelCaption29;
        private System.Windows.Forms.TextBox txtGatewayHost;
        private System.Windows.Forms.Button btnTestGatewayService;
        private System.Windows.Forms.PictureBox LoadingGif6;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.Button btn_BackTotbFirewall;
        private System.Windows.Forms.Button btnFinalPage;
    }
}
