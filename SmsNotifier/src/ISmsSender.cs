namespace SmsNotifier
{
    /// <summary>
    /// Sends messages to a phone number using a SMS api.
    /// </summary>
    public interface ISmsSender
    {
        /// <summary>
        /// Sends a message to a telephone number.
        /// </summary>
        /// <param name="phoneNumber">Telephone number the message will be sent to.</param>
        /// <param name="message">The sent message as string.</param>
        void SendSms(string phoneNumber, string message);
    }
}
