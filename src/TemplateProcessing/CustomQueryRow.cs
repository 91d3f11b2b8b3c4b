/*
 * Holds one row of a CustomQuery result as a fixed array of string values, which templates read
 * through Column1 to Column20. The constructor converts each DataRow field with ToString, so a
 * database null (DBNull) becomes an empty string. Slots the row does not fill are padded with
 * empty strings. Because the array always has MaxColumns entries, reading any ColumnN property
 * never raises an index error, whatever the query returned. Columns beyond MaxColumns are dropped.
 */
using RepositoryAccess;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;

namespace TemplateProcessing
{
    public class CustomQueryRow : RepositoryItem
    {

        #region Static members

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This must not be lower than the highest ColumnN index, because each ColumnN property
        /// reads ColumnValues at a fixed position.
        /// </summary>
        private const int MaxColumns = 20;

        #endregion


        #region Instance members

        /// <summary>
        /// After construction this always has MaxColumns entries. Slot i holds column i+1 of the
        /// row, or an empty string when the row has fewer columns.
        /// </summary>
        string[] ColumnValues;  // Array of column values


        /// <summary>
        /// Each ColumnN reads zero-based slot N-1, so Column1 reads slot 0. The VariableInfo marks
        /// are what SectionInfo collects into its PropertyNames list.
        /// </summary>
        [VariableInfo("Value of the 1st column in the returned row.")]
        public string Column1 { get { return this.ColumnValues[0]; } }

        [VariableInfo("Value of the 2nd column in the returned row.")]
        public string Column2 { get { return this.ColumnValues[1]; } }


        [VariableInfo("Value of the 3rd column in the returned row.")]
        public string Column3 { get { return this.ColumnValues[2]; } }

        [VariableInfo("Value of the 4th column in the returned row.")]
        public string Column4 { get { return this.ColumnValues[3]; } }

        [VariableInfo("Value of the 5th column in the returned row.")]
        public string Column5 { get { return this.ColumnValues[4]; } }

        [VariableInfo("Value of the 6th column in the returned row.")]
        public string Column6 { get { return this.ColumnValues[5]; } }

        [VariableInfo("Value of the 7th column in the returned row.")]
        public string Column7 { get { return this.ColumnValues[6]; } }

        [VariableInfo("Value of the 8th column in the returned row.")]
        public string Column8 { get { return this.ColumnValues[7]; } }

        [VariableInfo("Value of the 9th column in the returned row.")]
        public string Column9 { get { return this.ColumnValues[8]; } }

        [VariableInfo("Value of the 10th column in the returned row.")]
        public string Column10 { get { return this.ColumnValues[9]; } }

        [VariableInfo("Value of the 11th column in the returned row.")]
        public string Column11 { get { return this.ColumnValues[10]; } }

        [VariableInfo("Value of the 12th column in the returned row.")]
        public string Column12 { get { return this.ColumnValues[11]; } }

        [VariableInfo("Value of the 13th column in the returned row.")]
        public string Column13 { get { return this.ColumnValues[12]; } }

        [VariableInfo("Value of the 14th column in the returned row.")]
        public string Column14 { get { return this.ColumnValues[13]; } }

        [VariableInfo("Value of the 15th column in the returned row.")]
        public string Column15 { get { return this.ColumnValues[14]; } }

        [VariableInfo("Value of the 16th column in the returned row.")]
        public string Column16 { get { return this.ColumnValues[15]; } }

        [VariableInfo("Value of the 17th column in the returned row.")]
        public string Column17 { get { return this.ColumnValues[16]; } }

        [VariableInfo("Value of the 18th column in the returned row.")]
        public string Column18 { get { return this.ColumnValues[17]; } }

        [VariableInfo("Value of the 19th column in the returned row.")]
        public string Column19 { get { return this.ColumnValues[18]; } }

        [VariableInfo("Value of the 20th column in the returned row.")]
        public string Column20 { get { return this.ColumnValues[19]; } }

        #endregion


        internal CustomQueryRow(RepositoryItem parent, DataRow row)
            : base(parent)
        {
            if (log.IsInfoEnabled) log.Info("Entering function");

            if (row == null)
                throw new System.ArgumentNullException(nameof(row));

            // Pre-filling with empty strings means that for a three-column row, Column4 through
            // Column20 read as empty text rather than null.
            this.ColumnValues = new string[MaxColumns];
            for (int i = 0; i < MaxColumns; i++) this.ColumnValues[i] = "";

            // At most MaxColumns values are copied. A 25-column row fills all 20 slots and its
            // last five columns are discarded; a 3-column row stops after i = 2.
            for (int i = 0; i < row.ItemArray.Count() && i < MaxColumns; i++)
                this.ColumnValues[i] = row[i].ToString();

        }
    }
}
