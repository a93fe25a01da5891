/*
 * Turns one registration cargo into a semicolon-separated line of 36 export fields and writes it
 * to a log file named after the current day. It also runs update, save, lookup and dated delete of
 * indata rows through InndataSqlDB. Each data operation has a public overload that passes a null
 * transaction to an inner overload. The inner overload gets a helper from
 * DataHelper.GetTransactionObject. Only when no transaction was passed in does it abort on failure
 * and finalize afterwards, so a caller's transaction is left for the caller to complete. In the
 * export, unknown registration types and unsupported media are logged and rethrown as they are,
 * and any other failure is wrapped in CouldNotExportIndataException.
 */
namespace Calmeria.Service
{
    using System;
    using System.Text;

    using Calmeria.Cargo;
    using Calmeria.Cargo.Registrering;
    using Calmeria.DataAccess;

    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Logging;
    using SupportLibrary.SupportLib;
    using SupportLibrary.ApplikasjonsInnstillinger;

    /// <summary>
    /// Service for handling InData
    /// </summary>
    public class InndataService : AbstractService
    {
        #region Constants

        /// <summary>
        /// Antall felter i eksportformatet   
        /// </summary>
        private const int ANTALL_FELTER_I_EKSPORTFORMAT = 36;

        /// <summary>
        /// Kode for kostnadssted felt i eksport
        /// </summary>
        private const string TIDFORDELINGSKODE_KOSTNADSTED = "KS";

        /// <summary>
        /// Kode for jobbnr   
        /// </summary>
        private const string TIDFORDELINGSKODE_JOBBNR = "Jb";

        /// <summary>
        /// Dato format for eksport
        /// </summary>
        private const string DATOFORMAT_EKSPORT = "ddMMyyyyHHmmss";

        /// <summary>
        /// Felt separator   
        /// </summary>
        private const string FELTSEPARATOR = ";";
        #endregion

        #region enum

        /// <summary>
        /// Felt i eksportformatet
        /// </summary>
        private enum EksportFeltEnum
            {
            /// <summary>
            /// Member order is the column order of the export line: values run 0 to 35 and index
            /// the 36-slot field array. Inserting or reordering a member shifts every later column,
            /// and the member count must match ANTALL_FELTER_I_EKSPORTFORMAT.
            /// </summary>
            TransId = 0,
            Firma,
            AnsattNr,
            StemplingsType,
            Tid1,
            Tid2,
            Fravaerskode,
            KonverteringsTabellFravaer,
            Tidfordelingskode,
            Verdi1,
            Verdi2,
            Verdi3,
            Verdi4,
            Verdi5,
            KoverteringsTabellOt,
            OTFoer,
            OTEtter,
            OTOppmote,
            OTK1,
            OTK2,
            OTK3,
            OTK4,
            OTK5,
            VarTilleggAnt1,
            VarTilleggNr1,
            VarTilleggAnt2,
            VarTilleggNr2,
            VarTilleggAnt3,
            VarTilleggNr3,
            VarTilleggAnt4,
            VarTilleggNr4,
            VarTilleggAnt5,
            VarTilleggNr5,
            KortNr,
            AntallProdusert,
            AntallVrak
            }

        /// <summary>
        /// Stemplings type i eksportformatet. 
        /// </summary>
        private enum EksportStemplingsTypeEnum
            {
            /// <summary>
            /// The numeric value is written into the StemplingsType column. Values count up from 0,
            /// so InnOgFravaerInn writes "1", UtOgFravaerUt "2", Overtid "5", ByttJobb "6" and
            /// ByttKsted "7".
            /// </summary>
            InnogUt = 0,
            InnOgFravaerInn,
            UtOgFravaerUt,
            FravaerHelDag,
            VariableTillegg,
            Overtid,
            ByttJobb,
            ByttKsted,        
            AntallOgVrak       
            }
        #endregion
        
        #region Static fields and constants (+ Properties)

        /// <summary>
        /// Vår LogObjekt
        /// </summary>
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(InndataService));
        
        /// <summary>
        /// Suffix of the export log file name. It is prefixed with today's date in
        /// DATOFORMAT_PAA_FILNAVN, so each calendar day gets its own file.
        /// </summary>
        private const string FILNAVN_INNDATA_LOGG = "_InndataLogg.txt";
        private const string DATOFORMAT_PAA_FILNAVN = "yyyyMMdd";
        
        #endregion
        #region Constructors and destructors

        /// <summary>
        /// Initialiserer en ny instans av <see cref="InndataService"/>-klassen.
        /// Standard Constructor.
        /// </summary>
        public InndataService()
        {
            // No state is set up, so an instance can be created freely before any call.
            _log.TraceEntry();
            _log.TraceExit();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Eksporterer en stempelcargo objekt RegistreringCargo i den valgte eksportklassen
        /// </summary>
        /// <param name="cargo">Cargoen som skal eksporteres.</param>
        /// <param name="medium">Formatet som tiden skal eksportes i.</param>
        /// <exception cref="InvalidRegistrationTypeException">
        /// Genereres hvis registreringstype i den oversendte cargoen ikke finnes i systemet.     
        /// </exception>   
        /// <exception cref="CouldNotExportIndataException">
        /// Genereres hvis det oppstår feil under eksporteringen.
        /// </exception>
        /// <exception cref="WinTidApplicationException">
        /// Genereres hvis det valgte eksport medium ikke er implementert eller ikke finnes.
        /// </exception>          
        public void EksporterInndata(object cargo, EksportMediumTypeEnum medium)
            {
            // The cargo is an object so any type can be passed in. Anything other than a
            // RegistreringCargo fails on the cast below or on the first property read, and the
            // general catch wraps that failure.
            _log.TraceEntry(new object[] { cargo, medium });

            // Declared outside the try so the general catch can put it in its message. It stays
            // empty unless the failure comes after the ASCII line has been built.
            string linje = "";
            try
                {
                var registreringCargo = (RegistreringCargo)cargo;
                // Slots that no case below fills stay null. They become empty columns when the
                // line is joined.
                string[] felt = new string[ANTALL_FELTER_I_EKSPORTFORMAT];
                // GetHashCode of an int-based enum returns its numeric value, so TransId indexes
                // slot 0 here and AntallNr slot 2 on the next line.
                felt[EksportFeltEnum.TransId.GetHashCode()] = registreringCargo.Sekvensnummer.ToString();
                felt[EksportFeltEnum.AnsattNr.GetHashCode()] = registreringCargo.PositionId.ToString();
                // Gives 14 digits (day, month, year, hour, minute, second) with no separators.
                felt[EksportFeltEnum.Tid1.GetHashCode()] = registreringCargo.RegistrationDateAndTime.ToString(DATOFORMAT_EKSPORT);              
                felt[EksportFeltEnum.Fravaerskode.GetHashCode()] = registreringCargo.RegistrationAbsenceCode.ToString();
                felt[EksportFeltEnum.OTK1.GetHashCode()] = registreringCargo.RegistrationOvertimeCode.ToString();
                // The comparison is case-sensitive, so "b1" goes to the default case. B1 and B4
                // both map to stamping type 1, and B2 and B5 both map to 2. FE, KS and CA also set
                // a time-distribution code with its value in Verdi1.
                switch(registreringCargo.RegistrationType)
                    {
                    case "B1":
                        felt[EksportFeltEnum.StemplingsType.GetHashCode()] = EksportStemplingsTypeEnum.InnOgFravaerInn.GetHashCode().ToString();
                        break;
                    case "B2":
                        felt[EksportFeltEnum.StemplingsType.GetHashCode()] = EksportStemplingsTypeEnum.UtOgFravaerUt.GetHashCode().ToString();
                        break;
                    case "B4":
                        felt[EksportFeltEnum.StemplingsType.GetHashCode()] = EksportStemplingsTypeEnum.InnOgFravaerInn.GetHashCode().ToString();
                        break;
                    case "B5":
                        felt[EksportFeltEnum.StemplingsType.GetHashCode()] = EksportStemplingsTypeEnum.UtOgFravaerUt.GetHashCode().ToString();
                        break;
                    case "B6":
                        felt[EksportFeltEnum.StemplingsType.GetHashCode()] = EksportStemplingsTypeEnum.Overtid.GetHashCode().ToString();
                        break;
                    case "FE":
                        felt[EksportFeltEnum.StemplingsType.GetHashCode()] = EksportStemplingsTypeEnum.ByttJobb.GetHashCode().ToString();
                        // A job change is written as code "Jb" plus the job id in the first value
                        // column.
                        felt[EksportFeltEnum.Tidfordelingskode.GetHashCode()] = TIDFORDELINGSKODE_JOBBNR;
                        felt[EksportFeltEnum.Verdi1.GetHashCode()] = registreringCargo.RegistrationJobId.ToString(); 
                        break;
                    case "KS":
                        felt[EksportFeltEnum.StemplingsType.GetHashCode()] = EksportStemplingsTypeEnum.ByttKsted.GetHashCode().ToString();
                        // A cost-centre change uses code "KS", the same text as its registration
                        // type, with the cost-centre id in Verdi1.
                        felt[EksportFeltEnum.Tidfordelingskode.GetHashCode()] = TIDFORDELINGSKODE_KOSTNADSTED;
                        felt[EksportFeltEnum.Verdi1.GetHashCode()] = registreringCargo.RegistrationCostCenterId.ToString();
                        break;
                    case "CB":
                        felt[EksportFeltEnum.StemplingsType.GetHashCode()] = EksportStemplingsTypeEnum.VariableTillegg.GetHashCode().ToString();
                        felt[EksportFeltEnum.VarTilleggAnt1.GetHashCode()] = registreringCargo.RegistrationExtraQuantity.ToString();
                        felt[EksportFeltEnum.VarTilleggNr1.GetHashCode()] = registreringCargo.StempDelNr.ToString();
                        break;
                    // CA writes the same variable-supplement columns as CB, and also tags the row
                    // with the job, as FE does.
                    case "CA":
                        felt[EksportFeltEnum.StemplingsType.GetHashCode()] = EksportStemplingsTypeEnum.VariableTillegg.GetHashCode().ToString();
                        felt[EksportFeltEnum.VarTilleggAnt1.GetHashCode()] = registreringCargo.RegistrationExtraQuantity.ToString();
                        felt[EksportFeltEnum.VarTilleggNr1.GetHashCode()] = registreringCargo.StempDelNr.ToString();
                        felt[EksportFeltEnum.Tidfordelingskode.GetHashCode()] = TIDFORDELINGSKODE_JOBBNR;
                        felt[EksportFeltEnum.Verdi1.GetHashCode()] = registreringCargo.RegistrationJobId.ToString();
                        break;
                    default:
                        // Thrown inside the try and caught by the first handler below. It reaches
                        // the caller unwrapped.
                        throw new InvalidRegistrationTypeException("Ugyldig registreringstype: Type=" + registreringCargo.RegistrationType);
                    }

                // Only ASCII produces output. The other media always throw, so nothing is written
                // for them.
                switch(medium)
                    {
                    case EksportMediumTypeEnum.ASCII:
                        StringBuilder linjeBuilder = new StringBuilder();                       
                        // Every field is followed by a separator, with null written as an empty
                        // string. For 36 fields that gives 36 separators before trimming.
                        for(int i = 0; i < ANTALL_FELTER_I_EKSPORTFORMAT; i++)
                            {                          
                            linjeBuilder.Append(DataHelper.Null2EmptyString(felt[i]));
                            linjeBuilder.Append(FELTSEPARATOR); 
                            }
                        // Drops the trailing separator, leaving 35 separators between the 36
                        // columns.
                        linje = linjeBuilder.ToString().Remove(linjeBuilder.Length - 1, 1); 
                        
                        // The name uses today's date, not the registration's time, so an older
                        // registration exported today lands in today's file.
                        string datoForFilnavn = DateTime.Today.ToString(DATOFORMAT_PAA_FILNAVN) + FILNAVN_INNDATA_LOGG;
                        FileWriter.SkrivTilFil(linje, datoForFilnavn, WebApplikasjonsInnstillinger.GetInstance().FilbaneInndataLogg, FileWriter.FileAppenderType.Add);
                        break;
                    case EksportMediumTypeEnum.XML:
                    case EksportMediumTypeEnum.Database:
                        // The WinTidApplicationException handler below catches this and rethrows
                        // it unchanged, so it is not wrapped as an export failure.
                        WinTidApplicationException notImplementedException = new WinTidApplicationException("Valgt eksport medium er ikke implementert.");
                        _log.TraceCatch(notImplementedException);
                        throw notImplementedException;
                    default:                        
                        WinTidApplicationException exception = new WinTidApplicationException("Valgt eksport medium finnes ikke.");
                        _log.TraceCatch(exception);
                        throw exception;
                    }
                }            
            catch(InvalidRegistrationTypeException exception)
                {
                _log.TraceCatch(exception);
                throw;
                }
            catch(WinTidApplicationException exception)
                {
                _log.TraceCatch(exception);
                throw;
                }          
            catch(Exception exception)
                {
                // Keeps the original message text but not the original exception object. The line
                // text is included only when linje was set before the failure.
                var couldNotExportIndataExp = new CouldNotExportIndataException("Eksport av inndata feilet: Linje=" + linje + "Feilmelding:" + exception.Message);
                _log.TraceCatch(couldNotExportIndataExp);
                throw couldNotExportIndataExp;
                }
            
            // Reached only on success, because every catch rethrows.
            _log.TraceExit();
            }

        /// <summary>
        /// Passing null makes the update run in a transaction of its own, created and completed
        /// inside the inner overload.
        /// </summary>
        public void UpdateInData(InDataCargo inDataCargo)
        {
            this.UpdateInData(inDataCargo, null);
        }

        /// <summary>
        /// Oppdaterer rad i inndatatabellen.
        /// </summary>
        /// <param name="inDataCargo">Cargo</param>
        /// <param name="transaction">Transactionobject.</param>
        /// <exception cref="DataAccessException">
        /// Thrown if <c>inDataCargo</c> could not be saved.
        /// </exception>
        public void UpdateInData(InDataCargo inDataCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(inDataCargo, transaction);

            // With a null argument, the returned helper belongs to this method. With a caller's
            // transaction, the work joins it and is not completed here.
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                new InndataSqlDB().UpdateInData(inDataCargo, transactionHelper);
            }
            catch (Exception exception)
            {
                _log.TraceCatch("Could not update indataCargo", exception);
                // Only a transaction owned by this method is aborted. A caller's transaction is
                // left for the caller to abort, and the exception is rethrown either way.
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                // Runs after both success and abort, but only for a transaction owned by this
                // method.
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit(inDataCargo);
        }

        /// <summary>
        /// Saves in a transaction of its own and returns the id that InndataSqlDB.SaveIndataCargo
        /// produced.
        /// </summary>
        public long SaveInData(InDataCargo inDataCargo)
        {
            return this.SaveInData(inDataCargo, null);
        }

        internal long SaveInData(InDataCargo inDataCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(inDataCargo, transaction);

            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            // Assigned only inside the try. Because the catch always rethrows, the return below
            // never sees it unassigned.
            long id;
            try
            {
                id = new InndataSqlDB().SaveIndataCargo(inDataCargo, transactionHelper);
            }
            catch (Exception exception)
            {
                _log.TraceCatch("Could not update indataCargo", exception);
                if (transaction == null)
                {
                    // Abort and finalize follow the same ownership rule as in UpdateInData.
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit(inDataCargo);
            return id;
        }

        /// <summary>
        /// Returns a cargo containing information about <see cref="InDataCargo"/>.
        /// </summary>
        /// <param name="sequencenumber">
        /// The <see cref="InDataCargo"/> sequencenumber to retrive information for.
        /// </param>
        public InDataCargo GetInDataCargo(long sequencenumber)
        {
            // The lookup runs in a transaction of its own.
            return GetInDataCargo(sequencenumber, null);
        }
        
        /// <summary>
        /// Returns a cargo containing information about <see cref="InDataCargo"/>.
        /// </summary>
        /// <param name="sequencenumber">
        /// The <see cref="InDataCargo"/> sequencenumber to retrive information for.
        /// </param>
        /// <param name="transaction">
        /// Transactionobject.
        /// </param>
        internal InDataCargo GetInDataCargo(long sequencenumber, ITransactionHelper transaction)
        {
            _log.TraceEntry(sequencenumber, transaction);

            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            // This default instance is always replaced by the result of GetIndataCargo, since a
            // failure there rethrows before the return.
            InDataCargo inDataCargo = new InDataCargo();
            try
            {
                inDataCargo = new InndataSqlDB().GetIndataCargo(sequencenumber, transactionHelper);
            }
            catch (Exception exception)
            {
                _log.TraceCatch("Could not get indataCargo", exception);
                if (transaction == null)
                {
                    // Aborted only when the helper was created here, as in the other data methods.
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit(sequencenumber);
            return inDataCargo;
        }

        /// <summary>
        /// The date goes straight to InndataSqlDB.DeleteIndataLessThanGivenDate, which decides
        /// which rows count as older. The delete runs in a transaction of its own.
        /// </summary>
        public void DeleteIndataLessThanGivenDate(DateTime date)
        {
            this.DeleteIndataLessThanGivenDate(date, null);
        }

        internal void DeleteIndataLessThanGivenDate(DateTime date, ITransactionHelper transaction)
        {
            _log.TraceEntry(date, transaction);

            // Deletes through a caller's transaction are completed or rolled back by that caller,
            // not here.
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                new InndataSqlDB().DeleteIndataLessThanGivenDate(date, transactionHelper);
            }
            catch (Exception exception)
            {
                _log.TraceCatch("Could not delete indata", exception);
                if (transaction == null)
                {
                    // On failure, a delete owned by this method is aborted, and finalization
                    // follows in the finally block.
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit();
        }
        #endregion
    }
}
