/*
 * Keeps the state behind a memory dump view of an online application. It reads up to 512 bytes
 * from a device memory area, renders them as an address, hex and text listing, maps character
 * positions in that listing back to nibbles for in-place editing, and writes the pending edits
 * back to the device. UpdateModel builds the application, column and area option lists from
 * persisted options and the compile context. Load resolves an area and offset, reads the bytes and
 * builds segment meta data. FormatMemoryView renders the listing and records the column count, so
 * the position-based methods return false until it has run with a valid count. Edits sit in a
 * write list keyed by absolute address: they overlay the loaded bytes when formatting and are sent
 * by DownloadChanges, and the event handlers refresh the model when projects or applications
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.MemoryTools.Common;
using static PELTELOR.ElreVia.MemoryTools.Common.ViewData;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.MemoryTools.View
{
    class MemoryViewModel
    {
        #region Constants

        /// <summary>
        /// Bounds for the column count: the options offer powers of two in this range, and
        /// FormatMemoryView rejects any count outside it.
        /// </summary>
        private const int MIN_COLUMNS = 2;
        private const int MAX_COLUMNS = 32;
        /// <summary>
        /// Shown in the text column for control characters and for padding; CalcNumAutoColumns also
        /// measures strings of this character to estimate line width.
        /// </summary>
        private const char NULL_CHAR = '.';
        /// <summary>
        /// Printed in place of the two hex digits for listing positions beyond the loaded bytes.
        /// </summary>
        private const string DUMMY_BYTE = "??";
        private const string ADDRESS_HEADER_PREFIX = ": ";
        private const int MIN_LINES_IN_VIEW = 8;
        /// <summary>
        /// Caps how many bytes Load reads and also sets the minimum listing length, so a short read
        /// is padded with dummy bytes up to this size.
        /// </summary>
        private const int MAX_N_BYTES_TO_DUMP = 512;
        /// <summary>
        /// Passed to GetAreaList when the area list is built in UpdateModel.
        /// </summary>
        private const bool CONVERT_TO_ABSOLUTE_ADDRESS = true;

        /// <summary>
        /// Number of nibbles in a byte
        /// </summary>
        public const int NIBBLES_PER_BYTE = 2;

        /// <summary>
        /// Number of bytes in a column ('group')
        /// </summary>
        public const int BYTES_PER_COLUMN = 2;

        /// <summary>
        /// Selected Area is set to absolute address
        /// </summary>
        public const int ABSOLUTE_ADDRESS_VALUE = -1;

        /// <summary>
        /// Number of columns is decided automatically
        /// </summary>
        public const int AUTO_COLUMNS_VALUE = 0;
        #endregion


        /// <summary>
        /// Set from the compile context in UpdateModel; stays 0 until a context is found, which
        /// also narrows the address width in the position calculations.
        /// </summary>
        int _pointerSize = 0;
        /// <summary>
        /// Raw bytes as read from the device; edits never modify this array and are kept in the
        /// write list instead. Null means nothing is loaded.
        /// </summary>
        byte[] _data;
        /// <summary>
        /// Absolute address of the first loaded byte (area start plus offset). It is the base for
        /// write list keys and for listing addresses.
        /// </summary>
        ulong _startAddress;
        /// <summary>
        /// Absolute start address of the loaded area, subtracted in FormatMemoryView to get
        /// area-relative offsets for the meta data lookup.
        /// </summary>
        ulong _areaStart;
        long _offset;
        /// <summary>
        /// Holds the combo box value passed to Load: -1 for absolute addressing, otherwise a
        /// position in the area array.
        /// </summary>
        int _areaIndex;
        string _addressFormat;
        IArea[] _areas;
        /// <summary>
        /// Written by FormatMemoryView and read by GetMemoryViewDimensions; it stays 0 until the
        /// first successful format, so NibbleAtPosition fails before that.
        /// </summary>
        int _nColumns;

        LList<ViewData.ApplicationOption> _applicationOptions;
        LList<ColumnOption> _columnOptions;
        LList<AreaOption> _areaOptions;

        /// <summary>
        /// Contains all listed addresses for a pair of application and area index
        /// </summary>
        LDictionary<ApplicationAreaIndexKey, LRUCache<string, string>> _recentAddresses;
        
        /// <summary>
        /// Maximal number of addresses per application/area combination to be stored
        /// </summary>
        public static int MAX_RECENT_ADDRESSES = 10;

        //store the user-changed memory here.
        LDictionary<ulong, ChangedByte> _writeList;

        /// <summary>
        /// Meta data of a memory aread 
        /// </summary>
        public LocationMetaData MetaData { get; private set; }

        public MemoryViewModel()
        {
            // Resets and builds every list at once; if no project or compile context is available
            // yet, the option lists stay null.
            this.UpdateModel(true, true);
        }

        /// <summary>
        /// Rebuilds the application options. If the persisted selection is no longer among the
        /// collected applications, it falls back to the project's active application.
        /// </summary>
        void UpdateApplicationList()
        {
            _applicationOptions = new LList<ViewData.ApplicationOption>();
            bool activeApplicationExists = false;
            foreach (var ao in Common.Utilities.CollectApplications())
            {
                _applicationOptions.Add(ao);
                if (ao.Value == SelectedApplication)
                    activeApplicationExists = true;
            }
            if (!activeApplicationExists)
                OptionsHelper.SelectedApplicationValue = ActiveApplicationGuid;
        }

        /// <summary>
        /// Updates and prepares the ViewModel.
        /// </summary>
        /// <param name="reset">Indicates if the model shall be reset befor updated</param>
        /// <param name="updateApplicationList">Indicates if the applications list shall be updated. If false, it is taken from the presistent options.</param>
        public void UpdateModel(bool reset, bool updateApplicationList)
        {
            // Reset runs before the availability checks, so a reset request drops loaded data and
            // edits even when the rest of the update is skipped.
            if (reset)
                this.Reset();

            // check if model is in updatable state
            if (APEnvironment.Engine.Projects.PrimaryProject == null || APEnvironment.Engine.Projects.PrimaryProject.Handle < 0)
                return;

            if (updateApplicationList)
                this.UpdateApplicationList();

            // Without a compile context there is no pointer size or address format, so the lists
            // are left as they were.
            ICompileContext10 context = this.CompileContext;
            if (context == null)
                return;

            _pointerSize = context.PointerSize;
            _addressFormat = Common.Utilities.GetAddressFormat(_pointerSize);
            _areas = Common.Utilities.GetAreaList(SelectedApplication, CONVERT_TO_ABSOLUTE_ADDRESS);

            // Shares the persisted dictionary, so AddToAddressList updates it and writes it back.
            _recentAddresses = OptionsHelper.AddressList;

            // column options
            _columnOptions = new LList<ColumnOption>();
            // Entry 0 means "auto", which the view resolves through CalcNumAutoColumns.
            _columnOptions.Add(new ColumnOption()
            {
                Name = Strings.AutoDropDownEntry,
                Value = AUTO_COLUMNS_VALUE
            });

            // Doubling from 2 to 32 yields the options 2, 4, 8, 16 and 32.
            for (int i = MIN_COLUMNS; i <= MAX_COLUMNS; i <<= 1)
            {
                _columnOptions.Add(new ColumnOption()
                {
                    Name = i.ToString(),
                    Value = i
                });
            }

            // area options
            _areaOptions = new LList<AreaOption>();
            // Both Value and AreaIndex are -1 here, which Load and TryGetAddressFromInputAssistant
            // treat as an absolute address.
            _areaOptions.Add(new AreaOption()
            {
                Name = Strings.AbsoluteDropDownEntry,
                Value = ABSOLUTE_ADDRESS_VALUE,
                AreaIndex = ABSOLUTE_ADDRESS_VALUE
            });

            // Value is the position in the area array (what Load indexes with), while AreaIndex is
            // the device's own area number; the two need not match.
            for (int i = 0; i < _areas.Length; i++)
            {
                IArea area = _areas[i];
                _areaOptions.Add(new AreaOption()
                {
                    Name = string.Format("Area {0}", area.Index),
                    Value = i,
                    AreaIndex = area.Index
                });
            }
        }


        /// <summary>
        /// List of all available columns options (e.g 2, 4, 8, ...)
        /// </summary>
        public LList<ColumnOption> Columns { get { return _columnOptions; } }

        /// <summary>
        /// List of all available area options (Absolute, Area 0, Area 1, ...)
        /// </summary>
        public LList<AreaOption> Areas { get { return _areaOptions; } }

        /// <summary>
        /// List of all available application options
        /// </summary>
        public LList<ViewData.ApplicationOption> Applications { get { return _applicationOptions; } }

        /// <summary>
        /// GUID of the active (selected) application
        /// </summary>
        public static Guid ActiveApplicationGuid 
        {
            // Returns Guid.Empty when no primary project exists, which the availability checks
            // treat as "no application".
            get
            {
                if (APEnvironment.Engine.Projects.PrimaryProject != null)
                    return APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication;
                else
                    return Guid.Empty;
            }
        }


        /// <summary>
        /// Indicates whether a memory area is loaded (and hence its data available)
        /// </summary>
        public bool MemoryLoaded { get { return _data != null; } }

        /// <summary>
        /// Width of a pointer of the selected application device in bytes
        /// </summary>
        public int PointerSize { get { return _pointerSize; } }

        /// <summary>
        /// GUID of the application that shall be examined.
        /// </summary>
        public Guid SelectedApplication
        {
            // Backed by persisted options, so the selection survives a model reset.
            get { return OptionsHelper.SelectedApplicationValue; }
            set { OptionsHelper.SelectedApplicationValue = value; }
        }

        /// <summary>
        /// Index of the selected area in the combo box 
        /// </summary>
        public int SelectedAreaValue { get { return OptionsHelper.SelectedAreaValue; } }

        /// <summary>
        /// Number of columns that happens to be selected in the combo box
        /// </summary>
        public int SelectedNumberOfColumns { get { return OptionsHelper.SelectedNumberOfColumns; } }

        /// <summary>
        /// Indicates whether there are user changes of the memory
        /// </summary>
        public bool Changed { get { return _writeList.Count() > 0; } }

        /// <summary>
        /// Start sddress of currently examined memory area
        /// </summary>
        public ulong StartAddress { get { return _startAddress; } }

        /// <summary>
        /// Byte offset in the currently examined memory area
        /// </summary>
        public long Offset { get { return _offset; } }

        /// <summary>
        /// Area index of the currently examined memory area
        /// </summary>
        public int AreaIndex { get { return _areaIndex; } }


        /// <summary>
        /// Determines if the memory view shall be available
        /// </summary>
        /// <remarks>The Logger is present when the device supports the memory view (Prop_Area request is enabled).</remarks>
        public bool MemoryViewAvailable
        {
            // Available only when an application is selected and known online, its device
            // implements IOnlineDevice5, it is logged in, and the device reports the
            // ProgramLogging property.
            get
            {
                if (this.SelectedApplication == Guid.Empty)
                    return false;

                IOnlineApplication app = APEnvironment.OnlineMgr.GetApplication(this.SelectedApplication);
                if (app == null)
                    return false;

                IOnlineDevice5 onlineDevice = null;
                try
                {
                    // An exception while reading OnlineDevice is treated the same as an
                    // unsupported device.
                    onlineDevice = app.OnlineDevice as IOnlineDevice5;
                }
                catch (Exception)
                {
                    return false;
                }
                
                if (onlineDevice == null)
                    return false;

                if (onlineDevice != null && app.IsLoggedIn)
                    return onlineDevice.HasProperty(TargetProperties.ProgramLogging);
                else return false;
            }
        }

        /// <summary>
        /// Determines whether the memory view can write the memory
        /// </summary>
        public bool MemoryViewCanWrite
        {
            // Needs a logged-in application. Devices that implement IOnlineDevice17 must also be
            // in Operational or HardwareTest mode; devices that don't implement it pass this
            // check.
            get
            {
                if (this.SelectedApplication == Guid.Empty)
                    return false;

                IOnlineApplication app = APEnvironment.OnlineMgr.GetApplication(this.SelectedApplication);
                if (app == null)
                    return false;
                if (!app.IsLoggedIn)
                    return false;

                IOnlineDevice17 onlineDevice = app.OnlineDevice as IOnlineDevice17;

                if (onlineDevice != null && onlineDevice.OperatingMode != DeviceOperatingMode.Operational 
                    && onlineDevice.OperatingMode != DeviceOperatingMode.HardwareTest)            
                    return false;
               
                return true;
            }
        }


        /// <summary>
        /// Returns a list of the most recently examines addresses for a given application and area index
        /// </summary>
        /// <param name="applicationGuid">GUID of the application</param>
        /// <param name="areaIndex">Memory Area index (-1 for absolute addresses)</param>
        /// <returns>list of strings containing addresses</returns>
        public List<string> GetRecentAddresses(Guid applicationGuid, int areaIndex)
        {
            // The recent-address lists are keyed by application GUID and area index together, so
            // each area of each application keeps its own history.
            ApplicationAreaIndexKey key = new ApplicationAreaIndexKey()
            {
                ApplicationGuid = applicationGuid,
                AreaIndex = areaIndex
            };
            // Returns a copy of the cached addresses, or an empty list when this combination has
            // no history yet.
            if (_recentAddresses.ContainsKey(key))
                return _recentAddresses[key].Values.ToList<string>();
            else
                return new List<string>();
        }

        /// <summary>
        /// Downloads the stored changes.
        /// </summary>
        public void DownloadChanges()
        {
            // Returns silently when writing is not allowed; the pending edits stay in the write
            // list.
            if (!MemoryViewCanWrite)
                return;
            LList<ByteInfo> byteInfos = new LList<ByteInfo>();
            // Each write list key is an absolute address. It is turned back into an area number
            // and in-area offset, and addresses that fall in no area are left out.
            foreach (var kvp in _writeList)
            {
                IArea area;
                long offset;
                if (ConvertPointerToAreaOffset(kvp.Key, out area, out offset))
                {
                    try
                    {
                        byteInfos.Add(new ByteInfo()
                        {
                            area = (ushort)area.Index,
                            offset = (int)offset,
                            value = kvp.Value.Value
                        });
                    }
                    catch (InvalidCastException)
                    {
                        continue;
                    }
                }
            }
            try
            {
                // All collected bytes go out in one call; a failure is reported to the user
                // through the message service rather than thrown.
                DataWriter.WriteToOnlineApplication(APEnvironment.OnlineMgr.GetApplication(this.SelectedApplication), byteInfos);
            }
            catch (Exception e)
            {
                APEnvironment.MessageService.Error(e.Message, "MemoryViewDownloadError");
            }
        }
     
        /// <summary>
        /// Uses the format built in UpdateModel, so it depends on a compile context having been
        /// found.
        /// </summary>
        public string FormatAddress(ulong address)
        {
            return string.Format(this._addressFormat, address);
        }

        internal ICompileContext10 CompileContext
        {
            // Returns null when no application is selected; otherwise it prefers the reference
            // context and falls back to the application's own compile context.
            get
            {
                Guid applicationId = SelectedApplication;
                if (applicationId != Guid.Empty)
                {
                    //necessary to connect to references into another application
                    ICompileContext referenceContext = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(applicationId);
                    if (referenceContext != null)
                        return referenceContext as ICompileContext10;
                    return APEnvironment.LanguageModelMgr.GetCompileContext(applicationId) as ICompileContext10;
                }
                return null;
            }
        }



        #region DataLoader

        public object DataLoader { get; private set; }

        /// <summary>
        /// Loads the specified data from a memory area
        /// </summary>
        /// <param name="areaIndex">Index of the memory area to be examined</param>
        /// <param name="offsetOrPointer">Offset inside the given memory area, or absolute address</param>
        public void Load(int areaIndex, ulong offsetOrPointer)
        {
            // Clears data and edits first, so every early return below leaves MemoryLoaded false.
            this.Reset();
            long offset;
            IArea area = null;
            // For an absolute address, the area is found by scanning area start addresses; nothing
            // loads if no area contains the address.
            if (areaIndex == ABSOLUTE_ADDRESS_VALUE) //Absolute
            {
                if (!ConvertPointerToAreaOffset(offsetOrPointer, out area, out offset))
                    return;
            }
            else
            {
                // For an area value, it must be a valid position in the area array, and the given
                // number is used directly as the in-area offset.
                if (_areas == null || areaIndex < ABSOLUTE_ADDRESS_VALUE || areaIndex >= _areas.Length)
                    return;
                offset = (long)offsetOrPointer;
                area = _areas[areaIndex];
            }

            // The area selection is persisted even if the later range checks or the read fail.
            OptionsHelper.SelectedAreaValue = areaIndex;

            if (area == null)
                return;
            // The offset must lie inside the area.
            if (offset < 0 || offset >= area.Size)
                return;

            var app = APEnvironment.OnlineMgr.GetApplication(SelectedApplication);
            if (app == null)
                throw new Exception(Strings.ErrOnlineApplicationNotFound);
            _offset = offset;
            _areaIndex = areaIndex;
            _areaStart = Common.DataLoader.GetAreaStartAddress(app, _pointerSize, area.Index);

            // Absolute start of the dump, used as the base for listing addresses and write list
            // keys.
            _startAddress = _areaStart + (uint)offset;

            // Reads at most MAX_N_BYTES_TO_DUMP bytes and never past the area end; for example,
            // area size 300 and offset 100 give min(512, 200) = 200 bytes.
            int size = Math.Min(MAX_N_BYTES_TO_DUMP, area.Size - (int)offset);
            byte[] b = ReadArea(this.SelectedApplication, area.Index, offset, size);
            // An empty result from ReadArea counts as a failed load.
            if (b.Length == 0)
                return;
            _data = b;
            // Built last, so MetaData matches the bytes just loaded; GetSegmentAtPosition and
            // FormatMemoryView depend on it.
            MetaData = new LocationMetaData(area, _areaStart, (ulong)offset, (ulong)size, CompileContext);
        }

        /// <summary>
        /// Only valid after a successful Load, since MetaData is set there.
        /// </summary>
        internal void MarkSuspiciousSegment(ulong offset, ulong size)
        {
            MetaData.MarkSuspiciousSegment(offset, size);
        }

        /// <summary>
        /// Finds the widest even column count from 2 to 32 whose line, measured as a string of '.'
        /// in the given font, still fits the window. If even 2 columns don't fit, 2 is returned
        /// anyway.
        /// </summary>
        public int CalcNumAutoColumns(Font font, int windowWidth)
        {
            // Address width: two hex digits per pointer byte plus 4 for the "0x" and ": " around
            // it; for a 4-byte pointer that is 12 characters, so 4 columns need 12 + 7 * 4 = 40
            // characters.
            int nAddressChars = 4 + _pointerSize * NIBBLES_PER_BYTE;
            // 7 ~ 2 Hex Numbers + space + 2 chars...
            int nCharsPerColumn = 7;
            int requiredCharsPerLine;
            int nColumns = MIN_COLUMNS;
            for (int col = MIN_COLUMNS; col <= MAX_COLUMNS; col += 2)
            {
                requiredCharsPerLine = nAddressChars + nCharsPerColumn * col;
                if (TextRenderer.MeasureText(new string(NULL_CHAR, requiredCharsPerLine), font).Width >= windowWidth)
                {
                    break;
                }
                nColumns = col;
            }
            return nColumns;
        }


        /// <summary>
        /// Reverts one nibble of an edited byte to its loaded value. Bytes with no pending edit are
        /// left untouched.
        /// </summary>
        public void ResetNibbleAtPosition(int p)
        {
            int nibble;
            if (!NibbleAtPosition(p, out nibble))
                return;

            uint offset = (uint)nibble / NIBBLES_PER_BYTE;
            ulong memOffset = _startAddress + offset;
            if (_writeList.ContainsKey(memOffset))
            {
                // Even nibble indices are the high nibble of a byte, odd ones the low nibble.
                bool hi = (nibble % NIBBLES_PER_BYTE == 0);

                _writeList[memOffset].ResetNibble(hi);
            }
        }

        /// <summary>
        /// Edits one nibble of the byte under listing position p. The first edit copies the
        /// original byte into a new ChangedByte, and later edits build on the stored entry.
        /// </summary>
        public bool TrySetNibbleAtPosition(int p, byte val)
        {
            if (!MemoryLoaded)
                return false;
            int nibble;
            if (NibbleAtPosition(p, out nibble))
            {
                int offset = nibble / NIBBLES_PER_BYTE;
                // Rejects positions in padding lines beyond the loaded bytes.
                if (offset < 0 || offset >= _data.Length)
                    return false;

                uint dataOffset = (uint)offset;
                bool hi = ((nibble % NIBBLES_PER_BYTE) == 0);

                ulong memOffset = _startAddress + dataOffset;
                ChangedByte hexByte;
                if (_writeList.ContainsKey(memOffset))
                {
                    hexByte = _writeList[memOffset];
                }
                else
                {
                    hexByte = new ChangedByte(_data[offset]);
                }

                hexByte.SetNibble(val, hi);

                // Stored back under the absolute address, which also adds a newly created entry.
                _writeList[memOffset] = hexByte;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Succeeds only for a segment whose real and declared sizes both equal the pointer size
        /// and whose value, read as a number, is a non-zero address inside one of the areas. value
        /// keeps the interpreted text either way.
        /// </summary>
        public bool GetPointerAddressFromSegment(SegmentInfo segment, out string value)
        {
            value = null;
            if (segment == null || segment.RealSize != segment.SegmentSize || (long)segment.SegmentSize != this.PointerSize)
                return false;

            value = TryInterpretData(segment);
            if (!string.IsNullOrEmpty(value))
            {
                ulong pointer; 
                int numBase;
                try
                {
                    // TryInterpretData renders pointers through the address format and other
                    // values in decimal, so a "0x" prefix selects base 16.
                    numBase = value.StartsWith("0x") ? 16 : 10;
                    pointer = Convert.ToUInt64(value, numBase);
                }
                catch(FormatException)
                {
                    // Text that isn't a number, such as the incomplete-segment message, becomes 0
                    // and so fails the area check.
                    pointer = 0;
                }
                IArea area;
                long offset;
                if (pointer > 0)
                    if (ConvertPointerToAreaOffset(pointer, out area, out offset))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Renders the bytes of a data segment as text using the segment's compiled type. It
        /// returns null when the type or context can't interpret them, and an "incomplete" message
        /// when the segment extends outside the loaded bytes.
        /// </summary>
        public string TryInterpretData(SegmentInfo segment)
        {
            ICompileContext10 context = this.CompileContext;
            if (this._data == null || _data.Length == 0 || context == null || context.Codegenerator == null)
                return null;

            if (segment.SegmentType != SegmentType.Data || segment.DataType == null)
                return null;

            // A segment that starts before the first loaded byte can't be shown in full.
            if (segment.StartAddress < this._startAddress)
                return Strings.MemorySegmentIncomplete;

            ulong offset = segment.StartAddress - this._startAddress;
            ulong size = segment.RealSize;
            ByteOrder byteOrder;

            // Byte order follows the code generator of the selected application.
            if (context.Codegenerator.MotorolaByteOrder)
                byteOrder = ByteOrder.Motorola;
            else
                byteOrder = ByteOrder.Intel;

            // For example, with 200 loaded bytes, a 4-byte segment at view offset 198 needs bytes
            // up to 202 and is reported as incomplete.
            if (offset + size > (ulong)this._data.Length)
                return Strings.MemorySegmentIncomplete;

            if (size > Int32.MaxValue)
                return null;

            // Copies exactly the segment's bytes out of the loaded data for conversion.
            byte[] rawData = this._data.Skip((int)offset).Take((int)size).ToArray<byte>();

            IScope5 scope = context.CreateGlobalIScope() as IScope5;
            ICompiledType4 type = segment.DataType;

            // References are shown as addresses by reading them as an unsigned integer of the same
            // width; sizes other than 2, 4 or 8 bytes are not interpreted.
            if (type.Class == TypeClass.T_REFERENCE)
            {
                ILanguageModelBuilder builder = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder();
                switch (size)
                {
                    case 2:
                        type = builder.CreateSimpleType(TypeClass.T_UINT) as ICompiledType4;
                        break;
                    case 4:
                        type = builder.CreateSimpleType(TypeClass.T_UDINT) as ICompiledType4;
                        break;
                    case 8:
                        type = builder.CreateSimpleType(TypeClass.T_ULINT) as ICompiledType4;
                        break;
                    default:
                        return null;
                }

                if (type.CanConvertRaw(rawData, byteOrder, scope))
                    return String.Format(this._addressFormat, type.ConvertRaw(rawData, byteOrder, scope));
            }
            else if (type.Class == TypeClass.T_POINTER)
            {
                if (type.CanConvertRaw(rawData, byteOrder, scope))
                    return String.Format(this._addressFormat, type.ConvertRaw(rawData, byteOrder, scope));
            }
            else
            {
                // Arrays are not rendered as a single value.
                if (type.Class == TypeClass.T_ARRAY)
                    return null;

                if (type.CanConvertRaw(rawData, byteOrder, scope))
                    return String.Format("{0}", type.ConvertRaw(rawData, byteOrder, scope));
            }

            return null;
        }

        /// <summary>
        /// Builds the listing: per line, the address with ": ", hex in two-byte columns each
        /// followed by a space, then the text characters. It also reports the string positions of
        /// edited bytes and the positions that belong to data segments, which lets the view colour
        /// them.
        /// </summary>
        public string FormatMemoryView(int nColumns, out IList<int> changedPositions, out IList<Tuple<int,SegmentInfo>> segments)
        {
            changedPositions = new LList<int>();
            segments = new LList<Tuple<int,SegmentInfo>>();
            // Rejects counts outside the range, including the auto value 0, which callers must
            // resolve first.
            if (nColumns < MIN_COLUMNS || nColumns > MAX_COLUMNS)
                return string.Empty;
            // Recorded before the dimension check, so later position lookups use the same layout
            // as this listing.
            _nColumns = nColumns;
            int nBytes, nLines, bytesPerLine;
            if (!GetMemoryViewDimensions(out nBytes, out nLines, out bytesPerLine))
                return string.Empty;

            UInt32 counter = 0;
            LStringBuilder sb = new LStringBuilder();

            // The line prefix is the address format followed by ": ", matching the width
            // NibbleAtPosition assumes.
            string addressFormat = string.Concat(this._addressFormat, ADDRESS_HEADER_PREFIX);
            bool inSegment = false;
            SegmentInfo curSegment = null;
            ulong curEnd = 0;

            for (int line = 0; line < nLines; line++)
            {
                // counter keeps running across lines, so each line starts at a multiple of
                // bytesPerLine from the dump start.
                ulong startaddress = _startAddress + counter;

                sb.AppendFormat(addressFormat,startaddress);

                char[] buffer = new char[bytesPerLine];

                for (UInt32 i = 0; i < bytesPerLine; i++)
                {
                    char chr = NULL_CHAR;
                    if (_data != null && counter >= 0 && counter < _data.Length)
                    {
                        int sbStart = sb.Length;

                        byte byteValue;
                        ulong currentOffset = startaddress + i;
                        // Pending edits replace the loaded value in the listing.
                        if (_writeList.ContainsKey(currentOffset))
                        {
                            ChangedByte changedByte = _writeList[currentOffset];
                            byteValue = changedByte.Value;
                            // An entry whose nibbles were all reset is dropped from the write list
                            // here, so it no longer counts as a change.
                            if (changedByte.Changed == NibbleChanged.None)
                            {
                                _writeList.Remove(currentOffset);
                            }
                            else
                            {
                                // Records the position of the byte's first hex digit; the view
                                // marks it as changed.
                                changedPositions.Add(sbStart);
                            }
                        }
                        else
                        {
                            byteValue = _data[counter];
                        }
                        // Area-relative offset, which is how MetaData indexes its segments.
                        ulong relOffset = currentOffset - _areaStart;
                    
                        // While inside a segment, both hex digits of each byte are tagged with it.
                        // A new segment is looked up only once the previous one has ended.
                        if (inSegment)
                        {
                            segments.Add(new Tuple<int,SegmentInfo>(sbStart,curSegment));
                            segments.Add(new Tuple<int,SegmentInfo>(sbStart+1,curSegment));
                        }
                        else
                        {
                            SegmentInfo segment = MetaData[relOffset];
                            if (segment != null)
                            {                                
                                curSegment = segment;                                
                                inSegment = true;
                                                              
                                // Area-relative offset of the segment's last byte. For example, a
                                // 4-byte segment found at offset 16 ends at 19.
                                curEnd = relOffset + segment.SegmentSize - 1;
                                segments.Add(new Tuple<int,SegmentInfo>(sbStart,curSegment));
                                segments.Add(new Tuple<int,SegmentInfo>(sbStart+1,curSegment));
                            }
                        }
                        // The end check runs after tagging, so the last byte of a segment is still
                        // tagged.
                        if (relOffset == curEnd)
                            inSegment = false;
                                                
                        sb.AppendFormat("{0:X2}", byteValue);
                        // Control characters keep the '.' placeholder in the text column.
                        if (!char.IsControl((char)byteValue))
                            chr = Convert.ToChar(byteValue);
                    }
                    else
                    {
                        // the dump starts after the area
                        sb.Append(DUMMY_BYTE);
                    }

                    // Same as indexing by i, because counter starts each line at a multiple of
                    // bytesPerLine.
                    buffer[counter % bytesPerLine] = chr;

                    // After every second byte a separator space is added. It is tagged only when
                    // the segment continues past it, so separators after a segment's last byte
                    // stay untagged.
                    if (i % BYTES_PER_COLUMN == 1)
                    {
                        if (inSegment)
                        {
                            segments.Add(new Tuple<int,SegmentInfo>(sb.Length,curSegment));
                        }
                        sb.Append(" ");
                    }

                    ++counter;
                }
                sb.Append(buffer);
                // The last line has no trailing newline.
                if (line < nLines - 1)
                    sb.Append("\n");
            }
            return sb.ToString();
        }


        /// <summary>
        /// Saves the bytes as read from the device in a file the user picks. Pending edits in the
        /// write list are not part of the saved data.
        /// </summary>
        public void WriteToFile()
        {
            if (MemoryLoaded)
            {
                using (var saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.Filter = Strings.MemoryViewSaveFileFilter;
                    saveFileDialog.Title = Strings.MemoryViewSaveFileTitle;
                    saveFileDialog.DefaultExt = "bin";
                    string spath = OptionsHelper.SavePath;
                    // A remembered directory that no longer exists falls back to the default save
                    // path.
                    if (!Directory.Exists(spath))
                        spath = OptionsHelper.DefaultSavePath;
                    saveFileDialog.InitialDirectory = spath;

                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        string filename = saveFileDialog.FileName;
                        using (AuthFileStream fileStream = new AuthFileStream(filename, FileMode.Create))
                        using (BinaryWriter writer = new BinaryWriter(fileStream))
                        {
                            writer.Write(_data);
                            writer.Flush();
                            fileStream.Flush();
                        }
                        // The chosen directory is remembered for the next save.
                        OptionsHelper.SavePath = Path.GetDirectoryName(filename);
                    }
                }
            }
        }

        #endregion DataLoader

        #region helper methods




        void Reset()
        {
            this._data = null;
            _startAddress = 0;
            // -1 here matches ABSOLUTE_ADDRESS_VALUE, marking that no area offset is loaded.
            _offset = ABSOLUTE_ADDRESS_VALUE;
            _areaIndex = ABSOLUTE_ADDRESS_VALUE;

            // Replaces the write list, so all pending edits are dropped on every reset.
            ClearWriteList();
        }

        void ClearWriteList()
        {
            _writeList = new LDictionary<ulong, ChangedByte>();
        }


        bool HasNibbleAtPosition(int pos)
        {
            int nibble;
            return NibbleAtPosition(pos, out nibble);
        }

        /// <summary>
        /// Maps a character position in the listing from FormatMemoryView to a nibble index counted
        /// from the dump start. It returns false for address text, separator spaces, the text
        /// column or lines beyond the listing.
        /// </summary>
        public bool NibbleAtPosition(int pos, out int nibble)
        {
            nibble = -1;
            int nBytes, nLines, bytesPerLine;
            if (!GetMemoryViewDimensions(out nBytes, out nLines, out bytesPerLine))
                return false;

            // Assumes the formatted address is "0x" plus two hex digits per pointer byte, followed
            // by ": ".
            int nAddressChars = _pointerSize * NIBBLES_PER_BYTE + "0x".Length + ADDRESS_HEADER_PREFIX.Length;
            int columnsPerLine = bytesPerLine / BYTES_PER_COLUMN;
            int nCharsPerHexByte = 2;
            int nTrailingChars = BYTES_PER_COLUMN * nCharsPerHexByte /* hex display of the column */ +
                1 /* Space used to separate the columns */;
            // = 5
            int nCharsPerColumn = nTrailingChars + BYTES_PER_COLUMN /* text representation of the column */;

            // For example, a 4-byte pointer with 4 columns gives 12 + 7 * 4 + 1 = 41 characters
            // per line.
            int lineLen = nAddressChars + nCharsPerColumn * columnsPerLine + 1 /* "New Line" text at the end */ ;

            int charPosInLine = pos % lineLen;  // character position in line
            int line = pos / lineLen;

            if (line < 0 || line >= nLines)
                return false;
            int truncatedOffset = charPosInLine - nAddressChars;
            if (charPosInLine < nAddressChars)
                return false;
            // Positions past the hex part (in the text column) don't map to a nibble.
            if (truncatedOffset >= nTrailingChars * columnsPerLine)
                return false;
            // The fifth character of each column is the separator space.
            if (truncatedOffset % nTrailingChars == (nTrailingChars - 1))
                return false;

            // In the example, truncatedOffset is 6, giving column index 4 * 1 + 6 / 5 = 5 and
            // nibble 5 * 4 + 6 % 5 = 21, the low nibble of byte 10.
            int idx = columnsPerLine * line;
            idx += truncatedOffset / nTrailingChars;
            nibble = idx * BYTES_PER_COLUMN * NIBBLES_PER_BYTE;
            nibble += truncatedOffset % nTrailingChars;
            return true;
        }

        /// <summary>
        /// Returns the segment under a listing position and sets address to the absolute address of
        /// the byte there; a position that doesn't map to a nibble returns null with an empty
        /// address.
        /// </summary>
        public SegmentInfo GetSegmentAtPosition(int pos, out string address)
        {
            address = string.Empty;
            int nibble;
            if (!NibbleAtPosition(pos, out nibble))
                return null;

            uint offset = ((uint)nibble) / NIBBLES_PER_BYTE;
            address = string.Format(_addressFormat, _startAddress + offset);
            // Needs MetaData from a successful Load.
            return MetaData.GetSegmentAt(offset, (ulong)this.Offset);
        }

        /// <summary>
        /// Reads size bytes in a loop, since one device read may return fewer bytes than requested.
        /// A read that returns nothing aborts with an empty array, which Load treats as failure.
        /// </summary>
        byte[] ReadArea(Guid applicationGuid, int area,
            long offset, int size)
        {
            // Offsets beyond the int range can't be passed to the device read and give an empty
            // result.
            if (offset > int.MaxValue)
                return new byte[0];

            IOnlineApplication app = APEnvironment.OnlineMgr.GetApplication(applicationGuid);
            if (app == null)
                throw new Exception(Strings.ErrOnlineApplicationNotFound);

            int bytesRead = 0;

            long startOffset = offset;

            byte[] result = new byte[size];

            while (size > 0)
            {
                byte[] data = Common.DataLoader.ReadFromArea(app, _pointerSize, area,
                                    (int)offset, size, out bytesRead);
                if (bytesRead == 0)
                    return new byte[0];

                // Each chunk is placed at its distance from the starting offset, so chunks fill
                // the result in order.
                Array.Copy(data, 0, result, offset - startOffset, bytesRead);
                offset += bytesRead;
                size -= bytesRead;
            }
            return result;
        }

        /// <summary>
        /// Absolute addresses are always accepted here; they are checked later against the area
        /// ranges in Load. Area offsets must fit in an int and lie inside the area.
        /// </summary>
        public bool IsOffsetValid(int areaIndex, ulong offsetOrPointer)
        {
            IArea area = null;
            if(areaIndex == ABSOLUTE_ADDRESS_VALUE)
                return true;

            else if (areaIndex < 0 || areaIndex >= _areas.Length)
                return false;
            
            area = _areas[areaIndex];
            
            if (area == null)
                return false;
            
            return offsetOrPointer >= 0 && offsetOrPointer <=  int.MaxValue && 
                (int)offsetOrPointer < area.Size;
        }

        /// <summary>
        /// Finds the first area whose range [start, start + size) contains the pointer and returns
        /// the offset within it. Zero-size areas are skipped, and area start addresses are fetched
        /// from the device on each call.
        /// </summary>
        private bool ConvertPointerToAreaOffset(ulong pointer, out IArea area, out long offset)
        {
            area = null;
            // offset stays -1 and area null when no area matches.
            offset = ABSOLUTE_ADDRESS_VALUE;
            IOnlineApplication app = APEnvironment.OnlineMgr.GetApplication(SelectedApplication);
            if (app == null)
                throw new Exception(Strings.ErrOnlineApplicationNotFound);
            for (int i = 0; i < _areas.Length; i++)
            {
                IArea a = _areas[i];
                ulong areaStart = 0;
                ulong areaSize = 0;
                areaStart = Common.DataLoader.GetAreaStartAddress(app, _pointerSize, a.Index);
                areaSize = (ulong)a.Size;
                if (areaSize > 0 && pointer >= areaStart && pointer < areaStart + areaSize)
                {
                    area = _areas[i];
                    offset = (long)(pointer - areaStart);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Records an address string in the per-application, per-area LRU cache, creating the cache
        /// with MAX_RECENT_ADDRESSES entries on first use, and persists the whole dictionary after
        /// each call.
        /// </summary>
        public void AddToAddressList(int areaIndex, string offset)
        {
            if (this.SelectedApplication == Guid.Empty)
                return;

            LRUCache<string, string> cache;
            ApplicationAreaIndexKey key = new ApplicationAreaIndexKey()
            {
                ApplicationGuid = this.SelectedApplication,
                AreaIndex = areaIndex
            };
            if (_recentAddresses.ContainsKey(key))
            {
                cache = _recentAddresses[key];
            }
            else
            {
                cache = new LRUCache<string, string>(MAX_RECENT_ADDRESSES);
                _recentAddresses[key] = cache;
            }
            string adr;
            // An address already in the cache is not added a second time.
            if (!cache.TryGetValue(offset, out adr))
                cache.Add(offset, offset);

            OptionsHelper.AddressList = _recentAddresses;
        }

        /// <summary>
        /// Derives the listing layout from the loaded data and the last column count set by
        /// FormatMemoryView.
        /// </summary>
        private bool GetMemoryViewDimensions(out int nBytes, out int nLines, out int bytesPerLine)
        {
            nBytes = nLines = bytesPerLine = 0;
            if (_nColumns <= 0 || _data == null || _data.Length == 0)
                return false;
            nBytes = _data.Length;
            bytesPerLine = _nColumns * BYTES_PER_COLUMN;
            // The line count covers at least MAX_N_BYTES_TO_DUMP bytes. For example, 200 loaded
            // bytes with 8 columns (16 bytes per line) give (512 + 15) / 16 = 32 lines, and the
            // bytes from 200 to 511 show as "??".
            nLines = (Math.Max(nBytes, MAX_N_BYTES_TO_DUMP) + bytesPerLine - 1) / bytesPerLine;
            return true;
        }

        /// <summary>
        /// Shows the IA Dialog for watch variables and tries to get an address from it
        /// </summary>
        /// <param name="areaIndex">The memory area index. -1 is absolute</param>
        /// <param name="offset">The address Offset.</param>
        /// <returns>true if sucessful</returns>
        internal bool TryGetAddressFromInputAssistant(out int areaIndex, out ulong offset)
        {
            areaIndex = ABSOLUTE_ADDRESS_VALUE;
            offset = 0;
            string selectedVar = null;
            // Any exception from the input assistant leaves no selection, and the method returns
            // false.
            try
            {
                var ias = APEnvironment.CreateInputAssistantService();
                var cats = new IInputAssistantCategory[1];
                // only use watch variables IA
                IWatchVariablesInputAssistantCategory watchVariables = APEnvironment.CreateWatchVariablesInputAssistantCategory();
                cats[0] = watchVariables;
                var projHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                selectedVar = ias.Invoke(cats, null, null, null, null, null, projHandle, this.SelectedApplication);
            }
            catch{}

            if (selectedVar != null)
            {
                var pc = APEnvironment.LanguageModelUtilities.PreCompileUtils;
                var p8 = pc as IPreCompileUtilities8;
                var p7 = pc as IPreCompileUtilities7;

                // The newer interface takes the application GUID for the prefix; otherwise the
                // older one is used.
                if (p8 != null)
                    selectedVar = p8.AddDeviceApplicationPrefix(selectedVar, this.SelectedApplication);
                else
                    selectedVar = p7.AddDeviceApplicationPrefix(selectedVar);

                IVarRef varReference = APEnvironment.LanguageModelMgr.GetVarReference(selectedVar);
                if (varReference == null)
                    return false;
                try
                {
                    IAddressInfo addrInfo = varReference.AddressInfo;
                    // Walks the address chain towards its root. Dereferences move to their base
                    // without adding an offset, compound accesses add their offset and continue
                    // with their base, and an absolute address ends the walk. Any other kind gives
                    // false.
                    while (addrInfo != null)
                    {
                        if (addrInfo is IDeRefAccessInfo)
                            addrInfo = ((IDeRefAccessInfo)addrInfo).Base;
                        else
                            if (addrInfo is IAbsoluteAddressInfo)
                            {
                                var i = addrInfo as IAbsoluteAddressInfo;
                                // The device area number is mapped to its combo value, which is
                                // also the position in the area array used below.
                                AreaOption ao = _areaOptions.Find(a => a.AreaIndex == i.Area);
                                if (ao == null)
                                    return false;
                                areaIndex = ao.Value;
                                offset += (uint)i.Offset;
                                addrInfo = null;
                            }
                            else
                                if (addrInfo is ICompoAddressInfo)
                                {
                                    ICompoAddressInfo i = addrInfo as ICompoAddressInfo;
                                    offset += (uint)i.Offset;
                                    addrInfo = i.Base;
                                }
                                else
                                    return false;
                    }
                    // Turns the area-relative offset into an absolute address, so the caller
                    // always gets the absolute area value -1.
                    IArea area = _areas[areaIndex];
                    IOnlineApplication app = APEnvironment.OnlineMgr.GetApplication(SelectedApplication);
                    if (app == null)
                        throw new Exception(Strings.ErrOnlineApplicationNotFound);
                    ulong areaStart = Common.DataLoader.GetAreaStartAddress(app, _pointerSize, area.Index);
                    offset += areaStart;
                    areaIndex = ABSOLUTE_ADDRESS_VALUE;
                    return true;
                }
                catch
                { }
            }
            return false;
        }



        #endregion

        #region Event handlers

        /// <summary>
        /// A different project invalidates everything, so data, edits and all lists are rebuilt.
        /// </summary>
        internal void PrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            UpdateModel(true, true);
        }

        internal void ActiveApplicationChanged(IProject project)
        {
            // Follows the newly active application and resets; the application list itself is
            // kept.
            OptionsHelper.SelectedApplicationValue = ActiveApplicationGuid;

            UpdateModel(true, false);            
        }

        internal void ApplicationStateChanged(object sender, OnlineEventArgs args)
        {
            // A state change of the examined application refreshes options without a reset, so
            // loaded data and edits are kept.
            if (args.GuidObject == SelectedApplication)
                UpdateModel(false, false);
        }

        internal void ObjectRemoved(object sender, ObjectRemovedEventArgs args)
        {
            Type t = args.MetaObject.Object.GetType();
            // Only application objects matter. The list is always rebuilt, but data and edits are
            // cleared only when the removed application is the one being examined.
            if (typeof(IApplicationObject).IsAssignableFrom(t))
            {
                // if it is the currently examined app, all bets are off
                bool resetData = (args.MetaObject.ObjectGuid == this.SelectedApplication);
                this.UpdateModel(resetData, true);
            }
        }

        /// <summary>
        /// Updates the list of available device applications on renaming
        /// </summary>
        internal void ObjectRenamed(object sender, ObjectRenamedEventArgs args)
        {
            // Updates matching entries in place, without rebuilding the list.
            for (int i = 0; i < _applicationOptions.Count; ++i)
            {
                if (args.ObjectGuid == _applicationOptions[i].Value && 
                    APEnvironment.ObjectMgr.ExistsObject(args.ProjectHandle, args.ObjectGuid))
                {
                    _applicationOptions[i].Name = APEnvironment.ObjectMgr.GetFullName(args.ProjectHandle, args.ObjectGuid);
                }
            }
        }

        /// <summary>
        /// Updates the list of available device applications on adding
        /// </summary>
        internal void ObjectAdded(object sender, ObjectEventArgs args)
        {
            // Only objects added to the primary project that still exist are considered.
            if (APEnvironment.Engine.Projects.PrimaryProject == null)
                return;
            if (APEnvironment.Engine.Projects.PrimaryProject.Handle != args.ProjectHandle)
                return;
            if (!APEnvironment.ObjectMgr.ExistsObject(args.ProjectHandle, args.ObjectGuid))
                return;
            IMetaObjectStub o = APEnvironment.ObjectMgr.GetMetaObjectStub(args.ProjectHandle, args.ObjectGuid);
            if (o == null)
                return;
            Type t = o.ObjectType;
            if (typeof(IApplicationObject).IsAssignableFrom(t))
                //no need to reset.
                UpdateModel(false, true);
        }
        #endregion

    }
}
