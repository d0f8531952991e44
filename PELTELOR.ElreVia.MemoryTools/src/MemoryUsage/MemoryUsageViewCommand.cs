/*
 * Offers the memory usage view as a standard command that batch can also run as memory_tools
 * view_memory_usage. The command is always enabled and is visible everywhere except in context
 * menus. ExecuteBatch accepts no arguments and needs a frame. It then opens the view created by
 * MemUsageViewFactory and makes that view active.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.MemoryTools.View;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.MemoryTools.Common;

using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;
using static PELTELOR.ElreVia.MemoryTools.Common.ViewData;

namespace PELTELOR.ElreVia.MemoryTools.MemoryUsage
{
    /// <summary>
    /// Command opening the memory usage view of an application.
    /// </summary>
    [TypeGuid("{16139E35-AD35-4F9D-82F3-AAC94786B446}")] // this guid belongs to the command and can be reused as unique link in other plugins and be executed
    [AssociatedOnlineHelpTopic("ELREVIA_Memory_Tools.chm::/_memtools_cmd_show_memory_view.htm")]
    public class MemoryUsageViewCommand : IStandardCommand
    {
        #region IPersistableLibItem Members

        /// <summary>
        /// These are the two words under which batch runs this command; BatchCommand returns them,
        /// and the batch exceptions receive them.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = { "memory_tools", "view_memory_usage" };

        /// <seealso cref="ICommand.BatchCommand"/>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
        #endregion

        #region IStandardCommand Members


        /// <seealso cref="IStandardCommand.Category"/>
        public Guid Category
        {
            get { return MemoryToolsCommandCategory.TypeGuid; }
        }

        /// <seealso cref="IStandardCommand.Description"/>
        public string Description
        {
            get { return Strings.ViewMemoryUsageCmdDesc; }
        }

        /// <seealso cref="IStandardCommand.Enabled"/>
        public bool Enabled
        {
            get
            {
                // Always enabled, whatever state the environment is in; ExecuteBatch makes its own
                // checks when run.
                return true;
            }
        }

        /// <seealso cref="IStandardCommand.LargeIcon"/>
        public System.Drawing.Icon LargeIcon
        {
            // Both icon sizes use the same 16-pixel icon.
            get { return SmallIcon; }
        }

        /// <seealso cref="IStandardCommand.Name"/>
        public string Name
        {
            get { return Strings.ViewMemoryUsageCmdName; }
        }

        /// <seealso cref="IStandardCommand.SmallIcon"/>
        public System.Drawing.Icon SmallIcon
        {
            get { return Icons.MemUsage_16px; }
        }

        /// <seealso cref="IStandardCommand.ToolTipText"/>
        public string ToolTipText
        {
            // The tooltip repeats the description text.
            get { return Description; }
        }

        /// <seealso cref="IStandardCommand.AddedToUI"/>
        public void AddedToUI()
        {
        }

        /// <seealso cref="IStandardCommand.CreateBatchArguments"/>
        public string[] CreateBatchArguments()
        {
            // The command writes no batch arguments, which matches ExecuteBatch rejecting any
            // non-empty array.
            return new string[0];
        }

        /// <seealso cref="IStandardCommand.ExecuteBatch"/>
        public void ExecuteBatch(string[] arguments)
        {
            // The checks run in order: a null array, then any argument at all, then a missing
            // frame. A call without a frame therefore fails only after its arguments are accepted.
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            if (arguments.Length != 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            if (APEnvironment.Engine.Frame == null)
                throw new BatchInteractiveException(BatchCommand);
            // OpenView may return null, and the active view then stays as it was.
            IView view = APEnvironment.Engine.Frame.OpenView(MemUsageViewFactory.TypeGuid);
            if (view != null)
                APEnvironment.Engine.Frame.ActiveView = view;
        }

        /// <seealso cref="IStandardCommand.IsVisible"/>
        public bool IsVisible(bool bContextMenu)
        {
            // Hidden only when asked for a context menu.
            return !bContextMenu;
        }

        /// <seealso cref="IStandardCommand.RemovedFromUI"/>
        public void RemovedFromUI()
        {
        }
        #endregion
    }
}
