/*
 * Carries one export info record: an id, a type, creation and success times, a status and a
 * transfer Guid. Only the full constructor sets the id; every other field can also be changed
 * later through its setter.
 */
using System;

namespace Calmeria.Cargo.Integration.Export
{
    [Serializable]
    public class ExportInfoCargo
    {
        /// <summary>
        /// The id is readonly, so it cannot change after construction; an instance from the
        /// parameterless constructor keeps Id at 0.
        /// </summary>
        private readonly long _id;
        private long _exportInfoType;
        private DateTime _exportCreated;
        private DateTime _exportSucceeded;
        private int _exportStatus;
        private Guid _transferId;

        /// <summary>
        /// Leaves every field at its default value, including both dates at DateTime.MinValue.
        /// </summary>
        public ExportInfoCargo() { }

        public ExportInfoCargo(long id, long exportInfoType, DateTime exportCreated, DateTime exportSucceeded, int exportStatus, Guid transferId)
        {
            _id = id;
            _exportInfoType = exportInfoType;
            _exportCreated = exportCreated;
            _exportSucceeded = exportSucceeded;
            _exportStatus = exportStatus;
            _transferId = transferId;
        }

        public long Id => _id;

        public long ExportInfoType
        {
            get => _exportInfoType;
            set => _exportInfoType = value;
        }

        public DateTime ExportCreated
        {
            get => _exportCreated;
            set => _exportCreated = value;
        }

        public DateTime ExportSucceeded
        {
            get => _exportSucceeded;
            set => _exportSucceeded = value;
        }

        public int ExportStatus
        {
            get => _exportStatus;
            set => _exportStatus = value;
        }

        public Guid TransferId
        {
            get => _transferId;
            set => _transferId = value;
        }


    }
}
