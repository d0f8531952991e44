/*
 * Exposes the memory check of the active online application as a standard command, reachable from
 * menus (not context menus) and as the batch command memory_tools check_active_application.
 * Enabled asks MemoryChecker for the active online application with true. Execution asks again
 * with false, then calls Messages.Show when none is returned, or otherwise runs
 * MemoryChecker.CheckOnlineApp on that application.
 */
using System;using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    [TypeGuid("{3372A6BC-1A2E-4C87-B229-E2E28C0D2818}")]
    [AssociatedOnlineHelpTopic("ELREVIA_Memory_Tools.chm::/_memtools_check_memory_for_active_application.htm")]
    public class MemCheckActiveApplicationCommand : IStandardCommand
    {
        /// <summary>
        /// The two words naming the batch command; BatchCommand hands out this same array instance.
        /// </summary>
        static private readonly string[] BATCH_COMMAND = new string [] {"memory_tools", "check_active_application"};
        
        #region Methods
        /// <summary>
        /// Empty because the batch command takes no arguments, and ExecuteBatch rejects any.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }
        #endregion

        #region Properties
        public string ToolTipText
        {
            get
            {
                return Name;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return (!bContextMenu);
        }

        /// <summary>
        /// Reuses SmallIcon, which is null, so the command shows no icon in either size.
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return this.SmallIcon;
            }
        }

        public string Description
        {
            get
            {
                return Strings.CheckActiveAppDescription;
            }
        }

        public string Name
        {
            get
            {
                return Strings.CheckActiveAppName;
            }
        }

        public bool Enabled
        {
            get
            {
                // Re-evaluated on each read, so the command is enabled only while an active online
                // application is found.
                return (MemoryChecker.GetActiveOnlineApp(true) != null);
            }
        }

        #endregion
        #region IStandardCommand Members

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            // No additional arguments!
            if (arguments.Length != 0)
                throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

            IOnlineApplication selectedApp = MemoryChecker.GetActiveOnlineApp(false);

            if (selectedApp == null)
                Messages.Show();
            else
                MemoryChecker.CheckOnlineApp(selectedApp);
        }

        #endregion

        #region IActionCommand Members

        /// <summary>
        /// Neither UI hook needs to do anything for this command.
        /// </summary>
        public void AddedToUI()
        {
        }

        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return null;
            }
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category
        {
            get
            {
                return MemoryTools.MemoryToolsCommandCategory.TypeGuid;
            }
        }

        public string[] BatchCommand
        {
            get
            {
                return MemCheckActiveApplicationCommand.BATCH_COMMAND;
            }
        }
        #endregion
    }
}
