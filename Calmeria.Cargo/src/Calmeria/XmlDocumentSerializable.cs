/*
 * XML document that survives ISerializable serialization by storing its whole markup as one
 * string, and that can rewrite report values into display text in place. GetObjectData writes
 * OuterXml under the key "OuterXml", and the protected constructor reads that key back with
 * LoadXml, so both must keep the same key. FormatXmlElemets walks the grandchildren of the root
 * element and passes each one, with its parent, to FormatChildNode. FormatChildNode picks a
 * conversion by comparing the lowercased element name with names from several report enums.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Runtime.Serialization;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using Calmeria.Cargo;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria
{
	[Serializable]
	public class XmlDocumentSerializable: XmlDocument, ISerializable
	{

		#region Constructors
	
		protected XmlDocumentSerializable(SerializationInfo info, StreamingContext context) 
			: base()
		{
			// XmlResolver is cleared before LoadXml so that references to outside resources in the
			// stored markup are not fetched during parsing.
			XmlResolver = null;
			LoadXml(info.GetString("OuterXml"));
		}
	
		public XmlDocumentSerializable() : base(){}

		/// <summary>
		/// Takes a copy of the given document, loaded the same way as in the deserializing constructor.
		/// </summary>
		public XmlDocumentSerializable(XmlDocument document) : base()
		{
			XmlResolver = null;
			LoadXml(document.OuterXml);
		}
		
		#endregion
		
		#region Public Methods

		/// <summary>
		/// Any override should still add OuterXml, because the deserializing constructor reads that
		/// value and cannot rebuild the document without it.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("OuterXml", OuterXml);		
		} 

		public XmlDocumentSerializable FormatXmlElemets()
		{
		    Log.TraceEntry(this);
            try
		    {
                // Only two levels are visited: each child of the root is treated as a row and each
                // of its children as a field. Deeper nodes and attributes stay unchanged. On an
                // exception the error is traced and rethrown, and fields already rewritten before
                // the failure keep their new text.
                foreach (XmlNode parentNode in DocumentElement) 
                    foreach (XmlNode childNode in parentNode.ChildNodes)
                        FormatChildNode(childNode, parentNode);
		    }
		    catch (Exception exception)
		    {
                Log.TraceCatch(exception);
		        throw;
		    }
            Log.TraceExit(this);
			return this;
		}
	
		static void FormatChildNode(XmlNode cNode, XmlNode pNode)
		{
            // Element names are lowercased before the comparison, and the first matching branch
            // wins, so the order of these checks decides which conversion a name gets.
            if (cNode.Name.ToLower() == FravaerRaportEnum.fravaerfradato.ToString())
            {
                // The start date is cut to a short date. For a part-day absence, a non-empty
                // sibling fravaerfratid is parsed and appended as a short time after a space.
                // Siblings are found by exact, case-sensitive name, unlike cNode, and Int2bool
                // receives null when isalldayabsence is absent.
                DateTime dt = DateTime.Parse(cNode.InnerText);
                bool isAllDayAbsence = DataHelper.Int2bool(pNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name == FravaerRaportEnum.isalldayabsence.ToString())?.InnerText);

                cNode.InnerText = DataHelper.ConvertToShortDateString(dt);
                if (!isAllDayAbsence)
                {
                    string fratid = pNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name == FravaerRaportEnum.fravaerfratid.ToString())?.InnerText;
                    if (!string.IsNullOrEmpty(fratid))
                        cNode.InnerText = cNode.InnerText + " " + DataHelper.ConvertToShortTimeString(DateTime.Parse(fratid));
                }
            }
            else if (cNode.Name.ToLower() == FravaerRaportEnum.fravaertildato.ToString())
            {

                // Same steps as the start date, using fravaertiltid for the time part.
                DateTime dt = DateTime.Parse(cNode.InnerText);
                bool isAllDayAbsence = DataHelper.Int2bool(pNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name == FravaerRaportEnum.isalldayabsence.ToString())?.InnerText);

                cNode.InnerText = DataHelper.ConvertToShortDateString(dt);
                if (!isAllDayAbsence)
                {
                    string tiltid = pNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name == FravaerRaportEnum.fravaertiltid.ToString())?.InnerText;
                    if (!string.IsNullOrEmpty(tiltid))
                        cNode.InnerText = cNode.InnerText + " " + DataHelper.ConvertToShortTimeString(DateTime.Parse(tiltid));
                }
            }
            else if(cNode.Name.ToLower()==FravaerRaportEnum.antallfravdager.ToString())
			{
			    // An empty element becomes 0.00. Otherwise the text is converted by
			    // KonverterTilTall and shown with two decimals in the current culture, so a value
			    // of 2.5 becomes 2.50 or 2,50.
			    cNode.InnerText = cNode.InnerXml.Length == 0
			        ? string.Format(@"{0:0.00}", 0)
			        : string.Format(@"{0:0.00}", StringParser.KonverterTilTall(cNode.InnerText));
			}
            else if (cNode.Name.ToLower() == FravaerRaportEnum.absencepercentage.ToString())
			{
			    // If the text lacks the current culture's decimal separator, every "." is replaced
			    // by "," before double.Parse; otherwise the text is parsed as it is. The number
			    // only decides visibility: a positive value is re-read through KonverterTilTall
			    // and shown with one decimal, and zero or less becomes empty.
			    var number = cNode.InnerText.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, 0, cNode.InnerText.Length, StringComparison.Ordinal) == -1 
                    ? double.Parse(cNode.InnerText.Replace(@".", @",")) // format comes from sql use "." as decimal separator so change it to ",". If the number already have a "," as decimalseparator it is parsed directly
                    : double.Parse(cNode.InnerText);

                cNode.InnerText = number > 0 ? string.Format(@"{0:0.0}", StringParser.KonverterTilTall(cNode.InnerText)) : string.Empty;
			}
            else if (cNode.Name.ToLower() == FravaerRaportEnum.sumfravtid.ToString())
            {
                var number = cNode.InnerText.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, 0, cNode.InnerText.Length, StringComparison.Ordinal) == -1
                    ? double.Parse(cNode.InnerText.Replace(@".", @","))
                    : double.Parse(cNode.InnerText);

                // The number, read the same way as the percentage, is turned into display text by
                // Konverter100Til60deler.
                cNode.InnerText = DataHelper.Konverter100Til60deler(number);
            }
            else if (cNode.Name.ToLower() == RegistreringKorreksjonRapportEnum.korr_dato.ToString())
            {
                cNode.InnerText = DataHelper.ConvertToShortDateString(DateTime.Parse(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == RegistreringKorreksjonRapportEnum.korr_opprettet.ToString())
            {
                cNode.InnerText = DataHelper.ConvertToShortDateTimeString(DateTime.Parse(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == RegistreringKorreksjonRapportEnum.gm_tid.ToString())
            {
                // TimeSpan.ToString gives hh:mm:ss, so a value at half past seven becomes
                // 07:30:00.
                cNode.InnerText = DateTime.Parse(cNode.InnerText).TimeOfDay.ToString();
            }
			else if (cNode.Name.ToLower() == RegistreringKorreksjonRapportEnum.ny_tid.ToString())
            {
                cNode.InnerText = DateTime.Parse(cNode.InnerText).TimeOfDay.ToString();
            }
            else if (cNode.Name.ToLower() == TilleggRegistreringerRapportEnum.dato.ToString())
            {
                cNode.InnerText = DataHelper.ConvertToShortDateString(DateTime.Parse(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == TilleggRegistreringerRapportEnum.deler_uttak_antall.ToString())
            {
                cNode.InnerText = string.Format(@"{0:0.00}", StringParser.KonverterTilTall(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == TilleggRegistreringerRapportEnum.FraDato.ToString().ToLower())
            {
                // FraDato and TilDato are mixed-case enum members, so their names are lowercased
                // too; otherwise they could never equal the lowercased element name.
                cNode.InnerText = DataHelper.ConvertToShortDateString(DateTime.Parse(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == TilleggRegistreringerRapportEnum.TilDato.ToString().ToLower())
            {
                cNode.InnerText = DataHelper.ConvertToShortDateString(DateTime.Parse(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == TilleggRegistreringerRapportEnum.frakl.ToString())
            {
                cNode.InnerText = DataHelper.ConvertToShortTimeString(DateTime.Parse(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == TilleggRegistreringerRapportEnum.tilkl.ToString())
            {
                cNode.InnerText = DataHelper.ConvertToShortTimeString(DateTime.Parse(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == ResultatPrDatoRapportEnum.dato.ToString())
            {
                cNode.InnerText = DataHelper.ConvertToShortTimeString(DateTime.Parse(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == OvertidMedBegrunnelseRapportEnum.dato.ToString())
            {
                cNode.InnerText = DataHelper.ConvertToShortTimeString(DateTime.Parse(cNode.InnerText));
            }
            else if (cNode.Name.ToLower() == ResultatPrDatoRapportEnum.resultat_timer.ToString())
			{
                // Read with the same separator handling as the percentage, then converted by
                // Konverter100Til60deler.
                var number = cNode.InnerText.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, 0, cNode.InnerText.Length) == -1 
                    ? double.Parse(cNode.InnerText.Replace(@".", @",")) // format comes from sql use "." as decimal separator so change it to ",". If the number already have a "," as decimalseparator it is parsed directly
                    : double.Parse(cNode.InnerText);

		        cNode.InnerText = DataHelper.Konverter100Til60deler(number);
			}
			else if (cNode.Name.ToLower() == ResultatPrDatoRapportEnum.resultat_dager.ToString())
			{
			    // Only content of two or more characters is reformatted to two decimals. A
			    // one-character value such as 5 is kept as it stands.
			    if (cNode.InnerXml.Length > 1)
			    {
			        cNode.InnerText = string.Format(@"{0:0.00}", StringParser.KonverterTilTall(cNode.InnerText));
			    }
			}
		}
		#endregion
	
        #region Private
        // ReSharper disable once InconsistentNaming
        static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(XmlDocumentSerializable));
        #endregion

    }
}
