using System;

namespace Belvador
{
    /// <summary>
    /// What a mail template serves; one template may serve several.
    /// </summary>
    [Flags]
    public enum eEmailTemplateFlag
    {
        None = 0,
        Generic = 1,
        Info = 2,
        Sms = 4,
        SubscriptionExpiringNextMonth = 8,
        SubscriptionExpiringNext = 16,
        SubscriptionExpired = 32,
        SubscriptionExtended = 64
    }
}
