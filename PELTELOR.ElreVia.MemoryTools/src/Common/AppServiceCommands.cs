using System;



namespace PELTELOR.ElreVia.MemoryTools.Common
{
    internal enum AppServiceCommands : int
    {
        /// <summary>
        /// Gets the start address of a specific area
        /// </summary>
        GET_AREA_ADDRESS = 0x0038,
    }

    internal enum AppServiceTags : int
    {
        /// <summary>
        /// App ID (object ID of app compile unit)
        /// 32 bit
        /// </summary>
        TAG_APPL_ID = 0x0011,

        /// <summary>
        /// Memory-area index
        /// 16 bit
        /// </summary>
        TAG_APPL_AREA_INDEX = 0x0013,

        /// <summary>
        /// Memory-area physical address
        /// 64 bit
        /// </summary>
        TAG_APPL_AREA_ADDRESS = 0x0014,
    }
}
