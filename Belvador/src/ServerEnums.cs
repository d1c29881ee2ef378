namespace Belvador
{
    /// <summary>
    /// Licence levels; the numeric value of a level is the number of sensors it allows.
    /// </summary>
    public enum eProgramLevel : int
    {
        NKR = 0,
        EnterpriseTrial = 10,
        EnterpriseLite = 50,
        EnterpriseBasic = 250,
        Enterprise_1000 = 1000,
        EnterpriseAdvanced = 2000,
        Enterprise_5000 = 5000,
        /// <summary>
        /// EnterpriseUnlimited and Unlimited share the same value, so converting a value to a name
        /// cannot tell them apart.
        /// </summary>
        EnterpriseUnlimited = int.MaxValue,
        Unlimited = int.MaxValue,
        /// <summary>
        /// No valid key: like NKR it allows no sensors, so an unset level reads as expired.
        /// </summary>
        Expired = NKR,
    }

    /// <summary>
    /// GatewayTypeID values. The numbers are the type codes the configuration page layouts are
    /// chosen by (the USB, Ethernet, cellular and LTE codes of BaseApplication.eGatewayType agree).
    /// </summary>
    public enum eGatewayType : int
    {
        GatewayBridge = 2,
        GatewayRaspberryPI = 3,
        GatewayI210 = 4,
        GatewayWintel = 5,
        GW_MultiTech = 6,
        GatewayRaspberryPIEDGE = 7,
        GatewayCellRaven = 8,
        GatewayCellRavenXE = 9,
        GatewayCellEDGE = 10,
        GatewayCellMultitech = 11,
        GatewayCellRavenXT = 13,
        GatewayCellGSM = 14,
        GatewayCellEDGE_Plus = 17,
        GatewayCellEDGE_PlusIntl = 18,
        GatewayCellCDMA = 19,
        GatewayCellHSPA = 20,
        GatewayCellInternational = 21,
        GatewayCell3G_Plus = 22,
        GatewayCell3G_PlusIntl = 23,
        GatewayLTE_M = 24,
        GatewayLTE_PLUS = 25,
        GatewayLTE_PLUS_CAT_M1 = 26,
        GatewayLTE_PLUS_IP67 = 27,
        GW_Cradlepoint = 28,
        GatewayEGW_Gold = 29,
        GatewayTAG = 30,
        GatewayRaspberryPIEDGENetwork = 31,
        GatewayLTE_VZW = 32,
        Gateway_EGW_4G = 33,
        Gateway_EGW_4G_IP67 = 35,
        GatewayLTE_TMO = 36,
    }

    /// <summary>
    /// Gateway-level command codes: byte 14 of a reply header, or the flag byte of a firmware
    /// update frame.
    /// </summary>
    public enum eCommand : byte
    {
        DownMessage = 1,
        HelloMessage = 2,
        ServerGetConfigPage = 3,
        ServerGet2g4gConfigPage = 12,
        ServerGetConfigPageWithStatus = 13,
        ServerInitiateFirmwareUpdate = 15,
        /// <summary>
        /// A sensor application command, framed as [code][sensor ID, 4][control].
        /// </summary>
        SensorControlRequest = MSAPI.CMD_APPCMD_REQUEST,
    }

    /// <summary>
    /// Boot phase a gateway reports in its startup payload.
    /// </summary>
    public enum eGatewayPhase : byte
    {
        BelvadorBoot = 1,
    }

    /// <summary>
    /// Command codes of the sensor-network (MSAPI) frames the server reads and writes.
    /// </summary>
    public enum Command : byte
    {
        SENSOR_APP_JOIN_MSG = MSAPI.CMD_SENSOR_STATUS_INTICATOR,
        SENSOR_CAPABILITIES_RPT = 0x28,
        PARENT_APP_MSG = MSAPI.CMD_PARENT_MSG,
        SENSOR_APP_DATA_MSG = MSAPI.CMD_DATA_MESSAGE,
        SENSOR_APP_DATA_MSG_LARGE = MSAPI.CMD_DATA_MESSAGE_DL,
        SENSOR_APP_DATA_MSG_ENCRYPT = MSAPI.CMD_DATA_MESSAGE_ADL,
        READ_APP_CONFIG_ACK = MSAPI.CMD_READ_DATASECTOR_RESPONSE,
        WRITE_CONFIG_SEND = MSAPI.CMD_WRITE_DATASECTOR_REQUEST,
        WRITE_CONFIG_ACK = MSAPI.CMD_WRITE_DATASECTOR_RESPONSE,
        SEND_SENSOR_SENSORPRINT = MSAPI.CMD_APPCMD_REQUEST,
        SENSOR_APP_COMMAND_ACK = MSAPI.CMD_APPCMD_RESPONSE,
    }

    /// <summary>
    /// Sensor configuration sectors (the numbers of BaseApplication.eConfigSection, plus the
    /// third general page).
    /// </summary>
    public enum Config : int
    {
        App_Config1 = (int)BaseApplication.eConfigSection.General_1,
        App_Config2 = (int)BaseApplication.eConfigSection.General_2,
        App_Config3 = 27,
        Profile_Config1 = (int)BaseApplication.eConfigSection.Profile_1,
        Profile_Config2 = (int)BaseApplication.eConfigSection.Profile_2,
    }

    /// <summary>
    /// MSAPI frame options byte for a down message.
    /// </summary>
    public enum MessagePriority : byte
    {
        Default = MSAPI.OPTIONS_NONE,
        Urgent = MSAPI.OPTIONS_URGENT,
    }

    public enum eOTAStatus : int
    {
        NewRequest = 0,
        Updating = 1,
        /// <summary>
        /// Set when the gateway acknowledges that the update is in process; InProcess names the
        /// same state.
        /// </summary>
        Processing = 2,
        InProcess = Processing,
        Complete = 3,
        Abandoned = 4,
        NotComplete = 5,
    }

    /// <summary>
    /// Kind of location report; the code is the first two bytes of the report.
    /// </summary>
    public enum eGatewayLocationType : int
    {
    }

    /// <summary>
    /// Power mode byte of a cellular gateway configuration page (0-9).
    /// </summary>
    public enum eGatewayPowerMode : int
    {
    }

    /// <summary>
    /// Communication preference byte of an LTE gateway configuration page.
    /// </summary>
    public enum eGatewayCommunicationPreference : int
    {
    }

    /// <summary>
    /// WIFI transmit rate bytes of a gateway configuration page.
    /// </summary>
    public enum eWIFITransmitionRates : int
    {
    }
}
