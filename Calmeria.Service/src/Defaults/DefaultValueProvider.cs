/*
 * Loads one set of default values through an import pipeline. The parser reads the input, the
 * value setter takes the parser's header, and the first data row is turned into a typed object and
 * then into the strongly typed entry. Every stage catches its own exception, logs it, records it
 * in Error and returns default, so callers check HasErrors instead of catching.
 */
using System;
using System.Dynamic;
using System.Linq;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Service.Integration.Import;
using Calmeria.Service.Integration.Import.Employee;

namespace Calmeria.Service.Defaults
{
	public class DefaultValueProvider<TDefaultValueEntry> : AbstractService where TDefaultValueEntry : ImportEntry
	{
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(DefaultValueProvider<TDefaultValueEntry>));
		private readonly IParser _parser;
		private readonly ImportBase<TDefaultValueEntry> _valueSetter;

		public DefaultValueProvider(IParser parser, ImportBase<TDefaultValueEntry> valueSetter)
		{
			Log.TraceEntry(parser, valueSetter);
			_parser = parser;
			_valueSetter = valueSetter;
			Log.TraceExit();
		}

		public TDefaultValueEntry Defaults { get; private set; }

		/// <summary>
		/// Error is never cleared by PopulateDefaults, so once a stage has failed, HasErrors stays
		/// true on this instance.
		/// </summary>
		public bool HasErrors { get { return (Error != null); } }
		public Exception Error;

		public TDefaultValueEntry PopulateDefaults()
		{
			try
			{
				_parser.Parse();
			}
			catch (Exception e)
			{
				Log.Error("Error parsing default values", e);
				Error = e;
				return default(TDefaultValueEntry);
			}

			try
			{
				_valueSetter.SetHeader(_parser.Header);
			}
			catch (Exception e)
			{
				Log.Error("Error setting header", e);
				Error = e;
				return default(TDefaultValueEntry);
			}

			ImportEntry importDefault;
			ExpandoObject typedData;
			try
			{
				// Only the first parsed row is used; if there are no rows, First throws and this
				// becomes the recorded error.
				typedData = _valueSetter.ConvertTextToTyped(_parser.Data.First());
			}
			catch (Exception e)
			{
				Log.Error("Error converting text to typed", e);
				Error = e;
				return default(TDefaultValueEntry);
			}
			importDefault = new ImportEntry { Data = typedData };

			TDefaultValueEntry strongDefault;
			try
			{
				strongDefault = _valueSetter.ConvertToCargo(importDefault);
			}
			catch (Exception e)
			{
				Log.Error("Error converting text to typed", e);
				Error = e;
				return default(TDefaultValueEntry);
			}

			// Defaults is assigned only after every stage succeeds, so after a failure it keeps
			// its earlier value, which is null on a first call.
			Defaults = strongDefault;
			return strongDefault;
		}
	}
}
