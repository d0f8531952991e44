/*
 * Exception for raw memory loads that carries the variable's state beside the message, so a
 * catcher can see which state blocked the data.
 */
using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	///
	///<summary>
	///Thrown while raw memory data are being loaded; carries the state of the variable.
	///</summary>
	///
	internal sealed class LoadingRawDataException : ApplicationException
	{
		private VarRefState _varRefState;

		internal LoadingRawDataException(string message, VarRefState varRefState) : base(message)
		{
			_varRefState = varRefState;
		}

		/// <summary>
		/// The state given at construction; it cannot change afterwards.
		/// </summary>
		internal VarRefState VarState
		{
			get
			{
				return _varRefState;
			}
		}
	}
}
