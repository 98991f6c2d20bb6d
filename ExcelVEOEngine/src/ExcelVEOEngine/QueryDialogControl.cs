/*
 * Edits one query condition as a single row: a column, a comparison, a value and an AND/OR link to
 * the next row. The selection handlers keep _fmd, _evalType and BoolType in step with the combo
 * boxes, and PrepareQueryParticleBuilder combines them with the text box into a QueryParticle
 * builder. The two SetupControls overloads and SetupOp work the other way, filling the row from an
 * existing particle or from name strings. The plus and minus buttons call back into the parent
 * QueryDialog, which uses Index to tell where this row sits.
 */
using m6pb_cs;
using RecordModel = m6pb_cs;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExcelVEOEngine
{
    public partial class QueryDialogControl : UserControl
    {
        /// <summary>
        /// Position of this row in the parent dialog. buttonPlus_Click compares it with the
        /// dialog's control count.
        /// </summary>
        internal int Index = 0;
        private RecordUIDescriptor _ruid;
        /// <summary>
        /// Metadata of the selected column. comboBoxColumn_SelectedIndexChanged or SetupControls
        /// assigns it, and PrepareQueryParticleBuilder reads it.
        /// </summary>
        private FieldMetadata _fmd;
        /// <summary>
        /// Comparison matching comboBoxCondition, kept in step by its SelectedIndexChanged handler.
        /// </summary>
        private QueryParticle.Types.EvalType _evalType;

        /// <summary>
        /// Link to the next condition, read directly by callers because PrepareQueryParticleBuilder
        /// does not copy it into the particle.
        /// </summary>
        internal QueryParticle.Types.BoolType BoolType;

        public QueryDialogControl(RecordMetadata rmd)
        {
            // Must be assigned before columnList is read below, because that property enumerates
            // _ruid.
            _ruid = rmd.DefaultRuid;

            InitializeComponent();

            // The display names are bound in descriptor order, so a combo index maps straight back
            // through GetFieldUiDescriptor. The descriptor list needs at least one entry, or
            // setting SelectedIndex to 0 is out of range.
            comboBoxColumn.DataSource = this.columnList;
            comboBoxColumn.SelectedIndex = 0;

            // Moving from no selection to index 0 fires the handlers, so a new row starts as
            // EQUALS and AND, matching the first items.
            comboBoxCondition.SelectedIndex = 0;
            comboBoxOperation.SelectedIndex = 0;
        }

        /// <summary>
        /// Uses the cached _fmd and _evalType plus the live text. For a LIST column, the text "a,b"
        /// is stored as "{a,b}", which SetupControls strips again.
        /// </summary>
        internal RecordModel.QueryParticle.Builder PrepareQueryParticleBuilder()
        {
            RecordModel.Field.Builder fieldBuilder = Field.CreateBuilder();
            if (_fmd.ValueStorageType == FieldMetadata.Types.FieldValueStorageType.LIST)
            {
                fieldBuilder.ValueString = "{" + textBoxValue.Text + "}";
            }
            else
            {
                fieldBuilder.ValueString = textBoxValue.Text;
            }

            QueryParticle.Builder qpBuilder = QueryParticle.CreateBuilder();
            qpBuilder.Field = fieldBuilder.Build();
            qpBuilder.FieldType = _fmd;
            qpBuilder.EvalType = _evalType;

            return qpBuilder;
        }

        /// <summary>
        /// Each read builds a new list, so the for loops in SetupControls re-enumerate the
        /// descriptors on every condition check.
        /// </summary>
        private List<string> columnList
        {
            get
            {
                List<string> list = new List<string>();
                foreach (FieldUIDescriptor fuid in _ruid.FieldUiDescriptorList)
                {
                    list.Add(fuid.FieldDisplayName);
                }
                return list;
            }
        }

        internal Control GetFirstCombobox()
        {
            return comboBoxColumn;
        }


        internal void DisableComboboxOperation()
        {
            comboBoxOperation.Enabled=false;
        }


        internal void EnableComboboxOperation()
        {
            comboBoxOperation.Enabled = true;
        }


        /// <summary>
        /// Hides only the minus button and leaves plus visible.
        /// </summary>
        internal void HideButtonMinus()
        {
            buttonMinus.Hide();
        }

        internal void HideButtons()
        {
            buttonPlus.Hide();
            buttonMinus.Hide();
        }
        internal void UnhideButtons()
        {
            buttonPlus.Show();
            buttonMinus.Show();
        }

        #region UI events

        /// <summary>
        /// If a row exists after this one, the dialog re-enables a row instead of adding one. With
        /// 3 controls, Index 1 gives 1 &lt; 2 and calls EnableQueryControl, while Index 2 calls
        /// AddQueryControl. The row must be hosted in a QueryDialog for the cast to yield a form.
        /// </summary>
        private void buttonPlus_Click(object sender, EventArgs e)
        {
            QueryDialog qDialog = this.ParentForm as QueryDialog;
            if(Index < (qDialog.CurrentNumberOfQueryControls-1))
            {
                qDialog.EnableQueryControl();
            }
            else
            {
                qDialog.AddQueryControl();
            }
        }

        private void buttonMinus_Click(object sender, EventArgs e)
        {
            // No index is passed, so the dialog alone decides which row to disable.
            QueryDialog qDialog = this.ParentForm as QueryDialog;
            qDialog.DisableQueryControl();
        }

        private void comboBoxColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Works because columnList and the descriptor list share the same order.
            _fmd = _ruid.GetFieldUiDescriptor(comboBoxColumn.SelectedIndex).Fmd;
        }

        private void comboBoxCondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Indexes follow the Items order set in the designer: "=", ">=", ">", "<=", "<",
            // "like", "=/=". Default covers -1 (no selection) and leaves the old value.
            int selectedIndex = comboBoxCondition.SelectedIndex;

            switch (selectedIndex)
            {
                case 0: _evalType = QueryParticle.Types.EvalType.EQUALS; break;
                case 1: _evalType = QueryParticle.Types.EvalType.GREATER_EQUALS; break;
                case 2: _evalType = QueryParticle.Types.EvalType.GREATER_THAN; break;
                case 3: _evalType = QueryParticle.Types.EvalType.LESS_EQUALS; break;
                case 4: _evalType = QueryParticle.Types.EvalType.LESS_THAN; break;
                case 5: _evalType = QueryParticle.Types.EvalType.LIKE; break;
                case 6: _evalType = QueryParticle.Types.EvalType.NOT_EQUALS; break;
                default: break;
            }
        }

        private void comboBoxOperation_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is "AND" and 1 is "OR", as in the designer's Items.
            int selectedIndex = comboBoxOperation.SelectedIndex;

            switch (selectedIndex)
            {
                case 0: BoolType = QueryParticle.Types.BoolType.AND; break;
                case 1: BoolType = QueryParticle.Types.BoolType.OR; break;
                default: break;
            }
        }

        #endregion



        #region Methods for Drilldown function

        //To support drill down, we need to repopulate the QueryDialog with previous QueryParticles

        internal void SetupControls(QueryParticle queryParticle)
        {
            //inverse of PrepareQueryParticleBuilder
            _fmd = queryParticle.FieldType;
            // Fields are set first and the combo boxes afterwards. Setting a SelectedIndex fires
            // the handlers, which reassign the same values from the UI.
            _evalType = queryParticle.EvalType;

            // TrimStart and TrimEnd remove every leading and trailing brace. "{a,b}" becomes
            // "a,b", and "{{x}}" becomes "x".
            string value = queryParticle.Field.ValueString;
            if (_fmd.ValueStorageType == FieldMetadata.Types.FieldValueStorageType.LIST)
            {
                value = value.TrimStart('{');
                value = value.TrimEnd('}');
            }

            //setup combobox control for Columns
            for (int i = 0; i < columnList.Count; i++)
            {
                FieldMetadata fmd = _ruid.GetFieldUiDescriptor(i).Fmd;
                // Matches on FieldMetadata equality. If nothing matches, the combo keeps its
                // earlier selection while _fmd holds the particle's metadata.
                if (fmd.Equals(_fmd))
                {
                    comboBoxColumn.SelectedIndex = i;
                    break;
                }
            }

            //setup combobox control for Conditions
            switch (_evalType)
            {
                // An EvalType not listed leaves comboBoxCondition unchanged.
                case QueryParticle.Types.EvalType.EQUALS: 
                    comboBoxCondition.SelectedIndex = 0; 
                    break;

                case QueryParticle.Types.EvalType.GREATER_EQUALS: 
                    comboBoxCondition.SelectedIndex = 1; 
                    break;

                case QueryParticle.Types.EvalType.GREATER_THAN: 
                    comboBoxCondition.SelectedIndex = 2; 
                    break;

                case QueryParticle.Types.EvalType.LESS_EQUALS: 
                    comboBoxCondition.SelectedIndex = 3; 
                    break;

                case QueryParticle.Types.EvalType.LESS_THAN: 
                    comboBoxCondition.SelectedIndex = 4; 
                    break;

                case QueryParticle.Types.EvalType.LIKE: 
                    comboBoxCondition.SelectedIndex = 5; 
                    break;

                case QueryParticle.Types.EvalType.NOT_EQUALS: 
                    comboBoxCondition.SelectedIndex = 6; 
                    break;

                default: break;
            }

            // The text is written last, after the LIST braces have been removed.
            textBoxValue.Text = value;

        }

        internal void SetupOp(QueryParticle.Types.BoolType boolType)
        {
            // The field is set before the combo, and the handler then confirms the same value.
            // Other enum values leave the combo unchanged.
            BoolType = boolType;
            //setup combobox control for boolType
            switch (boolType)
            {
                case QueryParticle.Types.BoolType.AND: 
                    comboBoxOperation.SelectedIndex = 0; 
                    break;

                case QueryParticle.Types.BoolType.OR: 
                    comboBoxOperation.SelectedIndex = 1; 
                    break;

                default: break;
            }
        }


        /// <summary>
        /// Matches the column by FieldName rather than the display name shown in the combo.
        /// Condition and op are the enum member names as text.
        /// </summary>
        internal void SetupControls(RecordMetadata rmd, string colName, string condition, string value, string op)
        {
            //setup combobox control for Columns
            for (int i = 0; i < columnList.Count; i++)
            {
                FieldMetadata fmd = _ruid.GetFieldUiDescriptor(i).Fmd;
                if (fmd.FieldName.Equals(colName))
                {
                    // Braces are removed only when a matching LIST column is found. For an
                    // unmatched name, value is passed through as given.
                    if (fmd.ValueStorageType == FieldMetadata.Types.FieldValueStorageType.LIST)
                    {
                        value = value.TrimStart('{');
                        value = value.TrimEnd('}');
                    }


                    // The handler fires here and already sets _fmd; the assignment below sets the
                    // same descriptor explicitly.
                    comboBoxColumn.SelectedIndex = i;
                    _fmd = fmd;
                    break;
                }
            }

            //setup combobox control for Conditions
            switch (condition)
            {
                // An unrecognised condition string leaves both _evalType and the combo as they
                // were.
                case "EQUALS":
                    _evalType = QueryParticle.Types.EvalType.EQUALS;
                    comboBoxCondition.SelectedIndex = 0;
                    break;

                case "GREATER_EQUALS": 
                    _evalType = QueryParticle.Types.EvalType.GREATER_EQUALS;
                    comboBoxCondition.SelectedIndex = 1; 
                    break;

                case "GREATER_THAN":
                    _evalType = QueryParticle.Types.EvalType.GREATER_THAN;
                    comboBoxCondition.SelectedIndex = 2; 
                    break;

                case "LESS_EQUALS":
                    _evalType = QueryParticle.Types.EvalType.LESS_EQUALS;
                    comboBoxCondition.SelectedIndex = 3; 
                    break;

                case "LESS_THAN":
                    _evalType = QueryParticle.Types.EvalType.LESS_THAN;
                    comboBoxCondition.SelectedIndex = 4; 
                    break;

                case "LIKE":
                    _evalType = QueryParticle.Types.EvalType.LIKE;
                    comboBoxCondition.SelectedIndex = 5; 
                    break;

                case "NOT_EQUALS":
                    _evalType = QueryParticle.Types.EvalType.NOT_EQUALS;
                    comboBoxCondition.SelectedIndex = 6; 
                    break;

                default: break;
            }


            textBoxValue.Text = value;

            // Any op other than "AND" or "OR" leaves BoolType and comboBoxOperation unchanged.
            switch (op)
            {
                case "AND":
                    BoolType = QueryParticle.Types.BoolType.AND;
                    comboBoxOperation.SelectedIndex = 0;
                    break;
                case "OR":
                    BoolType = QueryParticle.Types.BoolType.OR;
                    comboBoxOperation.SelectedIndex = 1;
                    break;
                default: break;
            }

        }


        #endregion
    }
}
