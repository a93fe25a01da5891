using System;
using System.Reflection;

namespace SupportLibrary.Tools
{
	/// <summary>
	/// Application Block for Class operations.
	/// </summary>
	public static class ClassTool
	{


        /// <summary>
        /// Builds through the params overload with no arguments, so a non-singleton needs a
        /// parameterless constructor.
        /// </summary>
        public static object GetInstanseFromType(this Type type)
        {
            return GetInstanceFromType(type, new object[] { });
        }

        /// <summary>
        /// If the type is a singleton, the singleton instance is returned, otherwise it is assumed that you have properly defined the constructor as parameter list
        /// </summary>
        /// <param name="type"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static object GetInstanceFromType(Type type, params object[] parameters)
        {
            // Not a class gives null, so interfaces, structs and enums are never built here.
            if (type.IsClass)
            {
                try
                {
                    // Singletons ignore the parameters and come from their static GetInstance.
                    if (type.IsSubclassOf(typeof(Singleton)))
                    {
                        return type.InvokeMember("GetInstance", 
                            BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, 
                            null, null, null) as Singleton;
                    }
                    else
                    {
                        // An empty name with CreateInstance picks the constructor that matches the
                        // argument types, public or not.
                        return type.InvokeMember("", 
                            BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, 
                            null, null, parameters);
                    }
                }
                catch
                {
                    throw;
                }
            }
            return null;
        }
	}
}
