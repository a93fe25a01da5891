/*
 * Event data with a read-only idle flag; Idle and NotIdle are shared static instances for the two
 * values.
 */
using System;

namespace Calmeria.Cargo.Notification
{
    public class IdleEventArgs : EventArgs
    {
        public bool IsIdle { get; }

        public IdleEventArgs(bool isIdle)
        {
            this.IsIdle = isIdle;
        }

        public static IdleEventArgs Idle { get; } = new IdleEventArgs(true);
        public static IdleEventArgs NotIdle { get; } = new IdleEventArgs(false);
    }
}
