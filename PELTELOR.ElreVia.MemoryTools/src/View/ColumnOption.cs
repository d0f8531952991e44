/*
 * Pairs a string name with an integer value, which default to null and zero until set.
 */
namespace PELTELOR.ElreVia.MemoryTools.View
{
    class ColumnOption
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
