using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Utlaan
{
    /// <summary>
    /// One position and date of the work-schedule view, with the calculation scheme and the
    /// production scheme of that day and the scheme's short name.
    /// </summary>
    internal class UtlaanBeregningskjemaReader : DataReaderWrapper
    {
        /// <summary>
        /// The member names must match the column aliases of GetPositionsSchemesOnDatesReader.
        /// </summary>
        private enum UtlaanBeregningskjemaReaderEnum
        {
            ansatt_nr,
            dato,
            kortnavn,
            skjema_nr,
            skjema_nr_prod
        }

        public UtlaanBeregningskjemaReader(IDataReader reader)
            : base(reader, typeof(UtlaanBeregningskjemaReaderEnum))
        {
        }

        public long AnsattNr => DataHelper.Null2LongMin(dataReader[indexArray[(int)UtlaanBeregningskjemaReaderEnum.ansatt_nr]]);

        public DateTime dato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)UtlaanBeregningskjemaReaderEnum.dato]]);

        public int skjemaNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)UtlaanBeregningskjemaReaderEnum.skjema_nr]]);

        public int ProductionScheme => DataHelper.Null2IntMin(dataReader[indexArray[(int)UtlaanBeregningskjemaReaderEnum.skjema_nr_prod]]);

        public string beskrivelse => DataHelper.Null2EmptyString(dataReader[indexArray[(int)UtlaanBeregningskjemaReaderEnum.kortnavn]]);
    }

    /// <summary>
    /// One absence period (planned absence or sick leave) of an employee, with the absence code's
    /// name as its text.
    /// </summary>
    internal class UtlaanFravaerReader : DataReaderWrapper
    {
        private enum UtlaanFravaerReaderEnum
        {
            ansatt_nr,
            fra_dato,
            til_dato,
            beskrivelse
        }

        public UtlaanFravaerReader(IDataReader reader)
            : base(reader, typeof(UtlaanFravaerReaderEnum))
        {
        }

        public long AnsattNr => DataHelper.Null2LongMin(dataReader[indexArray[(int)UtlaanFravaerReaderEnum.ansatt_nr]]);

        public DateTime FraDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)UtlaanFravaerReaderEnum.fra_dato]]);

        /// <summary>
        /// An open sick leave has no end date; it reads as the empty date.
        /// </summary>
        public DateTime TilDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)UtlaanFravaerReaderEnum.til_dato]]);

        public string beskrivelse => DataHelper.Null2EmptyString(dataReader[indexArray[(int)UtlaanFravaerReaderEnum.beskrivelse]]);
    }

    /// <summary>
    /// One loan of an employee to a user, with the user's name.
    /// </summary>
    internal class UtlaanOversiktReader : DataReaderWrapper
    {
        private enum UtlaanOversiktReaderEnum
        {
            utlaan_nr,
            ansatt_nr,
            utlaant_til_bruker_id,
            fra_dato,
            til_dato,
            bruker_navn
        }

        public UtlaanOversiktReader(IDataReader reader)
            : base(reader, typeof(UtlaanOversiktReaderEnum))
        {
        }

        public int UtlaanNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)UtlaanOversiktReaderEnum.utlaan_nr]]);

        public long AnsattNr => DataHelper.Null2LongMin(dataReader[indexArray[(int)UtlaanOversiktReaderEnum.ansatt_nr]]);

        public string UtlaantTilBrukerID => DataHelper.Null2EmptyString(dataReader[indexArray[(int)UtlaanOversiktReaderEnum.utlaant_til_bruker_id]]);

        public string UtlaantTilBrukerNavn => DataHelper.Null2EmptyString(dataReader[indexArray[(int)UtlaanOversiktReaderEnum.bruker_navn]]);

        public DateTime FraDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)UtlaanOversiktReaderEnum.fra_dato]]);

        /// <summary>
        /// An open-ended loan has no end date; it reads as the empty date.
        /// </summary>
        public DateTime TilDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)UtlaanOversiktReaderEnum.til_dato]]);
    }
}
