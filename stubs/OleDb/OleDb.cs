// A stand-in for OLE DB with the Visual FoxPro provider (VFPOLEDB), which is a Windows component
// and which Mono does not implement. SpiderRates compiles this file in place of System.Data.OleDb
// where it is not built on Windows. It has only the members SpiderRates calls: Data Source names a
// folder, CREATE TABLE writes an empty dBase table there and INSERT ... VALUES (?, ...) appends a
// record to it.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public class OleDbException : DbException
    {
        /// <summary>
        /// The real OleDbException has no public constructor; only the provider raises it.
        /// </summary>
        public OleDbException(string message) : base(message)
        {
        }
    }

    public class OleDbConnection : IDisposable
    {
        internal readonly string folder;

        /// <summary>
        /// Only Data Source is read here; the Provider that a real connection string names is
        /// ignored.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            folder = (string)builder["Data Source"];
        }

        /// <summary>
        /// Commands of this stub run whether or not Open was called, unlike the real OleDbCommand,
        /// which throws InvalidOperationException on a closed connection.
        /// </summary>
        public void Open()
        {
            if (!Directory.Exists(folder))
                throw new OleDbException("Invalid path or file name: " + folder);
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(this);
        }

        /// <summary>
        /// Close and Dispose do nothing here; the real connection releases its provider connection.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> values = new List<object>();

        public void Clear()
        {
            values.Clear();
        }

        /// <summary>
        /// Returns nothing here, while the real AddWithValue returns the new OleDbParameter.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            values.Add(value);
        }
    }

    public class OleDbCommand : IDisposable
    {
        static readonly Regex CreateTable = new Regex(@"^\s*CREATE\s+TABLE\s+\[?(\w+)\]?\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex CharColumn = new Regex(@"^\s*\[?(\w+)\]?\s+CHAR\s*\((\d+)\)(\s+NOT\s+NULL)?\s*$", RegexOptions.IgnoreCase);
        static readonly Regex Insert = new Regex(@"^\s*INSERT\s+INTO\s+\[?(\w+)\]?\s*\(([^)]*)\)\s*VALUES\s*\(([^)]*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        readonly OleDbConnection connection;

        internal OleDbCommand(OleDbConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>
        /// Only CREATE TABLE with CHAR(n) columns and INSERT with one ? per column are understood;
        /// any other statement throws here, where the provider would run it.
        /// </summary>
        public int ExecuteNonQuery()
        {
            string text = CommandText ?? "";
            Match match = CreateTable.Match(text);
            if (match.Success)
            {
                Match[] columns = match.Groups[2].Value.Split(',').Select(c => CharColumn.Match(c)).ToArray();
                if (columns.Any(c => !c.Success))
                    throw new OleDbException("Syntax error in CREATE TABLE: " + CommandText);
                DbfTable.Create(TablePath(match), columns.Select(c => new DbfField(c.Groups[1].Value, int.Parse(c.Groups[2].Value))).ToList());
                return 0;
            }
            match = Insert.Match(text);
            if (match.Success)
            {
                string[] names = match.Groups[2].Value.Split(',').Select(n => n.Trim().Trim('[', ']')).ToArray();
                string[] markers = match.Groups[3].Value.Split(',').Select(v => v.Trim()).ToArray();
                if (markers.Any(m => m != "?") || markers.Length != names.Length || Parameters.values.Count != names.Length)
                    throw new OleDbException("INSERT needs one ? and one parameter per column: " + CommandText);
                string path = TablePath(match);
                if (!File.Exists(path))
                    throw new OleDbException("File '" + path + "' does not exist.");
                DbfTable.Append(path, names, Parameters.values.Select(v => Convert.ToString(v)).ToArray());
                return 1;
            }
            throw new OleDbException("Command not supported by this stand-in: " + CommandText);
        }

        string TablePath(Match match)
        {
            return Path.Combine(connection.folder, match.Groups[1].Value + ".dbf");
        }

        public void Dispose()
        {
        }
    }

    class DbfField
    {
        public readonly string Name;
        public readonly int Width;

        public DbfField(string name, int width)
        {
            Name = name;
            Width = width;
        }
    }

    /// <summary>
    /// A dBase III table of character columns: a 32-byte header, a 32-byte descriptor per column,
    /// 0x0D, the records (each led by a ' ' deletion flag) and 0x1A at the end.
    /// </summary>
    static class DbfTable
    {
        static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        public static void Create(string path, List<DbfField> fields)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                WriteHeader(writer, 0, (short)(32 + 32 * fields.Count + 1), (short)(1 + fields.Sum(f => f.Width)));
                foreach (DbfField field in fields)
                {
                    byte[] descriptor = new byte[32];
                    Ansi.GetBytes(field.Name, 0, Math.Min(field.Name.Length, 10), descriptor, 0);
                    descriptor[11] = (byte)'C';
                    descriptor[16] = (byte)field.Width;
                    writer.Write(descriptor);
                }
                writer.Write((byte)0x0D);
                writer.Write((byte)0x1A);
            }
        }

        public static void Append(string path, string[] names, string[] values)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
            {
                BinaryReader reader = new BinaryReader(stream);
                stream.Position = 4;
                int count = reader.ReadInt32();
                short headerLength = reader.ReadInt16();
                short recordLength = reader.ReadInt16();

                List<DbfField> fields = new List<DbfField>();
                stream.Position = 32;
                for (int i = 0; i < (headerLength - 33) / 32; i++)
                {
                    byte[] descriptor = reader.ReadBytes(32);
                    fields.Add(new DbfField(Ansi.GetString(descriptor, 0, 11).TrimEnd('\0'), descriptor[16]));
                }

                byte[] record = Enumerable.Repeat((byte)' ', recordLength).ToArray();
                for (int i = 0; i < names.Length; i++)
                {
                    int column = fields.FindIndex(f => f.Name.Equals(names[i], StringComparison.OrdinalIgnoreCase));
                    if (column < 0)
                        throw new OleDbException("Column '" + names[i] + "' is not found.");
                    byte[] value = Ansi.GetBytes(values[i]);
                    Array.Copy(value, 0, record, 1 + fields.Take(column).Sum(f => f.Width), Math.Min(value.Length, fields[column].Width));
                }

                BinaryWriter writer = new BinaryWriter(stream);
                stream.Position = 0;
                WriteHeader(writer, count + 1, headerLength, recordLength);
                stream.Position = headerLength + (long)count * recordLength;
                writer.Write(record);
                writer.Write((byte)0x1A);
            }
        }

        static void WriteHeader(BinaryWriter writer, int count, short headerLength, short recordLength)
        {
            DateTime today = DateTime.Today;
            writer.Write(new byte[] { 0x03, (byte)(today.Year - 1900), (byte)today.Month, (byte)today.Day });
            writer.Write(count);
            writer.Write(headerLength);
            writer.Write(recordLength);
            writer.Write(new byte[20]);
        }
    }
}
