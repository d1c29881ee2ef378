-- The tables the setup wizard writes once the new database is filled (SQL Server).
-- The wizard runs this file in pieces split on the marker below.
CREATE TABLE ConfigData (ConfigDataID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, KeyName NVARCHAR(255), Value NVARCHAR(2000))
SPLITONME
INSERT INTO ConfigData (KeyName, Value) VALUES ('DBVersion', '4.0.0.0')
SPLITONME
CREATE TABLE AccountTheme (AccountThemeID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, AccountID BIGINT, Domain NVARCHAR(255), SendSubscriptionNotification BIT, SendMaintenanceNotification BIT, Theme NVARCHAR(255), SMTP NVARCHAR(255), SMTPPort INT, SMTPUser NVARCHAR(255), SMTPPassword NVARCHAR(255), oldSMTPFriendlyName NVARCHAR(255), SMTPUseSSL BIT, SMTPDefaultFrom NVARCHAR(255), SMTPFriendlyName NVARCHAR(255), SMTPReturnPath NVARCHAR(255), CurrentEULA NVARCHAR(50), FromPhone NVARCHAR(50), PasswordLifetime INT, MaxFailedLogins INT, MinPasswordLength INT, PasswordRequiresMixed BIT, PasswordRequiresSpecial BIT, DefaultPremiumDays INT, SendWebhookNotification BIT, IsActive BIT, EnableDashboard BIT, AllowPushNotification BIT, EnableClassic BIT)
SPLITONME
CREATE TABLE AccountThemePreferenceTypeLink (AccountThemePreferenceTypeLinkID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, AccountThemeID BIGINT, PreferenceTypeID BIGINT, DefaultValue NVARCHAR(255), AccountCanOverride BIT, CustomerCanOverride BIT)
