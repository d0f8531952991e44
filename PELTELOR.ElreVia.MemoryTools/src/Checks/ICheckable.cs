using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal enum MemoryCheckAttributeValue
    {
        ignore,
        is_buffer
    };
    internal interface ICheckable
    {
        /// <summary>
        /// checks the memory referenced by this checkable instance
        /// </summary>
        /// <param name="data">bytes read from target</param>
        /// <returns>true, if checked data is valid</returns>
        bool Check(byte[] data);

        /// <summary>
        /// the area id of the start address of the memory checked by this
        /// </summary>
        int Area { get; }

        /// <summary>
        /// the offset of the start address of the memory checked by this
        /// </summary>
        int Offset { get; }

        /// <summary>
        /// the size of memory checked by this
        /// </summary>
        int Size { get; }

        /// <summary>
        /// the context used for checking
        /// </summary>
        ICheckerContext Context { get; }

        /// <summary>
        /// data object's full name
        /// </summary>
        string Name { get; }
    }

    /// <summary>
    /// interface for ICheckable offering a more efficient chunk based Check-mode
    /// </summary>
    internal interface ICheckableByChunk : ICheckable
    {
        /// <summary>
        /// checks memory within the given range of data. 
        /// </summary>
        /// <param name="data">array with bytes of target memory</param>
        /// <param name="chunkOffset">offset of this chunk within the object's data</param>
        /// <returns>the result once the object's data is complete; null while further chunks are needed</returns>
        bool? CheckChunk(byte[] data, int chunkOffset); 
    }
}
