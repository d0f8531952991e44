/*
 * Supplies a command category whose text and description are fetched from the Strings resources on
 * every access and never stored.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    [TypeGuid("{0E809288-47CE-4DE5-A1E4-852003A9CB7C}")]
    public class MemoryToolsCommandCategory : ICommandCategory
    {
        #region ICommandCategory Members

        /// <summary>
        /// With no fields, the category holds no state, so every instance returns the same values.
        /// </summary>
        public string Description
        {
            get { return Strings.MemoryToolsCategoryDescription; }
        }

        public string Text
        {
            get { return Strings.MemoryToolsCategoryText; }
        }

        #endregion
    }
}
