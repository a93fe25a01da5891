/*
 * Indexes firm cargos by firm number for lookup through the indexer; a duplicate number in the
 * input throws during construction, and an unknown number throws on lookup.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class FirmList
    {
        
        public Dictionary<int, FirmaCargo> FirmsList { get; } = new Dictionary<int, FirmaCargo>();

        private FirmList()
        {
        }

        public FirmList(IEnumerable<FirmaCargo> firms)
        {
            foreach (var firm in firms)
            {
                FirmsList.Add(firm.FirmaNr, firm);
            }
        }

        public FirmaCargo this[int firmNr]
        {
            get => FirmsList[firmNr];
        }
    }
}
