/*
 * Row shape for the dapper_test_types table, with one property per column kind: integers, decimal,
 * floating point, boolean, text, date, time, timestamp, bytes, uuid, json, money and interval.
 * GetAll reads up to limit rows with SELECT *, so the columns returned follow the table definition
 * rather than this class.
 */
namespace Velrero.Data.Records
{
    using Velrero.Data.Database;
    using System;

    public sealed class DapperTestTypesRecord
    {
        public int Id { get; set; }

        public int IntCol { get; set; }

        public long BigintCol { get; set; }

        public short SmallintCol { get; set; }

        public decimal DecimalCol { get; set; }

        public float RealCol { get; set; }

        public double DoubleCol { get; set; }

        public bool BoolCol { get; set; }

        public string? TextCol { get; set; }
		public string? VarcharCol { get; set; }

		public string? CharCol { get; set; }

		/// <summary>
		/// DateOnly and TimeOnly are used for the date and time column kinds.
		/// </summary>
		public DateOnly DateCol { get; set; }

        public TimeOnly TimeCol { get; set; }

        public DateTime TimestampCol { get; set; }
		public byte[]? ByteaCol { get; set; }

		public Guid UuidCol { get; set; }

        /// <summary>
        /// The json and jsonb columns are held as plain strings.
        /// </summary>
        public string? JsonCol { get; set; }

        public string? JsonbCol { get; set; }

        /// <summary>
        /// The money column is held as a decimal.
        /// </summary>
        public decimal MoneyCol { get; set; }

		/// <summary>
		/// The interval column is held as a TimeSpan.
		/// </summary>
		public TimeSpan IntervalCol { get; set; }

		public string? TestTextCol01 { get; set; }

		public string? TestTextCol02 { get; set; }

		public string? TestTextCol03 { get; set; }

		public string? TestTextCol04 { get; set; }

		public string? TestTextCol05 { get; set; }

		public string? TestTextCol06 { get; set; }

		/// <summary>
		/// limit is sent as a query parameter rather than formatted into the SQL.
		/// </summary>
		public static Task<DB.Result<DapperTestTypesRecord>> GetAll(int limit)
        {
            return DB.QueryListAsync<DapperTestTypesRecord>(
                "SELECT * FROM velrero.dapper_test_types LIMIT @limit;",
				new { limit });
        }
    }
}
