/*
 * Numbers the notification channels: email, SMS and customer group email.
 */
namespace Belvador
{
    public enum eNotificationType
    {
        Email = 1,
        SMS = 2,
        CustomerGroupEmail = 3
    }
}
