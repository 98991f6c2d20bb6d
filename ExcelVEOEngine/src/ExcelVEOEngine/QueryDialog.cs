using m6pb_cs;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExcelVEOEngine
{
    /// <summary>
    /// Edits a saved query: one QueryDialogControl row per condition, joined in row order by each
    /// row's AND/OR into a left-nested particle tree, ((A op0 B) op1 C), the shape
    /// VEOProtoHelper.DecomposeQueryParticle takes apart.
    /// </summary>
    public partial class QueryDialog : Form
    {
        private RecordMetadata _rmd;

        /// <summary>
        /// Every row created so far, in display order. Rows removed with the minus button are only
        /// hidden, so the first _activeCount rows are the query and the rest wait to be shown again.
        /// </summary>
        private List<QueryDialogControl> _queryControls = new List<QueryDialogControl>();
        private int _activeCount = 0;

        /// <summary>
        /// Set when OK is accepted; null after Cancel.
        /// </summary>
        public RecordQuery.Builder RecordQueryBuilder { get; private set; }

        public bool SaveQuery { get; private set; }

        public string QueryName
        {
            get { return textBoxName.Text; }
        }

        /// <summary>
        /// The caller stores the result under queryName, so the name box is read-only.
        /// savedQueries is not read: with the name fixed there is no other query it could clash with.
        /// </summary>
        public QueryDialog(RecordMetadata rmd, SortedDictionary<string, RecordQuery> savedQueries,
            RecordQuery recordQuery, string queryName)
        {
            _rmd = rmd;

            InitializeComponent();

            textBoxName.Text = queryName;

            // particles[i] is row i, and ops[i] joins row i to row i + 1.
            List<QueryParticle> particles = new List<QueryParticle>();
            List<QueryParticle.Types.BoolType> ops = new List<QueryParticle.Types.BoolType>();
            if (recordQuery != null && recordQuery.HasParticle)
            {
                VEOProtoHelper.DecomposeQueryParticle(recordQuery.Particle, ref particles, ref ops);
            }

            // A query without a particle still gets one (default) row.
            AddQueryControl();
            for (int i = 0; i < particles.Count; i++)
            {
                if (i > 0)
                    AddQueryControl();
                _queryControls[i].SetupControls(particles[i]);
                if (i < ops.Count)
                    _queryControls[i].SetupOp(ops[i]);
            }
        }

        /// <summary>
        /// Includes hidden rows; QueryDialogControl compares its Index with this to decide between
        /// EnableQueryControl and AddQueryControl.
        /// </summary>
        internal int CurrentNumberOfQueryControls
        {
            get { return _queryControls.Count; }
        }

        internal void AddQueryControl()
        {
            QueryDialogControl queryControl = new QueryDialogControl(_rmd);
            queryControl.Index = CurrentNumberOfQueryControls;
            _queryControls.Add(queryControl);
            panelQuery.Controls.Add(queryControl);
            _activeCount++;
            updateQueryControls();
        }

        /// <summary>
        /// Shows the next hidden row again, with the values it had.
        /// </summary>
        internal void EnableQueryControl()
        {
            if (_activeCount >= CurrentNumberOfQueryControls)
                return;
            _queryControls[_activeCount].Show();
            _activeCount++;
            updateQueryControls();
        }

        /// <summary>
        /// Hides the last shown row; the first row always stays.
        /// </summary>
        internal void DisableQueryControl()
        {
            if (_activeCount <= 1)
                return;
            _activeCount--;
            _queryControls[_activeCount].Hide();
            updateQueryControls();
        }

        /// <summary>
        /// Only the last shown row has the + / - buttons (the first row never has -), and its
        /// AND/OR box is disabled because no row follows it.
        /// </summary>
        private void updateQueryControls()
        {
            for (int i = 0; i < _activeCount; i++)
            {
                QueryDialogControl queryControl = _queryControls[i];
                if (i == _activeCount - 1)
                {
                    queryControl.UnhideButtons();
                    if (i == 0)
                        queryControl.HideButtonMinus();
                    queryControl.DisableComboboxOperation();
                }
                else
                {
                    queryControl.HideButtons();
                    queryControl.EnableComboboxOperation();
                }
            }

            QueryDialogControl lastControl = _queryControls[_activeCount - 1];
            panelQuery.ScrollControlIntoView(lastControl);
            this.ActiveControl = lastControl.GetFirstCombobox();
        }

        /// <summary>
        /// The shown rows' particles, each joined to the tree so far with the previous row's
        /// AND/OR: three rows give ((row0 op0 row1) op1 row2).
        /// </summary>
        private RecordQuery.Builder buildRecordQuery()
        {
            QueryParticle particle = _queryControls[0].PrepareQueryParticleBuilder().Build();
            for (int i = 1; i < _activeCount; i++)
            {
                QueryParticle.Builder joined = QueryParticle.CreateBuilder();
                joined.ParticleType = QueryParticle.Types.ParticleType.BOOLEAN;
                joined.BooleanOp = _queryControls[i - 1].BoolType;
                joined.LeftParticle = particle;
                joined.RightParticle = _queryControls[i].PrepareQueryParticleBuilder().Build();
                particle = joined.Build();
            }

            RecordQuery.Builder recordQueryBuilder = RecordQuery.CreateBuilder();
            recordQueryBuilder.TableId = _rmd.Id;
            recordQueryBuilder.Particle = particle;
            return recordQueryBuilder;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(QueryName.Trim()))
            {
                MessageBox.Show("Please give the query a name.");
                // buttonOK has DialogResult.OK; None keeps the dialog open.
                this.DialogResult = DialogResult.None;
                return;
            }

            RecordQueryBuilder = buildRecordQuery();
            SaveQuery = true;
        }
    }
}
