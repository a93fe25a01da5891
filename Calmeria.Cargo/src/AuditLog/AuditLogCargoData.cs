/*
 * Carries one before/after pair of audit values as strings, plus a suffix that tells apart entries
 * under the same key and defaults to "_". AuditLogCargoDataRaw computes those strings from objects
 * each time they are read. With no list it uses a single before/after object pair. With a list of
 * keyed AuditLogDataObject values it builds a JSON object mapping each key to its value. Both
 * paths first pass each value through PrepareObjectForConversionToString, which turns
 * minimum-value placeholders into null and dates into audit strings, so a blank value drops out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.AuditLog
{
	public class AuditLogCargoData
	{
		/// <summary>
		/// Virtual so the raw subclass can compute the value on read instead of returning the
		/// stored string.
		/// </summary>
		public virtual string BeforeData { get; set; }
		public virtual string AfterData { get; set; }
		
        public string Suffix { get; set; }

		/// <summary>
		/// For subclasses only; Suffix is left for the subclass constructor to set.
		/// </summary>
		protected AuditLogCargoData() {
		}

		public AuditLogCargoData(string before, string after) : this(before, after, (string)null) {
		}

		/// <summary>
		/// Only the value after the event; the before value stays null.
		/// </summary>
		public AuditLogCargoData(string newValue) : this(null, newValue) {
		}

		/// <summary>
		/// A null suffix stays null and so becomes "_" in the next constructor; 4 becomes "4".
		/// </summary>
		public AuditLogCargoData(string before, string after, int? suffix) : this(before, after, suffix?.ToString()) {
		}

		public AuditLogCargoData(string before, string after, string suffix) {
            BeforeData = before;
            AfterData = after;
            // Null and empty suffixes both map to "_", so every instance ends up with a non-empty
            // suffix.
            Suffix = string.IsNullOrEmpty(suffix) ? AuditLogCargo.DataKeySuffixSeparator.ToString() : suffix;
        }

		public override string ToString() {
			return "before: " + BeforeData + ", after: " + AfterData;
		}
	}

	public class AuditLogCargoDataRaw : AuditLogCargoData
	{
		/// <summary>
		/// True when no keyed objects were added; FromObject relies on this to take the single
		/// before/after object path.
		/// </summary>
		public bool IsSingleProperty => _list == null || _list.Count == 0;

		public static readonly string[] SupportedTypesToSerialize = new[] {
			"Boolean",
			"Int16",
			"Int32",
			"Int64",
			"Double",
			"Char",
			"String",
			"DateTime",
			"Enum",
			"DateTime1900",
			"Decimal",
			"Byte",
			"SByte",
			"UInt16",
			"UInt32",
			"UInt64",
			"Single",
		};

		private readonly List<AuditLogDataObject> _list;

		/// <summary>
		/// Chains to the constructor that creates the list, so the list exists before the object is
		/// added.
		/// </summary>
		public AuditLogCargoDataRaw(AuditLogDataObject logDataObject, int? suffixId) : this(suffixId) {
			_list.Add(logDataObject);
		}

		public AuditLogCargoDataRaw(IEnumerable<AuditLogDataObject> data, int? suffixId) : this(suffixId) {
			_list.AddRange(data);
		}

		public AuditLogCargoDataRaw(int? suffixId = null)
		{
			var suffixString = suffixId?.ToString();
			// Same defaulting as the base class: a null suffix id gives "_".
			Suffix = string.IsNullOrEmpty(suffixString) ? AuditLogCargo.DataKeySuffixSeparator.ToString() : suffixString;
			_list = new List<AuditLogDataObject>();
		}

		public static AuditLogCargoDataRaw FromObject(object beforeDataObject, object afterDataObject)
		{
			// The list stays empty, so reads go through CreateValueFromObject.
			var cargoRaw = new AuditLogCargoDataRaw {BeforeDataObject = beforeDataObject, AfterDataObject = afterDataObject};
			return cargoRaw;
		}

		public void Add(AuditLogDataObject logDataObject)
		{
			if (_list == null)
				throw new InvalidOperationException("Adding more fields to be included in BeforeData / Afterdata requires initializing this class with the ctor(AuditLogDataKey, object, object)");
			_list.Add(logDataObject);
		}

		public object BeforeDataObject { get; set; }
		public object AfterDataObject { get; set; }

		public List<AuditLogDataObject>.Enumerator GetDataObjectList()
		{
			return _list.GetEnumerator();
		}

		public override string BeforeData {
			get => GetBeforeData();
			// The setter stores into the base property, but the getter always recomputes from the
			// objects, so reading does not return a value assigned here.
			set => base.BeforeData = value;
		}

		public override string AfterData {
			get => GetAfterData ();
			set => base.AfterData = value;
		}

		private string GetAfterData() {
			if (IsSingleProperty)
				return CreateValueFromObject(false);

			// we are not single property, a.k.a. combined data
			return CreateCompositeValueFromList(false);
		}

		private string GetBeforeData() {
			if (IsSingleProperty)
				return CreateValueFromObject(true);

			// we are not single property, a.k.a. combined data
			return CreateCompositeValueFromList(true);
		}

		/// <summary>
		/// Hack to support getting the value from the list of keys and values
		/// </summary>
		protected string CreateCompositeValueFromList(bool useBeforeData) {
			// Pairs each object's Key with its before or after value, depending on the flag.
			var dictReference = _list.Select(x => (x.Key, useBeforeData ? x.BeforeObjectData : x.AfterObjectData));

			dynamic dictResult = new System.Dynamic.ExpandoObject();
			IDictionary<string, object> dictResultDict = dictResult;
			// A value that preparation turns into null is skipped, so its key is absent from the
			// JSON.
			foreach (var (auditKey, value) in dictReference) {
				var convertedObject = PrepareObjectForConversionToString(value);
				if (convertedObject == null)
					continue;

				// The key's ToString becomes the property name; adding the same key twice throws
				// ArgumentException from the dictionary.
				dictResultDict.Add(auditKey.ToString(), convertedObject);
			}
			// StringEnumConverter writes enum values by name. For example, key A with value 5 and
			// key B with Int32.MinValue give {"A":5}.
			var res = JsonConvert.SerializeObject(dictResult, new JsonSerializerSettings {
				NullValueHandling = NullValueHandling.Ignore,
				Converters = new List<JsonConverter> {
					new StringEnumConverter()
				}
			});

			// When every value was dropped the result is null rather than "{}", matching the
			// single-object path.
			return res != "{}" ? res : null;
		}

		protected string CreateValueFromObject(bool useBeforeData) {
			var obj = PrepareObjectForConversionToString(useBeforeData ? BeforeDataObject : AfterDataObject);

			if (obj == null)
				return null;

			// Values that are not dates use their default ToString formatting.
			return obj.ToString();
		}

		private static object PrepareObjectForConversionToString(object o) {
			if (o == null)
				return null;

			var t = o.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof (Nullable<>)) {
				// for å kunne bruke t.Name under, kontrollerer vi og fikser først nullable her
				t = t.GetGenericArguments()[0];
			}

			// Matches on the simple type name, and types not listed pass through unchanged. Int16,
			// Int32, Int64 and Decimal at their MinValue become null.
			switch (t.Name) {
					case "Int16":
						if ((Int16) o == Int16.MinValue)
							o = null;
						break;
					case "Int32":
						if ((Int32) o == Int32.MinValue)
							o = null;
						break;
					case "Int64":
						if ((Int64) o == Int64.MinValue)
							o = null;
						break;
					case "Decimal":
						if ((Decimal) o == Decimal.MinValue)
							o = null;
						break;
					case "Double":
						// A double within tolerance of Double.MinValue or of
						// -9223372036854775808.0 counts as empty.
						if (Double.MinValue.IsEqualToWithinTolerance((Double) o) || ((Double) o).IsEqualToWithinTolerance(-9223372036854775808.0))
							o = null;
						break;
					case "DateTime":
						// A date equal to the PublicConstants placeholder becomes null; any other
						// date becomes its ToAuditString text.
						if (PublicConstants.DATETIME_MINVALUE_FOR_WINTID() == (DateTime) o)
							o = null;
						else
							o = ((DateTime) o).ToAuditString();
						break;
					case "DateTime1900":
						// The same rule as DateTime, applied to the wrapped DateTime value.
						if (PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900() == ((DateTime1900) o).DateTime)
							o = null;
						else
							o = ((DateTime1900) o).DateTime.ToAuditString();
						break;
			}

			return o;
		}
	}
}
