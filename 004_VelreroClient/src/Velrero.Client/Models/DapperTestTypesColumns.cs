/*
 * Holds a table column by column: each field is an array of one column's values, and RowCount
 * gives the number of rows. ByteaCol is jagged, so each row's value is its own byte array.
 */
using System;

namespace Velrero.Client.Models;

public sealed class DapperTestTypesColumns
{
    public int[] Id;
    public int[] IntCol;
    public long[] BigintCol;
    public short[] SmallintCol;
    public decimal[] DecimalCol;
    public float[] RealCol;
    public double[] DoubleCol;
    public bool[] BoolCol;
    public string[] TextCol;
    public string[] VarcharCol;
    public string[] CharCol;
    public DateOnly[] DateCol;
    public TimeOnly[] TimeCol;
    public DateTime[] TimestampCol;
    public DateTimeOffset[] TimestamptzCol;
    public byte[][] ByteaCol;
    public Guid[] UuidCol;
    public string[] JsonCol;
    public string[] JsonbCol;
    public decimal[] MoneyCol;
    public TimeSpan[] IntervalCol;
    public int RowCount;
}
