/*
 * Numeric codes for gateway message kinds. Values 6, 7 and 9 have no member.
 */
namespace BaseApplication
{
    public enum eGatewayMessageType
    {
        Data = 0,
        Sensor_Configuration = 1,
        Sensor_List = 2,
        Gateway_Configuration_Updated = 3,
        Network_Was_Reset = 4,
        Gateway_Was_Reset = 5,
        Gateway_Configuration = 8,
        Status_Information = 10,
        Startup_Message = 11
    }
}
