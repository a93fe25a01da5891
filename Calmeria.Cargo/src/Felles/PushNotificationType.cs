/*
 * Push notification channels, where Disabled is -1 and is distinct from None at 0.
 */
namespace Calmeria.Cargo.Felles
{
    public enum PushNotificationType
    {
        Disabled = -1,
        None = 0,
        WebPush = 1,
        Sms = 2,
        Email = 3
    }
}
