using System;
using System.Xml;
using SupportLibrary.Configuration;
using SupportLibrary.Logging;
using SupportLibrary.Tools;

namespace Calmeria.Service
{
    /// <summary>
    /// This class generates and retrieves implementations of the service classe.
    /// By retrieving all implementations via this class, the only dependents on the actual
    /// services are limited to this class and their interfaces.
    /// An actual service may then be swapped out without any significant impact
    /// on the clients since the change will be limited to change a reference from
    /// one implementation to an other with no changes to the interfaces.
    /// </summary>
    public sealed class ServiceFactory : Factory, IConfigurable
  {
    private readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof (ServiceFactory));

    private ServiceFactory()
    {
    }

    /// <summary>
    /// Left empty on purpose: data access classes use this factory to initialize, so creating one
    /// here would loop forever.
    /// </summary>
    protected override void initialize()
    {
      //Vær obs på at DA-klassene bruker denne service-factoryen for å initialisere.
      //Så man kan ikke ha en DA-klasse her, da blir det en evig loop.
    }

    /// <summary>
    /// Returns the stored singleton, creating and registering it on first use; two threads racing
    /// here could each create an instance.
    /// </summary>
    public static ServiceFactory GetInstance()
    {
      // Check for existing instance!
      var theInstance = getExistingInstance(typeof (ServiceFactory)) as ServiceFactory;

      // If there is no existing instance, we need to create one!
      if (theInstance == null)
      {
        theInstance = new ServiceFactory();
        setSingletonInstance(theInstance);
      }

      return theInstance;
    }

    /// <summary>
    /// Retrieves an instance for the interface/service specified by the argument,
    /// with a few conditions.
    /// The service must be a subclass of AbstractService, and the specified interface
    /// must be configured in the configurationfile, with an existing implementation
    /// of the interface.
    /// This function can be used if the service type is at hand via a parameter
    /// </summary>
    /// <param name="serviceType">one of the services that can be instantiated</param>
    /// <returns>an instance of the class with an interface extending type:
    /// AbstractService</returns>
    public AbstractService GetServiceInstance(Type serviceType)
    {
      _log.TraceEntry(new object[] {serviceType});

      AbstractService service;
      // An unconfigured interface throws ImplementationClassNotFoundException; a configured one
      // that fails to construct is wrapped in a SystemException naming the type.
      if (IsInterfaceConfigured(serviceType))
      {
        try
        {
          // The cast throws if the configured implementation does not derive from AbstractService,
          // and that is wrapped the same way.
          service = (AbstractService) GetInstance(serviceType);
        }
        catch (Exception ex)
        {
          var exc =
            new SupportLibrary.Exceptions.SystemException("Error while attempting to create an instance of the specified service: " +
              serviceType.FullName, ex);
          _log.TraceThrow(exc);
          throw exc;
        }

        _log.TraceExit(service);
        return service;
      }

      var fail =
        new ImplementationClassNotFoundException("Failed to create an implementation for interface " +
          serviceType.FullName, null);
      _log.TraceThrow(fail);
      throw fail;
    }

    /// <summary>
    /// No configuration is read here; the method exists to satisfy IConfigurable.
    /// </summary>
    public void LoadConfiguration(XmlNode configurationNode)
    {
    }
  }
}
