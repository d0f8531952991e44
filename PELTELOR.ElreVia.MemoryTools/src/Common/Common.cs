/*
 * Numeric codes for the application service command group and for the service tags that label
 * fields in exchanges: session id, stack frame data, size and pointer, debug memory scan area
 * packets, and an error tag.
 */
using System;

using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
    internal enum ServiceCommandGroups : ushort
    {
        /// <summary>
        /// APPLICATION
        /// </summary>
        APPLICATION = 0x0002,
    }
    internal enum ServiceTags : int
    {
        TAG_APP_SESSIONID = 0x0002,
        TAG_STACK_FRAME = 0x0083,
        TAG_STACK_FRAME_SIZE = 0x0004,
        TAG_STACK_FRAME_DATA = 0x0005,
        TAG_STACK_FRAME_PTR = 0x0006,

        // TAGS for Debug-Memory-Scan
        TAG_AREA_PACKET_SIZE = 0x0008,
        TAG_AREA_PACKET = 0x0009,
        TAG_AREA_INDEX = 0x000A,
        TAG_AREA_OFFSET = 0x000B,

        /// <summary>
        /// An error
        /// </summary>
        TAG_ERROR = 0xFF7F,
    }
}
