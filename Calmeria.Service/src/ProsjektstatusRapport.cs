/*
 * Builds the project status report for the employee or user in the cargo, as one XML document. It
 * first looks up the project field setup of that employee or user and, if any exists, the matching
 * jobs. These are passed to the SQL query that produces the raw rows. Numeric job status values
 * are then replaced by enum names and the rows are formatted as eight columns. Finally the column
 * headings are swapped for localized names, with the first heading taken from the system setting
 * for the selected project field.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
	[Serializable]
	[GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - unsure if transactions are necessary.")]
	public class ProsjektstatusRapport : RapportBase
	{
		private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ProsjektstatusRapport));

		/// <summary>
		/// The report type is set here so the base class knows which report this instance is.
		/// </summary>
		public ProsjektstatusRapport()
		{
			_log.TraceEntry();
			_rapportType = RapportTypeEnum.ProsjektStatusrapport;
			_log.TraceExit();
		}

		public override List<XmlDocumentSerializable> HentRapport(SupportLibrary.Data.ITransactionHelper transaction)
		{
			_log.TraceEntry();
			var rprSql = new RapporteringSqlDB();
			var jobbService = new JobbService();
			var jobbListe = new LongIdOgStrengListe();
			var pfeltOppsett = new StringIdOgStringListe();
			SettSpraakkode();
			Tittel = WinTid.Prosjekt_ProsjektStatus;
			XmlDocumentSerializable rapportData;

			var pStatusCargo = RapportAssembler.CreateProjectStatusCargo(this);
			try
			{
				var pfeltListe = jobbService.ListPfeltOppsettPaaAnsattEllerBruker(pStatusCargo.AnsattNr, pStatusCargo.BrukerId);
				// With no field setup the job list stays empty and the query gets an empty list.
				if (pfeltListe.Count > 0)
				{
					jobbListe = jobbService.HentJobbListe(pfeltListe);
				}

				rapportData = rprSql.ProsjektStatusRapport(pStatusCargo, jobbListe, transaction);
			}
			catch (Exception ex)
			{
				_log.TraceCatch(ex);
				throw;
			}

			// Each Status element holds a number that is replaced by its JobbStatusEnum name; a
			// number with no enum member stays as its digits, and non-numeric text makes int.Parse
			// throw.
			foreach (XmlNode temp in rapportData.GetElementsByTagName("Status"))
			{
				var status = (JobbStatusEnum)int.Parse(temp.InnerText);
				temp.InnerText = status.ToString();
			}

			// Column order here must match the eight headings set in newNames below, position by
			// position.
			var fp = new FormatParameters
			{
				Kolonner = new[]
				{
					"Navn",
					"Jobb",
					"Forbruk",
					"Budsjett",
					"Avvik",
					"Startdato",
					"Sluttdato",
					"Status"
				},
				GruppeKolonner = new[]
				{
					"Navn",
					"Jobb"
				},
				DatoKolonner = new[]
				{
					"Startdato",
					"Sluttdato"
				},
				NumeriskeKolonner = new[]
				{
					"Forbruk",
					"Budsjett",
					"Avvik"
				}
			};
			rapportData = GenererRapportXML(rapportData, fp, true, false);

			var pfeltRapportBrukNavn = string.Empty;
			var nobber = new GrunndataService();
			// Picks the display name configured for the chosen project field; any other field type
			// leaves the first heading empty.
			switch (pStatusCargo.PfeltListe.PfeltType)
			{
				case PfeltTypeEnum.pfelt1:
					pfeltRapportBrukNavn = nobber.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt1, transaction);
					break;
				case PfeltTypeEnum.pfelt2:
					pfeltRapportBrukNavn = nobber.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt2, transaction);
					break;
				case PfeltTypeEnum.pfelt3:
					pfeltRapportBrukNavn = nobber.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt3, transaction);
					break;
				case PfeltTypeEnum.pfelt4:
					pfeltRapportBrukNavn = nobber.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt4, transaction);
					break;
				case PfeltTypeEnum.pfelt5:
					pfeltRapportBrukNavn = nobber.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt5, transaction);
					break;
			}
			// Index 0 replaces the Navn heading with the project field name and index 1 replaces
			// Jobb.
			var newNames = new string[8];
			newNames[0] = pfeltRapportBrukNavn;
			newNames[1] = WinTid.WinTid_Generell_Prosjekt;
			newNames[2] = WinTid.Forbruk;
			newNames[3] = WinTid.Budsjett;
			newNames[4] = WinTid.Avvik;
			newNames[5] = WinTid.Startdato;
			newNames[6] = WinTid.Sluttdato;
			newNames[7] = WinTid.WinTid_Generell_Status;
			rapportData = ByttKolonneOverskrifter(rapportData, newNames);
			_log.TraceExit(rapportData);
			return new List<XmlDocumentSerializable> { rapportData };
		}
	}
}
