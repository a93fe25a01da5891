using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;

namespace SupportLibrary.Data
{
	/// <summary>
	/// DataHelper is the class where null-objects are converted to .NET-objects and .NET-objects
	/// are converted to DAO-objects. It is also here data-accesses are created, almost always
	/// through the use of DataFactory.
	/// </summary>
	public class DataHelper
	{
		/// <summary>
		/// This is the only applikasjon that needs simulate transactions. All tests are generic, can be run on
		/// Sweden or Norway. This object must be removed when it is no longer used
		/// </summary>
		public static ITransactionHelper TransactionHelperForTesting = null;

		/// <summary>
		/// This is defined as true from UnitTestBase's CleanAndPopulateDatabase method.
		/// It is used to prevent a test from spawning its own transaction
		/// </summary>
		public static bool TestRunning = false;

		/// <summary>
		/// Å hindre at DataHelper instansieres (Singleton Pattern)
		/// </summary>
		private DataHelper() { }

		/// <summary>
		/// Hvis det transaction-objektet som er sendt inn ikke er null, skal den sendes tilbake igjen
		/// ellers dannes en ny transaksjon
		/// Her kan man evt skille mellom hvilke type man skal lage
		/// </summary>
		/// <param name="transaction"></param>
		/// <returns></returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static ITransactionHelper GetTransactionObject(ITransactionHelper transaction)
		{
			// Cancellation is checked before any transaction is handed out, so cancelled work
			// stops even when the caller passes its own transaction.
			var tk = SupportLib.AsyncContextUsageHelper.GetCancellationTokenFromContext();

			if (tk != null) tk?.ThrowIfCancellationRequested();

			// A caller-supplied transaction always wins, so nested calls share one transaction.
			// The order after it matters: the test override comes before the TestRunning guard, so
			// tests get their shared transaction instead of an exception.
			if (transaction != null)
				return transaction;
			
			if (DataHelper.TransactionHelperForTesting != null)
				return DataHelper.TransactionHelperForTesting;
			
			// While TestRunning is set without TransactionHelperForTesting, creating a real
			// transaction is refused, so test code cannot commit outside the test transaction.
			if (TestRunning)
				throw new InvalidOperationException("A test cant spawn a new transaction - it must use TransactionHelperForTesting!");
			
			return DataFactory.GetInstance().TransactionHelperInstance();
		}

		/// <summary>
		/// Method for returning an object implementing the siginification IDataHelper.
		/// The object returned will typically be the SqlDataHelper object available in the
		/// Peldaria.SupportLibarary.Sqldata.Implementation assembly.
		/// </summary>
		/// <returns>An object implementing the signification IDataHelper.</returns>
		public static IDataHelper GetDataHelperObject()
		{
			return DataFactory.GetInstance().DataHelperInstance();
		}

		#region lag parametre til sql-kall

		/// <summary>
		/// Lager en parameter som kan brukes til SqlCommand kall
		/// Hvis systemverdien tilsier tilsier umn og verdien er 0, skal det gå bra å kjøre NULL ned til db
		/// </summary>
		/// <param name="parameterName"></param>
		/// <param name="parameterValue"></param>
		/// <returns></returns>
		public static IDataParameter GetParameter(string parameterName, object parameterValue = null)
		{
			return DataHelper.GetDataHelperObject().GetParameter(parameterName, parameterValue);
		}

		/// <summary>
		/// Lager en parameter som kan brukes til SqlCommand kall.
		/// Hvis systemverdien tilsier umn og verdien er 0, skal det gå bra å kjøre NULL ned til db.
		/// </summary>
		/// <param name="parameterName"></param>
		/// <param name="parameterValue"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static IDataParameter GetParameter(string parameterName, object parameterValue, GeneralDbType type)
		{
			return DataHelper.GetDataHelperObject().GetParameter(parameterName, parameterValue, type);
		}

		/// <summary>
		/// Lager en parameter som kan brukes til SqlCommand kall.
		/// Hvis systemverdien tilsier umn og verdien er 0, skal det gå bra å kjøre NULL ned til db.
		/// </summary>
		/// <param name="parameterName">Navnet på parameteret.</param>
		/// <param name="type">Parameterets datatype.</param>
		/// <returns>Parameteret slik det er definert ut i fra provideren for databasen man benytter seg av.</returns>
		public static IDataParameter GetParameter(string parameterName, GeneralDbType type)
		{
			return DataHelper.GetDataHelperObject().GetParameter(parameterName, type);
		}

		/// <summary>
		/// Lager en parameter som kan brukes til SqlCommand kall.
		/// Hvis systemverdien tilsier umn og verdien er 0, skal det gå bra å kjøre NULL ned til db.
		/// </summary>
		/// <param name="parameterName">Navnet på parameteret.</param>
		/// <param name="type">Parameterets datatype.</param>
		/// <param name="size">Størrelsen/lengden for stringer.</param>
		/// <returns>Parameteret slik det er definert ut i fra provideren for databasen man benytter seg av.</returns>
		public static IDataParameter GetParameter(string parameterName, GeneralDbType type, int size)
		{
			return DataHelper.GetDataHelperObject().GetParameter(parameterName, type, size);
		}

		/// <summary>
		/// Lager en parameter som kan brukes til SqlCommand kall.
		/// Hvis systemverdien tilsier umn og verdien er 0, skal det gå bra å kjøre NULL ned til db.
		/// </summary>
		/// <param name="parameterName">Navnet på parameteret.</param>
		/// <param name="type">Parameterets datatype.</param>
		/// <param name="size">Størrelsen/lengden for stringer.</param>
		/// <param name="direction">Parameterets retning (in/out).</param>
		/// <returns>Parameteret slik det er definert ut i fra provideren for databasen man benytter seg av.</returns>
		public static IDataParameter GetParameter(string parameterName, GeneralDbType type, int size, ParameterDirection direction)
		{
			return DataHelper.GetDataHelperObject().GetParameter(parameterName, type, size, direction);
		}

		/// <summary>
		/// Lager en parameter som kan brukes til SqlCommand kall.
		/// Hvis systemverdien tilsier umn og verdien er 0, skal det gå bra å kjøre NULL ned til db.
		/// </summary>
		/// <param name="parameterName">Navnet på parameteret.</param>
		/// <param name="type">Parameterets datatype.</param>
		/// <param name="size">Størrelsen/lengden for stringer.</param>
		/// <param name="direction">Parameterets retning (in/out).</param>
		/// <param name="isNullable">Om parameteret kan være null.</param>
		/// <param name="precision">Presisjonen for decimal/numeric</param>
		/// <param name="scale">Scale for decimal/numeric</param>
		/// <param name="sourceColumn">Navnet på kolonnen i databasen</param>
		/// <param name="sourceVersion">Dataverson, vanligvis Current.</param>
		/// <param name="value">Verdien til parameteret</param>
		/// <returns>Parameteret slik det er definert ut i fra provideren for databasen man benytter seg av.</returns>
		public static IDataParameter GetParameter(string parameterName, GeneralDbType type, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
		{
			return DataHelper.GetDataHelperObject().GetParameter(parameterName, type, size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, value);
		}
		
		/// <summary>
		/// En forenklet versjon av DataHelper.GetParameter der du kun trenger å gi en streng med parameterens navn.
		/// 
		/// Systemet fyller automatisk inn @, om det skulle mangle, også setter kontroll-systemet automatisk inn @UserId
		/// dersom parameteret "UserId" er definert i dette Dto-objektet.
		/// </summary>
		/// <param name="paramName">Navnet på parameteret.</param>
		/// <returns>Parameteret slik det er definert ut i fra provideren for databasen man benytter seg av.</returns>
		public static string GetParameterName(string paramName)
		{
			return DataHelper.GetDataHelperObject().GetParameterName(paramName);
		}

		/// <summary>
		/// Parameter for UserId
		/// </summary>
		/// <param name="paramName"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		public static IDataParameter GetUserIdParam(string paramName, string userId)
		{
			return DataHelper.GetDataHelperObject().GetUserIdParam(paramName, userId);
		}

		/// <summary>
		/// Parameter structured types
		/// </summary>
		/// <param name="name">The name of the user-defined table type in the database</param>
		/// <param name="tvp">The type to insert into the user-defined table</param>
		/// <param name="typeName">The name of the user-defined table type in the database</param>
		/// <returns></returns>
		public static IDataParameter GetStructuredParameter(string name, DataTable tvp, string typeName)
		{
			return DataHelper.GetDataHelperObject().GetStructuredParameter(name, tvp, typeName);
		}

		#endregion

		#region konverteringsmetoder som omhandler null, -32768 og andre verdier som angir eller evt må ha en .NET-verdi

		/// <summary>
		/// Converterer fra null-objekt til char
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static char Null2CharMin(object data)
		{
			char verdi;
			if ((data is DBNull) || (data == null))
			{
				verdi = char.MinValue;
			}
			else
			{
				verdi = char.Parse(data.ToString());
			}
			return verdi;
		}

		/// <summary>
		/// Converterer fra null-objekt til int
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static int Null2IntMin(object data)
		{
			int verdi;
			if ((data is DBNull) || (data == null))
			{
				verdi = int.MinValue;
			}
			else
			{
				// Parsing through decimal accepts text such as "12.0" from numeric columns.
				// Convert.ToInt32 then rounds half to even, so 2.5 becomes 2, and values outside
				// the int range throw OverflowException. Parsing follows the current culture.
				verdi = Convert.ToInt32(decimal.Parse(data.ToString()));
			}
			return verdi;
		}

		/// <summary>
		/// Converterer fra int til null
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object IntMin2inull(int data)
		{
			object verdi;
			if (data == int.MinValue)
			{
				verdi = DBNull.Value;
			}
			else
			{
				verdi = data;
			}
			return verdi;
		}

		public static int? IntToNullableInt(int data)
		{
			if (data == int.MinValue)
				return null;

			return data;
		}

		public static object IntMinChooseElement2Null(int data)
		{
			// -999 is treated as a second "no choice" sentinel next to int.MinValue. Both are sent
			// as NULL.
			return (data == int.MinValue || data == -999) ? DBNull.Value : data;
		}

		/// <summary>
		/// Converterer fra int til null, som et valg ergher det snakkes om One og ikke Null
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object IntMin2One(int data)
		{
			object verdi;
			if (data == int.MinValue)
			{
				// The missing-value sentinel maps to 1, not to NULL, for callers that need a
				// default of one.
				verdi = 1;
			}
			else
			{
				verdi = data;
			}
			return verdi;
		}

		/// <summary>
		/// Converterer fra null-objekt til long
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static long Null2LongMin(object data)
		{
			long verdi;
			// Only DBNull maps to the sentinel here. A null reference throws on ToString.
			if (data is DBNull)
			{
				verdi = long.MinValue;
			}
			else
			{
				verdi = Convert.ToInt64(data.ToString());
			}
			return verdi;
		}

		/// <summary>
		/// Converterer fra char til null
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object CharMin2Null(char data)
		{
			object value;
			if (data == char.MinValue)
			{
				value = DBNull.Value;
			}
			else
			{
				value = data;
			}
			return value;
		}

		/// <summary>
		/// Converterer fra long til null
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object LongMin2null(long data)
		{
			object verdi;
			if (data == long.MinValue)
			{
				verdi = DBNull.Value;
			}
			else
			{
				verdi = data;
			}
			return verdi;
		}

		/// <summary>
		/// Konverterer fra nullverdi til shortMin
		/// </summary>
		public static short Null2ShortMin(object data)
		{
			short verdi;
			if ((data is DBNull) || (data == null))
			{
				verdi = short.MinValue;
			}
			else
			{
				verdi = short.Parse(data.ToString());
			}
			return verdi;
		}

		/// <summary>
		/// Konverterer fra nullverdi til nullable short
		/// </summary>
		public static short? Null2NullableShort(object data)
		{
			short? verdi;
			if ((data is DBNull) || (data == null))
			{
				verdi = null;
			}
			else
			{
				verdi = short.Parse(data.ToString());
			}
			return verdi;
		}

		/// <summary>
		/// Konverterer fra nullverdi til nullable int
		/// </summary>
		public static int? Null2NullableInt(object data)
		{
			int? verdi;
			if ((data is DBNull) || (data == null))
			{
				verdi = null;
			}
			else
			{
				verdi = int.Parse(data.ToString());
			}
			return verdi;
		}

		/// <summary>
		/// Konverterer fra shortMin til DbNull
		/// </summary>
		public static object ShortMin2inull(short data)
		{
			object verdi;
			if (data == short.MinValue)
			{
				verdi = DBNull.Value;
			}
			else
			{
				verdi = data;
			}
			return verdi;
		}

		public static double Null2doubleMin(object data)
		{
			double verdi;
			if (data is DBNull)
			{
				verdi = double.MinValue;
			}
			else
			{
				verdi = Convert.ToDouble(data);
			}

			return verdi;
		}

		[Obsolete("Incorrect, don't use. Use DoubleMinToDBNull instead", false)]
		public static object DoubleMin2dnull(double data)
		{
			object res;

			// Comparing with long.MinValue and float.MinValue also lets these sentinels, after
			// widening to double, count as empty.
			if (data == long.MinValue || data == double.MinValue || data == float.MinValue)
				res = DBNull.Value;
			else
				res = data;

			return res;
		}

		public static object DoubleMin2Zero(double data)
		{
			object res = data;

			// Same sentinel set as above, but they become 0 instead of NULL.
			if (data == long.MinValue || data == double.MinValue || data == float.MinValue)
				res = 0;

			return res;
		}

		public static string GetBaseUrlFromUriAndCaller(string caller, Uri uri)
		{
			string url = System.Configuration.ConfigurationManager.AppSettings["BaseUrl"];
			if (string.IsNullOrEmpty(url))
			{
				// Without a configured BaseUrl, the base is everything before the first occurrence
				// of caller in the absolute URI. If caller is absent, IndexOf returns -1 and
				// Substring throws.
				url = uri.AbsoluteUri.Substring(0, uri.AbsoluteUri.IndexOf(caller, StringComparison.Ordinal));
			}

			return url;
		}

		public static object DecimalMin2dcnull(decimal data)
		{
			object res;

			// long.MinValue is accepted as a sentinel as well, since it converts to decimal
			// exactly.
			if (data == long.MinValue || data == decimal.MinValue)
				res = DBNull.Value;
			else
				res = data;

			return res;
		}

		public static decimal NullToDecimalMin(object data)
		{
			decimal verdi;

			if (data is DBNull)
				verdi = decimal.MinValue;
			else
				verdi = Convert.ToDecimal(data);

			return verdi;
		}

		/// <summary>
		/// Converterer fra null til 01.01.1753 (samme som DATETIME_MINVALUE_FOR_WINTID)
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static DateTime Null2EmptyDateTime(object data)
		{
			DateTime dt;
			if (data == null || data is DBNull)
			{
				dt = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			}
			else
			{
				// Unboxing requires a boxed DateTime. Strings or other types throw
				// InvalidCastException.
				dt = (DateTime)data;
			}
			return dt;
		}
		public static DateTime? Null2NullableDateTime(object data)
		{
			DateTime? dt;
			if (data == null || data is DBNull)
			{
				dt = null;
			}
			else
			{
				dt = (DateTime)data;
			}
			return dt;
		}

		/// <summary>
		/// Converterer fra null til 01.01.1900
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static DateTime Null2EmptyDateTime1900(object data)
		{
			DateTime dt;
			if (data == null || data is DBNull)
			{
				dt = PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900();
			}
			else
			{
				dt = (DateTime)data;
			}
			return dt;
		}

		/// <summary>
		/// Converterer til datetime til null dersom denne har verdi fra WINT eller har tom .NETverdi
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object EmptyDateTime2Null(DateTime data)
		{
			object dt;
			if (data == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || data == DateTime.MinValue)
			{
				dt = DBNull.Value;
			}
			else
			{
				dt = data;
			}
			return dt;
		}

		/// <summary>
		/// Converterer fra DateTime? til DbNull dersom denne dateTime er minValue
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object EmptyNullableDateTime2DbNull(DateTime? data)
		{
			// A missing value and both minimum sentinels are all sent to the database as NULL.
			if (data == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || data == DateTime.MinValue || !data.HasValue)
			{
				return DBNull.Value;
			}
			else
			{
				return data;
			}
		}

		/// <summary>
		/// Converterer til datetime til null dersom denne har verdi fra WINT 1900-versjon eller har tom .NETverdi
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object EmptyDateTime2Null1900(DateTime data)
		{
			object dt;
			if (data == PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900() || data == DateTime.MinValue)
			{
				dt = DBNull.Value;
			}
			else
			{
				dt = data;
			}
			return dt;
		}
		/// <summary>
		/// konverter en date fra dotnet-mindate til wint1900
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static object EmptyDateTime2DateMinValue1900(DateTime date)
		{
			if (date == DateTime.MinValue || date == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
			{
				return PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900();
			}
			return date;
		}
		/// <summary>
		/// konverter en date fra dotnet-mindate til wint1900
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static object EmptyDateTime2DateMax(DateTime date)
		{
			// Despite the name, this returns the 1900 minimum, exactly like
			// EmptyDateTime2DateMinValue1900.
			if (date == DateTime.MinValue || date == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
			{
				return PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900();
			}
			return date;
		}

		/// <summary>
		/// Converterer fra null til .NET-bool
		/// <remarks>
		/// her kan det benyttes add-on til ulike businessobjekter som benytter seg av samme databasen
		/// </remarks>
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static bool Int2bool(object data)
		{
			if ((data is DBNull) || (data == null))
			{
				return false;
			}
			else
			{
				if (data is bool)
				{
					return (bool)data;
				}
				else
				{
					// Any non-bool value counts as true only when its text is exactly "1". So
					// "true" or 2 give false.
					return (data.ToString() == "1");
				}
			}
		}

		/// <summary>
		/// Converterer fra null til .NET-bool
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static bool Null2bool(object data)
		{
			// Only DBNull maps to false. A null reference goes to Convert.ToBoolean, which returns
			// false for null.
			return (data is DBNull) ? false : Convert.ToBoolean(data);
		}

		/// <summary>
		/// Converterer fra true til 1, false til 0
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static int Bool2Int(bool data)
		{
			return data ? 1 : 0;
		}

		/// <summary>
		/// Converterer til .NET-null-verdi til empty-string
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static string Null2EmptyString(object data)
		{
			string verdi;
			if ((data is DBNull) || (data == null))
			{
				verdi = string.Empty;
			}
			else
			{
				// A direct cast, so a non-string value throws InvalidCastException instead of
				// being converted.
				verdi = (string)data;
			}
			return verdi;
		}

		/// <summary>
		/// Converterer til fra null til null-string
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static string Null2NullString(object data)
		{
			string verdi;
			if ((data is DBNull) || (data == null))
			{
				verdi = null;
			}
			else
			{
				verdi = (string)data;
			}
			return verdi;
		}

		/// <summary>
		/// Konverterer til empty-string til null om den skulle være det
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static string NullOrEmpty2NullString(object data)
		{
			// The cast to string happens before the empty check, so a non-string non-null value
			// throws.
			if ((data is DBNull) || (data == null) || string.IsNullOrEmpty((string)data))
			{
				return null;
			}

			return (string)data;
		}

		/// <summary>
		/// Konverterer til NULL dersom stringen er tom eller null
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object EmptyString2Null(string data)
		{
			object dbObj;
			if (string.IsNullOrEmpty(data))
			{
				dbObj = DBNull.Value;
			}
			else
			{
				dbObj = data;
			}
			return dbObj;
		}

		/// <summary>
		/// Konvertererfra null til .NETs egen form for null
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object NullableLong2Null(long? data)
		{
			object dbObj;
			if (!data.HasValue)
			{
				dbObj = DBNull.Value;
			}
			else
			{
				dbObj = data;
			}
			return dbObj;
		}

		/// <summary>
		/// Konverterererfra null til .NETs egen form for null
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object NullableDouble2Null(double? data)
		{
			if (!data.HasValue)
			{
				return DBNull.Value;
			}

			return data;
		}

		/// <summary>
		/// Konverterererfra null til .NETs egen form for null
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object NullableInt2Null(int? data)
		{
			object dbObj;
			if (!data.HasValue)
			{
				dbObj = DBNull.Value;
			}
			else
			{
				dbObj = data;
			}
			return dbObj;
		}

		/// <summary>
		/// Converterer fra null til nullable DateTime
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static DateTime? Object2NullableDateTime(object data)
		{
			return DataHelper.Null2NullableDateTime(data);
		}

		/// <summary>
		/// Converterer fra null til nullable int?
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static int? Object2NullableInt(object data)
		{
			if (data is DBNull || data == null)
				return null;

			return (Convert.ToInt32(decimal.Parse(data.ToString())));
		}

		/// <summary>
		/// Converterer fra databasen sin form for null (DBNull.Value) til .NETs nullable long form for null (null)
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static long? Object2NullableLong(object data)
		{
			if (data is DBNull || data == null)
				return null;
			
			// Parsing as long rejects decimal text such as "5.0", unlike Object2NullableInt.
			return (Convert.ToInt64(long.Parse(data.ToString())));
		}

        public static long EmptyStringToLongMin(string data)
        {
            // An empty or null string becomes DBNull and then long.MinValue. Any other text must
            // parse as a long.
            return DataHelper.Null2LongMin(DataHelper.EmptyString2Null(data));
        }

		/// <summary>
		/// Returns Guid.Empty if DBNull
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static Guid Null2EmptyGuid(object data)
		{
			if (data is DBNull)
				return Guid.Empty;

			if (data is Guid)
				return (Guid)data;

			// Only DBNull and a boxed Guid are accepted. A null reference and Guid strings both
			// throw.
			throw new ValidationException("Expected null, a valid GUID (mssql). got " + ((data == null) ? "null" : data.GetType().Name) + ".");
		}

		/// <summary>
		/// Returns DBNull if data is null
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object NullToDbNull(object data)
		{
			if (data == null)
			{
				return DBNull.Value;
			}
			return data;
		}

		/// <summary>
		/// Returns null if data is DBNull
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object DbNullToNull(object data)
		{
			if (data == DBNull.Value)
			{
				return null;
			}
			return data;
		}

		/// <summary>
		/// Convert a value you know is meant to be nullable from DB with a type T where T is a struct.
		/// 
		/// You can;
		/// - Get DB Null, in which case you will receive null in return
		/// - Get a value that isn't null, and you try and convert it
		/// 
		/// If the conversion fails, an exception will be thrown.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static T? NullableFieldToValueWithConversion<T>(object obj) where T : struct
		{
			if (obj == DBNull.Value || obj == null)
				return null;

			// Convert.ChangeType uses the current culture for strings, and throws when the value
			// cannot be converted.
			return (T)Convert.ChangeType(obj, typeof(T));
		}

		/// <summary>
		/// Konverter til datetimeformat som kan brukes mot databasen
		/// </summary>
		/// <param name="date"></param>
		/// <param name="includeMillisecond"></param>
		/// <returns></returns>
		public static string DateTime2dbDateTimeStringFormat(DateTime date, bool includeMillisecond)
		{
			string dbDateFormat =
				includeMillisecond
					? DBApplikasjonsInnstillinger.UniversalDateFormatWithMs
					: DBApplikasjonsInnstillinger.universalDatoFormat;

			var formattedDate = date.ToString(dbDateFormat);
			var wintIdMin = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().ToString(dbDateFormat);

			// DateTime.MinValue cannot be stored in the database column, so it is replaced by the
			// WINTID minimum. The result is quoted for inline SQL text.
			return date == DateTime.MinValue ? $"'{wintIdMin}'" : $"'{formattedDate}'";
		}
		
		public static string DateTime2dbDateTimeStringFormat(DateTime date)
		{
			return DataHelper.DateTime2dbDateTimeStringFormat(date, false);
		}

		public static string DateTime2dbDateTimeStringFormatWithMillisecond(DateTime date)
		{
			return DataHelper.DateTime2dbDateTimeStringFormat(date, true);
		}

		/// <summary>
		/// Konverter til datetimeformat som kan brukes mot databasen
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static DateTime DateTime2dbDateTimeFormat(DateTime date)
		{
			// Milliseconds and sub-second ticks are dropped, and Kind is reset to Unspecified.
			return date.CompareTo(DateTime.MinValue) == 0
				? PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
				: new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
		}

		/// <summary>
		/// Konverterer double.MinValue til DBNull
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object DoubleMinToDBNull(double data)
		{
			return (data == double.MinValue) ? (DBNull.Value) : data;
		}

		/// <summary>
		/// Konverterer double.MinValue og 0 til DBNull
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static object DoubleMinOr0ToDBNull(double data)
		{
			// Zero is treated as "no value" here and is stored as NULL.
			return (data == double.MinValue || data == 0.0) ? (DBNull.Value) : data;
		}

		/// <summary>
		/// Konverter til time:minutt og returner dette som en string
		/// </summary>
		/// <param name="tall"></param>
		/// <returns></returns>
		public static string Konverter100Til60delerReturMM(double tall)
		{
			var result = ConvertDoubleToTimeString(tall);
			var hh = result[0];
			var mm = result[1];

			// For values between -1 and 0, hh is "-00" and would be the only place carrying the
			// sign. Moving the minus onto mm keeps it when only minutes are shown.
			if (hh == "-00")
			{
				mm = "-" + mm;
			}
			return mm;
		}
		/// <summary>
		/// Konverter til antall time
		/// </summary>
		/// <param name="tall"></param>
		/// <returns></returns>
		public static string Konverter100Til60delerReturHH(double tall)
		{
			return ConvertDoubleToTimeString(tall)[0];
		}

		public static double KonverterString2Double(string strNumber)
		{
			double number = 0;
			if (!string.IsNullOrEmpty(strNumber))
			{
				// The current culture is used for parsing, so "1.5" and "1,5" are read differently
				// from one culture to another.
				number = double.Parse(strNumber);
			}
			return number;
		}

		public static string ConvertDecimalStringToInvariant(string value)
		{
			return value?.Replace(',', '.');
		}

		/// <summary>
		/// Konverter til minutter og returner med støtte for nestede kalkyler
		/// Det er denne som konverterer. Han skal removes når det ikke er aktiv kode som benytter den lengre.
		/// </summary>
		/// <param name="tall"></param>
		/// <returns></returns>
		public static string Konverter100Til60delerMedKomma(double tall)
		{
			bool erNegativ = false;
			string wholePart = "0";
			string fractionPart = "0";
			// The sentinels double.MinValue and long.MinValue are left unsigned, so they fall
			// through to "0,0" rather than becoming large positive numbers.
			if (tall < 0 && tall != long.MinValue && tall != double.MinValue)
			{
				tall = tall * -1;
				erNegativ = true;
			}
			if (tall != 0 && tall != double.MinValue && tall != long.MinValue)
			{
				tall = Math.Round( tall, 2);
				int length = tall.ToString().Length;
				int index = tall.ToString().IndexOf(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, 0, length);
				if (index > 0)
				{
					wholePart = tall.ToString().Substring(0, index);
					fractionPart = tall.ToString().Substring(index + 1);

					// siden 'tall' parameteren her er representert i minutter og vi trenger å presentere den i timer, må vi ta først å 
					// gjøre om fra minutter til timer (dividere med 60), før vi kan gjøre resten av beregningen
					double fractionAsDouble = Math.Round(double.Parse("0" + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + fractionPart) * 60d / 100d, 2);
					// The same hundredths-to-minutes rescale as in ConvertDoubleToTimeString.
					// Example: 2.25 gives fractionPart "25", then 0.25 * 60 / 100 = 0.15, then "15", so
					// the result is "2,15". The output always joins the parts with a comma,
					// whatever the culture.
					fractionPart = Convert.ToInt32(Math.Round(fractionAsDouble * 100.0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
				}
				else
				{
					wholePart = tall.ToString();
				}
			}

			if (erNegativ)
			{
				wholePart = "-" + wholePart;
			}
			return wholePart + "," + fractionPart;
		}

		public static string Konverter100Til60deler(double tall)
		{
			var result = ConvertDoubleToTimeString(tall);
			var hh = result[0];
			var mm = result[1];
			return hh + ":" + mm;
		}
        public static double ConvertDoubleMinToZero(double data)
		{
			var res = data;

			if (data == double.MinValue)
				res = 0;

			return res;
		}
		private static string[] ConvertDoubleToTimeString(double value)
		{
			var retVal = new string[2];
			bool erNegativ = false;
			string hh = "00";
			string mm = "00";

			// The sign is removed first so that the split and padding work on the absolute value.
			// It is put back on hh only, so -0.5 yields hh "-00", which callers must detect to
			// keep the sign.
			if (value < 0 && value != long.MinValue && value != double.MinValue)
			{
				value = value * -1;
				erNegativ = true;
			}
			// Zero, long.MinValue and double.MinValue all leave hh and mm at "00". Only a nonzero
			// real value is split.
			if (value != 0 && value != long.MinValue && value != double.MinValue)
			{
				value = Math.Round(value, 2);
				int length = value.ToString().Length;
				// The separator is looked up with the current culture's currency decimal
				// separator, while value.ToString() uses the number decimal separator. Where the
				// two differ, index stays -1 and the whole value lands in hh.
				int index = value.ToString().IndexOf(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, 0, length);
				if (index > 0)
				{
					hh = value.ToString().Substring(0, index).PadLeft(2, '0');
					mm = value.ToString().Substring(index + 1);

					// siden 'tall' parameteren her er representert i minutter og vi trenger å presentere den i timer, må vi ta først å 
					// gjøre om fra minutter til timer (dividere med 60), før vi kan gjøre resten av beregningen
					double mmAsDouble = Math.Round(double.Parse("0" + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + mm) * 60d / 100d, 2);
					// Rescales the fractional hundredths to minutes before padding. Example: 7.5
					// rounds to "7.5", so mm is "5", read as 0.5 * 60 / 100 = 0.3, then 30, giving
					// hh "07" and mm "30". A one-digit fraction is treated as tenths here, not as
					// a count of minutes.
					mm = Convert.ToInt32(Math.Round(mmAsDouble * 100.0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
				}
				else
				{
					hh = value.ToString().PadLeft(2, '0');
				}
			}

			if (erNegativ)
			{
				hh = "-" + hh;
			}

            retVal[0] = hh;
            retVal[1] = mm;

			return retVal;
		}

		/// <summary>
		/// Konverterer tid til en type som passer med DB
		/// </summary>
		/// <param name="tid"></param>
		/// <param name="separator"></param>
		/// <returns></returns>
		public static double KonverterTidString2Double100Deler(string tid, string separator = ":")
		{
            string hh;
            string mm;
			int length = tid.Length;
			int index = tid.IndexOf(separator, 0, length);
			if (index == -1)
			{
				mm = "0";
				hh = tid;
			}
			else
			{
				hh = tid.Substring(0, index);

				// The minutes text is placed after "0" and a decimal separator, then scaled by
				// 100/60 into hundredths of an hour. Example: "1:30" gives 0.30 / 60 * 100 = 0.5,
				// which is rounded, turned into "50" and parsed as 1.50. Minutes are therefore
				// read as a fraction, so "1:3" is treated like "1:30".
				double doubleMm = double.Parse("0" + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + tid.Substring(index + 1));
				var doubleValueBeforeRounding = doubleMm / 60d * 100d;
				var doubleValueRounded = Math.Round(doubleValueBeforeRounding, 2);
				// AwayFromZero keeps a value such as 0.125 going to 13 rather than banker's
				// rounding to 12.
				mm = Convert.ToInt32(Math.Round(doubleValueRounded * 100.0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
			}

			// Parsing depends on the current culture, and it uses the currency decimal separator.
			return double.Parse(hh + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + mm);
		}

		public static int KonverterTidString2IntMinutter(string tid, string separator)
		{
			int hh;
			int mm;
			int length = tid.Length;
			int index = tid.IndexOf(separator, 0, length);
			if (index == -1)
			{
				mm = 0;
				hh = int.Parse(tid);
			}
			else
			{
				hh = int.Parse(tid.Substring(0, index));
				mm = int.Parse(tid.Substring(index + 1));
			}

			// Example: "2:15" gives 2 * 60 + 15 = 135 minutes. A missing separator treats the
			// whole string as hours, and a negative hour is not combined with the sign of the
			// minutes.
			return (hh * 60) + mm;
		}

		/// <summary>
		/// Konverterer null verdier om til verdi
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static double Null2doubleZero(object data)
		{
			if (!(data is DBNull))
			{
				return Convert.ToDouble(data);
			}
			return 0;
		}

		public static int Null2intZero(object data)
		{
			if (!(data is DBNull))
			{
				// int.Parse rejects decimal text such as "3.0", and a null reference throws on
				// ToString.
				return int.Parse(data.ToString());
			}
			return 0;
		}

		/// <summary>
		/// Converterer til dato til en string
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static string ConvertToShortDateString(DateTime date)
		{
			string result;
			// Both minimum sentinels display as an empty string rather than a year-1 or 1753 date.
			if (date == DateTime.MinValue || date == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
			{
				result = string.Empty;
			}
			else
			{
				result = date.ToString(WebApplikasjonsInnstillinger.GetInstance().DatoFormat);
			}

			return result;
		}

		/// <summary>
		/// Konvert date til short date string using CurrentCulture
		/// Used for Report PDF Date time culture aware Functionality
		/// </summary>
		/// <param name="date">date to be converted DateTime</param>
		/// <returns>short date string</returns>
		public static string ConvertToShortDateCurrentCultureString(DateTime date)
		{
			return (date == DateTime.MinValue) || (date == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
					   ? string.Empty
					   : date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
		}

		/// <summary>
		/// Konverterer dato til en string
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static string ConvertToShortDateTimeString(DateTime date)
		{
			string result;
			if (date == DateTime.MinValue || date == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
			{
				result = string.Empty;
			}
			else
			{
				result = date.ToString(WebApplikasjonsInnstillinger.GetInstance().DatoFormat);
				result = result + " " + date.ToString(WebApplikasjonsInnstillinger.GetInstance().TidFormat);
			}

			return result;
		}

		/// <summary>
		/// Converterer DateTime til kun HH:mm
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public static string ConvertToShortTimeString(DateTime time)
		{
			// Only DateTime.MinValue is blanked. The WINTID minimum displays as "00:00".
			return (time == DateTime.MinValue) ? string.Empty : time.ToString("HH:mm");
		}

		public static double ConvertTimePartFromDateToNumberOfHoursIn100s(DateTime hours)
		{
			// ConvertToShortTimeString returns an empty string for DateTime.MinValue, and the
			// empty string then fails to parse here.
			return KonverterTidString2Double100Deler(ConvertToShortTimeString(hours), ":");
		}

		/// <summary>
		/// konvertererstring til nullable int
		/// Denne funksjonen kan være videreutviklet til også å benytte seg av ulike variable, eller variabel som ev kan settes i application/session
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		public static int? ConvertStringToNullableInt(string val)
		{
			int tempInt;
			return int.TryParse(val, out tempInt) ? new int?(tempInt) : null;
		}

		/// <summary>
		/// konverterer dataReaderColumn til nullable element
		/// </summary>
		/// <param name="dataReaderColumn"></param>
		/// <returns></returns>
		public static T? GetNullableField<T>(object dataReaderColumn) where T : struct
		{
			if (dataReaderColumn != DBNull.Value)
			{
				// A direct unbox, so the column's boxed type must match T exactly. An int column
				// read as long throws. A null reference also throws, because only DBNull maps to
				// null.
				return new T?((T)dataReaderColumn);
			}
			return null;
		}

		/// <summary>
		/// hvis det skal vises details skal tid være 2 sifrede
		/// </summary>
		/// <param name="viewDetails"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public static string ConvertTimeToReportResult(bool viewDetails, string result)
		{
			if (viewDetails)
			{
				// result must be "h:mm" text. Example: "1:30" becomes "1.50" or "1,50", depending
				// on the current culture.
				result = string.Format("{0:0.00}", KonverterTidString2Double100Deler(result, ":")); // format to 2 decimal places
			}

			return result;
		}

		/// <summary>
		/// hvis det skal vises details skal tid være 2 sifrede 
		/// </summary>
		/// <param name="viewDetails"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public static string ConvertDoubleToReportResult(bool viewDetails, double result)
		{
			return viewDetails ? string.Format("{0:0.00}", result) : Konverter100Til60deler(result); // format to 2 decimal places
		}

		/// <summary>
		/// Builds a display name from firstName, lastName and external id, optionally followed by position id and department name.
		/// </summary>
		/// <param name="firstName"></param>
		/// <param name="lastName"></param>
		/// <param name="externalEmployeeId"></param>
		/// <param name="usingPositionHistory"></param>
		/// <param name="positionId"></param>
		/// <param name="departmentName"></param>
		/// <returns></returns>
		public static string GetEmployeeDisplayName(string firstName, string lastName, long externalEmployeeId, bool usingPositionHistory, long? positionId = null, string departmentName = null)
		{
			// Example: "Hansen, Kari - 1234". Adding positionId 7 with history and department
			// "Lager" gives "Hansen, Kari - 1234 (7 - Lager)".
			var displayName = $"{lastName}, {firstName} - {externalEmployeeId}";

			// positionId is shown only when position history is in use.
			var positionIdPresent = usingPositionHistory && positionId != null;
			var departmentNamePresent = !string.IsNullOrEmpty(departmentName);

			if (departmentNamePresent || positionIdPresent)
			{
				var positionString = positionIdPresent ? positionId.ToString() : "";
				var departmentString = departmentNamePresent ? departmentName : "";
				var dashSeparator = departmentNamePresent && positionIdPresent ? " - " : "";
				var positionIdAndDepartmentNameString = " (" + positionString + dashSeparator + departmentString + ")";
				displayName += positionIdAndDepartmentNameString;
			}

			return displayName;
		}
		/// <summary>
		/// Returnerer et fornummer basert på parameterene 
		/// </summary>
		/// <param name="ssn"></param>
		/// <param name="country"></param>
		/// <returns></returns>
		public static string FormatSocialSecurityNumber(long ssn, string country)
		{
			var employeeSecurityNumberString = string.Empty;

			if (ssn != long.MinValue)
			{
				// Leading zeros lost when the number was stored as long are restored. The length
				// is 10 digits when country is "sverige" and 11 otherwise, and the comparison is
				// case-sensitive. The long.MinValue sentinel yields an empty string.
				var socialSecurityNumberLength = country == "sverige" ? 10 : 11;
				employeeSecurityNumberString = ssn.ToString().PadLeft(socialSecurityNumberLength, '0');
			}

			return employeeSecurityNumberString;
		}

		/// <summary>
		/// This method reads in an array and returns true if the numbers inside it are sequential.
		/// i.e Array of [1,2,3] returns true. 
		/// i.e Array of [3,2,1] returns false.
		/// </summary>
		/// <param name="numbers"></param>
		/// <returns></returns>
		public static bool NumbersInArrayAreSequential(int[] numbers)
		{

			//sjekker om hvert element i range er 1 lavere enn elementet i numbers før det 
			return Enumerable.Range(1, numbers.Length - 1)
			   .All(i => numbers[i] - 1 == numbers[i - 1]);
		}

		/// <summary>
		/// Sender inn en obligatorisk transaction
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="transactionHelper"></param>
		/// <param name="func"></param>
		/// <returns></returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static T TransactionWrapper<T>(ITransactionHelper transactionHelper, Func<ITransactionHelper, T> func)
		{
			// Ownership rule: only when the caller passed null does this wrapper own th, and only
			// then does it abort and finalize it. A transaction passed in is left for its owner to
			// end.
			var th = DataHelper.GetTransactionObject(transactionHelper);
			try
			{
				var result = func(th);
				return result;
			}
			catch
			{
				// Abort runs before rethrowing, and FinalizeTransaction still runs afterwards in
				// finally, so an owned transaction is finalized on both success and failure.
				if (transactionHelper == null)
					th.Abort();

				throw;
			}
			finally
			{
				if (transactionHelper == null)
					th.FinalizeTransaction();
			}
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static void TransactionWrapper(ITransactionHelper transactionHelper, Action<ITransactionHelper> action)
		{
			// The void overload reuses the generic wrapper with a dummy result, so the transaction
			// rules above apply to both overloads.
			DataHelper.TransactionWrapper(transactionHelper, th =>
			{
				action(th);
				return true;
			});
		}
	}
	#endregion
}
