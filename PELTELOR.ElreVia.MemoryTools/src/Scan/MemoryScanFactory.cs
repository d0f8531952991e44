/*
 * Factory the frame uses to build the memory scan view; each Create call returns a new MemoryScan
 * instance.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System;
using System.Runtime.CompilerServices;

namespace PELTELOR.ElreVia.MemoryTools.Scan
{
	[TypeGuid("{2C7AAE12-D970-4187-971A-D9614D737057}")]
	public class MemoryScanFactory : IViewFactory
	{
		public Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return null;
			}
		}

		public string Description
		{
			get
			{
				return Strings.MemoryScanDescription;
			}
		}

		public string Name
		{
			get
			{
				return Strings.MemoryScanCaption;
			}
		}

		public IView Create()
		{
			return new MemoryScan();
		}

		/// <summary>
		/// Read by reflection from the class's own TypeGuid attribute, so changing that attribute
		/// changes the view the scan command opens.
		/// </summary>
		public static Guid TypeGuid
		{
			get
			{
				return ((TypeGuidAttribute)typeof(MemoryScanFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}
	}
}
