/*
 * Holds a radio group's selected value, label and option map. The initializer's empty dictionary
 * is replaced by the constructor argument, so Options is null if null is passed.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Enhet
{
    public class RadioButtonCargo
    {
        public RadioButtonCargo(string value, string label, Dictionary<string, string> options)
        {
            Value = value;
            Label = label;
            Options = options;
        }

        public string Value { get; set; }
        public string Label { get; set; }
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
    }
}
