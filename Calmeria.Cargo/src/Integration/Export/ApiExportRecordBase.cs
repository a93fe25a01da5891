/*
 * Base for stored API export rows, tracking the database RowId and a row_sending_id. A row must be
 * persisted before it can get a row_sending_id: SetInitialRowSendingIdOnNewRow sets the first one,
 * and UpdateRowSendingIdOnFailedRow replaces an existing one. Each of these raises its own flag
 * plus IsChanged, while OverrideRowSendingId skips both checks and flags. IsNew is derived from
 * RowId rather than stored.
 */
namespace Calmeria.Cargo.Integration.Export
{
    using System;
    using Calmeria.Cargo.Felles;
    using SupportLibrary.Exceptions;

    public abstract class ApiExportRecordBase : IApiExportRecord, IPersistable
    {
        public ExportTypeEnum ExportType { get; internal set; }
        public int? RowId { get; internal set; }
        public int SetupId { get; internal set; }
        public int? RowSendingId { get; internal set; }
        public DateTime Created { get; internal set; }
        public ExportToApiRowStatusEnum Status { get; set; }
        public string ExternalErrorMessage { get; set; }
        public int? ExternalErrorCode { get; set; }
        public long PositionId { get; set; }

        /// <summary>
        /// Throws ValidationException without a RowId and InvalidOperationException when a
        /// RowSendingId already exists, so it can succeed only once per row.
        /// </summary>
        public void SetInitialRowSendingIdOnNewRow(int intialRowSendingId)
        {
            if (!RowId.HasValue)
            {
                throw new ValidationException("Record must first be persisted to the DB and get a RowId before a row_sending_id can be set.");
            }
            if(RowSendingId != null)
            {
                throw new InvalidOperationException($"Can not set initial row_sending_id ({intialRowSendingId}) on record that already has an id ({RowSendingId})");
            }
            RowSendingId = intialRowSendingId;
            RowSendingIdAdded = true;
            IsChanged = true;
        }

        public void UpdateRowSendingIdOnFailedRow(int updatedRowSendingId)
        {
            if (!RowId.HasValue)
            {
                throw new ValidationException("Record must first be persisted to the DB and get a RowId before a row_sending_id can be set.");
            }
            if (!RowSendingId.HasValue)
            {
                throw new InvalidOperationException($"Can't update the row_Sending_id on a record that currently doesn't have any. Did you mean to call SetRowSendingIdOnNewRow?");
            }
            RowSendingId = updatedRowSendingId;
            RowSendingIdUpdated = true;
            IsChanged = true;
        }

        public bool RowSendingIdAdded { get; internal set; }
        public bool RowSendingIdUpdated { get; internal set; }

        /// <summary>
        /// Returns null in this base class; ApiExportAbsenceRecord overrides it.
        /// </summary>
        public virtual IExportCargo GetExportCargo { get; }

        /// <summary>
        /// Replaces the id without checks and leaves IsChanged, RowSendingIdAdded and
        /// RowSendingIdUpdated untouched.
        /// </summary>
        public void OverrideRowSendingId(int newRowSendingId)
        {
            RowSendingId = newRowSendingId;
        }

        public bool IsChanged { get; internal set; }

        public bool IsNew => !RowId.HasValue;
    }


}
