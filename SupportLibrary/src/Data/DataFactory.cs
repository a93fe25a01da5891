/*
 * Hands out the data-access helpers through one shared factory: GetInstance returns the instance
 * registered with Singleton, creating and registering it on first use. Each helper method returns
 * the implementation configured in the Factory base for its interface, or else a new Sql-based
 * default.
 */
using SupportLibrary.Data.Sql;
using SupportLibrary.Tools;

namespace SupportLibrary.Data
{
	public sealed class DataFactory: Factory, IDataFactory
	{
		DataFactory()
		{
		}
		public static DataFactory GetInstance()
		{
			var instance = Singleton.getExistingInstance(typeof(DataFactory)) as DataFactory;

			if (instance == null)
			{
				instance = new DataFactory();
				Singleton.setSingletonInstance(instance);
			}

			return instance;
		}

		public ITransactionHelper TransactionHelperInstance()
		{
			if (IsInterfaceConfigured(typeof(ITransactionHelper)))
            {
                // Calls the base class's GetInstance(Type), not the static GetInstance above.
                return (ITransactionHelper)GetInstance(typeof(ITransactionHelper));
            }
            else
            {
                return new SqlTransactionHelper();
            }
        }
        public IDataHelper DataHelperInstance()
		{
			if (IsInterfaceConfigured(typeof(IDataHelper)))
		    {
                return (IDataHelper)GetInstance(typeof(IDataHelper));
            }
            else
            {
                return new SqlDataHelper();
            }
        }
	}
}
