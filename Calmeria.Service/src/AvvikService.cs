using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess;
using log4net;
using SupportLibrary.Data;
using Calmeria.Service.Ansatt;
using SupportLibrary.Logging;
using Calmeria.Resources;
using SupportLibrary.Exceptions;
using Newtonsoft.Json;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service
{
    /// <summary>
    /// Tjenestelag for avvikshåndtering. 
    /// </summary>
    [SupportLibrary.Logging.Log]
    public partial class AvvikService : AbstractService
    {
        /// <summary>
        /// 100 percent.
        /// </summary>
        private const int C100Prosent = 100;

        /// <summary>
        /// Denne periodebenevnelsen benyttes av rutinen som skal sikre at en ansatt har minst x hele
        /// kalenderdager med fastsatt arbeidstid som arbeidsgiver plikter å dekke opp hvis
        /// arbeidstakeren blir arbeidsufør, jamfør Arbeidsmiljøloven § 8-7.
        /// 
        /// Default for denne perioden er 16 dager.
        /// </summary>
        private const int DefaultEmployerPeriod = 16;

        /// <summary>
        /// Databehandler for avvik
        /// </summary>
        private readonly AvvikSqlDB _avvikSqlDb;

        private readonly AnsattService _ansattService = new AnsattService();
        private readonly RegistreringService _registreringService = new RegistreringService();
        private readonly SickLeaveService _sickLeaveService = new SickLeaveService();
        private readonly GrunndataService _grunndataService = new GrunndataService();
        private readonly FravaersSjekkService _fravaersSjekkService = new FravaersSjekkService();

        /// <summary>Initialiserer en ny instans av <see cref="AvvikService"/>.</summary>
        public AvvikService()
        {
            _avvikSqlDb = new AvvikSqlDB();
        }

        /// <summary>Initialiserer en ny instans av <see cref="AvvikService"/>.</summary>
        /// <param name="avvikSqlDb">Databehandler for avvik.</param>
        public AvvikService(AvvikSqlDB avvikSqlDb)
        {
            _avvikSqlDb = avvikSqlDb;
        }

        /// <summary>
        /// Hent alle avvik registrert på oppgitt ansatt.
        /// </summary>
        /// <param name="ansattNr">Identifikasjonsnummeret til ansatt.</param>
        /// <returns>En liste med avvik for en ansatt.</returns>
        public AnsattAvvikListe ListAvvik(long ansattNr)
        {
            return ListAvvik(ansattNr, null);
        }

        /// <summary>
        /// Listing av avvik for gjeldende ansatte sortert på ansatt navn.
        /// </summary>
        /// <param name="positionsIdList">Liste med ansattnr.</param>
        /// <param name="fromDate">Fra dato</param>
        /// <param name="toDate">Til dato</param>
        /// <returns>Returnerer en sortert liste med avvik for gjeldende ansatte.</returns>
        public List<AnsattAvvikCargo> ListAvvik(AnsattNrListe positionsIdList, DateTime fromDate, DateTime toDate)
        {
            return ListAvvik(positionsIdList, fromDate, toDate, null);
        }

    }
}
