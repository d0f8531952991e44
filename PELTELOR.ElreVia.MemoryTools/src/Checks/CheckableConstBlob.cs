/*
 * Compares memory bytes with bytes known from compilation: either a POU's compiled code or a
 * constant's value. CreateForCPOU writes the POU's code through a BinaryWriter, returns null with
 * an info message when there is no code, and decides whether the checked location is the code's
 * own. The expected bytes are built by RelocationHelper.Relocate on first use, after which the
 * unrelocated blob is dropped. CheckChunk replaces the base class's collecting behaviour and
 * compares each chunk as it arrives, so a large block is never held whole. Check sends a single
 * buffer through the same path.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.MemoryTools.Common;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    /// <summary>
    /// Compares memory with bytes known from compilation: a POU's code at its own location, or
    /// the value of a constant. Large blocks are compared chunk by chunk.
    /// </summary>
    internal class CheckableConstBlob : Checkable
    {
        /// <summary>
        /// Bytes before relocation, set to null once Expected has been built from them.
        /// </summary>
        byte[] _blob;
        readonly IRelocationList _relocations;
        readonly int _relocationDisplacement;
        readonly bool _isBlobInit;
        readonly bool _isCode;
        /// <summary>
        /// Relocated bytes, built on the first access to Expected.
        /// </summary>
        byte[] _expected;

        public CheckableConstBlob(ICheckerContext context, string name, int area, int offset, int size,
            byte[] blob, IRelocationList relocations, int relocationDisplacement, bool isBlobInit)
            : this(context, name, area, offset, size, blob, relocations, relocationDisplacement, isBlobInit, false)
        {
        }

        CheckableConstBlob(ICheckerContext context, string name, int area, int offset, int size,
            byte[] blob, IRelocationList relocations, int relocationDisplacement, bool isBlobInit, bool isCode)
            : base(context, name, area, offset, size)
        {
            // A null blob becomes an empty array, so Expected always passes an array to Relocate.
            _blob = blob ?? new byte[0];
            _relocations = relocations;
            _relocationDisplacement = relocationDisplacement;
            _isBlobInit = isBlobInit;
            _isCode = isCode;
        }

        /// <summary>
        /// Expects the code of the POU at area/offset: its own code location means a code check,
        /// any other location a constant initialized with that code.
        /// </summary>
        public static CheckableConstBlob CreateForCPOU(ICheckerContext context, string name, int area, int offset, int size,
            ICompiledPOU cpou, int relocationDisplacement)
        {
            var compiledCode = cpou.CompiledCode;
            byte[] code = null;
            if (compiledCode != null)
            {
                using (var stream = new MemoryStream())
                {
                    var writer = new BinaryWriter(stream);
                    compiledCode.GetCode(writer);
                    writer.Flush();
                    code = stream.ToArray();
                }
            }
            // With no code stream, or an empty one, there is nothing to compare: the caller gets
            // null instead of a check, and an info message names the entry.
            if (code == null || code.Length == 0)
            {
                Messages.GenericInfo(string.Format("{0} {1}", Strings.InfoSkipCodeCheck, name));
                return null;
            }
            var location = compiledCode.Location;
            // The location counts as the POU's own code only when both area and offset match.
            // Anything else is treated as a constant holding a copy of the code.
            bool isCode = location != null && location.Area == area && location.Offset == offset;
            var cpou4 = cpou as ICompiledPOU4;
            bool isAbsoluteCode = cpou4 != null && (cpou4.GetFlag(CompiledPOUFlags.fAbsoluteProgram) || cpou4.GetFlag(CompiledPOUFlags.fAbsoluteFunctionBlock));
            // isBlobInit is set for constants and for absolute programs or function blocks. Only
            // isCode decides which warning Report uses.
            return new CheckableConstBlob(context, name, area, offset, size, code, compiledCode.RelocationList,
                relocationDisplacement, !isCode || isAbsoluteCode, isCode);
        }

        /// <summary>
        /// Whether the variable holds a constant whose value lies in memory.
        /// </summary>
        public static bool ShouldPerformCheck(IVariable var, ICompiledType type, IScope scope)
        {
            return var.HasFlag(VarFlag.Constant) && var.DataLocation != null && type != null && type.Size(scope) > 0;
        }

        byte[] Expected
        {
            get
            {
                if (_expected == null)
                {
                    _expected = RelocationHelper.Relocate(Context, _blob, _relocations, _relocationDisplacement, _isBlobInit);
                    _blob = null;
                }
                return _expected;
            }
        }

        public override bool Check(byte[] data)
        {
            // A whole buffer is one chunk at offset 0. A null result, meaning the data ended
            // before all expected bytes were compared, counts as passed.
            return CheckChunk(data, 0) ?? true;
        }

        public override bool? CheckChunk(byte[] data, int chunkOffset)
        {
            var expected = Expected;
            // Only the overlap of Size and the expected bytes is compared. Example: Size 16 with
            // 12 expected bytes compares indices 0 to 11 only.
            int length = Math.Min(Size, expected.Length);
            // end is the absolute index just past this chunk, capped at length. Example:
            // chunkOffset 8, 8 data bytes and length 12 give end 12, so data[0..3] is compared
            // with expected[8..11].
            int end = Math.Min(length, chunkOffset + data.Length);
            for (int i = chunkOffset; i < end; i++)
            {
                // The first differing byte ends the check. Report warns only once for the entry
                // and returns false.
                if (data[i - chunkOffset] != expected[i])
                {
                    return _isCode ? Report(CheckMessageIDs.WrnCodeModified, Strings.WrnCodeModified)
                        : Report(CheckMessageIDs.WrnConstantChanged, Strings.WrnConstantChanged);
                }
            }
            // null asks for further chunks while bytes remain to compare. An empty chunk, or a
            // chunk that reaches length, finishes with true.
            return data.Length > 0 && end < length ? (bool?)null : true;
        }
    }
}
