/*
 * Carries one workday's result card: the date, the calculation schedule, approval and transfer
 * details, and the day's result and registration lists. Each property setter compares the new
 * value with the stored one and sets a shared change flag only when they differ, so after the full
 * constructor IsChanged stays false until a property really changes. IsPartiallyApproved combines
 * the day's own Godkjent value with the Godkjent and JobbNr of each entry in ResultatListe.
 */
using System;
using SupportLibrary;
using Calmeria.Cargo.Resultat;

namespace Calmeria.Cargo
{
    //will hold the shared DagligResultatkortinfo for both Patners and DailyWorkshedule
    [Serializable]
    public class DagligResultatCargo
    {
        private DateTime _dato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private AnsattBeregningSkjemaCargo _skjemaInfo = null;
        /// <summary>
        /// -2147483648 is int.MinValue, and a default-constructed object keeps it for both Beregnet
        /// and Godkjent; because int.MinValue &lt;= 1, IsPartiallyApproved still scans the result
        /// list for such an object.
        /// </summary>
        private int _beregnet = -2147483648;
        private int _godkjent = -2147483648;
        private bool _fordelt = false;
        private string _godkjentAv = "";
        private string _transferredBy = String.Empty;
        private DateTime _godkjentDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _transferredTime = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// Both lists start as empty instances, so ResultatListe is non-null after the default
        /// constructor, but the full constructor and the setters can replace either list with null.
        /// </summary>
        private ResultatDagListe _resultatliste = new ResultatDagListe();
        private Calmeria.Cargo.Registrering.RegistreringsListe _registreringsliste = new Calmeria.Cargo.Registrering.RegistreringsListe();
        private bool _isChanged;

        public DagligResultatCargo()
        {
        }

        /// <summary>
        /// Copies every argument into its field without checks and then clears the change flag, so
        /// an object built from stored data does not count as changed even though its fields differ
        /// from the defaults.
        /// </summary>
        public DagligResultatCargo(DateTime dato, AnsattBeregningSkjemaCargo berSkjemaInfo, int godkjent,
                                   int beregnet, ResultatDagListe resultatListe,
                                   Calmeria.Cargo.Registrering.RegistreringsListe registreringsListe,
                                   bool fordelt, String godkjentAv, DateTime godkjentDato,
                                   String transferredBy, DateTime transferredTime)
        {
            _dato = dato;
            _skjemaInfo = berSkjemaInfo;
            _godkjent = godkjent;
            _fordelt = fordelt;
            _beregnet = beregnet;
            _resultatliste = resultatListe;
            _registreringsliste = registreringsListe;
            _godkjentAv = godkjentAv;
            _godkjentDato = godkjentDato;
            _transferredBy = transferredBy;
            _transferredTime = transferredTime;
            _isChanged = false;
        }

        //Dato=Date of workday
        public DateTime Dato
        {
            get { return _dato; }
            // Every setter in this class follows this pattern: assigning a value equal to the
            // current one, per the != operator, leaves IsChanged as it was.
            set
            {
                if (value != _dato)
                {
                    _dato = value;
                    _isChanged = true;
                }
            }
        }

        public DateTime GodkjentDato
        {
            get { return _godkjentDato; }
            set
            {
                if (value != _godkjentDato)
                {
                    _godkjentDato = value;
                    _isChanged = true;
                }
            }
        }

        public DateTime TransferredTime
        {
            get { return _transferredTime; }
            set
            {
                if (value != _transferredTime)
                {
                    _transferredTime = value;
                    _isChanged = true;
                }
            }
        }

        public string GodkjentAv
        {
            get { return _godkjentAv; }
            set
            {
                if (value != _godkjentAv)
                {
                    _godkjentAv = value;
                    _isChanged = true;
                }
            }
        }

        public string TransferredBy
        {
            get { return _transferredBy; }
            set
            {
                if (value != _transferredBy)
                {
                    _transferredBy = value;
                    _isChanged = true;
                }
            }
        }

        //BeregningsSkjemaInfo=Calculation insfo for this workday
        public AnsattBeregningSkjemaCargo BeregningSkjemaInfo
        {
            get { return _skjemaInfo; }
            set
            {
                if (value != _skjemaInfo)
                {
                    _skjemaInfo = value;
                    _isChanged = true;
                }
            }
        }

        //Beregnet=if it's calculated or not
        public int Beregnet
        {
            get { return _beregnet; }
            set
            {
                if (value != _beregnet)
                {
                    _beregnet = value;
                    _isChanged = true;
                }
            }
        }

        //Godkjent=if it's approved or not - 0=working dataset/1=Approved dataset/2=Transfered dataset
        public int Godkjent
        {
            get { return _godkjent; }
            set
            {
                if (value != _godkjent)
                {
                    _godkjent = value;
                    _isChanged = true;
                }
            }
        }

        //determines if we need to update existing results
        public bool Fordelt
        {
            get { return _fordelt; }
            set
            {
                if (value != _fordelt)
                {
                    _fordelt = value;
                    _isChanged = true;
                }
            }
        }

        //Holder på alle resultatene for den dagen
        public ResultatDagListe ResultatListe
        {
            get { return _resultatliste; }
            set
            {
                if (value != _resultatliste)
                {
                    _resultatliste = value;
                    _isChanged = true;
                }
            }
        }

        //Registreringslisten for de enkelte stemplingene igjennom dagen
        public Calmeria.Cargo.Registrering.RegistreringsListe RegListe
        {
            get { return _registreringsliste; }
            set
            {
                if (value != _registreringsliste)
                {
                    _registreringsliste = value;
                    _isChanged = true;
                }
            }
        }

        public bool IsChanged
        {
            get
            {
                if (_isChanged == true)
                    return true;
                else
                    return false;
            }
            // This setter is the only way to clear the flag once a setter has raised it; assigning
            // false does not undo any property values.
            set { _isChanged = value; }
        }

        /// <summary>
        /// Returns true when the day itself has Godkjent at most 1 (0, 1 or the int.MinValue
        /// default) and at least one result with JobbNr 0 or below already has Godkjent above 1.
        /// Example: for a day with Godkjent 1, a result (Godkjent 2, JobbNr 0) gives true, while
        /// (Godkjent 2, JobbNr 7) or (Godkjent 1, JobbNr 0) gives false. A day with Godkjent 2 or
        /// higher returns false without reading any results.
        /// </summary>
        public bool IsPartiallyApproved()
        {
            if (Godkjent <= 1)
            {
                // ResultatListe must be non-null here, because reading Count on a null list throws
                // NullReferenceException.
                ResultatDagListe intListe = ResultatListe;
                int i;
                int intAntResultater = intListe.Count;
                // Indexes run from 1 to Count inclusive rather than 0 to Count - 1, so the loop
                // depends on the list's indexer accepting that range. With Count 0 the body never
                // runs and the method returns false.
                for (i = 1; i <= intAntResultater; i++)
                {
                    ResultatCargo resInfo = intListe[i];

                    if (resInfo.Godkjent > 1 && resInfo.JobbNr <= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
