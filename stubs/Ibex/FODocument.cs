// Stand-in for the Ibex PDF renderer (assembly ibex11, namespaces xslfo and xmlpdf.licensing), which no registry
// serves. Written from this code's callers (RapportGenerator.Convert2Pdf): FODocument turns the report XML through
// its XSLT into XSL-FO and writes a plain PDF holding the document's text; it lays out no FO formatting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace xslfo
{
    /// <summary>
    /// Runs the XML through the stylesheet when one is given, gathers the text of the resulting
    /// XSL-FO tree into lines with TextCollector, wraps and cuts those lines into pages with
    /// Paginate, and hands the pages to PdfWriter, which builds every PDF object in memory before
    /// writing header, body and cross-reference table. setBaseURI_XML must come before generate,
    /// which reads the base address once, when it opens the XML reader. In each page sequence the
    /// static content of regions whose flow-name ends in "before" is placed ahead of the flow and
    /// the other static content after it, so headers and footers appear once per sequence instead
    /// of on every page as an XSL-FO renderer repeats them.
    /// </summary>
    public class FODocument
    {
        private const string FoNamespace = "http://www.w3.org/1999/XSL/Format";
        /// <summary>
        /// Lines are wrapped by character count, not by the measured glyph widths an XSL-FO
        /// renderer breaks lines by, so a line of wide letters can run past the right margin.
        /// </summary>
        private const int CharactersPerLine = 95;
        private const int LinesPerPage = 60;
        private const char PageBreak = '\f';

        private string _baseUriXml;

        /// <summary>The base address relative references in the XML input are resolved against.</summary>
        public void setBaseURI_XML(string baseUri)
        {
            _baseUriXml = baseUri;
        }

        /// <summary>
        /// Transforms <paramref name="xml"/> with the stylesheet <paramref name="xslt"/> (none: the XML is already
        /// XSL-FO) and writes the text of the resulting FO document to <paramref name="pdf"/> as a PDF: A4 pages of
        /// Helvetica 10 pt lines, a new page for each page sequence and each page break. The streams stay open.
        /// </summary>
        public void generate(Stream xml, Stream xslt, Stream pdf)
        {
            var fo = new XmlDocument();
            var xmlBase = string.IsNullOrEmpty(_baseUriXml) ? (xml as FileStream)?.Name : BaseAddress(_baseUriXml);
            using (var input = XmlReader.Create(xml, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }, xmlBase))
            {
                if (xslt == null)
                {
                    fo.Load(input);
                }
                else
                {
                    var transform = new XslCompiledTransform();
                    using (var stylesheet = XmlReader.Create(xslt, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }, (xslt as FileStream)?.Name))
                    {
                        transform.Load(stylesheet, new XsltSettings(true, true), new XmlUrlResolver());
                    }
                    var output = new StringBuilder();
                    using (var writer = XmlWriter.Create(output, transform.OutputSettings))
                    {
                        transform.Transform(input, null, writer, new XmlUrlResolver());
                    }
                    fo.LoadXml(output.ToString());
                }
            }
            var text = new TextCollector();
            foreach (var sequence in Elements(fo.DocumentElement, "page-sequence"))
            {
                text.NewPage();
                var statics = Elements(sequence, "static-content").ToList();
                foreach (var header in statics.Where(IsBefore)) text.Collect(header);
                foreach (var flow in Elements(sequence, "flow")) text.Collect(flow);
                foreach (var other in statics.Where(s => !IsBefore(s))) text.Collect(other);
            }
            if (fo.DocumentElement != null && fo.DocumentElement.NamespaceURI != FoNamespace) text.Collect(fo.DocumentElement);
            PdfWriter.Write(Paginate(text.Lines()), pdf);
        }

        private static string BaseAddress(string path)
        {
            var full = Path.GetFullPath(path);
            return new Uri(full.EndsWith(Path.DirectorySeparatorChar.ToString()) ? full : full + Path.DirectorySeparatorChar).AbsoluteUri;
        }

        private static IEnumerable<XmlElement> Elements(XmlNode parent, string localName)
        {
            return parent == null
                ? Enumerable.Empty<XmlElement>()
                : parent.ChildNodes.OfType<XmlElement>().Where(e => e.NamespaceURI == FoNamespace && e.LocalName == localName);
        }

        private static bool IsBefore(XmlElement staticContent)
        {
            return staticContent.GetAttribute("flow-name").EndsWith("before", StringComparison.Ordinal);
        }

        /// <summary>Wraps the lines at word boundaries and cuts them into pages.</summary>
        private static List<List<string>> Paginate(IEnumerable<string> lines)
        {
            var pages = new List<List<string>> { new List<string>() };
            foreach (var line in lines)
            {
                if (line.Length == 1 && line[0] == PageBreak)
                {
                    if (pages[pages.Count - 1].Count > 0) pages.Add(new List<string>());
                    continue;
                }
                foreach (var part in Wrap(line))
                {
                    if (pages[pages.Count - 1].Count == LinesPerPage) pages.Add(new List<string>());
                    pages[pages.Count - 1].Add(part);
                }
            }
            return pages;
        }

        private static IEnumerable<string> Wrap(string line)
        {
            while (line.Length > CharactersPerLine)
            {
                var cut = line.LastIndexOf(' ', CharactersPerLine);
                if (cut <= 0) cut = CharactersPerLine;
                yield return line.Substring(0, cut).TrimEnd();
                line = line.Substring(cut).TrimStart();
            }
            yield return line;
        }

        /// <summary>Gathers the text of FO elements as lines: a block or table row ends a line, the cells of a row are spaced apart on it.</summary>
        private sealed class TextCollector
        {
            private static readonly HashSet<string> LineElements = new HashSet<string>
            {
                "block", "block-container", "table-row", "table-header", "table-footer", "list-item", "table-caption"
            };

            /// <summary>
            /// Page numbers and footnote bodies are dropped, where an XSL-FO renderer prints them.
            /// The page masters are skipped too, so their page size and margins play no part.
            /// </summary>
            private static readonly HashSet<string> Skipped = new HashSet<string>
            {
                "layout-master-set", "declarations", "marker", "page-number", "page-number-citation", "page-number-citation-last", "footnote-body"
            };

            private readonly List<string> _lines = new List<string>();
            private readonly StringBuilder _line = new StringBuilder();
            private int _rowDepth;

            internal IEnumerable<string> Lines()
            {
                EndLine();
                return _lines;
            }

            internal void NewPage()
            {
                EndLine();
                _lines.Add(PageBreak.ToString());
            }

            internal void Collect(XmlNode node)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child is XmlText || child is XmlCDataSection || child is XmlSignificantWhitespace || child is XmlWhitespace)
                    {
                        Append(child.Value);
                        continue;
                    }
                    var element = child as XmlElement;
                    if (element == null) continue;
                    var isFo = element.NamespaceURI == FoNamespace;
                    if (isFo && Skipped.Contains(element.LocalName)) continue;
                    var isRow = isFo && element.LocalName == "table-row";
                    // Within a table row the blocks of its cells stay on the row's line.
                    var isLine = isFo && LineElements.Contains(element.LocalName) && (_rowDepth == 0 || isRow);
                    if (isLine) EndLine();
                    if (isFo && IsPageBreak(element.GetAttribute("break-before"))) NewPage();
                    if (isRow) _rowDepth++;
                    Collect(element);
                    if (isRow) _rowDepth--;
                    if (isFo && (element.LocalName == "table-cell" || element.LocalName == "list-item-label" || element.LocalName == "leader")) Separate();
                    if (isLine) EndLine();
                    if (isFo && IsPageBreak(element.GetAttribute("break-after"))) NewPage();
                }
            }

            private static bool IsPageBreak(string value)
            {
                return value == "page" || value == "odd-page" || value == "even-page";
            }

            private void Append(string text)
            {
                foreach (var c in text)
                {
                    if (char.IsWhiteSpace(c))
                    {
                        if (_line.Length > 0 && _line[_line.Length - 1] != ' ') _line.Append(' ');
                    }
                    else
                    {
                        _line.Append(c);
                    }
                }
            }

            /// <summary>Puts three spaces after the text so far, to set cells and labels apart.</summary>
            private void Separate()
            {
                var text = _line.ToString().TrimEnd();
                _line.Clear().Append(text);
                if (text.Length > 0) _line.Append("   ");
            }

            private void EndLine()
            {
                var text = _line.ToString().Trim();
                _line.Clear();
                if (text.Length > 0) _lines.Add(text);
            }
        }

        /// <summary>Writes pages of text lines as a PDF 1.4 file with the standard Helvetica font in WinAnsi encoding.</summary>
        private static class PdfWriter
        {
            /// <summary>
            /// Every page is A4 with the same margin, font and leading whatever the page masters
            /// and block properties ask for, unlike an XSL-FO renderer, which takes page size and
            /// fonts from the FO.
            /// </summary>
            private const int PageWidth = 595;
            private const int PageHeight = 842;
            private const int Margin = 50;
            private const int FontSize = 10;
            private const int Leading = 12;

            internal static void Write(List<List<string>> pages, Stream output)
            {
                var body = new MemoryStream();
                var offsets = new List<long>();
                var pageCount = pages.Count;
                // Objects: 1 catalog, 2 page tree, 3 font, then per page its page object and its content stream.
                Object(body, offsets, "<< /Type /Catalog /Pages 2 0 R >>");
                var kids = string.Join(" ", Enumerable.Range(0, pageCount).Select(i => (4 + 2 * i) + " 0 R"));
                Object(body, offsets, "<< /Type /Pages /Kids [" + kids + "] /Count " + pageCount + " >>");
                Object(body, offsets, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
                for (var i = 0; i < pageCount; i++)
                {
                    Object(body, offsets, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + PageWidth + " " + PageHeight + "] "
                        + "/Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                    var content = Content(pages[i]);
                    offsets.Add(body.Position);
                    Bytes(body, (offsets.Count) + " 0 obj\n<< /Length " + content.Length + " >>\nstream\n");
                    body.Write(content, 0, content.Length);
                    Bytes(body, "\nendstream\nendobj\n");
                }
                var header = Latin1("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
                var xref = new StringBuilder();
                xref.Append("xref\n0 ").Append(offsets.Count + 1).Append("\n0000000000 65535 f \n");
                foreach (var offset in offsets) xref.Append((offset + header.Length).ToString("0000000000", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                xref.Append("trailer\n<< /Size ").Append(offsets.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n")
                    .Append(header.Length + body.Length).Append("\n%%EOF\n");
                output.Write(header, 0, header.Length);
                body.WriteTo(output);
                var tail = Latin1(xref.ToString());
                output.Write(tail, 0, tail.Length);
                output.Flush();
            }

            private static byte[] Content(List<string> lines)
            {
                var content = new MemoryStream();
                Bytes(content, "BT\n/F1 " + FontSize + " Tf\n" + Leading + " TL\n" + Margin + " " + (PageHeight - Margin - FontSize) + " Td\n");
                foreach (var line in lines)
                {
                    Bytes(content, "(");
                    var encoded = WinAnsi(line);
                    content.Write(encoded, 0, encoded.Length);
                    Bytes(content, ") Tj T*\n");
                }
                Bytes(content, "ET");
                return content.ToArray();
            }

            private static void Object(MemoryStream body, List<long> offsets, string dictionary)
            {
                offsets.Add(body.Position);
                Bytes(body, offsets.Count + " 0 obj\n" + dictionary + "\nendobj\n");
            }

            private static void Bytes(Stream stream, string text)
            {
                var bytes = Latin1(text);
                stream.Write(bytes, 0, bytes.Length);
            }

            private static byte[] Latin1(string text)
            {
                return text.Select(c => (byte)c).ToArray();
            }

            private static readonly Dictionary<char, byte> WinAnsiHigh = new Dictionary<char, byte>
            {
                { '\u20ac', 0x80 }, { '\u201a', 0x82 }, { '\u0192', 0x83 }, { '\u201e', 0x84 }, { '\u2026', 0x85 }, { '\u2020', 0x86 },
                { '\u2021', 0x87 }, { '\u02c6', 0x88 }, { '\u2030', 0x89 }, { '\u0160', 0x8a }, { '\u2039', 0x8b }, { '\u0152', 0x8c },
                { '\u017d', 0x8e }, { '\u2018', 0x91 }, { '\u2019', 0x92 }, { '\u201c', 0x93 }, { '\u201d', 0x94 }, { '\u2022', 0x95 },
                { '\u2013', 0x96 }, { '\u2014', 0x97 }, { '\u02dc', 0x98 }, { '\u2122', 0x99 }, { '\u0161', 0x9a }, { '\u203a', 0x9b },
                { '\u0153', 0x9c }, { '\u017e', 0x9e }, { '\u0178', 0x9f }
            };

            /// <summary>The text as a PDF string body in WinAnsi bytes: \ ( ) escaped, characters outside WinAnsi as '?'.</summary>
            private static byte[] WinAnsi(string text)
            {
                var bytes = new List<byte>();
                foreach (var c in text)
                {
                    byte b;
                    if (c == '\\' || c == '(' || c == ')')
                    {
                        bytes.Add((byte)'\\');
                        b = (byte)c;
                    }
                    else if ((c >= 0x20 && c < 0x7f) || (c >= 0xa0 && c <= 0xff)) b = (byte)c;
                    else if (!WinAnsiHigh.TryGetValue(c, out b)) b = (byte)'?';
                    bytes.Add(b);
                }
                return bytes.ToArray();
            }
        }
    }
}
