/*
 * Names two gateway power sources by their numeric codes, 3 and 12.
 */
namespace BaseApplication
{
    public enum eGatewayBattery
    {
        Line = 3,
        LiPo_Cellular = 12
    }
}
