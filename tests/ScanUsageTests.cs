/*
 * Tests for the memory scan view and the memory usage data, run against the sample project that
 * the inherited SampleSessionTests helpers open. The scan tests drive the view's controls and
 * presenter, check that values entered as text become typed byte patterns, and check that
 * double-clicking a hit opens the memory view at that spot. The usage tests read the areas,
 * segments, gaps, compiled POUs and variables that UsageData builds from the compile context. They
 * also cover the CSV export, trimming to a download size and the fragmentation figure.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.MemoryTools.MemoryUsage;
using PELTELOR.ElreVia.MemoryTools.Scan;
using Xunit;
using ScanStrings = PELTELOR.ElreVia.MemoryTools.Scan.Strings;

namespace ElreVia.Tests
{
  /// <summary>The memory scan and the memory usage from the host on the sample project, then their rules.</summary>
  public class ScanUsageTests : SampleSessionTests
  {
    MemoryScan OpenScan()
    {
      Run("view", "memory_scan");
      return Assert.IsType<MemoryScan>(Session.Frame.ActiveView);
    }

    /// <summary>
    /// Searches child controls recursively; Single throws unless exactly one control has that name.
    /// </summary>
    static T Find<T>(Control view, string name) where T : Control => (T)view.Controls.Find(name, true).Single();

    /// <summary>
    /// The cast throws if the compile context does not implement ICompileContext12.
    /// </summary>
    UsageData Usage() => new UsageData((ICompileContext12)Session.LanguageModel.GetCompileContext(Session.ActiveApplication));

    [Fact]
    public void ScanFindsTheValueAndAHitOpensTheMemoryViewThere()
    {
      Open(true, true);
      var scan = OpenScan();
      var value = Find<TextBox>(scan, "TxtValue");
      value.Text = "0xDEADBEEF";
      // The value must be error-free before clicking, so the click actually runs the scan.
      Assert.Equal("", Field<ErrorProvider>(scan, "ErrorProvider").GetError(value)); // a form with errors would show a message box
      Find<Button>(scan, "BtnScan").PerformClick();
      var list = Find<ListView>(scan, "LstResults");
      var rows = list.Items.Cast<ListViewItem>().ToList();
      // Expects one hit row followed by a summary row that reports a count of 1.
      Assert.Equal(new[] { "Area 1, offset 0x00000004", string.Format(ScanStrings.ScanResult, 1) }, rows.Select(r => r.Text));
      var hit = Assert.IsType<ScannedPosition>(rows[0].Tag);
      Assert.Equal((1, 4UL), (hit.AreaId, hit.Offset));
      // A point 2 pixels inside the first row's bounds, so the double-click lands on the hit row.
      var at = list.Items[0].Bounds.Location + new System.Drawing.Size(2, 2);
      // The double-click handler is private, so it is called by reflection with a left-button,
      // two-click event at that point.
      typeof(MemoryScan).GetMethod("LstResult_MouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(scan, new object[] { list, new MouseEventArgs(MouseButtons.Left, 2, at.X, at.Y, 0) });
      var view = ActiveMemoryView();
      // The memory view stores the offset as a long, while the scan hit stores it as a ulong.
      Assert.Equal((1, 4L), (view.Area, view.Offset));
    }

    [Fact]
    public void ScanFormIsDisabledOfflineAndShowsErrorsAtItsFields()
    {
      Open(true, false);
      var scan = OpenScan();
      Assert.False(scan.Enabled);
      Session.Login();
      // The form is disabled until Session.Login is called.
      Assert.True(scan.Enabled);
      TextBox value = Find<TextBox>(scan, "TxtValue");
      ComboBox type = Find<ComboBox>(scan, "CmbValueType");
      var errors = Field<ErrorProvider>(scan, "ErrorProvider");
      value.Text = "16#XYZ";
      Assert.Equal(ScanStrings.GenericInvalidValueExpression, errors.GetError(value));
      value.Text = "'abc'";
      Assert.Equal("", errors.GetError(value));
      // Picks T_INT by its display name; the type box reports that 'abc' cannot be cast to it.
      type.SelectedIndex = type.Items.Cast<object>().ToList().FindIndex(t => t.ToString() == "T_INT");
      Assert.Equal(string.Format(ScanStrings.CastingError, "abc", "T_INT"), errors.GetError(type));
    }

    [Fact]
    public void ScanWithoutAValueOrATypeAsksForThem()
    {
      Open(false, true);
      // The presenter of a fresh MemoryScan is read through its private Presenter property, so
      // RunScan can be called without any UI.
      var presenter = (MemoryScanPresenter)typeof(MemoryScan).GetProperty("Presenter", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(new MemoryScan());
      var refused = ScanStrings.ErrorsInForm + Environment.NewLine + ScanStrings.GenericInvalidValueExpression;
      presenter.RunScan();
      Assert.Equal(refused, Session.MessageStorage.Errors.Last());
      presenter.SetType(TypeClass.T_BYTE);
      // Clearing first lets Single prove that exactly one new refusal was logged once a type is
      // set but the value is still missing.
      Session.MessageStorage.Errors.Clear();
      presenter.RunScan();
      Assert.Equal(refused, Session.MessageStorage.Errors.Single());
    }

    [Fact]
    public void ScanValuesParseToTheirTypesAndBytes()
    {
      Open(false, false);
      var scanner = new MemoryScanner();
      (TypeClass?, string) Scan(string text, TypeClass? type = null, ByteOrder order = ByteOrder.Intel)
      {
        // Parses the text, takes its automatic type and builds bytes with the given type or that
        // automatic one. It returns the automatic type either way, plus the error or the bytes as
        // hex.
        var literal = scanner.ParseScanExpression(text, out var error);
        Assert.Null(error);
        var auto = scanner.GetAutomaticTypeClass(literal);
        var bytes = scanner.GetScanBytes(literal, type ?? auto.Value, order, out error);
        return (auto, error ?? BitConverter.ToString(bytes).Replace("-", ""));
      }
      // 2#1010 is 10, giving the Intel (little-endian) WORD 0A00, and 8#777 is 0x1FF, giving FF01.
      Assert.Equal((TypeClass.T_WORD, "0A00"), Scan("2#1010"));
      Assert.Equal((TypeClass.T_WORD, "FF01"), Scan("8#777"));
      Assert.Equal((TypeClass.T_DWORD, "EFBEADDE"), Scan("16#DEAD_BEEF"));
      Assert.Equal((TypeClass.T_DWORD, "DEADBEEF"), Scan("16#DEADBEEF", order: ByteOrder.Motorola));
      // 0x1_0000_0000 does not fit in 32 bits, so the automatic type widens to LWORD; Motorola
      // order writes bytes big-endian.
      Assert.Equal((TypeClass.T_LWORD, "0000000001000000"), Scan("16#1_0000_0000"));
      Assert.Equal((TypeClass.T_INT, "2A00"), Scan("42"));
      Assert.Equal((TypeClass.T_INT, "FEFF"), Scan("-2"));
      // 100000 is 0x186A0, past the INT range, so it becomes a DINT.
      Assert.Equal((TypeClass.T_DINT, "A0860100"), Scan("100000"));
      Assert.Equal((TypeClass.T_SINT, "FE"), Scan("SINT#-2"));
      Assert.Equal((TypeClass.T_DWORD, "07000000"), Scan("UDINT#7"));
      Assert.Equal((TypeClass.T_BOOL, "01"), Scan("TRUE"));
      // 21.5 as an IEEE double is 0x4035800000000000, and as a single it is 0x41AC0000, both
      // written little-endian.
      Assert.Equal((TypeClass.T_LREAL, "0000000000803540"), Scan("21.5"));
      Assert.Equal((TypeClass.T_REAL, "0000AC41"), Scan("REAL#21.5"));
      // The chosen type changes only the bytes (42.0 as a double); the reported automatic type
      // stays T_INT.
      Assert.Equal((TypeClass.T_INT, "0000000000004540"), Scan("42", TypeClass.T_LREAL));
      Assert.Equal((TypeClass.T_INT, "2A"), Scan("42", TypeClass.T_BYTE));
      Assert.Equal((TypeClass.T_STRING, "4D6F746F722031"), Scan("'Motor 1'"));
      Assert.Equal((TypeClass.T_WSTRING, "57006900"), Scan("\"Wi\""));
      // Each UTF-16 character's two bytes are swapped in Motorola order.
      Assert.Equal((TypeClass.T_WSTRING, "00570069"), Scan("\"Wi\"", order: ByteOrder.Motorola));
      Assert.Equal((TypeClass.T_STRING, string.Format(ScanStrings.CastingError, "abc", "T_INT")), Scan("'abc'", TypeClass.T_INT));
      Assert.Equal((TypeClass.T_INT, string.Format(ScanStrings.CastingError, 300, "T_BYTE")), Scan("300", TypeClass.T_BYTE));
      // An empty string, bad digits, a malformed number or an unclosed string literal all return
      // null with the generic message.
      foreach (var invalid in new[] { "", "16#XYZ", "1.2.3", "'open" })
      {
        Assert.Null(scanner.ParseScanExpression(invalid, out var error));
        Assert.Equal(ScanStrings.GenericInvalidValueExpression, error);
      }
    }

    [Fact]
    public void UsageViewShowsAreasSegmentsGapsPousAndVariables()
    {
      Open(true, false);
      Run("memory_tools", "view_memory_usage");
      var data = Field<MemUsageModel>(Assert.IsType<MemUsageView>(Session.Frame.ActiveView), "_model").Data;
      // The areas are expected at sizes 0x400 and 0x800.
      Assert.Equal(new[] { (0, 0x400UL), (1, 0x800UL) }, data.Areas.Select(a => (a.Index, a.Size)));
      var code = data.Areas.First();
      var vars = data.Areas.Last();
      Assert.Equal(new ulong[] { 0x20, 0x50, 0x70, 0x98, 0xB0 }, code.SegmentsByAddress.Single().GapsByAddress.Select(g => g.StartAddress));
      // POUs are listed by address, so the FB_Motor body comes after its methods.
      Assert.Equal(new[] { "PLC_PRG", "FB_Motor.Start", "FB_Motor.Stop", "FC_Scale", "FB_Motor" }, code.CPOUsByAddress.Select(p => p.Name));
      Assert.Equal(5, vars.SegmentsByAddress.Single().GapsByAddress.Count());
      Assert.Contains(vars.VarsByAddress, v => v.Name == "PLC_PRG.dwStatus" && v.StartAddress == 4 && v.Size == 4);
      Assert.DoesNotContain(vars.VarsByAddress, v => v.Name == "GVL.gc_nMax");
      // The variable area holds no compiled POUs.
      Assert.Empty(vars.CPOUsByAddress);
    }

    [Fact]
    public void UsageSavesAsCsvButNotOverAFolder()
    {
      Open(false, false);
      var data = Usage();
      var csv = Temp(".csv");
      data.SaveToCSV(csv);
      var lines = File.ReadAllLines(csv);
      // The file opens with a separator hint line, then a header line, then one row for each area.
      Assert.Equal(new[] { "SEP=,", "Area,Type,Name,Offset,Size", "0,Area," + string.Format(PELTELOR.ElreVia.MemoryTools.Strings.AreaNLabel, 0) + ",0,1024" }, lines.Take(3));
      Assert.Contains("0,Compiled POU,FB_Motor.Start,64,16", lines);
      Assert.Contains("1,Variable,PLC_PRG.dwStatus,4,4", lines);
      var folder = Directory.CreateDirectory(Temp("")).FullName;
      // Saving to an existing folder path throws ArgumentException with the PathIsDirectory
      // message.
      Assert.Equal(PELTELOR.ElreVia.MemoryTools.Strings.PathIsDirectory, Assert.Throws<ArgumentException>(() => data.SaveToCSV(folder)).Message);
      Directory.Delete(folder);
    }

    [Fact]
    public void UsageDropsWhatLiesPastTheDownloadSizeAndMeasuresFragmentation()
    {
      // Adds downloadSize 0x7C4 to the area definition that starts at 0x20000000.
      Open(false, false, Modified("flags=\"None\" start=\"0x20000000\"", "flags=\"None\" start=\"0x20000000\" downloadSize=\"0x7C4\""));
      var data = Usage();
      var area = data.Areas.Single(a => a.Index == 1);
      Assert.Equal(0x7C4UL, area.Size);
      // Once the size is cut to 0x7C4, the area has no segments left.
      Assert.Empty(area.SegmentsByAddress);
      // the variables at 0x7C0 (reaching past 0x7C4) and 0x7C8 are dropped, the one at 0x788 is kept
      Assert.Equal(0x788UL, area.VarsByAddress.Last().StartAddress);
      // The expected value is 1 - 0x350 / (0x400 - 0x68) = 1 - 848/920, about 0.0783, compared to
      // 9 decimal places.
      Assert.Equal(1 - 0x350 / (double)(0x400 - 0x68), data.Areas.First().SegmentsByAddress.Single().Fragmentation, 9);
    }
  }
}
