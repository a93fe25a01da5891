/*
 * Event arguments carrying a message and one extra parameter string, both fixed at construction
 * and exposed read-only.
 */
using System;

namespace Calmeria.Felles
{
    #region Help class
    [Serializable]
    public class Message2UserEventArgs : EventArgs
    {
        private readonly string _message;
        private readonly string _param;
        public Message2UserEventArgs(string Message, string param)
        {
            _message = Message;
            _param = param;
        }

        public string Message => _message;

        public string Parameter => _param;
    }
    #endregion
}
