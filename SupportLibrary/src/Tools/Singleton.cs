using System;
using System.Collections;
using System.Reflection;
using System.Security.Permissions;
using SupportLibrary.Tools;
using SupportLibrary.Logging;

namespace SupportLibrary.Tools
{
	//* Dummy interface utill client uses the absolut name 
	//* "SupportLibrary.Tools.Singleton"
	public abstract class Singleton : IRefreshable
	{
		// Singleton extends an interface since you may not extend attributes.

		private static readonly ITraceLog _log =
            LogHelper.GetTraceLogger(typeof(Singleton));

		#region Member definitions
		/// <summary>
		/// HashTable holding one instance of each singleton class. 
		/// WARNING: No tread-safety implemented at this stage.
		/// </summary>
		private static Hashtable _instances = new Hashtable();

		#endregion Member definitions

		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		protected Singleton()
		{}
		#endregion Constructor

		#region Exceptions
		/// <summary>
		/// Return a new instance of an illegal singleton class exception.
		/// </summary>
		/// <returns>
		/// A new instance of an illegal singleton class exception.
		/// </returns>
		private static ArgumentException NewInvalidSingletonClassParameterEx()
		{
			// The parameter name is fixed, so the string-based overload reports "singletonClass"
			// too.
			return new ArgumentException("Class must be subclass of " +
				typeof(Singleton).Name, "singletonClass");
		}

		#endregion Exceptions
		
		#region Protected interface

		/// <summary>
		/// Return an instance of the specified singleton class.
		/// Class is presented as a string, enforcing refactoring checks. Eg.:
		/// <code>
		/// internalGetInstance(this.GetType().FullName); or
		/// internalGetInstance(this.GetType());
		/// </code>
		/// </summary>
		/// <param name="className">Name of the singleton class to be
		/// instantiated</param>
        [ReflectionPermission(SecurityAction.LinkDemand, Flags=ReflectionPermissionFlag.NoFlags)]
		protected static Singleton internalGetInstance(string className)
			
		{
			try
			{
				// The true argument makes a missing type throw TypeLoadException instead of
				// returning null, which is then wrapped.
				return internalGetInstance(Type.GetType(className, true));
			}
			catch (TypeLoadException tle)
			{
				throw new Extensions.SingletonInitializationException("Failed to load Singleton from type '" +
					className + "'", tle);
			}
		}

		/// <summary>
		/// Return an instance of the specified singleton class.
		/// </summary>
		/// <param name="singletonClass">singleton class to be instantiated
		/// </param>
		protected static Singleton internalGetInstance(Type singletonClass)
		{
			// The class itself does not count as a subclass; only derived types pass.
			if (!singletonClass.IsSubclassOf(typeof(Singleton)))
			{
				ArgumentException argex = NewInvalidSingletonClassParameterEx();
				_log.TraceThrow(argex);
				throw argex;
			}

			// Reads without a lock for speed; createInstance locks and checks again before
			// creating.
			Singleton instance = (Singleton) _instances[singletonClass];
			if (null == instance)
			{
				instance = createInstance(singletonClass);
			}

			return instance;
		}



		/// <summary>
		/// Get the instance value from the same location as internalGetInstance uses, but don't initialize the object if it does not exist.
		/// This is useful in local development or service pack situations where some code in the main code branch also needs to run our of the singleton code branch,
		/// but not all installations has the singleton code installed. 
		/// </summary>
		/// <param name="singletonClass"></param>
		/// <returns></returns>
		protected static Singleton getExistingInstance(Type singletonClass)
		{
			// Never creates; gives null for a type not yet registered.
			return _instances[singletonClass] as Singleton;
		}
		#endregion Protected interface

		/// <summary>
		/// Sets the given instance in the instances pool.
		/// Normally used to create an instance that is not using the <see cref="initialize"/> method.
		/// In general, you should be very sure before you do this.
		/// </summary>
		/// <param name="instance"></param>
		protected static void setSingletonInstance(Singleton instance)
		{
			// Keyed by runtime type, so a subclass instance is stored under the subclass, not a
			// base type.
			var type = instance.GetType();
			if (_instances.ContainsKey(type))
			{
                _instances[type] = instance;
			}
			else
			{
				_instances.Add(type, instance);
			}
		}
		
		#region Utility methods
		/// <summary>
		/// Instantiate the specified singleton class and createInstance it in 
		/// the instance hashtable.
		/// </summary>
		/// <param name="singletonClass">singleton class to be instantiated
		/// </param>
		private static Singleton createInstance(Type singletonClass)
		{
			// The second lookup under the lock stops two threads that both missed from creating
			// two instances.
			lock (_instances)
			{
				Singleton instance = (Singleton) _instances[singletonClass];
				if (null == instance)
				{
					try
					{
						// Finds non-public constructors as well, so subclasses can hide theirs and
						// still be built here.
						instance = (Singleton) singletonClass.InvokeMember(String.Empty, 
							BindingFlags.CreateInstance | BindingFlags.NonPublic | 
							BindingFlags.Instance | BindingFlags.Public, null, null, null);
						// Stored only after initialize succeeds; a failing initialize leaves
						// nothing stored, and the next call tries again.
						instance.initialize();
						_instances[singletonClass] = instance;
					}
					catch (Exception e)
					{
						// Wrap the exception into a singleton initialization exception
						throw new Extensions.SingletonInitializationException("Failed to initialize() singleton class '" + singletonClass.Name + "'", e);
					}
				}

				return instance;
			}
		}

		/// <summary>
		/// Called after instantiation of the specific class.
		/// </summary>
		protected virtual void initialize()
		{}
		#endregion Utility methods

        protected static Singleton GetInstance()
        {
            // Placeholder only; Factory and ClassTool look up a public static GetInstance, and
            // this one is protected.
            return null;
        }

	    /// <summary>
	    /// For testing you maybe want to refresh all singletons...in that case just 
	    /// call refresh and all singletons are recreated
	    /// </summary>
	    public void Refresh()
	    {
			// Swaps the shared static table for every singleton type, not just this one; existing
			// references held by callers stay live.
			_instances = new Hashtable();	        
	    }
	}
}
