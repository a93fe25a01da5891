using System;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo {
    /// <summary>
    /// Exception thrown when new registration is on same time as an existing registration
    /// </summary>
    [Serializable]
    public class RegistrationExistsWithSameDateAndTimeException : WinTidApplicationException {
        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected RegistrationExistsWithSameDateAndTimeException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public RegistrationExistsWithSameDateAndTimeException() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inner"></param>
        public RegistrationExistsWithSameDateAndTimeException( Exception inner ) : base( inner ) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public RegistrationExistsWithSameDateAndTimeException( string message ) : base( message ) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public RegistrationExistsWithSameDateAndTimeException( string message, Exception inner ) : base( message, inner ) { }
    }

    /// <summary>
    /// Exception thrown when trying to update a registration in the core time of the day
    /// </summary>
    [Serializable]
    public class RegistrationInCoreTimeException : WinTidApplicationException {
        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected RegistrationInCoreTimeException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) { }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public RegistrationInCoreTimeException() : base() { }
       
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inner"></param>
        public RegistrationInCoreTimeException( Exception inner ) : base( inner ) { }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public RegistrationInCoreTimeException( string message ) : base( message ) { }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public RegistrationInCoreTimeException( string message, Exception inner ) : base( message, inner ) { }
    }
}
