/*
 * Wraps a text as an error-severity message for the message view, tied to no object, project or
 * position.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	///
	///<summary>
	///An error message that is written into the message view.
	///</summary>
	///
	///<see cref = "PELTELOR.ElreVia.Core.Messages.IMessage" />
	///
	///
	public class ErrorMessage : IMessage
	{
		private string _msg;

		public ErrorMessage(String msg)
		{
			_msg = msg;
		}

		#region IMessage Members

		public short Length
		{
			get
			{
				// The text must not be null; in the default unchecked context a text over 32767
				// characters wraps to a negative length.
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
				// -1 marks no project; together with Guid.Empty and position 0 the message points
				// at nothing.
				return -1;
			}
		}

		public Severity Severity
		{
			get
			{
				return Severity.ERROR;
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
