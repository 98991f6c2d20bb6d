using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ExcelVEOEngine
{
    public partial class CxAutomationDialog : Form
    {

        /// <summary>
        /// Next column number handed out by addItems; it advances for every non-null entry, even
        /// empty or repeated ones that get no list item, so numbers follow header positions.
        /// </summary>
        int _columnCounter = 0;

        static string ITEM_NONE = "<none>";
        
        /// <summary>
        /// Static, so shared by all dialogs, and cleared again by each constructor.
        /// </summary>
        private static Dictionary<string, int> _itemMap = new Dictionary<string, int>();

        public string[] _excelHeaders = null;

        List<ComboBox> _comboBoxes = new List<ComboBox>();

        public Dictionary<string, int> ColumnMap = new Dictionary<string,int>();

        public static String STRING_TEMPLATE = "Template";

        public static String STRING_PARENT = "Parent Category";

        public static String STRING_CATEGORY = "Category";

        public static String STRING_QUESTION = "Question Text";

        public static String STRING_TYPE = "Question Type";

        public static String STRING_INPUT = "Question Input Range";

        public static String STRING_CRITERIA = "Question Resolution Criteria";

        /// <summary>
        /// Lower-case keywords for autoMap, index-aligned with _comboBoxes.
        /// </summary>
        private static string[] targetStrings = new string[] { "name of the checklist", "parent category", "name of the category", 
            "text", "question response", "options", "acceptable to pass" };
        
        public CxAutomationDialog()
        {
            InitializeComponent();

            _comboBoxes.Add(comboBoxTemplate);
            _comboBoxes.Add(comboBoxParentCat);
            _comboBoxes.Add(comboBoxCat);
            _comboBoxes.Add(comboBoxQuestion);
            _comboBoxes.Add(comboBoxQuestionType);
            _comboBoxes.Add(comboBoxInputRange);
            _comboBoxes.Add(comboBoxResolution);

            _itemMap = new Dictionary<string, int>();

            addItems(new String[] { ITEM_NONE });           

            ColumnMap = new Dictionary<string, int>();
            ColumnMap.Add(STRING_TEMPLATE, 0);
            ColumnMap.Add(STRING_PARENT, 0);
            ColumnMap.Add(STRING_CATEGORY, 0);
            ColumnMap.Add(STRING_QUESTION, 0);
            ColumnMap.Add(STRING_TYPE, 0);
            ColumnMap.Add(STRING_INPUT, 0);
            ColumnMap.Add(STRING_CRITERIA, 0);

            // Set initial properties
            foreach (ComboBox comboBox in _comboBoxes)
            {
                // Setting the index raises each list's handler, which reads _itemMap and
                // ColumnMap, so both must be filled before this loop.
                comboBox.SelectedIndex = 0;
                comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            }
        }

        private void addItems(String[] items) 
        {                        
            foreach (string item in items) 
            {
                // Nulls skip the counter increment, so a null header shifts every later header
                // down one column number.
                if (item == null)
                {
                    continue;
                }

                if (!String.IsNullOrEmpty(item) && !_itemMap.ContainsKey(item))
                {                    
                    _itemMap.Add(item, _columnCounter);
                    foreach (ComboBox comboBox in _comboBoxes)
                    {                     
                        comboBox.Items.Add(item);
                    }                    
                }
                
                // Example: with the counter at 1 and headers {"Name", "", "Name", "Text"}, Name
                // gets 1, the empty string and the repeat use up 2 and 3, and Text gets 4.
                _columnCounter++;
            }            
        }

        public string[] ExcelHeaders
        {
            set
            {
                _excelHeaders = value;
                addItems(_excelHeaders);
                autoMap();
            }
            get
            {
                return _excelHeaders;
            }
        }

        private void autoMap()
        {
            // Search combo boxes for target strings
            for (int i = 0; i < _comboBoxes.Count; ++i)
            {
                ComboBox comboBox = _comboBoxes[i];
                string targetString = targetStrings[i];

                foreach (object item in comboBox.Items)
                {
                    string currentItem = item.ToString().ToLower();
                    if (currentItem.Contains(targetString))
                    {
                        // Target string exists, set combo box selected item to match
                        comboBox.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The first box can still clash with boxes mapped before it changes, so it runs the duplicate check too.
        /// </summary>
        private void comboBoxTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            String template = comboBoxTemplate.SelectedItem.ToString();
            if (!duplicateCheck(STRING_TEMPLATE, _itemMap[template]))
            {
                comboBoxTemplate.SelectedIndex = 0;
                return;
            }
            ColumnMap[STRING_TEMPLATE] = _itemMap[template];
            if (ColumnMap[STRING_TEMPLATE] != 0)
                comboBoxParentCat.Enabled = true;
        }

        private void comboBoxParentCat_SelectedIndexChanged(object sender, EventArgs e)
        {
            processComboBox(comboBoxParentCat, STRING_PARENT, comboBoxCat);
        }

        private void processComboBox(ComboBox comboBox, string name, Control nextControl)
        {
            string item = comboBox.SelectedItem.ToString();
            int col = _itemMap[item];

            if (!duplicateCheck(name, col))
            {
                comboBox.SelectedIndex = 0;
                return;
            }
            ColumnMap[name] = col;
            if (ColumnMap[name] != 0)
                nextControl.Enabled = true;
        }

        /// <summary>
        /// The caller's own entry is checked too, but it cannot equal col, since the handler runs
        /// only when the selection changes. Example: Template holds 2 and Parent Category picks 2,
        /// so the message reads "Parent Category cannot be the same as Template".
        /// </summary>
        private bool duplicateCheck(string colName, int col)
        {
            // Always allow <none>
            if (col == 0)
                return true;

            foreach (KeyValuePair<string, int> kvp in ColumnMap)
            {
                if (kvp.Value == col)
                {
                    MessageBox.Show(colName + " cannot be the same as " + kvp.Key);
                    return false;
                }
            }
            return true;
        }

        private void comboBoxCat_SelectedIndexChanged(object sender, EventArgs e)
        {
            processComboBox(comboBoxCat, STRING_CATEGORY, comboBoxQuestion);
        }

        private void comboBoxQuestion_SelectedIndexChanged(object sender, EventArgs e)
        {
            processComboBox(comboBoxQuestion, STRING_QUESTION, comboBoxQuestionType);
        }

        private void comboBoxQuestionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            processComboBox(comboBoxQuestionType, STRING_TYPE, comboBoxInputRange);
        }

        private void comboBoxInputRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            processComboBox(comboBoxInputRange, STRING_INPUT, comboBoxResolution);
        }

        private void comboBoxResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            processComboBox(comboBoxResolution, STRING_CRITERIA, buttonOK);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }   
}
