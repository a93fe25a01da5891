/*
 * Serializable holder for five string arrays, Pfield1List to Pfield5List, plus an
 * AllPfieldsSelected flag. The arrays stay null until set.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable]
    public class SelectedPfields
    {
        public string[] Pfield1List { get; set; }
        public string[] Pfield2List { get; set; }
        public string[] Pfield3List { get; set; }
        public string[] Pfield4List { get; set; }
        public string[] Pfield5List { get; set; }

        public bool AllPfieldsSelected { get; set; }

    }
}
