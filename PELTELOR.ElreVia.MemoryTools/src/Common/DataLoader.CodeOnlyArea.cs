using System;
using System.Text.RegularExpressions;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
    public partial class DataLoader
    {
        static readonly Regex ImplicitFunctionPointerIDRegex = new Regex("^SIGNATURE__(?<id>\\d+)__FP__ADDRESS$");

        /// <summary>
        /// A code-only area holds no pointer to itself: its start is the absolute code address of a POU in it, as
        /// the variable SIGNATURE__&lt;id&gt;__FP__ADDRESS of IMPLICIT_FUNCTION_POINTERS holds it, less the POU's
        /// code offset. False, with 0, where no such pointer into the area exists or it cannot be read.
        /// </summary>
        private bool TryCalculateAreaAddressForCodeOnlyArea(int area, out UInt64 areaStartAddress)
        {
            areaStartAddress = 0;
            ICompileContext10 compileContext = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(_appGuid) as ICompileContext10
                ?? APEnvironment.LanguageModelMgr.GetCompileContext(_appGuid) as ICompileContext10;
            ISignature sig = compileContext?.GetSignature("IMPLICIT_FUNCTION_POINTERS");
            if (sig == null)
                return false;

            IType pointerType = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder().CreateSimpleType(TypeClass.PVoid);
            ByteOrder byteOrder = compileContext.Codegenerator.MotorolaByteOrder ? ByteOrder.Motorola : ByteOrder.Intel;
            foreach (IVariable var in sig.All)
            {
                Match match = ImplicitFunctionPointerIDRegex.Match(var.Name);
                IDataLocation varLoc = var.DataLocation;
                if (!match.Success || varLoc == null || varLoc.IsRelativ)
                    continue;
                ICompiledPOU pou = compileContext.GetCompiledPOUById(int.Parse(match.Groups["id"].Value));
                IDataLocation codeLoc = pou?.CompiledCode?.Location;
                if (codeLoc == null || codeLoc.Area != area)
                    continue;
                try
                {
                    byte[] value = RawDataLoader.LoadFromOnlineApplication(_onlApp, (UInt16)varLoc.Area, varLoc.Offset, compileContext.PointerSize);
                    areaStartAddress = Convert.ToUInt64(APEnvironment.LanguageModelMgr.ConvertRaw(value, pointerType, _appGuid, byteOrder)) - (UInt64)codeLoc.Offset;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }
    }
}
