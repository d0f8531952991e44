using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MemoryTools.View
{
	#region internal class OnlineVariable

	/// <summary>
	/// OnlineVariable implements <see cref="IMonitoringExpression3"/> and is used to
	/// monitor values and to set values. An OnlineVariable supports an arbitrary
	/// number of OnlineVarRefs to access its values.
	/// </summary>
	internal class OnlineVariable
		: IMonitoringExpression3
	{
		/// <summary>
		/// Gets the timestamp of the data (result from a lower layer)
		/// </summary>
		/// <value>The timestamp.</value>
		public System.DateTime Timestamp
		{
			get { return _timeStamp; }
		}

		/// <summary>
		/// Gets or sets the MonitoringState. State changes will be reported via
		/// OnlineVarRef events.
		/// </summary>
		/// <value>State of the variable.</value>
		public VarRefState State
		{
			get
			{
				if (_bInvalidated) return VarRefState.Invalid;
				if (_varRef.ConstantValue != null) return VarRefState.Valid;
				return _state;
			}
			set
			{
				_timeStamp = System.DateTime.Now;
                if (MonitoringSuspended) _state = VarRefState.MonitoringSuspended;
				if (_state != value)
				{
					_state = value;
					OnStateChanged();
				}
			}
		}

		/// <summary>
		/// Is the value of the variable forced?
		/// (Forcing is not possible with this variable type)
		/// </summary>
		/// <value><c>true</c> if forced; otherwise, <c>false</c>.</value>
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

		/// <summary>
		/// Gets or sets the value of the Variable which will be set to VarRef if SetPreparedValues does not suppress it.
		/// </summary>
		/// <value>The prepared value.</value>
		public object PreparedValue
		{
			get
			{
				if (_preparedValue.HasValue) return _preparedValue.Value;
				return null;
			}
			set
			{
				_preparedValue = null;
				if (value != null)
				{
					try
					{
						_preparedValue = (byte)value;
					}
					catch(InvalidCastException){}
				}
			}
		}

		/// <summary>
		/// For write monitor values only
		/// </summary>
		/// <value>The value.</value>
		public object Value 
		{
			get 
			{
				return 0;    
			}
		}

		public void ResumeMonitoring(IOnlineVarRef varRef)
		{
			if (!_bInvalidated)
			{
				_monitoringRefs.Add(new WeakReference(varRef));
				if (State == VarRefState.MonitoringSuspended) State = VarRefState.InProgress;
			}
		}

		public void SuspendMonitoring(IOnlineVarRef varRef)
		{
			for (int i = 0; i < _monitoringRefs.Count; i++)
			{
				if (_monitoringRefs[i].Target == varRef)
				{
					_monitoringRefs.RemoveAt(i);
					break;
				}
			}
			if (MonitoringSuspended) State = VarRefState.MonitoringSuspended;
		}

		public bool MonitoringSuspended
		{
			get
			{
				if (_bInvalidated) return true;
				while (_monitoringRefs.Count > 0 && _monitoringRefs[0].Target == null) _monitoringRefs.RemoveAt(0);
				return _monitoringRefs.Count == 0;
			}
		}

		public IOnlineVarRef CreateOnlineVarRef()
		{
			OnlineVarRef varRef = new OnlineVarRef(this);
			_onlineVarRefs.Add(new WeakReference(varRef));
			return varRef;
		}

		public void ReleaseVarRef(IOnlineVarRef onlineVarRef)
		{
			SuspendMonitoring(onlineVarRef);
			for (int i = _onlineVarRefs.Count - 1; i >= 0; i--)
			{
				object target = null;
				try
				{
					target = _onlineVarRefs[i].Target;
				}
				catch (InvalidOperationException)
				{
					target = null;
				}
				if (target == null) _onlineVarRefs.RemoveAt(i);
				else if (target == onlineVarRef) _onlineVarRefs.RemoveAt(i);
			}
		}

		public OnlineVarRef[] GetOnlineVarRefs()
		{
			CleanWeakReferenceList(_onlineVarRefs);
			OnlineVarRef[] retVal = new OnlineVarRef[_onlineVarRefs.Count];
			for (int i = 0; i < _onlineVarRefs.Count; i++) retVal[i] = (OnlineVarRef)_onlineVarRefs[i].Target;
			return retVal;
		}

		#region IWatchValue Members

		public bool Reached
		{
			get{ return _bReached; }
			set
			{
				if (!MonitoringSuspended)
				{
					_timeStamp = System.DateTime.Now;
					if (_bReached != value)
					{
						_bReached = value;
						OnStateChanged();
					}
				}
			}
		}

		public byte[] RawValue
		{
			get
			{
				if (_state != VarRefState.Valid)
				{
					throw new NoMonitoringValueException(GetStateMessage());
				}
				return _byRaw;
			}
			set
			{
				if (!MonitoringSuspended)
				{
					_timeStamp = System.DateTime.Now;
					bool bChanged = !ArraysEqual(value, _byRaw);
					if (_state != VarRefState.Valid || bChanged)
					{
						_byRaw = value;
						VarRefState oldState = _state;
						_state = VarRefState.Valid;
						if (!(oldState == _state) || bChanged)
						{
							OnStateChanged();
						}
					}
				}
			}
		}

		public bool ArraysEqual(byte[] a, byte[] b)
		{
			if (a == b) return true;
			if (a == null || b == null) return false;

			if (a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i]) return false;
			}
			return true;
		}

		#endregion

		public byte[] PreparedRawValue
		{
			get
			{
				if (_preparedValue.HasValue) return new byte[] { _preparedValue.Value };
				return null;
			}
			set
			{
				_preparedValue = null;
				if (value != null && value.Length == 1) _preparedValue = value[0];
			}
		}

		public IExpression Expression
		{
			get { return _varRef.WatchExpression; }
		}

		public IVarRef VarRef
		{
			set
			{
				_varRef = value;
				_addressInfo = _varRef.AddressInfo;
				State = VarRefState.InProgress;
			}
			get { return _varRef;  }
		}
		#region private data
		private LList<WeakReference> _monitoringRefs = new LList<WeakReference>(2); // OnlineVarRefs for monitoring
		private LList<WeakReference> _onlineVarRefs = new LList<WeakReference>(2);
		private byte? _preparedValue;
		private IVarRef _varRef;
		private VarRefState _state;
		private bool _bReached;

		private IAddressInfo _addressInfo;
		private byte[] _byRaw;
		private DateTime _timeStamp;
		private LDictionary<object, object> _dicTags;
		private bool _bInvalidated;

		#endregion

		#region constructor
		internal OnlineVariable(IVarRef varRef, IAddressInfo addressInfo)
		{
			_varRef = varRef;
			_state = VarRefState.InProgress;
			_timeStamp = DateTime.Now;
			_addressInfo = addressInfo;
		}
		#endregion

		internal void Invalidate()
		{
			_bInvalidated = true;
			State = VarRefState.Invalid;
		}

		internal string GetStateMessage()
		{
			if (_bInvalidated) return "Invalid ref";
			return _state.ToString();
		}

		#region internal interface
		internal IAddressInfo AddressInfo
		{
			get { return _addressInfo; }
		}
		#endregion

		#region events
		internal event EventHandler NoMoreOnlineVarRefs;
		#endregion

		#region protected helpers
		protected void CleanWeakReferenceList(System.Collections.IList list)
		{
			for (int i = list.Count - 1; i >= 0; i--) if (((WeakReference)list[i]).Target == null) list.RemoveAt(i);
		}

		protected void OnStateChanged()
		{
			for (int i = _onlineVarRefs.Count - 1; i >= 0; i--)
			{
				OnlineVarRef varRef = (OnlineVarRef)_onlineVarRefs[i].Target;
				if (varRef == null) _onlineVarRefs.RemoveAt(i);
				else varRef.RaiseChanged();
			}
		}

		protected void RaiseNoMoreOnlineVarRefs()
		{
			if (NoMoreOnlineVarRefs != null) NoMoreOnlineVarRefs(this, new EventArgs());
		}
		#endregion
		#region IMonitoringVariable4 Members

		private void EnsureTagDictionary()
		{
			if (_dicTags == null) _dicTags = new LDictionary<object, object>();
		}

		/// <summary>
		/// Determines if a value has been stored under the given key using <see cref="SetMonitoringExpressionTag"/>
		/// </summary>
		/// <param name="key">key to use</param>
		public bool HasMonitoringExpressionTag(object key)
		{
			if (_dicTags == null) return false;
			return _dicTags.ContainsKey(key);
		}

		/// <summary>
		/// Liefert den zum Schlüssel gespeicherten Wert
		/// </summary>
		/// <param name="key">Schlüssel des Wertes. Üblicherweise benutzt man die Klasse des gespeicherten Wertes</param>
		/// <returns>der gespeicherte Wert. Falls nicht vorhanden wird null zurückgegeben.</returns>
		public object GetMonitoringExpressionTag(object key)
		{
			if (_dicTags == null || !_dicTags.ContainsKey(key)) return null;
			return _dicTags[key];
		}

		/// <summary>
		/// Speichert den Wert zum Schlüssel
		/// </summary>
		/// <param name="key">Schlüssel des Wertes. Üblicherweise benutzt man die Klasse des gespeicherten Wertes</param>
		/// <param name="value">zu speichernder Wert</param>
		public void SetMonitoringExpressionTag(object key, object value)
		{
			EnsureTagDictionary();
			_dicTags[key] = value;
		}

		#endregion
	}
	#endregion

	#region internal class OnlineVarRef

	/// <summary>
	/// internal class OnlineVarRef: Implementation of the IOnlineVarRef6 interface using a OnlineVariable class
	/// </summary>
	internal class OnlineVarRef
		: IOnlineVarRef6
	{
		#region private data

		private bool _bSuspended;
		private OnlineVariable _var;
		#endregion

		#region IOnlineVarRef4 Members

		public DateTime Timestamp
		{
			get { return _var.Timestamp; }
		}

		public VarRefState State
		{
			get { return _bSuspended ? VarRefState.MonitoringSuspended : _var.State; }
			set { _var.State = value; }
		}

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

		public event OnChangingPreparedValuesEventHandler OnChangingPreparedValues;

		/// <summary>
		/// For write monitor values only
		/// </summary>
		/// <value>The value.</value>
		public object Value 
		{
		    get { return _var.Value; }
		}

		/// <summary>
		/// Suspends monitoring, does not release any references.
		/// </summary>
		public void SuspendMonitoring()
		{
			if (!_bSuspended)
			{
				_bSuspended = true;
				_var.SuspendMonitoring(this);
			}
		}

		/// <summary>
		/// Resumes the monitoring.
		/// </summary>
		public void ResumeMonitoring()
		{
			if (_bSuspended)
			{
				_bSuspended = false;
				_var.ResumeMonitoring(this);
				RaiseChanged();
			}
		}

		public string GetStateMessage()
		{
			return _var.GetStateMessage();
		}

		/// <summary>
		/// Releases this reference from its <see cref="OnlineVariable"/>.
		/// </summary>
		public void Release()
		{
			if (_var == null)
			{
				throw new ObjectDisposedException("Attempt to release an OnlineVarRef more than once.");
			}
			_var.ReleaseVarRef(this);
			_var = null;
		}
		#endregion

		#region internal interface

		internal OnlineVariable Variable
		{
			get { return _var; }
		}

		internal void RaiseChanged()
		{
			if (Changed != null) Changed(this);
		}
		#endregion

		#region construction
		internal OnlineVarRef(OnlineVariable ov)
		{
			_var = ov;
			_bSuspended = true;
			ResumeMonitoring();
		}
		#endregion

		#region IWatchValue2 Members

		public bool Writeable
		{
			get	
			{
				if (_var == null) return false;
				IVarRef varRef = _var.VarRef;
				if (varRef == null || varRef.AddressInfo == null) return false;

                if (varRef.GetFlag(VarRefFlag.HasMonitoringSideEffect)) return false;

                if (varRef.AddressInfo is IComplexAddressInfo) return false;
                IAddressInfo addressInfo = varRef.AddressInfo;
                if (addressInfo is IPropertyAddressInfo)
                {
                    IPropertyAddressInfo prop = varRef.AddressInfo as IPropertyAddressInfo;
                    return prop.OffsetGet >= 0 && prop.OffsetSet >= 0;
                } 
                else if (addressInfo is IPropertyAddressInfoExtended)
                {
                    IPropertyAddressInfoExtended prop = varRef.AddressInfo as IPropertyAddressInfoExtended;
                    return prop.VFTableOffsetGet >= 0 && prop.VFTableOffsetSet >= 0;
                }
                return (addressInfo is IAbsoluteAddressInfo
                    || addressInfo is IStackRelativeAddressInfo
					|| addressInfo is IPropertyAddressInfo
					|| addressInfo is IArrayAccessAddressInfo
					|| addressInfo is IDeRefAccessInfo
					|| addressInfo is IBitAddressInfo
					|| addressInfo is ICompoAddressInfo);
			}
		}

		public void SetPreparedRawValue(byte[] byRaw)
		{
			_var.PreparedRawValue = byRaw;
		}

		#region IOnlineVarRef Members

		public bool Reached	{get { return false;} }

		/// <summary>
		/// Erhalten Werte von Online Flow Control Expressions (true) oder Watch Expressions (false)
		/// </summary>
		public bool FlowControl { get { return false; } }

		public byte[] RawValue
		{
			get { return _var.RawValue; }
			set { _var.RawValue = value; }
		}

		public byte[] PreparedRawValue
		{
			get { return new byte[0]; }
		}
		public IExpression Expression
		{
			get { return _var.Expression; }
		}

		public object Tag
		{
			get{return _tag;}
			set{_tag = value;}
		}

		public event OnlineVarRefEventHandler Changed;

		#endregion
		#region IOnlineVarRef3 Members
		string _stWatchExpression = string.Empty;
		public string WatchListExpression
		{
			get{return _stWatchExpression;}
			set{_stWatchExpression = value;}
		}
		#endregion

		#region IOnlineVarRef4 Members
		object _tag;
		public IMonitoringExpression3 GetMonitoringExpression()
		{
			return _var;
		}
		#endregion
		#endregion
	}
	#endregion
}
