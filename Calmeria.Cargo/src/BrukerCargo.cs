/*
 * Holds one user record as a serializable object with change tracking, validation rules and audit
 * support. Each data property setter compares the incoming value with the stored one and sets the
 * shared _isChanged flag when they differ. That flag is cleared only by the full constructor or
 * through the IsChanged setter. The parameterless constructor marks the object as new, while the
 * full constructor loads every field directly and marks it unchanged and not new. Enterprise
 * Library validation reads the attribute rules on the properties and calls the two
 * [SelfValidation] methods, and GetAuditData together with ListPropertiesExcludedFromAudit supply
 * the IAuditable data.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.AuditLog;
using Calmeria.Resources;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
	[Serializable]
	[HasSelfValidation]
	public class BrukerCargo:IAuditable
	{
		/// <summary>
		/// Starts from the field initializers below and marks the object as new; OriginalBrukerID
		/// stays String.Empty because only the full constructor assigns it.
		/// </summary>
		public BrukerCargo(): base()
		{
			_isNew = true;
		}

		/// <summary>
		/// Loads an existing record by assigning fields directly, so no setter side effect runs.
		/// BrukerId is kept as passed without trimming, though the getter still lowercases it on
		/// read. The EmployeeId rule on CanSeeEmployeeInReports is not applied, and no change is
		/// flagged.
		/// </summary>
		public BrukerCargo(string brukerId,string navn,int menyNr,string tilgangskode,string brukerBeskrivelse,bool passSkalEndres,bool passKanIkkeEndres,bool passEvig,int vedlikehold,DateTime opprettetDato,DateTime opprettetTid,DateTime sistEndretDato,DateTime sistEndreTid,string dummy1,string dummy2,int antallAnsatte,bool brukerKanGodkjenne,bool autoAvdTildelt,int employeeId,string spraakKode,bool kanSlettes,bool rettighetpersonaldata,bool godkjennKsted,bool godkjennProskjet,bool avgodkjennOverfoerte,int oppfolgingsOppsettId,int godkjenningsOppsettId,int applikasjonsOppsettId,int dagligOppfoelgingsOppsettId,string fullmaktBrukerId,bool fullmaktAktiv,DateTime fullmaktFraDato,bool kanDefinereOppsett,int skiftOppsettId,int teamOppsettId,int prossesOppsettId, string epostAdresse, bool fullAccessToSelf, bool overrideActivityAllocationRequirementForApproval, bool canSeeEmployeeInReports)
		{
			_brukerId = brukerId;
			// Keeps the id exactly as passed, untrimmed and in its original case; the field is
			// readonly, so later BrukerId edits leave it unchanged.
			_originalBrukerId = brukerId;
			_navn = navn;
			_menyNr = menyNr;
			_tilgangskode = tilgangskode;
			_brukerBeskrivelse = brukerBeskrivelse;
			_passSkalEndres = passSkalEndres;
			_passKanIkkeEndres = passKanIkkeEndres;
			_passEvig = passEvig;
			_vedlikehold = vedlikehold;
			_opprettetDato = opprettetDato;
			_opprettetTid = opprettetTid;
			_sistEndretDato = sistEndretDato;
			_sistEndreTid = sistEndreTid;
			_dummy1 = dummy1;
			_dummy2 = dummy2;
			_antallAnsatte = antallAnsatte;
			_brukerKanGodkjenne = brukerKanGodkjenne;
			_autoAvdTildelt = autoAvdTildelt;
			_employeeId = employeeId;
			_spraakKode = spraakKode;
			_kanSlettes = kanSlettes;
			_rettighetpersonaldata = rettighetpersonaldata;
			_godkjennKsted = godkjennKsted;
			_godkjennProskjet = godkjennProskjet;
			_avgodkjennOverfoerte = avgodkjennOverfoerte;
			_oppfolgingsOppsettId = oppfolgingsOppsettId;
			_godkjenningsOppsettId = godkjenningsOppsettId;
			_applikasjonsOppsettId = applikasjonsOppsettId;
			_dagligOppfoelgingOppsettId = dagligOppfoelgingsOppsettId;
			_fullmaktBrukerId = fullmaktBrukerId;
			_fullmaktAktiv = fullmaktAktiv;
			_fullAccessToSelf = fullAccessToSelf;
			_overrideActivityAllocationRequirementForApproval = overrideActivityAllocationRequirementForApproval;
			_fullmaktFraDato = fullmaktFraDato;
			_kanDefinereOppsett = kanDefinereOppsett;
			_epostAdresse = epostAdresse;
			_skiftOppsettId = skiftOppsettId;
			_teamOpsettId = teamOppsettId;
			_prosessOppsettId = prossesOppsettId;
			_canSeeEmployeeInReports = canSeeEmployeeInReports;
			// Both flags end false, so a freshly loaded record counts as existing and unmodified.
			_isChanged = false;
			_isNew = false;
		}

		/// <summary>
		/// Writes the field behind Dummy1 directly, so unlike assigning Dummy1 it does not set
		/// IsChanged. The value is not trimmed or checked here; the Dummy1 length rule applies only
		/// when the object is validated.
		/// </summary>
		public void SetDefaultPassword(string defaultPassword)
		{
			_dummy1 = defaultPassword;
		}

		/// <summary>
		/// Folds Vedlikehold and AutoAvdTildelt into a single allocation mode and splits it back
		/// again.
		/// </summary>
		public TildelingAvAnsatteEnum TildelingAvAnsatteType
		{
			get
			{
				// A Vedlikehold value outside 0 to 2 matches no case and yields Ingen. For
				// example, Vedlikehold 1 with AutoAvdTildelt true reads as AlleAnsatte, and the
				// flag is ignored.
				var tildelingAvAnsatteEnum = TildelingAvAnsatteEnum.Ingen;
				switch(Vedlikehold)
				{
					case 0:
						tildelingAvAnsatteEnum = AutoAvdTildelt == false ? TildelingAvAnsatteEnum.Ingen : 
							TildelingAvAnsatteEnum.Avdelingsvis;
						break;
					case 1:
						tildelingAvAnsatteEnum = TildelingAvAnsatteEnum.AlleAnsatte;
						break;
					case 2:
						tildelingAvAnsatteEnum = TildelingAvAnsatteEnum.KunSelvinnlagte;
						break;
				}

				return tildelingAvAnsatteEnum;
			}
			set
			{
				// Both underlying values are always written, so every mode other than Avdelingsvis
				// clears AutoAvdTildelt. An enum value not listed keeps the defaults 0 and false,
				// the same as Ingen. Example: setting Avdelingsvis stores Vedlikehold 0 and
				// AutoAvdTildelt true, and the getter then returns Avdelingsvis.
				var vedlikeholdNumerical = 0;
				var autoAvdTildelt = false;
				switch(value)
				{
					case TildelingAvAnsatteEnum.Ingen:
						vedlikeholdNumerical = 0;
						break;
					case TildelingAvAnsatteEnum.AlleAnsatte:
						vedlikeholdNumerical = 1;
						break;
					case TildelingAvAnsatteEnum.Avdelingsvis:
						vedlikeholdNumerical = 0;
						autoAvdTildelt = true;
						break;
					case TildelingAvAnsatteEnum.KunSelvinnlagte:
						vedlikeholdNumerical = 2;
						break;
				}

				// Going through the property setters rather than the fields makes IsChanged true
				// when either stored value differs.
				Vedlikehold = vedlikeholdNumerical;
				AutoAvdTildelt = autoAvdTildelt;
			}
		}

		/// <summary>
		/// Must hold 1 to 254 characters when validated. The setter trims and lowercases its input
		/// and the getter lowercases again, so a non-null read is always lowercase; null stays null
		/// in both directions.
		/// </summary>
		[StringLengthValidator(1, 254, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string BrukerId
		{
			get
			{
				return _brukerId == null ? null : _brukerId.ToLower();
			}

			set
			{
				if(_brukerId != value)
					_isChanged = true;
				_brukerId = value == null ? null : value.Trim().ToLower();
			}
		}

		[StringLengthValidator(0, 200, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string Navn
		{
			get
			{
				return _navn;
			}

			set
			{
				if(_navn != value)
					_isChanged = true;
				_navn = value;
			}
		}
		public int MenyNr
		{
			get
			{
				return _menyNr;
			}

			set
			{
				if(_menyNr != value)
					_isChanged = true;
				_menyNr = value;
			}
		}
		/// <summary>
		/// Validation allows at most one character, which the one-letter default below satisfies.
		/// </summary>
		[StringLengthValidator(0, 1, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string Tilgangskode
		{
			get
			{
				return _tilgangskode;
			}

			set
			{
				if(_tilgangskode != value)
					_isChanged = true;
				_tilgangskode = value;
			}
		}
		[StringLengthValidator(0, 80, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string BrukerBeskrivelse
		{
			get
			{
				return _brukerBeskrivelse;
			}

			set
			{
				if(_brukerBeskrivelse != value)
					_isChanged = true;
				_brukerBeskrivelse = value;
			}
		}
		public bool PassSkalEndres
		{
			get
			{
				return _passSkalEndres;
			}

			set
			{
				if(_passSkalEndres != value)
					_isChanged = true;
				_passSkalEndres = value;
			}
		}
		public bool PassKanIkkeEndres
		{
			get
			{
				return _passKanIkkeEndres;
			}

			set
			{
				if(_passKanIkkeEndres != value)
					_isChanged = true;
				_passKanIkkeEndres = value;
			}
		}
		public bool CanSeeEmployeeInReports
		{
			get
			{
				return _canSeeEmployeeInReports;
			}

			set
			{
				if (_canSeeEmployeeInReports != value)
					_isChanged = true;
				_canSeeEmployeeInReports = value;
			}
		}
		public bool PassEvig
		{
			get
			{
				return _passEvig;
			}

			set
			{
				if(_passEvig != value)
					_isChanged = true;
				_passEvig = value;
			}
		}
		/// <summary>
		/// Vedlikehold codes.
		/// </summary>
		public static class FullAccess
		{
			/// <summary>
			/// No maintenance access; the only code under which AutoAvdTildelt counts.
			/// </summary>
			public const int Nei = 0;
		}

		/// <summary>
		/// Validation accepts only 0, 1 and 2, the same codes that TildelingAvAnsatteType maps.
		/// </summary>
		[RangeValidator(0, RangeBoundaryType.Inclusive, 2, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public int Vedlikehold
		{
			get
			{
				return _vedlikehold;
			}

			set
			{
				if(_vedlikehold != value)
					_isChanged = true;
				_vedlikehold = value;
			}
		}
		public DateTime OpprettetDato
		{
			get
			{
				return _opprettetDato;
			}

			set
			{
				if(_opprettetDato != value)
					_isChanged = true;
				_opprettetDato = value;
			}
		}
		public DateTime OpprettetTid
		{
			get
			{
				return _opprettetTid;
			}

			set
			{
				if(_opprettetTid != value)
					_isChanged = true;
				_opprettetTid = value;
			}
		}
		public DateTime SistEndretDato
		{
			get
			{
				return _sistEndretDato;
			}

			set
			{
				if(_sistEndretDato != value)
					_isChanged = true;
				_sistEndretDato = value;
			}
		}
		public DateTime SistEndreTid
		{
			get
			{
				return _sistEndreTid;
			}

			set
			{
				if(_sistEndreTid != value)
					_isChanged = true;
				_sistEndreTid = value;
			}
		}
		/// <summary>
		/// Must be 1 to 16 characters on validation. A new object with its empty default therefore
		/// fails until a value is set, for example through SetDefaultPassword.
		/// </summary>
		[StringLengthValidator(1, 16, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string Dummy1
		{
			get
			{
				return _dummy1;
			}

			set
			{
				if(_dummy1 != value)
					_isChanged = true;
				_dummy1 = value;
			}
		}
		[StringLengthValidator(0, 20, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string Dummy2
		{
			get
			{
				return _dummy2;
			}

			set
			{
				if(_dummy2 != value)
					_isChanged = true;
				_dummy2 = value;
			}
		}
		public int AntallAnsatte
		{
			get
			{
				return _antallAnsatte;
			}

			set
			{
				if(_antallAnsatte != value)
					_isChanged = true;
				_antallAnsatte = value;
			}
		}
		public bool BrukerKanGodkjenne
		{
			get
			{
				return _brukerKanGodkjenne;
			}

			set
			{
				if(_brukerKanGodkjenne != value)
					_isChanged = true;
				_brukerKanGodkjenne = value;
			}
		}
		public bool AutoAvdTildelt
		{
			get
			{
				return _autoAvdTildelt;
			}

			set
			{
				if(_autoAvdTildelt != value)
					_isChanged = true;
				_autoAvdTildelt = value;
			}
		}
		public int EmployeeId
		{
			get
			{
				return _employeeId;
			}

			set
			{
				if(_employeeId != value)
					_isChanged = true;
				_employeeId = value;
				// Int32.MinValue is also the field's starting value. Setting it switches
				// CanSeeEmployeeInReports off by writing that field directly. Example: changing 42
				// to Int32.MinValue sets IsChanged and leaves CanSeeEmployeeInReports false. Any
				// other id leaves that flag as it was.
				if(_employeeId == Int32.MinValue)
				{
					_canSeeEmployeeInReports=false;
				}
			}
		}
		[StringLengthValidator(0, 3, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string SpraakKode
		{
			get
			{
				return _spraakKode;
			}

			set
			{
				if(_spraakKode != value)
					_isChanged = true;
				_spraakKode = value;
			}
		}
		public bool KanSlettes
		{
			get
			{
				return _kanSlettes;
			}

			set
			{
				if(_kanSlettes != value)
					_isChanged = true;
				_kanSlettes = value;
			}
		}
		public bool Rettighetpersonaldata
		{
			get
			{
				return _rettighetpersonaldata;
			}

			set
			{
				if(_rettighetpersonaldata != value)
					_isChanged = true;
				_rettighetpersonaldata = value;
			}
		}
		public bool GodkjennKsted
		{
			get
			{
				return _godkjennKsted;
			}

			set
			{
				if(_godkjennKsted != value)
					_isChanged = true;
				_godkjennKsted = value;
			}
		}
		public bool GodkjennProskjet
		{
			get
			{
				return _godkjennProskjet;
			}

			set
			{
				if(_godkjennProskjet != value)
					_isChanged = true;
				_godkjennProskjet = value;
			}
		}
		public bool AvgodkjennOverfoerte
		{
			get
			{
				return _avgodkjennOverfoerte;
			}

			set
			{
				if(_avgodkjennOverfoerte != value)
					_isChanged = true;
				_avgodkjennOverfoerte = value;
			}
		}
		[ObjectValidator]
		public int OppfolgingsOppsettId
		{
			get
			{
				return _oppfolgingsOppsettId;
			}

			set
			{
				if(_oppfolgingsOppsettId != value)
					_isChanged = true;
				_oppfolgingsOppsettId = value;
			}
		}
		[ObjectValidator]
		public int GodkjenningsOppsettId
		{
			get
			{
				return _godkjenningsOppsettId;
			}

			set
			{
				if(_godkjenningsOppsettId != value)
					_isChanged = true;
				_godkjenningsOppsettId = value;
			}
		}
		[ObjectValidator]
		public int ApplikasjonsOppsettId
		{
			get
			{
				return _applikasjonsOppsettId;
			}

			set
			{
				if(_applikasjonsOppsettId != value)
					_isChanged = true;
				_applikasjonsOppsettId = value;
			}
		}
		public int SkiftOppsettId
		{
			get
			{
				return _skiftOppsettId;
			}

			set
			{
				if(_skiftOppsettId != value)
					_isChanged = true;
				_skiftOppsettId = value;
			}
		}
		public int TeamOppsettId
		{
			get
			{
				return _teamOpsettId;
			}

			set
			{
				if(_teamOpsettId != value)
					_isChanged = true;
				_teamOpsettId = value;
			}
		}
		public int ProssesOppsettId
		{
			get
			{
				return _prosessOppsettId;
			}

			set
			{
				if(_prosessOppsettId != value)
					_isChanged = true;
				_prosessOppsettId = value;
			}
		}
		/// <summary>
		/// Empty passes this length rule, but ValidateFullmakt rejects an empty value while
		/// FullmaktAktiv is true.
		/// </summary>
		[StringLengthValidator(0, 254, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string FullmaktBrukerId
		{
			get
			{
				return _fullmaktBrukerId;
			}

			set
			{
				if(_fullmaktBrukerId != value)
					_isChanged = true;
				_fullmaktBrukerId = value;
			}
		}
		public bool FullmaktAktiv
		{
			get
			{
				return _fullmaktAktiv;
			}

			set
			{
				if(_fullmaktAktiv != value)
					_isChanged = true;
				_fullmaktAktiv = value;
			}
		}

		public bool FullAccessToSelf
		{
			get
			{
				return _fullAccessToSelf;
			}

			set
			{
				if(_fullAccessToSelf != value)
					_isChanged = true;
				_fullAccessToSelf = value;
			}
		}

		public bool OverrideActivityAllocationRequirementForApproval
		{
			get
			{
				return _overrideActivityAllocationRequirementForApproval;
			}

			set
			{
				// The assignment sits inside the difference check; the outcome is the same as in
				// the other setters.
				if(_overrideActivityAllocationRequirementForApproval != value)
				{
					_isChanged = true;
					_overrideActivityAllocationRequirementForApproval = value;
				}
			}
		}

		public DateTime FullmaktFraDato
		{
			get
			{
				return _fullmaktFraDato;
			}

			set
			{
				if(_fullmaktFraDato != value)
					_isChanged = true;
				_fullmaktFraDato = value;
			}
		}
		public bool KanDefinereOppsett
		{
			get
			{
				return _kanDefinereOppsett;
			}

			set
			{
				if(_kanDefinereOppsett != value)
					_isChanged = true;
				_kanDefinereOppsett = value;
			}
		}

		/// <summary>
		/// Has no attribute rule; it is checked only through ValidateEmail.
		/// </summary>
		public string EpostAdresse
		{
			get
			{
				return _epostAdresse;
			}

			set
			{
				if(_epostAdresse != value)
					_isChanged = true;
				_epostAdresse = value;
			}
		}

		/// <summary>
		/// Set by any data setter that receives a different value and never cleared by them;
		/// callers reset it through this setter.
		/// </summary>
		public bool IsChanged
		{
			get
			{
				if(_isChanged == true)
					return true;
				else
					return false;
			}

			set
			{
				_isChanged = value;
			}
		}
		[ObjectValidator]
		public int DagligOppfoelgingOppsettId
		{
			get
			{
				return _dagligOppfoelgingOppsettId;
			}

			set
			{
				if (_dagligOppfoelgingOppsettId != value)
				{
					_isChanged = true;
					_dagligOppfoelgingOppsettId = value;
				}
			}
		}

		/// <summary>
		/// True for objects made with the parameterless constructor until a caller changes it.
		/// </summary>
		public bool IsNew
		{
			get
			{
				return _isNew;
			}

			set
			{
				_isNew = value;
			}
		}

		public string OriginalBrukerID
		{
			get
			{
				return _originalBrukerId;
			}
		}

		/// <summary>
		/// MemberwiseClone gives a shallow copy that also carries IsChanged, IsNew and
		/// OriginalBrukerID. Every field is a value type or an immutable string, so the copy shares
		/// no mutable state with the source.
		/// </summary>
		public BrukerCargo Copy()
		{
			return (BrukerCargo)this.MemberwiseClone();
		}

		/// <summary>
		/// Enterprise Library calls this during validation because the class carries
		/// [HasSelfValidation]. The e-mail check itself is done by EmailHelper, which receives this
		/// object as the target for any result.
		/// </summary>
		[SelfValidation]
		public void ValidateEmail(ValidationResults results)
		{
			EmailHelper.ValidatePersonEmail(EpostAdresse, results, this, true);
		}

		[SelfValidation]
		public void ValidateFullmakt(ValidationResults results)
		{
			// Both checks run only while FullmaktAktiv is true, and both can add a result in the
			// same pass; each result key names both properties involved. FullmaktFraDato counts as
			// missing while it still equals the WinTid minimum date that the field starts with.
			if(_fullmaktAktiv)
			{
				if(_fullmaktBrukerId == string.Empty)
				{
					results.AddResult(new ValidationResult(WinTid.Validation_BrukerCargo_FullMaktBrukerIDRequiredWhenFullmaktAktiv, this, "FullmaktBrukerID, FullmaktAktiv", null, null));
				}

				if(_fullmaktFraDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
				{
					results.AddResult(new ValidationResult(WinTid.Validation_BrukerCargo_FullMaktFraDatoRequiredWhenFullmaktAktiv, this, "FullmaktFraDato, FullmaktAktiv", null, null));
				}
			}
		}

		public System.Collections.Generic.Dictionary<AuditLogDataKey, object> GetAuditData()
		{
			var auditData = AuditableExtensions.GetProperties(this);
			return auditData;
		}

		/// <summary>
		/// These are left out of the audit data: derived values, timestamps that change on every
		/// save, the password in Dummy1, and Dummy2.
		/// </summary>
		public string[] ListPropertiesExcludedFromAudit()
		{
			// The entries are property names spelled exactly as declared, such as OriginalBrukerID
			// with a capital ID, so they must be kept in step with any property rename.
			return new[] { "OriginalBrukerID", "TildelingAvAnsatteType", "SistEndretDato", "SistEndreTid", "Dummy1", "Dummy2", "HasAccessToAllPositions" };
		}
		/// <summary>
		/// Compares the already lowercased BrukerId with the constant using ordinal, case-sensitive
		/// string equality. It is computed, so it has no field and no change tracking.
		/// </summary>
		public bool HasAccessToAllPositions { get { return BrukerId == PublicConstants.AutomaticExportUserId; } }

		private bool _passSkalEndres;
		private bool _passKanIkkeEndres;
		private bool _canSeeEmployeeInReports;
		private bool _passEvig;
		private int _vedlikehold;
		private int _antallAnsatte;
		private bool _brukerKanGodkjenne;
		private bool _autoAvdTildelt;
		private bool _rettighetpersonaldata;
		private bool _godkjennKsted;
		private bool _godkjennProskjet;
		private bool _avgodkjennOverfoerte;
		private bool _fullmaktAktiv;
		private bool _fullAccessToSelf;
		private bool _overrideActivityAllocationRequirementForApproval;
		private bool _kanDefinereOppsett;
		private string _brukerId = String.Empty ;
		/// <summary>
		/// Readonly: only the full constructor assigns it; otherwise it stays String.Empty.
		/// </summary>
		private readonly string _originalBrukerId = String.Empty ;
		private string _navn = String.Empty;
		private int _menyNr = Int32.MinValue ;
		private string _tilgangskode = "S" ;
		private string _brukerBeskrivelse = String.Empty;
		/// <summary>
		/// Date fields start at the WinTid minimum date from PublicConstants, and ValidateFullmakt
		/// treats that value as unset for FullmaktFraDato.
		/// </summary>
		private DateTime _opprettetDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ;
		private DateTime _opprettetTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ;
		/// <summary>
		/// Evaluated separately for each instance when the object is created, so it holds that
		/// day's date with no time part; the full constructor overwrites it.
		/// </summary>
		private DateTime _sistEndretDato = DateTime.Now.Date ;
		private DateTime _sistEndreTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ;
		private string _dummy1 = string.Empty;
		private string _dummy2 = string.Empty;
		/// <summary>
		/// Int32.MinValue is the starting value here and for the setting id fields below; setting
		/// EmployeeId back to it also clears CanSeeEmployeeInReports.
		/// </summary>
		private int _employeeId = Int32.MinValue ;
		private string _spraakKode = string.Empty;
		/// <summary>
		/// KanSlettes starts true; every other bool field starts false.
		/// </summary>
		private bool _kanSlettes = true ;
		private int _oppfolgingsOppsettId = Int32.MinValue ;
		private int _godkjenningsOppsettId = Int32.MinValue ;
		private int _applikasjonsOppsettId = Int32.MinValue ;
		private int _dagligOppfoelgingOppsettId = Int32.MinValue ;
		private string _fullmaktBrukerId = string.Empty;
		private DateTime _fullmaktFraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private bool _isChanged = false ;
		private bool _isNew = false ;
		private string _epostAdresse = String.Empty;
		private int _skiftOppsettId = Int32.MinValue ;
		private int _teamOpsettId = Int32.MinValue ;
		private int _prosessOppsettId = Int32.MinValue ;
	}
}
