/*
 * Supplies the one message category under which this plug-in's messages appear in the message
 * view, with localized text and no icon.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	///
	///<summary>
	///MessageCategory is used when we want to write a new message category into message view. 
	///It provides the necessary information.
	///</summary>
	///
	///<see cref = "PELTELOR.ElreVia.Core.Messages.IMessageCategory" />
	///
	///
	[TypeGuid("{93F6C22E-F44D-411A-875D-29C3C4D67341}")]
	public class MemoryToolsMessageCategory : IMessageCategory
	{
		/// <summary>
		/// Created by the first read of Instance and reused afterwards.
		/// </summary>
		private static MemoryToolsMessageCategory _singleton;

		#region IMessageCategory Members

		public Icon Icon
		{
			get
			{
				// No icon is supplied for the category.
				return null;
			}
		}

		public String Text
		{
			get
			{
				return Strings.MessageCategory;
			}
		}
		#endregion
		///
		///<summary>
		///Singleton hanlder of the MemoryToolsMessageCategory.Instance
		///</summary>
		///
		public static MemoryToolsMessageCategory Instance
		{
			get
			{
				// The first caller creates the object, and every later caller gets the same one,
				// so all messages share one category.
				if (_singleton == null)
				{
					_singleton = new MemoryToolsMessageCategory();
				}
				return _singleton;
			}
		}
	}
}
