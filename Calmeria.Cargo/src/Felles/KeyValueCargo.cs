using System;
using System.Collections.Generic;
using System.Text;

namespace Calmeria.Cargo.Felles
{
	[Serializable]
	public class KeyValueCargo<TKey, TValue>
	{
		public KeyValueCargo(TKey key, TValue value)
		{
			Key = key;
			Value = value;
		}

		/// <summary>
		/// Parameterless constructor for serializers and object initializers.
		/// </summary>
		public KeyValueCargo()
		{
			
		}

		public TKey Key { get; set; }

		public TValue Value { get; set; }

		public override bool Equals(object obj)
		{
			// A subclass instance can equal a base instance, because only the cast is checked, not
			// the exact type.
			var keyValueCargo = obj as KeyValueCargo<TKey, TValue>;
			if (keyValueCargo != null)
			{
				return EqualityComparer<TKey>.Default.Equals(keyValueCargo.Key, Key) && EqualityComparer<TValue>.Default.Equals(keyValueCargo.Value, Value);
			}
			return false;
		}

        //Lager samme Hashcode som resharper gjør i Equals funksjonen.
		public override int GetHashCode()
		{
		    // Multiplying by the odd prime 397 before XOR keeps swapped key/value pairs from
		    // usually hashing alike. Null members hash to 0.
		    return (EqualityComparer<TKey>.Default.GetHashCode(Key)*397) ^
		           EqualityComparer<TValue>.Default.GetHashCode(Value);
		}

	    public override string ToString()
	    {
	        var sb = new StringBuilder();
	        sb.Append('[');
	        // Default members are left blank, for example key 0 with value "a" prints "[, a]".
	        if (!Equals(Key, default(TKey)))sb.Append(Key);
	        sb.Append(", ");
	        if (!Equals(Value, default(TValue))) sb.Append(Value);
            sb.Append(']');
	        return sb.ToString();
	    }
	}

    /// <summary>
    /// Non-generic companion so the type arguments are inferred from the arguments.
    /// </summary>
    public static class KeyValueCargo
    {
        /// <summary>
        /// Create a new KeyValueCargo with the use of a method to make it a little more fluent to create new objects on the fly.
        /// </summary>
        public static KeyValueCargo<TKey, TValue> New<TKey, TValue>(TKey key, TValue value)
        {
            return new KeyValueCargo<TKey, TValue>(key, value);
        }
    }
}
