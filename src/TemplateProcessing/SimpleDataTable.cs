/*
 * Runs an SQL statement through the supplied delegate and copies the resulting DataTable into
 * template-friendly lists: column names, and one SimpleDataRow per row, in the table's order.
 */
using DotLiquid;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace TemplateProcessing {
    public class SimpleDataTable : Drop {
        // Attributes
        private readonly static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // Properties
        public List<SimpleDataRow> Rows { get; private set; }


        public List<string> ColumnNames { get; private set; }


        // Constructors
        internal SimpleDataTable(TemplateProcessor.ExecuteSQLStatement executeSQLStatement, string statement) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Check precondition.
            if (executeSQLStatement == null) {
                throw new ArgumentNullException(nameof(executeSQLStatement));
            }

            if (statement == null) {
                throw new ArgumentNullException(nameof(statement));
            }

            DataTable dataTable;

            // The delegate fills dataTable through the out parameter; a null table would fail at
            // the Columns loop below.
            executeSQLStatement(statement, out dataTable);

            ColumnNames = new List<string>();

            foreach (DataColumn dataColumn in dataTable.Columns) {
                ColumnNames.Add(dataColumn.ColumnName);
            }

            Rows = new List<SimpleDataRow>();

            foreach (DataRow dataRow in dataTable.Rows) {
                Rows.Add(new SimpleDataRow(dataRow));
            }
        }
    }
}
