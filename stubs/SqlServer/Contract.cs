// Stand-in for SQL Server (see Program.cs): the types that join the TDS front end (Tds.cs) to the
// T-SQL engine that runs the work on PostgreSQL (Session.cs and the files beside it).
using System.Data;

namespace SqlServerStandIn
{
    /// <summary>
    /// A parameter of an sp_executesql call, named with its @.
    /// Value is null for SQL NULL. The engine writes the new value of an OUTPUT parameter back.
    /// </summary>
    public sealed class SqlParam
    {
        public string Name;
        public SqlDbType Type;
        public object Value;
        public bool IsOutput;
        public int Size;
        public byte Precision;
        public byte Scale;
    }

    /// <summary>
    /// A result column as SQL Server would type it. Size is the declared length of a string or
    /// binary column (-1 for max); Precision and Scale describe decimals.
    /// </summary>
    public sealed class ColumnInfo
    {
        public string Name;
        public SqlDbType Type;
        public int Size;
        public byte Precision;
        public byte Scale;
        public bool Nullable = true;
    }

    /// <summary>
    /// Receives what a batch produces, in order.
    /// Values in rows are CLR values matching the column type (int, long, short, byte, bool,
    /// decimal, double, float, string, DateTime, Guid, byte[]) or DBNull.Value / null for NULL.
    /// </summary>
    public interface IResultSink
    {
        void ResultSet(IReadOnlyList<ColumnInfo> columns, IReadOnlyList<object[]> rows);
        void RowsAffected(long count);
    }

    /// <summary>
    /// An error to hand back to the client as a TDS ERROR token (SqlException on the client).
    /// </summary>
    public sealed class SqlServerError : Exception
    {
        public int Number { get; }
        public byte Class { get; }

        public SqlServerError(string message, int number = 50000, byte @class = 16) : base(message)
        {
            Number = number;
            Class = @class;
        }
    }
}
