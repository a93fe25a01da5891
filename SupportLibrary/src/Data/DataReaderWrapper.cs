/*
 * Lets a reader's columns be found through an enum type. At construction, each enum member name is
 * looked up as a column name and its ordinal is stored. A name that does not resolve fails at once
 * with CouldNotFetchDataException. After that, every IDataReader and IDataRecord member runs an
 * AppAssert check on the wrapped reader field and then passes the call to it unchanged. Dispose
 * releases the wrapped reader.
 */
using System;
using System.Data;
using SupportLibrary.Exceptions;

namespace SupportLibrary.Data
{
    /// <summary>
    /// A wrapper around IDataReader
    /// since we want to be able to use column names in the enums instead of index.
    /// You should always inherit from this one
    /// </summary>
    public abstract class DataReaderWrapper : IDataReader
    {
        /// <summary>
        /// Every wrapper member forwards to this reader, and the not-initialized checks test this
        /// field; it is protected, so derived classes can read or replace it.
        /// </summary>
        protected IDataReader dataReader;
        /// <summary>
        /// Holds column ordinals in the order Enum.GetNames returns the names, which is by
        /// underlying value. For enum { Id = 0, Name = 1 } over columns Name, Id, it holds [1, 0],
        /// so indexArray[0] is the ordinal of Id. Casting a member to int is a valid index only
        /// when the values run 0, 1, 2 without gaps.
        /// </summary>
        protected int[] indexArray;

        /// <summary>
        /// Being private, it cannot be called by derived classes, so they must use the protected
        /// constructor, which is the only path that fills indexArray.
        /// </summary>
        private DataReaderWrapper()
        {
        }

        protected DataReaderWrapper(IDataReader Reader, Type ColumnNameEnum)
        {
            // The reader is checked before the enum type, so a null reader reports
            // ArgumentNullException even when the type is also not an enum.
            if (Reader == null)
            {
                throw new ArgumentNullException("Reader");
            }
            if (!ColumnNameEnum.IsEnum)
            {
                throw new ArgumentException("Argument must be type of enum", "ColumnNameEnum");
            }
            this.InitReader(Reader, ColumnNameEnum);
        }

        private void InitReader(IDataReader reader, Type columnNameEnum)
        {
            this.dataReader = reader;
            string[] columnNames = Enum.GetNames(columnNameEnum);
            int count = columnNames.Length;
            this.indexArray = new int[count];
            // The loop stops at the first name the reader cannot resolve; later names are not
            // looked up, and dataReader is already assigned by then.
            for (int i = 0; i < count; i++)
            {
                try
                {
                    // IDataReader.GetOrdinal reports an unknown column name with
                    // IndexOutOfRangeException, which is the only exception caught here.
                    this.indexArray[i] = reader.GetOrdinal(columnNames[i]);
                }
                catch (IndexOutOfRangeException e)
                {
                    // Keeps the original exception as the inner exception and names both the
                    // column and the enum type, which points to the member that has no matching
                    // column.
                    throw new CouldNotFetchDataException(string.Format("Could not read column with name '{0}' from the database. " +
                                                                  "Please check that the database has been upgraded to the latest version. " +                                                           "Enum used = {1}", columnNames[i], columnNameEnum.Name), e);
                }
            }
        }

        /// <summary>
        /// Returns the wrapped reader itself, so calls made on it skip the not-initialized checks
        /// the wrapper members run.
        /// </summary>
        public IDataReader Reader => this.dataReader;

        #region IDataReader Members

        public void Close()
        {
            // Every forwarding member below follows this pattern: assert that the wrapped reader
            // is set, then delegate without changing the arguments or the result.
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            this.dataReader.Close();
        }

        /// <summary>
        /// Moves the wrapped reader to its next result set; indexArray keeps the ordinals resolved
        /// at construction and is not recomputed for the new set's columns.
        /// </summary>
        public bool NextResult()
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.NextResult();
        }

        /// <summary>
        /// Returns false once the wrapped reader has no more rows; the current row's values are
        /// then read by ordinal through the Get methods.
        /// </summary>
        public bool Read()
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.Read();
        }

        public DataTable GetSchemaTable()
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetSchemaTable();
        }

        public int RecordsAffected
        {
            get
            {
                AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
                return this.dataReader.RecordsAffected;
            }
        }

        public bool IsClosed
        {
            get
            {
                AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
                return this.dataReader.IsClosed;
            }
        }

        public int Depth
        {
            get
            {
                AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
                return this.dataReader.Depth;
            }
        }

        public int GetInt32(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetInt32(i);
        }

        public object GetValue(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetValue(i);
        }

        public bool IsDBNull(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.IsDBNull(i);
        }

        /// <summary>
        /// Passes the buffer and offsets through unchanged, so a null buffer or out-of-range
        /// offsets are handled as the wrapped provider handles them.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        public byte GetByte(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetByte(i);
        }

        public Type GetFieldType(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetFieldType(i);
        }

        public decimal GetDecimal(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetDecimal(i);
        }

        public int GetValues(object[] values)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetValues(values);
        }

        public string GetName(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetName(i);
        }

        public long GetInt64(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetInt64(i);
        }

        public double GetDouble(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetDouble(i);
        }

        public bool GetBoolean(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetBoolean(i);
        }

        public Guid GetGuid(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetGuid(i);
        }

        public DateTime GetDateTime(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetDateTime(i);
        }

        /// <summary>
        /// Resolves the name through the wrapped reader on each call rather than through
        /// indexArray, so an unknown name raises the provider's exception, not
        /// CouldNotFetchDataException.
        /// </summary>
        public int GetOrdinal(string name)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetOrdinal(name);
        }

        public string GetDataTypeName(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetDataTypeName(i);
        }

        public float GetFloat(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetFloat(i);
        }

        public IDataReader GetData(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetData(i);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public string GetString(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetString(i);
        }

        public char GetChar(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetChar(i);
        }

        public short GetInt16(int i)
        {
            AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
            return this.dataReader.GetInt16(i);
        }

        #endregion IDataReader Members

        #region IDataRecord Members

        /// <summary>
        /// Lookup by name goes straight to the wrapped reader's indexer and does not use the
        /// enum-based ordinals.
        /// </summary>
        public object this[string name]
        {
            get
            {
                AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
                return this.dataReader[name];
            }
        }

        public object this[int i]
        {
            get
            {
                AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
                return this.dataReader[i];
            }
        }

        public int FieldCount
        {
            get
            {
                AppAssert.CheckCondition(this.dataReader != null, "Data reader not initialized");
                return this.dataReader.FieldCount;
            }
        }

        #endregion IDataRecord Members

        #region IDisposable Members

        /// <summary>
        /// Uses a null-conditional call with no assertion, so it does nothing when dataReader is
        /// null instead of failing the check.
        /// </summary>
        public void Dispose()
        {
            this.dataReader?.Dispose();
        }

        #endregion IDisposable Members
    }
}
