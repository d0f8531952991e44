/*
 * Shows a hexadecimal dump of target memory for a chosen application, area and offset, and lets
 * the user page through it, edit single nibbles, save it and download changes. All memory state
 * lives in a MemoryViewModel created in OnLoad. The view reads the area, offset and column boxes,
 * calls the model's Load, and UpdateMemoryView then asks the model for the formatted text plus the
 * changed-byte and segment positions it colours. Environment events (project switch, object added,
 * removed or renamed, application state) go to the model first, then Reload rebinds the combo
 * boxes. LoadData calls made before OnLoad are stored and replayed once the model exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.MemoryTools.Common;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MemoryTools.View
{
	[AssociatedOnlineHelpTopicAttribute("ELREVIA.chm::/_cds_cmd_memory.htm")]
	public class MemoryView : UserControl, IView, ICloseViewOnClose
	{
		/// <summary>
		/// Created in OnLoad and null before that, which is why several handlers return early on
		/// null and LoadData defers its request.
		/// </summary>
		private MemoryViewModel _model = null;
		/// <summary>
		/// Set while UpdateMemoryView replaces the text, so the TextChanged raised by that
		/// replacement does not re-enter UpdateMemoryView.
		/// </summary>
		private bool _updatingMemoryView = false;
		/// <summary>
		/// Subscribed after each successful load and kept so the next load or Dispose can remove
		/// exactly this delegate instead of stacking subscriptions.
		/// </summary>
		private Core.Online.CurrentPositionChangedEventHandler _currentPositionChangedEventHandler = null;

		private ContextMenuStrip _contextMenuStripOnText;
		private ToolStripMenuItem _itemGotoAddress;
		private ToolStripMenuItem _itemCopyAddress;
		/// <summary>
		/// The goto and copy items sit at the front of the menu; RemoveContextMenuExtensions
		/// deletes everything after this count.
		/// </summary>
		private const int COUNT_HARDCODED_MENUITEMS = 2;
		private System.Collections.Generic.List<ExtensionToolStripMenuItem> _lstExtensionToolStripMenuItems;
		/// <summary>
		/// Pointer address found under the mouse when the menu opened, used by the goto item; null
		/// when none was found.
		/// </summary>
		private string _stLastAddressForContextMenu;

		/// <summary>
		/// Area and offset from a LoadData call made before the model existed; OnLoad replays them
		/// and clears both.
		/// </summary>
		private int? _areaToLoad;
		private ulong? _offsetToLoad;

		/// <summary>
		/// Typed into the offset box, these switch GlobalState.hideHiddenSymbols (see
		/// CheckDebugMode) instead of being read as an address.
		/// </summary>
		private const string enableDebugMode = "#debug";
		private const string disableDebugMode = "#reset";

		/// <summary>
		/// Address string the model returned for the character last clicked; it drives the copy
		/// item and the extension lookup.
		/// </summary>
		private string _stLastAddressForCaretPosition;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox _cbArea;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button _btnReadMemory;
		private System.Windows.Forms.Label _lbAddress;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox _cbColumns;
		private System.Windows.Forms.ComboBox _cbOffset;
		private System.Windows.Forms.Button _btnGetVariableAddress;
		private System.Windows.Forms.ToolTip _tooltip;
		private System.Windows.Forms.Button _btnPrevious;
		private System.Windows.Forms.Button _btnNext;
		private System.Windows.Forms.Button _btnDownloadChanges;
		private System.Windows.Forms.RichTextBox _txtMemory;
		private System.Windows.Forms.Button _btnSave;
		private System.Windows.Forms.ComboBox _cbApplication;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ErrorProvider _errorProvider;

		/// <summary>
		/// These keys pass straight to the text box in KeyDown, so caret movement works even when
		/// editing is blocked or nothing is loaded.
		/// </summary>
		private readonly Keys[] NAVIGATION_KEYS = new Keys[] {
			Keys.Down,
			Keys.Up,
			Keys.Left,
			Keys.Right,
			Keys.End,
			Keys.Home,
			Keys.Next,
			Keys.Prior };

		public MemoryView()
		{
			InitializeComponent();

			// The two fixed items are added first so they hold the front positions that
			// COUNT_HARDCODED_MENUITEMS relies on.
			_itemGotoAddress = new ToolStripMenuItem(Strings.ContextMenuGotoAddress);
			_itemGotoAddress.Click += new EventHandler(_itemGotoAddress_Click);
			_itemGotoAddress.Image = Bitmap.FromHicon(Icons.Goto.Handle);

			_itemCopyAddress = new ToolStripMenuItem(Strings.ContextMenuCopyAddress);
			_itemCopyAddress.Click += new EventHandler(_itemCopyAddress_Click);
			_itemCopyAddress.Image = Bitmap.FromHicon(Icons.Copy.Handle);

			_contextMenuStripOnText = new ContextMenuStrip();
			_contextMenuStripOnText.Items.Add(_itemGotoAddress);
			_contextMenuStripOnText.Items.Add(_itemCopyAddress);
			_contextMenuStripOnText.Opened += new EventHandler(_contextMenuStripOnText_Opened);
			_txtMemory.ContextMenuStrip = _contextMenuStripOnText;

			// Drop handlers go on both the control and the text box, because the text box receives
			// drops made over it.
			this.DragDrop += new DragEventHandler(MemoryView_OnDragDrop);
			this.DragEnter += new DragEventHandler(MemoryView_OnDragEnter);
			_txtMemory.DragDrop += new DragEventHandler(MemoryView_OnDragDrop);
			_txtMemory.DragEnter += new DragEventHandler(MemoryView_OnDragEnter);
		}

		private void RemoveContextMenuExtensions()
		{
			// Removes from the end until only the fixed items remain; with 5 items and 2 fixed
			// ones, three removals happen.
			while (_contextMenuStripOnText.Items.Count > COUNT_HARDCODED_MENUITEMS)
				_contextMenuStripOnText.Items.RemoveAt(_contextMenuStripOnText.Items.Count - 1);
		}

		/// <summary>
		/// Returns before touching the menu when there are no providers or the compile context is
		/// not an ILMCompiledApplicationSet, so items from an earlier opening stay in place then.
		/// </summary>
		private void AddContextMenuExtensions()
		{
			if (APEnvironment.AddressContextMenuExtensionProviders == null)
				return;

			ILMCompiledApplicationSet compileContext = _model.CompileContext as ILMCompiledApplicationSet;
			if (compileContext == null)
				return;

			ulong absoluteAddress;
			bool isAbsolute = this.IsAddressAtCaretPositionAbsolute(out absoluteAddress);

			int areaIndex;
			ulong offset;
			bool isAreaOffset = this.IsAddressAtCaretPositionAreaOffset(out areaIndex, out offset);

			RemoveContextMenuExtensions();
			_lstExtensionToolStripMenuItems = new System.Collections.Generic.List<ExtensionToolStripMenuItem>();

			foreach (IAddressContextMenuExtensionProvider extensionProvider in APEnvironment.AddressContextMenuExtensionProviders)
			{
				System.Collections.Generic.IEnumerable<IAddressContextMenuExtension> extensions = null;

				// An absolute caret address goes to the absolute lookup together with the pointer
				// size, an area address goes to the area lookup, and otherwise this provider
				// contributes nothing.
				if (isAbsolute)
					extensions = extensionProvider.GetExtensionsForAbsoluteAddress(compileContext, absoluteAddress, _model.PointerSize);
				else if (isAreaOffset)
					extensions = extensionProvider.GetExtensionsForAddress(compileContext, areaIndex, offset);

				if (extensions != null && extensions.Any())
				{
					_contextMenuStripOnText.Items.Add(new ToolStripSeparator()); // add separator before each set of extensions

					foreach (IAddressContextMenuExtension contextMenuExtension in extensions)
					{
						ExtensionToolStripMenuItem menuItem = new ExtensionToolStripMenuItem(contextMenuExtension);
						_contextMenuStripOnText.Items.Add(menuItem);
						menuItem.Click += new EventHandler(ExtensionContextMenuItem_Click);
						_lstExtensionToolStripMenuItems.Add(menuItem);
					}
				}
			}
		}

		/// <summary>
		/// Looks up the address under the mouse. If the exact point has none, it probes 7 pixels
		/// left and right and accepts only when both sides give the same address, for example when
		/// the pointer sits in the gap between two characters of one pointer value.
		/// </summary>
		private bool GetAddressForContextMenu(object menu, out string address)
		{
			address = null;

			bool ret = false;
			ContextMenuStrip menuStrip = menu as ContextMenuStrip;
			if (menuStrip != null)
			{
				// Cursor.Position is in screen coordinates; GetCharIndexFromPosition needs
				// text-box client coordinates.
				Point mousePositionInClientCoordinates = menuStrip.SourceControl.PointToClient(Cursor.Position);

				// first try to get the exact address
				ret = GetAddressOfPointForContextMenu(mousePositionInClientCoordinates, out address);

				if (!ret)
				{
					// try to get an address from the surrounding points
					Point posLeft = new Point(mousePositionInClientCoordinates.X - 7, mousePositionInClientCoordinates.Y);
					Point posRight = new Point(mousePositionInClientCoordinates.X + 7, mousePositionInClientCoordinates.Y);

					string adrLeft = null;
					string adrRight = null;
					if (GetAddressOfPointForContextMenu(posLeft, out adrLeft)
						&& GetAddressOfPointForContextMenu(posRight, out adrRight)
						&& adrLeft == adrRight)
					{
						ret = true;
						address = adrLeft;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Maps a client point to a character index and then to the model's segment; it succeeds
		/// only when that segment yields a pointer address.
		/// </summary>
		private bool GetAddressOfPointForContextMenu(Point pos, out string stAddress)
		{
			stAddress = null;
			int charIndex = _txtMemory.GetCharIndexFromPosition(pos);

			string stAddressAtPosition;
			SegmentInfo info = _model.GetSegmentAtPosition(charIndex, out stAddressAtPosition);

			return (info != null
					&& _model.GetPointerAddressFromSegment(info, out stAddress));
		}

		/// <summary>
		/// Runs on every opening, so the enabled states and extension items follow the current
		/// state: goto uses the mouse position at opening, while copy uses the address of the last
		/// click.
		/// </summary>
		private void _contextMenuStripOnText_Opened(object sender, EventArgs e)
		{
			// update text that contains the address under the cursor position
			_itemGotoAddress.Enabled = GetAddressForContextMenu(sender, out _stLastAddressForContextMenu);
			_itemCopyAddress.Enabled = !String.IsNullOrEmpty(_stLastAddressForCaretPosition);

			// update context menu extensions
			this.AddContextMenuExtensions();
			if (_lstExtensionToolStripMenuItems != null)
				foreach (ExtensionToolStripMenuItem menuItem in _lstExtensionToolStripMenuItems)
					menuItem.Enabled = menuItem.ContextMenuExtension.IsEnabled;
		}

		private void _itemGotoAddress_Click(object sender, EventArgs e)
		{
			if (_stLastAddressForContextMenu != null)
			{
				// set absolut address
				_cbArea.SelectedIndex = 0;

				// Parsing and loading happen in the read button's click handler, which reads this
				// text back.
				_cbOffset.Text = _stLastAddressForContextMenu;
				// load memory with new address
				_btnReadMemory.PerformClick();
			}
		}

		private void _itemCopyAddress_Click(object sender, EventArgs e)
		{
			// For example, 0x00001A2B is copied as 16#00001A2B; nothing is copied when no address
			// was clicked.
			if (!String.IsNullOrEmpty(_stLastAddressForCaretPosition))
			{
				// replace 0x with 16#
				PutTextIntoClipboard(_stLastAddressForCaretPosition.Replace("0x", "16#"));
			}
		}

		/// <summary>
		/// Check if address at the current caret position is an absolute address.
		/// </summary>
		private bool IsAddressAtCaretPositionAbsolute(out ulong absoluteAddress)
		{
			// After the 0x prefix is dropped the rest is parsed as hex, so "0x1000" gives 4096;
			// the return value depends only on whether the model shows the absolute area.
			if (!String.IsNullOrEmpty(_stLastAddressForCaretPosition) && _stLastAddressForCaretPosition.StartsWith("0x"))
			{
				ulong.TryParse(_stLastAddressForCaretPosition.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out absoluteAddress);
				return _model.AreaIndex == MemoryViewModel.ABSOLUTE_ADDRESS_VALUE;
			}
			absoluteAddress = 0;
			return false;
		}

		/// <summary>
		/// Check if address at the current caret position is a PLC address with area and offset
		/// </summary>
		private bool IsAddressAtCaretPositionAreaOffset(out int areaIndex, out ulong offset)
		{
			// Converts the caret's absolute address into an offset within the shown area. The
			// option is looked up at AreaIndex + 1 because position 0 of Areas is the absolute
			// option.
			if (!String.IsNullOrEmpty(_stLastAddressForCaretPosition) && _stLastAddressForCaretPosition.StartsWith("0x"))
			{
				ulong caretAddress;
				ulong.TryParse(_stLastAddressForCaretPosition.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out caretAddress);

				areaIndex = -1;
				if (_model.AreaIndex != MemoryViewModel.ABSOLUTE_ADDRESS_VALUE)
				{
					int areaOptionIndex = _model.AreaIndex + 1;
					if (areaOptionIndex < _model.Areas.Count)
					{
						areaIndex = _model.Areas[areaOptionIndex].AreaIndex;
						// offset relative to start of area
						offset = caretAddress - this._model.StartAddress;
						// add the memory view offset
						offset += (ulong)_model.Offset;
						return true;
					}
				}
			}

			areaIndex = -1;
			offset = 0;
			return false;
		}

		private void ExtensionContextMenuItem_Click(object sender, EventArgs e)
		{
			var item = sender as ExtensionToolStripMenuItem;
			// Clicks from any sender that is not an extension item are ignored.
			item?.ContextMenuExtension.Process();
		}

		/// <summary>
		/// Tries up to five times, because SetDataObject throws ExternalException while another
		/// process holds the clipboard. After a failure it stops if the clipboard already holds the
		/// same text, and otherwise waits 100 ms; after five failures it gives up without
		/// reporting.
		/// </summary>
		private void PutTextIntoClipboard(string stText)
		{
			for (int i=0; i<5; i++)
			{
				try
				{
					Clipboard.SetDataObject(stText, true);
				}
				catch (ExternalException)
				{
					try
					{
						// try to verify if the clipboard could have been copied by another program
						// copying to the clipboard succeeded
						IDataObject ido = Clipboard.GetDataObject();
						if (ido != null && ido.GetDataPresent(DataFormats.StringFormat))
							if ((ido.GetData(DataFormats.StringFormat) as string) == stText)
								break;
					}
					catch
					{
						// ignore error
					}

					// wait a moment
					Thread.Sleep(100);
					continue;
				}

				// Reached only when SetDataObject did not throw.
				break;
			}
		}

		public void ScrollToTop()
		{
			// Moves the caret to the first character with an empty selection and scrolls it into
			// view.
			_txtMemory.SelectionStart = 0;
			_txtMemory.SelectionLength = 0;
			_txtMemory.ScrollToCaret();
		}

		public void LoadData(int areaIndex, ulong offsetOrPointer)
		{
			// Before OnLoad there is no model, so the request is stored; only the last such call
			// is kept.
			if (_model == null)
			{
				_areaToLoad = areaIndex;
				_offsetToLoad = offsetOrPointer;
				return;
			}

			PerformLoad(areaIndex, offsetOrPointer);
		}

		#region Overrides

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Enter anywhere in the view acts like the read button, so typing an address and
			// pressing Enter loads it.
			if (keyData == Keys.Return)
			{
				_btnReadMemory.PerformClick();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Does nothing when the view is unavailable, and the request is then dropped. An area
		/// index with no option leaves the current selection; the loop does not break, so the last
		/// matching option wins. The offset is formatted for the pointer size and parsed back by
		/// the read button.
		/// </summary>
		private void PerformLoad(int areaIndex, ulong offsetOrPointer)
		{
			if (_model == null || !_model.MemoryViewAvailable)
				return;

			// switch memory view to given area
			if (areaIndex == MemoryViewModel.ABSOLUTE_ADDRESS_VALUE)
				_cbArea.SelectedIndex = 0;
			else
			{
				for (int i = 1; i < _model.Areas.Count; ++i)
				{
					if (_model.Areas[i].AreaIndex == areaIndex)
						_cbArea.SelectedIndex = i;
				}
			}

			// set new address. offset or pointer depending on target settings
			string addressFormat = Common.Utilities.GetAddressFormat(_model.PointerSize);
			_cbOffset.Text = String.Format(addressFormat, offsetOrPointer);

			// load memory and show
			_btnReadMemory.PerformClick();
		}

		/// <summary>
		/// Order matters: the model first, then Reload binds the lists and draws, then events are
		/// registered, and only then the deferred load, which needs the bound area list.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			_model = new MemoryViewModel();

			// Set font
			_txtMemory.Font = new Font(FontFamily.GenericMonospace, _txtMemory.Font.Size);

			Reload(true);

			RegisterEvents();

			// perform delayed load
			if (_areaToLoad != null && _offsetToLoad != null)
			{
				PerformLoad((int)_areaToLoad, (ulong)_offsetToLoad);

				_areaToLoad = null;
				_offsetToLoad = null;
			}
		}

		private void RegisterEvents()
		{
			// Removing first means a second call cannot subscribe twice; removing a delegate that
			// was never added has no effect.
			DeRegisterEvents();

			APEnvironment.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(PrimaryProjectSwitched);
			APEnvironment.ObjectMgr.ObjectAdded += new ObjectEventHandler(ObjectAdded);
			APEnvironment.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(ObjectRemoved);
			APEnvironment.ObjectMgr.ObjectRenamed += new ObjectRenamedEventHandler(ObjectRenamed);
			APEnvironment.OnlineMgr.ApplicationStateChanged += new Core.Online.ApplicationStateChangedEventHandler(ApplicationStateChanged);

			// Hooks ActiveApplicationChanged on the project that is primary at the time of this
			// call, if there is one.
			if (APEnvironment.Engine.Projects.PrimaryProject != null)
				APEnvironment.Engine.Projects.PrimaryProject.ActiveApplicationChanged += new ProjectChangedEventHandler(ActiveApplicationChanged);
		}

		private void DeRegisterEvents()
		{
			APEnvironment.Engine.Projects.PrimaryProjectSwitched -= new PrimaryProjectSwitchedEventHandler(PrimaryProjectSwitched);
			APEnvironment.ObjectMgr.ObjectAdded -= new ObjectEventHandler(ObjectAdded);
			APEnvironment.ObjectMgr.ObjectRemoved -= new ObjectRemovedEventHandler(ObjectRemoved);
			APEnvironment.ObjectMgr.ObjectRenamed -= new ObjectRenamedEventHandler(ObjectRenamed);
			APEnvironment.OnlineMgr.ApplicationStateChanged -= new Core.Online.ApplicationStateChangedEventHandler(ApplicationStateChanged);

			if (APEnvironment.Engine.Projects.PrimaryProject != null)
				APEnvironment.Engine.Projects.PrimaryProject.ActiveApplicationChanged -= new ProjectChangedEventHandler(ActiveApplicationChanged);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			// While WinForms recreates the handle, the control lives on, so the subscriptions must
			// stay.
			if (!RecreatingHandle)
				DeRegisterEvents();
			base.OnHandleDestroyed(e);
		}

		#endregion

		/// <summary>
		/// Paging and saving need loaded memory; download also needs write permission and pending
		/// changes. The application box depends only on there being applications, so another one
		/// can be chosen while memory is unavailable.
		/// </summary>
		private void UpdateButtonStates()
		{
			bool memoryViewAvailable = _model.MemoryViewAvailable;

			_btnPrevious.Enabled = _btnNext.Enabled = memoryViewAvailable && _model.MemoryLoaded;
			_btnDownloadChanges.Enabled = memoryViewAvailable && _model.MemoryViewCanWrite && _model.Changed;
			_btnSave.Enabled = memoryViewAvailable && _model.MemoryLoaded;

			_btnReadMemory.Enabled = memoryViewAvailable;
			_btnGetVariableAddress.Enabled = memoryViewAvailable;
			_cbArea.Enabled = memoryViewAvailable;
			_cbOffset.Enabled = memoryViewAvailable;
			_cbColumns.Enabled = memoryViewAvailable;

			_txtMemory.Enabled = memoryViewAvailable;

			bool hasApplications = _model.Applications != null && _model.Applications.Count > 0;
			_cbApplication.Enabled = hasApplications;
		}

		private void Reload(bool updateMemoryView)
		{
			_cbColumns.BeginUpdate();
			{
				// Setting the data source to null first forces a rebind even when the model
				// returns the same list object.
				_cbColumns.DataSource = null;
				_cbColumns.DataSource = _model.Columns;
				_cbColumns.DisplayMember = "Name";
				_cbColumns.ValueMember = "Value";
				_cbColumns.SelectedValue = OptionsHelper.SelectedNumberOfColumns;
			}
			_cbColumns.EndUpdate();

			_cbArea.BeginUpdate();
			{
				_cbArea.DataSource = null;
				_cbArea.DataSource = _model.Areas;
				_cbArea.DisplayMember = "Name";
				_cbArea.ValueMember = "Value";
				_cbArea.SelectedValue = _model.SelectedAreaValue;
			}
			_cbArea.EndUpdate();

			_cbApplication.BeginUpdate();
			{
				// The handler is detached while rebinding because it calls Reload itself and would
				// otherwise recurse.
				_cbApplication.SelectedIndexChanged -= _cbApplication_SelectedIndexChanged;
				_cbApplication.DataSource = null;
				_cbApplication.DataSource = _model.Applications;
				_cbApplication.DisplayMember = "Name";
				_cbApplication.ValueMember = "Value";
				_cbApplication.SelectedValue = _model.SelectedApplication;
				_cbApplication.SelectedIndexChanged += _cbApplication_SelectedIndexChanged;
			}
			_cbApplication.EndUpdate();

			UpdateAddressDataSource();

			// A false argument rebinds only and refreshes the button states without redrawing the
			// text.
			if (updateMemoryView)
				UpdateMemoryView();
			else
				UpdateButtonStates();
		}

		/// <summary>
		/// Clears errors and drops the previous position subscription, then loads. On success it
		/// optionally records the offset text as a recent address and subscribes so the view
		/// reloads whenever the online position changes. On bad text or a failed load it marks the
		/// offset box and returns without redrawing or resubscribing; with no area selected it only
		/// redraws.
		/// </summary>
		private void LoadAndUpdateMemory(bool addToAddressList)
		{
			_errorProvider.Clear();

			// deregister old address changed notification
			if (_currentPositionChangedEventHandler != null)
			{
				APEnvironment.OnlineMgr.CurrentPositionChanged -= _currentPositionChangedEventHandler;
				_currentPositionChangedEventHandler = null;
			}

			// get Area
			int? areaIndex = TryGetAreaIndex();
			if (areaIndex != null)
			{
				// read offset; ConvertToUInt fails on incorrect input
				ulong offset;

				if (Common.Utilities.ConvertToUInt(_cbOffset.Text, _model.PointerSize, out offset))
				{
					// The read button is disabled while the synchronous load runs.
					_btnReadMemory.Enabled = false;

					_model.Load((int)areaIndex, offset);

					_btnReadMemory.Enabled = true;

					// add to address list
					if (_model.MemoryLoaded)
					{
						if (addToAddressList)
						{
							_model.AddToAddressList((int)areaIndex, _cbOffset.Text);
						}

						UpdateAddressDataSource();
					}
					else
					{
						_errorProvider.SetError(_cbOffset, string.Format(Strings.ErrInvalidAddressForArea, _cbOffset.Text, _cbArea.Text));
						return;
					}

					_currentPositionChangedEventHandler = new PELTELOR.ElreVia.Core.Online.CurrentPositionChangedEventHandler(OnCurrentPositionChanged);
					APEnvironment.OnlineMgr.CurrentPositionChanged += _currentPositionChangedEventHandler;
				}
				else
				{
					_errorProvider.SetError(_cbOffset, string.Format(Strings.ErrInvalidAddress, _cbOffset.Text, _cbArea.Text));
					return;
				}
			}

			UpdateMemoryView();
		}

		private int? TryGetAreaIndex()
		{
			int? areaIndex = null;
			// SelectedValue is not an int while nothing is selected, and the result is then null.
			if (_cbArea.SelectedValue is int)
				areaIndex = (int)_cbArea.SelectedValue;
			return areaIndex;
		}

		private int GetNumColumns()
		{
			int columns = MemoryViewModel.AUTO_COLUMNS_VALUE;
			if (_cbColumns.SelectedValue is int)
				columns = (int)_cbColumns.SelectedValue;

			// The auto setting is resolved by the model from the text box's font and client width.
			if (columns == MemoryViewModel.AUTO_COLUMNS_VALUE)
				columns = _model.CalcNumAutoColumns(_txtMemory.Font, _txtMemory.ClientSize.Width);
			return columns;
		}

		private Color GetSegmentColor(SegmentInfo info)
		{
			Color color;

			// A suspicious mark overrides the type colour; an unknown type throws, which
			// UpdateMemoryView catches and reports.
			if (info.IsSuspicious)
				color = Color.DarkOrange;
			else
			{
				switch (info.SegmentType)
				{
				case SegmentType.Data:
					color = Color.LightGreen;
					break;
				case SegmentType.Code:
					color = Color.LightSkyBlue;
					break;
				default:
					throw new ArgumentException(String.Format("Unknown segment type {0}", info.SegmentType));
				}
			}

			return color;
		}

		public void MarkSuspiciousSegment(ulong offset, ulong size)
		{
			// Marks the range in the model and redraws so it shows in orange.
			_model.MarkSuspiciousSegment(offset, size);
			this.UpdateMemoryView();
		}

		private void UpdateMemoryView()
		{
			try
			{
				// this can also be called, when no app is selected!
				if (_model == null || _updatingMemoryView)
					return;

				if (_txtMemory.IsDisposed)
					return;

				// The caret position is saved so editing continues at the same character after the
				// text is replaced.
				bool wasEmpty = (_txtMemory.TextLength == 0);
				int saveStart = _txtMemory.SelectionStart;
				_txtMemory.Enabled = false;

				int columns = GetNumColumns();

				// Set before the Text assignment, whose TextChanged would otherwise call this
				// method again.
				_updatingMemoryView = true;

				IList<int> changedIndices;
				IList<Tuple<int, SegmentInfo>> changedSegments;
				_txtMemory.Text = _model.FormatMemoryView(columns, out changedIndices, out changedSegments);

				if (wasEmpty && _txtMemory.TextLength > 0)
				{
					// HACK necessary because scrollbar width cannot be determined at this point, scrollbar is only visible, if there is more text than currently visible
					int newColumns = GetNumColumns();
					if (columns != newColumns)
					{
						// text area got smaller because scrollbar appeared, need to relayout
						// this can only happen once, because we will end up with less columns (either we had automatic setting, then we can only get smaller or the setting was smaller than automatic setting and therefore not smaller)
						_txtMemory.Text = _model.FormatMemoryView(newColumns, out changedIndices, out changedSegments);
					}
				}

				_txtMemory.SelectAll(); // a text equal to the last one keeps its colours: clear them
				_txtMemory.SelectionColor = _txtMemory.ForeColor;
				_txtMemory.SelectionBackColor = _txtMemory.BackColor;

				foreach (int index in changedIndices)
				{
					// Each index is where a changed byte's hex digits start; NIBBLES_PER_BYTE
					// characters from there are drawn red.
					_txtMemory.Select(index, MemoryViewModel.NIBBLES_PER_BYTE);
					_txtMemory.SelectionColor = Color.Red;
				}

				// A position whose segment is the same instance as the previous one reuses that
				// colour, so the colour is worked out once per run of the same segment.
				SegmentInfo prevInfo = null;
				Color prevColor = Color.Pink;
				foreach (var segment in changedSegments)
				{
					int index = segment.Item1;
					SegmentInfo info = segment.Item2;

					Color color;
					if (prevInfo == info)
						color = prevColor;
					else
						color = GetSegmentColor(info);

					// Each listed position colours exactly one character background.
					_txtMemory.Select(index, 1);
					_txtMemory.SelectionBackColor = color;

					prevInfo = info;
					prevColor = color;
				}

				_updatingMemoryView = false;

				_txtMemory.Enabled = true;
				_txtMemory.Focus();
				_txtMemory.SelectionStart = saveStart;
				_txtMemory.SelectionLength = 0;

				UpdateButtonStates();
			}
			catch (Exception ex)
			{
				// The flag and the text box are restored so later updates still run after any
				// exception, which is shown to the user.
				_updatingMemoryView = false;
				_txtMemory.Enabled = true;
				APEnvironment.MessageService.Error(ex.Message, "MemoryViewError");
				if (Debugger.IsAttached) Debugger.Break();
			}
		}

		/// <summary>
		/// Returns Guid.Empty when nothing is selected or the value is not a Guid (the failed cast
		/// is swallowed); callers treat Empty as no application.
		/// </summary>
		private Guid GetApplicationGuid()
		{
			Guid appGuid = Guid.Empty;
			if (_cbApplication.SelectedValue == null)
				return appGuid;

			try
			{
				appGuid = (Guid)_cbApplication.SelectedValue;
			}
			catch
			{
			}

			return appGuid;
		}

		/// <summary>
		/// Recent addresses are kept per application and area; the list stays empty when either one
		/// is missing.
		/// </summary>
		private void UpdateAddressDataSource()
		{
			// remove old address source
			_cbOffset.DataSource = null;

			int? areaIndex;
			Guid appGuid;

			// get area
			areaIndex = TryGetAreaIndex();

			// get application
			appGuid = GetApplicationGuid();

			if (areaIndex == null || appGuid == Guid.Empty)
			{
				return;
			}
			else
			{
				_cbOffset.DataSource = _model.GetRecentAddresses(appGuid, (int)areaIndex);
			}
		}

		/// <summary>
		/// Pages by columns × BYTES_PER_COLUMN bytes, but never less than the pointer size.
		/// Example: with a 32-byte step, moving back from 16 leaves the start unchanged because 16
		/// &lt; 32, and the same start is loaded again if it is valid.
		/// </summary>
		private void MoveStartAddress(int direction)
		{
			if (_model.MemoryLoaded)
			{
				_errorProvider.Clear();

				try
				{
					// The whole control is disabled during the load; finally re-enables it even if
					// the load throws.
					Enabled = false;

					int areaIndex = _model.AreaIndex;
					// Resets the area box to the loaded area, so an area picked but not loaded
					// does not leak into this load.
					_cbArea.SelectedValue = areaIndex;

					ulong startAddress;
					// The absolute area pages through absolute start addresses, other areas
					// through the offset inside the area.
					if (areaIndex == MemoryViewModel.ABSOLUTE_ADDRESS_VALUE)
						startAddress = _model.StartAddress;
					else
						startAddress = (ulong)_model.Offset;

					uint moveBy = Math.Max((uint)(GetNumColumns() * MemoryViewModel.BYTES_PER_COLUMN), (uint)_model.PointerSize);
					if (direction < 0 && startAddress >= moveBy)
						startAddress -= moveBy;
					else if (direction > 0 && startAddress + moveBy <= ulong.MaxValue)
						startAddress += moveBy;

					if (_model.IsOffsetValid(areaIndex, startAddress))
					{
						_cbOffset.Text = _model.FormatAddress(startAddress);
						LoadAndUpdateMemory(true);
					}
				}
				finally
				{
					Enabled = true;
				}
			}
		}
		
		private void ResetNibbleAtCursorPosition()
		{
			// Resets the nibble at the caret in the model, then redraws.
			_model.ResetNibbleAtPosition(_txtMemory.SelectionStart);
			UpdateMemoryView();
		}

		#region Change Notifications

		internal void ActiveApplicationChanged(IProject project)
		{
			_model.ActiveApplicationChanged(project);
			Reload(true);
		}

		internal void PrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			_model.PrimaryProjectSwitched(oldProject, newProject);
			Reload(true);
		}

		internal void ObjectRemoved(object sender, ObjectRemovedEventArgs args)
		{
			// The comparison is made before the model handles the removal, so it checks the
			// application that was selected when the event arrived.
			bool needsLoad = args.MetaObject.ObjectGuid == _model.SelectedApplication;
			_model.ObjectRemoved(sender, args);
			Reload(needsLoad);
		}

		internal void ObjectAdded(object sender, ObjectEventArgs args)
		{
			_model.ObjectAdded(sender, args);
			Reload(false);
		}

		internal void ApplicationStateChanged(object sender, Core.Online.OnlineEventArgs args)
		{
			_model.ApplicationStateChanged(sender, args);
			// Only a state change of the selected application triggers a redraw; other
			// applications just rebind the lists.
			bool needRead = args.GuidObject == _model.SelectedApplication;
			Reload(needRead);
		}

		internal void ObjectRenamed(object sender, ObjectRenamedEventArgs args)
		{
			_model.ObjectRenamed(sender, args);
			Reload(false);
		}

		#endregion

		private void _txtMemory_TextChanged(object sender, EventArgs e)
		{
			// Text changes not made by UpdateMemoryView, such as a paste, are replaced by the
			// model's formatted text.
			if (!_updatingMemoryView)
				UpdateMemoryView();
		}

		/// <summary>
		/// Accepts text containing "Area" and "Offset" and exactly two digit runs: the first is the
		/// area index and the second the offset text. "Area 3 Offset 128" selects the option with
		/// AreaIndex 3, puts "128" in the offset box and reads; an unknown area is ignored.
		/// </summary>
		private void MemoryView_OnDragDrop(object sender, DragEventArgs e)
		{
			String text = e.Data.GetData(DataFormats.Text).ToString();
			MatchCollection matches = Regex.Matches(text, @"\d+");

			if (text.Contains("Area") && text.Contains("Offset") && matches.Count == 2)
			{
				String areaNumber = matches[0].Value;
				String offset = matches[1].Value;

				int areaIndex;
				if (int.TryParse(areaNumber, out areaIndex))
				{
					AreaOption option = GetAreaOptionByIndex(areaIndex);
					if (option != null)
					{			 
						_cbArea.SelectedItem = option;
						_cbOffset.Text = offset;
						_btnReadMemory.PerformClick();
					}
				}
			}
		}
		
		private void MemoryView_OnDragEnter(object sender, DragEventArgs e)
		{ 
			// Only text drops are accepted, and they are shown as a copy.
			if (e.Data.GetDataPresent(DataFormats.Text))
				e.Effect = DragDropEffects.Copy;
			else
				e.Effect = DragDropEffects.None;
		}

		private AreaOption GetAreaOptionByIndex(int areaIndex)
		{
			// Returns the first option with the given index, or null when none has it.
			foreach (AreaOption option in _model.Areas)
			{
				if (option.AreaIndex == areaIndex)
					return option;
			}
			return null;
		}

		private void _btnSave_Click(object sender, EventArgs e)
		{
			_model.WriteToFile();
		}

		#region Control event handlers

		private void MemoryView_Enter(object sender, EventArgs e)
		{
			UpdateButtonStates();
		}

		private void MemoryView_Load(object sender, EventArgs e)
		{
			APEnvironment.OnlineMgr.CurrentPositionChanged += OnCurrentPositionChanged;
		}

		/// <summary>
		/// Stores the selected application's GUID in the model, updates the model and does a full
		/// reload with redraw.
		/// </summary>
		private void _cbApplication_SelectedIndexChanged(object sender, EventArgs e)
		{
			_errorProvider.Clear();

			// store application guid
			_model.SelectedApplication = GetApplicationGuid();
			_model.UpdateModel(true, false);
			Reload(true);
		}

		private void _txtMemory_KeyDown(object sender, KeyEventArgs e)
		{
			// Navigation keys are left to the text box so the caret can always move.
			if (NAVIGATION_KEYS.Contains(e.KeyCode))
				return;

			ITargetSettings ts = Common.Utilities.GetTargetSettings(Common.Utilities.ActiveApp);
			bool memViewReadonly = false;
			if (ts != null)
				memViewReadonly = LocalTargetSettings.MemoryViewReadonly.GetBoolValue(ts);

			// With a read-only target setting the key is returned unhandled and is not suppressed.
			if (memViewReadonly) return;

			// Every other key is swallowed from here on, even keys that are not hex digits, so the
			// text box never edits its text directly.
			e.SuppressKeyPress = true;
			if (_model == null || !_model.MemoryLoaded)
				return;

			switch (e.KeyCode)
			{
				case Keys.Space:
					// Space skips one character without changing it; Back steps left and resets
					// that nibble; Delete resets the nibble at the caret.
					_txtMemory.SelectionStart++;
					return;

				case Keys.Back:
					if (_txtMemory.SelectionStart > 0)
					{
						_txtMemory.SelectionStart--;
						ResetNibbleAtCursorPosition();
					}
					return;

				case Keys.Delete:
					ResetNibbleAtCursorPosition();
					return;
			}

			// Handle hex char key
			string charStr = new KeysConverter().ConvertToString(e.KeyData);
			charStr = charStr.Replace("NumPad", "");
			charStr = charStr.Replace("Shift+", "");
			if (e.KeyData >= Keys.D0 && e.KeyData <= Keys.D9) // some runtimes name the digit keys "D0".."D9"
				charStr = ((char)e.KeyData).ToString();

			// Names longer than one character, such as "F1" or "Enter", and letters past F are
			// ignored.
			if (charStr.Length > 1 || !Common.Utilities.IsHexChar(charStr[0]))
				return;

			// Gives a value from 0 to 15, for example "C" becomes 12.
			byte nibbleValue = byte.Parse(charStr, NumberStyles.HexNumber);

			// We may already reached the end of the string
			while (_txtMemory.SelectionStart < _txtMemory.TextLength)
			{
				// Set nibble at cursor position
				if (_model.TrySetNibbleAtPosition(_txtMemory.SelectionStart, nibbleValue))
				{
					_txtMemory.SelectionStart++;
					UpdateMemoryView();
					break;
				}

				// Nibble could not be set, selected text probably unsupported character
				_txtMemory.SelectionStart++;
			}
		}

		private void _btnPrevious_Click(object sender, EventArgs e)
		{
			MoveStartAddress(-1);
		}

		private void _btnNext_Click(object sender, EventArgs e)
		{
			MoveStartAddress(1);
		}

		private void _btnDownloadChanges_Click(object sender, EventArgs e)
		{
			// Disabled during the download; afterwards it reloads without adding to the recent
			// list.
			Enabled = false;
			_model.DownloadChanges();
			Enabled = true;

			LoadAndUpdateMemory(false);
		}

		/// <summary>
		/// Handles the two commands typed into the offset box, then replaces the text with the
		/// first recent address so the following read uses an address; with no recent addresses the
		/// command text stays.
		/// </summary>
		private void CheckDebugMode()
		{
			if (_cbOffset.Text == enableDebugMode)
			{
				GlobalState.hideHiddenSymbols = false;
				if (_cbOffset.Items != null && _cbOffset.Items.Count > 0)
					_cbOffset.Text = _cbOffset.GetItemText(_cbOffset.Items[0]); // SelectedIndex = 0 may keep the typed text
			}
			else if (_cbOffset.Text == disableDebugMode)
			{
				GlobalState.hideHiddenSymbols = true;
				if (_cbOffset.Items != null && _cbOffset.Items.Count > 0)
					_cbOffset.Text = _cbOffset.GetItemText(_cbOffset.Items[0]); // SelectedIndex = 0 may keep the typed text
			}
		}

		private void _btnReadMemory_Click(object sender, EventArgs e)
		{
			// Runs before the load because it may rewrite the offset text.
			CheckDebugMode();
			LoadAndUpdateMemory(true);
		}

		private void OnCurrentPositionChanged(object sender, Core.Online.OnlineEventArgs e)
		{
			// Reloads the current address when the online position changes, without adding it to
			// the recent list.
			LoadAndUpdateMemory(false);
		}

		private void _cbArea_SelectedIndexChanged(object sender, EventArgs e)
		{
			_errorProvider.Clear();

			if (_model == null)
				return;

			int? areaIndex = TryGetAreaIndex();
			if (areaIndex == null)
				return;

			// Changing the area switches the label and the recent-address list but does not load
			// memory.
			if (areaIndex == MemoryViewModel.ABSOLUTE_ADDRESS_VALUE)
				_lbAddress.Text = Strings.AddressAbsoluteLabel;
			else
				_lbAddress.Text = Strings.AddressAreaLabel;

			UpdateAddressDataSource();
		}

		private void _cbColumns_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_model == null)
				return;

			// The chosen column option is saved to the options, then the text is redrawn.
			if (_cbColumns.SelectedValue is int)
				OptionsHelper.SelectedNumberOfColumns = (int)_cbColumns.SelectedValue;

			UpdateMemoryView();
		}

		private void _txtMemory_SizeChanged(object sender, EventArgs e)
		{
			if (_model == null)
				return;

			// Redraws because the auto column count depends on the width.
			UpdateMemoryView();
		}

		private void _btnGetVariableAddress_Click(object sender, EventArgs e)
		{
			int areaIndex;
			ulong offset;
			// The input assistant supplies an area and offset, which are selected, formatted,
			// loaded and recorded as a recent address.
			if (_model.TryGetAddressFromInputAssistant(out areaIndex, out offset))
			{
				_cbArea.SelectedValue = areaIndex;
				_cbOffset.Text = _model.FormatAddress(offset);
				LoadAndUpdateMemory(true);
			}
		}

		#endregion

		#region IView

		public Control Control
		{
			get { return this; }
		}

		public Control[] Panes
		{
			get { return null; }
		}

		public string Caption
		{
			get { return APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), "MemoryViewCaption"); }
		}

		public string Description
		{
			get { return APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), "MemoryViewDescription"); }
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}

		/// <summary>
		/// No standard commands are supported, so ExecuteStandardCommand has nothing to do.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			return false;
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
		}

		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Bottom; }
		}

		public DockingPosition PossibleDockingPositions
		{
			// The flags combine: the view may float, dock right or dock bottom.
			get { return DockingPosition.Float | DockingPosition.Right | DockingPosition.Bottom; }
		}

		#endregion

		private void _cbOffset_TextChanged(object sender, EventArgs e)
		{
			// The error marker disappears as soon as the offset is edited.
			_errorProvider.Clear();
		}

		/// <summary>
		/// Builds the tooltip from the position's address string, then the segment name, the data
		/// type for data segments, the model's interpretation of the value, and the address range
		/// with its byte count (singular wording when RealSize is 1).
		/// </summary>
		private void _txtMemory_MouseMove(object sender, MouseEventArgs e)
		{
			int charIndex = _txtMemory.GetCharIndexFromPosition(e.Location);

			string stAddressAtPosition;
			SegmentInfo info = _model.GetSegmentAtPosition(charIndex, out stAddressAtPosition);

			LStringBuilder lsb = new LStringBuilder(stAddressAtPosition);
			if (info != null)
			{
				lsb.Append("\r\n" + info.Name);
				if (info.SegmentType == SegmentType.Data && info.DataType != null)
					lsb.Append(" : " + info.DataType.ToString());

				var interpretedValue = _model.TryInterpretData(info);
				if(interpretedValue != null)
					lsb.Append("\r\n" + interpretedValue.ToString());

				string adrStart = _model.FormatAddress(info.StartAddress);
				string adrEnd = _model.FormatAddress(info.EndAddress);
				string byteText = info.RealSize == 1 ? Strings.ByteSingular : Strings.BytesPlural;
				lsb.AppendFormat("\r\n{0}-{1} ({2} {3})", adrStart, adrEnd, info.RealSize, byteText);
			}

			string stTooltip = lsb.ToString();
			// Set only when the text differs, so moving within the same segment does not reset the
			// tooltip.
			if (_tooltip.GetToolTip(_txtMemory) != stTooltip)
				_tooltip.SetToolTip(_txtMemory, stTooltip);
		}

		private void _txtMemory_MouseClick(object sender, MouseEventArgs e)
		{
			int charIndex = _txtMemory.GetCharIndexFromPosition(e.Location);

			// Only the address string is kept, for the copy item and the extension lookup; the
			// returned segment is discarded.
			_model.GetSegmentAtPosition(charIndex, out _stLastAddressForCaretPosition);
		}

		protected override void Dispose(bool disposing)
		{
			// Removes the position subscription, since the online manager's event would otherwise
			// keep a reference to this view and go on calling it.
			if (_currentPositionChangedEventHandler != null)
			{
				APEnvironment.OnlineMgr.CurrentPositionChanged -= _currentPositionChangedEventHandler;
				_currentPositionChangedEventHandler = null;
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the child controls, applies the localized layout from the resources, wires the
		/// control event handlers and allows drops; the tooltip and error provider go into
		/// components, which Dispose frees.
		/// </summary>
		private void InitializeComponent()
		{
            this.AllowDrop = true;
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MemoryView));
            this._cbArea = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._lbAddress = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._cbColumns = new System.Windows.Forms.ComboBox();
            this._cbOffset = new System.Windows.Forms.ComboBox();
            this._tooltip = new System.Windows.Forms.ToolTip(this.components);
            this._btnNext = new System.Windows.Forms.Button();
            this._btnPrevious = new System.Windows.Forms.Button();
            this._btnGetVariableAddress = new System.Windows.Forms.Button();
            this._btnReadMemory = new System.Windows.Forms.Button();
            this._btnSave = new System.Windows.Forms.Button();
            this._btnDownloadChanges = new System.Windows.Forms.Button();
            this._txtMemory = new System.Windows.Forms.RichTextBox();
            this._cbApplication = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _cbArea
            // 
            this._cbArea.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbArea.FormattingEnabled = true;
            resources.ApplyResources(this._cbArea, "_cbArea");
            this._cbArea.Name = "_cbArea";
            this._cbArea.SelectedIndexChanged += new System.EventHandler(this._cbArea_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _lbAddress
            // 
            resources.ApplyResources(this._lbAddress, "_lbAddress");
            this._lbAddress.Name = "_lbAddress";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _cbColumns
            // 
            resources.ApplyResources(this._cbColumns, "_cbColumns");
            this._cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbColumns.FormattingEnabled = true;
            this._cbColumns.Name = "_cbColumns";
            this._cbColumns.SelectedIndexChanged += new System.EventHandler(this._cbColumns_SelectedIndexChanged);
            // 
            // _cbOffset
            // 
            this._cbOffset.FormattingEnabled = true;
            resources.ApplyResources(this._cbOffset, "_cbOffset");
            this._cbOffset.Name = "_cbOffset";
            this._cbOffset.TextChanged += new System.EventHandler(this._cbOffset_TextChanged);
            // 
            // _btnNext
            // 
            resources.ApplyResources(this._btnNext, "_btnNext");
            this._btnNext.Image = global::PELTELOR.ElreVia.MemoryTools.Icons.Next;
            this._btnNext.Name = "_btnNext";
            this._tooltip.SetToolTip(this._btnNext, resources.GetString("_btnNext.ToolTip"));
            this._btnNext.UseVisualStyleBackColor = true;
            this._btnNext.Click += new System.EventHandler(this._btnNext_Click);
            // 
            // _btnPrevious
            // 
            resources.ApplyResources(this._btnPrevious, "_btnPrevious");
            this._btnPrevious.Image = global::PELTELOR.ElreVia.MemoryTools.Icons.Previous;
            this._btnPrevious.Name = "_btnPrevious";
            this._tooltip.SetToolTip(this._btnPrevious, resources.GetString("_btnPrevious.ToolTip"));
            this._btnPrevious.UseVisualStyleBackColor = true;
            this._btnPrevious.Click += new System.EventHandler(this._btnPrevious_Click);
            // 
            // _btnGetVariableAddress
            // 
            resources.ApplyResources(this._btnGetVariableAddress, "_btnGetVariableAddress");
            this._btnGetVariableAddress.Image = global::PELTELOR.ElreVia.MemoryTools.Icons.Search;
            this._btnGetVariableAddress.Name = "_btnGetVariableAddress";
            this._tooltip.SetToolTip(this._btnGetVariableAddress, resources.GetString("_btnGetVariableAddress.ToolTip"));
            this._btnGetVariableAddress.UseVisualStyleBackColor = true;
            this._btnGetVariableAddress.Click += new System.EventHandler(this._btnGetVariableAddress_Click);
            // 
            // _btnReadMemory
            // 
            resources.ApplyResources(this._btnReadMemory, "_btnReadMemory");
            this._btnReadMemory.Image = global::PELTELOR.ElreVia.MemoryTools.Icons.RefreshSmall;
            this._btnReadMemory.Name = "_btnReadMemory";
            this._tooltip.SetToolTip(this._btnReadMemory, resources.GetString("_btnReadMemory.ToolTip"));
            this._btnReadMemory.UseVisualStyleBackColor = true;
            this._btnReadMemory.Click += new System.EventHandler(this._btnReadMemory_Click);
            // 
            // _btnSave
            // 
            resources.ApplyResources(this._btnSave, "_btnSave");
            this._btnSave.Image = global::PELTELOR.ElreVia.MemoryTools.Icons.SaveToDisk;
            this._btnSave.Name = "_btnSave";
            this._tooltip.SetToolTip(this._btnSave, resources.GetString("_btnSave.ToolTip"));
            this._btnSave.UseVisualStyleBackColor = true;
            this._btnSave.Click += new System.EventHandler(this._btnSave_Click);
            // 
            // _btnDownloadChanges
            // 
            resources.ApplyResources(this._btnDownloadChanges, "_btnDownloadChanges");
            this._btnDownloadChanges.Image = global::PELTELOR.ElreVia.MemoryTools.Icons.Download;
            this._btnDownloadChanges.Name = "_btnDownloadChanges";
            this._tooltip.SetToolTip(this._btnDownloadChanges, resources.GetString("_btnDownloadChanges.ToolTip"));
            this._btnDownloadChanges.UseVisualStyleBackColor = true;
            this._btnDownloadChanges.Click += new System.EventHandler(this._btnDownloadChanges_Click);
            // 
            // _txtMemory
            // 
            resources.ApplyResources(this._txtMemory, "_txtMemory");
            this._txtMemory.AllowDrop = true;
            this._txtMemory.Name = "_txtMemory";
            this._txtMemory.MouseClick += new System.Windows.Forms.MouseEventHandler(this._txtMemory_MouseClick);
            this._txtMemory.SizeChanged += new System.EventHandler(this._txtMemory_SizeChanged);
            this._txtMemory.TextChanged += new System.EventHandler(this._txtMemory_TextChanged);
            this._txtMemory.KeyDown += new System.Windows.Forms.KeyEventHandler(this._txtMemory_KeyDown);
            this._txtMemory.MouseMove += new System.Windows.Forms.MouseEventHandler(this._txtMemory_MouseMove);
            // 
            // _cbApplication
            // 
            this._cbApplication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbApplication.FormattingEnabled = true;
            resources.ApplyResources(this._cbApplication, "_cbApplication");
            this._cbApplication.Name = "_cbApplication";
            this._cbApplication.SelectedIndexChanged += new System.EventHandler(this._cbApplication_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // MemoryView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._cbApplication);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._btnSave);
            this.Controls.Add(this._txtMemory);
            this.Controls.Add(this._btnDownloadChanges);
            this.Controls.Add(this._btnNext);
            this.Controls.Add(this._btnPrevious);
            this.Controls.Add(this._btnGetVariableAddress);
            this.Controls.Add(this._cbOffset);
            this.Controls.Add(this._cbColumns);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._btnReadMemory);
            this.Controls.Add(this._lbAddress);
            this.Controls.Add(this._cbArea);
            this.Controls.Add(this.label1);
            this.Name = "MemoryView";
            this.Enter += new System.EventHandler(this.MemoryView_Enter);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
	}
}
