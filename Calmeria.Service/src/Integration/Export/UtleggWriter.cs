/*
 * Writes a temporary file of length-prefixed protobuf records. It starts with a header of the two
 * setup objects, followed by one record per data line. The constructor places the file in a folder
 * named by the id under the temp path, opens it and writes the header. Callers then append records
 * through WriteDataline and release the stream through Close or Dispose.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using ProtoBuf;
using Calmeria.Cargo.Integration.Export;

namespace Calmeria.Service.Integration.Export
{
    public sealed class UtleggWriter : IDisposable
    {
        private readonly ManualExportCargo _manualExportCargo;
        private readonly ExportSetupCargo _exportSetupCargo;
        private readonly string _id;
        private readonly FileStream _fileStream;
        private readonly string _directoryName;
        private readonly string _fileName;

        public UtleggWriter(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, string id)
        {
            _manualExportCargo = manualExportCargo;
            _exportSetupCargo = exportSetupCargo;
            _id = id;

            _directoryName = GetDirectoryName();
            _fileName = GetFileName();
            // The directory and file names must be set first, because PrepareUtleggFile reads
            // both, and the header must go in before any data line.
            _fileStream = PrepareUtleggFile();
            WriteHeaderToStream();
        }

        private string GetFileName()
        {
            // The name depends on the calling thread, so thread 7 gets "utlegg-7.dat".
            return "utlegg-" + Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture) + ".dat";
        }

        private string GetDirectoryName()
        {
            return Path.Combine(System.IO.Path.GetTempPath(), _id);
        }

        private void WriteHeaderToStream()
        {
            // Base128 with field number 1 puts a field header and a varint length before each
            // message, so records can be read back in sequence with the same style and field
            // number.
            Serializer.SerializeWithLengthPrefix(_fileStream, _manualExportCargo, PrefixStyle.Base128, 1);
            Serializer.SerializeWithLengthPrefix(_fileStream, _exportSetupCargo, PrefixStyle.Base128, 1);
            _fileStream.Flush();
        }

        private FileStream PrepareUtleggFile()
        {
            var directoryInfo = new DirectoryInfo(_directoryName);
            if (!directoryInfo.Exists) directoryInfo.Create();

            // FileMode.CreateNew throws an IOException if this file already exists.
            return new FileStream(Path.Combine(directoryInfo.FullName, _fileName), FileMode.CreateNew);
        }

        public string FilePath
        {
            get { return Path.Combine(_directoryName, _fileName); }
        }

        public void WriteDataline(IExportCargo exportCargo)
        {
            if (exportCargo == null) throw new ArgumentNullException("exportCargo", "Can not be null");

            // Both types use field number 1, so the bytes alone don't mark which type a record
            // holds.
            if (exportCargo is VariousExportCargo) Serializer.SerializeWithLengthPrefix(_fileStream, (VariousExportCargo)exportCargo, PrefixStyle.Base128, 1);
            else if (exportCargo is AbsenceExportCargo) Serializer.SerializeWithLengthPrefix(_fileStream, (AbsenceExportCargo)exportCargo, PrefixStyle.Base128, 1);
            else throw new ArgumentException("We expected either VariousExportCargo or AbsenceExportCargo, but received: " + exportCargo.GetType().Name);

            // Flushing after each record pushes it to the file at once.
            _fileStream.Flush();
        }

        public void Close()
        {
            _fileStream.Close();
        }

        public void Dispose()
        {
            if (_fileStream != null) _fileStream.Dispose();
        }
    }
}
