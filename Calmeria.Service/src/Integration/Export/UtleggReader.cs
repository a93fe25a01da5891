/*
 * Loads one temporary export file written as protobuf-net length-prefixed messages. The file holds
 * a ManualExportCargo, then an ExportSetupCargo, then row messages until the end of the stream.
 * The setup's SetupType decides which row type is deserialised. The constructor does all the
 * reading and closes the stream, so the properties are ready as soon as the object is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using ProtoBuf;

namespace Calmeria.Service.Integration.Export
{
    public class UtleggReader : IDisposable
    {
        public ManualExportCargo ManualExportCargo { get; private set; }
        public ExportSetupCargo ExportSetupCargo { get; private set; }
        public List<IExportCargo> Data { get; private set; }

        private readonly FileStream _fileStream;
        private readonly ExportTypeEnum _exportType;
        private readonly string _fileName;

        /// <summary>
        /// Reads a temporary component of an Utlegg and parses it for serialized content.
        /// </summary>
        /// <param name="temporaryUtleggFile">Name of a temporary file that holds serialized export data</param>
        public UtleggReader(string temporaryUtleggFile)
        {
            // Prepares protobuf-net serializers up front for the four types this reader
            // deserialises.
            Serializer.PrepareSerializer<AbsenceExportCargo>();
            Serializer.PrepareSerializer<VariousExportCargo>();
            Serializer.PrepareSerializer<ManualExportCargo>();
            Serializer.PrepareSerializer<ExportSetupCargo>();

            _fileName = temporaryUtleggFile;
            // FileMode.Open throws if the file does not exist.
            _fileStream = new FileStream(temporaryUtleggFile, FileMode.Open);
            
            ReadHeader();
            // Enum.Parse throws if SetupType is not an ExportTypeEnum member name.
            _exportType = (ExportTypeEnum) Enum.Parse(typeof(ExportTypeEnum), ExportSetupCargo.SetupType);
            ReadData();

            Close();
        }

        private void ReadData()
        {
            Data = new List<IExportCargo>();
            // Reads until the stream position reaches the file length, one message for each row.
            while (_fileStream.Position < _fileStream.Length)
            {
                IExportCargo row;
                switch (_exportType)
                {
                    case ExportTypeEnum.F:
                        // Every message uses a Base128 length prefix with field number 1, matching
                        // the header reads.
                        row = Serializer.DeserializeWithLengthPrefix<AbsenceExportCargo>(_fileStream, PrefixStyle.Base128, 1);
                        break;
                    case ExportTypeEnum.P:
                    case ExportTypeEnum.L:
                    case ExportTypeEnum.C:
                        row = Serializer.DeserializeWithLengthPrefix<VariousExportCargo>(_fileStream, PrefixStyle.Base128, 1);
                        break;
                    // Only F, P, L and C can be read; any other type throws.
                    default:
                        throw new NotSupportedException("Only Exports of type F, P and L are supported by UtleggReader. " +
                        "Export was of type " + _exportType.ToString());
                }

                Data.Add(row);
            }
        }

        private void ReadHeader()
        {
            // The two header messages must be read in this order, before any rows, so that the
            // stream is positioned at the first row.
            ManualExportCargo = Serializer.DeserializeWithLengthPrefix<ManualExportCargo>(_fileStream, PrefixStyle.Base128, 1);
            ExportSetupCargo = Serializer.DeserializeWithLengthPrefix<ExportSetupCargo>(_fileStream, PrefixStyle.Base128, 1);
        }
        
        private void Close()
        {
            _fileStream.Close();
        }

        public void DeleteFile()
        {
            // The stored path is used, so this works even though the stream is already closed.
            new FileInfo(_fileName).Delete();
        }

        public void Dispose()
        {
            _fileStream.Dispose();
        }
    }
}
