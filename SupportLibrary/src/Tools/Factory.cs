using System;
using System.Collections;
using System.Reflection;
using log4net;
using System.Xml;
using SupportLibrary.Configuration;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace SupportLibrary.Tools
{
	/// <summary>
	/// Factory using configuration for bind building of services supporting
	/// interfaces to a service implementing that interface.
	/// </summary>
	public class Factory : Singleton, IConfigurable
	{
		/// <summary>
		/// Builds services from interface-to-implementation pairs read by LoadConfiguration, and is
		/// itself a singleton obtained through GetInstance.
		/// </summary>
		private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(Factory));

		#region Member definitions
		/// <summary>
		/// Configuration element defining mapping between an interface and an
		/// implementation.
		/// </summary>
		private const string INSTANCE_ELEMENT = "instance";

		/// <summary>
		/// Attribute specifying the interface in an 'instance' element.
		/// </summary>
		private const string INTERFACE_ATTR = "interface";

		/// <summary>
		/// Attribute specifying the implementing class in an 'instance' element.
		/// </summary>
		private const string IMPLEMENTATION_ATTR = "implementation";

		/// <summary>
		/// A map of the configured mappings between interfaces and
		/// implementations.
		/// </summary>
		private readonly Hashtable _interfaceImplementations = new Hashtable(4);

		#endregion Member definitions

		#region Constructor

		/// <summary>
		/// Hidden default constructor.
		/// </summary>
		protected Factory()
			: base()
		{ }
		#endregion Constructor

		#region Exceptions
		/// <summary>
		/// Return a new instance of an InvalidConfigurationException indicating
		/// an invalid 'instance' element.
		/// </summary>
		/// <returns>
		/// A new instance of an InvalidConfigurationException.
		/// </returns>
		private InvalidConfigurationException NewInvalidInstanceElementEx()
		{
			return new InvalidConfigurationException(
				"Illegal <instance> element. interface or implementation is empty."
			);
		}

		/// <summary>
		/// Return a new instance of an InvalidConfigurationException indicating 
		/// an implementation class not implementing the specified interface.
		/// </summary>
		/// <returns>
		/// A new instance of an InvalidConfigurationException.
		/// </returns>
		private InvalidConfigurationException NewInvalidInterfaceImplementationEx(string className)
		{
			return new InvalidConfigurationException(
				"Illegal implementation in <instance> element. Class '" + className +
				"' does not implement specified interface."
			);
		}

		/// <summary>
		/// Return a new instance of an InvalidConfigurationException indicating a
		/// missing implemention class.
		/// </summary>
		/// <returns>
		/// A new instance of an InvalidConfigurationException.
		/// </returns>
		private InvalidConfigurationException NewMissingImplementationEx(string className)
		{
			return new InvalidConfigurationException(
				"Illegal implementation in <instance> element. Class '" + className +
				"' could not be found."
			);
		}

		/// <summary>
		/// Return a new instance of an InvalidConfigurationException indicating a
		/// missing GetInstance() method in the Singleton class.
		/// </summary>
		/// <returns>
		/// A new instance of an InvalidConfigurationException.
		/// </returns>
		private InvalidConfigurationException NewInvalidSingletonClassEx(Exception innerException)
		{
			return new InvalidConfigurationException(
				"Singleton class does not implement a GetInstance() method", innerException);
		}

		/// <summary>
		/// Return a new instance of an ArgumentException indicating an illegal
		/// interface parameter to the GetInstance().
		/// </summary>
		/// <returns>
		/// A new instance of an ArgumentException.
		/// </returns>
		private ArgumentException NewInterfaceArgumentEx(string paramName, Type interfaceParam)
		{
			return new ArgumentException(
				"The specified type " + interfaceParam.Name + " is not an interface", paramName);
		}
		#endregion Exceptions
		
		/// <summary>
		/// Check if the Interface is configured
		/// </summary>
		/// <param name="interfaceType"></param>
		/// <returns></returns>
		public bool IsInterfaceConfigured(Type interfaceType)
		{
			// True only for an interface type that loaded and passed validation in
			// LoadConfiguration.
			return _interfaceImplementations.ContainsKey(interfaceType);
		}

		/// <summary>
		/// Return the implementation class configured implementing the
		/// interface specified as argument.
		/// </summary>
		protected Type GetImplementationType(Type interfaceType)
		{
			//* Check if related interface exists in configration could be found.
			if (!_interfaceImplementations.ContainsKey(interfaceType))
			{
				// If no class exists in configuration, return null.
				return null;
			}

			return (Type)_interfaceImplementations[interfaceType];
		}

		#region Public Interface
		/// <summary>
		/// Return an instance of the Singleton implementing the Interface
		/// specified as argument.
		/// </summary>
		/// <param name="interfaceType">The interface which the returned service
		/// must implement.</param>
		public object GetInstance(Type interfaceType)
		{
			// interfaceType must not be null; FullName is read before any check.
			_log.Debug("Getinstance called for: " + interfaceType.FullName);

			// Only interfaces are accepted; a class or struct argument throws ArgumentException
			// instead of returning null.
			if (!interfaceType.IsInterface)
			{
				ArgumentException aex = NewInterfaceArgumentEx(
					string.Intern("interfaceType"), interfaceType);
				_log.TraceThrow(aex);
				throw aex;
			}

			Type  tmpType = GetImplementationType(interfaceType);

			//* Check if the specified class could be loaded
			if (tmpType == null)
			{
				// An interface that is not configured gives null, not an exception, so callers
				// must check the result.
				return null;
			}

			// Singleton implementations are resolved through their own public static GetInstance,
			// found up the hierarchy, so every caller shares one instance.
			if  ( tmpType.IsSubclassOf(typeof(Singleton)) )
			{
				try
				{
					// The "as Singleton" cast gives null if that GetInstance returns something
					// else.
					return tmpType.InvokeMember("GetInstance",
						BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod |
						BindingFlags.Public | BindingFlags.Static,
						null,
						null,
						null) as Singleton;
				}
				catch (MissingMethodException e)
				{
					InvalidConfigurationException wrappedException = NewInvalidSingletonClassEx(e);
					_log.TraceThrow(wrappedException);
					throw wrappedException;
				}
			}

			// Non singelton class.
			return ClassTool.GetInstanceFromType(tmpType);
		}
		#endregion Public Interface

		#region Configurable Implementation
		/// <summary>
		/// Inplementation of configurable interface.
		/// As of this writter, the configuration is specified in web.config,
		/// element supportLibrary.factory.
		/// </summary>
		/// <param name="configurationNode">Node representing the configuration
		/// for the spesific 
		/// object implementing the <c>IConfigurable</c> interface.</param>
		public void LoadConfiguration(XmlNode configurationNode)
		{
			// Only direct child elements named "instance" count; comments, text and other elements
			// are skipped.
			foreach ( XmlNode oXmlNode in configurationNode.ChildNodes )
			{
				if (oXmlNode.NodeType == XmlNodeType.Element)
				{
					XmlElement oXmlElement = (XmlElement)oXmlNode;
					if (oXmlElement.Name == INSTANCE_ELEMENT)
					{
						_log.Debug("Instance element found.");

						XmlAttribute InterfaceAttribute = oXmlElement.Attributes[INTERFACE_ATTR];
						XmlAttribute ImplementationAttribute = oXmlElement.Attributes[IMPLEMENTATION_ATTR];
                        
						// Both attributes must be present and non-empty; otherwise the whole load
						// stops with an exception.
						if ( (InterfaceAttribute  != null) &&
							(ImplementationAttribute != null) &&
							(InterfaceAttribute.Value != string.Empty) &&
							(ImplementationAttribute.Value != string.Empty) )
						{
							// Names pass through the configuration value replacement before
							// Type.GetType, so the configured text may differ from the name that
							// is loaded.
							var interfaceTypeName = ConfigurationHelpers.GetStringWithOldConfValuesReplaced(InterfaceAttribute.Value);
							var implTypeName = ConfigurationHelpers.GetStringWithOldConfValuesReplaced(ImplementationAttribute.Value);

                            if (_log.IsDebugEnabled)
							{
								_log.Debug("InterfaceTypeName: " + interfaceTypeName +
									", implTypeName: " + implTypeName);
							}
                            // Type.GetType returns null when a type is not found, and the check
                            // below reports that.
                            Type interfaceType = Type.GetType(interfaceTypeName);
                            Type implType = Type.GetType(implTypeName);
                            
                            if (_log.IsDebugEnabled)
							{
								if (interfaceType != null)
								{
									_log.Debug("interfaceType found successfully: " + interfaceType.FullName);
								}
								else
								{
									_log.Debug("Could not find the interfacetype: " + interfaceTypeName);
								}

								if (implType != null)
								{
									_log.Debug("ImplementationType found successfully: " + implType.FullName);
								}
								else
								{
									_log.Debug("ImplementationType not found: " + implTypeName);
								}
							}

							//* Check if requested class exists. If so, validate that is also 
							//* implements the interface specified in configuration.
							if ((interfaceType != null) && (implType != null) &&
								InterfaceTool.ImplementsInterface(implType, interfaceType))
							{
								// A repeated interface is not an error: the last element in
								// document order wins.
								if (_interfaceImplementations.ContainsKey(interfaceType))
								{
									_interfaceImplementations[interfaceType] = implType;
								}
								else
								{
									_interfaceImplementations.Add(interfaceType, implType);
								}
							}
							else
							{
								//Return a error depended of if the Implementation Was not found or if the Interface was not found
								InvalidConfigurationException wrappedException;

								// An interface name that does not load, with a found
								// implementation, gets the "does not implement" message too.
								if (implType == null)
								{
									wrappedException = NewMissingImplementationEx(implTypeName);
								}
								else
								{
									wrappedException = NewInvalidInterfaceImplementationEx(implTypeName);
								}
								_log.TraceThrow(wrappedException);
								// Throwing halts the loop, so pairs before the bad element stay
								// registered and later ones are never read.
								throw wrappedException;
							}
						}
						else
						{
							InvalidConfigurationException wrappedException =NewInvalidInstanceElementEx();
							_log.TraceThrow(wrappedException);
							throw wrappedException;
						}
					}
				}
			}
		}
		#endregion Configurable Implementation

        protected override void initialize()
        {}

        static public Factory GetInstance()
		{
			// Check and create are not locked; two threads may each build a Factory, and the later
			// setSingletonInstance replaces the earlier.
			Factory _instance = getExistingInstance(typeof(Factory)) as Factory;

			if (_instance == null)
			{
				_instance = new Factory();

				// Registered directly rather than through createInstance, so initialize is not
				// called; here it is empty anyway.
				setSingletonInstance(_instance);
			}
			return _instance;
		}
    }
}
