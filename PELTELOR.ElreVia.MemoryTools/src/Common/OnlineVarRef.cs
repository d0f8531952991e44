/*
 * Gives callers a handle onto a shared OnlineVariable. State, timestamp, raw value and prepared
 * value pass through to it, while suspension, the tag, the watch-list expression and the Changed
 * event belong to each handle. A handle starts out monitoring: its constructor marks it suspended
 * and then resumes, which registers it with the variable. The variable raises Changed on every
 * live handle when its data change. Release unregisters the handle and drops the variable, after
 * which members that reach the variable fail; it must be called exactly once.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	///
	///<summary>
	///Objects of class OnlineVarRef are Read/Write-access objects on values of online variables.
	///</summary>
	///
	///<remarks>
	///<para>To create a OnlineVarRef, you need a IVarRef, which has an IAddressInfo property 
	///(providing the address of the value to monitor), and a IDataType.</para>
	///
	///<para>The ResumeMonitoring and SuspendMonitoring functions control, if automatic monitoring of 
	///the variable value takes place by the execution engine. If monitoring is suspended, variable values
	///must be read actively with IOnlineValue2.ReadValue.
	///Setting a variable value with WriteValue is allowed even if monitoring is suspended.</para>
	///</remarks>
	///
	internal class OnlineVarRef : IOnlineVarRef6, IOnlineVarRef5, IOnlineVarRef4, IOnlineVarRef3, IOnlineVarRef2, IOnlineVarRef
	{
		/// <summary>
		/// Per-handle suspension flag; it keeps repeated suspend or resume calls from reaching the
		/// variable twice in a row.
		/// </summary>
		private bool _bSuspended;

		private OnlineVariable _var;

		private object _tag;

		public event OnChangingPreparedValuesEventHandler OnChangingPreparedValues;

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.Timestamp" />
		///
		public DateTime Timestamp
		{
			get
			{
				return _var.Timestamp;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.State" />
		///
		///<returns>MonitoringSuspended if the variable is suspended.
		///</returns>
		///
		public VarRefState State
		{
			get
			{
				// A suspended handle reports MonitoringSuspended even while other handles keep the
				// shared variable monitored.
				if (_bSuspended)
				{
					return VarRefState.MonitoringSuspended;
				}
				return _var.State;
			}
			set
			{
				// Sets the shared state, so every handle on the variable sees the change.
				_var.State = value;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.Forced" />
		///
		public bool Forced
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.PreparedValue" />
		///
		///<remarks>The same as the Variable.PreparedValue <br/>
		///All VarRefs referencing the same variable share the same PreparedValue.</remarks>
		///
		public object PreparedValue
		{
			get
			{
				return _var.PreparedValue;
			}
			set
			{
				_var.PreparedValue = value;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.Value" />
		///
		public object Value
		{
			get
			{
				return _var.Value;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.SuspendMonitoring()" />
		///
		public void SuspendMonitoring()
		{
			if (!_bSuspended)
			{
				// The flag is set before the call, so this handle already reads as suspended while
				// the variable updates.
				_bSuspended = true;
				_var.SuspendMonitoring(this);
			}
		}


		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.ResumeMonitoring()" />
		///
		public void ResumeMonitoring()
		{
			if (_bSuspended)
			{
				_bSuspended = false;
				_var.ResumeMonitoring(this);
				// Raises Changed on this handle so its listener picks up the current shared data
				// after the pause.
				RaiseChanged();
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.GetStateMessage()" />
		///
		public string GetStateMessage()
		{
			return _var.GetStateMessage();
		}

		///
		///<summary>
		///Free resources before this OnlineVarRef is discarded.
		///This OnlineVarRef can not be used any longer afterwards. This function must be called.
		///</summary>
		///
		public void Release()
		{
			if (_var == null)
			{
				// A second call finds the variable already dropped and throws.
				throw new ObjectDisposedException("Attempt to release an OnlineVarRef more than once.");
			}
			_var.ReleaseVarRef(this);
			_var = null;
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.Reached" />
		///
		public bool Reached
		{
			get
			{
				return false;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.FlowControl" />
		///
		public bool FlowControl
		{
			get
			{
				return false;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.RawValue" />
		///
		public byte[] RawValue
		{
			get
			{
				return _var.RawValue;
			}
			set
			{
				_var.RawValue = value;
			}
		}
		///
		///<summary>
		///PrepareRawValue is just ignored.
		///</summary>
		///
		public byte[] PreparedRawValue
		{
			get
			{
				// Always a new empty array, even after SetPreparedRawValue has stored a byte in
				// the variable.
				return new byte[0];
			}
		}
		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.Expression" />
		///
		public IExpression Expression
		{
			get
			{
				return _var.Expression;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.Tag" />
		///
		public object Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
			}
		}

		internal OnlineVarRef(OnlineVariable variable)
		{
			_var = variable;
			// Starting suspended lets ResumeMonitoring pass its guard and register the handle with
			// the variable.
			_bSuspended = true;
			ResumeMonitoring();
		}

		internal OnlineVariable Variable
		{
			get
			{
				return _var;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.Changed" />
		///
		public event OnlineVarRefEventHandler Changed;

		internal void RaiseChanged()
		{
			if (Changed != null)
			{
				Changed(this);
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef.Writeable" />
		///
		public bool Writeable
		{
			get
			{
				// After Release the handle is never writeable.
				if (_var == null)
				{
					return false;
				}
				IVarRef varRef = _var.VarRef;
				if (varRef == null || varRef.AddressInfo == null)
				{
					return false;
				}
				// A missing address or a constant rules out writing before the kind of address is
				// examined.
				if (varRef.GetFlag(VarRefFlag.Constant))
				{
					return false;
				}
				// Check the misc types of AddresInfo down there... 
				if (varRef.AddressInfo is IComplexAddressInfo)
				{
					return false;
				}
				IAddressInfo addressInfo = varRef.AddressInfo;
				if (addressInfo is IPropertyAddressInfo)
				{
					IPropertyAddressInfo propertyAddressInfo = varRef.AddressInfo as IPropertyAddressInfo;
					// Both accessor offsets must exist; for example, OffsetGet 8 with OffsetSet -1
					// yields false.
					return propertyAddressInfo.OffsetGet >= 0 && propertyAddressInfo.OffsetSet >= 0;
				}
				if (addressInfo is IPropertyAddressInfoExtended)
				{
					IPropertyAddressInfoExtended propertyAddressInfoExtended = varRef.AddressInfo as IPropertyAddressInfoExtended;
					return propertyAddressInfoExtended.VFTableOffsetGet >= 0 && propertyAddressInfoExtended.VFTableOffsetSet >= 0;
				}
				// Any address kind outside this list is not writeable.
				return addressInfo is IAbsoluteAddressInfo || addressInfo is IStackRelativeAddressInfo || addressInfo is IPropertyAddressInfo || addressInfo is IArrayAccessAddressInfo || addressInfo is IDeRefAccessInfo || addressInfo is IBitAddressInfo || addressInfo is ICompoAddressInfo;
			}
		}
		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef4.SetPreparedRawValue(System.Byte[])" />
		///
		public void SetPreparedRawValue(byte[] byRaw)
		{
			// The variable keeps only a one-byte array; any other length clears its prepared
			// value.
			_var.PreparedRawValue = byRaw;
		}
		private string _stWatchExpression = string.Empty;
		
		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IOnlineVarRef5.WatchListExpression" />
		///
		public string WatchListExpression
		{
			get
			{
				return _stWatchExpression;
			}
			set
			{
				_stWatchExpression = value;
			}
		}
		
		///
		///<summary>
		///Get the attached IMonitoringExpression3.
		///</summary>
		///
		public IMonitoringExpression3 GetMonitoringExpression()
		{
			// Returns null after Release.
			return _var;
		}
	}
}
