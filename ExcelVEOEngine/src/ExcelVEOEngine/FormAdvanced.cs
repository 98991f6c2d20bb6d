/*
 * Backs the advanced-settings dialog for a VEOEngine. The caller fills it through write-only
 * setters (URL, port, table metadata, saved queries, option flags). The user picks a table and one
 * of that table's saved queries, then edits, deletes or exports them. Edits and deletions are
 * staged in two dictionaries keyed by (table name, query name) and reach the engine only in
 * buttonApply_Click; Cancel closes without sending them. Choosing a table refilters _savedQueryMap
 * into _filteredSavedQueryMap, which fills the query combo and resolves the selected query name.
 * The two export handlers write the selected table's schema, or the selected query, as XML to a
 * .veo file the user picks.
 */
using m6pb_cs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;
using Guid = m6pb_cs.Guid;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace ExcelVEOEngine
{
    public partial class FormAdvanced : Form
    {
        //input parameters
        private List<RecordMetadata> _rmds = new List<RecordMetadata>();
        /// <summary>
        /// Every saved query across all tables, keyed by (table name, query name), with a Guid and
        /// the query as the value. Edits carry the Guid over unchanged. Delete removes entries
        /// here, so the query combo stops listing them at once.
        /// </summary>
        private Dictionary<KeyValuePair<string, string>,
            KeyValuePair<Guid, RecordQuery>> _savedQueryMap = new Dictionary<KeyValuePair<string, string>, KeyValuePair<Guid, RecordQuery>>();

        //member variables
        private SortedDictionary<string, RecordQuery> _filteredSavedQueryMap = new SortedDictionary<string, RecordQuery>();
        /// <summary>
        /// Set from the table combo. It stays empty until a table is selected, so a
        /// resetQueryControl call made before Rmds is set filters on the empty string.
        /// </summary>
        private string _selectedTableName = "";
        /// <summary>
        /// Name of the query picked in comboBoxQuery, or empty while the combo shows only its
        /// placeholder. Together with _selectedTableName it forms the key used by edit, export and
        /// delete.
        /// </summary>
        private string _selectedQueryName = "";
        private VEOEngine _veoEngine;

        /// <summary>
        /// Deletions staged by buttonDeleteQuery_Click, handed to the engine only when OK is
        /// pressed.
        /// </summary>
        private Dictionary<KeyValuePair<string, string>,
            KeyValuePair<Guid, RecordQuery>> _queriesToBeDeleted =
                new Dictionary<KeyValuePair<string, string>, KeyValuePair<Guid, RecordQuery>>();

        /// <summary>
        /// Edits staged by buttonEditQuery_Click. Editing the same query twice overwrites its
        /// entry, so only the latest version is sent on OK.
        /// </summary>
        private Dictionary<KeyValuePair<string, string>,
            KeyValuePair<Guid, RecordQuery>> _queriesToBeEdited =
                new Dictionary<KeyValuePair<string, string>, KeyValuePair<Guid, RecordQuery>>();

        /// <summary>
        /// Values at the time the dialog was filled. buttonApply_Click compares the text boxes
        /// against them and calls ResetUrl or ResetPort only when the text differs.
        /// </summary>
        private string _url;
        private string _port;
        private bool _adminOptions;
        private bool _msixOptions;
        private bool _adminPreserve;
        private bool _adminReadOnly;
        private bool _showLocations;


        /// <summary>
        /// The engine is kept so that buttonApply_Click can send it every accepted change.
        /// </summary>
        public FormAdvanced(VEOEngine veoEngine)
        {
            InitializeComponent();
            _veoEngine = veoEngine;
        }

        #region property setters and getters
        /// <summary>
        /// Write-only: stores the starting URL and shows it. Assigning the box's Text fires
        /// textBoxUrl_TextChanged, which enables OK for non-empty text.
        /// </summary>
        internal string Url
        {
            set
            {
                _url = value;
                textBoxUrl.Text = _url;
            }
        }

        /// <summary>
        /// Same pattern as Url; the stored value is what buttonApply_Click compares against to
        /// decide whether the port changed.
        /// </summary>
        internal string Port
        {
            set
            {
                _port = value;
                textBoxPort.Text = _port;
            }
        }

        /// <summary>
        /// Adds one combo entry per record type in list order, so combo index i maps to _rmds[i].
        /// Selecting index 0 fires comboBoxTable_SelectedIndexChanged, which sets the selected
        /// table and refills the query combo.
        /// </summary>
        internal List<RecordMetadata> Rmds
        {
            set
            {
                _rmds = value;

                if (_rmds.Count > 0)
                {
                    foreach (RecordMetadata rmd in _rmds)
                    {
                        comboBoxTable.Items.Add(rmd.RecordTypeName);
                    }
                    if (_rmds.Count > 0)
                        comboBoxTable.SelectedIndex = 0;
                }
                else
                {
                    // An empty list gets a placeholder entry instead. Selecting it fires the table
                    // handler, which does nothing because _rmds is empty. Both groups are then
                    // disabled, so the buttons that index _rmds cannot be clicked.
                    comboBoxTable.Items.Add("No Table");
                    comboBoxTable.SelectedIndex = 0;
                    groupBoxTable.Enabled = false;
                    groupBoxQuery.Enabled = false;
                }

            }
        }

        //first and second argument is table name, string and record query
        internal Dictionary<KeyValuePair<string, string>,
            KeyValuePair<Guid, RecordQuery>> SavedQueryMap
        {
            // Keeps the caller's dictionary itself rather than a copy, then refilters for the
            // current table. Whichever of this setter and Rmds is set last, the query combo ends
            // up filtered for the first table.
            set
            {
                _savedQueryMap = value;
                resetQueryControl();
            }
        } 

        /// <summary>
        /// The flag setters act only on true; here true enables the admin group. A false value
        /// leaves the control as the designer set it: group disabled.
        /// </summary>
        internal bool AdminOptions
        {
            get { return _adminOptions; }
            set 
            { 
                _adminOptions = value;
                if (_adminOptions)
                    groupBoxAdminOptions.Enabled = true;
            }
        }

        /// <summary>
        /// True makes the MSIX group visible; false leaves it hidden as the designer set it.
        /// </summary>
        internal bool MSIXOptions
        {
            get { return _msixOptions; }
            set
            {
                _msixOptions = value;
                if (_msixOptions)
                    groupBoxMSIX.Visible = true;
            }
        }

        /// <summary>
        /// Only a true value checks the box; false leaves it unchecked from the designer, and
        /// buttonApply_Click later reads the box, not this field.
        /// </summary>
        internal bool AdminPreserve
        {
            get { return _adminPreserve; }
            set 
            { 
                _adminPreserve = value;
                if( _adminPreserve )
                    checkBoxPreserve.Checked = true;
            }
        }

        internal bool AdminReadOnly
        {
            get { return _adminReadOnly; }
            set 
            { 
                _adminReadOnly = value;
                if( _adminReadOnly )
                    checkBoxReadOnly.Checked = true;
            }
        }

        /// <summary>
        /// As with the admin flags, only true changes the check box, and the box state is what OK
        /// sends.
        /// </summary>
        internal bool ShowLocations
        {
            get { return _showLocations; }
            set
            {
                _showLocations = value;
                if (_showLocations)
                    showLocationsCheckbox.Checked = true;
            }
        }
        #endregion

        #region event handlers
        /// <summary>
        /// The warning is shown, and focus held, only once. After _validationErrorWarned is set, an
        /// invalid URL passes this check until Reset clears the flag, and buttonApply_Click checks
        /// the URL again. The form's AutoValidate mode lets focus move even when e.Cancel is set.
        /// </summary>
        private void textBoxUrl_Validating(object sender, CancelEventArgs e)
        {
            string error = "";
            if (!VeoGeneral.VeoUtil.IsUrlValid(textBoxUrl.Text, ref error) && !_validationErrorWarned)
            {
                MessageBox.Show("The Server URL is not valid. " + error, "VEO Excel Plugin");
                _validationErrorWarned = true;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Looks only at the URL box. textBoxPort_TextChanged sets the same button from the port
        /// box, so whichever box was edited last decides whether OK is enabled.
        /// </summary>
        private void textBoxUrl_TextChanged(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(textBoxUrl.Text))
                buttonApply.Enabled = false;
            else
                buttonApply.Enabled = true;
        }

        /// <summary>
        /// Restores the engine's default URL and clears the warned flag, so the next invalid entry
        /// is reported again.
        /// </summary>
        private void buttonClear_Click(object sender, EventArgs e)
        {
            textBoxUrl.Text = VEOEngine.DEFAULT_URL;
            _validationErrorWarned = false;
        }

        /// <summary>
        /// Unlike the URL check, this one warns on every failed validation, with no one-time flag.
        /// </summary>
        private void textBoxPort_Validating(object sender, CancelEventArgs e)
        {
            string error = "";
            if (!VeoGeneral.VeoUtil.IsPortValid(textBoxPort.Text, ref error))
            {
                MessageBox.Show("The Viewer port is not valid. " + error, "VEO Excel Plugin");
                textBoxPort.Focus();
                e.Cancel = true;
            }
        }

        private void textBoxPort_TextChanged(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(textBoxPort.Text))
                buttonApply.Enabled = false;
            else
                buttonApply.Enabled = true;
        }

        private void buttonResetPort_Click(object sender, EventArgs e)
        {
            textBoxPort.Text = VEOEngine.DEFAULT_PORT;
        }

        /// <summary>
        /// Uses the combo index directly into _rmds, relying on the order built by the Rmds setter.
        /// resetQueryControl then rebuilds the query combo for the new table.
        /// </summary>
        private void comboBoxTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_rmds.Count > 0)
            {
                _selectedTableName = _rmds[comboBoxTable.SelectedIndex].RecordTypeName;
                comboBoxQuery.Items.Clear();
                resetQueryControl();
            }
        }

        /// <summary>
        /// Rebuilds the query combo for _selectedTableName. With no matching queries it shows a
        /// placeholder and disables Edit and Delete; otherwise it lists the names sorted. The combo
        /// always holds at least one item, so SelectedIndex = 0 is valid. Because Clear resets the
        /// index to -1, the assignment fires comboBoxQuery_SelectedIndexChanged and updates
        /// _selectedQueryName.
        /// </summary>
        private void resetQueryControl()
        {
            _filteredSavedQueryMap =
                VEOProtoHelper.FilterSavedQuery(_selectedTableName, _savedQueryMap);

            comboBoxQuery.Items.Clear();

            if (_filteredSavedQueryMap.Count == 0)
            {
                comboBoxQuery.Items.Add("No Saved Query");
                buttonEditQuery.Enabled = false;
                buttonDeleteQuery.Enabled = false;
            }
            else
            {
                List<string> queryList = new List<string>();
                foreach (KeyValuePair<string, RecordQuery> pair in _filteredSavedQueryMap)
                    queryList.Add(pair.Key);
                queryList.Sort();

                comboBoxQuery.Items.AddRange(queryList.ToArray());
                buttonEditQuery.Enabled = true;
                buttonDeleteQuery.Enabled = true;
            }
            comboBoxQuery.SelectedIndex = 0;
        }

        /// <summary>
        /// Opens the schema dialog in view-only mode, showing the metadata of the table selected in
        /// the combo.
        /// </summary>
        private void buttonShowSchema_Click(object sender, EventArgs e)
        {
            SchemaDialog dialog = new SchemaDialog(_rmds, new List<string>());
            dialog.EditorMode = false;

            dialog.OldRmd = _rmds[comboBoxTable.SelectedIndex];
            dialog.ShowDialog();
        }

        //method for exporting the schema
        private void buttonExportSchema_Click(object sender, EventArgs e)
        {
            // Builds <veo><schema> with fields, autoTags, uniqueIds, dependencies, an optional
            // location and then spatials, each holding column indexes as text.
            RecordMetadata rmd = _rmds[comboBoxTable.SelectedIndex];

            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.Filter = "VEO Excel Config File|*.veo";
            fileDialog.AddExtension = true;
            // A cancel skips the export.
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                //write out to XML
                XmlDocument xmlDocument = new XmlDocument();
                XmlElement veoElement = xmlDocument.CreateElement("veo");
                XmlElement schemaElement = xmlDocument.CreateElement("schema");

                //fields
                int locationIndex = -1; //might not have a location field
                XmlElement fieldsElement = xmlDocument.CreateElement("fields");
                foreach (FieldUIDescriptor fuid in rmd.DefaultRuid.FieldUiDescriptorList)
                {
                    FieldMetadata fmd = fuid.Fmd;
                    string name = fuid.FieldDisplayName;

                    // Skips default fields listed in SchemaDialog.defaultFMDs and the spatial
                    // hierarchy field. The node location field is still written as a field, and
                    // its column index is also kept for the location element.
                    if (SchemaDialog.defaultFMDs.Contains(fmd.FieldName)
                        || fmd.FieldName == "FMD_SPATIAL_HIERARCHY")
                        continue;

                    //GPS location getting
                    if (fmd.FieldName == "FMD_SPATIAL_NODE_LOCATION")
                        locationIndex = fuid.ColumnIndex;

                    XmlElement fieldElement = xmlDocument.CreateElement("field");
                    XmlAttribute nameAttr = xmlDocument.CreateAttribute("name");
                    nameAttr.Value = name; //column name
                    fieldElement.SetAttributeNode(nameAttr);

                    //storageType, ie data type for this column
                    XmlElement storageElement = xmlDocument.CreateElement("storageType");
                    storageElement.AppendChild(xmlDocument.CreateTextNode(fmd.ValueStorageType.ToString()));
                    // The capacity attribute is added only for string columns that carry one, e.g.
                    // <storageType capacity="50">TYPE_STRING</storageType>.
                    if (fmd.ValueStorageType == FieldMetadata.Types.FieldValueStorageType.TYPE_STRING &&
                        fmd.HasStringColumnCapacity)
                    {
                        XmlAttribute capacityAttr = xmlDocument.CreateAttribute("capacity");
                        capacityAttr.Value = fmd.StringColumnCapacity.ToString();
                        storageElement.SetAttributeNode(capacityAttr);
                    } fieldElement.AppendChild(storageElement);

                    //index column number
                    XmlElement indexElement = xmlDocument.CreateElement("index");
                    indexElement.AppendChild(xmlDocument.CreateTextNode(fuid.ColumnIndex.ToString()));
                    fieldElement.AppendChild(indexElement);

                    fieldsElement.AppendChild(fieldElement);
                } schemaElement.AppendChild(fieldsElement);
                //fields done

                RecordTableInfo rti = rmd.RecordTableInfo;

                //autotags
                XmlElement autotagsElement = xmlDocument.CreateElement("autoTags");
                foreach (int autotagInt in rti.AutoTagFieldList)
                {
                    XmlElement autotagElement = xmlDocument.CreateElement("autoTag");
                    autotagElement.AppendChild(xmlDocument.CreateTextNode(autotagInt.ToString()));
                    autotagsElement.AppendChild(autotagElement);
                } schemaElement.AppendChild(autotagsElement);
                //autotags done

                //unique ids
                XmlElement uniqueidsElement = xmlDocument.CreateElement("uniqueIds");
                foreach (int uniqueIdInt in rti.UniqueIdTagList)
                {
                    XmlElement uniqueidElement = xmlDocument.CreateElement("uniqueId");
                    uniqueidElement.AppendChild(xmlDocument.CreateTextNode(uniqueIdInt.ToString()));
                    uniqueidsElement.AppendChild(uniqueidElement);
                } schemaElement.AppendChild(uniqueidsElement);
                //unique ids done

                //dependent fields
                XmlElement dependentsElement = xmlDocument.CreateElement("dependencies");
                foreach (FieldRelationshipInfo fri in rti.DependentFieldInfoList)
                {
                    XmlElement dependentElement = xmlDocument.CreateElement("dependency");

                    // Only the first two indexes of each relationship are written, so every entry
                    // must hold at least two. A relation on columns 3 and 7 becomes
                    // <dependency1>3</dependency1><dependency2>7</dependency2>.
                    int dep1 = fri.FieldIndexList[0];
                    int dep2 = fri.FieldIndexList[1];

                    XmlElement dep1E = xmlDocument.CreateElement("dependency1");
                    dep1E.AppendChild(xmlDocument.CreateTextNode(dep1.ToString()));
                    XmlElement dep2E = xmlDocument.CreateElement("dependency2");
                    dep2E.AppendChild(xmlDocument.CreateTextNode(dep2.ToString()));

                    dependentElement.AppendChild(dep1E);
                    dependentElement.AppendChild(dep2E);

                    dependentsElement.AppendChild(dependentElement);
                } schemaElement.AppendChild(dependentsElement);
                //dependent fields done

                //spatials
                XmlElement spatialsElement = xmlDocument.CreateElement("spatials");
                for (int i = 0; i < rti.SpatialFieldCount; i++)
                {
                    int spatialInt = rti.SpatialFieldList[i];
                    XmlElement spatialElement = xmlDocument.CreateElement("spatial");
                    spatialElement.AppendChild(xmlDocument.CreateTextNode(
                        spatialInt.ToString()));
                    spatialsElement.AppendChild(spatialElement);
                }
                // Appended before the spatials element, so it appears ahead of it in the file. It
                // is omitted when no location field was found.
                if (locationIndex != -1)
                {
                    XmlElement locationElement = xmlDocument.CreateElement("location");
                    locationElement.AppendChild(xmlDocument.CreateTextNode(
                        locationIndex.ToString()));
                    schemaElement.AppendChild(locationElement);
                }
                schemaElement.AppendChild(spatialsElement);
                //spatial field done

                veoElement.AppendChild(schemaElement);
                xmlDocument.AppendChild(veoElement);

                //write out to xml
                xmlDocument.Save(fileDialog.FileName);
            }
        }

        /// <summary>
        /// With no saved queries the placeholder is selected and the name is cleared. Otherwise the
        /// combo index is applied to the filtered map's key order, which must match the sorted
        /// order resetQueryControl put into the combo.
        /// </summary>
        private void comboBoxQuery_SelectedIndexChanged(object sender, EventArgs e)
        {
            if( _filteredSavedQueryMap.Count == 0 ) //case where there was no saved query item
                { _selectedQueryName = ""; return; }

            _selectedQueryName = _filteredSavedQueryMap.Keys.ToArray()[comboBoxQuery.SelectedIndex];
        }

        /// <summary>
        /// Opens QueryDialog on the selected query. On OK with SaveQuery set, the new query
        /// replaces the old one in the filtered map, the full map and the staged edits, keeping the
        /// original Guid. Nothing reaches the engine until OK is pressed in this form.
        /// </summary>
        private void buttonEditQuery_Click(object sender, EventArgs e)
        {
            KeyValuePair<string, string> queryKey = 
                new KeyValuePair<string, string>(_selectedTableName, _selectedQueryName);

            Guid imUserGuid = _savedQueryMap[queryKey].Key;

            RecordMetadata rmd = _rmds[comboBoxTable.SelectedIndex];
            RecordQuery recordQueryProto = _filteredSavedQueryMap[_selectedQueryName];

            QueryDialog queryDialog = 
                new QueryDialog(rmd, _filteredSavedQueryMap, recordQueryProto, _selectedQueryName);
            if (queryDialog.ShowDialog() == DialogResult.OK)
            {
                RecordQuery queryProto = queryDialog.RecordQueryBuilder.Build();
                if (queryDialog.SaveQuery)
                {
                    string queryName = queryDialog.QueryName; //should always the be same

                    //update the edit map and the filter map
                    _filteredSavedQueryMap[_selectedQueryName] = queryProto;

                    KeyValuePair<Guid, RecordQuery> pair =
                        new KeyValuePair<Guid, RecordQuery>(imUserGuid, queryProto);
                    _savedQueryMap[queryKey] = pair;
                    _queriesToBeEdited[queryKey] = pair;
                }
            }
        }

        private void buttonExportQuery_Click(object sender, EventArgs e)
        {
            KeyValuePair<string, string> queryKey =
                new KeyValuePair<string, string>(_selectedTableName, _selectedQueryName);

            KeyValuePair<Guid, RecordQuery> pair;
            // Returns quietly when the key is missing, as when the combo shows its placeholder;
            // the Export button itself stays enabled in that case.
            if (!_savedQueryMap.TryGetValue(queryKey, out pair))
                return;
            RecordQuery recordQueryProto = pair.Value;

            //do some parsing through the particles and booleans
            List<QueryParticle> queryParticles = new List<QueryParticle>();
            List<QueryParticle.Types.BoolType> boolList =
                new List<QueryParticle.Types.BoolType>();

            // DecomposeQueryParticle flattens the query's particle into a list of particles and
            // the boolean operators between them. A query with no particle exports an empty
            // <query> element.
            if (recordQueryProto.HasParticle)
            {
                QueryParticle baseParticle = recordQueryProto.Particle;
                VEOProtoHelper.DecomposeQueryParticle(baseParticle, ref queryParticles, ref boolList);
            }

            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.Filter = "VEO Excel Config File|*.veo";
            fileDialog.AddExtension = true;
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlElement veoElement = xmlDocument.CreateElement("veo");
                XmlElement queryElement = xmlDocument.CreateElement("query");
                XmlAttribute nameAttr = xmlDocument.CreateAttribute("name");
                nameAttr.Value = _selectedQueryName;
                queryElement.SetAttributeNode(nameAttr);

                for (int i = 0; i < queryParticles.Count; i++)
                {
                    QueryParticle particle = queryParticles[i];

                    XmlElement particleElement = xmlDocument.CreateElement("particle");
                    XmlElement columnElement = xmlDocument.CreateElement("column");
                    columnElement.AppendChild(xmlDocument.CreateTextNode(
                        particle.FieldType.FieldName));
                    particleElement.AppendChild(columnElement);

                    XmlElement conditionElement = xmlDocument.CreateElement("condition");
                    conditionElement.AppendChild(xmlDocument.CreateTextNode(
                        particle.EvalType.ToString()));
                    particleElement.AppendChild(conditionElement);

                    XmlElement valueElement = xmlDocument.CreateElement("value");
                    valueElement.AppendChild(xmlDocument.CreateTextNode(
                        particle.Field.ValueString));
                    particleElement.AppendChild(valueElement);

                    // Operator i joins particles i and i+1, so it goes inside every particle
                    // except the last. With three particles, boolList[0] goes in the first and
                    // boolList[1] in the second. boolList must hold at least Count - 1 items.
                    if (i < queryParticles.Count - 1)
                    {
                        XmlElement opElement = xmlDocument.CreateElement("op");
                        opElement.AppendChild(xmlDocument.CreateTextNode(
                            boolList[i].ToString()));
                        particleElement.AppendChild(opElement);
                    }

                    queryElement.AppendChild(particleElement);
                }

                veoElement.AppendChild(queryElement);
                xmlDocument.AppendChild(veoElement);

                //write out to xml
                xmlDocument.Save(fileDialog.FileName);
            }
        }

        /// <summary>
        /// Moves the entry from the full map into the staged deletions. It then rebuilds the query
        /// combo, so the name disappears and the first remaining query, or the placeholder, is
        /// selected.
        /// </summary>
        private void buttonDeleteQuery_Click(object sender, EventArgs e)
        {
            //move this to queries to be deleted map
            KeyValuePair<string, string> queryKey =
                new KeyValuePair<string, string>(_selectedTableName, _selectedQueryName);
            KeyValuePair<Guid, RecordQuery> pair = _savedQueryMap[queryKey];
            _savedQueryMap.Remove(queryKey);
            _queriesToBeDeleted.Add(queryKey, pair);

            resetQueryControl();
        }

        /// <summary>
        /// Checks the URL again because the Validating handler reports only once; on failure,
        /// DialogResult.None keeps the dialog open. It then sends only a changed URL and port, any
        /// staged deletions and edits, in that order. The three check box states are always sent,
        /// even when the admin group was disabled or the MSIX group hidden.
        /// </summary>
        private void buttonApply_Click(object sender, EventArgs e)
        {
            string selectedUrl = textBoxUrl.Text;
            string error = "";
            if (!VeoGeneral.VeoUtil.IsUrlValid(selectedUrl, ref error))
            {
                MessageBox.Show("Please enter a valid Server URL, or reset to default Server URL. " + error, "VEO Excel Plugin");
                _validationErrorWarned = true;
                textBoxUrl.Focus();
                this.DialogResult = DialogResult.None; //leave the dialog open
                return;
            }
            else if( selectedUrl != _url )
            {
                _veoEngine.ResetUrl(selectedUrl);
            }

            string selectedPort = textBoxPort.Text;
            if (selectedPort != _port)
            {
                _veoEngine.ResetPort(selectedPort);
            }

            if (_queriesToBeDeleted.Count > 0)
            {
                _veoEngine.RemoveQueries(_queriesToBeDeleted);
            }

            if (_queriesToBeEdited.Count > 0)
            {
                _veoEngine.EditQueries(_queriesToBeEdited);
            }
            
            _veoEngine.SetAdminPreserveOnImport(checkBoxPreserve.Checked);
            _veoEngine.SetAdminCanModifyReadOnly(checkBoxReadOnly.Checked);

            _veoEngine.SetShowLocationFields(showLocationsCheckbox.Checked);

            this.Close();
        }

        /// <summary>
        /// Closes without calling the engine, so staged edits and deletions are not sent.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
