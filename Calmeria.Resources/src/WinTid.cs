namespace Calmeria.Resources {
    public partial class WinTid {
        
        /// <summary>
        ///   Looks up a localized string similar to OT2.
        /// </summary>
        public static string MinimumOT2 {
            // Every getter in this class follows the same rule. It looks up the key passed to
            // GetString, not the property name, in the culture held by resourceCulture. If
            // resourceCulture is null, the lookup uses the calling thread's current UI culture. A
            // missing entry falls back through parent cultures to the neutral resources. If the
            // key is absent everywhere, the result is null, so callers that format or concatenate
            // the value must handle null.
            get {
                return ResourceManager.GetString("MinimumOT2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OT3.
        /// </summary>
        public static string MinimumOT3 {
            // The key literal must match the resource name exactly, since lookups are
            // case-sensitive by default. Renaming this property leaves the lookup intact, but
            // editing the string breaks it.
            get {
                return ResourceManager.GetString("MinimumOT3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maks overtidskode.
        /// </summary>
        public static string MinimumOvertime {
            // The neutral text for this key reads "Maks" while the property and key say Minimum.
            // Callers get whatever the resources hold, so go by the text when choosing where to
            // show it.
            get {
                return ResourceManager.GetString("MinimumOvertime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min/Maks overtidsregler.
        /// </summary>
        public static string MinimumRule {
            // The value is fetched again on every read and never cached here. A culture change
            // between two reads can therefore return different text for the same property.
            get {
                return ResourceManager.GetString("MinimumRule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min overtidskode.
        /// </summary>
        public static string MinimumTimeForOvertime {
            // If the resource stored under this key is not a string, GetString throws
            // InvalidOperationException instead of returning text.
            get {
                return ResourceManager.GetString("MinimumTimeForOvertime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to kan ikke slette tabellinje som er i bruk i datasettet..
        /// </summary>
        public static string MinMaxCouldNotDeleteInUse {
            // The neutral text starts in lower case, so it is meant to follow other text in a
            // sentence. Showing it on its own leaves a lower-case opening.
            get {
                return ResourceManager.GetString("MinMaxCouldNotDeleteInUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to kan ikke slette raden fordi aktive overtidsberegninger er knyttet til denne regelen..
        /// </summary>
        public static string MinMaxCouldNotDeleteRule {
            // This text starts in lower case too, so callers are expected to put a subject or
            // prefix in front of it.
            get {
                return ResourceManager.GetString("MinMaxCouldNotDeleteRule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min/Maks overtidsreglene er ikke i overensstemmelse med tariffene..
        /// </summary>
        public static string MinMaxOvertimeRules {
            // The wording ties these rules to the tariffs, so this message belongs to a check
            // across rule sets rather than to a single row.
            get {
                return ResourceManager.GetString("MinMaxOvertimeRules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum en ovetidsregel må inneholde Min og Maks overtid..
        /// </summary>
        public static string MinMaxOvertimRule {
            // The key spells "Overtim" without the final e. Any lookup by name must use this exact
            // spelling, or it finds nothing.
            get {
                return ResourceManager.GetString("MinMaxOvertimRule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Fordeling_NoAssignableHoursFound.
        /// </summary>
        public static string MinTidBM_Fordeling_NoAssignableHoursFound {
            // The neutral value is a token of the form TBM_..., not readable text. Unless a
            // culture-specific resource set overrides this key, users see that token as is.
            get {
                return ResourceManager.GetString("MinTidBM_Fordeling_NoAssignableHoursFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Generell_VelgMinstEtProsjekt.
        /// </summary>
        public static string MinTidBM_Generell_VelgMinstEtProsjekt {
            // Like the other MinTidBM_ entries, this falls back to a TBM_ token. The property name
            // adds a MinTid prefix that the token itself does not carry.
            get {
                return ResourceManager.GetString("MinTidBM_Generell_VelgMinstEtProsjekt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_MinSide_PassordEndretOK.
        /// </summary>
        public static string MinTidBM_MinSide_PassordEndretOK {
            // This falls back to a token when no localized text exists for the current culture, so
            // shipping a culture without this key shows the raw name.
            get {
                return ResourceManager.GetString("MinTidBM_MinSide_PassordEndretOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Passord_PassordMaaByttes.
        /// </summary>
        public static string MinTidBM_Passord_PassordMaaByttes {
            // This is a token fallback. Each of the password messages has its own key, so each
            // must be translated separately.
            get {
                return ResourceManager.GetString("MinTidBM_Passord_PassordMaaByttes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Passord_PassordUtloper.
        /// </summary>
        public static string MinTidBM_Passord_PassordUtloper {
            // The key is distinct from the one on the next property, which adds a MinSide suffix.
            // The two are not interchangeable, even though their fallbacks look alike.
            get {
                return ResourceManager.GetString("MinTidBM_Passord_PassordUtloper", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Passord_PassordUtloperMinSide.
        /// </summary>
        public static string MinTidBM_Passord_PassordUtloperMinSide {
            // This variant carries the MinSide suffix and is a separate entry from the plain
            // PassordUtloper key above.
            get {
                return ResourceManager.GetString("MinTidBM_Passord_PassordUtloperMinSide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Prosjekt_AlleTreffFiltrert.
        /// </summary>
        public static string MinTidBM_Prosjekt_AlleTreffFiltrert {
            // This falls back to a token when no culture-specific text exists.
            get {
                return ResourceManager.GetString("MinTidBM_Prosjekt_AlleTreffFiltrert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Prosjekt_ProjectHasInactivatedPfields.
        /// </summary>
        public static string MinTidBM_Prosjekt_ProjectHasInactivatedPfields {
            // The key mixes English with the TBM_ prefix. It must still be matched exactly as
            // written.
            get {
                return ResourceManager.GetString("MinTidBM_Prosjekt_ProjectHasInactivatedPfields", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_DagInneharRegistreringer.
        /// </summary>
        public static string MinTidBM_Redigering_DagInneharRegistreringer {
            // This falls back to a token. The Redigering entries below all follow the same pattern
            // and need their own translations.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_DagInneharRegistreringer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_FravaerskodeFinneIkke.
        /// </summary>
        public static string MinTidBM_Redigering_FravaerskodeFinneIkke {
            // This is a token fallback for the edit view.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_FravaerskodeFinneIkke", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_JobbFinneIkke.
        /// </summary>
        public static string MinTidBM_Redigering_JobbFinneIkke {
            // This is a token fallback for the edit view.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_JobbFinneIkke", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_KostnadsstedFinneIkke.
        /// </summary>
        public static string MinTidBM_Redigering_KostnadsstedFinneIkke {
            // This is a token fallback for the edit view.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_KostnadsstedFinneIkke", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_NesteRegistreringBryterLogiskSammenheng.
        /// </summary>
        public static string MinTidBM_Redigering_NesteRegistreringBryterLogiskSammenheng {
            // This is a token fallback, and this key is one of the longest in the class. Keep it
            // in sync with the resource file character for character.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_NesteRegistreringBryterLogiskSammenheng", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_ObligatoriskeFelterMangler.
        /// </summary>
        public static string MinTidBM_Redigering_ObligatoriskeFelterMangler {
            // This key is separate from the ForTillegg variant that follows. Each one needs its
            // own entry.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_ObligatoriskeFelterMangler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_ObligatoriskeFelterManglerForTillegg.
        /// </summary>
        public static string MinTidBM_Redigering_ObligatoriskeFelterManglerForTillegg {
            // This key adds the ForTillegg suffix to the previous one and is looked up
            // independently.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_ObligatoriskeFelterManglerForTillegg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_OvertidskodeFinneIkke.
        /// </summary>
        public static string MinTidBM_Redigering_OvertidskodeFinneIkke {
            // This is a token fallback for the edit view.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_OvertidskodeFinneIkke", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_RegistreringerSammeTidspunktStottesIkke.
        /// </summary>
        public static string MinTidBM_Redigering_RegistreringerSammeTidspunktStottesIkke {
            // This is a token fallback for the edit view.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_RegistreringerSammeTidspunktStottesIkke", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_RegistreringstypeFinneIkke.
        /// </summary>
        public static string MinTidBM_Redigering_RegistreringstypeFinneIkke {
            // This key differs from the IkkeValgt entry below only in its last word. Both must
            // exist separately.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_RegistreringstypeFinneIkke", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_RegistreringstypeIkkeValgt.
        /// </summary>
        public static string MinTidBM_Redigering_RegistreringstypeIkkeValgt {
            // This is a token fallback for the edit view.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_RegistreringstypeIkkeValgt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_SletteAdvarsel.
        /// </summary>
        public static string MinTidBM_Redigering_SletteAdvarsel {
            // The key is distinct from MinTidBM_SletteAdvarsel_Registrering further down, even
            // though both are delete warnings.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_SletteAdvarsel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_TilleggetFinneIkke.
        /// </summary>
        public static string MinTidBM_Redigering_TilleggetFinneIkke {
            // This is a token fallback for the edit view.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_TilleggetFinneIkke", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_UgyldigRegistreringsRekkefolge.
        /// </summary>
        public static string MinTidBM_Redigering_UgyldigRegistreringsRekkefolge {
            // This is a token fallback for the edit view.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_UgyldigRegistreringsRekkefolge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Redigering_ValideringAvRegistreringFeilet.
        /// </summary>
        public static string MinTidBM_Redigering_ValideringAvRegistreringFeilet {
            // This is a token fallback for the edit view.
            get {
                return ResourceManager.GetString("MinTidBM_Redigering_ValideringAvRegistreringFeilet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Antall feltet må ha verdi..
        /// </summary>
        public static string MinTidBM_Registrering_AntallFeltetManglerVerdi {
            // Unlike most of its MinTidBM_ neighbours, this entry has readable neutral text rather
            // than a token.
            get {
                return ResourceManager.GetString("MinTidBM_Registrering_AntallFeltetManglerVerdi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Avkrysning i én eller flere sjekkbokser mangler..
        /// </summary>
        public static string MinTidBM_Registrering_SjekkBoksManglerVerdi {
            // This entry also has readable neutral text.
            get {
                return ResourceManager.GetString("MinTidBM_Registrering_SjekkBoksManglerVerdi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Resultater_AntPeriodeDagerForMange.
        /// </summary>
        public static string MinTidBM_Resultater_AntPeriodeDagerForMange {
            // This is a token fallback on the results screen.
            get {
                return ResourceManager.GetString("MinTidBM_Resultater_AntPeriodeDagerForMange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Resultater_AvgodkjenningOK.
        /// </summary>
        public static string MinTidBM_Resultater_AvgodkjenningOK {
            // This is a token fallback. The key uses OK in capitals, while the next one uses Ok,
            // and the exact case matters to the lookup.
            get {
                return ResourceManager.GetString("MinTidBM_Resultater_AvgodkjenningOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Resultater_GodkjenningOk.
        /// </summary>
        public static string MinTidBM_Resultater_GodkjenningOk {
            // The key is spelled "GodkjenningOk" with a lower-case k. Matching it as OK would find
            // nothing under the default case-sensitive lookup.
            get {
                return ResourceManager.GetString("MinTidBM_Resultater_GodkjenningOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Resultater_GodkjenningPeriodeOk.
        /// </summary>
        public static string MinTidBM_Resultater_GodkjenningPeriodeOk {
            // The key ends in Ok with a lower-case k, like the previous property.
            get {
                return ResourceManager.GetString("MinTidBM_Resultater_GodkjenningPeriodeOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_SletteAdvarsel_Registrering.
        /// </summary>
        public static string MinTidBM_SletteAdvarsel_Registrering {
            // This is a token fallback. It is a separate entry from the Redigering delete warning
            // above.
            get {
                return ResourceManager.GetString("MinTidBM_SletteAdvarsel_Registrering", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_ValideringOppSettIBrukAvKnyttninger.
        /// </summary>
        public static string MinTidBM_ValideringOppSettIBrukAvKnyttninger {
            // This is a token fallback for validation messages.
            get {
                return ResourceManager.GetString("MinTidBM_ValideringOppSettIBrukAvKnyttninger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_ValideringTeamknyttingElementFinnesIBase.
        /// </summary>
        public static string MinTidBM_ValideringTeamknyttingElementFinnesIBase {
            // This is a token fallback for the team-link validation messages.
            get {
                return ResourceManager.GetString("MinTidBM_ValideringTeamknyttingElementFinnesIBase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_ValideringTeamknyttingKopieringFeilet.
        /// </summary>
        public static string MinTidBM_ValideringTeamknyttingKopieringFeilet {
            // This is a token fallback.
            get {
                return ResourceManager.GetString("MinTidBM_ValideringTeamknyttingKopieringFeilet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_ValideringTeamknyttingLagreEndringerForKopiering.
        /// </summary>
        public static string MinTidBM_ValideringTeamknyttingLagreEndringerForKopiering {
            // This is a token fallback.
            get {
                return ResourceManager.GetString("MinTidBM_ValideringTeamknyttingLagreEndringerForKopiering", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_ValideringTeamknyttingLikeelimenterKopieres.
        /// </summary>
        public static string MinTidBM_ValideringTeamknyttingLikeelimenterKopieres {
            // The key contains "Likeelimenter" exactly as written, and the lookup needs that
            // spelling.
            get {
                return ResourceManager.GetString("MinTidBM_ValideringTeamknyttingLikeelimenterKopieres", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_ValideringTeamknyttingSammeEirerPaaProsess.
        /// </summary>
        public static string MinTidBM_ValideringTeamknyttingSammeEirerPaaProsess {
            // The key contains "Eirer" exactly as written, and the lookup needs that spelling.
            get {
                return ResourceManager.GetString("MinTidBM_ValideringTeamknyttingSammeEirerPaaProsess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_ValideringTeamknyttingValgteIntervall.
        /// </summary>
        public static string MinTidBM_ValideringTeamknyttingValgteIntervall {
            // This is a token fallback.
            get {
                return ResourceManager.GetString("MinTidBM_ValideringTeamknyttingValgteIntervall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MinTid Mobil.
        /// </summary>
        public static string MinTidMobile {
            // This is a product label. Translations may keep it unchanged.
            get {
                return ResourceManager.GetString("MinTidMobile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WinTid base-modulen inneholder tidsmanagement med registreringer som grunnlag for beregning og godkjenning av avvik med saldosystem.
        /// </summary>
        public static string MinTid_About_BaseModule {
            // This is long descriptive text. Translations can differ widely in length, so layouts
            // should not assume the neutral size.
            get {
                return ResourceManager.GetString("MinTid_About_BaseModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You need to provide a certificate file ending with .pfx! (X509 format).
        /// </summary>
        public static string MinTid_About_CertificateFileRequired {
            // The text names the .pfx extension. It only matches the behaviour if the upload check
            // elsewhere uses the same extension.
            get {
                return ResourceManager.GetString("MinTid_About_CertificateFileRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You need to import a file with filetype .pfx (X509 format supported)!.
        /// </summary>
        public static string MinTid_About_CertificateInvalidType {
            // This is the companion message for a file of the wrong type, separate from the
            // missing-file message above.
            get {
                return ResourceManager.GetString("MinTid_About_CertificateInvalidType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully created and imported the certificate.
        /// </summary>
        public static string MinTid_About_CertificateSaveSuccess {
            // This is shown after a successful import, as the counterpart to the error texts
            // above.
            get {
                return ResourceManager.GetString("MinTid_About_CertificateSaveSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import and create a new signing certificate.
        /// </summary>
        public static string MinTid_About_CertificateTitle {
            // This is the heading for the certificate import section.
            get {
                return ResourceManager.GetString("MinTid_About_CertificateTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Certificate details.
        /// </summary>
        public static string MinTid_About_CurrentCertificateDetailTitle {
            // This is a title for the details of the certificate already installed.
            get {
                return ResourceManager.GetString("MinTid_About_CurrentCertificateDetailTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current certificate.
        /// </summary>
        public static string MinTid_About_CurrentCertificateTitle {
            // This is a title for the current certificate.
            get {
                return ResourceManager.GetString("MinTid_About_CurrentCertificateTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Certificate is valid until:.
        /// </summary>
        public static string MinTid_About_CurrentCertificateValidUntil {
            // The text ends in a colon, so callers are expected to append a date after it.
            get {
                return ResourceManager.GetString("MinTid_About_CurrentCertificateValidUntil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You need to provide a minwintid license file ending with .lic (ASCII format)!.
        /// </summary>
        public static string MinTid_About_LicenceFileRequired {
            // The text names the .lic extension. It only matches the behaviour if the upload check
            // uses the same extension.
            get {
                return ResourceManager.GetString("MinTid_About_LicenceFileRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You need to import a file with filetype .lic (ASCII format)!.
        /// </summary>
        public static string MinTid_About_LicenceInvalidType {
            // This is the wrong-type message for the licence upload, kept separate from the
            // missing-file message.
            get {
                return ResourceManager.GetString("MinTid_About_LicenceInvalidType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully replaced your exising minTid license file with the newly uploaded valid license file.
        /// </summary>
        public static string MinTid_About_LicenceSaveSuccess {
            // This is the success text for a licence upload. It says the existing licence is
            // replaced.
            get {
                return ResourceManager.GetString("MinTid_About_LicenceSaveSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modules in use.
        /// </summary>
        public static string MinTid_About_Modules {
            // This is the heading for the list of modules.
            get {
                return ResourceManager.GetString("MinTid_About_Modules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Module is in use.
        /// </summary>
        public static string MinTid_About_ModuleUsed {
            // This is a per-module marker text.
            get {
                return ResourceManager.GetString("MinTid_About_ModuleUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string MinTid_About_NewCertificatePassword {
            // This is the label for the certificate password field.
            get {
                return ResourceManager.GetString("MinTid_About_NewCertificatePassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create and import certificate.
        /// </summary>
        public static string MinTid_About_NewCertificateSubmit {
            // This is the caption for the certificate submit button.
            get {
                return ResourceManager.GetString("MinTid_About_NewCertificateSubmit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New minTid certificate file.
        /// </summary>
        public static string MinTid_About_NewCertificateTitle {
            // This is the title for the new certificate file.
            get {
                return ResourceManager.GetString("MinTid_About_NewCertificateTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import and replace license.
        /// </summary>
        public static string MinTid_About_NewLicenceSubmit {
            // This is the caption for the licence submit button.
            get {
                return ResourceManager.GetString("MinTid_About_NewLicenceSubmit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import new minTid license file.
        /// </summary>
        public static string MinTid_About_NewLicenceTitle {
            // This is the title for the licence import.
            get {
                return ResourceManager.GetString("MinTid_About_NewLicenceTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Balances.
        /// </summary>
        public static string MinTid_AkkumulerteResultater_AkkumulerteSaldi {
            // This is a section label in the accumulated results view.
            get {
                return ResourceManager.GetString("MinTid_AkkumulerteResultater_AkkumulerteSaldi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence.
        /// </summary>
        public static string MinTid_AkkumulerteResultater_AkkumulertFravaer {
            // The neutral text "Absence" is shared with several other keys. Each key is still
            // translated on its own.
            get {
                return ResourceManager.GetString("MinTid_AkkumulerteResultater_AkkumulertFravaer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overtime/Additions.
        /// </summary>
        public static string MinTid_AkkumulerteResultater_OvertidTillegg {
            // This is a section label for overtime and additions.
            get {
                return ResourceManager.GetString("MinTid_AkkumulerteResultater_OvertidTillegg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total.
        /// </summary>
        public static string MinTid_AkkumulerteResultater_SumAv {
            // The key says SumAv, but the neutral text is "Total". Callers get the text, not a
            // translation of the key.
            get {
                return ResourceManager.GetString("MinTid_AkkumulerteResultater_SumAv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Accumulated total.
        /// </summary>
        public static string MinTid_AkkumulerteResultater_Totalt {
            // This is distinct from SumAv above. Its text is "Accumulated total".
            get {
                return ResourceManager.GetString("MinTid_AkkumulerteResultater_Totalt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected period.
        /// </summary>
        public static string MinTid_AkkumulerteResultater_ValgtPeriode {
            // This is a label for the chosen period.
            get {
                return ResourceManager.GetString("MinTid_AkkumulerteResultater_ValgtPeriode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Setup the columns that should be exported.
        /// </summary>
        public static string MinTid_Export_ExportSetup {
            // This is the instruction text for the export column setup.
            get {
                return ResourceManager.GetString("MinTid_Export_ExportSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filename.
        /// </summary>
        public static string MinTid_Export_Filename {
            // This is the label for the export file name field.
            get {
                return ResourceManager.GetString("MinTid_Export_Filename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Period:.
        /// </summary>
        public static string MinTid_Export_Period {
            // The text ends in a colon, so callers are expected to place the period after it.
            get {
                return ResourceManager.GetString("MinTid_Export_Period", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MinTid - Unexpected error.
        /// </summary>
        public static string MinTid_Feil_MinTidUventetFeil {
            // This is the title for unexpected errors. It is read like any other entry, so it too
            // returns null if the key is absent.
            get {
                return ResourceManager.GetString("MinTid_Feil_MinTidUventetFeil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From date.
        /// </summary>
        public static string MinTid_Fravaersplan_lblFomDatoOblig {
            // The key ends in Oblig, marking the field as mandatory, but the neutral text carries
            // no marker. Any marker must come from the caller.
            get {
                return ResourceManager.GetString("MinTid_Fravaersplan_lblFomDatoOblig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To date.
        /// </summary>
        public static string MinTid_Fravaersplan_lblTilDatoOblig {
            // This is mandatory like the from-date key, and its text likewise has no marker.
            get {
                return ResourceManager.GetString("MinTid_Fravaersplan_lblTilDatoOblig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit planned absence.
        /// </summary>
        public static string MinTid_Fravaersplan_lblVedlikeholdPlanlagtFravaer {
            // This is the heading for editing planned absence.
            get {
                return ResourceManager.GetString("MinTid_Fravaersplan_lblVedlikeholdPlanlagtFravaer", resourceCulture);
            }
        }

        /// <summary>
        /// This looks up the label for choosing an absence name in the planned-absence form. Like
        /// the others, it returns null if the key is absent from every resource set.
        /// </summary>
        public static string MinTid_Fravaersplan_lblVelgFravaersNavn {
            get {
                return ResourceManager.GetString("MinTid_Fravaersplan_lblVelgFravaersNavn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From date.
        /// </summary>
        public static string MinTid_Fravaersplan_tblcellfomDato {
            // This has the same neutral text as the from-date label above, but it is a separate
            // key used for a table cell.
            get {
                return ResourceManager.GetString("MinTid_Fravaersplan_tblcellfomDato", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Planned absence.
        /// </summary>
        public static string MinTid_Fravaersplan_tblcellFravaersnavn {
            // This is a table column header for the absence name.
            get {
                return ResourceManager.GetString("MinTid_Fravaersplan_tblcellFravaersnavn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To date.
        /// </summary>
        public static string MinTid_Fravaersplan_tblcelltomDato {
            // This is the table cell counterpart of the to-date label.
            get {
                return ResourceManager.GetString("MinTid_Fravaersplan_tblcelltomDato", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lukk.
        /// </summary>
        public static string MinTid_Generell_Lukk {
            // The neutral text here is Norwegian, not English, so the neutral set mixes languages.
            get {
                return ResourceManager.GetString("MinTid_Generell_Lukk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Søk.
        /// </summary>
        public static string MinTid_Generell_Sok {
            // The neutral text is Norwegian and contains a non-ASCII character. The resource file
            // must keep its encoding.
            get {
                return ResourceManager.GetString("MinTid_Generell_Sok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are now logged out.
        /// </summary>
        public static string MinTid_LoggUt_DuErLoggetUt {
            // This is shown after logout.
            get {
                return ResourceManager.GetString("MinTid_LoggUt_DuErLoggetUt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MinTID.
        /// </summary>
        public static string Mintid_Login_Overskrift {
            // The key starts with "Mintid" in lower case, unlike the MinTid keys around it. The
            // case must be kept.
            get {
                return ResourceManager.GetString("Mintid_Login_Overskrift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence.
        /// </summary>
        public static string MinTid_Meny_Fravaer {
            // This is a menu label. It has the same text as other Absence keys but is its own
            // entry.
            get {
                return ResourceManager.GetString("MinTid_Meny_Fravaer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Help.
        /// </summary>
        public static string MinTid_Meny_Hjelp {
            // This is a menu label.
            get {
                return ResourceManager.GetString("MinTid_Meny_Hjelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logout.
        /// </summary>
        public static string MinTid_Meny_LoggUt {
            // This is a menu label.
            get {
                return ResourceManager.GetString("MinTid_Meny_LoggUt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MySite.
        /// </summary>
        public static string MinTid_Meny_MinSide {
            // This is a menu label.
            get {
                return ResourceManager.GetString("MinTid_Meny_MinSide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project.
        /// </summary>
        public static string MinTid_Meny_Prosjekt {
            // This is a menu label.
            get {
                return ResourceManager.GetString("MinTid_Meny_Prosjekt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Register.
        /// </summary>
        public static string MinTid_Meny_Registrering {
            // This is a menu label. Its text matches the registration heading.
            get {
                return ResourceManager.GetString("MinTid_Meny_Registrering", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Results.
        /// </summary>
        public static string MinTid_Meny_Resultater {
            // This is a menu label.
            get {
                return ResourceManager.GetString("MinTid_Meny_Resultater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        public static string MinTid_Meny_Vedlikehold {
            // The key says Vedlikehold, and the neutral text is "Edit".
            get {
                return ResourceManager.GetString("MinTid_Meny_Vedlikehold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save changes.
        /// </summary>
        public static string MinTid_MinSide_btnBekreftPassord {
            // This is the button caption on the password change form.
            get {
                return ResourceManager.GetString("MinTid_MinSide_btnBekreftPassord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current password.
        /// </summary>
        public static string MinTid_MinSide_lblGammelPassord {
            // This labels the current password field.
            get {
                return ResourceManager.GetString("MinTid_MinSide_lblGammelPassord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repeat new password.
        /// </summary>
        public static string MinTid_MinSide_lblGjentaPassord {
            // This labels the confirmation field. Its value must match the new password entered.
            get {
                return ResourceManager.GetString("MinTid_MinSide_lblGjentaPassord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New password.
        /// </summary>
        public static string MinTid_MinSide_lblNyttPassord {
            // This labels the new password field.
            get {
                return ResourceManager.GetString("MinTid_MinSide_lblNyttPassord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change password.
        /// </summary>
        public static string MinTid_MinSide_lblPwdTekst {
            // This is the heading for the password section.
            get {
                return ResourceManager.GetString("MinTid_MinSide_lblPwdTekst", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to My system information.
        /// </summary>
        public static string MinTid_MinSide_lblTabelloverskrift {
            // This is the table heading on the personal page.
            get {
                return ResourceManager.GetString("MinTid_MinSide_lblTabelloverskrift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show/hide search.
        /// </summary>
        public static string MinTid_Prosjekt_ToggleSok {
            // This is a toggle caption for the search panel.
            get {
                return ResourceManager.GetString("MinTid_Prosjekt_ToggleSok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence.
        /// </summary>
        public static string MinTid_RedigerDag_lblFravaersNavn {
            // This is a label in the day editor.
            get {
                return ResourceManager.GetString("MinTid_RedigerDag_lblFravaersNavn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Job.
        /// </summary>
        public static string MinTid_RedigerDag_lblJobb {
            // This is a label in the day editor.
            get {
                return ResourceManager.GetString("MinTid_RedigerDag_lblJobb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Payroll system.
        /// </summary>
        public static string MinTid_RedigerDag_lblKostnadssted {
            // The key names a cost site, but the neutral text reads "Payroll system". Callers get
            // the text.
            get {
                return ResourceManager.GetString("MinTid_RedigerDag_lblKostnadssted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overtime.
        /// </summary>
        public static string MinTid_RedigerDag_lblOvertidskode {
            // This is a label in the day editor.
            get {
                return ResourceManager.GetString("MinTid_RedigerDag_lblOvertidskode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Register type.
        /// </summary>
        public static string MinTid_RedigerDag_lblRegistreringstype {
            // This is a label in the day editor.
            get {
                return ResourceManager.GetString("MinTid_RedigerDag_lblRegistreringstype", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit day.
        /// </summary>
        public static string MinTid_RedigerDag_tblOverskrift {
            // This is the heading of the day editor. It has the same text as
            // MinTid_Vedlikehold_lbtnRedigerDag.
            get {
                return ResourceManager.GetString("MinTid_RedigerDag_tblOverskrift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit addition.
        /// </summary>
        public static string MinTid_RedigerTillegg_tblOverskrift {
            // This is the heading of the addition editor.
            get {
                return ResourceManager.GetString("MinTid_RedigerTillegg_tblOverskrift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit job.
        /// </summary>
        public static string MinTid_Registrering_btnByttJobb {
            // The key says ByttJobb, but the text reads "Edit job".
            get {
                return ResourceManager.GetString("MinTid_Registrering_btnByttJobb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Cost Unit.
        /// </summary>
        public static string MinTid_Registrering_btnByttKSted {
            // This is a button caption.
            get {
                return ResourceManager.GetString("MinTid_Registrering_btnByttKSted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence in.
        /// </summary>
        public static string MinTid_Registrering_btnFravaerInn {
            // This has the same text as mnuItemFravaerInn, but the two are separate keys.
            get {
                return ResourceManager.GetString("MinTid_Registrering_btnFravaerInn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence out.
        /// </summary>
        public static string MinTid_Registrering_btnFravaerUt {
            // This has the same text as mnuItemFravaerUt, but the two are separate keys.
            get {
                return ResourceManager.GetString("MinTid_Registrering_btnFravaerUt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send.
        /// </summary>
        public static string MinTid_Registrering_btnSendTillegg {
            // This is a submit caption for additions.
            get {
                return ResourceManager.GetString("MinTid_Registrering_btnSendTillegg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change order only.
        /// </summary>
        public static string MinTid_Registrering_chbvalueJobbProd {
            // This is a checkbox value text.
            get {
                return ResourceManager.GetString("MinTid_Registrering_chbvalueJobbProd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Cost Unit only.
        /// </summary>
        public static string MinTid_Registrering_chbvalueKsted {
            // This is a checkbox value text.
            get {
                return ResourceManager.GetString("MinTid_Registrering_chbvalueKsted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include all.
        /// </summary>
        public static string MinTid_Registrering_chbvalueMonstring {
            // This is a checkbox value text.
            get {
                return ResourceManager.GetString("MinTid_Registrering_chbvalueMonstring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other registrations.
        /// </summary>
        public static string MinTid_Registrering_lblAndreRegistreringer {
            // This is a section label.
            get {
                return ResourceManager.GetString("MinTid_Registrering_lblAndreRegistreringer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of additions.
        /// </summary>
        public static string MinTid_Registrering_lblAntallTillegg {
            // This is a label for the count of additions.
            get {
                return ResourceManager.GetString("MinTid_Registrering_lblAntallTillegg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to My Balances.
        /// </summary>
        public static string MinTid_Registrering_lblMineSaldi {
            // This is a section label.
            get {
                return ResourceManager.GetString("MinTid_Registrering_lblMineSaldi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Register.
        /// </summary>
        public static string MinTid_Registrering_lblOverskrift {
            // This is the heading of the registration page.
            get {
                return ResourceManager.GetString("MinTid_Registrering_lblOverskrift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Additional expenses:.
        /// </summary>
        public static string MinTid_Registrering_lblVariableTillegg {
            // The text ends in a colon, so a list is expected to follow it.
            get {
                return ResourceManager.GetString("MinTid_Registrering_lblVariableTillegg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Approve month.
        /// </summary>
        public static string MinTid_Resultater_btnApproveMonth {
            // This is an approval button for the month scope.
            get {
                return ResourceManager.GetString("MinTid_Resultater_btnApproveMonth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Approve week.
        /// </summary>
        public static string MinTid_Resultater_btnApproveWeek {
            // This is an approval button for the week scope.
            get {
                return ResourceManager.GetString("MinTid_Resultater_btnApproveWeek", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Approve period.
        /// </summary>
        public static string MinTid_Resultater_btnGodkjennPeriode {
            // This is an approval button for the period scope.
            get {
                return ResourceManager.GetString("MinTid_Resultater_btnGodkjennPeriode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Approved by manager.
        /// </summary>
        public static string MinTid_Resultater_lblApprovedByManager {
            // This is a status label.
            get {
                return ResourceManager.GetString("MinTid_Resultater_lblApprovedByManager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change period.
        /// </summary>
        public static string MinTid_Resultater_lblByttPeriode {
            // This is a label to change the period.
            get {
                return ResourceManager.GetString("MinTid_Resultater_lblByttPeriode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Partially approved.
        /// </summary>
        public static string MinTid_Resultater_lblForklaringDelvisGodkjent {
            // This is a legend text.
            get {
                return ResourceManager.GetString("MinTid_Resultater_lblForklaringDelvisGodkjent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Framework_Resultater_lblForklaringFordelt.
        /// </summary>
        public static string MinTid_Resultater_lblForklaringFordelt {
            // This falls back to a TBM_Framework_ token. Legend entries need culture-specific text
            // to read properly.
            get {
                return ResourceManager.GetString("MinTid_Resultater_lblForklaringFordelt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Framework_Resultater_lblForklaringGodkjentAnsatt.
        /// </summary>
        public static string MinTid_Resultater_lblForklaringGodkjentAnsatt {
            // This is a token fallback legend entry.
            get {
                return ResourceManager.GetString("MinTid_Resultater_lblForklaringGodkjentAnsatt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Framework_Resultater_lblForklaringGodkjentLeder.
        /// </summary>
        public static string MinTid_Resultater_lblForklaringGodkjentLeder {
            // This is a token fallback legend entry.
            get {
                return ResourceManager.GetString("MinTid_Resultater_lblForklaringGodkjentLeder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Framework_Resultater_lblForklaringGodkjentLonn.
        /// </summary>
        public static string MinTid_Resultater_lblForklaringGodkjentLonn {
            // This is a token fallback legend entry.
            get {
                return ResourceManager.GetString("MinTid_Resultater_lblForklaringGodkjentLonn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This saldo is corrected..
        /// </summary>
        public static string MinTid_Resultater_lblForklaringKorrigert {
            // This is a legend entry with readable text.
            get {
                return ResourceManager.GetString("MinTid_Resultater_lblForklaringKorrigert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Accumulated results.
        /// </summary>
        public static string MinTid_Resultater_lbtnAkkResultater {
            // This is a link caption.
            get {
                return ResourceManager.GetString("MinTid_Resultater_lbtnAkkResultater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Results.
        /// </summary>
        public static string MinTid_Resultater_Resultater {
            // This has the same text as MinTid_Meny_Resultater, but it is a different key.
            get {
                return ResourceManager.GetString("MinTid_Resultater_Resultater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Payroll code.
        /// </summary>
        public static string MinTid_Resultater_Summert {
            // The key says Summert, but the neutral text is "Payroll code".
            get {
                return ResourceManager.GetString("MinTid_Resultater_Summert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reason for delete.
        /// </summary>
        public static string MinTid_Slette_AngiAarsaktekst {
            // This is the prompt for the reason text when deleting.
            get {
                return ResourceManager.GetString("MinTid_Slette_AngiAarsaktekst", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete element.
        /// </summary>
        public static string MinTid_Slette_SletteElement {
            // This is the title of the delete dialog.
            get {
                return ResourceManager.GetString("MinTid_Slette_SletteElement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete?.
        /// </summary>
        public static string MinTid_Slette_Sletting {
            // This is the caption of the delete confirmation.
            get {
                return ResourceManager.GetString("MinTid_Slette_Sletting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to delete element.
        /// </summary>
        public static string MinTid_Slette_VilDuSlette {
            // The text has no question mark, so the caller may add the element name or
            // punctuation.
            get {
                return ResourceManager.GetString("MinTid_Slette_VilDuSlette", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        public static string MinTid_Vedlikehold_lblOverskrift {
            // This has the same text as MinTid_Meny_Vedlikehold, but it is a separate key.
            get {
                return ResourceManager.GetString("MinTid_Vedlikehold_lblOverskrift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit day.
        /// </summary>
        public static string MinTid_Vedlikehold_lbtnRedigerDag {
            // This is the link caption for the day editor.
            get {
                return ResourceManager.GetString("MinTid_Vedlikehold_lbtnRedigerDag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit addition.
        /// </summary>
        public static string MinTid_Vedlikehold_lbtnRedigerTillegg {
            // This is the link caption for the addition editor.
            get {
                return ResourceManager.GetString("MinTid_Vedlikehold_lbtnRedigerTillegg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Register type.
        /// </summary>
        public static string MinTid_Vedlikehold_RegType {
            // This has the same text as MinTid_RedigerDag_lblRegistreringstype, but it is a
            // separate key.
            get {
                return ResourceManager.GetString("MinTid_Vedlikehold_RegType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minutes.
        /// </summary>
        public static string Minute {
            // The singular key currently maps to the same plural text as Minutes. The two can
            // differ per culture because they are separate entries.
            get {
                return ResourceManager.GetString("Minute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minutes.
        /// </summary>
        public static string Minutes {
            // This is the plural unit label.
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum weeks since last date of leave before the employee can perform self declared absens.
        /// </summary>
        public static string MinWeeksAfterLeaveBeforeSelfDeclared {
            // This describes a weeks-based setting. The text only labels the setting and holds no
            // value.
            get {
                return ResourceManager.GetString("MinWeeksAfterLeaveBeforeSelfDeclared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tilgang.
        /// </summary>
        public static string MinwintidAccess {
            // The neutral text is Norwegian.
            get {
                return ResourceManager.GetString("MinwintidAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MinWinTid is adapted for visually impaired and is in compliance with WCAG/Web Content Accessibility Guidelines..
        /// </summary>
        public static string MinWinTidAdaptedForVisuallyImpaired {
            // This is an informational text.
            get {
                return ResourceManager.GetString("MinWinTidAdaptedForVisuallyImpaired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WinTid general core time table report can be used to compare core time for employees.  The report is based on the Core time registrations report meaning that the calculations are based on the registrations entered in the Register time module.
        /// </summary>
        public static string MinWinTidCoreTimeRegistrationsReport {
            // This is long descriptive text, and the neutral value contains a double space.
            get {
                return ResourceManager.GetString("MinWinTidCoreTimeRegistrationsReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Diverse_IkkeRegistrertjobb.
        /// </summary>
        public static string MinWinTidNotNotAllowedToApprovePlannedAbsence {
            // The key contains "NotNot", and the fallback is an unrelated-looking token. Go by the
            // key when looking it up.
            get {
                return ResourceManager.GetString("MinWinTidNotNotAllowedToApprovePlannedAbsence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registration type.
        /// </summary>
        public static string MinWinTidRegistrationType {
            // This is a label.
            get {
                return ResourceManager.GetString("MinWinTidRegistrationType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Framework_Instillinger_TilgangoppsettMinWinTid.
        /// </summary>
        public static string MinWinTid_AccessAndRightsSetup {
            // This is a token fallback.
            get {
                return ResourceManager.GetString("MinWinTid_AccessAndRightsSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Account and access to WinTid.
        /// </summary>
        public static string MinWinTid_AccountAndWinTidAccess {
            // This is a heading.
            get {
                return ResourceManager.GetString("MinWinTid_AccountAndWinTidAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Page not accessible. Please contact your manager or administrator to gain access to Page..
        /// </summary>
        public static string MinWinTid_PageNoAccess {
            // This is shown when access to a page is denied.
            get {
                return ResourceManager.GetString("MinWinTid_PageNoAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Fravaersplan_KanIkkeEndreFravaer.
        /// </summary>
        public static string MinWinTid_PlannedAbsence_CanNotEditAbsence {
            // This is a token fallback.
            get {
                return ResourceManager.GetString("MinWinTid_PlannedAbsence_CanNotEditAbsence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_Framework_Instillinger_TilgangStillingMinTid.
        /// </summary>
        public static string MinWinTid_PositionAccessToSetupAndMinWinTid {
            // This is a token fallback.
            get {
                return ResourceManager.GetString("MinWinTid_PositionAccessToSetupAndMinWinTid", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Missing approval on following days.
        /// </summary>
        public static string MissingApprovalOnFollowingDays {
            // This is a heading, and a list of days is expected to follow it.
            get {
                return ResourceManager.GetString("MissingApprovalOnFollowingDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_KravTilArbeidstidsenhet_ManglerGodkjenning.
        /// </summary>
        public static string MissingApprovalsInWinTid {
            // This is a token fallback for the work-time-unit requirement messages.
            get {
                return ResourceManager.GetString("MissingApprovalsInWinTid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missing day registrations or results.
        /// </summary>
        public static string MissingDayRegistrationsOrResults {
            // This is a message text.
            get {
                return ResourceManager.GetString("MissingDayRegistrationsOrResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missing personal number.
        /// </summary>
        public static string MissingIdNumber {
            // This is a message text.
            get {
                return ResourceManager.GetString("MissingIdNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_KravTilArbeidstidsenhet_ManglerGodkjenningAvLeder.
        /// </summary>
        public static string MissingManagerApprovalsInWinTid {
            // This is a token fallback, kept distinct from the general missing-approval key.
            get {
                return ResourceManager.GetString("MissingManagerApprovalsInWinTid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_KravTilArbeidstidsenhet_ManglerPaakreveteDager.
        /// </summary>
        public static string MissingRegistration {
            // This is a token fallback.
            get {
                return ResourceManager.GetString("MissingRegistration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TBM_KravTilArbeidstidsenhet_ManglerKompetanse.
        /// </summary>
        public static string MissingRequiredSkills {
            // This is a token fallback.
            get {
                return ResourceManager.GetString("MissingRequiredSkills", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Missing skills on dates:.
        /// </summary>
        public static string MissingSkillsOnDates {
            // The text ends in a colon, so a list of dates is expected to follow it.
            get {
                return ResourceManager.GetString("MissingSkillsOnDates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to mm/dd.
        /// </summary>
        public static string mmdd {
            // This holds a date pattern label. Translations may reorder the parts for cultures
            // whose dates differ.
            get {
                return ResourceManager.GetString("mmdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change.
        /// </summary>
        public static string mnuItemAvgodkjenn {
            // The key says Avgodkjenn, and the neutral text is "Change".
            get {
                return ResourceManager.GetString("mnuItemAvgodkjenn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calculate.
        /// </summary>
        public static string mnuItemBeregn {
            // This is a menu item.
            get {
                return ResourceManager.GetString("mnuItemBeregn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change job.
        /// </summary>
        public static string mnuItemByttJobb {
            // This is a menu item.
            get {
                return ResourceManager.GetString("mnuItemByttJobb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence for a full day.
        /// </summary>
        public static string mnuItemFravaerHeldag {
            // This is a menu item.
            get {
                return ResourceManager.GetString("mnuItemFravaerHeldag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence in.
        /// </summary>
        public static string mnuItemFravaerInn {
            // This is a menu item.
            get {
                return ResourceManager.GetString("mnuItemFravaerInn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence out.
        /// </summary>
        public static string mnuItemFravaerUt {
            // This is a menu item.
            get {
                return ResourceManager.GetString("mnuItemFravaerUt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Approval.
        /// </summary>
        public static string mnuItemGodkjenn {
            // This is a menu item.
            get {
                return ResourceManager.GetString("mnuItemGodkjenn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In.
        /// </summary>
        public static string mnuItemInn {
            // This is a menu item. The short text may be ambiguous in translation.
            get {
                return ResourceManager.GetString("mnuItemInn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overtime.
        /// </summary>
        public static string mnuItemOvertid {
            // This is a menu item.
            get {
                return ResourceManager.GetString("mnuItemOvertid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Addition.
        /// </summary>
        public static string mnuItemTillegg {
            // This is a menu item.
            get {
                return ResourceManager.GetString("mnuItemTillegg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out.
        /// </summary>
        public static string mnuItemUt {
            // This is a menu item.
            get {
                return ResourceManager.GetString("mnuItemUt", resourceCulture);
            }
        }
    }
}
