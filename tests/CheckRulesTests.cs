/*
 * Unit tests that feed hand-made byte arrays to single Checkable objects and assert whether each
 * check passes, against one fake ICheckerContext that answers address, variable and interface
 * questions from fixed ranges and a dictionary. Every check goes through Check, which first
 * empties the process-wide Messages store, so the helpers at the end see only what the latest
 * check left there. Those helpers read the store's private static list by reflection. The context
 * is static and shared by all tests of the class, and variable entries added by one test stay for
 * the others; the addresses the tests add all differ.
 */
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.MemoryTools.Checks;
using Xunit;

namespace ElreVia.Tests
{
  /// <summary>The rules each kind of Checkable rests on: a right and a wrong value per kind.</summary>
  public class CheckRulesTests
  {
    /// <summary>Area 1 starts at 0x1000 and is 0x1000 long; a buffer lies at 0x3000; variables by address.</summary>
    class Context : ICheckerContext
    {
      /// <summary>
      /// Variable entries by absolute address; only the compatibility test, the two name lookups
      /// and GetVariablesAt read it.
      /// </summary>
      public readonly Dictionary<ulong, VarEntry[]> Vars = new Dictionary<ulong, VarEntry[]>();
      public int PointerSize => 4;
      /// <summary>
      /// Intel order matches what Le produces on a little-endian host.
      /// </summary>
      public ByteOrder ByteOrder => ByteOrder.Intel;
      /// <summary>
      /// Only 0x1000 to 0x1FFF is valid, so 0x1008 is valid while 0x3003 and 0x5000 are not.
      /// </summary>
      public bool IsValidAddress(ulong address) => address >= 0x1000 && address < 0x2000;
      /// <summary>
      /// The area is ignored: every offset counts from 0x1000.
      /// </summary>
      public ulong GetAbsoluteAddress(int area, int offset) => 0x1000 + (ulong)offset;
      public ulong GetAbsoluteAddress(int area, ulong offset) => 0x1000 + offset;
      /// <summary>
      /// Compatible only where variables are listed and the address is a multiple of 8: 0x1010
      /// passes, 0x1014 (remainder 4) does not.
      /// </summary>
      public bool HasCompatibleTypeAt(IScope2 scope, ICompiledType2 type, ulong address) => Vars.ContainsKey(address) && address % 8 == 0;
      public bool HasVariableWithNameAt(string name, ulong address) => GetVariablesAt(address).Any(v => v.Name == name);
      public bool HasVariableWithNamePrefixAt(string prefix, ulong address) => GetVariablesAt(address).Any(v => v.Name.StartsWith(prefix));
      /// <summary>
      /// Only instance 7 implements interface 9; every other pair is refused.
      /// </summary>
      public bool InstanceImplementsInterface(int instanceID, int interfaceID) => instanceID == 7 && interfaceID == 9;
      /// <summary>
      /// An unknown address gives an empty sequence, so the name lookups above return false there.
      /// </summary>
      public IEnumerable<VarEntry> GetVariablesAt(ulong address) => Vars.TryGetValue(address, out var v) ? v : new VarEntry[0];
      public ICodeRelocater2 Relocator => null;
      /// <summary>
      /// Sixteen bytes from 0x3000 count as a buffer; 0x3003 lies here though it is neither valid
      /// nor a multiple of 4.
      /// </summary>
      public bool IsBufferAddress(ulong address) => address >= 0x3000 && address < 0x3010;
      public int GetInterfaceOffset(IVirtualFunctionTable2 vftable, int id) => 0;
    }

    static readonly Context Ctx = new Context();

    /// <summary>
    /// BitConverter uses the host's byte order, so 0x1234 becomes 34 12 00 00 on a little-endian
    /// machine.
    /// </summary>
    static byte[] Le(uint v) => System.BitConverter.GetBytes(v);

    static bool Check(ICheckable item, byte[] data)
    {
      Messages.Clear();
      return item.Check(data);
    }

    [Fact]
    public void ScalarsAndStrings()
    {
      // 1 is accepted as a BOOL and 5 is not.
      Assert.True(Check(new CheckableBool(Ctx, "b", 1, 0, 1), new byte[] { 1 }));
      Assert.False(Check(new CheckableBool(Ctx, "b", 1, 0, 1), new byte[] { 5 }));
      // A 4-byte string passes with a zero byte inside and fails when all four bytes are
      // characters.
      Assert.True(Check(new CheckableString(Ctx, "s", 1, 0, 4), new byte[] { 65, 66, 0, 9 }));
      Assert.False(Check(new CheckableString(Ctx, "s", 1, 0, 4), new byte[] { 65, 66, 67, 68 }));
      // The passing wide string is the unit 0x0041 then a zero unit; in the failing data neither
      // little-endian two-byte unit is zero.
      Assert.True(Check(new CheckableWString(Ctx, "w", 1, 0, 4), new byte[] { 65, 0, 0, 0 }));
      Assert.False(Check(new CheckableWString(Ctx, "w", 1, 0, 4), new byte[] { 0, 65, 65, 0 }));
    }

    [Fact]
    public void ImplicitFunctionPointerMustHoldTheCodeAddress()
    {
      // The stored pointer must equal the code address given last; 0x1238 is 4 bytes off.
      Assert.True(Check(new CheckableImplicitFunctionPointer(Ctx, "f", 1, 0, 4, 0x1234), Le(0x1234)));
      Assert.False(Check(new CheckableImplicitFunctionPointer(Ctx, "f", 1, 0, 4, 0x1234), Le(0x1238)));
    }

    [Fact]
    public void DataPointersAreNullAlignedValidOrIntoABuffer()
    {
      var p = new CheckableDataPointer(Ctx, "p", 1, 0, 4, 4, false);
      // One object serves the first four checks: null passes, 0x1008 is valid and a multiple of 4,
      // 0x3003 is in the buffer, 0x1002 is valid but 2 off a multiple of 4 and fails.
      Assert.True(Check(p, Le(0)));
      Assert.True(Check(p, Le(0x1008)));
      Assert.True(Check(p, Le(0x3003)));
      Assert.False(Check(p, Le(0x1002)));
      // 0x5000 is neither valid nor a buffer; the failure's message must name the item "p".
      Assert.False(Check(new CheckableDataPointer(Ctx, "p", 1, 0, 4, 4, false), Le(0x5000)));
      Assert.Contains("p", Messages_Text());
    }

    [Fact]
    public void TypedPointerNeedsACompatibleTargetWhereVariablesAreKnown()
    {
      Ctx.Vars[0x1010] = new[] { new VarEntry("GVL.x", null) };
      Ctx.Vars[0x1014] = new[] { new VarEntry("GVL.y", null) };
      // 0x1010 has variables and fits the type; 0x1100 has no known variables and passes; 0x1014
      // has variables but fails the multiple-of-8 test.
      Assert.True(Check(new CheckableTypedDataPointer(Ctx, "p", 1, 0, 4, 4, null, null, false), Le(0x1010)));
      Assert.True(Check(new CheckableTypedDataPointer(Ctx, "p", 1, 0, 4, 4, null, null, false), Le(0x1100)));
      Assert.False(Check(new CheckableTypedDataPointer(Ctx, "p", 1, 0, 4, 4, null, null, false), Le(0x1014)));
      // With the last argument true, the unknown address 0x1100 fails too.
      Assert.False(Check(new CheckableTypedDataPointer(Ctx, "p", 1, 0, 4, 4, null, null, true), Le(0x1100)));
    }

    [Fact]
    public void InterfaceAndVFTablePointersMustPointToTheirEntries()
    {
      // The suffix 7 is the instance that the context lets implement interface 9.
      Ctx.Vars[0x1020] = new[] { new VarEntry("__INTERFACEPOINTER__7", null) };
      Ctx.Vars[0x1040] = new[] { new VarEntry("VFTABLE__7", null) };
      Assert.True(Check(new CheckableInterfacePointer(Ctx, "i", 1, 0, 4, 4, 9), Le(0x1020)));
      // Instance 7 does not implement interface 5, so the same pointer fails.
      Assert.False(Check(new CheckableInterfacePointer(Ctx, "i", 1, 0, 4, 4, 5), Le(0x1020)));
      Assert.True(Check(new CheckableVFTablePointer(Ctx, "v", 1, 0, 4, 4, 9), Le(0x1040)));
      Assert.False(Check(new CheckableVFTablePointer(Ctx, "v", 1, 0, 4, 4, 9), Le(0)));
      // Instance 7 matches the suffix of VFTABLE__7 and passes; 8 does not.
      Assert.True(Check(new CheckableInstanceVFTablePointer(Ctx, "fb", 1, 0, 4, 4, 7), Le(0x1040)));
      Assert.False(Check(new CheckableInstanceVFTablePointer(Ctx, "fb", 1, 0, 4, 4, 8), Le(0x1040)));
    }

    [Fact]
    public void ConstBlobComparesChunkByChunkAndRelocates()
    {
      var blob = new CheckableConstBlob(Ctx, "c", 1, 0, 4, new byte[] { 1, 2, 3, 4 }, null, 0, true);
      // A matching first chunk gives null, no verdict yet; the chunk at offset 2 completes the
      // blob and gives true.
      Assert.Null(blob.CheckChunk(new byte[] { 1, 2 }, 0));
      Assert.True(blob.CheckChunk(new byte[] { 3, 4 }, 2));
      // A changed last byte fails and leaves WrnConstantChanged as the latest memory check
      // message.
      Assert.False(Check(new CheckableConstBlob(Ctx, "c", 1, 0, 4, new byte[] { 1, 2, 3, 4 }, null, 0, true), new byte[] { 1, 2, 3, 5 }));
      Assert.Equal(CheckMessageIDs.WrnConstantChanged.ToString(), LastWarningId());
    }

    [Fact]
    public void PointerAddressFollowsTheByteOrder()
    {
      var data = new byte[] { 0, 0x12, 0x34, 0x56, 0x78 };
      // Four bytes from index 1: Intel takes the lowest first (0x78563412), Motorola the highest
      // first (0x12345678); two Intel bytes give 0x3412.
      Assert.Equal(0x78563412UL, Checkable.GetPointerAddress(data, 1, 4, ByteOrder.Intel));
      Assert.Equal(0x12345678UL, Checkable.GetPointerAddress(data, 1, 4, ByteOrder.Motorola));
      Assert.Equal(0x3412UL, Checkable.GetPointerAddress(data, 1, 2, ByteOrder.Intel));
    }

    [Fact]
    public void MemoryCheckAttributeValuesAndScopes()
    {
      var attribute = new MemoryCheckAttribute();
      // "ignore" is accepted on a declaration variable, "is_buffer" only on a field; the error for
      // the refused scope must mention "ignore".
      Assert.True(attribute.CheckValue("ignore", AttributeScope.DeclarationVariable, null, null, out var error));
      Assert.True(attribute.CheckValue("is_buffer", AttributeScope.Field, null, null, out error));
      Assert.False(attribute.CheckValue("is_buffer", AttributeScope.DeclarationVariable, null, null, out error));
      Assert.Contains("ignore", error);
      // An unknown value is refused on a field and named in its error.
      Assert.False(attribute.CheckValue("skip", AttributeScope.Field, null, null, out error));
      Assert.Contains("skip", error);
    }

    static string Messages_Text() => string.Join("\n", Pending().Select(m => m.Text));

    /// <summary>
    /// The latest MemoryCheckMessage's number as a CheckMessageIDs name; Last throws when the store
    /// holds none.
    /// </summary>
    static string LastWarningId() => ((CheckMessageIDs)Pending().OfType<MemoryCheckMessage>().Last().Number.Value).ToString();

    /// <summary>
    /// Reads the private static list behind Messages, holding what arrived since the last Clear.
    /// </summary>
    static IEnumerable<PELTELOR.ElreVia.Core.Messages.IMessage> Pending() =>
      (IEnumerable<PELTELOR.ElreVia.Core.Messages.IMessage>)typeof(Messages).GetField("_messages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
  }
}
