/*
 * UI tests drive the memory view in an interactive, logged-in host session by setting its private
 * controls through reflection; the later tests run MemoryViewModel directly on a session without a
 * window. Read fills the area, columns and offset boxes and clicks read. Bytes, SegmentColour and
 * TooltipAt read back what the dump shows, and Controller gives the bytes the online application
 * holds, which the dumps are compared with. Keys, mouse moves and drag events are raised by
 * calling the protected On… handlers directly, and ClickToDialog's timer operates modal dialogs. A
 * dump line has 12 characters of address, then 7 per two-byte column.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ElreVia.Host;
using PELTELOR.ElreVia.MemoryTools;
using PELTELOR.ElreVia.MemoryTools.Common;
using PELTELOR.ElreVia.MemoryTools.View;
using Xunit;

namespace ElreVia.Tests
{
  /// <summary>The memory view driven through its controls in the host, online on the sample project (area 0 the
  /// code at 0x10000000, area 1 the data at 0x20000000), then the model's rules they rest on.</summary>
  public class MemoryViewTests : SampleSessionTests
  {
    /// <summary>
    /// Set by OpenView; the model tests leave it null.
    /// </summary>
    MemoryView view;

    /// <summary>Calls a method of any access, also an inherited protected one such as OnKeyDown.</summary>
    static object Call(object target, string name, params object[] args) =>
      target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

    /// <summary>Clicks a button that shows a modal dialog and runs act on the dialog once it is shown. A dialog that act leaves
    /// open for two seconds or fails on is cancelled, and act's exception is thrown after the click.</summary>
    static void ClickToDialog(Button button, Action<Form> act)
    {
      Exception error = null;
      int ticks = 0;
      // A Forms timer ticks on the UI thread inside the modal loop that PerformClick enters, so
      // act can run before the click returns.
      using (var timer = new Timer { Interval = 50 })
      {
        timer.Tick += (s, e) =>
        {
          // The most recently opened visible modal form is taken as the dialog.
          var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
          try
          {
            // ticks grows only on ticks that find a dialog: act runs on the first, and the dialog
            // is cancelled on the 41st, about 40 × 50 ms = 2 s later.
            if (form != null && ticks++ == 0)
              act(form);
            else if (form != null && ticks > 40)
              form.DialogResult = DialogResult.Cancel;
          }
          catch (Exception ex)
          {
            error = ex;
            form.DialogResult = DialogResult.Cancel;
          }
        };
        timer.Start();
        button.PerformClick();
      }
      // Reached once the timer is disposed; if no dialog opened, act never ran and error stays
      // null.
      if (error != null)
        throw new InvalidOperationException("The dialog: " + error.Message, error);
    }

    T Control<T>(string name) => Field<T>(view, name);
    RichTextBox Dump => Control<RichTextBox>("_txtMemory");
    string Line(int i) => Dump.Lines[i];
    /// <summary>
    /// The online application's private Memory dictionary, one byte array per area index; a
    /// download changes it.
    /// </summary>
    byte[] Controller(int area) =>
      Field<Dictionary<int, byte[]>>(Session.Online.GetApplication(Session.ActiveApplication), "Memory")[area];

    void OpenView(string file = null, params string[] command)
    {
      Open(true, true, file);
      Run(command.Length > 0 ? command : new[] { "view", "memory" });
      Application.DoEvents();
      // The cast fails unless the command left a MemoryView active.
      view = (MemoryView)Session.Frame.ActiveView;
    }

    void Read(string area, string address, int columns = 8)
    {
      var areas = Control<ComboBox>("_cbArea");
      // FindStringExact gives -1 for an unknown name, which clears the selection.
      areas.SelectedIndex = areas.FindStringExact(area);
      Control<ComboBox>("_cbColumns").SelectedValue = columns;
      Control<ComboBox>("_cbOffset").Text = address;
      Control<Button>("_btnReadMemory").PerformClick();
    }

    /// <summary>The bytes of a dump line "0x...: hhhh hhhh ... text" (12 characters of address, 7 per column of two bytes).</summary>
    static byte[] Bytes(string line)
    {
      // Worked: "0x200007FC: 4142 0A43 AB.C" has 26 characters, (26 − 12) / 7 = 2 columns, so the
      // 10 characters "4142 0A43 " give bytes 41 42 0A 43; a line of "????" would make
      // Convert.ToByte throw.
      var hex = line.Substring(12, (line.Length - 12) / 7 * 5).Replace(" ", "");
      return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
    }

    /// <summary>The background the view gives the segment at a position of the dump (Mono's RichTextBox draws no background
    /// per character, nor reports one).</summary>
    Color SegmentColour(int index) => (Color)Call(view, "GetSegmentColor", Field<MemoryViewModel>(view, "_model").GetSegmentAtPosition(index, out _));

    string TooltipAt(int index)
    {
      // One pixel inside the character's top left corner, so the move lands on it.
      var p = Dump.GetPositionFromCharIndex(index);
      Call(Dump, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, p.X + 1, p.Y + 1, 0));
      return Control<ToolTip>("_tooltip").GetToolTip(Dump);
    }

    /// <summary>
    /// Only KeyDown is raised, with no KeyPress after it.
    /// </summary>
    void Key(Keys key) => Call(Dump, "OnKeyDown", new KeyEventArgs(key));

    [Fact]
    public void ReadShowsTheControllersBytesWithColouredSegmentsAndTooltips()
    {
      // Adds a second application that the session does not log in to.
      OpenView(Modified("</Device>", "<Application name=\"App2\" guid=\"{5A1E0002-0000-4000-8000-000000000002}\" pointerSize=\"4\">"
        + "<Area index=\"0\" size=\"0x100\" flags=\"None\" start=\"0x30000000\" /></Application></Device>"));  // App2 stays offline
      var applications = Control<ComboBox>("_cbApplication");
      applications.SelectedIndex = applications.FindStringExact("Device.App2");
      Assert.False(Control<Button>("_btnReadMemory").Enabled);
      applications.SelectedIndex = applications.FindStringExact("Device.App");
      Read("Area 1", "0");
      // With 8 columns a line holds 16 bytes, so the 512 bytes fill 32 lines.
      Assert.StartsWith("0x20000000: 0105 2A00", Line(0));
      Assert.Equal(Controller(1).Take(512), Dump.Lines.SelectMany(Bytes));
      // Position 17 is the first digit after "0x20000000: 0105 ", the high nibble of the byte at
      // offset 2; 0x2A there is 42.
      Assert.Equal(Color.LightGreen, SegmentColour(17));             // PLC_PRG.nCount at 0x20000002
      Assert.EndsWith("PLC_PRG.nCount : INT\r\n42\r\n0x20000002-0x20000003 (2 Bytes)", TooltipAt(17));
      Assert.Equal("0x200000C0", TooltipAt(Dump.GetFirstCharIndexFromLine(12) + 12)); // no variable there
      Read("Area 0", "0");
      Assert.Equal(Controller(0).Take(512), Dump.Lines.SelectMany(Bytes));
      Assert.Equal(Color.LightSkyBlue, SegmentColour(12));
      // Position 12 in area 0 lies in PLC_PRG's code, a 32-byte segment.
      Assert.Equal("0x10000000\r\nPLC_PRG\r\n0x10000000-0x1000001F (32 Bytes)", TooltipAt(12));
    }

    [Fact]
    public void ColumnsRecentAddressesAndPaging()
    {
      OpenView();
      Read("Area 1", "16#20", 4);
      Assert.StartsWith("0x20000028: ", Line(1));
      Assert.Equal(8, Bytes(Line(0)).Length);
      // Here Next and Previous move the start by one 8-byte line: 0x20 to 0x28, then twice back to
      // 0x18.
      Control<Button>("_btnNext").PerformClick();
      Assert.StartsWith("0x20000028: ", Line(0));
      Control<Button>("_btnPrevious").PerformClick();
      Control<Button>("_btnPrevious").PerformClick();
      Assert.StartsWith("0x20000018: ", Line(0));
      Control<ComboBox>("_cbColumns").SelectedValue = 16;
      Assert.StartsWith("0x20000038: ", Line(1));
      Control<ComboBox>("_cbColumns").SelectedValue = 0;        // auto: as many as fit
      Assert.InRange((Line(0).Length - 12) / 7, 8, 32);
      Assert.InRange(TextRenderer.MeasureText(Line(0), Dump.Font).Width, 0, Dump.ClientSize.Width);
      // Recent addresses are kept per area: reading area 0 shows only its "16#40", and index 2 of
      // the area box brings back the list with "16#20".
      var recent = Control<ComboBox>("_cbOffset");
      Assert.Contains("16#20", recent.Items.Cast<string>());
      Read("Area 0", "16#40");
      Assert.Equal(new[] { "16#40" }, recent.Items.Cast<string>());
      Control<ComboBox>("_cbArea").SelectedIndex = 2;
      Assert.Contains("16#20", recent.Items.Cast<string>());
      Assert.DoesNotContain("16#40", recent.Items.Cast<string>());
    }

    [Fact]
    public void DebugShowsHiddenSymbolsResetHidesThemInvalidAddressesAreRefused()
    {
      OpenView();
      Read("Area 1", "16#780");                                 // IMPLICIT_FUNCTION_POINTERS, a hidden list
      // Without debug, the tooltip shows only the address.
      Assert.Equal("0x20000780", TooltipAt(12));
      try
      {
        // "#debug" in the address box switches the mode without moving the view.
        Read("Area 1", "#debug");
        Assert.StartsWith("0x20000780: ", Line(0));
        Assert.Contains("\r\nIMPLICIT_FUNCTION_POINTERS.SIGNATURE__1__FP__ADDRESS : POINTER TO BYTE\r\n0x10000000\r\n", TooltipAt(12));
      }
      finally
      {
        // Runs even when an assertion above fails.
        Read("Area 1", "#reset");
      }
      Assert.Equal("0x20000780", TooltipAt(12));
      var offset = Control<ComboBox>("_cbOffset");
      var errors = Control<ErrorProvider>("_errorProvider");
      // Text that is no address gets ErrInvalidAddress; 16#800 is one past area 1's last offset
      // 0x7FF and gets ErrInvalidAddressForArea.
      Read("Area 1", "xyz");
      Assert.Equal(string.Format(Strings.ErrInvalidAddress, "xyz", "Area 1"), errors.GetError(offset));
      Read("Area 1", "16#800");
      Assert.Equal(string.Format(Strings.ErrInvalidAddressForArea, "16#800", "Area 1"), errors.GetError(offset));
    }

    [Fact]
    public void ViewFollowsTheApplicationStateAfterItsHandleIsRecreated()
    {
      OpenView();
      int destroyed = 0;
      view.HandleDestroyed += (s, e) => destroyed++;
      // The handle is destroyed once; the read button must still follow logout afterwards.
      Call(view, "RecreateHandle");
      Assert.Equal(1, destroyed);
      Assert.True(Control<Button>("_btnReadMemory").Enabled);
      Session.Logout();
      Assert.False(Control<Button>("_btnReadMemory").Enabled);
    }

    [Fact]
    public void ViewMemoryWithAreaAndOffsetLoadsThatPosition()
    {
      // Area 1 at offset 32, that is 0x20.
      OpenView(null, "view", "memory", "1", "32");
      Assert.Equal("Area 1", Control<ComboBox>("_cbArea").Text);
      Assert.StartsWith("0x20000020: ", Line(0));
      Assert.Equal(Controller(1).Skip(32).Take(Bytes(Line(0)).Length), Bytes(Line(0)));
    }

    [Fact]
    public void TypedNibblesAreMarkedResetAndDownloaded()
    {
      OpenView();
      Read("Area 1", "0");
      Dump.SelectionStart = 17;                                 // high nibble of 0x2A at 0x20000002
      // 7 goes into the high nibble and the caret moves on, so B lands in the low one: 0x7B.
      Key(Keys.D7);
      Key(Keys.B);
      Assert.StartsWith("0x20000000: 0105 7B00", Line(0));
      Dump.Select(17, 1);
      // A typed nibble not yet downloaded is drawn red.
      Assert.Equal(Color.Red, Dump.SelectionColor);
      Dump.SelectionStart = 19;
      // Backspace at 19 restores the nibble before the caret, position 18, to the controller's A:
      // 0x7A.
      Key(Keys.Back);
      Assert.StartsWith("0x20000000: 0105 7A00", Line(0));
      Dump.SelectionStart = 17;
      // Delete restores the nibble at the caret; with no change left, download is disabled.
      Key(Keys.Delete);
      Assert.StartsWith("0x20000000: 0105 2A00", Line(0));
      Assert.False(Control<Button>("_btnDownloadChanges").Enabled);
      Key(Keys.NumPad7);
      Key(Keys.C);
      Control<Button>("_btnDownloadChanges").PerformClick();
      // Download writes 0x7C into byte 2 of area 1; after a new read the nibble is no longer red.
      Assert.Equal(0x7C, Controller(1)[2]);
      Read("Area 1", "0");
      Assert.StartsWith("0x20000000: 0105 7C00", Line(0));
      Dump.Select(17, 1);
      Assert.NotEqual(Color.Red, Dump.SelectionColor);
    }

    [Fact]
    public void ReadonlyTargetSettingKeepsTheMemory()
    {
      // With memory-view-readonly true, typing changes nothing and download stays disabled.
      OpenView(Modified("memory-view-readonly\" value=\"false\"", "memory-view-readonly\" value=\"true\""));
      Read("Area 1", "0");
      Dump.SelectionStart = 17;
      Key(Keys.D7);
      Assert.StartsWith("0x20000000: 0105 2A00", Line(0));
      Assert.False(Control<Button>("_btnDownloadChanges").Enabled);
    }

    [Fact]
    public void SaveWritesTheLoadedBytes()
    {
      OpenView();
      Read("Area 1", "16#100");
      var file = Temp(".bin");
      ClickToDialog(Control<Button>("_btnSave"), dialog =>
      {
        // Picks the dialog's still-empty ComboBox of exactly that type, derived types excluded,
        // and types the temporary path into it.
        dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = file;
        dialog.AcceptButton.PerformClick();
      });
      // The file holds the 512 loaded bytes from offset 0x100.
      Assert.Equal(Controller(1).Skip(0x100).Take(512), File.ReadAllBytes(file));
    }

    [Fact]
    public void ContextMenuGoesToThePointerTargetAndCopiesTheCaretAddress()
    {
      OpenView();
      Read("Area 1", "16#98");                                  // PLC_PRG.itfMotor holds 0x20000074
      var at = Dump.GetPositionFromCharIndex(14);
      at.Offset(2, 2);
      // The left click puts the caret on that character.
      Call(Dump, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
      Cursor.Position = Dump.PointToScreen(at);
      var menu = Control<ContextMenuStrip>("_contextMenuStripOnText");
      // The private SetSourceControl makes the dump the menu's source control.
      Call(menu, "SetSourceControl", Dump);                     // as a right click does
      menu.Show(Dump, at);
      menu.Close();
      Control<ToolStripMenuItem>("_itemCopyAddress").PerformClick();
      Assert.Equal("16#20000099", Clipboard.GetText());
      // Loads the pointer's target, 0x20000074, in the Absolute area.
      Control<ToolStripMenuItem>("_itemGotoAddress").PerformClick();
      Assert.Equal("Absolute", Control<ComboBox>("_cbArea").Text);
      Assert.StartsWith("0x20000074: ", Line(0));
    }

    [Fact]
    public void InputAssistantChoosesTheVariableWhoseAddressIsLoaded()
    {
      OpenView();
      string[] listed = null;
      ClickToDialog(Control<Button>("_btnGetVariableAddress"), dialog =>
      {
        // Single fails unless the dialog holds exactly one list box.
        var list = dialog.Controls.OfType<ListBox>().Single();
        listed = list.Items.Cast<string>().ToArray();
        list.SelectedItem = "PLC_PRG.dwStatus";
        dialog.AcceptButton.PerformClick();
      });
      Assert.Contains("GVL.g_nCycles", listed);
      Assert.Equal("Absolute", Control<ComboBox>("_cbArea").Text);
      // The view is expected to load dwStatus's address 0x20000004.
      Assert.StartsWith("0x20000004: EFBE ADDE", Line(0));
    }

    [Fact]
    public void DroppedAreaAndOffsetTextIsLoaded()
    {
      OpenView();
      // "Offset 48" is decimal: 0x30.
      var drop = new DragEventArgs(new DataObject(DataFormats.Text, "Area 1, Offset 48"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
      // DragEnter must accept the text as a copy before the drop is raised.
      Call(view, "OnDragEnter", drop);
      Assert.Equal(DragDropEffects.Copy, drop.Effect);
      Call(view, "OnDragDrop", drop);
      Assert.Equal("Area 1", Control<ComboBox>("_cbArea").Text);
      Assert.StartsWith("0x20000030: ", Line(0));
    }

    // The model's rules: a model of its own on a session without window; _areas[1] is area 1.

    MemoryViewModel Model(string file = null)
    {
      // The model is created only after the session is open and logged in.
      Open(false, true, file);
      return new MemoryViewModel();
    }

    [Fact]
    public void NibblePositionsAreTheHexDigitsOfTheDump()
    {
      var model = Model();
      model.Load(1, 0);
      // With 2 columns each line is 12 + 2 × 7 = 26 characters plus a newline, so line n starts at
      // 27 × n.
      var text = model.FormatMemoryView(2, out _, out _);
      var data = Controller(1);
      int mapped = 0;
      for (int p = 0; p < text.Length; p++)
        if (model.NibbleAtPosition(p, out int nibble))
        {
          mapped++;
          // nibble / 2 is the byte; nibble % 2 picks the high (0) or low (1) digit.
          Assert.Equal(data[nibble / 2].ToString("X2")[nibble % 2], text[p]);
        }
      // Each of the 512 bytes maps two positions, and no other position maps.
      Assert.Equal(2 * 512, mapped);
      Assert.False(model.TrySetNibbleAtPosition(3, 0xF));        // in the address
      Assert.False(model.TrySetNibbleAtPosition(23, 0xF));       // in the characters
      Assert.True(model.TrySetNibbleAtPosition(27 + 15, 0xF));   // line 1: low nibble of 0x20000005 (BE)
      var changed = model.FormatMemoryView(2, out var positions, out _);
      // The line shows BF for BE; the changed-positions list names 27 + 14, the first digit of the
      // changed byte.
      Assert.Equal("0x20000004: EFBF ADDE", changed.Split('\n')[1].Substring(0, 21));
      Assert.Equal(new[] { 27 + 14 }, positions);
      model.ResetNibbleAtPosition(27 + 15);
      // Resetting restores the original text and empties the list.
      Assert.Equal(text, model.FormatMemoryView(2, out positions, out _));
      Assert.Empty(positions);
    }

    [Fact]
    public void PointersConvertToTheAreaHoldingThem()
    {
      var model = Model();
      (bool, int, long) ToArea(ulong pointer)
      {
        // Reflection writes the out arguments back into this array.
        var args = new object[] { pointer, null, null };
        var found = (bool)Call(model, "ConvertPointerToAreaOffset", args);
        return (found, found ? ((PELTELOR.ElreVia.Core.LanguageModel.IArea)args[1]).Index : -1, (long)args[2]);
      }
      // Area 0 spans 0x10000000 to 0x100003FF, area 1 0x20000000 to 0x200007FF; addresses one past
      // either end, or below area 0, belong to no area.
      Assert.Equal((true, 0, 0L), ToArea(0x10000000));
      Assert.Equal((true, 0, 0x3FFL), ToArea(0x100003FF));
      Assert.Equal((true, 1, 0x7FFL), ToArea(0x200007FF));
      Assert.False(ToArea(0x10000400).Item1);
      Assert.False(ToArea(0x20000800).Item1);
      Assert.False(ToArea(0x0FFFFFFF).Item1);
    }

    [Fact]
    public void DumpLinesShowAddressesGroupedBytesCharactersAndSegments()
    {
      // Puts four bytes at the last four offsets of area 1.
      var model = Model(Modified("</Application>", "<Poke area=\"1\" offset=\"0x7FC\" bytes=\"41 42 0A 43\" /></Application>"));
      model.Load(1, 0x7F8);
      var lines = model.FormatMemoryView(2, out _, out _).Split('\n');
      // 512 bytes at 4 a line make 128 lines, even though most lie past the area.
      Assert.Equal(512 / 4, lines.Length);
      // 0x0A has no printable character and shows as a dot.
      Assert.Equal("0x200007FC: 4142 0A43 AB.C", lines[1]);
      Assert.Equal("0x20000800: ???? ???? ....", lines[2]);
      model.Load(1, 0);
      model.FormatMemoryView(2, out _, out var segments);
      // Positions on the first two 27-character lines; Substring(8) cuts "PLC_PRG." from each
      // name.
      var names = segments.Where(s => s.Item1 < 54).ToDictionary(s => s.Item1, s => s.Item2.Name.Substring(8));
      var expected = new Dictionary<int, string> { [12] = "bStart", [13] = "bStart", [14] = "bFault", [15] = "bFault" };
      // Position 16, the space between the columns of bFault and nCount, has no segment, unlike
      // the space inside dwStatus.
      foreach (var p in new[] { 17, 18, 19, 20 })
        expected[p] = "nCount";
      foreach (var p in Enumerable.Range(39, 9))                 // 0x20000004..7 with the space between its columns
        expected[p] = "dwStatus";
      Assert.Equal(expected.OrderBy(e => e.Key), names.OrderBy(e => e.Key));
    }
  }
}
