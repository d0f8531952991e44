/*
 * Registers the command, also reachable as the batch command "view memory_scan", that opens the
 * memory scan view and makes it active. The view is found through the factory's type GUID, so both
 * classes must keep that link. The command needs an interactive frame and takes no arguments.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.MemoryTools.Scan;
using System;
using System.Runtime.CompilerServices;

namespace PELTELOR.ElreVia.MemoryTools.Scan
{
	[TypeGuid("{FDD09F02-CDD1-4E32-8604-B204DC87FAC1}")]
	[AssociatedOnlineHelpTopicAttribute("ELREVIA_Memory_Tools.chm::/_memtools_cmd_open_memory_scan.htm")]
	public class MemoryScanCommand : IStandardCommand, ICommand
	{
		private static readonly String[] BATCH_COMMAND = new String[]
		{
			"view",
			"memory_scan"
		};

		public String[] BatchCommand
		{
			get
			{
				return MemoryScanCommand.BATCH_COMMAND;
			}
		}

		public Guid Category
		{
			get
			{
				return MemoryToolsCommandCategory.TypeGuid;
			}
		}

		public String Name
		{
			get
			{
				return Strings.MemoryScanCommandName;
			}
		}

		public String ToolTipText
		{
			get
			{
				return this.Name;
			}
		}

		public String Description
		{
			get
			{
				return Strings.MemoryScanCommandDescription;
			}
		}

		/// <summary>
		/// Shown in menus and toolbars but hidden from context menus.
		/// </summary>
		public Boolean IsVisible(Boolean bContextMenu)
		{
			return !bContextMenu;
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return null;
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public Boolean Enabled
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Empty because ExecuteBatch rejects any argument.
		/// </summary>
		public String[] CreateBatchArguments()
		{
			return new String[0];
		}

		public void ExecuteBatch(String[] arguments)
		{
			if (arguments == null)
			{
				throw new ArgumentNullException("arguments");
			}
			if (arguments.Length != 0)
			{
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
			}
			// A null frame means there is no interactive UI, so there is nowhere to open the view.
			if (APEnvironment.Engine.Frame == null)
			{
				throw new BatchInteractiveException(this.BatchCommand);
			}
			IView view = APEnvironment.Engine.Frame.OpenView(MemoryScanFactory.TypeGuid, null);
			// OpenView may return null, and the active view is then left unchanged.
			if (view != null)
			{
				APEnvironment.Engine.Frame.ActiveView = view;
			}
		}

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}
	}
}
