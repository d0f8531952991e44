/*
 * Defines a command category whose display text and description come from resource strings.
 */
namespace PELTELOR.ElreVia.MemoryTools.Checks
{
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;

	[TypeGuid("{0E809288-47CE-4DE5-A1E4-852003A9CB7C}")]
    public class MemoryCheckCommandCategory : ICommandCategory
    {
		#region CommandCategory Members

		/// <summary>
		/// Both properties return resource strings rather than literal text.
		/// </summary>
		public string Description
        {
            get
            {
                return Strings.MemoryToolsCategoryDescription;
            }
        }

        public string Text
        {
            get
            {
                return Strings.MemoryToolsCategoryText;
            }
        }
		#endregion
    }
}
