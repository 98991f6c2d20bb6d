/*
 * One row of a schema editor in which a user describes a single column: its name, storage type,
 * auto-tag and identifier flags, and which other column it depends on. The row keeps its own copy
 * of that state in private fields and mirrors it into the child controls; the control event
 * handlers write user edits back into those fields. PrepareFMD turns the state into a
 * FieldMetadata. A row can also be switched into a spatial "Location" mode, which saves the
 * ordinary state in backup fields, hides the editing controls behind a label, and restores the
 * saved state when switched back. The hosting SchemaDialog form is called back when a row is
 * removed or its name changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using m6pb_cs;
using System.ComponentModel;

namespace ExcelVEOEngine
{
    public partial class SchemaDialogControl : UserControl
    {
        internal int fieldIndex;
        /// <summary>
        /// Position of this row among its sibling rows; the dependency handler compares it with the
        /// selected entry minus one, so dependency entry N+1 stands for the row whose controlIndex
        /// is N.
        /// </summary>
        internal int controlIndex;
        private String _columnName;
        private FieldMetadata.Types.FieldValueStorageType _storType;
        private Boolean _isShortString;
        private Boolean _isTag;
        private bool _isSpatialHierarchy;
        private List<String> _spaceLabels;
        private Boolean _isIdentifier;
        private BindingList<String> _dependencyList;
        private int _dependencyIndex;

        /// <summary>
        /// Keys are positions in comboBoxStorageType's item list. Positions 0 and 1 both map to
        /// STRING, and _isShortString tells them apart. A reverse lookup with FirstOrDefault
        /// therefore always yields 0 for STRING, which is why callers select index 1 afterwards for
        /// short strings. A type with no entry yields the default pair, key 0.
        /// </summary>
        private Dictionary<int, FieldMetadata.Types.FieldValueStorageType> storageTypeMap = new Dictionary<int, FieldMetadata.Types.FieldValueStorageType>()
        {
            { 0, FieldMetadata.Types.FieldValueStorageType.STRING },
            { 1, FieldMetadata.Types.FieldValueStorageType.STRING },
            { 2, FieldMetadata.Types.FieldValueStorageType.INT },
            { 3, FieldMetadata.Types.FieldValueStorageType.TIMESTAMP },
            { 4, FieldMetadata.Types.FieldValueStorageType.GUID },
            { 5, FieldMetadata.Types.FieldValueStorageType.UNSIGNED_INT },
            { 6, FieldMetadata.Types.FieldValueStorageType.LONG },
            { 7, FieldMetadata.Types.FieldValueStorageType.FLOAT },
            { 8, FieldMetadata.Types.FieldValueStorageType.DOUBLE }
        };

        /// <summary>
        /// Ordinary column state saved while the row is in spatial mode, written and read only by
        /// backupOrRestoreFields.
        /// </summary>
        private String _backupColumnName;
        private FieldMetadata.Types.FieldValueStorageType _backupStorType;
        private Boolean _backupIsShortString;
        private Boolean _backupIsTag;
        private Boolean _backupIsIdentifier;
        private int _backupDependencyIndex;

        public SchemaDialogControl(BindingList<String> dependencyList, List<String> spaceLabels)
        {
            InitializeComponent();
            _columnName = "";
            _isTag = false;
            _isSpatialHierarchy = false;
            _spaceLabels = spaceLabels; 
            _isIdentifier = false;
            // Selecting index 0 raises SelectedIndexChanged, whose handler already sets _storType
            // to STRING and _isShortString to false.
            comboBoxStorageType.SelectedIndex = 0;
            _storType = FieldMetadata.Types.FieldValueStorageType.STRING;
            // The dependency list must hold at least one entry, because SetDependencyList selects
            // index 0.
            SetDependencyList(dependencyList);
        }

        /// <summary>
        /// Binds the shared dependency list and selects its first entry. Entry 0 is the "no
        /// dependency" slot, since the handler never treats it as a column (0 - 1 is never a valid
        /// controlIndex).
        /// </summary>
        internal void SetDependencyList(BindingList<String> dependencyList)
        {
            _dependencyList = dependencyList;
            comboBoxDependency.DataSource = _dependencyList;
            comboBoxDependency.SelectedIndex = 0;
            _dependencyIndex = 0;
        }

        /// <summary>
        /// Returns the row to a blank, visible, non-spatial state. The backup fields are left
        /// untouched.
        /// </summary>
        internal void Reset()
        {
            _columnName = "";
            textBoxName.Text = "";
            _isTag = false;
            checkBoxTag.Checked = false;
            _isSpatialHierarchy = false;
            _isShortString = false;
            labelHierarchy.Visible = false;
            textBoxName.Visible = true;
            checkBoxTag.Visible = true;
            comboBoxDependency.Visible = true;
            checkBoxIdentifier.Visible = true;
            comboBoxStorageType.Visible = true;
            _isIdentifier = false;
            checkBoxIdentifier.Checked = false;
            comboBoxStorageType.SelectedIndex = 0;
            _storType = FieldMetadata.Types.FieldValueStorageType.STRING;
            comboBoxDependency.SelectedIndex = 0;
            _dependencyIndex = 0;
        }

        /// <summary>
        /// Fills the row from an existing field descriptor; the spatial field name switches the row
        /// into spatial mode instead. A STRING with a column capacity counts as a short string.
        /// </summary>
        internal void InitializeWithFUID(FieldUIDescriptor fuid)
        {
            FieldMetadata fmd = fuid.Fmd;

            if (fmd.FieldName == "FMD_SPATIAL_NODE_LOCATION")
            {
                setupUIForSpatial(true);
            }
            else
            {
                _columnName = fuid.FieldDisplayName;
                textBoxName.Text = _columnName;

                _storType = fmd.ValueStorageType;
                if (_storType == FieldMetadata.Types.FieldValueStorageType.STRING && fmd.HasStringColumnCapacity) 
                {
                    _isShortString = true;
                }
                else
                {
                    _isShortString = false;
                }

                // The flag is copied first because selecting a combo index runs the handler, which
                // resets _isShortString to false for index 0. Example: short STRING, lookup
                // selects 0, flag becomes false, then index 1 sets it back to true.
                Boolean isShort = _isShortString;
                comboBoxStorageType.SelectedIndex = storageTypeMap.FirstOrDefault(x => x.Value == _storType).Key;
                if (isShort)
                {
                    comboBoxStorageType.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// Same as InitializeWithFUID but from plain strings. An unrecognised storageType leaves
        /// _storType unchanged, and any non-zero storageCapacity marks a STRING as short.
        /// </summary>
        internal void InitializeWithData(String name, String storageType, int storageCapacity)
        {
            if (name == "FMD_SPATIAL_NODE_LOCATION")
            {
                setupUIForSpatial(true);
            }
            else
            {
                _columnName = name;
                textBoxName.Text = _columnName;

                switch (storageType)
                {
                    case "STRING":
                        _storType = FieldMetadata.Types.FieldValueStorageType.STRING;
                        if (storageCapacity != 0)
                        {
                            _isShortString = true;
                        }
                        else
                        {
                            _isShortString = false;
                        }
                        break;
                    case "INT":
                        _storType = FieldMetadata.Types.FieldValueStorageType.INT;
                        break;
                    case "TIMESTAMP":
                        _storType = FieldMetadata.Types.FieldValueStorageType.TIMESTAMP;
                        break;
                    case "GUID":
                        _storType = FieldMetadata.Types.FieldValueStorageType.GUID;
                        break;
                    case "UNSIGNED_INT":
                        _storType = FieldMetadata.Types.FieldValueStorageType.UNSIGNED_INT;
                        break;
                    case "LONG":
                        _storType = FieldMetadata.Types.FieldValueStorageType.LONG;
                        break;
                    case "FLOAT":
                        _storType = FieldMetadata.Types.FieldValueStorageType.FLOAT;
                        break;
                    case "DOUBLE":
                        _storType = FieldMetadata.Types.FieldValueStorageType.DOUBLE;
                        break;
                    default:
                        break;
                }

                // Captured before the combo selection, for the same reason as in
                // InitializeWithFUID: the selection handler rewrites _isShortString.
                Boolean isShort = _storType == FieldMetadata.Types.FieldValueStorageType.STRING && _isShortString;
                comboBoxStorageType.SelectedIndex = storageTypeMap.FirstOrDefault(x => x.Value == _storType).Key;
                if (isShort)
                {
                    comboBoxStorageType.SelectedIndex = 1;
                }
            }
        }

        internal void CheckAutoTag()
        {
            _isTag = true;
            checkBoxTag.Checked = true;
        }

        internal void CheckIdentifier()
        {
            _isIdentifier = true;
            checkBoxIdentifier.Checked = true;
        }

        /// <summary>
        /// If depIndex points at this row, the handler rejects it and reselects 0, and that
        /// reselection runs the handler again and stores 0. If depIndex equals the current
        /// selection, no event is raised.
        /// </summary>
        internal void SetDependency(int depIndex)
        {
            _dependencyIndex = depIndex;
            comboBoxDependency.SelectedIndex = depIndex;
        }

        /// <summary>
        /// Copies the six state fields into or out of the backup set, then pushes the current state
        /// into the controls either way. Setting the controls runs their handlers, so the storage
        /// type is selected after the checkboxes.
        /// </summary>
        private void backupOrRestoreFields(Boolean isBackup)
        {
            if (isBackup)
            {
                _backupColumnName = _columnName;
                _backupDependencyIndex = _dependencyIndex;
                _backupIsIdentifier = _isIdentifier;
                _backupIsShortString = _isShortString;
                _backupIsTag = _isTag;
                _backupStorType = _storType;
            }
            else
            {
                _columnName = _backupColumnName;
                _dependencyIndex = _backupDependencyIndex;
                _isIdentifier = _backupIsIdentifier;
                _isShortString = _backupIsShortString;
                _isTag = _backupIsTag;
                _storType = _backupStorType;
            }

            textBoxName.Text = _columnName;
            checkBoxTag.Checked = _isTag;
            checkBoxIdentifier.Checked = _isIdentifier;
            comboBoxDependency.SelectedIndex = _dependencyIndex;
            comboBoxStorageType.SelectedIndex = storageTypeMap.FirstOrDefault(x => x.Value == _storType).Key;
            if (_isShortString)
            {
                comboBoxStorageType.SelectedIndex = 1;
            }
        }

        internal Control GetTextBoxColumnName()
        {
            return textBoxName;
        }

        /// <summary>
        /// Setting Text in code does not raise LostFocus, so this setter does not refresh the
        /// parent's dependency list.
        /// </summary>
        internal String ColumnName
        {
            get { return _columnName; }
            set 
            {
                _columnName = value;
                textBoxName.Text = value;
            }
        }

        /// <summary>
        /// Returns a fixed per-type size: 96 for a short STRING, 2250 for a normal STRING or any
        /// unlisted type. A spatial row reports 114 because setupUIForSpatial sets _storType to
        /// GUID.
        /// </summary>
        internal int ByteSize
        {
            get 
            {
                switch (_storType)
                {
                    case FieldMetadata.Types.FieldValueStorageType.STRING:
                        if (_isShortString)
                        {
                            return 96;
                        }
                        else
                        {
                            return 2250;
                        }
                    case FieldMetadata.Types.FieldValueStorageType.INT:
                        return 4;
                    case FieldMetadata.Types.FieldValueStorageType.TIMESTAMP:
                        return 4;
                    case FieldMetadata.Types.FieldValueStorageType.GUID:
                        return 114;
                    case FieldMetadata.Types.FieldValueStorageType.UNSIGNED_INT:
                        return 4;
                    case FieldMetadata.Types.FieldValueStorageType.LONG:
                        return 8;
                    case FieldMetadata.Types.FieldValueStorageType.FLOAT:
                        return 4;
                    case FieldMetadata.Types.FieldValueStorageType.DOUBLE:
                        return 8;
                    default:
                        return 2250;
                }
            }
        }
        
        internal Boolean IsAutoTag
        {
            get { return _isTag; }
        }

        internal Boolean IsIdentifier
        {
            get { return _isIdentifier; }
        }

        internal Boolean IsSpatialHierarchy
        {
            get { return _isSpatialHierarchy; }
            // Acts only on a real change, so assigning true twice cannot run a second backup that
            // would overwrite the saved state with spatial values.
            set
            {
                if (value != _isSpatialHierarchy)
                {
                    setupUIForSpatial(value);
                }
            }
        }

        internal int DependencyIndex
        {
            get { return _dependencyIndex; }
        }

        /// <summary>
        /// A spatial row always yields the fixed spatial name and GUID type, whatever its fields
        /// hold. Otherwise the name is derived from the column name, and a short STRING gets
        /// capacity 32.
        /// </summary>
        internal FieldMetadata PrepareFMD(int index)
        {
            FieldMetadata.Builder fmdBuilder = FieldMetadata.CreateBuilder();
            fmdBuilder.Index = index;
            if (_isSpatialHierarchy)
            {
                fmdBuilder.FieldName = "FMD_SPATIAL_NODE_LOCATION";
                fmdBuilder.ValueStorageType = FieldMetadata.Types.FieldValueStorageType.GUID;
            }
            else
            {
                fmdBuilder.FieldName = FieldMetadataNameFromText(_columnName);
                fmdBuilder.ValueStorageType = _storType;
                if (_storType == FieldMetadata.Types.FieldValueStorageType.STRING && _isShortString)
                {
                    fmdBuilder.StringColumnCapacity = 32;
                }
            }
            return fmdBuilder.Build();
        }

        /// <summary>
        /// An empty name is returned as is, without the prefix. Otherwise spaces are replaced
        /// before special characters are removed, the prefix is added, and the whole result, prefix
        /// included, is cut to 64 characters, leaving at most 55 from the text.
        /// </summary>
        private String FieldMetadataNameFromText(String text)
        {
            if (text.Length == 0)
            {
                return text;
            }
            String inputString = "FMD_User_" + VeoGeneral.VeoUtil.RemoveSpecialCharacters(VeoGeneral.VeoUtil.ReplaceSpaceWithUnderscore(text));
            return inputString.Substring(0, Math.Min(inputString.Length, 64));
        }

        internal Control GetFirstControl()
        {
            return textBoxName;
        }

        /// <summary>
        /// Requires the row to be hosted in a SchemaDialog; with any other form, parent is null and
        /// the call throws.
        /// </summary>
        private void buttonMinus_Click(object sender, EventArgs e)
        {
            SchemaDialog parent = this.ParentForm as SchemaDialog;
            parent.RemoveSchemaControl(this);
        }

        /// <summary>
        /// Index 1 is the only short-string position; any other index clears the flag.
        /// </summary>
        private void comboBoxStorageType_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = comboBoxStorageType.SelectedIndex;
            _storType = storageTypeMap[selectedIndex];
            _isShortString = (selectedIndex == 1);
        }

        /// <summary>
        /// Example: with controlIndex 2, picking entry 3 would make the row depend on itself, so it
        /// is refused and entry 0 is reselected. That reselection re-enters this handler and stores
        /// 0.
        /// </summary>
        private void comboBoxDependency_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = comboBoxDependency.SelectedIndex;
            if (selectedIndex - 1 == controlIndex)
            {
                MessageBox.Show("Dependency cannot be set to the same column.", "VEO Excel Plugin");
                comboBoxDependency.SelectedIndex = 0;
            }
            else
            {
                _dependencyIndex = selectedIndex;
            }
        }

        /// <summary>
        /// An identifier must stay auto-tagged. Re-checking the box re-enters this handler with
        /// Checked true, which keeps _isTag true.
        /// </summary>
        private void checkBoxTag_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTag.Checked)
            {
                _isTag = true;
            }
            else
            {
                if (_isIdentifier)
                {
                    MessageBox.Show("Identifier field must be AutoTag field. Please uncheck Identifier first.");
                    checkBoxTag.Checked = true;
                }
                else
                {
                    _isTag = false;
                }
            }
        }

        /// <summary>
        /// The backup runs before any field is overwritten, so restoring gives back the user's
        /// values. The identifier is cleared before the tag, because the tag handler refuses to
        /// uncheck while _isIdentifier is true.
        /// </summary>
        private void setupUIForSpatial(Boolean isSpatial)
        {
            _isSpatialHierarchy = isSpatial;
            if (_isSpatialHierarchy)
            {
                backupOrRestoreFields(true);
                _columnName = "Location";
                textBoxName.Text = _columnName;
                _isIdentifier = false;
                checkBoxIdentifier.Checked = _isIdentifier;
                _isTag = false;
                checkBoxTag.Checked = _isTag;
                _dependencyIndex = 0;
                comboBoxDependency.SelectedIndex = _dependencyIndex;
                _storType = FieldMetadata.Types.FieldValueStorageType.GUID;
                comboBoxStorageType.SelectedIndex = storageTypeMap.FirstOrDefault(x => x.Value == FieldMetadata.Types.FieldValueStorageType.GUID).Key;
                // Label shows previous
                String labelString = (_spaceLabels.Count > 0) ? String.Join(" > ", _spaceLabels.ToArray()) : "No locations currently defined";
                labelHierarchy.Text = "Location will be inserted here: " + labelString;
            }
            else
            {
                backupOrRestoreFields(false);
            }
            // Spatial mode shows only the label, which sits over the name box; ordinary mode shows
            // every editing control.
            labelHierarchy.Visible = _isSpatialHierarchy;
            textBoxName.Visible = !_isSpatialHierarchy;
            checkBoxTag.Visible = !_isSpatialHierarchy;
            comboBoxDependency.Visible = !_isSpatialHierarchy;
            checkBoxIdentifier.Visible = !_isSpatialHierarchy;
            comboBoxStorageType.Visible = !_isSpatialHierarchy;
        }

        /// <summary>
        /// Checking identifier also checks auto-tag when it is off; unchecking identifier leaves
        /// the tag as it is.
        /// </summary>
        private void checkBoxIdentifier_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxIdentifier.Checked)
            {
                _isIdentifier = true;
                if (!_isTag)
                {
                    CheckAutoTag();
                }
            }
            else
            {
                _isIdentifier = false;
            }
        }

        /// <summary>
        /// Commits the typed name only when focus leaves and the text has changed, then has the
        /// parent rebuild the dependency list from the new names. Requires a SchemaDialog parent.
        /// </summary>
        private void textBoxName_LostFocus(object sender, EventArgs e)
        {
            if (textBoxName.Text != _columnName)
            {
                _columnName = textBoxName.Text;
                SchemaDialog parent = this.ParentForm as SchemaDialog;
                parent.updateDependencyList();
            }

        }
    }
}
