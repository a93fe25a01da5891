/*
 * Writes any object as indented text by recursion over one shared StringBuilder. Scalar values go
 * out through the invariant culture, enumerables as a type name with bracketed items, and other
 * objects as a type name with their readable public properties, each level indented two more
 * spaces.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Calmeria.Service
{
    /// <summary>
    /// Text of any object for the log: a value as it is, a list item by item, and any other object
    /// as its type with the values of its public properties.
    /// </summary>
    public static class AnyToString
    {
        public static string GetStringRepresentation2(object value)
        {
            var text = new StringBuilder();
            Append(text, value, 0);
            return text.ToString();
        }

        private static void Append(StringBuilder text, object value, int depth)
        {
            if (value == null)
            {
                text.Append("null");
                return;
            }
            var type = value.GetType();
            // Strings are tested here before the IEnumerable branch, since a string would
            // otherwise be listed character by character.
            if (value is string || value is DateTime || type.IsPrimitive || type.IsEnum || value is decimal || value is Guid)
            {
                text.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            // Child lines get this indent plus two spaces, so depth 0 children start at two spaces
            // and depth 1 children at four.
            var indent = new string(' ', 2 * depth);
            if (value is IEnumerable items)
            {
                text.Append(type.Name).Append(" [");
                foreach (var item in items)
                {
                    text.AppendLine().Append(indent).Append("  ");
                    Append(text, item, depth + 1);
                }
                text.Append(']');
                return;
            }
            text.Append(type.Name).Append(" {");
            // Indexers are skipped because GetValue with no index arguments cannot read them.
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                object propertyValue;
                try
                {
                    propertyValue = property.GetValue(value);
                }
                catch (TargetInvocationException e)
                {
                    // A getter that throws is shown as its inner exception's message, so the
                    // remaining properties are still written; with no inner exception the value
                    // prints as null.
                    propertyValue = e.InnerException?.Message;
                }
                text.AppendLine().Append(indent).Append("  ").Append(property.Name).Append(" = ");
                // Nested objects are written one level deep; deeper ones by their type name.
                if (depth == 0 || propertyValue == null || propertyValue is string || propertyValue.GetType().IsValueType)
                    Append(text, propertyValue, depth + 1);
                else
                    text.Append(propertyValue.GetType().Name);
            }
            text.Append(" }");
        }
    }
}
