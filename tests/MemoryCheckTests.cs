/*
 * Integration tests that open the sample project in the host, run the memory check through its
 * batch command and compare the resulting messages with the wrong values the sample plants.
 * SampleSessionTests supplies the session handling: Open clears pending messages, opens and shows
 * the host and optionally logs in, and Modified writes an edited copy of the sample to a temporary
 * file that Dispose deletes along with the window. Findings are compared as sorted (message
 * number, area, offset) triples, so the order in which they arrive does not matter. Several tests
 * edit the sample first, removing a precondition or an attribute, and check which findings change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ElreVia.Host;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.MemoryTools;
using PELTELOR.ElreVia.MemoryTools.Checks;
using PELTELOR.ElreVia.MemoryTools.View;
using Xunit;

namespace ElreVia.Tests
{
  /// <summary>A session of the stand-in host on the sample project (or a modified copy); its window and copies go after the test.</summary>
  public abstract class SampleSessionTests : IDisposable
  {
    /// <summary>
    /// The sample is expected beside the test assembly.
    /// </summary>
    static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.xml");
    readonly List<string> temps = new List<string>();
    protected HostSession Session;

    protected HostSession Open(bool interactive, bool login, string file = null)
    {
      Messages.Clear(); // the plug-in's pending check messages are process-wide; other tests leave some behind
      Session = HostSession.Open(file ?? Sample, interactive);
      Session.MainWindow?.Show();
      // Lets the shown window handle its pending messages before login and the first command.
      System.Windows.Forms.Application.DoEvents();
      if (login)
        Session.Login();
      return Session;
    }

    /// <summary>A copy of the sample with each (old, new) pair replaced; every old text must occur.</summary>
    protected string Modified(params string[] pairs)
    {
      var text = File.ReadAllText(Sample);
      for (int i = 0; i < pairs.Length; i += 2)
      {
        // An absent old text fails the test rather than leaving the copy unchanged; Replace
        // changes every occurrence, not only the first.
        Assert.Contains(pairs[i], text);
        text = text.Replace(pairs[i], pairs[i + 1]);
      }
      var path = Temp(".xml");
      File.WriteAllText(path, text);
      return path;
    }

    protected string Temp(string extension)
    {
      // A GUID name in the temp folder, recorded so that Dispose deletes it if the test created
      // the file.
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
      temps.Add(path);
      return path;
    }

    /// <summary>
    /// FindCommand reports how many leading words named the command; the rest become ExecuteBatch's
    /// arguments, so "view memory 1 32" passes "1" and "32".
    /// </summary>
    protected void Run(params string[] words) => Session.FindCommand(words, out int used).ExecuteBatch(words.Skip(used).ToArray());

    /// <summary>
    /// With these flags GetField finds only fields declared on the object's own runtime type, not
    /// private fields of its base classes.
    /// </summary>
    protected static T Field<T>(object target, string name) =>
      (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    /// <summary>The memory view that is active now, with the area and offset it has loaded.</summary>
    private protected (int Area, long Offset, MemoryViewModel Model) ActiveMemoryView()
    {
      // Assert.IsType requires the active view to be exactly a MemoryView; the area index is read
      // from entry AreaIndex + 1 of the model's Areas.
      var model = Field<MemoryViewModel>(Assert.IsType<MemoryView>(Session.Frame.ActiveView), "_model");
      return (model.Areas[model.AreaIndex + 1].AreaIndex, model.Offset, model);
    }

    public void Dispose()
    {
      // Session stays null in a test that never called Open.
      Session?.MainWindow?.Dispose();
      foreach (var path in temps.Where(File.Exists))
        File.Delete(path);
    }
  }

  /// <summary>The memory check from the host on the sample project.</summary>
  public class MemoryCheckTests : SampleSessionTests
  {
    static readonly string[] Check = { "memory_tools", "check_active_application" };

    /// <summary>The wrong values that the sample's Poke elements put into memory: (CheckMessageIDs, area, offset).</summary>
    static readonly (uint, int, int)[] SampleFindings =
      { (11, 0, 0), (1, 1, 0x01), (2, 1, 0x3A), (3, 1, 0x3E), (5, 1, 0xA8), (6, 1, 0xAC), (4, 1, 0xB4), (12, 1, 0x100) };

    /// <summary>
    /// Only memory check messages count as findings; Texts covers all messages.
    /// </summary>
    IEnumerable<MemoryCheckMessage> Findings() => Session.MessageStorage.Messages.Select(m => m.Message).OfType<MemoryCheckMessage>();

    /// <summary>
    /// Sorting the triples element by element allows comparison with the sorted sample list.
    /// </summary>
    IEnumerable<(uint, int, int)> Found() => Findings().Select(m => (m.Number.Value, m.Area.Value, m.Offset.Value)).OrderBy(f => f);

    List<string> Texts() => Session.MessageStorage.Messages.Select(m => m.Message.Text).ToList();

    [Fact]
    public void BatchCheckWarnsOncePerWrongValueThenCounts()
    {
      Open(false, true);
      Run(Check);
      Assert.Equal(SampleFindings.OrderBy(f => f), Found());
      Assert.All(Findings(), m => Assert.Equal(Severity.WARNING, m.Severity));
      Assert.Contains("PLC_PRG.nLevel", Findings().Single(m => m.Offset == 0x3E).Text);
      var texts = Texts();
      // The summary must match InfoNItemsCheckedMErrors with any item count and exactly 8 errors,
      // and must come after the last finding's text.
      var summary = texts.FindIndex(t => System.Text.RegularExpressions.Regex.IsMatch(t, "^" + string.Format(Strings.InfoNItemsCheckedMErrors, @"\d+", 8) + "$"));
      Assert.True(summary > texts.IndexOf(Findings().Last().Text));
    }

    [Fact]
    public void CheckIsEnabledAndRunsOnlyWhileLoggedIn()
    {
      Open(false, false);
      var command = Session.FindCommand(Check, out _);
      // ExecuteBatch is called on the disabled command anyway: it must answer with the
      // not-logged-in error and produce no findings.
      Assert.False(command.Enabled);
      command.ExecuteBatch(new string[0]);
      Assert.Equal(Strings.ErrAppplicationNotLoggedIn, Texts().Last());
      Assert.Empty(Findings());
      // The same command object follows login and logout.
      Session.Login();
      Assert.True(command.Enabled);
      Session.Logout();
      Assert.False(command.Enabled);
    }

    [Fact]
    public void CheckRefusesAnApplicationThatIsNotUpToDate()
    {
      Open(false, true, Modified("upToDate=\"true\"", "upToDate=\"false\""));
      Run(Check);
      Assert.Equal(Strings.ErrApplicationNotUpToDate, Texts().Last());
      Assert.Empty(Findings());
    }

    [Fact]
    public void CheckLeavesOutAnAreaWhoseStartReadsAsZero()
    {
      // The area starting at 0x10000000 gets start 0 and the element at area 1 offset 0x110 moves
      // to area 0; the seven findings outside area 0 remain, and the summary counts 7.
      Open(false, true, Modified("start=\"0x10000000\"", "start=\"0\"", "area=\"1\" offset=\"0x110\"", "area=\"0\" offset=\"0x110\""));
      Run(Check);
      Assert.Equal(SampleFindings.Where(f => f.Item2 != 0).OrderBy(f => f), Found()); // area 0 holds code and GVL.g_nCycles
      Assert.Contains(Texts(), t => System.Text.RegularExpressions.Regex.IsMatch(t, "^" + string.Format(Strings.InfoNItemsCheckedMErrors, @"\d+", 7) + "$"));
    }

    [Fact]
    public void ActivatedFindingOpensTheMemoryViewAtItsSegmentMarkedSuspicious()
    {
      Open(true, true);
      Run(Check);
      ((IMessageWithCustomActivationMethod)Findings().Single(m => m.Offset == 0x3E)).Activate();
      var view = ActiveMemoryView();
      Assert.Equal((1, 0x3CL), (view.Area, view.Offset)); // the view starts at the offset aligned to the pointer size
      // Only the found offset is marked; 0x3C, where the view starts because 0x3E is rounded down
      // to a multiple of 4, is not.
      Assert.True(view.Model.MetaData[0x3E].IsSuspicious);
      Assert.False(view.Model.MetaData[0x3C].IsSuspicious);
    }

    [Fact]
    public void LoadReportsTheRefusedMemoryCheckValues()
    {
      Open(false, false);
      // Loading without login already reports both refused attribute values, in the sample's
      // order, each after its full variable name.
      var errors = Session.MessageStorage.Messages.Where(m => m.Message.Severity == Severity.ERROR).Select(m => m.Message.Text).ToList();
      Assert.Equal(2, errors.Count);
      Assert.StartsWith("App.GVL.g_bWrongScope: " + Strings.ErrAttrWrongScope, errors[0]);
      Assert.StartsWith("App.GVL.g_bWrongValue: " + Strings.ErrAttrInvalidValue, errors[1]);
    }

    [Fact]
    public void WithoutIgnoreAndIsBufferTheirVariablesGetFindings()
    {
      // Removes every ignore attribute and the is_buffer attribute of the element at offset 6.
      Open(false, true, Modified("<Attribute name=\"memory_check\" value=\"ignore\" />", "",
        "offset=\"6\"><Attribute name=\"memory_check\" value=\"is_buffer\" />", "offset=\"6\">"));
      Run(Check);
      // bSpare holds 9 (no BOOL); pBuffer points to an odd address inside stData.abyBuffer
      Assert.Equal(new[] { (1u, 1, 0xBC), (5u, 1, 0xB0) }, Found().Except(SampleFindings));
      // Except drops the sample findings; the count shows all eight remain beside the two new
      // ones.
      Assert.Equal(SampleFindings.Length + 2, Found().Count());
    }

    [Fact]
    public void EnabledBreakpointSkipsTheCodeCheckOfItsPou()
    {
      Open(false, true);
      Run(Check);
      Assert.Contains((11u, 0, 0), Found());
      IBPManager7 manager = Session.BreakpointManager;
      var plcPrg = new Guid("{5A1E0101-0000-4000-8000-000000000001}");
      // Sets a breakpoint in the POU that has PLC_PRG's GUID.
      manager.SetBreakpoint(manager.CreateBreakpoint(Session.ActiveApplication, HostSession.ProjectHandle, plcPrg, 16, new[] { "App.PLC_PRG" },
        null, HitCountCondition.Always, 0, false, null, null, null));
      Run(Check);
      // Only finding 11 disappears, and the storage must hold this run's findings alone, none of
      // the first run's.
      Assert.Equal(SampleFindings.Where(f => f.Item1 != 11).OrderBy(f => f), Found());
    }
  }
}
