/*
 * Hosts the memory usage tool window around one MemUsageModel: it fills the application combo box
 * from the model, hands the model to the usage drawing control and keeps both in step. Opening the
 * view, a switch of the primary project, picking another application and pressing refresh all set
 * the model's current application and then call Reload, which reloads the model, rebinds it to the
 * drawing control and redraws. The range selector drives the drawing control's zoom and scroll,
 * and the save button asks the model to write its CSV file.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.MemoryTools.Common;

namespace PELTELOR.ElreVia.MemoryTools.MemoryUsage
{
    [AssociatedOnlineHelpTopic("ELREVIA_Memory_Tools.chm::/_memtools_cmd_show_memory_view.htm")]
    public partial class MemUsageView : System.Windows.Forms.UserControl, IView
    {
        /// <summary>
        /// Null until OnLoad or the first project switch creates it; Redraw and the button handlers
        /// check for null before using it.
        /// </summary>
        private MemUsageModel _model;

        public MemUsageView()
        {
            InitializeComponent();

            // Keeps the view following the primary project while it stays open (Dispose removes the
            // handler); the handler reloads data for whichever application is active after the switch.
            APEnvironment.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(Projects_PrimaryProjectSwitched);


            _rangeSelection.RangeChanged += new EventHandler(_rangeSelection_RangeChanged);
        }

        private void _rangeSelection_RangeChanged(object sender, EventArgs e)
        {
            // The selection is a fraction of the whole range, so zoom is its inverse and the
            // offset is its start: a selection from 0.25 to 0.75 gives delta 0.5, zoom 2 and
            // offset 0.25.
            double delta = _rangeSelection.RangeEnd - _rangeSelection.RangeStart;
            _usageView.Zoom = 1d / delta;

            _usageView.ViewOffset = _rangeSelection.RangeStart;
        }

        void Projects_PrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            // A project switch can arrive before OnLoad has run, so the model is created here on
            // demand.
            if (_model == null)
            {
                _model = new MemUsageModel();
            }

            _model.CurrentApp = Common.Utilities.ActiveApp;
            Reload();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Each load starts from a fresh model bound to the application that is active at that
            // moment.
            _model = new MemUsageModel();
            _model.CurrentApp = Common.Utilities.ActiveApp;

            Reload();
        }

        public void Reload()
        {
            // The model is reloaded before it is handed to the drawing control, so the control and
            // the combo box both see the new data.
            _model.Reload();
            _usageView.Model = _model;
            Redraw();
        }

        public void Redraw()
        {
            // With no model yet, the save button and the application list stay disabled and the
            // list is left empty.
            bool enable = (_model != null);

            _btnSaveToCSV.Enabled = enable;
 
            _cbApplication.Enabled = enable;
            _cbApplication.BeginUpdate();
            // The handler is detached while rebinding because setting DataSource and SelectedValue
            // raise SelectedIndexChanged, which would otherwise call Reload and from there Redraw
            // again.
            _cbApplication.SelectedIndexChanged -= new EventHandler(_cbApplication_SelectedIndexChanged);
            // Clearing the old binding first lets the list be rebound to the model's current list
            // of applications.
            _cbApplication.DataSource = null;

            if (enable)
            {
                _cbApplication.DataSource = _model.Applications;
                _cbApplication.DisplayMember = "Name";
                _cbApplication.ValueMember = "Value";
                // Selects the entry whose Value equals the model's current application Guid.
                _cbApplication.SelectedValue = _model.CurrentApp;
            }

            _cbApplication.SelectedIndexChanged += new EventHandler(_cbApplication_SelectedIndexChanged);
            _cbApplication.EndUpdate();

            _usageView.Redraw();
        }

        #region IView-Member

        public string Caption
        {
            get { return Strings.UsageViewTitle; }
        }

        public Control Control
        {
            get { return this; }
        }

        public DockingPosition DefaultDockingPosition
        {
            get { return DockingPosition.Float; }
        }

        public string Description
        {
            get { return Strings.UsageViewDesc; }
        }

        public Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        public Control[] Panes
        {
            get { return null; }
        }

        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.Float | DockingPosition.Tabbed | DockingPosition.Bottom; }
        }

        public Icon SmallIcon
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region IDispatchTarget-Member

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }

        #endregion

        private void _cbApplication_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_model != null && _cbApplication.SelectedValue != null)
            {
                // Reloads only when the choice differs from the model's application, so selecting
                // the same entry again does no work.
                if (_model.CurrentApp != (Guid)_cbApplication.SelectedValue)
                {
                    _model.CurrentApp = (Guid)_cbApplication.SelectedValue;
                    Reload();
                }
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (_model != null)
            {
                if (_cbApplication.SelectedValue != null)
                {
                    // Refresh keeps the application chosen in the list; only with nothing selected
                    // does it fall back to the active application.
                    _model.CurrentApp = (Guid)_cbApplication.SelectedValue;
                }
                else
                {
                    _model.CurrentApp = Common.Utilities.ActiveApp;
                }

                Reload();
            }
        }

        private void _btnSaveToCSV_Click(object sender, EventArgs e)
        {
            if (_model != null)
            {
                _model.WriteToCSV();
            }
        }
    }
}
