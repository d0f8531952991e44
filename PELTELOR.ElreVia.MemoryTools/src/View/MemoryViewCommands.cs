/*
 * Entry points for opening memory tool views. MemUsageViewFactory creates memory usage views.
 * MemoryViewCommand opens a memory view from the menu or from the batch command "view memory". The
 * command asks the frame to open a view under MemoryViewFactory's type GUID and makes it active;
 * when given an area index and an offset, it loads that position into the view. Each TypeGuid property
 * reads the TypeGuid attribute on its own class, so each GUID is written in one place only.
 */
using System;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using System.Drawing;

namespace PELTELOR.ElreVia.MemoryTools.View
{
    /// <summary>
    /// A factory for memory usage views.
    /// </summary>
    [TypeGuid("{ADE8BD04-8811-4D8D-B629-FD9DBEF9128D}")]
    public class MemUsageViewFactory : IViewFactory
    {
        /// <inheritdoc />
        public string Description => Strings.UsageViewDesc;

        /// <inheritdoc />
        public Icon LargeIcon => SmallIcon;

        /// <inheritdoc />
        public string Name => Strings.UsageViewTitle;

        /// <inheritdoc />
        public Icon SmallIcon => Icons.MemUsage_16px;

        /// <inheritdoc />
        public IView Create()
        {
            // Each call creates a new usage view that the frame then owns.
            return new MemoryUsage.MemUsageView();
        }

        /// <summary>
        /// Type Guid
        /// </summary>
        public static Guid TypeGuid => ((TypeGuidAttribute) typeof(MemUsageViewFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
    }

    /// <summary>
    /// A command opening a memory view
    /// </summary>
    [TypeGuid("{41A4FAAD-6D1B-4430-BEAD-3DEA6008058D}")]
    [AssociatedOnlineHelpTopic("ELREVIA_Memory_Tools.chm::/_memtools_cmd_show_memory_view.htm")]
    public class MemoryViewCommand : IStandardCommand
    {
        /// <summary>
        /// Batch command ["view", "memory"]
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] {"view", "memory"};

        /// <inheritdoc />
        public string[] CreateBatchArguments()
        {
            // The command produces no arguments, which matches the zero-argument form that
            // ExecuteBatch accepts.
            return new string[0];
        }

        /// <inheritdoc />
        public string ToolTipText => Name;

        /// <inheritdoc />
        public bool IsVisible(bool bContextMenu)
        {
            // The command appears in ordinary menus but never in context menus.
            return !bContextMenu;
        }

        /// <inheritdoc />
        public Icon LargeIcon => SmallIcon;

        /// <inheritdoc />
        public string Description => APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), "MemoryViewCommandDescription");

        /// <inheritdoc />
        public string Name => APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), "MemoryViewCommandName");

        /// <inheritdoc />
        public bool Enabled => true;

        /// <inheritdoc />
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            // Only two forms are accepted: no arguments, or an area index plus an offset. A count such as
            // 1 or 3 is rejected before any view opens.
            if (arguments.Length != 0 && arguments.Length != 2)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            // Without a frame there is nowhere to show a view, so the command is refused as
            // interactive-only.
            if (APEnvironment.Engine.Frame == null)
            {
                throw new BatchInteractiveException(BatchCommand);
            }

            // If the frame returns no view, the command ends quietly and raises no error.
            var view = APEnvironment.Engine.Frame.OpenView(MemoryViewFactory.TypeGuid, null);

            if (view != null)
            {
                // The view is made active before any data is loaded into it.
                APEnvironment.Engine.Frame.ActiveView = view;

                if (arguments.Length == 2)
                {
                    // Text that is not a number, or is out of range, throws after the view is
                    // already open. Example: ["3", "256"] loads area 3 at offset 256.
                    var areaIndex = int.Parse(arguments[0]);
                    var offset = ulong.Parse(arguments[1]);
                    ((MemoryView) view).LoadData(areaIndex, offset);
                }
            }
        }

        /// <inheritdoc />
        public void AddedToUI()
        {
        }

        /// <inheritdoc />
        public Icon SmallIcon => Icons.Memory_View_16px;

        /// <inheritdoc />
        public void RemovedFromUI()
        {
        }

        /// <inheritdoc />
        public Guid Category => MemoryToolsCommandCategory.TypeGuid;

        /// <inheritdoc />
        public string[] BatchCommand => BATCH_COMMAND;
    }
}
