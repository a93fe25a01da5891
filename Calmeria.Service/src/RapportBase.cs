/*
 * Turns report data into a fixed XML layout: a Rapport root holding periode, generert and header
 * texts, then a Tabell of Row elements, each holding Columns elements that wrap one verdi value.
 * Columns and rows carry numeric="1" and bold="1" attributes as layout hints. GenererRapportXML
 * reads /NewDataSet/Table rows under the column lists in FormatParameters, blanking repeated group
 * values and adding subtotal, total and grand-total rows. GenerereResultatXmlXAntallKategorier
 * builds a per-employee, per-category balance table with optional department totals. The remaining
 * protected helpers let subclasses build rows of the same shape, and SettSpraakkode sets the
 * thread's UI culture from Spraakkode.
 */
using Cargo = Calmeria.Cargo;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;

namespace Calmeria.Service
{
	/// <summary>
	/// Klasse som skal ha til felles funksjonalitet for å hente data, og skrive rapport
	/// </summary>
	[Serializable]
	public abstract class RapportBase
	{
		/// <summary>
		/// Static and shared by every report instance; used only for entry, exit and catch tracing.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(RapportBase));

		/// <summary>
		/// FormatParameters struct
		/// </summary>
		protected struct FormatParameters
		{
			/// <summary>
			/// Null until set; the getters below turn null into an empty array or string, so a
			/// default-constructed struct can be used without null checks.
			/// </summary>
			private string[] _kolonner;
			private string[] _gruppeKolonner;
			private string[] _datoKolonner;
			private string[] _numeriskeKolonner;
			private string _totalKolonne;
			private string _subTotalColumn;

			/// <summary>
			/// Kolonner
			/// </summary>
			public string[] Kolonner
			{
				// Kolonner fixes the count and order of output columns; every per-column array in
				// GenererRapportXML is sized and indexed by it.
				get => _kolonner ?? (new string[0]);
				set => _kolonner = value;
			}

			/// <summary>
			/// GruppeKolonner
			/// </summary>
			public string[] GruppeKolonner
			{
				get => _gruppeKolonner ?? (new string[0]);
				set => _gruppeKolonner = value;
			}

			/// <summary>
			/// DatoKolonner
			/// </summary>
			public string[] DatoKolonner
			{
				get => _datoKolonner ?? (new string[0]);
				set => _datoKolonner = value;
			}

			/// <summary>
			/// NumeriskeKolonner
			/// </summary>
			public string[] NumeriskeKolonner
			{
				get => _numeriskeKolonner ?? (new string[0]);
				set => _numeriskeKolonner = value;
			}

			/// <summary>
			/// TotalKolonne
			/// </summary>
			public string TotalKolonne
			{
				// Empty means no total grouping, because an XML element name is never empty and so
				// never equals it.
				get => _totalKolonne ?? (string.Empty);
				set => _totalKolonne = value;
			}

			/// <summary>
			/// SubTotalColumn
			/// </summary>
			public string SubTotalColumn
			{
				get => _subTotalColumn ?? (string.Empty);
				set => _subTotalColumn = value;
			}
		}

		/// <summary>
		/// Starts empty so SettSpraakkode leaves the thread culture alone until a code is assigned.
		/// </summary>
		private string _spraakkode = string.Empty;

		/// <summary>
		/// Konstruktør
		/// </summary>
		protected RapportBase()
		{
		}

		private string _tittel;
		private bool _takeAllPfields;

		/// <summary>
		/// Supplies the start and end dates that LagRapportOverskrift writes into the periode line.
		/// </summary>
		private DateTimeInterval _dateTimeInterval;

		private Cargo.SorteringTypeEnum _sortering;
		private bool _visDetaljer;
		private bool _personNoChecked;
		private bool _blankForZeros;

		/// <summary>
		/// RapportType (Protected)
		/// </summary>
		protected Cargo.RapportTypeEnum _rapportType;

		/// <summary>
		/// Hent rapportData fra database via dataobject.
		/// </summary>
		/// <returns>
		/// xmldokument med rapport
		/// </returns>
		public abstract List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction);

		/// <summary>
		/// navnet på rapporten
		/// </summary>
		public string RapportNavn => GetType().Name;

		/// <summary>
		/// Tittel på rapporten (Get/Set)
		/// </summary>
		public string Tittel
		{
			get => _tittel;
			set => _tittel = value;
		}

		/// <summary>
		/// Spraakkode (Get/Set)
		/// </summary>
		public string Spraakkode
		{
			get => _spraakkode;
			set => _spraakkode = value;
		}

		/// <summary>
		/// VisDetaljer (Get/Set)
		/// </summary>
		public bool VisDetaljer
		{
			get => _visDetaljer;
			set => _visDetaljer = value;
		}

		/// <summary>
		/// PersonNoChecked (Get/Set)
		/// </summary>
		public bool PersonNoChecked
		{
			get => _personNoChecked;
			set => _personNoChecked = value;
		}

		/// <summary>
		/// BlankForZeros (Get/Set)
		/// </summary>
		public bool BlankForZeros
		{
			get => _blankForZeros;
			set => _blankForZeros = value;
		}

		/// <summary>
		/// Sortering (Get/Set)
		/// </summary>
		public Cargo.SorteringTypeEnum Sortering
		{
			get => _sortering;
			set => _sortering = value;
		}

		/// <summary>
		/// DateTimeInterval (Get/Set)
		/// </summary>
		public DateTimeInterval DateTimeInterval
		{
			// GenerereResultatXmlXAntallKategorier does not read this; it takes the period from
			// the cargo passed to it.
			get => _dateTimeInterval;
			set => _dateTimeInterval = value;
		}

		/// <summary>
		/// TakeAllPfields (Get/Set)
		/// </summary>
		public bool TakeAllPfields
		{
			get => _takeAllPfields;
			set => _takeAllPfields = value;
		}

		/// <summary>
		/// RapportType (Get)
		/// </summary>
		public Cargo.RapportTypeEnum RapportType => _rapportType;

		/// <summary>
		/// ReportCargo (Get/Set)
		/// </summary>
		public Cargo.RapportCargoBase ReportCargo { get; set; }

		/// <summary>
		/// ByttKolonneOverskrifter
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="nyeTekster"></param>
		/// <returns></returns>
		protected XmlDocumentSerializable ByttKolonneOverskrifter(XmlDocumentSerializable doc, string[] nyeTekster)
		{
			// Rewrites the cell texts of the first Row under /Rapport/Tabell, which
			// GenererRapportXML fills with column headers. The XPath query runs again on every
			// pass. nyeTekster needs at least as many entries as that row has cells, or indexing
			// it throws.
			for (var i = 0; i < doc.SelectNodes("/Rapport/Tabell/Row[1]/Columns/verdi").Count; i++)
			{
				doc.SelectNodes("/Rapport/Tabell/Row[1]/Columns/verdi").Item(i).InnerText = nyeTekster[i];
			}

			// The same document instance is changed in place and returned.
			return doc;
		}

		/// <summary>
		/// GenererRapportXML
		/// </summary>
		/// <param name="rapport"></param>
		/// <param name="fp"></param>
		/// <param name="sluttTotal"></param>
		/// <param name="dateRightJustified"></param>
		/// <returns></returns>
		protected virtual XmlDocumentSerializable GenererRapportXML(XmlDocumentSerializable rapport, FormatParameters fp, bool sluttTotal,
			bool dateRightJustified = false)
		{
			Log.TraceEntry(new object[] { rapport, fp, sluttTotal });

			// Output is built in a new document, and the input rapport is only read.
			var rDoc = new XmlDocumentSerializable();
			XmlNode valueNode = null;
			var rNode = rDoc.CreateElement("Rapport");
			var tableNode = rDoc.CreateElement("Tabell");
			// Three accumulators per column: totaler sums the current TotalKolonne group, total
			// sums the whole report for sluttTotal, and subTotals sums the current SubTotalColumn
			// group.
			var totaler = new double[fp.Kolonner.Length];
			var total = new double[fp.Kolonner.Length];
			// Empty means no group value has been seen yet, so the first data row never closes a
			// group.
			string prevTotalString = "";
			string prevSubTotalString = "";
			var subTotals = new double[fp.Kolonner.Length];

			LagRapportOverskrift(rDoc, rNode);
			LagKolonneOverskrifter(rDoc, tableNode, fp);

			// double.MinValue marks a column with nothing summed yet; LagTotalRad and
			// CreateSubTotalRow print such columns blank instead of 0.00.
			totaler = SettTilMinValue(totaler);
			total = SettTilMinValue(total);
			subTotals = SettTilMinValue(subTotals);

			// Holds the last value shown per group column across rows and is never reset, so a
			// group value is printed only when it differs from the row above.
			var groupValues = new string[fp.Kolonner.Length];

			var dataRows = rapport.SelectNodes("/NewDataSet/Table");
			foreach (XmlNode dataRow in dataRows)
			{
				// 1-based position in fp.Kolonner of the next output cell; it can run ahead of i
				// when blank cells are inserted. Data columns must come in Kolonner order, and a
				// row may not have more columns than Kolonner lists.
				var columnIndex = 1;
				var rowNode = rDoc.CreateElement("Row");
				for (var i = 0; i < dataRow.ChildNodes.Count; i++)
				{
					var dataColumn = dataRow.ChildNodes[i];

					// When a row has no element for one or more listed columns, blank cells are
					// added until the names line up. Example: Kolonner [Avd, Navn, Timer] and a
					// row with Avd and Timer: at Timer columnIndex is 2, one blank goes in for
					// Navn, and Timer lands in column 3.
					if (dataColumn.Name.ToLower() != fp.Kolonner[columnIndex - 1].ToLower())
					{
						var blankColumnIndex = columnIndex - 1;
						while (dataColumn.Name.ToLower() != fp.Kolonner[blankColumnIndex].ToLower()
						&& blankColumnIndex < fp.Kolonner.GetUpperBound(0))
						{
							valueNode = LagVerdiNode(rDoc, string.Empty, TypeCode.String);
							rowNode.AppendChild(valueNode);
							blankColumnIndex++;
							columnIndex++;

						}
					}

					var doneWithColumn = false;

					// nytt delsum?
					if (dataColumn.Name.ToLower() == fp.SubTotalColumn.ToLower())
					{
						// A change in the subtotal column's value closes the previous group. The
						// subtotal row is emitted before the current row is appended, so it holds
						// only the amounts summed so far.
						if ((prevSubTotalString.Length > 0) && (dataColumn.InnerText != prevSubTotalString))
						{
							//	nye delsummer
							var subTotalRow = CreateSubTotalRow(rDoc, subTotals, fp, prevSubTotalString, columnIndex);
							// If a total row was just appended for the same break, the subtotal
							// row is moved in front of it, so a subtotal always comes before the
							// total that encloses it.
							if (!string.IsNullOrEmpty(fp.TotalKolonne) &&
								tableNode.LastChild.Prefix == "TotalRow")
							{
								var clone = tableNode.LastChild.CloneNode(true);
								var prev = tableNode.LastChild;
								tableNode.RemoveChild(prev);
								tableNode.AppendChild(subTotalRow);
								tableNode.AppendChild(clone);
							}
							else
							{
								tableNode.AppendChild(subTotalRow);
							}

							// Reset to the sentinel so the next group starts counting from its
							// first value.
							subTotals = SettTilMinValue(subTotals);
						}

						prevSubTotalString = dataColumn.InnerText;
					}

					// ny sum?
					if (dataColumn.Name.ToLower() == fp.TotalKolonne.ToLower())
					{
						// Same break logic as the subtotal above, applied to the total column and
						// the totaler array.
						if ((prevTotalString.Length > 0) && (dataColumn.InnerText != prevTotalString))
						{
							//	nye summer
							var totalRow = LagTotalRad(rDoc, totaler, fp);
							// The prefix marks the row as a total row, so the subtotal branch
							// above can find it as tableNode.LastChild.
							totalRow.Prefix = "TotalRow";
							tableNode.AppendChild(totalRow);

							totaler = SettTilMinValue(totaler);
						}

						prevTotalString = dataColumn.InnerText;
					}

					// Group, date and numeric checks run in that order, and doneWithColumn makes
					// the first match win. A column listed both as group and numeric is shown as a
					// group value and not summed.
					if (ErGruppeKolonne(dataColumn.Name, fp.GruppeKolonner))
					{
						if (dataColumn.InnerText != groupValues[columnIndex - 1])
						{
							valueNode = LagVerdiNode(rDoc, dataColumn.InnerText, TypeCode.String);
							groupValues[columnIndex - 1] = dataColumn.InnerText;
						}
						else
						{
							valueNode = LagVerdiNode(rDoc, string.Empty, TypeCode.String);
						}

						doneWithColumn = true;
					}

					if (!doneWithColumn && ErDatoKolonne(dataColumn.Name, fp.DatoKolonner))
					{
						valueNode = CreateValueNodeDate(rDoc, dataColumn.InnerText, dateRightJustified);
						doneWithColumn = true;
					}

					// Numeric cells add to all three accumulators. Each one is switched from the
					// MinValue sentinel to 0 on first use.
					if (!doneWithColumn && ErNumeriskKolonne(dataColumn.Name, fp.NumeriskeKolonner))
					{
						valueNode = LagVerdiNode(rDoc, dataColumn.InnerText, TypeCode.Double);

						// før første opptelling av kolonn
						if (totaler[columnIndex - 1] == double.MinValue)
						{
							totaler[columnIndex - 1] = 0;
						}

						totaler[columnIndex - 1] += StringParser.KonverterTilTall(dataColumn.InnerText);

						// før første opptelling av kolonn
						if (total[columnIndex - 1] == double.MinValue)
						{
							total[columnIndex - 1] = 0;
						}

						total[columnIndex - 1] += StringParser.KonverterTilTall(dataColumn.InnerText);
						doneWithColumn = true;

						if (subTotals[columnIndex - 1] == double.MinValue)
						{
							subTotals[columnIndex - 1] = 0;
						}

						subTotals[columnIndex - 1] += StringParser.KonverterTilTall(dataColumn.InnerText);
					}

					// Columns in none of the lists are copied as plain text.
					if (!doneWithColumn)
					{
						valueNode = LagVerdiNode(rDoc, dataColumn.InnerText, TypeCode.String);
					}

					rowNode.AppendChild(valueNode);
					columnIndex++;
				}

				// Appended after any subtotal or total rows this row triggered, so those rows
				// close the previous group above it.
				tableNode.AppendChild(rowNode);
				// After the last data row, the open subtotal and total groups are closed without
				// waiting for a value change.
				if (dataRow.NextSibling == null && fp.SubTotalColumn.Length > 0)
				{
					//	nye delsummer
					var index = Array.FindIndex(fp.Kolonner, row => row == fp.SubTotalColumn);
					var subTotalRow = CreateSubTotalRow(rDoc, subTotals, fp, prevSubTotalString, index + 1);
					tableNode.AppendChild(subTotalRow);
				}

				if (dataRow.NextSibling == null && fp.TotalKolonne.Length > 0)
				{
					//	nye summer
					var totalRow = LagTotalRad(rDoc, totaler, fp);
					tableNode.AppendChild(totalRow);

				}
			}

			// The grand total uses the total array, which is never reset, so it covers every data
			// row.
			if (sluttTotal)
			{
				var totalRow = LagTotalRad(rDoc, total, fp);
				tableNode.AppendChild(totalRow);
			}

			rNode.AppendChild(tableNode);
			rDoc.AppendChild(rNode);

			Log.TraceExit(rDoc);
			return rDoc;
		}

		/// <summary>
		/// GenererResultatXmlXAntallKategorier
		/// </summary>
		/// <param name="rbCargo"></param>
		/// <param name="liste"></param>
		/// <returns></returns>
		protected virtual XmlDocumentSerializable GenerereResultatXmlXAntallKategorier(Cargo.Resultat.ResultaterTilGodkjenningListe liste, Cargo.RapportCargoBase rbCargo)
		{
			Log.TraceEntry(new object[] { liste, rbCargo });

			var gs = new Grunndata.GrunndataService();
			Cargo.Grunndata.KategoriListe kategoriListe;

			var enhetMan = new EnhetService();
			Cargo.IdOgStrengListe avdelingListeMedNavn;
			Cargo.Sikkerhet.EmployeeAssignmentCargoDictionaryList employeeList;
			Cargo.SorteringTypeEnum sortering;
			Cargo.Felles.RelationCargoList<Cargo.AvdelingCargo> avdListe = null;

			var visAvdeling = false;
			// The system value is read once; only "1" switches the department column from the
			// number to the department's Alfa text.
			var avdVisningsmodus = gs.GetWtSystemValue(Cargo.wtSystemNokkelEnum.avdeling_nr_alfa, null);

			if (avdVisningsmodus != null && avdVisningsmodus.Value == "1")
			{
				visAvdeling = true;
				avdListe = enhetMan.ListDepartment(null);
			}

			DateTimeInterval periode;
			string spraakkode;
			string generertPa;

			// Only SaldoRapport cargo is handled; any other report type throws
			// NotSupportedException before any output is built.
			switch (rbCargo.RapportType)
			{
				case Cargo.RapportTypeEnum.SaldoRapport:
					var cargo = (Cargo.SaldoRapportCargo)rbCargo;
					kategoriListe = cargo.KategoriListe;
					employeeList = cargo.EmployeeList;
					spraakkode = cargo.Spraakkode;
					sortering = cargo.Sortering;
					periode = cargo.DateTimeInterval;
					generertPa = WinTid.Rapporter_Saldorapport;
					break;
				default:
					throw new NotSupportedException("Report not implemented");
			}

			var employeeMan = new Calmeria.Service.Ansatt.EmployeeService();

			// Maps each employee's PositionId to the external employee id shown in the third
			// column.
			var empNoMap =
				employeeMan.MapEmployeePositionIdToExternalEmployeeId(
					employeeList.Select(e => e.Value.PositionId)
						.ToList(), null);

			var resultaterTilGodkjenning = new XmlDocumentSerializable();
			// One slot per category in kategoriListe order: kategoriTotaler holds the grand total,
			// and avdTotaler holds the running department total.
			var kategoriTotaler = new double[kategoriListe.Count];
			var avdTotaler = new double[kategoriListe.Count];
			var temp = 0;
			var first = false;
			// int.MinValue means no department seen yet, so the first employee never triggers a
			// department total row.
			var prevAvdeling = int.MinValue;

			// Set before the WinTid texts below are read; it stays on the thread after the method
			// returns.
			var cultureInfo = new CultureInfo(spraakkode);
			Thread.CurrentThread.CurrentUICulture = cultureInfo;

			resultaterTilGodkjenning.LoadXml("<Rapport></Rapport>");

			try
			{
				Cargo.Grunndata.KategoriCargo kategoriCargo;

				// Department totals are produced only for Avdeling sorting, because only there is
				// first set. Employees of one department must then be adjacent for the department
				// breaks to be right.
				switch (sortering)
				{
					case Cargo.SorteringTypeEnum.Ansatt:
						employeeList.SortByLastNameFirstName();
						break;
					case Cargo.SorteringTypeEnum.Avdeling:
						var departmentList = enhetMan.ListEnhet(Cargo.EnhetsTypeEnum.Avdeling);
						employeeList.SortByDepartmentNameThenLastNameFirstName(departmentList);
						first = true;
						break;
					case Cargo.SorteringTypeEnum.ExternalEmployeeId:
						employeeList.SortByExternalEmployeeIdPositionId();
						break;
				}

				// genererer header
				var rapportNode = resultaterTilGodkjenning.CreateElement("header");
				rapportNode.InnerText = generertPa;
				// Each text is inserted before the first child, so the final order is Tabell,
				// periode, generert, header: the reverse of insertion.
				resultaterTilGodkjenning.DocumentElement.InsertBefore(rapportNode,
					resultaterTilGodkjenning.DocumentElement.FirstChild);

				// genererer generert dato
				rapportNode = resultaterTilGodkjenning.CreateElement("generert");
				rapportNode.InnerText = WinTid.Rapporter_Generert + " " +
										DataHelper.ConvertToShortDateString(DateTime.Today);
				resultaterTilGodkjenning.DocumentElement.InsertBefore(rapportNode,
					resultaterTilGodkjenning.DocumentElement.FirstChild);

				// genererer periode
				rapportNode = resultaterTilGodkjenning.CreateElement("periode");
				rapportNode.InnerText = WinTid.WinTid_Generell_Periode + " " +
										DataHelper.ConvertToShortDateString(periode.Start) + "-" +
										DataHelper.ConvertToShortDateString(periode.End);
				resultaterTilGodkjenning.DocumentElement.InsertBefore(rapportNode,
					resultaterTilGodkjenning.DocumentElement.FirstChild);

				avdelingListeMedNavn = enhetMan.ListEnhet(Cargo.EnhetsTypeEnum.Avdeling);
				var tableNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Tabell", "");
				resultaterTilGodkjenning.DocumentElement.InsertBefore(tableNode,
					resultaterTilGodkjenning.DocumentElement.FirstChild);
				// Bold header row: four fixed columns (department number, department, employee
				// number, employee), then one numeric column per category.
				var rowNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Row", "");
				var boldAttr = resultaterTilGodkjenning.CreateAttribute("bold");
				boldAttr.Value = "1";
				rowNode.Attributes.Append(boldAttr);
				tableNode.AppendChild(rowNode);
				var columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
				rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
				rapportNode.InnerText = WinTid.AvdelingFormAvdelingNr;
				columnNode.AppendChild(rapportNode);
				rowNode.AppendChild(columnNode);
				columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
				rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
				rapportNode.InnerText = WinTid.WinTid_Generell_Avdeling;
				columnNode.AppendChild(rapportNode);
				rowNode.AppendChild(columnNode);
				columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
				rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
				rapportNode.InnerText = WinTid.WinTid_Generell_Ansattnr;
				columnNode.AppendChild(rapportNode);
				rowNode.AppendChild(columnNode);
				columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
				rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
				rapportNode.InnerText = WinTid.WinTid_Generell_Ansatt;
				columnNode.AppendChild(rapportNode);
				rowNode.AppendChild(columnNode);

				foreach (var kategorikv in kategoriListe)
				{
					kategoriCargo = kategorikv.Value;
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					boldAttr = resultaterTilGodkjenning.CreateAttribute("numeric");
					boldAttr.Value = "1";
					columnNode.Attributes.Append(boldAttr);
					rapportNode.InnerText = kategoriCargo.KategoriNavn;
					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);
				}

				// Walks employees in the sorted order; each one is looked up in the result list by
				// PositionId.
				foreach (var assCargo in employeeList.Values)
				{
					var resultCargo = liste[assCargo.PositionId];

					// Hopp over de uten akkumulert ut-resultater
					if (resultCargo.Resultatliste.Count <= 0)
					{
						continue;
					}

					if (first)
					{
						// On a department change, the previous department's totals are written
						// before the first row of the new department.
						if (prevAvdeling != assCargo.Department && prevAvdeling != int.MinValue)
						{
							rowNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Row", "");
							boldAttr = resultaterTilGodkjenning.CreateAttribute("bold");
							boldAttr.Value = "1";
							rowNode.Attributes.Append(boldAttr);
							tableNode.AppendChild(rowNode);

							//Kolonner
							columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
							rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
							rapportNode.InnerXml = string.Empty;
							columnNode.AppendChild(rapportNode);
							rowNode.AppendChild(columnNode);
							columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
							rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
							rapportNode.InnerXml = string.Empty;
							columnNode.AppendChild(rapportNode);
							rowNode.AppendChild(columnNode);
							columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
							rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
							rapportNode.InnerXml = string.Empty;
							columnNode.AppendChild(rapportNode);
							rowNode.AppendChild(columnNode);
							columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
							rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
							// The department name is only added when the department number has
							// a name, as in the final total.
							rapportNode.InnerXml = WinTid.MinTid_AkkumulerteResultater_Totalt;
							// The label goes into InnerXml, so the department name is HTML-encoded
							// to be parsed as text and not as markup.
							if (avdelingListeMedNavn.ContainsKey(prevAvdeling))
							{
								rapportNode.InnerXml = rapportNode.InnerXml + " " + WebUtility.HtmlEncode(avdelingListeMedNavn[prevAvdeling]);
							}
							columnNode.AppendChild(rapportNode);
							rowNode.AppendChild(columnNode);

							// temp is a 1-based category counter that mirrors the foreach position
							// to index avdTotaler and kategoriTotaler.
							temp = 1;
							foreach (var kKV in kategoriListe)
							{
								kategoriCargo = kKV.Value;
								columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
								rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
								boldAttr = resultaterTilGodkjenning.CreateAttribute("numeric");
								boldAttr.Value = "1";
								columnNode.Attributes.Append(boldAttr);
								if (kategoriCargo.KategoriDager == Cargo.VisningsModusEnum.Hours.GetHashCode())
								{
									rapportNode.InnerText = DataHelper.Konverter100Til60deler(avdTotaler[temp - 1]);
								}
								else
								{
									rapportNode.InnerText =
										avdTotaler[temp - 1].ToString(CultureInfo.CurrentCulture);
								}

								columnNode.AppendChild(rapportNode);
								rowNode.AppendChild(columnNode);

								temp += 1;
							}

							// A new zeroed array starts the next department's sums.
							avdTotaler = new double[kategoriListe.Count];
						}

						prevAvdeling = assCargo.Department;
					}

					rowNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Row", "");
					tableNode.AppendChild(rowNode);

					//Kolonner
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					// The department cell shows either the Alfa text or the number, as chosen by
					// the system value above.
					if (visAvdeling)
					{
						var avd = avdListe.Find(a => a.AvdelingNr == assCargo.Department);
						rapportNode.InnerXml = WebUtility.HtmlEncode(avd.Alfa);
					}
					else
					{
						rapportNode.InnerXml = WebUtility.HtmlEncode(assCargo.Department.ToString());
					}

					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					// The department name cell stays empty when the number is not in the list of
					// departments.
					if (avdelingListeMedNavn.ContainsKey(assCargo.Department))
					{
						rapportNode.InnerXml = WebUtility.HtmlEncode(avdelingListeMedNavn[assCargo.Department]);
					}

					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					// Every value goes into InnerXml, so it is HTML-encoded first to be taken as
					// literal text.
					rapportNode.InnerXml = WebUtility.HtmlEncode(empNoMap[assCargo.PositionId].ToString());
					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					rapportNode.InnerXml = WebUtility.HtmlEncode(assCargo.LastName) + ", " +
											WebUtility.HtmlEncode(assCargo.FirstName);
					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);

					// Category cells are added only when the result belongs to this position;
					// otherwise the row ends after the four fixed columns.
					if (resultCargo.AnsattNr == assCargo.PositionId)
					{
						temp = 1;
						foreach (var kKV in kategoriListe)
						{
							kategoriCargo = kKV.Value;
							columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
							rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
							boldAttr = resultaterTilGodkjenning.CreateAttribute("numeric");
							boldAttr.Value = "1";
							columnNode.Attributes.Append(boldAttr);
							// The default zero is "00:00" for hour categories and "0" for day
							// categories; a matching result overwrites it.
							if (kategoriCargo.KategoriDager == Cargo.VisningsModusEnum.Hours.GetHashCode())
							{
								rapportNode.InnerText = "00:00";
							}
							else
							{
								rapportNode.InnerText = "0";
							}

							foreach (var kategoriResKV in resultCargo.Resultatliste)
							{
								var kategoriResCargo = kategoriResKV.Value;
								if (kategoriResCargo.KategoriNr == kategoriCargo.KategoriNr)
								{
									// Hour results are shown as given and summed after
									// KonverterTidString2Double100Deler converts the ":"-separated
									// text to a number. The sum is written back through
									// Konverter100Til60deler.
									if (kategoriCargo.KategoriDager == Cargo.VisningsModusEnum.Hours.GetHashCode())
									{
										rapportNode.InnerText = kategoriResCargo.ResultatTimer;
										var timer = DataHelper.KonverterTidString2Double100Deler(kategoriResCargo.ResultatTimer, ":");
										kategoriTotaler[temp - 1] = kategoriTotaler[temp - 1] + timer;
										avdTotaler[temp - 1] = avdTotaler[temp - 1] + timer;
									}
									else
									{
										// Day results are parsed with double.Parse under the
										// thread's current culture, and added to both the grand
										// and the department total.
										rapportNode.InnerText = kategoriResCargo.ResultatDager;
										kategoriTotaler[temp - 1] = kategoriTotaler[temp - 1] +
																	double.Parse(kategoriResCargo.ResultatDager);
										avdTotaler[temp - 1] = avdTotaler[temp - 1] + double.Parse(kategoriResCargo.ResultatDager);
									}
								}
							}

							columnNode.AppendChild(rapportNode);
							rowNode.AppendChild(columnNode);
							temp += 1;
						}
					}
				}

				// The last department has no following change to trigger its total, so its row is
				// written here after the loop.
				if (first)
				{
					rowNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Row", "");
					boldAttr = resultaterTilGodkjenning.CreateAttribute("bold");
					boldAttr.Value = "1";
					rowNode.Attributes.Append(boldAttr);
					tableNode.AppendChild(rowNode);

					//Kolonner
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					rapportNode.InnerXml = string.Empty;
					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					rapportNode.InnerXml = string.Empty;
					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					rapportNode.InnerXml = string.Empty;
					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					rapportNode.InnerXml = WinTid.MinTid_AkkumulerteResultater_Totalt;
					if (avdelingListeMedNavn.ContainsKey(prevAvdeling))
					{
						rapportNode.InnerXml = rapportNode.InnerXml + " " + WebUtility.HtmlEncode(avdelingListeMedNavn[prevAvdeling]);
					}

					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);

					temp = 1;
					foreach (var kKV in kategoriListe)
					{
						kategoriCargo = kKV.Value;
						columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
						rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
						boldAttr = resultaterTilGodkjenning.CreateAttribute("numeric");
						boldAttr.Value = "1";
						columnNode.Attributes.Append(boldAttr);
						if (kategoriCargo.KategoriDager == Cargo.VisningsModusEnum.Hours.GetHashCode())
						{
							rapportNode.InnerText = DataHelper.Konverter100Til60deler(avdTotaler[temp - 1]);
						}
						else
						{
							rapportNode.InnerText = avdTotaler[temp - 1].ToString();
						}

						columnNode.AppendChild(rapportNode);
						rowNode.AppendChild(columnNode);
						avdTotaler.Initialize();

						temp += 1;
					}
				}

				// Grand total row, built like a department row but with the label alone and
				// kategoriTotaler as its values.
				rowNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Row", "");
				boldAttr = resultaterTilGodkjenning.CreateAttribute("bold");
				boldAttr.Value = "1";
				rowNode.Attributes.Append(boldAttr);
				// tableNode always has at least the header row, so LastChild is never null here.
				tableNode.InsertAfter(rowNode, tableNode.LastChild);
				columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
				rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
				rapportNode.InnerXml = string.Empty;
				columnNode.AppendChild(rapportNode);
				rowNode.AppendChild(columnNode);
				columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
				rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
				rapportNode.InnerXml = string.Empty;
				columnNode.AppendChild(rapportNode);
				rowNode.AppendChild(columnNode);
				columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
				rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
				rapportNode.InnerXml = string.Empty;
				columnNode.AppendChild(rapportNode);
				rowNode.AppendChild(columnNode);
				columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
				rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
				rapportNode.InnerXml = WinTid.MinTid_AkkumulerteResultater_Totalt;
				columnNode.AppendChild(rapportNode);
				rowNode.AppendChild(columnNode);

				temp = 1;
				foreach (var kKV in kategoriListe)
				{
					kategoriCargo = kKV.Value;
					columnNode = resultaterTilGodkjenning.CreateNode(XmlNodeType.Element, "Columns", "");
					rapportNode = resultaterTilGodkjenning.CreateElement("verdi");
					boldAttr = resultaterTilGodkjenning.CreateAttribute("numeric");
					boldAttr.Value = "1";
					columnNode.Attributes.Append(boldAttr);
					if (kategoriCargo.KategoriDager == Cargo.VisningsModusEnum.Hours.GetHashCode())
					{
						rapportNode.InnerText = DataHelper.Konverter100Til60deler(kategoriTotaler[temp - 1]);
					}
					else
					{
						rapportNode.InnerText = kategoriTotaler[temp - 1].ToString();
					}

					columnNode.AppendChild(rapportNode);
					rowNode.AppendChild(columnNode);
					temp += 1;
				}
			}
			catch (Exception e)
			{
				// Logs the exception and rethrows it with `throw;`, so the original stack trace is
				// kept.
				Log.TraceCatch(e);
				throw;
			}

			Log.TraceExit(resultaterTilGodkjenning);
			return resultaterTilGodkjenning;
		}

		/// <summary>
		/// Changes the array in place and returns the same instance, so both the assignment and the
		/// argument point to the reset array.
		/// </summary>
		private double[] SettTilMinValue(double[] totaler)
		{
			for (var i = 0; i < totaler.Length; i++)
			{
				totaler[i] = double.MinValue;
			}

			return totaler;
		}

		/// <summary>
		/// Lager xmlNode med verdi
		/// </summary>
		/// <param name="doc">xmldocument</param>
		/// <param name="verdi">kolonneverdi</param>
		/// <param name="type">oppgi type Double hvis du vil ha verdien tilpasset siste desimal for timer</param>
		/// <returns></returns>
		private XmlNode LagVerdiNode(XmlDocumentSerializable doc, string verdi, TypeCode type)
		{
			// Builds a Columns wrapper with one verdi child. Double values are parsed, formatted
			// and marked numeric; string values are copied as given.
			var columnsNode = doc.CreateElement("Columns");
			var valueNode = doc.CreateElement("verdi");

			switch (type)
			{
				case TypeCode.Double:
					var numAttr = doc.CreateAttribute("numeric");
					numAttr.Value = "1";
					columnsNode.Attributes.Append(numAttr);

					valueNode.InnerText = string.Empty;

					var val = StringParser.KonverterTilTall(verdi);
					// With BlankForZeros, values within 0.00001 of zero are shown as an empty cell
					// instead of "0.00".
					if (Math.Abs(val - 0) < 0.00001 && BlankForZeros)
					{
						valueNode.InnerText = string.Empty;
					}
					else
					{
						// Two decimals in the current culture; for example, 7.5 becomes "7.50", or
						// "7,50" where a comma is the decimal separator.
						valueNode.InnerText = $"{val:0.00}";
					}

					break;
				case TypeCode.String:
					// An empty string leaves the verdi element without text content.
					if (verdi.Length > 0)
					{
						valueNode.InnerText = verdi;
					}

					break;
			}

			columnsNode.AppendChild(valueNode);

			return columnsNode;
		}

		/// <summary>
		/// Parses the text with DateTime.Parse under the current culture, so unparseable text
		/// throws, and writes it back as a short date. When dateRightJustified is set, the cell is
		/// marked numeric so it aligns like numbers.
		/// </summary>
		private XmlNode CreateValueNodeDate(XmlDocumentSerializable doc, string verdi, bool dateRightJustified)
		{
			var columnsNode = doc.CreateElement("Columns");
			var valueNode = doc.CreateElement("verdi");

			if (dateRightJustified)
			{
				var numAttr = doc.CreateAttribute("numeric");
				numAttr.Value = "1";
				columnsNode.Attributes.Append(numAttr);
			}

			valueNode.InnerText = DataHelper.ConvertToShortDateString(DateTime.Parse(verdi));
			columnsNode.AppendChild(valueNode);

			return columnsNode;
		}

		/// <summary>
		/// Appends periode, generert and header in that order. The period comes from
		/// DateTimeInterval and the header text from Tittel.
		/// </summary>
		private void LagRapportOverskrift(XmlDocumentSerializable doc, XmlNode rapportNode)
		{
			var periodeNode = doc.CreateElement("periode");
			periodeNode.InnerText = WinTid.WinTid_Generell_Periode + " " +
									DataHelper.ConvertToShortDateString(_dateTimeInterval.Start) + "-" +
									DataHelper.ConvertToShortDateString(_dateTimeInterval.End);
			rapportNode.AppendChild(periodeNode);

			var genertNode = doc.CreateElement("generert");
			genertNode.InnerText = WinTid.Rapporter_Generert + " " +
									DataHelper.ConvertToShortDateString(DateTime.Today);
			rapportNode.AppendChild(genertNode);

			var overskriftNode = doc.CreateElement("header");
			overskriftNode.InnerText = _tittel;
			rapportNode.AppendChild(overskriftNode);
		}

		/// <summary>
		/// Builds one bold row with a cell per Kolonner entry. Columns still at the MinValue
		/// sentinel stay blank; the others show the sum with two decimals and are marked numeric if
		/// they are listed as numeric.
		/// </summary>
		private XmlNode LagTotalRad(XmlDocumentSerializable doc, double[] totaler, FormatParameters fp)
		{
			var hasTotalText = false;
			var rowNode = doc.CreateElement("Row");

			var boldAttr = doc.CreateAttribute("bold");
			boldAttr.Value = "1";
			rowNode.Attributes.Append(boldAttr);

			for (var j = 1; j <= totaler.Length; j++)
			{
				var columnNode = doc.CreateElement("Columns");
				var valueNode = doc.CreateElement("verdi");

				if (totaler[j - 1] != double.MinValue)
				{
					if (ErNumeriskKolonne(fp.Kolonner[j - 1], fp.NumeriskeKolonner))
					{
						var numAttr = doc.CreateAttribute("numeric");
						numAttr.Value = "1";
						columnNode.Attributes.Append(numAttr);
					}

					valueNode.InnerText = $"{totaler[j - 1]:f2}";

					if (!hasTotalText)
					{
						// At the first column that has a sum, the Totalt text is written into the
						// last cell already appended, which is the cell just before that column.
						rowNode.LastChild.FirstChild.InnerText = WinTid.Totalt;
						hasTotalText = true;
					}
				}
				else
				{
					valueNode.InnerText = "";
				}

				columnNode.AppendChild(valueNode);
				rowNode.AppendChild(columnNode);
			}

			return rowNode;
		}

		/// <summary>
		/// Same layout as LagTotalRad. columnIndex is the 1-based position of the subtotal column,
		/// and textForSummedColumn is the group value shown in it.
		/// </summary>
		private XmlNode CreateSubTotalRow(XmlDocumentSerializable doc, double[] totaler, FormatParameters fp, string textForSummedColumn, int columnIndex)
		{
			var hasTotalText = false;
			var rowNode = doc.CreateElement("Row");

			var boldAttr = doc.CreateAttribute("bold");
			boldAttr.Value = "1";
			rowNode.Attributes.Append(boldAttr);

			for (var j = 1; j <= totaler.Length; j++)
			{
				var columnNode = doc.CreateElement("Columns");
				var valueNode = doc.CreateElement("verdi");

				if (totaler[j - 1] != double.MinValue)
				{
					if (ErNumeriskKolonne(fp.Kolonner[j - 1], fp.NumeriskeKolonner))
					{
						var numAttr = doc.CreateAttribute("numeric");
						numAttr.Value = "1";
						columnNode.Attributes.Append(numAttr);
					}

					valueNode.InnerText = $"{totaler[j - 1]:f2}";

					if (!hasTotalText)
					{
						// Runs when the first summed column is reached, so rowNode holds only the
						// cells before it; the subtotal column must lie before that column. The
						// Totalt label then goes into the last of those cells.
						rowNode.ChildNodes[columnIndex - 1].FirstChild.InnerText = textForSummedColumn;
						rowNode.LastChild.FirstChild.InnerText = WinTid.Totalt;
						hasTotalText = true;
					}
				}
				else
				{
					valueNode.InnerText = "";
				}

				columnNode.AppendChild(valueNode);
				rowNode.AppendChild(columnNode);
			}

			return rowNode;
		}

		/// <summary>
		/// Case-insensitive match through ToLower on both sides; an empty list means no column is
		/// numeric.
		/// </summary>
		private bool ErNumeriskKolonne(string kolonneNavn, string[] numeriskeKolonner)
		{
			for (var i = 0; i < numeriskeKolonner.Length; i++)
			{
				if (numeriskeKolonner[i].ToLower() == kolonneNavn.ToLower())
				{
					return true;
				}
			}

			return false;
		}

		private bool ErDatoKolonne(string kolonneNavn, string[] datoKolonner)
		{
			return ContainsColumn(kolonneNavn, datoKolonner);
		}

		private bool ErGruppeKolonne(string kolonneNavn, string[] gruppeKolonner)
		{
			return ContainsColumn(kolonneNavn, gruppeKolonner);
		}

		/// <summary>
		/// Shared by the date and group checks; matches ignoring case under the current culture.
		/// </summary>
		private bool ContainsColumn(string columnName, string[] columns)
		{
			return columns.Any(t => string.Equals(t, columnName, StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Writes the header row from the Kolonner names. Numeric columns are flagged here too, so
		/// header and data cells line up the same way.
		/// </summary>
		private void LagKolonneOverskrifter(XmlDocumentSerializable doc, XmlNode tabellNode, FormatParameters fp)
		{
			var rowNode = doc.CreateElement("Row");

			var boldAttr = doc.CreateAttribute("bold");
			boldAttr.Value = "1";
			rowNode.Attributes.Append(boldAttr);

			for (var j = 0; j < fp.Kolonner.Length; j++)
			{
				var columnsNode = doc.CreateElement("Columns");
				if (ErNumeriskKolonne(fp.Kolonner[j], fp.NumeriskeKolonner))
				{
					var numAttr = doc.CreateAttribute("numeric");
					numAttr.Value = "1";
					columnsNode.Attributes.Append(numAttr);
				}

				var valueNode = doc.CreateElement("verdi");
				valueNode.InnerText = fp.Kolonner[j];
				columnsNode.AppendChild(valueNode);
				rowNode.AppendChild(columnsNode);
			}

			tabellNode.AppendChild(rowNode);
		}

		/// <summary>
		/// settSpraakkode
		/// </summary>
		protected void SettSpraakkode()
		{
			// An empty code keeps the thread's current UI culture unchanged.
			if (_spraakkode.Length > 0)
			{
				var culture = new CultureInfo(_spraakkode);
				Thread.CurrentThread.CurrentUICulture = culture;
			}
		}

		/// <summary>
		/// LagKolonne
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="tekst"></param>
		/// <param name="hoyreJustert"></param>
		/// <returns></returns>
		protected XmlNode LagKolonne(XmlDocument doc, string tekst, bool hoyreJustert)
		{
			Log.TraceEntry(new object[] { doc, tekst, hoyreJustert });

			var columnNode = doc.CreateElement("Columns");

			var verdiNode = doc.CreateElement("verdi");

			if (hoyreJustert)
			{
				var hojreAttr = doc.CreateAttribute("numeric");
				hojreAttr.Value = "1";
				columnNode.Attributes?.Append(hojreAttr);
			}

			// The text goes in through InnerXml, so it is HTML-encoded first to be stored as
			// literal text.
			verdiNode.InnerXml = WebUtility.HtmlEncode(tekst);
			columnNode.AppendChild(verdiNode);

			Log.TraceExit(columnNode);
			return columnNode;
		}

		/// <summary>
		/// CreateNEmptyColumns
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="rowNode"></param>
		/// <param name="n"></param>
		protected void CreateNEmptyColumns(XmlDocumentSerializable doc, XmlNode rowNode, int n)
		{
			// Appends n empty, left-aligned cells; n of zero or less adds nothing.
			for (var i = 1; i <= n; i++)
			{
				var colNode = LagKolonne(doc, string.Empty, false);
				rowNode.AppendChild(colNode);
			}
		}

		/// <summary>
		/// CreateColumnsFromValueList
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="rowNode"></param>
		/// <param name="valueList"></param>
		/// <param name="isNumeric"></param>
		protected void CreateColumnsFromValueList(XmlDocumentSerializable doc, XmlNode rowNode, List<string> valueList, bool isNumeric)
		{
			// Adds one cell per list entry in list order, all with the same numeric flag.
			foreach (var value in valueList)
			{
				var colNode = LagKolonne(doc, value, isNumeric);
				rowNode.AppendChild(colNode);
			}
		}

		/// <summary>
		/// CreateRowNode
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="isBold"></param>
		/// <returns></returns>
		protected XmlNode CreateRowNode(XmlDocumentSerializable doc, bool isBold)
		{
			// Creates the row detached; the caller must append it to a Tabell node.
			var rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");

			if (isBold)
			{
				var boldAttr = doc.CreateAttribute("bold");
				boldAttr.Value = "1";
				rowNode.Attributes?.Append(boldAttr);
			}

			return rowNode;
		}
	}
}
