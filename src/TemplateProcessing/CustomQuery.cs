/*
 * Wraps one SQL statement, taken from a template section's Statement attribute, and exposes its
 * result to templates as row and column counts plus a list of CustomQueryRow objects. The
 * statement is evaluated once, in a constructor, with base.Parent as context. The query itself
 * runs lazily the first time RowCount, ColumnCount or Rows is read through the private Table
 * property. The table and the row list are then cached for the object's lifetime. A failing query
 * is logged and replaced by an empty table, so the counts read 0 and Rows is empty instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using System.Data;
using RepositoryAccess;

namespace TemplateProcessing
{
    public class CustomQuery : RepositoryItem
    {

        #region Static members

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        #region Instance members

        // Instance members

        private DataTable      _Table;
        private DataTable      Table
        {
            get
            {
                // The query runs only on first use. Later reads return the cached table, including
                // the empty table substituted after a failure, so a failed statement is not
                // retried.
                if (this._Table == null)
                {
                    try
                    {
                        // The result table arrives through the ref argument.
                        Repository.ExecuteSQLStatement(this.Statement, ref this._Table);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        // An empty table keeps RowCount, ColumnCount and Rows usable, each
                        // yielding zero, instead of passing the error on to template processing.
                        this._Table = new DataTable();
                    }
                }

                return this._Table;
            }
        }
        [VariableInfo("Number of rows returned by the query.")]
        public int             RowCount     { get { return this.Table.Rows.Count; } }
        [VariableInfo("Number of columns in the returned data.")]
        public int             ColumnCount  { get { return this.Table.Columns.Count; } }
        [VariableInfo("SQL SELECT statement.")]
        public string          Statement    { get; private set; }

        List<CustomQueryRow>  _Rows;
        public IReadOnlyList<CustomQueryRow> Rows
        {
            get
            {
                // The wrapper list is built once from Table, which starts the query if it has not
                // run yet. Every later call returns a new read-only view over the same cached
                // CustomQueryRow objects.
                if (this._Rows == null)
                {
                    this._Rows = new List<CustomQueryRow>();
                    foreach (DataRow row in this.Table.Rows)
                        this._Rows.Add(new CustomQueryRow(this, row));
                }

                return this._Rows.AsReadOnly();
            }
        }

        #endregion


        /// <summary>
        /// This constructor is for a query whose parent is the repository itself. Statement stays
        /// empty unless an RDQuery attribute named Statement exists; if several exist, the last one
        /// wins.
        /// </summary>
        internal CustomQuery(EARepository repository, TemplateSection section)
            : base(repository)
        {
            if (log.IsInfoEnabled) log.Info("Entering function");

            if (section == null)
                throw new ArgumentNullException("section");

            this.Statement = "";
            foreach (TemplateSectionAttribute attr in section.Attributes)
                if (attr.SectionPart == SectionName.RDQuery && attr.PropertyPart == "Statement")
                    this.Statement = attr.EvaluateValue(base.Parent);
        }

        /// <summary>
        /// Statement is extracted the same way as in the repository constructor, but base.Parent
        /// here comes from a repository item, so variables in the statement are evaluated against
        /// that item.
        /// </summary>
        internal CustomQuery(RepositoryItem parent, TemplateSection section)
            : base(parent)
        {
            if (log.IsInfoEnabled) log.Info("Entering function");

            if (section == null)
                throw new ArgumentNullException("section");

            this.Statement = "";
            foreach (TemplateSectionAttribute attr in section.Attributes)
                if (attr.SectionPart == SectionName.RDQuery && attr.PropertyPart == "Statement")
                    this.Statement = attr.EvaluateValue(base.Parent);
        }

    }
}
