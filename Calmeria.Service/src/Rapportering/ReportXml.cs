using System;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Resources;
using SupportLibrary.Data;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// The frame of a report document as the report stylesheets read it: header, generated date
    /// and a table whose first, bold row holds the column headings.
    /// </summary>
    internal static class ReportXml
    {
        /// <summary>
        /// Adds header, generated date and the table with its heading row to a document whose
        /// root is Rapport, and returns the table, to which the rows are appended.
        /// </summary>
        internal static XmlNode AddTable(XmlDocument document, params string[] headings)
        {
            var tabell = document.CreateNode(XmlNodeType.Element, "Tabell", "");
            document.DocumentElement.InsertBefore(tabell, document.DocumentElement.FirstChild);
            var generated = document.CreateElement("generert");
            generated.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
            document.DocumentElement.InsertBefore(generated, document.DocumentElement.FirstChild);
            document.DocumentElement.InsertBefore(document.CreateElement("header"), document.DocumentElement.FirstChild);

            var headingRow = document.CreateNode(XmlNodeType.Element, "Row", "");
            var bold = document.CreateAttribute("bold");
            bold.Value = "1";
            headingRow.Attributes.Append(bold);
            tabell.AppendChild(headingRow);
            foreach (var heading in headings)
            {
                var columns = document.CreateNode(XmlNodeType.Element, "Columns", "");
                var value = document.CreateElement("verdi");
                value.InnerText = heading;
                columns.AppendChild(value);
                headingRow.AppendChild(columns);
            }
            return tabell;
        }
    }
}
