using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.MemoryTools
{
  [TypeGuid("{0E809288-47CE-4DE5-A1E4-852003A9CB7C}")]
  public class MemoryToolsCommandCategory : ICommandCategory
  {
    #region ICommandCategory Members

    /// <summary>
    /// Gets the description of this Command category.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
      get
      {
        return Strings.MemoryToolsCategoryDescription;
      }
    }

    /// <summary>
    /// Gets the display name of this command category.
    /// </summary>
    /// <value>The text.</value>
    public string Text
    {
      get
      {
        return Strings.MemoryToolsCategoryText;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Provides access to the type guid defined by a <see cref="TypeGuidAttribute"/>.
    /// </summary>
    public static System.Guid TypeGuid
    {
      get { return ((TypeGuidAttribute)typeof(MemoryToolsCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
    }

    #endregion
  }
}
