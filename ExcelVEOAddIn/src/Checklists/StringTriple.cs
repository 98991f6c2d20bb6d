/*
 * Holds three strings together as a value type with public fields.
 */
using M6Geometry.ObjectProperties;
using Microsoft.Office.Interop.Excel;
namespace ExcelVEOAddIn.Checklists
{
    struct StringTriple
    {
        public string s1, s2, s3;
    }
}
