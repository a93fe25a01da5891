using System;
using System.Runtime.Serialization;

namespace Calmeria.Service
{
    /// <summary>
    /// Exception that can be thrown from within the ServiceFactory
    /// if it is unable to find an instance for a service requested via the
    /// GetInstance(Type) function.
    /// </summary>
    [Serializable]
    public class ImplementationClassNotFoundException : SupportLibrary.Exceptions.SystemException
    {
      /// <summary>
      /// Serialization constructor, needed so the exception can cross remoting or application
      /// domain boundaries.
      /// </summary>
      protected ImplementationClassNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
      {
      }

      public ImplementationClassNotFoundException(Exception Inner) : base(Inner)
      {
      }

      /// <summary>
      /// The inner exception may be null, as ServiceFactory passes when no implementation is
      /// configured.
      /// </summary>
      public ImplementationClassNotFoundException(string Message, Exception Inner) : base(Message, Inner)
      {
      }
    }
}
