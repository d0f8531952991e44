/*
 * Wraps a text as an information-severity message for the message view; apart from severity it
 * matches ErrorMessage and points at no object, project or position.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	///
	///<summary>
	///An informational message that is written into the message view.
	///</summary>
	///
	///<see cref = "PELTELOR.ElreVia.Core.Messages.IMessage" />
	///
	///
	public class GenericMessage : IMessage
	{
		private string _msg;

		public GenericMessage(String msg)
		{
			_msg = msg;
		}

		#region IMessage Members

		public short Length
		{
			get
			{
				// Null text throws here, and a text over 32767 characters wraps to a negative
				// length in the default unchecked context.
				return (short)_msg.Length;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return Guid.Empty;
			}
		}

		public long Position
		{
			get
			{
				return 0L;
			}
		}

		public short PositionOffset
		{
			get
			{
				return 0;
			}
		}

		public int ProjectHandle
		{
			get
			{
				return -1;
			}
		}

		public Severity Severity
		{
			get
			{
				// Severity is the only difference from ErrorMessage.
				return Severity.INFORMATION;
			}
		}

		public String Text
		{
			get
			{
				return _msg;
			}
		}
		#endregion
	}
}
