/*
 * Stands in for the Windows Installer database, view and record interfaces so tests run SQL
 * without an installer package. Each view opened on the database looks up its rows through the
 * database's Rows function when executed and logs its statement to the shared Executed list.
 */
using System;
using System.Collections.Generic;
using WindowsInstaller;
using Record = WindowsInstaller.Record;

namespace DeploymentTool.Tests
{
    /// <summary>
    /// A database whose views answer from the rows a test gives for each SQL statement, and that
    /// records every statement it is asked to run.
    /// </summary>
    internal sealed class DatabaseDouble : Database
    {
        public readonly List<string> Executed = new List<string>();
        public Func<string, List<object[]>> Rows = sql => new List<object[]>();
        /// <summary>
        /// When set, every view throws on Execute before logging its statement or loading rows.
        /// </summary>
        public bool ThrowOnExecute;

        public View OpenView(string Sql) => new ViewDouble(this, Sql);
        public void Commit() { }
        public bool GenerateTransform(Database ReferenceDatabase, string TransformFile) => true;
        public void ApplyTransform(string TransformFile, MsiTransformError ErrorConditions) { }
        public void CreateTransformSummaryInfo(Database ReferenceDatabase, string TransformFile, MsiTransformError ErrorConditions, MsiTransformValidation Validation) { }

        private sealed class ViewDouble : View
        {
            private readonly DatabaseDouble _database;
            private readonly string _sql;
            /// <summary>
            /// Null until Execute runs, so Fetch before Execute throws; each Execute asks Rows
            /// again and restarts the queue.
            /// </summary>
            private Queue<object[]> _rows;

            public ViewDouble(DatabaseDouble database, string sql)
            {
                _database = database;
                _sql = sql;
            }

            public void Execute(Record Params = null)
            {
                if (_database.ThrowOnExecute)
                {
                    throw new InvalidOperationException("the view cannot run");
                }
                _database.Executed.Add(_sql);
                _rows = new Queue<object[]>(_database.Rows(_sql));
            }

            /// <summary>
            /// Gives null once the queue is empty; the record wraps the test's own array, not a
            /// copy.
            /// </summary>
            public Record Fetch() => _rows.Count > 0 ? new RecordDouble(_rows.Dequeue()) : null;

            public void Close() { }
        }
    }

    /// <summary>
    /// A record over fields 1..n; strings and integers are read back as given.
    /// </summary>
    internal sealed class RecordDouble : Record
    {
        private readonly object[] _fields;

        public RecordDouble(object[] fields)
        {
            // Setters write into this array, so changes reach the row object the test supplied.
            _fields = fields;
        }

        public string this[int Field]
        {
            // Field 1 is element 0; a null field reads as an empty string, and field 0 or one past
            // the end throws.
            get => Convert.ToString(_fields[Field - 1]);
            set => _fields[Field - 1] = value;
        }

        public int get_IntegerData(int Field) => Convert.ToInt32(_fields[Field - 1]);
        public void set_IntegerData(int Field, int value) => _fields[Field - 1] = value;
        public int get_DataSize(int Field) => 0;
        public void SetStream(int Field, string FilePath) { }
        public string ReadStream(int Field, int Length, MsiReadStream Format) => null;
        public void ClearData() { }
    }
}
