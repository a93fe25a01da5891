/*
 * Defines an application exception that can carry a ReturCargoFravaerSjekk status besides the
 * usual message and inner exception. GetObjectData writes the status into serialization data under
 * StatusKey, and the protected serialization constructor reads it back, so the status survives
 * when the exception is serialized and rebuilt.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class AbsenceCheckFailedException : WinTidApplicationException
    {
        /// <summary>
        /// GetObjectData and the serialization constructor both use this key; changing it on only
        /// one side leaves GetValue unable to find the stored status.
        /// </summary>
        private const String StatusKey = "fravaersjekkstatus";
        public ReturCargoFravaerSjekk FravaerSjekkStatus { get; set; }

        protected AbsenceCheckFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // With a null info the status keeps its default value.
            if (info == null) return;
            FravaerSjekkStatus = (ReturCargoFravaerSjekk) info.GetValue(StatusKey, typeof (ReturCargoFravaerSjekk));
        }

        public AbsenceCheckFailedException()
        {
        }

        public AbsenceCheckFailedException(Exception inner)
            : base(inner)
        {
        }

        public AbsenceCheckFailedException(String message)
            : base(message)
        {
        }

        public AbsenceCheckFailedException(String message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Unlike the other serialization constructor, this one takes the status from its argument
        /// and does not read any value stored in info.
        /// </summary>
        protected AbsenceCheckFailedException(SerializationInfo info, StreamingContext context, ReturCargoFravaerSjekk fravaersjekkstatus) : base(info, context)
        {
            FravaerSjekkStatus = fravaersjekkstatus;
        }

        public AbsenceCheckFailedException(ReturCargoFravaerSjekk fravaersjekkstatus)
        {
            FravaerSjekkStatus = fravaersjekkstatus;
        }

        public AbsenceCheckFailedException(Exception inner, ReturCargoFravaerSjekk fravaersjekkstatus)
            : base(inner)
        {
            FravaerSjekkStatus = fravaersjekkstatus;
        }

        public AbsenceCheckFailedException(String message, ReturCargoFravaerSjekk fravaersjekkstatus)
            : base(message)
        {
            FravaerSjekkStatus = fravaersjekkstatus;
        }

        public AbsenceCheckFailedException(String message, Exception inner, ReturCargoFravaerSjekk fravaersjekkstatus)
            : base(message, inner)
        {
            FravaerSjekkStatus = fravaersjekkstatus;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(StatusKey, FravaerSjekkStatus);
            base.GetObjectData(info, context);
        }
    }
}
