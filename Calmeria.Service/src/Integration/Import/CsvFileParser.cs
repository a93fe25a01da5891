using System.Collections.Generic;
using System.Dynamic;
using System.IO;

namespace Calmeria.Service.Integration.Import
{
    /// <summary>
    /// Parser and intermediate data holder for time registrations, received through a CSV file.
    /// This parser uses the Dynamic language constructs to ease later extendability and format changes.
    /// 
    /// Purpose:
    /// 1) Maps an entire file to memory so we can build batches of N entities for parallel processing
    /// 2) Handle the file before starting to process the records (we now delete it) 
    /// 3) Handle input errors before starting full scale time registration
    /// </summary>
    public class CsvFileParser : FileImporterBase, IParser, System.IDisposable
    {
        private TextReader _reader;
        private CsvParser _csvParser;
        private bool _isReaderClosed;
        private bool _disposed;

        public CsvFileParser(string filename, dynamic header) : base(filename)
        {
            // The file stays open from here until Delete or Dispose.
            _reader = new StreamReader(Filename);
            _csvParser = new CsvParser(_reader, header);
        }

        public int Parse()
        {
            // Delete closes the reader, so parsing afterwards cannot read the file.
            if (_isReaderClosed)
                throw new System.InvalidOperationException("The underlying reader has been closed. Unable to parse " + Filename + ".");

            return _csvParser.Parse();
        }

        /// <summary>
        /// Hides rather than overrides the base Delete, so a call through a FileImporterBase
        /// reference skips closing the reader. The reader is closed first because the file is still
        /// open from the constructor.
        /// </summary>
        public new void Delete()
        {
            if (!_isReaderClosed)
            {
                _reader?.Close();

                _isReaderClosed = true;
            }

            base.Delete();
        }

        public List<ExpandoObject> Data
        {
            get
            {
                return _csvParser.Data;
            }
        }
        public dynamic Header => _csvParser.Header;

        #region IDisposable Members
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            System.GC.SuppressFinalize(this);
        }
        ~CsvFileParser()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // Only the explicit Dispose path touches the reader and parser; from the finalizer
            // they may already be finalized.
            if (disposing)
            {
                _reader.Dispose();
                _csvParser.Dispose();
            }
            _reader = null;
            _csvParser = null;
            _disposed = true;
        }
        #endregion
    }
}
