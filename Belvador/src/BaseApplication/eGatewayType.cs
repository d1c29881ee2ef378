/*
 * Numeric gateway model codes, declared out of value order and with gaps.
 */
namespace BaseApplication
{
    public enum eGatewayType
    {
        USB = 2,
        USBPro = 28,
        Ethernet_3_0 = 7,
        CGW2 = 17,
        CGW3 = 25,
        CGW3_INT = 26,
        LTE = 32,
        Ethernet_Gateway_4 = 33,
        POEX = 35
    }
}
