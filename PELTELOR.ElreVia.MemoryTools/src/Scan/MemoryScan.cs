/*
 * Windows Forms view for the memory scan. It fills drop-downs for value type, alignment and memory
 * area, passes every edit to a MemoryScanPresenter, and shows the hits the presenter reports. The
 * private wrapper classes give each drop-down entry its display text and keep the raw value that
 * the handlers pass on. The first entry of the type list and of the alignment list is always an
 * automatic entry, and the presenter refreshes its value through SetNaturalType and
 * SetNaturalAlignment. Results arrive as ClearResults, then one AddResult per hit, then
 * FinishResults; only AddResult rows carry a ScannedPosition, so only they open a memory view on
 * double-click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.MemoryTools.Scan
{
    /// <summary>
    /// UI Control for scanning memory
    /// </summary>
    [AssociatedOnlineHelpTopic("ELREVIA.chm::/_cds_cmd_memory_scan.htm")]
    public partial class MemoryScan : UserControl, IMemoryScanView
    {
        #region inner classes
        /// <summary>
        /// Wrapper for alignment
        /// </summary>
        private class Alignment
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="value">Alignment</param>
            public Alignment(int value)
            {
                Value = value;
            }

            /// <summary>
            /// Alignment
            /// </summary>
            public int Value { get; }

            /// <inheritdoc />
            public override string ToString()
            {
                return Value.ToString();
            }
        }

        /// <summary>
        /// Wrapper for "Use natural alignment"
        /// </summary>
        private class AutomaticAlignment : Alignment
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="value">Alignment</param>
            public AutomaticAlignment(int value)
                : base(value)
            {
            }

            /// <inheritdoc />
            public override string ToString()
            {
                // The automatic entry puts the current natural alignment into a localized format
                // string, while a fixed entry shows only its number.
                return string.Format(Strings.NaturalAlignmentName, base.ToString());
            }
        }

        /// <summary>
        /// Wrapper for type
        /// </summary>
        private class Type
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="typeClass">Type</param>
            public Type(TypeClass? typeClass)
            {
                TypeClass = typeClass;
            }

            /// <summary>
            /// Type class, maybe unknown
            /// </summary>
            public TypeClass? TypeClass { get; }

            /// <inheritdoc />
            public override string ToString()
            {
                // A null type class shows as three question marks. The automatic type entry holds
                // null until the presenter reports a natural type.
                if (TypeClass != null)
                {
                    // Fixed entries show the enum member name in upper case.
                    return TypeClass.Value.ToString().ToUpperInvariant();
                }

                return "???";
            }
        }

        /// <summary>
        /// Wrapper for "Use natural type"
        /// </summary>
        private class AutomaticType : Type
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="typeClass">Type</param>
            public AutomaticType(TypeClass? typeClass)
                : base(typeClass)
            {
            }

            /// <inheritdoc />
            public override string ToString()
            {
                // Until a natural type is known, this shows the automatic format with "???" filled
                // in.
                return string.Format(Strings.AutomaticTypeName, base.ToString());
            }
        }

        /// <summary>
        /// Wrapper for areas
        /// </summary>
        private class Area
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="areaId">Area ID</param>
            public Area(int areaId)
            {
                AreaId = areaId;
            }

            /// <summary>
            /// Area ID (-1 to match any)
            /// </summary>
            public int AreaId { get; }

            /// <inheritdoc />
            public override string ToString()
            {
                // -1 is the "all memory" entry that SetAvailableAreas always puts first.
                if (AreaId < 0)
                {
                    return Strings.Area_AllMemory;
                }

                return string.Format(Strings.Area_Id, AreaId);
            }

            /// <summary>
            /// Match <paramref name="area"/>
            /// </summary>
            /// <param name="area">Area</param>
            /// <returns>True if <paramref name="area"/> matches</returns>
            public bool Matches(IArea area)
            {
                // Any negative ID matches every area; otherwise the area's Index must equal the ID
                // exactly.
                return AreaId < 0 || area.Index == AreaId;
            }
        }
        #endregion

        #region IView implementation
        /// <inheritdoc />
        public Control Control => this;

        /// <inheritdoc />
        public Control[] Panes => null;

        /// <inheritdoc />
        public string Caption => Strings.MemoryScanCaption;

        /// <inheritdoc />
        public string Description => Strings.MemoryScanDescription;

        /// <inheritdoc />
        public Icon SmallIcon => null;

        /// <inheritdoc />
        public Icon LargeIcon => SmallIcon;

        /// <inheritdoc />
        public DockingPosition DefaultDockingPosition => DockingPosition.Document;

        /// <inheritdoc />
        public DockingPosition PossibleDockingPositions => DockingPosition.Document;

        /// <inheritdoc />
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // The view reports no standard command as available, and ExecuteStandardCommand throws
            // for every GUID.
            return false;
        }

        /// <inheritdoc />
        public void ExecuteStandardCommand(Guid commandGuid)
        {
            throw new NotSupportedException($"Standard command: {commandGuid} is not supported.");
        }
        #endregion

        /// <summary>
        /// Presenter
        /// </summary>
        private MemoryScanPresenter Presenter { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public MemoryScan()
        {
            // The controls are created first, so the combo boxes and the result list exist before
            // the presenter is given this view and initialized.
            InitializeComponent();

            Presenter = new MemoryScanPresenter(this);
            Presenter.Initialize();
        }

        /// <inheritdoc />
        public void SetEnabled(bool enabled)
        {
            // Disabling the user control also disables every child control, so the whole scan form
            // is locked at once.
            this.Enabled = enabled;
        }

        /// <inheritdoc />
        public void SetAvailableAreas(IEnumerable<int> ids)
        {
            // Rebuilding the list starts with the "all memory" entry (-1) and selects it. So after
            // every refresh the selection reverts to all memory, and the change handler passes -1
            // to the presenter.
            CmbArea.Items.Clear();
            CmbArea.Items.Add(new Area(-1));

            foreach (var id in ids)
            {
                CmbArea.Items.Add(new Area(id));
            }

            CmbArea.SelectedIndex = 0;
        }

        /// <summary>
        /// Notification about value change
        /// </summary>
        private void TxtValue_TextChanged(object sender, EventArgs e)
        {
            var textBox = (TextBox) sender;

            // Every text change is passed on as raw text, including an empty box, and the
            // presenter does the parsing.
            Presenter.SetValue(textBox.Text);
        }

        /// <summary>
        /// Notification about type change
        /// </summary>
        private void CmbValueType_SelectedIndexChanged(object sender, EventArgs e)
        {
            var comboBox = (ComboBox) sender;

            // The list holds only Type wrappers, so the cast holds. The automatic entry passes its
            // current type class, which may be null.
            Presenter.SetType(((Type) comboBox.SelectedItem).TypeClass);
        }

        /// <summary>
        /// Notification about new automatic alignment
        /// </summary>
        /// <param name="alignment">New automatic alignment</param>
        public void SetNaturalAlignment(int alignment)
        {
            // The automatic entry is replaced, not changed, because Alignment.Value is read-only.
            // Replacing the item also refreshes its shown text. The presenter is told only when
            // this entry is the selected one, so a fixed alignment the user picked stays in
            // effect.
            for (var i = 0; i < CmbAlignment.Items.Count; i++)
            {
                if (CmbAlignment.Items[i] is AutomaticAlignment)
                {
                    CmbAlignment.Items[i] = new AutomaticAlignment(alignment);

                    if (i == CmbAlignment.SelectedIndex)
                    {
                        Presenter.SetAlignment(alignment);
                    }
                }
            }
        }

        /// <summary>
        /// Notification about new automatic type
        /// </summary>
        /// <param name="type">New automatic type</param>
        public void SetNaturalType(TypeClass? type)
        {
            // Example: with the automatic entry selected, a newly reported natural type becomes
            // the presenter's type at once. With a fixed type selected, only the automatic entry's
            // label changes.
            for (var i = 0; i < CmbValueType.Items.Count; i++)
            {
                if (CmbValueType.Items[i] is AutomaticType)
                {
                    CmbValueType.Items[i] = new AutomaticType(type);

                    if (i == CmbValueType.SelectedIndex)
                    {
                        Presenter.SetType(type);
                    }
                }
            }
        }

        /// <summary>
        /// Get control for <paramref name="element"/>
        /// </summary>
        /// <param name="element">Element</param>
        /// <returns>Control</returns>
        private Control GetControl(MemoryScanViewElement element)
        {
            switch (element)
            {
                case MemoryScanViewElement.Value:
                    return TxtValue;
                case MemoryScanViewElement.Type:
                    return CmbValueType;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Set error for <paramref name="element"/>
        /// </summary>
        /// <param name="element">Element</param>
        /// <param name="error">Error</param>
        public void SetError(MemoryScanViewElement element, string error)
        {
            ErrorProvider.SetError(GetControl(element), error);
        }

        /// <inheritdoc />
        public void ClearResults()
        {
            LstResults.Items.Clear();
        }

        /// <inheritdoc />
        public void AddResult(ScannedPosition position, string displayString)
        {
            // The hit's position is kept in the item's Tag, and the double-click handler reads it
            // back to navigate.
            LstResults.Items.Add(displayString).Tag = position;
        }

        /// <inheritdoc />
        public void FinishResults(string displayString)
        {
            // This closing row has no Tag, so double-clicking it does nothing.
            LstResults.Items.Add(displayString);
        }

        /// <summary>
        /// Notification about scan request
        /// </summary>
        private void BtnScan_Click(object sender, EventArgs e)
        {
            // The button stays disabled for as long as RunScan runs. The finally block enables it
            // again even if the scan throws.
            BtnScan.Enabled = false;

            try
            {
                Presenter.RunScan();
            }
            finally
            {
                BtnScan.Enabled = true;
            }
        }

        /// <summary>
        /// Notification about navigation request
        /// </summary>
        private void LstResult_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var listView = (ListView) sender;
            // The hit test uses the mouse point, so a double-click on empty list space gives null
            // and is ignored.
            var selected = listView.GetItemAt(e.X, e.Y);

            if (selected != null)
            {
                // The Tag is null on the row added by FinishResults, and this check skips it.
                var position = (ScannedPosition) selected.Tag;

                if (position != null)
                {
                    Presenter.GotoMemoryPosition(position);
                }
            }
        }

        /// <summary>
        /// Notification about new alignment
        /// </summary>
        private void CmbAlignment_SelectedIndexChanged(object sender, EventArgs e)
        {
            var comboBox = (ComboBox) sender;

            // Both wrapper kinds pass their Value. The automatic entry passes the natural
            // alignment it holds now, which is 1 until SetNaturalAlignment replaces it.
            Presenter.SetAlignment(((Alignment) comboBox.SelectedItem).Value);
        }

        /// <summary>
        /// Notification about new area
        /// </summary>
        private void CmbArea_SelectedIndexChanged(object sender, EventArgs e)
        {
            var comboBox = (ComboBox) sender;

            // Passes -1 for "all memory", otherwise the area ID shown in the entry.
            Presenter.SetArea(((Area) comboBox.SelectedItem).AreaId);
        }

        /// <inheritdoc />
        public void SetAvailableAlignment(IEnumerable<int> alignments)
        {
            // The automatic entry starts at alignment 1 and is selected, so the presenter receives
            // 1 until a natural alignment is reported.
            CmbAlignment.Items.Clear();
            CmbAlignment.Items.Add(new AutomaticAlignment(1));
            // Fixed alignments follow in the order the presenter gave them.
            CmbAlignment.Items.AddRange(alignments.Select(a => new Alignment(a)).ToArray());
            CmbAlignment.SelectedIndex = 0;
        }

        /// <inheritdoc />
        public void SetAvailableTypes(IEnumerable<TypeClass> types)
        {
            // The automatic type starts with no type class and is selected, so the presenter first
            // receives null as the type.
            CmbValueType.Items.Clear();
            CmbValueType.Items.Add(new AutomaticType(null));
            CmbValueType.Items.AddRange(types.Select(a => new Type(a)).ToArray());
            CmbValueType.SelectedIndex = 0;
        }
    }
}
