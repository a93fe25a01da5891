/*
 * Carries an AbsenceCheckResultsCargo alongside the usual message and inner exception, and keeps
 * it through serialization. Each base constructor shape has a twin that also takes the result.
 * GetObjectData stores the result under StatusKey, and the serialization constructor reads it back
 * from the same key.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.AbsenceCheck
{
    [Serializable]
    public class AbsenceCheckException : WinTidApplicationException
    {
        /// <summary>
        /// Shared by GetObjectData and the serialization constructor; changing it on one side only
        /// would lose the result on deserialization.
        /// </summary>
        private const string StatusKey = "fravaersjekkstatus";

        public AbsenceCheckResultsCargo AbsenceCheckResultCargo { get; set; }

        #region "trailing exceptions"

        protected AbsenceCheckException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // With a null info only the base constructor runs, and the result stays null.
            if (info != null)
            {
                AbsenceCheckResultCargo =
                    (AbsenceCheckResultsCargo) info.GetValue(StatusKey, typeof(AbsenceCheckResultsCargo));
            }
        }

        public AbsenceCheckException()
        {
        }

        public AbsenceCheckException(Exception inner) : base(inner)
        {
        }

        public AbsenceCheckException(string message) : base(message)
        {
        }

        public AbsenceCheckException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Takes the result from the argument and does not read StatusKey, so any result stored in
        /// info is ignored here.
        /// </summary>
        protected AbsenceCheckException(SerializationInfo info, StreamingContext context,
            AbsenceCheckResultsCargo fravaersjekkstatus) : base(info, context)
        {
            AbsenceCheckResultCargo = fravaersjekkstatus;
        }

        public AbsenceCheckException(AbsenceCheckResultsCargo fravaersjekkstatus)
        {
            AbsenceCheckResultCargo = fravaersjekkstatus;
        }

        public AbsenceCheckException(Exception inner, AbsenceCheckResultsCargo fravaersjekkstatus) : base(inner)
        {
            AbsenceCheckResultCargo = fravaersjekkstatus;
        }

        public AbsenceCheckException(string message, AbsenceCheckResultsCargo fravaersjekkstatus) : base(message)
        {
            AbsenceCheckResultCargo = fravaersjekkstatus;
        }

        public AbsenceCheckException(string message, Exception inner, AbsenceCheckResultsCargo fravaersjekkstatus)
            : base(message, inner)
        {
            AbsenceCheckResultCargo = fravaersjekkstatus;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stored before the base call. The result type is marked Serializable, which the
            // formatter needs in order to write it.
            info.AddValue(StatusKey, AbsenceCheckResultCargo);
            // Add values for custom properties, then call the base class.
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
