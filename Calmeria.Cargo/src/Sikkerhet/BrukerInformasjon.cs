/*
 * Holds one logged-in user's identity, roles, password, setup ids and access list as a single
 * serializable object. The first constructor fills the employee fields and leaves the linked
 * BrukerCargo null. The second takes that cargo and an access list, but leaves the project setup
 * id and the employee id at zero. IsBruker and IsAnsatt are derived from this state.
 * OverwritePositionData can later replace the employee number and both setup ids, which is why
 * those fields are not readonly.
 */
using System;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Cargo.Sikkerhet
{
   /// <summary>
   /// Informasjon om en innlogget Bruker.
   /// </summary>
   [Serializable()]
   public class BrukerInformasjon
   {
      #region Private fields
      private long _ansattNr;
      private readonly string _ansattNavn;
      private readonly string[] _roller;
      private readonly string _ansattLogginnNavn;
      private readonly string _passord;
      private int _ansattOppsettid;
      private BrukerCargo _brukercargo;
      private readonly string _ansattEpostadresse;
      private int _prosjektOppsettId;
      /// <summary>
      /// Neither constructor sets this, so it stays -1 until the PassordMaaByttesInnen setter is
      /// used.
      /// </summary>
      private int _passordMaaByttesInnen = - 1;
      private int _employeeId;
      #endregion // Private fields
      #region Public fields
        /// <summary>
        /// The first constructor keeps this empty list. The second constructor overwrites it with
        /// its argument.
        /// </summary>
        private IdOgStrengListe _tilgangsliste = new IdOgStrengListe();
      #endregion // Public fields

      #region Constructor(s)
        /// <summary>
        /// Alle data om brukeren
        /// </summary>
        public BrukerInformasjon(long ansattNr, string ansattNavn, string[] roller, string ansattLogginnNavn, string passord, int ansattOppsettid, string ansattEpostAdresse, int prosjektOppsettId, int employeeId)
      {
        _ansattNr = ansattNr;
        _ansattNavn = ansattNavn;
        _roller = roller;
        _ansattLogginnNavn = ansattLogginnNavn;
        _passord = passord;
        _ansattOppsettid = ansattOppsettid;
        // Null here keeps IsBruker false until the Bruker setter assigns a cargo.
        _brukercargo = null;
        _ansattEpostadresse = ansattEpostAdresse;
        _prosjektOppsettId = prosjektOppsettId;
        // Goes through the property setter. The other constructor never sets it, so there it stays
        // 0.
        EmployeeId = employeeId;

    }
        /// <summary>
        /// Fullstendiginformasjon om innlogget bruker.
        /// </summary>
        public BrukerInformasjon( long ansattNr, string ansattNavn, string[] roller, string ansattLogginnNavn, string passord, int ansattOppsettid, BrukerCargo cargo, string epostAdresse, IdOgStrengListe tilgangsListe = null) {
            _ansattNr = ansattNr;
            _ansattNavn = ansattNavn;
            _roller = roller;
            _ansattLogginnNavn = ansattLogginnNavn;
            _passord = passord;
            _ansattOppsettid = ansattOppsettid;
            _brukercargo = cargo;
            _ansattEpostadresse = epostAdresse;
            // The argument defaults to null, so leaving it out makes TilgangsListe null rather
            // than an empty list.
            _tilgangsliste = tilgangsListe;
      }
      #endregion // Constructor(s)

      #region Public properties
      /// <summary>
      /// Employee nbr of the Employee
      /// </summary>
      public long AnsattNr {
               get { return _ansattNr; }
      }

      public string AnsattNavn {
               get { return _ansattNavn; }
      }

      public string AnsattEpostAdresse {
               get{return _ansattEpostadresse;}
      }

      public string AnsattLogginnNavn {
         get { return _ansattLogginnNavn; }
      }

      public string Passord {
         get { return _passord; }
      }

      public int AnsattOppsettID {
         get { return _ansattOppsettid; }
      }
      
      public IdOgStrengListe TilgangsListe
      {
          get{return _tilgangsliste;}
          set { _tilgangsliste = value; }
      }

      public string[] Roller {
         get { return _roller; }
      }

      public BrukerCargo Bruker {
         get {return _brukercargo;}
         set {_brukercargo = value;}
      }

      public bool ErBrukerMedlemAvRolle( string rolle ) {
         bool result = false;
         // Plain ordinal equality, so case matters: "Admin" does not match "admin". An empty role
         // array gives false, and a null array throws when the loop starts.
         foreach ( string s in _roller ) {
            if ( s == rolle ) {
               result = true;
               break;
            }
         }
         return result;
      }

      public int ProsjektOppsettID {
         get { return _prosjektOppsettId; }
         set { _prosjektOppsettId = value; }
      }

      public int PassordMaaByttesInnen {
         get { return _passordMaaByttesInnen; }
         set { _passordMaaByttesInnen = value; }
      }
 
      public bool IsBruker {
         // True only once a cargo has been passed to the second constructor or through the Bruker
         // setter.
         get {return (_brukercargo != null);}
      }

      public bool IsAnsatt {
         // Only the exact value Int64.MinValue counts as "not an employee"; any other number,
         // including 0 or negatives, gives true.
         get { return AnsattNr != Int64.MinValue; }
      }

      public int EmployeeId
      {
          get {return _employeeId; }
          set { _employeeId = value; }
      }

      public void OverwritePositionData(EmployeePositionCargo position)
      {
          // Only these three fields change; name, roles, login and EmployeeId keep their
          // constructor values. A null position throws here.
          _ansattNr = position.PositionId;
          _ansattOppsettid = position.SetupId;
          _prosjektOppsettId = position.ProjectSetupId;
      }
        #endregion // Public properties

    }
}
