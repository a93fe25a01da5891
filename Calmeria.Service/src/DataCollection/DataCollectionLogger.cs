/*
 * Provides one shared trace logger named "DataCollectionServiceLog", created once by the static
 * constructor, and the private constructor blocks instances.
 */
using SupportLibrary.Logging;

namespace Calmeria.Service.DataCollection
{

    public class DataCollectionLogger
    {
        private DataCollectionLogger()
        {
        }

        static DataCollectionLogger()
        {
            Log = LogHelper.GetTraceLogger("DataCollectionServiceLog");
        }

        public static ITraceLog Log { get; private set; }
    }
}
