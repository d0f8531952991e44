/*
 * Reads raw bytes and the start address of one memory area of an online application. The
 * constructor resolves the online application from its GUID and asks the device, through an echo
 * service, for its payload size, which then caps every ReadArea request. ReadAreaAddress first
 * sends a control service that asks the runtime for the area address. When the runtime refuses or
 * is too old, it derives the address from compile-context variables and a pointer read from the
 * area itself. Failures are swallowed: reads yield an empty array and size 0, and addresses yield
 * 0.
 */
namespace PELTELOR.ElreVia.MemoryTools.Common
{
    using System;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Online;

    internal class AreaDataLoader
    {
        #region Fields

        private Guid _appGuid = Guid.Empty;
        
        private IOnlineApplication _onlApp;

        /// <summary>
        /// Target pointer width in bytes; it selects a 32- or 64-bit read of the address reply.
        /// </summary>
        private int _pointerSize;

        /// <summary>
        /// Largest byte count per read, which is the echo payload minus MonitoringServiceOverhead;
        /// null means reads are not capped.
        /// </summary>
        private int? _payloadSize;

        private IArea _area;

        /// <summary>
        /// Measured overhead: MonitoringCommand + 2*MonitoringAnswerItem + IEC61131 message service 
        /// </summary>
        public const int MonitoringServiceOverhead = 16;

        /// <summary>
        /// Service group, command and tag identifiers of the area-address request and its replies.
        /// </summary>
        private const long ControlServiceGroup = 2;

        private const int GetAreaAddressCommand = 56;

        private const int BuildUniqueIdTag = 17;

        private const int AreaTag = 19;

        private const long AreaAddressAnswerTag = 20;

        /// <summary>
        /// Reply tag that marks the command as unknown to the runtime, which makes the service path
        /// fail so the calculated fallback runs.
        /// </summary>
        private const long UnknownCommandAnswerTag = 65407;

        #endregion

        #region Constructor

        internal AreaDataLoader(Guid appGuid, IArea area, int pointerSize)
        {
            _appGuid = appGuid;
            _onlApp = APEnvironment.OnlineMgr.GetApplication(_appGuid);
            _pointerSize = pointerSize;
            // Runs before _area is assigned, which works because it only uses _onlApp.
            UpdatePayloadSize();
            _area = area;            
        }

        #endregion

        #region Methods

        /// <summary>
        /// The cap only changes when the device supports IOnlineDevice19, the echo succeeds and the
        /// reported payload exceeds the overhead; a payload of 1024 gives 1008. An exception clears
        /// the cap.
        /// </summary>
        internal void UpdatePayloadSize()
        {
            int payloadSize;
            TimeSpan responseTime;

            if (_onlApp.OnlineDevice is IOnlineDevice19 onlineDevice19)
            {
                try
                {
                    if (onlineDevice19.SendEchoService(true, out responseTime, out payloadSize))
                    {
                        if (payloadSize > MonitoringServiceOverhead)
                        {
                            _payloadSize = payloadSize - MonitoringServiceOverhead;
                        }
                    }
                }
                catch
                {
                    _payloadSize = null;
                }
            }
        }

        /// <summary>
        /// size is the clamped request, or 0 when no bytes came back; with a cap of 1008, a request
        /// for 4096 gives size 1008.
        /// </summary>
        internal byte[] ReadArea(int offset, int requestedSize, out int size)
        {
            // Limit count of loaded bytes by payload size
            if (_payloadSize.HasValue)
            {
                requestedSize = Math.Min(_payloadSize.Value, requestedSize);
            }

            size = requestedSize;
            // Stays empty if the load throws, so the caller sees size 0 instead of an exception.
            var data = new byte[0];
            try
            {
                data = RawDataLoader.LoadFromOnlineApplication(_onlApp, (ushort)_area.Index, offset, requestedSize);
            }
            catch
            {
                // ignored
            }

            if (data.Length==0)
            {
                size = 0;
            }

            return data;
        }


        /// <summary>
        /// Returns the start address of the given area, or 0 when both the runtime service and the
        /// calculation fail.
        /// </summary>
        internal ulong ReadAreaAddress(int area)
        {
            ulong ret = 0;
            if(!ReadAreaAddressFromService(area, out ret))
            {
                TryCalculateAreaAddress(area, out ret);
            }
            return ret;
        }

        private bool ReadAreaAddressFromService(int area, out ulong areaStartAddress)
        {
            var succeeded = true;
            areaStartAddress = 0;

            if (Utilities.GetRuntimeVersion(_onlApp.ApplicationGuid) < new Version(3, 5, 5, 0))
                return false;

            try
            {
                var device = _onlApp.OnlineDevice; 
                var writer = device.CreateService(ControlServiceGroup, GetAreaAddressCommand);
                // The request carries the application session id and the area number, each as a
                // tagged data item.
                writer.AddDataTag(BuildUniqueIdTag, ContentAlignment.Align40).Write(_onlApp.ApplicationSessionId);
                writer.AddDataTag(AreaTag, ContentAlignment.Align40).Write(area);
                
                var replies = device.ExecuteService(writer);
                foreach (var reply in replies)
                {
                    if (reply.TagId == AreaAddressAnswerTag)
                    {
                        // A pointer size of 4 bytes or less reads a uint, and up to 8 bytes reads
                        // a ulong.
                        if (_pointerSize <= 4)
                        {
                            areaStartAddress = reply.ReadUInt();
                        }
                        else if (_pointerSize <= 8)
                        {
                            areaStartAddress = reply.ReadULong();
                        }
                    }
                    else if (reply.TagId == UnknownCommandAnswerTag)
                    {
                        succeeded = false;
                    }
                }
            }
            catch
            {
                succeeded = false;
            }

            return succeeded;
        }        

        /// <summary>
        /// Locates arrdataSegments in the requested area, reads the pointer stored at the offsets
        /// of dataSegments plus pDataSegments, and subtracts the arrdataSegments offset.
        /// </summary>
        private bool TryCalculateAreaAddress(int area, out ulong areaStartAddress)
        {
            ulong address = 0;
            uint areaOffset = 0;
            int dataSegmentPointerOffset = 0;
            IVariable[] vars = null;
            
            areaStartAddress = 0;
            
            // Without a compile context for this application no variable can be located, so the
            // method gives up.
            var context = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(_appGuid) as ICompileContext10;
            if (context == null)
            {
                return false;
            }
            
            // A void pointer type is used to decode the raw pointer bytes read below.
            var type = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder().CreateSimpleType(TypeClass.PVoid);

            #region DataSegmentInfoVariables
            var dsInfoSign = context.GetSignature("__DataSegmentInfoVariables");
            if (dsInfoSign == null)
            {
                return false;
            }
            var scope = context.CreateIScope(dsInfoSign.Id);
            vars = scope.FindVariable("arrdataSegments");
            if (vars.Length < 1)
            {
                return false;
            }
            var loc = vars[0].DataLocation;
            if (loc.Area != area)
            {
                return false;
            }
            // The method only proceeds when arrdataSegments lies in the requested area.
            areaOffset = (uint)loc.Offset;
            vars = scope.FindVariable("dataSegments");
            if (vars.Length < 1)
            {
                return false;
            }
            dataSegmentPointerOffset = vars[0].DataLocation.Offset;
            #endregion

            #region DataSegments
            var segInfoSign = context.GetSignature("__DataSegments");
            if (segInfoSign == null)
            {
                return false;
            }
            scope = context.CreateIScope(segInfoSign.Id);
            vars = scope.FindVariable("pDataSegments");
            if (vars.Length < 1)
            {
                return false;
            }
            dataSegmentPointerOffset += vars[0].DataLocation.Offset;
            #endregion

            try
            {
                var value = RawDataLoader.LoadFromOnlineApplication(_onlApp, (ushort)area, dataSegmentPointerOffset, context.PointerSize);
                // Byte order follows the code generator, Motorola or Intel.
                address = Convert.ToUInt64(APEnvironment.LanguageModelMgr.ConvertRaw(value, type, _appGuid, context.Codegenerator.MotorolaByteOrder ? ByteOrder.Motorola : ByteOrder.Intel));
            }
            catch
            {
                return false;
            }

            // A pointer value of 0x20001000 with areaOffset 0x100 gives a start address of
            // 0x20000F00.
            areaStartAddress = address - areaOffset;
            return true;
        }

        #endregion

	}
}
