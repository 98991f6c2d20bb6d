/*
 * Declares the callback an importer calls with the metadata, the records and the Excel worksheet
 * once an import finishes.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using log4net;
using M6Geometry.ObjectProperties;

namespace ExcelVEOAddIn
{
	interface ImportPostProcessor
	{
		void ImportIsComplete( RecordMetadata rmd, List<Record> recordList, Microsoft.Office.Interop.Excel. Worksheet worksheet );
	}
}
