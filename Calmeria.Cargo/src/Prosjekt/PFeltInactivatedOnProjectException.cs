/*
 * Exception that carries, for each project number, the dates that are affected, and can also give
 * them as weekdays per project. The list sits in a readonly field. GetObjectData writes it into
 * SerializationInfo, and the serialization constructor reads it back under the same key, so the
 * list survives serialization. Only the constructor that takes just the list uses the fixed
 * resource message. It also copies each project's weekdays into the exception's Data dictionary,
 * keyed by project number.
 */
using SupportLibrary.Exceptions;
using Calmeria.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Calmeria.Cargo.Prosjekt
{
    [Serializable]
    public class PFeltInactivatedOnProjectException : WinTidApplicationException
    {
        private readonly List<(long Prosjectnr, DateTime[] Datoene)> _invalidProsjektDatoListe;
        public List<(long Prosjectnr, DateTime[] Datoene)> InvalidProsjektDatoListe { get { return _invalidProsjektDatoListe; } }
        /// <summary>
        /// Builds a new list on every read by converting each tuple through
        /// InactivePfieldOnProject; Select throws if the stored list is null.
        /// </summary>
        public List<InactivePfieldOnProject> InvalidPfieldsOnProjectDays { get { return _invalidProsjektDatoListe.Select(projectDato => new InactivePfieldOnProject(projectDato)).ToList(); } }
        /// <summary>
        /// The one key used both to write and to read the list; changing it stops existing
        /// serialized data from being read back.
        /// </summary>
        private const string InvalidProsjektDatoListeKey = "InvalidProsjektdatoListe";

        protected PFeltInactivatedOnProjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // When info is null the list field stays null.
            if (info != null)
                _invalidProsjektDatoListe = (List<(long Prosjectnr, DateTime[] Datoene)>)info.GetValue(InvalidProsjektDatoListeKey, typeof(List<(long Prosjectnr, DateTime[] Datoene)>));
        }

        protected PFeltInactivatedOnProjectException(SerializationInfo info, StreamingContext context, List<(long Prosjectnr, DateTime[] Datoene)> invalidProsjektDatoListe)
            : base(info, context)
        {
            _invalidProsjektDatoListe = invalidProsjektDatoListe;
        }

        public PFeltInactivatedOnProjectException(List<(long Prosjectnr, DateTime[] Datoene)> invalidProsjektDatoListe)
            : base(WinTid.MinTidBM_Prosjekt_ProjectHasInactivatedPfields)
        {
            _invalidProsjektDatoListe = invalidProsjektDatoListe;
            // Exception.Data rejects duplicate keys, so two entries with the same project number
            // make this Add throw.
            InvalidPfieldsOnProjectDays.ForEach(inActivePfield => Data.Add(inActivePfield.ProjectId, inActivePfield.Days));
        }

        public PFeltInactivatedOnProjectException(Exception inner, List<(long Prosjectnr, DateTime[] Datoene)> invalidProsjektDatoListe)
            : base(inner)
        {
            _invalidProsjektDatoListe = invalidProsjektDatoListe;
        }

        public PFeltInactivatedOnProjectException(string message, List<(long Prosjectnr, DateTime[] Datoene)> invalidProsjektDatoListe)
            : base(message)
        {
            _invalidProsjektDatoListe = invalidProsjektDatoListe;
        }

        public PFeltInactivatedOnProjectException(string message, Exception inner, List<(long Prosjectnr, DateTime[] Datoene)> invalidProsjektDatoListe)
            : base(message, inner)
        {
            _invalidProsjektDatoListe = invalidProsjektDatoListe;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The list is added before the base call so that the custom value and the base
            // exception fields end up in the same info.
            info.AddValue(InvalidProsjektDatoListeKey, _invalidProsjektDatoListe);
            base.GetObjectData(info, context);
        }
    }

}
