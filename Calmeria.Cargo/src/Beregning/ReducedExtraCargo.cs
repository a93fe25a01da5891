/*
 * Persistable record of a reduced extra, with an id, form number, name and reduction category. The
 * setters for the form number, name and category set IsChanged only when the value actually
 * differs. The day flags and Rtypenr are plain auto-properties and never touch IsChanged. IsNew
 * depends only on whether the id is still -1, which the parameterless constructor sets.
 */
namespace Calmeria.Cargo.Beregning
{
    using System;
    using Felles;

    [Serializable]
    public class ReducedExtraCargo : IPersistable
    {
        private readonly long _reduser_tillegg_id;
        /// <summary>
        /// int.MinValue marks the form number as unset when the parameterless constructor is used.
        /// The category field uses the same marker.
        /// </summary>
        private int _skjema_nr = int.MinValue;
        private string _ber_till_navn = string.Empty;
        private int _reduksjonskategori = int.MinValue;

        public ReducedExtraCargo()
        {
            IsChanged = false;
            _reduser_tillegg_id = -1;
        }

        public ReducedExtraCargo(long reduser_tillegg_id, int skjema_nr, string ber_till_navn, int reduksjonskategori)
        {
            _reduser_tillegg_id = reduser_tillegg_id;
            _skjema_nr = skjema_nr;
            _ber_till_navn = ber_till_navn;
            _reduksjonskategori = reduksjonskategori;
            // The constructor writes fields directly, bypassing the setters, so an object built
            // from stored values starts out unchanged.
            IsChanged = false;
        }

        public long ReduserTilleggId => _reduser_tillegg_id;

        public int SkjemaNr
        {
            get => _skjema_nr;
            set
            {
                // Assigning the current value leaves the flag as it is. No setter ever clears the
                // flag; only the IsChanged setter can reset it.
                if(_skjema_nr != value) IsChanged = true;
                _skjema_nr = value;
            }
        }

        public string BerTillNavn
        {
            get => _ber_till_navn;
            set
            {
                if(_ber_till_navn != value) IsChanged = true;
                _ber_till_navn = value;
            }
        }

        public int Reduksjonskategori
        {
            get => _reduksjonskategori;
            set
            {
                if(_reduksjonskategori != value) IsChanged = true;
                _reduksjonskategori = value;
            }
        }

        /// <summary>
        /// 1 when the reduction applies on day 1 or 3 (paired with the extra type in Rtypenr).
        /// </summary>
        public int Dag1or3 { get; set; }

        /// <summary>
        /// 1 when the reduction applies on day 2 or 4.
        /// </summary>
        public int Dag2or4 { get; set; }

        /// <summary>
        /// The extra type the day 1/3 reduction is paired with.
        /// </summary>
        public int Rtypenr { get; set; }

        #region IPersistable Members

        public bool IsChanged { get; set; }

        /// <summary>
        /// The id is readonly, so an object made with the parameterless constructor stays new for
        /// its whole life.
        /// </summary>
        public bool IsNew => _reduser_tillegg_id == -1;

        #endregion
    }
}
