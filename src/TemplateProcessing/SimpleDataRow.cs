/*
 * Turns one ADO.NET DataRow into a Drop whose ColumnValues holds each cell as a string, in column
 * order, for use in templates.
 */
using DotLiquid;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace TemplateProcessing {
    public class SimpleDataRow : Drop {
        // Attributes
        private readonly static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // Properties
        public List<string> ColumnValues { get; private set; }


        // Constructors
        internal SimpleDataRow(DataRow row) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Check precondition.
            if (row == null) {
                throw new ArgumentNullException(nameof(row));
            }

            ColumnValues = new List<string>();

            foreach (object columnValue in row.ItemArray) {
                // A DBNull cell becomes an empty string through ToString, so templates never see a
                // null value.
                ColumnValues.Add(columnValue.ToString());
            }
        }
    }
}
