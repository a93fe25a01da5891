/*
 * Exposes a fixed pair of text encodings, UTF-8 and ISO-8859-1, by enumeration, by index and by
 * name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calmeria.Cargo.Integration.Export
{
    [Serializable]
    public class ExportEncodings : IEnumerable<Encoding>
    {
        /// <summary>
        /// This list is static, so every instance shares it. The list order fixes the indexes, 0
        /// for UTF-8 and 1 for ISO-8859-1, and any other index throws ArgumentOutOfRangeException.
        /// </summary>
        private static readonly List<Encoding> SupportedEncodings = new List<Encoding>()
        {
            Encoding.UTF8,
            Encoding.GetEncoding("iso-8859-1"),
        };

        public IEnumerator<Encoding> GetEnumerator()
        {
            return SupportedEncodings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return SupportedEncodings.GetEnumerator();
        }


        public Encoding this[int index] => SupportedEncodings[index];


        public IEnumerable<string> EncodingNames()
        {
            return SupportedEncodings.Select(t => t.BodyName);
        }
    }
}
