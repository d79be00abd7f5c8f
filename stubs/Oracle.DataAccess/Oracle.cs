// Stand-in for Oracle's ODP.NET (Oracle.DataAccess.dll), which needs an Oracle server and Windows
// libraries: only the members PhotoADSync calls, handing each on to PostgreSQL through Npgsql.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    public class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }
    }

    public class OracleException : DbException
    {
        public OracleException(string message, Exception inner) : base(message, inner) { }
    }

    public class OracleConnection
    {
        internal readonly NpgsqlConnection Connection;

        // Oracle's "Data Source=host:port/service;User Id=...;Password=..." onto Npgsql's keys.
        public OracleConnection(string connectionString)
        {
            var oracle = new OracleConnectionStringBuilder(connectionString);
            // Only the easy-connect form host:port/service is read here, as a Uri; ODP.NET also
            // accepts TNS aliases and full descriptors, which this stub cannot parse.
            var source = new Uri("oracle://" + oracle["Data Source"]);
            Connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
            {
                Host = source.Host,
                Port = source.Port,
                Database = source.AbsolutePath.Trim('/'),
                Username = (string)oracle["User Id"],
                Password = (string)oracle["Password"]
            }.ConnectionString);
        }

        public ConnectionState State => Connection.State;

        public void Open()
        {
            // Any failure of Npgsql comes back as OracleException with its message, and with none
            // of ODP.NET's error numbers.
            try { Connection.Open(); }
            catch (Exception e) { throw new OracleException(e.Message, e); }
        }

        public void Close() => Connection.Close();
    }

    public class OracleCommand
    {
        readonly NpgsqlCommand command;

        public OracleCommand(string sql, OracleConnection connection) { command = new NpgsqlCommand(sql, connection.Connection); }

        // PostgreSQL returns bytea whole; the fetch size has nothing to limit.
        public int InitialLONGFetchSize { get; set; }

        public OracleDataReader ExecuteReader() => new OracleDataReader(command.ExecuteReader());
    }

    public class OracleDataReader : IDisposable
    {
        readonly NpgsqlDataReader reader;

        internal OracleDataReader(NpgsqlDataReader reader) { this.reader = reader; }

        public bool Read() => reader.Read();
        public string GetString(int i) => reader.GetString(i);
        public Types.OracleBinary GetOracleBinary(int i) => reader.IsDBNull(i) ? default : new Types.OracleBinary((byte[])reader.GetValue(i));
        public void Close() => reader.Close();
        public void Dispose() => reader.Dispose();
    }
}

namespace Oracle.DataAccess.Types
{
    public struct OracleBinary
    {
        readonly byte[] value;

        public OracleBinary(byte[] value) { this.value = value; }

        // A NULL column has no value to read.
        public bool IsNull => value == null;
        public byte[] Value => value ?? throw new InvalidOperationException("The value is NULL.");
    }
}
