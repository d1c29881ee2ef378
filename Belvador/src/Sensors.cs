namespace Belvador
{
    public enum eApplicationProfileType
    {
        Trigger = 2,
        Interval = 1
    }
    /// <summary>
    /// Values read as percentages from 0 to 100.
    /// </summary>
    public enum eLightRange
    {
        No_Light = 0,
        Low_Light = 33,
        Medium_Light = 66,
        Full_Light = 100
    }
    
    /// <summary>
    /// Zero is OPEN, so an unset field defaults to it.
    /// </summary>
    public enum eWIFI_SecurityMode
    {
        OPEN = 0,
        WEP = 1,
        WPA = 2,
        // The names the gateway configuration pages use for the same three modes.
        NoSecurity = OPEN,
        WEPA = WPA,
        WPA_PSK = WPA
    }
}
