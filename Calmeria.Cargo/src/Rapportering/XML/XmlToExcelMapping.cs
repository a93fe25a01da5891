/*
 * Configuration types for writing report XML into a ClosedXML worksheet. XMLTarget nodes form a
 * tree that names XML nodes by path and says whether each adds a row or cells, recurs, and which
 * style and cell formats apply. DefaultXMLTargets supplies bold header lines, a bold data header
 * from the first table row and recurring rows from the rest. XmlToExcelOptions ties a sheet name
 * and root target to styles and fit settings. XMLExcelPackage carries the running state of a
 * write: worksheet, active row, cell index, row count, options and base node.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ClosedXML.Excel;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Rapportering.XML
{
    public class DefaultXMLTargets
    {
        /// <summary>
        /// These properties are expression-bodied, so each read builds a fresh target. Changing one
        /// returned target never affects another read.
        /// </summary>
        public static XMLTarget DefaultXMLTargetBoldHeader => GetDefaultXMLHeaderTargetForName("header");
        public static XMLTarget DefaultXMLTargetBoldGenerated => GetDefaultXMLHeaderTargetForName("generert");
        public static XMLTarget DefaultXMLTargetBoldPeriod => GetDefaultXMLHeaderTargetForName("periode");
        private static XMLTarget GetDefaultXMLHeaderTargetForName(string nodeName)
        {
            return new XMLTarget { AddRow = true, AddCells = true, NodeName = nodeName, Style = new XMLStyleOption { Bold = true } };
        }
        /// <summary>
        /// Must stay declared above the two targets that use it. Static field initializers run in
        /// text order, so moving it down would put null into their Nodes. Both targets hold this
        /// same mutable instance, so editing its properties changes both.
        /// </summary>
        public static readonly XMLTarget DefaultXMLTargetCell = new XMLTarget {AddCells = true, NodeName = "Columns/verdi"};
        public static readonly XMLTarget DefaultXMLTargetDataHeader = new XMLTarget
        {
            AddRow = true, NodeName = "Tabell/Row[1]", Style = new XMLStyleOption { Bold = true }, Nodes = new List<XMLTarget>{
                DefaultXMLTargetCell
            }
        };
        public static readonly XMLTarget DefaultXMLTargetRow = new XMLTarget
        {
            AddRow = true, NodeName = "Tabell/Row[position()>1]", Recurring = true, Nodes = new List<XMLTarget>
           {
                DefaultXMLTargetCell
           }
        };
    }

    [Serializable]
    public class XmlToExcelOptions
    {
        public string SheetName { get; set; }
        public XMLTarget Target { get; set; }
        public List<XMLStyleOption> Styles { get; set; }
        public bool FitColumnsOnPage { get; set; }
        public bool FitAllColumnsToContents { get; set; }

    }

    [Serializable]
    public class XMLCellRange
    {
        /// <summary>
        /// With no end, the range covers a single column: new XMLCellRange(3) spans 3 to 3.
        /// </summary>
        public XMLCellRange(int start, int? end = null)
        {
            StartColumn = start;
            EndColumn = end ?? start;
        }

        public int StartColumn { get; set; }
        public int EndColumn { get; set; }

        public bool FallsIntoRange(int value)
        {
            // Inclusive at both ends: a 2–4 range accepts 2, 3 and 4 and rejects 5. If EndColumn
            // is set below StartColumn, no value falls in the range.
            return value >= StartColumn && value <= EndColumn;
        }
    }
    [Serializable]
    public class XMLCellFormatInfo
    {
        public XMLCellRange CellRange { get; set; }
        public bool IsDecimal { get; set; }
        public string NumberFormat { get; set; }
        public bool Forced { get; set; }
    }


    [Serializable]
    public class XMLStyleOption
    {

        public double? FontSize { get; set; }
        public int? TargetColumnNr { get; set; }
        public bool AdjustColumnToContents { get; set; }
        public double? ColumnWidth { get; set; }
        public bool Bold { get; set; }
        public bool Underline { get; set; }
        public bool PageBreak { get; set; }
        public int? NrOfRowsToAddAfter { get; set; }
        public int? NrOfRowsToAddBefore { get; set; }
        public bool AddRowAfterIfTargetFound { get; set; }
    }
    
    [Serializable]
    public class XMLTarget
    {
        public string NodeName { get; set; }
        public bool UseAbsolutePath { get; set; }
        public bool AddRow { get; set; }
        public bool AddCells { get; set; }
        public int? ColSpan { get; set; }
        public int? ColSpacing { get; set; }
        public bool Recurring { get; set; }
        public List<XMLTarget> Nodes { get; set; }
        public XMLStyleOption Style { get; set; }
        public List<XMLCellFormatInfo> CellFormatInfo { get; set; }
    }

    [Serializable]
    public class XMLExcelPackage
    {
        public IXLRow ActiveRow { get; set; }
        public int ActiveRowCellIndex { get; set; }
        public RapportTypeEnum ReportType { get; set; }
        public IXLWorksheet Worksheet { get; set; }
        public int RowCount { get; set; }
        public XmlToExcelOptions Options { get; set; }
        public XmlNode BaseNode { get; set; }
    }
}
