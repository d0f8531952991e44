/*
 * Reads raw bytes and start addresses of memory areas from a running controller application. The
 * static entry points use IOnlineApplication22 when it is available and otherwise fall back to a
 * private DataLoader, which caps each read at the device's echo payload size. Reads go through
 * RawDataLoader, which watches an absolute address as a temporary monitoring expression built from
 * VarRef, AbsoluteAddressInfo and EmptyExpression, and waits up to five seconds for a good value.
 * Area start addresses come from an online service on new enough runtimes, or else are computed
 * from compile information and a pointer read from the area.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
    public partial class DataLoader
    {
        /// <summary>
        /// When monitoring expressions are read the monitoring service adds overhead,
        /// this constant is used to subtract this overhead from echo service size
        /// </summary>
        public const int MonitoringServiceOverhead = 16;

        /// <summary>
        /// Looked up by GUID through the online manager in the constructor, not taken from the
        /// instance passed to the static methods.
        /// </summary>
        private IOnlineApplication _onlApp;

        /// <summary>
        /// sizeRead can be smaller than sizeToRead when the payload cap applies, and is 0 with an
        /// empty array when the fallback read fails, so larger ranges must be read in pieces.
        /// </summary>
        public static byte[] ReadFromArea(IOnlineApplication onlApp, int pointerSize, int areaIndex, int offset, int sizeToRead, out int sizeRead)
        {
            var oa2 = onlApp as IOnlineApplication22;
            if (oa2 != null)
                return oa2.ReadFromArea(pointerSize, areaIndex, offset, sizeToRead, out sizeRead);
            else
                return new DataLoader(onlApp.ApplicationGuid, areaIndex, pointerSize).ReadArea(offset, sizeToRead, out sizeRead);
        }

        /// <summary>
        /// An address of 0 from the interface counts as unavailable and triggers the fallback; if
        /// every method fails the result is 0, so 0 means the address is unknown.
        /// </summary>
        public static UInt64 GetAreaStartAddress(IOnlineApplication onlApp, int pointerSize, int areaIndex)
        {
            var oa2 = onlApp as IOnlineApplication22;
            UInt64 addr = 0;
            if (oa2 != null)
                addr = oa2.GetAreaStartAddress(pointerSize, areaIndex);
            if (addr == 0)
                addr = new DataLoader(onlApp.ApplicationGuid, areaIndex, pointerSize).ReadAreaAddress(areaIndex);
            return addr;
        }

        Guid _appGuid = Guid.Empty;
        int _pointerSize;
        /// <summary>
        /// null means no read size limit is known.
        /// </summary>
        int? _payloadSize = null;
        int _areaIndex = -1;


        private DataLoader(Guid appGuid, int areaIndex, int pointerSize)
        {
            _appGuid = appGuid;
            _onlApp = APEnvironment.OnlineMgr.GetApplication(_appGuid);
            _pointerSize = pointerSize;
            // Must follow the _onlApp assignment, since the echo probe goes through that
            // application's device.
            UpdatePayloadSize();
            _areaIndex = areaIndex;
        }

        private void UpdatePayloadSize()
        {
            // The if governs the whole try statement, so only IOnlineDevice19 devices are probed.
            // Example: a device reporting 1024 bytes gives a cap of 1008; a report of 16 or less,
            // an unsupported echo or an exception leaves no cap.
            if (_onlApp.OnlineDevice is IOnlineDevice19)
            try
            {
                int deviceMaxPayloadSize;
                TimeSpan responseTime;
                bool echoSupported = ((IOnlineDevice19)_onlApp.OnlineDevice).SendEchoService(true, out responseTime, out deviceMaxPayloadSize);
                if (echoSupported && deviceMaxPayloadSize > MonitoringServiceOverhead)
                    _payloadSize = deviceMaxPayloadSize - MonitoringServiceOverhead;
            }
            catch (Exception)
            {
                _payloadSize = null;
            }
        }

        private byte[] ReadArea(int offset, int requestedSize, out int size)
        {
            // Example: a request for 4000 bytes with a cap of 1008 reads 1008 bytes and reports
            // size 1008.
            if (_payloadSize.HasValue)
                requestedSize = Math.Min(_payloadSize.Value, requestedSize);
            size = requestedSize;
            byte[] value = new byte[0];
            try
            {
                value = RawDataLoader.LoadFromOnlineApplication(_onlApp, (UInt16)_areaIndex, offset, requestedSize);
            }
            catch { }
            // Any read failure is swallowed above and leaves the empty array, which reports size
            // 0.
            if (value.Length == 0)
            {
                size = 0;
            }
            return value;
        }

        private UInt64 ReadAreaAddress(int area)
        {
            UInt64 areaStartAddress;
            // The service is tried first; the calculation's own result flag is ignored, since its
            // out value stays 0 on failure.
            if (!ReadAreaAddressFromService(area, out areaStartAddress))
                TryCalculateAreaAddress(area, out areaStartAddress);
            return areaStartAddress;
        }

        /// <summary>
        /// Returns true only when the reply carried the start address tag or the error tag, no
        /// error tag appeared and nothing threw; a reply with only other tags gives false.
        /// </summary>
        private bool ReadAreaAddressFromService(int area, out UInt64 areaStartAddress)
        {
            bool success = true;
            bool errorOrResultReceived = false;
            areaStartAddress = 0;
            // Older runtimes are not asked at all and fall back to the calculation.
            if (Utilities.GetRuntimeVersion(_onlApp.ApplicationGuid) < new Version(3, 5, 5, 0))
                return false;
            try
            {
                IOnlineDevice device = _onlApp.OnlineDevice;
                ITaggedServiceWriter service = device.CreateService((long)ServiceCommandGroups.APPLICATION, (int)AppServiceCommands.GET_AREA_ADDRESS);
                service.AddDataTag((int)AppServiceTags.TAG_APPL_ID, ContentAlignment.Align40).Write(_onlApp.ApplicationSessionId);
                service.AddDataTag((int)AppServiceTags.TAG_APPL_AREA_INDEX, ContentAlignment.Align40).Write(area);
                IEnumerable<IServiceTagReader> replies = device.ExecuteService(service);
                foreach (IServiceTagReader reply in replies)
                {
                    if (reply.TagId == (long)AppServiceTags.TAG_APPL_AREA_ADDRESS)
                    {
                        // Pointers up to 4 bytes are read as 32-bit values, and up to 8 bytes as
                        // 64-bit values.
                        if (_pointerSize <= 4)
                            areaStartAddress = reply.ReadUInt();
                        else if (_pointerSize <= 8)
                            areaStartAddress = reply.ReadULong();
                        errorOrResultReceived = true;
                    }
                    else if (reply.TagId == (long)ServiceTags.TAG_ERROR)
                    {
                        errorOrResultReceived = true;
                        success = false;
                    }
                }
            }
            catch
            {
                success = false;
            }
            return errorOrResultReceived ? success : false;
        }

        /// <summary>
        /// Finds the area by index in the compile context. Areas flagged AppSegment take the
        /// code-only calculation and all others the data calculation; an unknown index or a missing
        /// compile context gives false with address 0.
        /// </summary>
        private bool TryCalculateAreaAddress(int areaIdx, out UInt64 areaStartAddress)
        {
            areaStartAddress = 0;
            //get compile context
            ICompileContext10 compileContext = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(_appGuid) as ICompileContext10;
            if (compileContext == null) return false;
            foreach (var area in ((ICompileContext21)compileContext).GetDataManager().Areas)
            {
                if (areaIdx == area.Index)
                {
                    if (area.Flags == DataSegmentFlags.AppSegment)
                        return TryCalculateAreaAddressForCodeOnlyArea(areaIdx, out areaStartAddress);
                    else
                        return TryCalculateAreaAddressForDataOrMixedArea(areaIdx, out areaStartAddress);
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the area offset of arrdataSegments and reads the pointer stored at the summed
        /// offsets of dataSegments and pDataSegments. That pointer is taken as the absolute address
        /// of the array, so the area starts at the difference. Example: arrdataSegments at offset
        /// 0x200 and a pointer value of 0x20001200 give a start of 0x20001000. A missing signature
        /// or variable, an array in another area, or a failed read gives false.
        /// </summary>
        private bool TryCalculateAreaAddressForDataOrMixedArea(int area, out UInt64 areaStartAddress)
        {
            UInt64 arrayAddress = 0;
            UInt32 arrayOffset = 0;
            int realAddrOffset = 0;
            IVariable[] vars = null;
            areaStartAddress = 0;
            
            //get compile context
            ICompileContext10 compileContext = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(_appGuid) as ICompileContext10;
            if (compileContext == null) return false;

            //get datasegments address
            IType dwordType = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder().CreateSimpleType(TypeClass.T_DWORD);
            ISignature sig = compileContext.GetSignature("__DataSegmentInfoVariables");
            if (sig == null)
            {
                return false;
            }

            IScope scope = compileContext.CreateIScope(sig.Id);
            vars = scope.FindVariable("arrdataSegments");
            if (vars.Length < 1)
            {
                return false;
            }
            IDataLocation dataSegsLoc = vars[0].DataLocation;
            if (dataSegsLoc.Area != area)
            {
                return false;
            }
            arrayOffset = (UInt32)dataSegsLoc.Offset;

            vars = scope.FindVariable("dataSegments");
            if (vars.Length < 1)
            {
                return false;
            }
            realAddrOffset = vars[0].DataLocation.Offset;

            sig = compileContext.GetSignature("__DataSegments");
            if (sig == null)
            {
                return false;
            }
            scope = compileContext.CreateIScope(sig.Id);
            vars = scope.FindVariable("pDataSegments");
            if (vars.Length < 1)
            {
                return false;
            }
            // Example: dataSegments at offset 0x100 and pDataSegments at 0x8 give a read offset of
            // 0x108.
            realAddrOffset += vars[0].DataLocation.Offset;
            // read real address from area
            try
            {
                byte[] value = RawDataLoader.LoadFromOnlineApplication(_onlApp, (UInt16)area, realAddrOffset, compileContext.PointerSize);
                // The pointer bytes are converted as a DWORD in the code generator's byte order.
                arrayAddress = Convert.ToUInt64(APEnvironment.LanguageModelMgr.ConvertRaw(value, dwordType, _appGuid, compileContext.Codegenerator.MotorolaByteOrder ? ByteOrder.Motorola : ByteOrder.Intel));
            }
            catch
            {
                return false;
            }
            areaStartAddress = arrayAddress - arrayOffset;
            return true;
        }
    }


    /// <summary>
    /// Holds only static helpers and is never instantiated.
    /// </summary>
    internal abstract class RawDataLoader
    {
        /// <summary>
        /// Loads raw data by reading variable in memory area
        /// </summary>
        /// <param name="onlApp">Used to access online library</param>
        /// <param name="area">Area to read from</param>
        /// <param name="offset">Offset in area to read from</param>
        /// <param name="size">Amount of data</param>
        /// <returns>Data loaded from memory</returns>
        internal static byte[] LoadFromOnlineApplication(IOnlineApplication onlApp, UInt16 area, int offset, int size)
        {
            AbsoluteAddressInfo addrInfo = new AbsoluteAddressInfo(area, offset, size);
            VarRef varRef = new VarRef(onlApp.ApplicationGuid, addrInfo);
            return LoadFromOnlineApplication(onlApp, varRef);
        }

        /// <summary>
        /// Loads raw data from the application by creating online variable
        /// </summary>
        /// <param name="onlApp">Component interface for accessing online library</param>
        /// <param name="varRef">VarRef object used to create variable</param>
        internal static byte[] LoadFromOnlineApplication(IOnlineApplication onlApp, IVarRef varRef)
        {
            // The expression is added, monitoring is resumed and awaited, then the expression is
            // removed and the reference suspended and released; this cleanup runs before
            // LoadingRawDataException is thrown for any state other than Good.
            byte[] value = new byte[0];
            OnlineVariable onlVar = new OnlineVariable(varRef, varRef.AddressInfo);
            IOnlineVarRef onlVarRef = onlVar.CreateOnlineVarRef();
            onlApp.AddMonitoringExpression(onlVar);
            onlVarRef.ResumeMonitoring();
            WaitUntilGood(5000, onlVarRef); // <- the actual reading process happens here
            onlApp.RemoveMonitoringExpression(onlVar);
            // The state saved here, before suspension, decides whether the exception below is
            // thrown.
            VarRefState state = onlVarRef.State;
            if (onlVarRef.State == VarRefState.Valid)
            {
                value = onlVarRef.RawValue;
            }
            onlVarRef.SuspendMonitoring();
            onlVar.ReleaseVarRef(onlVarRef);
            if (state != VarRefState.Valid)
            {
                throw new LoadingRawDataException("raw data could not be loaded", state);
            }
            return value;
        }

        /// <summary>
        /// Polls the state every 50 ms and returns silently on timeout; the caller decides from the
        /// state.
        /// </summary>
        private static void WaitUntilGood(int iTimeoutMilliSeconds, IOnlineVarRef onlineVarRef)
        {
            DateTime start = DateTime.UtcNow;
            while (DateTime.UtcNow - start < new TimeSpan(0, 0, 0, 0, iTimeoutMilliSeconds))
            {
                if (onlineVarRef.State == VarRefState.Valid)
                    return;
                ActiveWait(50);
            }
        }

        /// <summary>
        /// Busy-waits while pumping Windows messages with DoEvents, so the UI keeps handling
        /// messages during the wait and other event handlers may run re-entrantly.
        /// </summary>
        private static void ActiveWait(int iMilliSeconds)
        {
            DateTime start = DateTime.UtcNow;
            while (DateTime.UtcNow - start < new TimeSpan(0, 0, 0, 0, iMilliSeconds))
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }
    }

    // Only used to create the OnlineVariable needed for reading area addresses
    class VarRef : IVarRef
    {
        private Guid _appGuid;
        private IAbsoluteAddressInfo _adrInfo;
        /// <summary>
        /// Gives the monitoring variable a typed watch expression with no source.
        /// </summary>
        private EmptyExpression _emptyExpression = new EmptyExpression();

        public VarRef(Guid appGuid, IAbsoluteAddressInfo adrInfo)
        {
            _appGuid = appGuid;
            _adrInfo = adrInfo;
        }

        public Guid ApplicationGuid
        {
            get { return _appGuid; }
        }

        public IExpression WatchExpression
        {
            get { return _emptyExpression; }
        }

        /// <summary>
        /// No flag is set for this reference.
        /// </summary>
        public bool GetFlag(VarRefFlag vrflag)
        {
            return false;
        }

        public ISourcePosition Position
        {
            get { return null; }
        }

        public IAddressInfo AddressInfo
        {
            get { return _adrInfo; }
        }

        public object ConstantValue
        {
            get { return null; }
        }
    }

    // Only used to create the OnlineVariable needed for reading area addresses
    class AbsoluteAddressInfo : IAbsoluteAddressInfo
    {
        private UInt16 _area;
        private Int32 _offset;  // in bytes
        private int _size; // byte size of output

        public AbsoluteAddressInfo(UInt16 area, Int32 offset, int size)
        {
            _area       = area;
            _offset     = offset;
            _size       = size;
        }

        public int Area
        {
            get { return _area; }
        }

        public int Offset
        {
            get { return _offset; }
        }

        public byte BitOffset
        {
            get { return 0xff; }
        }

        public int Size
        {
            get { return _size; }
        }
    }

    // Only used to create the VarRef object needed to create OnlineVariable in order to read area addresses
    class EmptyExpression : IExpression5
    {
        private ICompiledType _type;

        public EmptyExpression()
        {
            // The expression is typed as a pointer.
            ILanguageModelBuilder5 builder = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder() as ILanguageModelBuilder5;
            _type = builder.CreateSimpleType(TypeClass.T_POINTER);
        }

        public ICompiledType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// The remaining members answer with null, constants or no-ops; only Type carries
        /// information.
        /// </summary>
        public ISignature GetSignatureEx(IScope scope)
        {
            return null;
        }

        public bool IsConstant(IScope scope, bool bAllocatedOK)
        {
            return true;
        }

        public IVariable GetVariable(IScope scope)
        {
            return null;
        }

        public ISignature GetSignature(IScope scope)
        {
            return null;
        }

        public ILiteralValue Literal(IPrecompileScope scope)
        {
            return null;
        }

        public int ScratchOffset
        {
            get { return 0; }
        }

        public bool IsStatement
        {
            get { return false; }
        }

        public bool IsLiteral
        {
            get { return false; }
        }

        public ILiteralValue Literal(IScope scope)
        {
            return null;
        }

        public IDataLocation DataLocation(IScope scope)
        {
            return null;
        }

        public ISourcePosition Position
        {
            get { return null; }
        }

        public IBreakpoint SetBreakpoint(int nOffset, byte bySize)
        {
            return null;
        }

        public IBreakpoint Breakpoint
        {
            get { return null; }
        }

        public ICodeGeneratorAttributes CGAttributes
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public void AddError(string stError)
        {
        }

        public void AddWarning(string stWarning)
        {
        }

        public void AcceptVisitor(IExprVisitor visitor)
        {
        }
    }
}
