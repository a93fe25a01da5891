/*
 * Shift notification contract to send a notification or compose its message text.
 */
namespace Calmeria.Cargo.ShiftPlan
{
    public interface IShiftNotifier
    {
        void NotifyShift(ShiftNotificationCargo notification);

        string ComposeMessageAndCustomMessage(ShiftNotificationCargo notification);
    }
}
