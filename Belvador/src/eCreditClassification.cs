namespace Belvador
{
    /// <summary>
    /// What a credit pays for: notifications (SMS) or HX messages.
    /// </summary>
    public enum eCreditClassification
    {
        Notification = 1,
        HX = 2
    }
}
