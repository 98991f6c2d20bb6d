/*
 * Shows a dialog where a user defines or views a record schema as a list of SchemaDialogControl
 * rows, and on OK builds a RecordMetadata protobuf from them. Rows can be filled from an existing
 * schema picked in the combo box, from Excel sheet headers, from an XML config file, or through
 * the OldRmd setter. The schemaControls list always mirrors the rows in panel1, which sit before
 * panel2 so the add buttons stay last. _dependencyList is handed to every row: entry 0 is "NONE"
 * and entry i+1 holds row i's column name. RMD is assigned only when OK passes validation in
 * editor mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using M6Geometry.ObjectProperties;

using m6pb_cs;
using Label = System.Windows.Forms.Label;
using RecordModel = m6pb_cs;
using Microsoft.Win32;
using log4net;
using Google.ProtocolBuffers;

namespace ExcelVEOEngine {
    public class SchemaDialog : Form
    {
        /// <summary>
        /// Used only by the import handler to log config parsing failures.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Occupies combo index 0 and means "create a new schema"; inputValidation rejects it as a
        /// name.
        /// </summary>
        private const string ADD_SCHEMA_SIGNIFIER = "<New Schema>";

        /// <summary>
        /// True from the constructor; when false, buttonOk_Click returns without building RMD and
        /// AddSchemaControl creates disabled rows.
        /// </summary>
        private bool _editorMode;
        private RecordMetadata _oldRmd;
        /// <summary>
        /// Existing schemas; _rmds[k] matches combo index k+1 because the signifier holds index 0.
        /// </summary>
        private List<RecordMetadata> _rmds;
        private List<String> _locationLabels;
        /// <summary>
        /// Combo data source; inputValidation also uses it to reject any existing schema name.
        /// </summary>
        private List<string> _rmdList = new List<string>();
        /// <summary>
        /// Invariant kept by updateDependencyList and RemoveSchemaControl: Count equals the number
        /// of rows plus one, so a row's dependency index k names row k-1 and 0 means no dependency.
        /// </summary>
        private BindingList<string> _dependencyList = new BindingList<string>();

        private IContainer components;
        private Button buttonOk;
        private Button buttonCancel;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private ComboBox comboBoxSchemaName;
        private Label label5;
        private FlowLayoutPanel panel1;
        private CheckBox checkBoxExcelHeader;
        private Label label6;
        private Button buttonImport;
        private Panel panel2;
        private Button buttonAddLocation;
        private Button buttonAddField;
        private CheckBox checkBox_isAssetTable;

        /// <summary>
        /// Field names treated as built-in: setupControlsFromRmd and the import skip them, so they
        /// never become editable rows. The thumbnail entry matches the field buttonOk_Click
        /// appends.
        /// </summary>
        internal static List<string> defaultFMDs = new List<string>() {
            ObjectProperty.FMD_PROPERTY_ID.FieldName,
            ObjectProperty.FMD_VEO_OBJECT_ID.FieldName,
            ObjectProperty.FMD_PROPERTY_GROUP_NAME.FieldName,
            ObjectProperty.FMD_PROPERTY_NAME.FieldName,
            ObjectProperty.FMD_CREATED_BY.FieldName,
            ObjectProperty.FMD_CREATED_BY_ID.FieldName,
            ObjectProperty.FMD_CREATED_ON.FieldName,
            ObjectProperty.FMD_PROPERTY_VALUE.FieldName,
            "FMD_THUMBNAIL_ID"
        };

        /// <summary>
        /// With no existing schemas, the combo offers only the new-schema entry.
        /// </summary>
        public SchemaDialog(List<string> locationLabels) : this(new List<RecordMetadata>(), locationLabels) { }
        /// <summary>
        /// Setting false disables the name, header, import and every row present now, and hides
        /// both add buttons. Setting true only records the flag.
        /// </summary>
        internal bool EditorMode
        {
            set
            {
                _editorMode = value;
                if (!_editorMode) {
                    this.Text = "Viewing Schema Detail";
                    comboBoxSchemaName.Enabled = false;
                    checkBoxExcelHeader.Enabled = false;
                    buttonImport.Enabled = false;
                    buttonAddField.Visible = false;
                    buttonAddLocation.Visible = false;
                    foreach (SchemaDialogControl control in schemaControls) {
                        control.Enabled = false;
                    }
                    checkBox_isAssetTable.Enabled = false;
                }
            }
        }

        /* used to display and edit metadata for a record (when not creating a new one) */
        internal RecordMetadata OldRmd
        {
            // The rows are rebuilt before the name is written. Setting Text in code does not raise
            // SelectionChangeCommitted, so the combo handler does not reset the rows again.
            set { 
                _oldRmd = value;
                setupControlsFromRmd(_oldRmd);

                comboBoxSchemaName.Text = _oldRmd.RecordTypeName;
            }
        }
        /// <summary>
        /// Stays null until a successful OK in editor mode.
        /// </summary>
        public RecordMetadata RMD { get; set; }

        /// <summary>
        /// Position in this list equals the row's position in panel1, which RemoveSchemaControl
        /// relies on to find the row's dependency entry.
        /// </summary>
        private List<SchemaDialogControl> schemaControls = new List<SchemaDialogControl>();
        /// <summary>
        /// The lists are filled before InitializeComponent, and the default row is added only
        /// afterwards because AddSchemaControl needs panel1. "NONE" goes in first so that entry i+1
        /// can belong to row i.
        /// </summary>
        public SchemaDialog(List<RecordMetadata> rmds, List<String> locationLabels)
        {
            _rmds = rmds;
            _locationLabels = locationLabels;
            _rmdList.Add(ADD_SCHEMA_SIGNIFIER);
            foreach (RecordMetadata rmd in rmds)
            {
                _rmdList.Add(rmd.RecordTypeName);
            }
            _dependencyList.Add("NONE");
            _editorMode = true;
            InitializeComponent();
            comboBoxSchemaName.DataSource = _rmdList;
            // A programmatic selection does not raise SelectionChangeCommitted, so this does not
            // reset the rows.
            comboBoxSchemaName.SelectedIndex = 0;
            this.AddSchemaControl(); // default one
        }
        public string ExcelSheetName { get; set; }
        public string[] ExcelHeaders { get; set; }
        /// <summary>
        /// Exact, case-sensitive match on the field name.
        /// </summary>
        private static bool isDefault(FieldMetadata fieldMetadata)
        {
            return defaultFMDs.Contains(fieldMetadata.FieldName);
        }
        public static bool IsDefault(string proposedFiledName) {
            return defaultFMDs.Contains(proposedFiledName);
        }
        internal int CurrentNumberOfSchemaControls
        {
            get
            {
                return schemaControls.Count();
            }
        }
        /// <summary>
        /// controlIndex is the count before the add, so it equals the new row's position.
        /// </summary>
        public SchemaDialogControl AddSchemaControl()
        {
            SchemaDialogControl schemaControl = new SchemaDialogControl(_dependencyList, _locationLabels);
            schemaControl.controlIndex = CurrentNumberOfSchemaControls;
            schemaControls.Add(schemaControl);
            this.panel1.Controls.Add(schemaControl);
            // Moves the new row to panel2's index, which pushes panel2 and its add buttons after
            // it in the flow.
            this.panel1.Controls.SetChildIndex(schemaControl, this.panel1.Controls.GetChildIndex(this.panel2));
            schemaControls[CurrentNumberOfSchemaControls - 1].Enabled = _editorMode;
            if (_editorMode)
            {
                focusFirstControlOfLastSchemaControl();
                // Scrolls to the bottom so the newly added row is in view.
                panel1.VerticalScroll.Value = panel1.VerticalScroll.Maximum;
            }

            // Appends the new row's name, which may still be empty, keeping the dependency list
            // one longer than the row count.
            updateDependencyList();
            return schemaControl;
        }
        /// <summary>
        /// A location row disables Add Location, so removing one re-enables it and allows another.
        /// </summary>
        internal void RemoveSchemaControl(SchemaDialogControl control)
        {
            // enable location button
            if (control.IsSpatialHierarchy)
            {
                buttonAddLocation.Enabled = true;
            }
            // remove the control
            int childIndex = this.panel1.Controls.GetChildIndex(control);
            this.panel1.Controls.Remove(control);
            schemaControls.Remove(control);

            _dependencyList.RemoveAt(childIndex + 1);
            focusFirstControlOfLastSchemaControl();
        }
        /// <summary>
        /// Always leaves exactly one row, reset by the row itself. Callers that want zero rows then
        /// remove schemaControls[0].
        /// </summary>
        private void resetSchemaControls()
        {
            while (CurrentNumberOfSchemaControls > 1)
            {
                RemoveSchemaControl(schemaControls[CurrentNumberOfSchemaControls - 1]);
            }
            if (CurrentNumberOfSchemaControls == 0)
            {
                AddSchemaControl();
            }
            schemaControls[0].Reset();
        }
        private void focusFirstControlOfLastSchemaControl()
        {
            // Does nothing when there are no rows, for instance right after the last row is
            // removed.
            if (CurrentNumberOfSchemaControls > 0)
            {
                this.ActiveControl = schemaControls[CurrentNumberOfSchemaControls - 1].GetFirstControl();
            }
        }
        /// <summary>
        /// Each entry is written only when it differs, because every assignment into a BindingList
        /// raises ListChanged. Example: rows "A","B" with list [NONE, A, X, Y] become [NONE, A, B];
        /// X is replaced and Y trimmed.
        /// </summary>
        internal void updateDependencyList()
        {
            for (int i=0; i < CurrentNumberOfSchemaControls; i++)
            {
                string name = schemaControls[i].ColumnName;
                // repalce or add the name at the corresponding position
                if (i + 1 < _dependencyList.Count)
                {
                    if (_dependencyList[i + 1] != name)
                    {
                        _dependencyList[i + 1] = name;
                    }
                } else
                {
                    _dependencyList.Add(name);
                }
            }
            // remove any extra names
            while (_dependencyList.Count > CurrentNumberOfSchemaControls + 1)
            {
                _dependencyList.RemoveAt(_dependencyList.Count - 1);
            }
        }
        /// <summary>
        /// Raised once when the form loads.
        /// </summary>
        private void onLoad(object sender, EventArgs e)
        {
            // focus on the first combo box so that we can use keyboard to change the selection
            this.ActiveControl = comboBoxSchemaName;
        }
        /// <summary>
        /// ExcelHeaders and ExcelSheetName must be set before the box is checked. Header 0 gets no
        /// row: headers ["ID","Name","Size"] give rows Name and Size. The final update is needed
        /// because names are set after AddSchemaControl has already synced the list.
        /// </summary>
        private void checkBoxExcelHeader_CheckedChanged(object sender, EventArgs e)
        {
            resetSchemaControls();
            if (checkBoxExcelHeader.Checked)
            {
                RemoveSchemaControl(schemaControls[0]);
                comboBoxSchemaName.Text = ExcelSheetName;
                for (int i = 1; i < ExcelHeaders.Length; i++)
                {
                    SchemaDialogControl newSchemaControl = AddSchemaControl();
                    newSchemaControl.ColumnName = ExcelHeaders[i];
                }
                updateDependencyList();
            }
            else
            {
                // Unchecking returns the combo to the new-schema entry, leaving one blank row.
                comboBoxSchemaName.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Raised only by a user pick. Index 0 starts a blank schema and allows Excel headers; any
        /// other index loads _rmds[index-1] and disables the header option.
        /// </summary>
        private void comboBoxSchemaName_SelectionChanged(object sender, EventArgs e)
        {
            resetSchemaControls();
            int selectedIndex = comboBoxSchemaName.SelectedIndex;
            if (selectedIndex != 0)
            {
                checkBoxExcelHeader.Enabled = false;
                RecordMetadata rmd = _rmds[selectedIndex - 1];
                setupControlsFromRmd(rmd);
            }
            else
            {
                checkBoxExcelHeader.Enabled = true;
            }
        }
        /// <summary>
        /// Runs the checks in order and stops at the first failure, showing a message and focusing
        /// the offending control. Any existing name fails, as does the signifier; matching is exact
        /// and case-sensitive.
        /// </summary>
        private bool inputValidation()
        {
            //The name intake must be a new name.
            String name = comboBoxSchemaName.Text;
            if (name == ADD_SCHEMA_SIGNIFIER || _rmdList.Contains(name))
            {
                MessageBox.Show("Please give the schema a new name.");
                this.ActiveControl = comboBoxSchemaName;
                return false;
            }
            //The name intake can only contain letters, underscore, and numbers.
            //No spaces or other symbols are allowed!
            if (StringIsDirty(name, false))
            {
                MessageBox.Show("Only letters, numbers and underscores are allowed in schema names.");
                this.ActiveControl = comboBoxSchemaName;
                return false;
            }

            //The schema name intake cannot be one of the MySQL reserved words.
            if (VeoGeneral.VeoUtil.IsMySqlReservedWords(name))
            {
                MessageBox.Show("The schema name \'" + name + "\' is reserved by the database.");
                this.ActiveControl = comboBoxSchemaName;
                return false;
            }

            //The name cannot be all numbers.
            if (VeoGeneral.VeoUtil.IsAllNumbers(name))
            {
                MessageBox.Show("The schema name cannot be all numbers.");
                this.ActiveControl = comboBoxSchemaName;
                return false;
            }
            //The fields are added by the user.

            //It must be ensured that the columns do not contain blank intakes.
            //The columns should also contain only unique intakes.
            List<string> columns = new List<string>();
            //Go through each column to populate the list.
            int totalByteSize = 0;

            // Each column name must be non-empty and unique (exact match). The rows' ByteSize
            // values are summed for the row-size check.
            for (int i = 0; i < CurrentNumberOfSchemaControls; i++)
            {
                string columnName = schemaControls[i].ColumnName;
                if (String.IsNullOrEmpty(columnName))
                {
                    MessageBox.Show("Column name cannot be blank");
                    this.ActiveControl = schemaControls[i].GetTextBoxColumnName();
                    return false;
                }
                else if (columns.Contains(columnName))
                {
                    MessageBox.Show("Duplicate column names found: \'" + columnName + "\'.");
                    this.ActiveControl = schemaControls[i].GetTextBoxColumnName();
                    return false;
                }

                columns.Add(columnName);
                int columnRowSize = schemaControls[i].ByteSize;
                totalByteSize += columnRowSize;
            }
            // The check allows totals up to 55,000 bytes: 52,000 passes and 56,000 fails.
            if (totalByteSize > (50000 + 5000))
            {
                MessageBox.Show("The row size of your schema is "
                    + totalByteSize + ", which exceeds the database maximum row size of 50,000 bytes. Please consider using multiple tables, or using 'Short String' as the storage type for string columns that will not exceed 32 characters.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true at the first character that is not a letter, digit or underscore, or a
        /// space when allowSpaces is set. Char.IsLetterOrDigit accepts any Unicode letter or digit.
        /// Examples: "col_1" is clean and "col 1" is dirty unless spaces are allowed. An empty
        /// string is clean, and a null string throws.
        /// </summary>
        internal static bool StringIsDirty(String s, bool allowSpaces)
        {
            foreach (char c in s.ToCharArray())
            {
                if (allowSpaces)
                {
                    if (!(Char.IsLetterOrDigit(c) || c.Equals('_') || c.Equals(' ')))
                        return true;
                } else 
                {
                    if (!(Char.IsLetterOrDigit(c) || c.Equals('_')))
                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// buttonOk carries DialogResult.OK, so the form closes after this handler unless
        /// DialogResult is set to None. In viewing mode it closes with OK and RMD is left as it
        /// was.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (!_editorMode)
            {
                return;
            }
            if (!inputValidation())
            {
                DialogResult = DialogResult.None;
                return;       
            }

            // build the record metadata, part 1
            bool containsLocation = false;
            RecordMetadata.Builder rmd = RecordMetadata.CreateBuilder();
            // Every OK creates a schema with a fresh id, even when its fields came from an
            // existing one.
            rmd.Id = RecordModel.Guid.Convert(System.Guid.NewGuid());
            rmd.RecordTypeName = comboBoxSchemaName.Text;
            RecordUIDescriptor.Builder ruid = RecordUIDescriptor.CreateBuilder();
            // The returned count offsets the user fields: row i gets field index i +
            // fieldIndexSize. If it returns 8, row 0 becomes index 8.
            int fieldIndexSize = ObjectProperty.TemporaryInitCommonFieldMetadata(rmd);
            int uiIndex = 0;

            RecordTableInfo.Builder fnbRecordTableInfo = RecordTableInfo.CreateBuilder();
            // Keeps any table info the builder already holds, so the tags added below extend it
            // rather than replace it.
            if (rmd.HasRecordTableInfo)
            {
                fnbRecordTableInfo.MergeFrom(rmd.RecordTableInfo);
            }
            // Key is the dependent row's position; value is the position of the row it depends on.
            Dictionary<int, int> fieldRelationshipInfoMap = new Dictionary<int, int>(); // index, asUiIndex

            for (int i = 0; i < CurrentNumberOfSchemaControls; i++)
            {
                // AddSchemaControl enables rows in editor mode, and this handler returns early
                // otherwise.
                if (!schemaControls[i].Enabled)
                {
                    MessageBox.Show("should never happen");
                    continue;
                }
                FieldMetadata fieldMetadata = schemaControls[i].PrepareFMD(i + fieldIndexSize);
                rmd.AddFieldMetadata(fieldMetadata);
                // The location check uses the field name produced by PrepareFMD, not the display
                // name.
                if (fieldMetadata.FieldName == "FMD_SPATIAL_NODE_LOCATION")
                {
                    containsLocation = true;
                }

                FieldUIDescriptor.Builder uid = FieldUIDescriptor.CreateBuilder();
                uid.Fmd = fieldMetadata;
                uid.FieldDisplayName = schemaControls[i].ColumnName;
                // User columns take UI column indexes 0..n-1 in row order.
                uid.ColumnIndex = uiIndex;
                uiIndex++;
                uid.ReadOnly = false;
                ruid.AddFieldUiDescriptor(uid);


                if (schemaControls[i].IsAutoTag)
                {
                    fnbRecordTableInfo.AddAutoTagField(fieldMetadata.Index);
                }
                if (schemaControls[i].IsIdentifier)
                {
                    fnbRecordTableInfo.AddUniqueIdTag(fieldMetadata.Index);
                }
                // DependencyIndex 0 is "NONE"; k refers to row k-1 because of the leading entry.
                if (schemaControls[i].DependencyIndex != 0)
                {
                   fieldRelationshipInfoMap.Add(i, schemaControls[i].DependencyIndex - 1);
                }
            }

            // row color
            bool  hasRowColor = true; // it's always on
            // Appended after the user fields at the next free index and recorded as the thumbnail
            // field. It gets no UI descriptor, so it is not a visible column.
            if (hasRowColor)
            {
                FieldMetadata.Builder rowColorFieldMetadata = FieldMetadata.CreateBuilder();
                rowColorFieldMetadata.Index = rmd.FieldMetadataCount;
                rowColorFieldMetadata.FieldName = "FMD_THUMBNAIL_ID";
                rowColorFieldMetadata.ValueStorageType = FieldMetadata.Types.FieldValueStorageType.TEXT;

                rmd.AddFieldMetadata(rowColorFieldMetadata);
                fnbRecordTableInfo.SetThumbnailIdField(rowColorFieldMetadata.Index);

                // no record UI descriptor for row color
            }

            // added fields
            // created by
            FieldUIDescriptor.Builder createdByFuid = FieldUIDescriptor.CreateBuilder();
            FieldMetadata fmd = ObjectProperty.FMD_CREATED_BY_ID;
            createdByFuid.Fmd = fmd;
            createdByFuid.FieldDisplayName = "Created By";
            createdByFuid.ColumnIndex = uiIndex;
            uiIndex++;
            createdByFuid.ReadOnly = true;
            createdByFuid.GuidSubtype = FieldUIDescriptor.Types.GuidSubtype.USER_IDENTIFIER;
            ruid.AddFieldUiDescriptor(createdByFuid);
            // created on
            FieldUIDescriptor.Builder createdOnFuid = FieldUIDescriptor.CreateBuilder();
            fmd = ObjectProperty.FMD_CREATED_ON;
            createdOnFuid.Fmd = fmd;
            createdOnFuid.FieldDisplayName = "Created On";
            createdOnFuid.ColumnIndex = uiIndex;
            uiIndex++;
            createdOnFuid.ReadOnly = true;
            ruid.AddFieldUiDescriptor(createdOnFuid);
            // property id
            FieldUIDescriptor.Builder propertyIdFuid = FieldUIDescriptor.CreateBuilder();
            fmd = ObjectProperty.FMD_PROPERTY_ID;
            propertyIdFuid.Fmd = fmd;
            propertyIdFuid.FieldDisplayName = "Property ID";
            propertyIdFuid.ColumnIndex = uiIndex;
            uiIndex++;
            propertyIdFuid.ReadOnly = true;
            ruid.AddFieldUiDescriptor(propertyIdFuid);
            
            // if there's a spatial location, must have a hierachy field too
            if (containsLocation) {
                FieldMetadata.Builder hierarchyFieldMetadata = FieldMetadata.CreateBuilder();
                hierarchyFieldMetadata.FieldName = "FMD_SPATIAL_HIERARCHY";
                hierarchyFieldMetadata.Index = rmd.FieldMetadataCount;
                hierarchyFieldMetadata.ValueStorageType = FieldMetadata.Types.FieldValueStorageType.TEXT;
                rmd.AddFieldMetadata(hierarchyFieldMetadata);

                FieldUIDescriptor.Builder hierarchyFuid = FieldUIDescriptor.CreateBuilder();
                hierarchyFuid.Fmd = hierarchyFieldMetadata.Build();
                hierarchyFuid.FieldDisplayName = "Spatial Hierarchy";
                hierarchyFuid.ColumnIndex = uiIndex;
                uiIndex++;
                hierarchyFuid.ReadOnly = false;
                ruid.AddFieldUiDescriptor(hierarchyFuid);
            }

            // Built here because the default sort order below reads its first column.
            rmd.DefaultRuid = ruid.Build();

            if (fieldRelationshipInfoMap.Count > 0)
            {
                // Row positions become field indexes by adding the same offset given to
                // PrepareFMD; the name lookup uses that value as a list position. Example: offset
                // 8, row 2 depending on row 0 gives name "A / C" and indexes [8, 10]. The
                // dependency goes first and the dependent second, the order setupControlsFromRmd
                // reads.
                foreach (KeyValuePair<int, int> entry in fieldRelationshipInfoMap)
                {
                    int myUiIndex = entry.Key;
                    int myDependencyUiIndex = entry.Value;
                    FieldRelationshipInfo.Builder fieldRelationship = FieldRelationshipInfo.CreateBuilder();

                    // this requires there to be FMDs defined...
                    fieldRelationship.SetName(rmd.FieldMetadataList[myDependencyUiIndex + fieldIndexSize].FieldName + " / " + rmd.FieldMetadataList[myUiIndex + fieldIndexSize].FieldName);
                    fieldRelationship.AddFieldIndex(myDependencyUiIndex + fieldIndexSize);
                    fieldRelationship.AddFieldIndex(myUiIndex + fieldIndexSize);
                    fnbRecordTableInfo.AddDependentFieldInfo(fieldRelationship);
                }
            }

            if (fnbRecordTableInfo.UniqueIdTagCount > 0)
            {
                // The first identifier's field index is used as a position in FieldMetadataList to
                // pick the default sort column.
                int uniqueId = fnbRecordTableInfo.UniqueIdTagList[0];
                FieldMetadata uniqueFmd = rmd.FieldMetadataList[uniqueId];
                ResultOrder.Builder resultOrder = ResultOrder.CreateBuilder();
                resultOrder.Column = uniqueFmd;
                fnbRecordTableInfo.AddDefaultResultOrder(resultOrder);
            }
            else
            {
                // use the 'viewable column 1' 
                FieldMetadata anyFMD = ruid.FieldUiDescriptorList[0].Fmd;
                ResultOrder.Builder resultOrder = ResultOrder.CreateBuilder();
                resultOrder.Column = anyFMD;
                fnbRecordTableInfo.AddDefaultResultOrder(resultOrder);
            }

            // The hint is set only when checked, so an unchecked box leaves it unset.
            if(checkBox_isAssetTable.Checked)
            {
                fnbRecordTableInfo.RecordTableTypeHint = RecordTableInfo.Types.RecordTableTypeHint.ASSET;
            }

            rmd.SetRecordTableInfo(fnbRecordTableInfo);
            RMD = rmd.Build();
        }
        /// <summary>
        /// Clears all rows, then walks the default UI columns and rebuilds a row for each one not
        /// in defaultFMDs and not the hierarchy field. fmdIndexToAsUiIndex maps field indexes to
        /// row positions because tags and relationships are stored as field indexes.
        /// </summary>
        private void setupControlsFromRmd(RecordMetadata rmd)
        {
            resetSchemaControls();
            RemoveSchemaControl(schemaControls[0]);

            IList<FieldUIDescriptor> uiFields = rmd.DefaultRuid.FieldUiDescriptorList;
            // the tags and relationships refer to field metadata indexes,
            // so map them to the positions of the schema controls

            Dictionary<int, int> fmdIndexToAsUiIndex = new Dictionary<int, int>();
            Dictionary<int, int> uiIndexToAsUiIndex = new Dictionary<int, int>();
            int ctr = 0;
            // just set all those controls up first
            for (int i = 0; i < uiFields.Count; i++)
            {
                if (!isDefault(uiFields[i].Fmd) && (!(uiFields[i].Fmd.FieldName == "FMD_SPATIAL_HIERARCHY")))
                {
                    if (uiFields[i].Fmd.FieldName == "FMD_SPATIAL_NODE_LOCATION")
                    {
                        // Only one location row is offered, so Add Location is turned off.
                        buttonAddLocation.Enabled = false;
                    }
                    SchemaDialogControl newControl = AddSchemaControl();
                    uiIndexToAsUiIndex.Add(i, ctr);
                    fmdIndexToAsUiIndex.Add(uiFields[i].Fmd.Index, ctr++);
                    // When kept columns come before skipped ones, as buttonOk_Click lays them out,
                    // the entry just added maps i to i, and the lookup yields uiFields[i].
                    newControl.InitializeWithFUID(uiFields[uiIndexToAsUiIndex.Where(f => (f.Value == i)).First().Key]);
                    }
            }
            // Rows now have names, so the dependency choices are refreshed before dependencies are
            // set.
            updateDependencyList();
            
            RecordTableInfo rti = rmd.RecordTableInfo;

            // ctr is reused as the out variable; tags on fields without a row, such as defaults,
            // are ignored.
            foreach (int autoTag in rti.AutoTagFieldList)
            {
                if (fmdIndexToAsUiIndex.TryGetValue(autoTag, out ctr))
                {
                    schemaControls[ctr].CheckAutoTag();
                }
            }

            foreach (int identifier in rti.UniqueIdTagList)
            {
                if (fmdIndexToAsUiIndex.TryGetValue(identifier, out ctr))
                {
                    schemaControls[ctr].CheckIdentifier();
                }
            }

            // Field index 0 is the dependency and index 1 the dependent. SetDependency gets row+1
            // because entry 0 is "NONE". The dictionary indexer throws if either field has no row.
            foreach (FieldRelationshipInfo tranBean in rti.DependentFieldInfoList)
            {
                if (tranBean.FieldIndexCount > 2)
                {
                    // Only the first two indexes are used, even after this message.
                    MessageBox.Show("error: FieldRelationshipInfo has more than 2 indexes");
                }
                // we don't care about the labels - we generate them on the fly... 
                int indexDependency = fmdIndexToAsUiIndex[tranBean.FieldIndexList[0]];
                int indexDependant = fmdIndexToAsUiIndex[tranBean.FieldIndexList[1]];
                schemaControls[indexDependant].SetDependency(indexDependency + 1);
            }

            // The box is only ever checked here, never cleared.
            if (rti.RecordTableTypeHint == RecordTableInfo.Types.RecordTableTypeHint.ASSET)
            {
                checkBox_isAssetTable.Checked = true;
            }
        }
        
        /// <summary>
        /// Cancelling the file dialog returns before any row changes. The file is opened before the
        /// rows are cleared, so a file that cannot be opened leaves them intact.
        /// </summary>
        private void buttonImport_Click(object sender, EventArgs e)
        {
            String filename = "";
            System.Windows.Forms.OpenFileDialog options = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "VEO Exporter Config File|*.veo"
            };
            // A cancel means no file was chosen.
            if (options.ShowDialog() == DialogResult.OK)
            {

                filename = options.FileName;
            }
            else
            {
                return;
            }

            try
            {
                Dictionary<int, int> indexMap = new Dictionary<int, int>();

                using (System.IO.Stream stream = System.IO.File.Open(filename, System.IO.FileMode.Open))
                {
                    resetSchemaControls();
                    RemoveSchemaControl(schemaControls[0]);

                    // parse the doc

                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    // Without a resolver, XmlDocument does not fetch external DTDs or entities
                    // while loading.
                    doc.XmlResolver = null;
                    doc.Load(stream);

                    // Each field element gives its name attribute, the storageType text with its
                    // capacity attribute, and an index child. Missing parts stay "", 0 and 0.
                    System.Xml.XmlNodeList nodes = doc.GetElementsByTagName("field");
                    int j = 0;
                    // store the columnNames into a list
                    List<string> columnNames = new List<string>();

                    // and the storage types
                    List<string> types = new List<string>();

                    // and the capacities
                    List<int> capacities = new List<int>();

                    foreach (System.Xml.XmlNode node in nodes)
                    {
                        string columnName = "";
                        System.Xml.XmlAttributeCollection attributes = node.Attributes;
                        foreach (System.Xml.XmlAttribute attribute in attributes)
                        {
                            string attributeName = attribute.Name;
                            if (attributeName == "name")
                            {
                                columnName = attribute.Value;
                            }
                        }
                        string type = "";
                        int capacity = 0;
                        int index = 0;
                        foreach (System.Xml.XmlNode child in node.ChildNodes)
                        {
                            if (child.Name == "storageType")
                            {
                                System.Xml.XmlAttributeCollection storageTypeAttributes = child.Attributes;
                                foreach (System.Xml.XmlAttribute storageTypeAttribute in storageTypeAttributes)
                                {
                                    string storageTypeAttributeName = storageTypeAttribute.Name;
                                    if (storageTypeAttributeName == "capacity")
                                    {
                                        capacity = int.Parse(storageTypeAttribute.Value);
                                    }
                                }
                                type = child.InnerText;
                            }

                            if (child.Name == "index")
                            {
                                index = int.Parse(child.InnerText);
                            }
                        }

                        // Only non-default fields are kept, in parallel lists. indexMap maps the
                        // file's field index to the position j, which the tag, dependency and
                        // location sections below use.
                        if (!IsDefault(columnName))
                        {
                            columnNames.Add(columnName);
                            types.Add(type);
                            capacities.Add(capacity);
                            indexMap.Add(index, j); // for later, when we need to know which UiFmd to export
                            j++;
                        }
                    }

                    for (int i = 0; i < columnNames.Count; i++)
                    {
                        // Hierarchy fields get no row; buttonOk_Click adds one when a location row
                        // exists.
                        if (columnNames[i] != "FMD_SPATIAL_HIERARCHY")
                        {
                            SchemaDialogControl newSchemaControl = AddSchemaControl();
                            newSchemaControl.InitializeWithData(columnNames[i], types[i], capacities[i]);
                        }
                    }
                    updateDependencyList();

                    nodes = doc.GetElementsByTagName("autoTag");
                    foreach (System.Xml.XmlNode node in nodes)
                    {
                        // Tag indexes not in indexMap are ignored. Non-numeric text throws and is
                        // caught below.
                        int autoTagIndex = int.Parse(node.InnerText);
                        if (indexMap.TryGetValue(autoTagIndex, out j))
                        {
                            schemaControls[j].CheckAutoTag();
                        }
                    }

                    nodes = doc.GetElementsByTagName("uniqueId");
                    foreach (System.Xml.XmlNode node in nodes)
                    {
                        int uniqueIdIndex = int.Parse(node.InnerText);
                        if (indexMap.TryGetValue(uniqueIdIndex, out j))
                        {
                            schemaControls[j].CheckIdentifier();
                        }
                    }

                    nodes = doc.GetElementsByTagName("dependency");
                    int dependency1 = 0;
                    int dependency2 = 0;
                    foreach (System.Xml.XmlNode node in nodes)
                    {
                        dependency1 = 0;
                        dependency2 = 0;
                        // A missing dependency1 or dependency2 child leaves 0, which refers to row
                        // 0. Unknown indexes throw from the indexer.
                        foreach (System.Xml.XmlNode child in node.ChildNodes)
                        {
                            if (child.Name == "dependency1")
                            {
                                dependency1 = indexMap[int.Parse(child.InnerText)];
                            }
                            else if (child.Name == "dependency2")
                            {
                                dependency2 = indexMap[int.Parse(child.InnerText)];
                            }
                        }
                        // dependency1 + 1 because entry 0 of the dependency list is "NONE".
                        schemaControls[dependency2].SetDependency(dependency1 + 1);
                    }

                    nodes = doc.GetElementsByTagName("location");
                    foreach (System.Xml.XmlNode node in nodes)
                    {
                        int locationIndex = int.Parse(node.InnerText);
                        if (indexMap.TryGetValue(locationIndex, out j))
                        {
                            schemaControls[j].IsSpatialHierarchy = true;
                            // Marking a location row turns off Add Location, matching
                            // buttonAddLocation_Click.
                            buttonAddLocation.Enabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure ends here; rows created before the failure remain in
                // the dialog.
                logger.Error("Config File parsing error: " + ex.Message);
                MessageBox.Show("Error parsing the config file.");
            }



        }
        private void buttonAddField_Click(object sender, EventArgs e)
        {
            this.AddSchemaControl();
        }

        private void buttonAddLocation_Click(object sender, EventArgs e)
        {

            // Disabled first so that only one location row exists at a time; RemoveSchemaControl
            // turns it back on.
            buttonAddLocation.Enabled = false;
            SchemaDialogControl schemaControl = this.AddSchemaControl();
            schemaControl.IsSpatialHierarchy = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. panel1 is a scrolling FlowLayoutPanel whose only initial child is
        /// panel2 with the add buttons. The combo is wired to SelectionChangeCommitted, so only
        /// user picks reset the rows. OK and Cancel act as the form's Accept and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.panel1 = new FlowLayoutPanel();
            this.panel2 = new Panel();
            this.buttonAddLocation = new Button();
            this.buttonAddField = new Button();
            this.label5 = new Label();
            this.comboBoxSchemaName = new ComboBox();
            this.checkBoxExcelHeader = new CheckBox();
            this.label6 = new Label();
            this.buttonImport = new Button();
            this.checkBox_isAssetTable = new CheckBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(538, 326);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 10;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(619, 326);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 11;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(66, 66);
            this.label1.Name = "label1";
            this.label1.Size = new Size(73, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "Column Name";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(213, 66);
            this.label2.Name = "label2";
            this.label2.Size = new Size(57, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "Data Type";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(299, 66);
            this.label3.Name = "label3";
            this.label3.Size = new Size(48, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "AutoTag";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(490, 66);
            this.label4.Name = "label4";
            this.label4.Size = new Size(68, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "Dependency";
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.AutoScroll = true;
            this.panel1.BorderStyle = BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Location = new Point(0, 88);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(730, 210);
            this.panel1.TabIndex = 3;
            // 
            // panel2
            // 
            this.panel2.AutoSize = true;
            this.panel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel2.Controls.Add(this.buttonAddLocation);
            this.panel2.Controls.Add(this.buttonAddField);
            this.panel2.Location = new Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(206, 27);
            this.panel2.TabIndex = 0;
            // 
            // buttonAddLocation
            // 
            this.buttonAddLocation.AutoSize = true;
            this.buttonAddLocation.Location = new Point(93, 1);
            this.buttonAddLocation.Name = "buttonAddLocation";
            this.buttonAddLocation.Size = new Size(110, 23);
            this.buttonAddLocation.TabIndex = 1;
            this.buttonAddLocation.Text = "Add Location";
            this.buttonAddLocation.UseVisualStyleBackColor = true;
            this.buttonAddLocation.Click += new EventHandler(this.buttonAddLocation_Click);
            // 
            // buttonAddField
            // 
            this.buttonAddField.AutoSize = true;
            this.buttonAddField.Location = new Point(10, 1);
            this.buttonAddField.Name = "buttonAddField";
            this.buttonAddField.Size = new Size(75, 23);
            this.buttonAddField.TabIndex = 0;
            this.buttonAddField.Text = "Add Row";
            this.buttonAddField.UseVisualStyleBackColor = true;
            this.buttonAddField.Click += new EventHandler(this.buttonAddField_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(30, 25);
            this.label5.Name = "label5";
            this.label5.Size = new Size(80, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Schema Name:";
            // 
            // comboBoxSchemaName
            // 
            this.comboBoxSchemaName.FormattingEnabled = true;
            this.comboBoxSchemaName.Location = new Point(116, 22);
            this.comboBoxSchemaName.Name = "comboBoxSchemaName";
            this.comboBoxSchemaName.Size = new Size(150, 21);
            this.comboBoxSchemaName.TabIndex = 0;
            this.comboBoxSchemaName.SelectionChangeCommitted += new EventHandler(this.comboBoxSchemaName_SelectionChanged);
            // 
            // checkBoxExcelHeader
            // 
            this.checkBoxExcelHeader.AutoSize = true;
            this.checkBoxExcelHeader.Location = new Point(298, 24);
            this.checkBoxExcelHeader.Name = "checkBoxExcelHeader";
            this.checkBoxExcelHeader.Size = new Size(226, 17);
            this.checkBoxExcelHeader.TabIndex = 1;
            this.checkBoxExcelHeader.Text = "Use headers from current Excel worksheet";
            this.checkBoxExcelHeader.UseVisualStyleBackColor = true;
            this.checkBoxExcelHeader.CheckedChanged += new EventHandler(this.checkBoxExcelHeader_CheckedChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(347, 66);
            this.label6.Name = "label6";
            this.label6.Size = new Size(47, 13);
            this.label6.TabIndex = 13;
            this.label6.Text = "Identifier";
            // 
            // buttonImport
            // 
            this.buttonImport.Location = new Point(541, 18);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new Size(137, 23);
            this.buttonImport.TabIndex = 18;
            this.buttonImport.Text = "Import from Config File";
            this.buttonImport.UseVisualStyleBackColor = true;
            this.buttonImport.Click += new EventHandler(this.buttonImport_Click);
            // 
            // checkBox_isAssetTable
            // 
            this.checkBox_isAssetTable.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.checkBox_isAssetTable.AutoSize = true;
            this.checkBox_isAssetTable.Location = new Point(15, 305);
            this.checkBox_isAssetTable.Name = "checkBox_isAssetTable";
            this.checkBox_isAssetTable.Size = new Size(113, 17);
            this.checkBox_isAssetTable.TabIndex = 19;
            this.checkBox_isAssetTable.Text = "Use as asset table";
            this.checkBox_isAssetTable.UseVisualStyleBackColor = true;
            // 
            // SchemaDialog
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(730, 366);
            this.Controls.Add(this.checkBox_isAssetTable);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.checkBoxExcelHeader);
            this.Controls.Add(this.comboBoxSchemaName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(746, 2000);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(746, 380);
            this.Name = "SchemaDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "New Schema";
            this.Load += new EventHandler(this.onLoad);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
