namespace PELTELOR.ElreVia.MemoryTools.MemoryUsage
{
    /// <summary>
    /// Represents an item that occupies memory, such as a variable.
    /// </summary>
    internal interface IMemoryItem
    {
        /// <summary>
        /// Gets the address at which the item starts.
        /// </summary>
        ulong StartAddress { get; }
        /// <summary>
        /// Gets the size of the item.
        /// </summary>
        ulong Size { get; }
        /// <summary>
        /// Gets the name of the item.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Gets a human-readable name for the type of the item.
        /// </summary>
        string ItemType { get; }
    }
}
