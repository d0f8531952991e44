/*
 * Collects, for one compiled application, which memory areas exist and what lies in them, and
 * renders that as a text dump or as CSV lines. UsageData keeps only areas named by the download
 * info, with their sizes replaced by the download sizes, then files data segments with their free
 * gaps, compiled POUs and static variables under their area, dropping anything that does not fit
 * inside the shrunk area. Every item implements IMemoryItem, so one start address, size, name and
 * type text drive the range check, the sorted listings and the CSV rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using System.IO;

using PELTELOR.ElreVia.MemoryTools;
using PELTELOR.ElreVia.MemoryTools.Common;
using PELTELOR.ElreVia.MemoryTools.MemoryUsage;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.MemoryTools.MemoryUsage
{
    #region POD-Klassen

    /// <summary>
    /// A free stretch inside a data segment, built from the segment's gap list; it is kept only
    /// when it fits inside the owning area.
    /// </summary>
    internal class GapInfo : IMemoryItem
    {
        public ulong Size { get; set; }
        public ulong StartAddress { get; set; }

        public string Dump()
        {
            string sizestr = Common.Utilities.FormatByteValue(this.Size);

            return string.Format(Strings.DumpGapInfo, this.StartAddress, sizestr);
        }

        public string Name { get { return Strings.GapName; } }
        public string ItemType { get { return "Gap"; } }
    }


    public class SegmentInfo : IMemoryItem
    {
        private MemoryItemCollection<GapInfo> _gaps = new MemoryItemCollection<GapInfo>();

        /// <summary>
        /// Flags left out of FlagsAsString; All is among them because its bits overlap any flag the
        /// segment has, so it would otherwise always be listed.
        /// </summary>
        static readonly LHashSet<DataSegmentFlags> FlagsToIgnore;


        static SegmentInfo()
        {
            LHashSet<DataSegmentFlags> flagsToIgnore = new LHashSet<DataSegmentFlags>();

            flagsToIgnore.Add(DataSegmentFlags.All);
            flagsToIgnore.Add(DataSegmentFlags.Reserved);
            flagsToIgnore.Add(DataSegmentFlags.None);
            flagsToIgnore.Add(DataSegmentFlags.Remanent);

            FlagsToIgnore = flagsToIgnore;
        }

        public SegmentInfo(IDataSegment segment, AreaInfo area)
        {
            ulong maxContiguous = (ulong)segment.MaxContiguosMemory;
            ulong size = (ulong)segment.Size;
            // Holds the segment size minus SizeAllocated, the base against which the largest
            // contiguous block is measured below.
            ulong freeSize = size - (ulong)segment.SizeAllocated;

            this.StartAddress = (ulong)segment.Address;
            this.Size = size;
            this.Flags = segment.Flags;
            this.MaxContiguous = maxContiguous;

            this._gaps = new MemoryItemCollection<GapInfo>();
            foreach (IMemManGap gap in segment.Gaps)
            {
                GapInfo gapInfo = new GapInfo()
                {
                    Size = (ulong)gap.Size,
                    StartAddress = (ulong)gap.Offset
                };

                // Gaps are checked against the area after shrinking, so a gap reaching past the
                // shortened end is not kept.
                if (UsageData.InAreaAfterShrinking(gapInfo, area))
                {
                    this._gaps.Add(gapInfo);
                }
            }

            // One minus the share of that base covered by the largest contiguous block: size 1000,
            // SizeAllocated 600 and MaxContiguosMemory 100 give a base of 400 and 1 - 100/400 =
            // 0.75. A zero base is reported as 1.0 instead of being divided by.
            this.Fragmentation = (freeSize == 0)
                ? 1.0
                : 1 - ( (double)maxContiguous / (double)freeSize);
        }


        /// <summary>
        /// Gaps are stored unordered; these properties return them sorted by ascending address or
        /// by descending size on each call.
        /// </summary>
        internal IEnumerable<GapInfo> GapsByAddress
        {
            get
            {
                return this._gaps.ByAddressAsc();
            }
        }

        internal IEnumerable<GapInfo> GapsBySize
        {
            get
            {
                return this._gaps.BySizeDesc();
            }
        }


        public ulong StartAddress
        {
            get;
            private set;
        }

        
        public ulong Size
        {
            get;
            private set;
        }


        public DataSegmentFlags Flags
        {
            get;
            private set;
        }


        public ulong MaxContiguous
        {
            get;
            private set;
        }


        public double Fragmentation
        {
            get;
            private set;
        }

        
        public ulong EndAddress
        {
            get
            {
                // Exclusive end, one past the last byte: start 0x100 and size 0x40 give 0x140.
                return this.StartAddress + this.Size;
            }
        }

        public string FlagsAsString
        {
            get
            {
                LSortedList<string, string> list = new LSortedList<string, string>();
                // Every enum value whose bits overlap the segment's flags is listed unless it is
                // in the ignore set; names are gathered in an LSortedList keyed by the name and
                // then joined with ' | '.
                foreach (DataSegmentFlags flag in Enum.GetValues(typeof(DataSegmentFlags)))
                {
                    if (!FlagsToIgnore.Contains(flag) && (flag & this.Flags) != 0)
                    {
                        string val = Enum.GetName(typeof(DataSegmentFlags), flag);
                        list.Add(val, val);
                    }
                }

                return string.Join(" | ", list.Values);
            }
        }


        /// <summary>
        /// A segment is named by its flag text in both the dump and the CSV.
        /// </summary>
        public string Name { get { return this.FlagsAsString; } }

        public string ItemType { get { return "Segment"; } }


        public string Dump()
        {
            string sizestr = Common.Utilities.FormatByteValue(this.Size);

            return string.Format(Strings.DumpSegmentDataFmt,
                            this.FlagsAsString,
                            this.StartAddress,
                            this.EndAddress,
                            sizestr,
                            this.Fragmentation);
        }
    }


    public class AreaInfo : IMemoryItem
    {
        /// <summary>
        /// Upper limits on how many of the largest compiled POUs and variables each area's dump
        /// lists.
        /// </summary>
        const int N_CPOUS_IN_DUMP = 5;
        const int N_VARS_IN_DUMP = 5;

        private MemoryItemCollection<SegmentInfo> _segments = new MemoryItemCollection<SegmentInfo>();

        private MemoryItemCollection<CPOUInfo> _cpous = new MemoryItemCollection<CPOUInfo>();

        private MemoryItemCollection<VarInfo> _vars = new MemoryItemCollection<VarInfo>();

        public AreaInfo(IArea area)
        {
            this.Index = area.Index;
            this.StartAddress = (ulong)area.StartAddress;
            this.Size = (ulong)area.Size;
        }



        public int Index
        {
            get;
            private set;
        }


        public ulong StartAddress
        {
            get;
            private set;
        }


        /// <summary>
        /// Settable inside the assembly so CollectAreas can replace the data manager's size with
        /// the size from the download info.
        /// </summary>
        public ulong Size
        {
            get;
            internal set;
        }


        public ulong EndAddress
        {
            get
            {
                return this.StartAddress + this.Size;
            }
        }


        public string Name
        {
            get
            {
                return string.Format(Strings.AreaNLabel, this.Index);
            }
        }


        public string ItemType
        {
            get
            {
                return "Area";
            }
        }


        public IEnumerable<SegmentInfo> SegmentsByAddress
        {
            get
            {
                return this._segments.ByAddressAsc();
            }
        }


        public IEnumerable<SegmentInfo> SegmentsBySize
        {
            get
            {
                return this._segments.BySizeDesc();
            }
        }


        public void AddSegment(SegmentInfo segment)
        {
            this._segments.Add(segment);
        }


        public IEnumerable<CPOUInfo> CPOUsBySize
        {
            get
            {
                return this._cpous.BySizeDesc();
            }
        }


        public IEnumerable<CPOUInfo> CPOUsByAddress
        {
            get
            {
                return this._cpous.ByAddressAsc();
            }
        }


        public IEnumerable<VarInfo> VarsByAddress
        {
            get
            {
                return this._vars.ByAddressAsc();
            }
        }


        public void AddCPOU(CPOUInfo cpou)
        {
            this._cpous.Add(cpou);
        }


        public IEnumerable<VarInfo> VarsBySize
        {
            get
            {
                return this._vars.BySizeDesc();
            }
        }


        public void AddVariable(VarInfo var)
        {
            this._vars.Add(var);
        }

        public IEnumerable<string> Dump()
        {
            string sizestr = Common.Utilities.FormatByteValue(this.Size);

            // Lines are produced lazily as the caller enumerates: the area line, each segment in
            // address order followed by a gaps heading and its gaps, then the largest POUs and
            // variables.
            yield return string.Format(Strings.DumpAreaDataFmt,
                                    this.Index,
                                    this.StartAddress,
                                    this.EndAddress,
                                    sizestr);

            foreach (SegmentInfo segment in this.SegmentsByAddress)
            {
                yield return segment.Dump();
                yield return Strings.DumpGapsTitle;
                foreach (GapInfo gap in segment.GapsByAddress)
                {
                    yield return gap.Dump();
                }
            }


            IEnumerable<CPOUInfo> nLargestCPOUs = this.CPOUsBySize.Take(N_CPOUS_IN_DUMP);
            if (nLargestCPOUs.Any())
            {
                // The number of POUs actually taken, e.g. 3 when the area holds only three, so the
                // heading matches the list under it.
                int nCPOUsInDump = Math.Min(nLargestCPOUs.Count(), N_CPOUS_IN_DUMP);
                yield return string.Format(Strings.DumpCPOUsTitle, nCPOUsInDump);
                foreach (CPOUInfo cpou in nLargestCPOUs)
                {
                    yield return cpou.Dump();
                }
            }


            IEnumerable<VarInfo> nLargestVars = this.VarsBySize.Take(N_VARS_IN_DUMP);
            if (nLargestVars.Any())
            {
                // Same as for the POUs: the heading states how many variables follow, at most
                // N_VARS_IN_DUMP.
                int nVarsInDump = Math.Min(nLargestVars.Count(), N_VARS_IN_DUMP);
                yield return string.Format(Strings.DumpVarsTitle, nVarsInDump);
                foreach (VarInfo var in nLargestVars)
                {
                    yield return var.Dump();
                }
            }
        }
    }


    public class CPOUInfo : IMemoryItem
    {
        public CPOUInfo(ICompileContext12 comcon, ICompiledPOU cpou)
        {
            // Size is the compiled code size; Area and StartAddress come from the code's location,
            // which CollectCPOUs has checked is present.
            this.Size = (uint)cpou.CompiledCode.CodeSize;

            ISignature sign = comcon.GetSignatureById(cpou.SignatureId);
            // While hiding of hidden symbols is switched on, a POU whose signature counts as
            // hidden gets a placeholder name instead of its real path.
            if (GlobalState.hideHiddenSymbols && sign != null && APEnvironment.LanguageModelMgr.IsHiddenSignature(sign, GUIHidingFlags.AllowedForArea))
            {
                this.Name = Strings.HiddenCPOU;
            }
            else
            {
                // Starts from the POU's own name and pushes the name of each ancestor signature,
                // following ParentSignatureId until no signature is found; the signature's own
                // name is not pushed, only those of its parents. The collected names are joined
                // with dots.
                LStack<string> names = new LStack<string>(new string[] { cpou.Name });
                ISignature currentSign = sign;
                while (currentSign != null)
                {
                    currentSign = comcon.GetSignatureById(currentSign.ParentSignatureId);
                    if (currentSign != null)
                    {
                        names.Push(currentSign.Name);
                    }
                }
                this.Name = string.Join(".", names);
            }

            this.Area = cpou.CompiledCode.Location.Area;
            this.StartAddress = (ulong)cpou.CompiledCode.Location.Offset;
        }


        public ulong Size
        {
            get;
            private set;
        }


        public string Name
        {
            get;
            private set;
        }


        public int Area
        {
            get;
            private set;
        }


        public ulong StartAddress
        {
            get;
            private set;
        }


        public string Dump()
        {
            string sizestr = Common.Utilities.FormatByteValue(this.Size);

            return string.Format(Strings.DumpCPOUFmt,
                                this.Name,
                                this.Area,
                                this.StartAddress,
                                sizestr);
        }

        public string ItemType { get { return "Compiled POU"; } }
    }


    public class VarInfo : IMemoryItem
    {
        public VarInfo(ICompileContext comcon, ISignature sign, IVariable var)
        {
            ICompiledType type = var.Type as ICompiledType;
            // The type size depends on the scope of the declaring signature within this
            // application, so a scope is built for each variable.
            IScope scope = APEnvironment.LanguageModelMgr.CreateScope(sign, comcon.ApplicationGuid);
            this.Size = (ulong)type.Size(scope);
            // A variable is shown under a placeholder when either its signature or the variable
            // itself counts as hidden, and only while hiding is switched on.
            if (GlobalState.hideHiddenSymbols && (APEnvironment.LanguageModelMgr.IsHiddenSignature(sign, GUIHidingFlags.AllowedForArea) || APEnvironment.LanguageModelMgr.IsHiddenVariable(var, GUIHidingFlags.AllowedForArea)))
            {
                this.Name = Strings.HiddenVar;
            }
            else
            {
                // Visible variables are named by the declaring signature and the variable, both by
                // OrgName, joined with a dot.
                this.Name = sign.OrgName + "." + var.OrgName;
            }
            this.Type = type.ToString();
            this.Area = var.DataLocation.Area;
            this.StartAddress = (ulong)var.DataLocation.Offset;
        }


        public ulong Size
        {
            get;
            private set;
        }


        public string Name
        {
            get;
            private set;
        }


        public string Type
        {
            get;
            private set;
        }


        public int Area
        {
            get;
            private set;
        }


        public ulong StartAddress
        {
            get;
            private set;
        }

        public string ItemType { get { return "Variable"; } }

        public string Dump()
        {
            string sizestr = Common.Utilities.FormatByteValue(this.Size);

            return string.Format(Strings.DumpVarFmt,
                                this.Name,
                                this.Type,
                                this.Area,
                                this.StartAddress,
                                sizestr);
        }
    }

    #endregion

    /// <summary>
    /// US24035: Bereitstellung der für die Anzeige relevanten Daten gemäß Spezifikation.
    /// </summary>
    public class UsageData
    {
        /// <summary>
        /// Header row of the CSV; ToCSV(int, IMemoryItem) writes the fields of each row in this
        /// order.
        /// </summary>
        private static readonly string[] Columns = new string[] { "Area", "Type", "Name", "Offset", "Size" };
        private static readonly string Separator = ",";

        private Guid _appGuid;

        /// <summary>
        /// Areas keyed by index; only areas listed in the download info end up here, and all items
        /// are filed under them.
        /// </summary>
        private LSortedList<int, AreaInfo> _areas = new LSortedList<int, AreaInfo>();


        public UsageData(ICompileContext12 comcon)
        {
            // A missing compile context is refused at construction, so every UsageData holds
            // collected data.
            if (comcon == null)
            {
                throw new ArgumentException();
            }

            this._appGuid = comcon.ApplicationGuid;

            this.Collect(comcon);
        }


        private void Collect(ICompileContext12 comcon)
        {
            IDataManager4 dataman = comcon.GetDataManager();
            if (dataman == null)
            {
                throw new ArgumentException();
            }


            this._areas.Clear();


            // Order matters: segments, POUs and variables are filed into areas by index and
            // checked against area sizes, so the areas must exist first.
            this.CollectAreas(dataman);
            this.CollectSegments(dataman);
            this.CollectCPOUs(comcon);
            this.CollectVariables(comcon);
        }


        private void CollectAreas(IDataManager4 dataman)
        {
            //US24035 §The areas to determine the real size of the spaces
            //        must be dynamically allocated to all applications.

            LDictionary<int, ulong> shrinkedAreaSizes = GetAreaSizesAfterShrinking(_appGuid);

            foreach (IArea area in dataman.Areas)
            {
                AreaInfo areaInfo = new AreaInfo(area);

                // Areas absent from the download info are skipped entirely, and everything found
                // in them later is dropped as well.
                if (shrinkedAreaSizes.ContainsKey(area.Index))
                {
                    shrinkedAreaSizes.TryGetValue(area.Index, out ulong size);
                    areaInfo.Size = size;

                    this._areas.Add(area.Index, areaInfo);
                }
            }
        }


        internal static LDictionary<int, ulong> GetAreaSizesAfterShrinking(Guid appGuid)
        {
            LDictionary<int, ulong> areaSizes = new LDictionary<int, ulong>();

            // The application's download info supplies the area sizes after shrinking, keyed by
            // area index.
            IDownloadInfo dnldInfo = APEnvironment.LMServiceProvider.CompileService.GetDownloadInfo(appGuid, false, false);

            foreach (IArea dnldInfoArea in dnldInfo.Areas)
            {
                areaSizes.Add(dnldInfoArea.Index, (ulong)dnldInfoArea.Size);
            }

            return areaSizes;
        }


        internal static bool InAreaAfterShrinking(IMemoryItem item, AreaInfo area)
        {
            // Compares exclusive ends: an area at 0 with size 0x1000 ends before 0x1000, so an
            // item at 0xF00 with size 0x200, ending before 0x1100, is rejected, while one with size
            // 0x100, ending before 0x1000, is kept; an area of size 0 keeps nothing.
            ulong areaEnd = area.StartAddress + area.Size;
            ulong itemEnd = item.StartAddress + item.Size;

            return item.StartAddress < areaEnd && itemEnd <= areaEnd;
        }


        private void CollectSegments(IDataManager4 dataman)
        {
            foreach (IDataSegment dataSegment in dataman.DataSegments)
            {
                // A segment is taken only when its area was collected; after its gap list is built
                // it is kept only if it still fits inside the shrunk area.
                if (dataSegment.Size >= 0 && this._areas.ContainsKey(dataSegment.Area))
                {
                    AreaInfo areaInfo = this._areas[dataSegment.Area];

                    SegmentInfo segment = new SegmentInfo(dataSegment, areaInfo);

                    if (InAreaAfterShrinking(segment, areaInfo))
                    {
                        areaInfo.AddSegment(segment);
                    }
                }
            }
        }
        
        private void CollectCPOUs(ICompileContext12 comcon)
        {
            foreach (var item in comcon.GetAllCompiledPOUsEx())
            {
                // POUs without compiled code or without a code location have no address to place,
                // so they are skipped.
                if (item.CompiledCode != null && item.CompiledCode.Location != null) //offline builds convert everything, we don't need this information here
                {
                    CPOUInfo cpou = new CPOUInfo(comcon, item);

                    // A POU whose area is not collected or that runs past the shrunk area's end is
                    // not listed.
                    if (this._areas.ContainsKey(cpou.Area) && InAreaAfterShrinking(cpou, this._areas[cpou.Area]))
                    {
                        this._areas[cpou.Area].AddCPOU(cpou);
                    }
                }
            }
        }


        private void CollectVariables(ICompileContext12 comcon)
        {
            // Every variable of every signature is examined; only those with an absolute data
            // location in a collected area that are neither constants nor temporaries are
            // measured.
            foreach (ISignature sign in comcon.GetAllSignaturesFlatEx())
            {
                foreach (IVariable variable in sign.All)
                {
                    //US 25149
                    if (variable.DataLocation != null
                            && variable.DataLocation.IsRelativ == false
                            && variable.HasFlag(VarFlag.Constant) == false
                            && variable.HasFlag(VarFlag.Temp) == false
                            && this._areas.ContainsKey(variable.DataLocation.Area))
                    {
                        VarInfo varInfo = new VarInfo(comcon, sign, variable);


                        // The range check needs the variable's size, so it runs only after VarInfo
                        // has computed it.
                        if (InAreaAfterShrinking(varInfo, this._areas[varInfo.Area]))
                        {
                            this._areas[varInfo.Area].AddVariable(varInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// US24046: Dump der ermittelten Werte gemäß Spezifikation
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> Dump()
        {
            // Areas are dumped in the order of the index-keyed list, each contributing all of its
            // own lines.
            foreach (AreaInfo areaInfo in this._areas.Values)
            {
                foreach (string str in areaInfo.Dump())
                {
                    yield return str;
                }
            }
        }

        public IEnumerable<AreaInfo> Areas
        {
            get
            {
                // Yields lazily, so callers see the area list as it stands when they enumerate.
                foreach (AreaInfo areaInfo in this._areas.Values)
                {
                    yield return areaInfo;
                }
            }
        }


        public IEnumerable<AreaInfo> AreasBySizeDesc
        {
            get
            {
                // Sorts ascending and then reverses, so areas of equal size appear in the reverse
                // of their order in the list.
                return this._areas.Values.OrderBy(a => a.Size).Reverse();
            }
        }

        private string ToCSV(int areaIx, IMemoryItem item)
        {
            // One row per item: area index, type text, name, start address and size, both numbers
            // in decimal.
            string[] fields = new string[] { areaIx.ToString(),
                                          item.ItemType,
                                          item.Name,
                                          item.StartAddress.ToString(),
                                          item.Size.ToString()};
            return string.Join(Separator, fields);
        }

        /// <summary>
        /// Returns a CSV consisting of
        /// Area | Type | Name | Offset | Size
        /// </summary>
        public string[] ToCSV()
        {
            LList<string> lines = new LList<string>();

            // The first line names the separator so that spreadsheet programs split the columns on
            // it.
            lines.Add("SEP=" + Separator);

            lines.Add(string.Join(Separator, Columns));

            // For each area the rows are its own line, each segment followed by its gaps in
            // address order, then its compiled POUs and its variables in address order.
            foreach (AreaInfo area in _areas.Values)
            {
                lines.Add(ToCSV(area.Index, area));

                foreach (SegmentInfo segment in area.SegmentsByAddress)
                {
                    lines.Add(ToCSV(area.Index, segment));

                    foreach (GapInfo gap in segment.GapsByAddress)
                    {
                        lines.Add(ToCSV(area.Index, gap));
                    }
                }

                foreach (CPOUInfo cpou in area.CPOUsByAddress)
                {
                    lines.Add(ToCSV(area.Index, cpou));
                }

                foreach (VarInfo var in area.VarsByAddress)
                {
                    lines.Add(ToCSV(area.Index, var));
                }
            }

            return lines.ToArray();
        }

        public void SaveToCSV(string path)
        {
            // All lines are built before the file is touched, so a failure while building them
            // leaves any existing file in place.
            string[] lines = ToCSV();
            // An existing target is removed first; a path naming a directory is refused with an
            // ArgumentException instead of being deleted.
            if (AuthFile.Exists(path))
            {
                if ((AuthFile.GetAttributes(path) & FileAttributes.Directory) != 0)
                {
                    throw new ArgumentException(string.Format(Strings.PathIsDirectory, path));
                }

                AuthFile.Delete(path);
            }

            // If the file is still there after the delete, writing stops with an IOException
            // instead of writing over it.
            if (AuthFile.Exists(path))
            {
                throw new System.IO.IOException(string.Format(Strings.FileStillExists, path));
            }

            AuthFile.WriteAllLines(path, lines);
        }
    }
}
