/*
 * Links a worksheet column to a record field index.
 */
namespace ExcelVEOEngine
{
     public struct IntPair { public int ColumnIndex; public int FieldIndex; }
}
