/*
 * Serves byte ranges of one memory area of an online application from a cached chunk, reading a
 * new chunk that starts at the requested offset whenever a request falls outside the current one.
 * _data and _areaOffset together say which area bytes the cache holds, and the first GetData call
 * fills the cache through Load. When a core dump returns no bytes for a code area, Load fills the
 * cache instead with code rebuilt from the reference compile context and relocated for this
 * application.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.MemoryTools.Common;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    class ChunkedDataLoader
    {
        Guid _appGuid;
        byte[] _data;
        /// <summary>
        /// Area offset at which _data starts, so index i in _data is area offset _areaOffset + i.
        /// </summary>
        int _areaOffset;
        
        #region Constructor
        public ChunkedDataLoader(Guid appGuid, IArea area, int pointerSize)
        {
            this._appGuid = appGuid;
            this.Area = area;
            this.PointerSize = pointerSize;
            this._areaOffset = 0;

        }
        #endregion
        #region Members
        #region SimulateCodeAreaFromReferenceContext

        /// <summary>
        /// Simulate the content of the code area from the reference context in case the online-application 
        /// contains no actual code yet after "rebuild all".
        /// </summary>
        /// <returns>The content of the simulated code area</returns>
        byte[] SimulateCodeAreaFromReferenceContext(ICheckerContext context)
        {

            ICompileContext10 refContext = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(_appGuid) as ICompileContext10;
            if (refContext == null)
            {
                return new byte[0];
            }
            // The buffer spans the whole area, so bytes not covered by any POU stay zero.
            byte[] code = new byte[Area.Size];
            int relocationDisplacement = MemoryChecker.GetRelocationDisplacement(_appGuid);

            foreach (ICompiledPOU4 pou in refContext.GetAllCompiledPOUsEx())
            {
                ICompiledCode compiledCode = pou.CompiledCode;
                if (compiledCode == null)
                    continue;
                IDataLocation codeLocation = compiledCode.Location;
                if (codeLocation == null || codeLocation.Area != Area.Index)
                    continue;

                byte[] pouCode = new byte[compiledCode.CodeSize];
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(new PELTELOR.ElreVia.Utilities.ChunkedMemoryStream(pouCode));
                compiledCode.GetCode(bw);
                bw.Flush();
                bool isAbsoluteCode = ((pou.GetFlag(CompiledPOUFlags.fAbsoluteProgram) == true) || (pou.GetFlag(CompiledPOUFlags.fAbsoluteFunctionBlock) == true));
                // The code is shifted by this application's relocation displacement, and
                // RelocationHelper is also told whether the POU is an absolute program or function
                // block.
                pouCode = RelocationHelper.Relocate(context, pouCode, compiledCode.RelocationList, relocationDisplacement, isAbsoluteCode);
                // Each POU's relocated code must fit inside the area from its location offset, or
                // Array.Copy throws.
                Array.Copy(pouCode, 0, code, codeLocation.Offset, pouCode.Length);
            }

            return code;
        }
        #endregion
        #region Load
        void Load(ICheckerContext context, int offset)
        {
            int dataRead;
            IOnlineApplication app = APEnvironment.OnlineMgr.GetApplication(_appGuid);
            if (app == null)
                throw new Exception(Strings.ErrOnlineApplicationNotFound);

            _data = DataLoader.ReadFromArea(app, PointerSize, Area.Index, offset, Area.Size, out dataRead);
            _areaOffset = offset;

            // In core-dump files the Code can be empty. Simulate the Code from the ReferenceContext.
            if ((dataRead == 0) && Common.Utilities.IsCoreDump(app) && (DataSegmentFlags.fCode == Area.Flags))
            {
                this._data = this.SimulateCodeAreaFromReferenceContext(context);
                _areaOffset = 0; // the simulated code covers the whole area
                return;
            }

            if (dataRead <= 0)
                throw new Exception(Strings.ErrLoadingFailed);
        }
        #endregion
        #region GetData
        public byte[] GetData(ICheckerContext context, int offset, int sizeRequested)
        {

            int pointerSize = PointerSize;

            // Reload unless the cached chunk starts at or before offset and holds at least
            // PointerSize bytes from there. For example, with a chunk at 0 of length 100 and
            // pointer size 8, offset 96 reloads because 100 < 104.
            if (_data == null ||
                offset < _areaOffset ||
                _areaOffset + _data.Length < offset + pointerSize)
            {
                Load(context, offset);
            }

            int localOffset = offset - _areaOffset;

            // if we ask for data beyond our chunk, we need to adjust our request.
            if (localOffset + sizeRequested > _data.Length)
            {
                Load(context, offset);
                localOffset = 0;
            }

            // The copy is cut to what the chunk holds, so the result can be shorter than
            // sizeRequested.
            int copySize = Math.Min(sizeRequested, _data.Length - localOffset);
            byte[] copiedData = new byte[copySize];
            Array.Copy(_data, localOffset, copiedData, 0, copySize);
            return copiedData;
        }
        #endregion

        #endregion
        #region Properties
        public IArea Area { get; }

        public int PointerSize { get; }

        #endregion
    }
}
