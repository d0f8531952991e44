/*
 * Only a container for ApplicationOption, which pairs a display name with a Guid value and holds
 * no logic.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	public class ViewData
	{
		///
		///<summary>
		///A named guid option.
		///</summary>
		///
		internal class ApplicationOption
		{
			public String Name
			{
				get;
				set;
			}

			/// <summary>
			/// The Guid identifying the option; it stays Guid.Empty until set.
			/// </summary>
			public Guid Value
			{
				get;
				set;
			}
		}
	}
}
