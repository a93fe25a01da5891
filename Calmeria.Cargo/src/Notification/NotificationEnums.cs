/*
 * Notification enums for inbox actions, recipients, push state and senders, each with explicit
 * values.
 */
namespace Calmeria.Cargo.Notification
{
    public enum InboxActionType
    {
        OpenPage = 0
    }

    public enum NotificationRecipientType
    {
        Employee = 0,       // Employee
        SuperUser = 1,      // Superuser - manager who is a user in Informasjonssystem
    }

    public enum NotificationPushStatus
    {
        NoPush = 0,
        ShouldPush = 1,
        Pushed = 2,
    }

    /// <summary>
    /// Sender values differ from recipient values, so SuperUser is 3 here but 1 as a recipient.
    /// </summary>
    public enum NotificationSenderType
    {
        WinTidInternal = 0, 
        External = 1, 
        Employee = 2, 
        SuperUser = 3
    }
}
