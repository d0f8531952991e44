/*
 * Keeps one shared monitoring record for a controller variable: its raw bytes, state, timestamp, a
 * single-byte prepared value and tags, on behalf of any number of OnlineVarRef handles. Handles
 * are held only through weak references in two lists. One holds every handle created, the other
 * the handles currently monitoring, and monitoring counts as suspended when that second list holds
 * no live entry. Raw values and reached flags are accepted only while something monitors, and each
 * real change walks the first list and raises Changed on every live handle. Invalidate is final:
 * nothing in this class clears it.
 */
using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	///<summary>
	///Unlike the restriction of the current implementation of the Monitoring through 
	///online var ref ,memory tools does not need change the value.So it just implement
	///the monitoring expression.
	///</summary>
	internal class OnlineVariable : IMonitoringExpression3, IMonitoringExpression2, IMonitoringExpression
	{
		/// <summary>
		/// Last raw value accepted by the RawValue setter; the array is stored as given, not
		/// copied.
		/// </summary>
		private byte[] _byRaw;

		private DateTime _timeStamp;

		/// <summary>
		/// Set only by Invalidate; from then on State reads Invalid, monitoring reads as suspended
		/// and ResumeMonitoring does nothing.
		/// </summary>
		private bool _bInvalidated;

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.Timestamp" />
		///
		public DateTime Timestamp
		{
			get
			{
				return _timeStamp;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.State" />
		///
		public VarRefState State
		{
			get
			{
				// Precedence is invalidation first, then a constant variable, which always counts
				// as valid, then the stored state.
				if (_bInvalidated)
				{
					return VarRefState.Invalid;
				}
				if (_varRef.ConstantValue != null)
				{
					return VarRefState.Valid;
				}
				return _state;
			}
			set
			{
				// The timestamp moves on every set. If no handle monitors, the stored state is
				// first forced to MonitoringSuspended and the new value is compared against that.
				// For example, a suspended variable holding InProgress that is set to InProgress
				// still ends as InProgress and raises a change.
				_timeStamp = DateTime.Now;
				if (MonitoringSuspended)
				{
					_state = VarRefState.MonitoringSuspended;
				}
				if (_state != value)
				{
					_state = value;
					OnStateChanged();
				}
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.Forced" />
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

		private byte? _preparedValue;

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.PreparedValue" />
		///
		public object PreparedValue
		{
			get
			{
				if (_preparedValue.HasValue)
				{
					return _preparedValue.Value;
				}
				return null;
			}
			set
			{
				// Cleared first, so null or anything but a boxed byte leaves no prepared value; a
				// boxed int 5 fails the unboxing cast and is dropped.
				_preparedValue = null;
				if (value != null)
				{
					try
					{
						_preparedValue = (byte)value;
					}
					catch (InvalidCastException)
					{
					}
				}
			}
		}

		/// 
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.Value" />
		///
		public object Value
		{
			get
			{
				// Always the boxed integer 0, whatever the raw bytes hold.
				return 0;
			}
		}

		/// <summary>
		/// Weak references to the handles currently monitoring; a handle collected without
		/// suspending drops out when MonitoringSuspended prunes it.
		/// </summary>
		private LList<WeakReference> _monitoringRefs = new LList<WeakReference>(2);

		/// <summary>
		/// Weak references to every handle made by CreateOnlineVarRef and not yet released; these
		/// receive the change notifications.
		/// </summary>
		private LList<WeakReference> _onlineVarRefs = new LList<WeakReference>(2);

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.ResumeMonitoring" />
		///
		public void ResumeMonitoring(IOnlineVarRef varRef)
		{
			if (!_bInvalidated)
			{
				// OnlineVarRef calls this only when leaving its own suspended state, so each
				// handle has at most one entry here.
				_monitoringRefs.Add(new WeakReference(varRef));
				// The first monitor after a suspension moves the state back to InProgress until a
				// raw value arrives.
				if (State == VarRefState.MonitoringSuspended)
				{
					State = VarRefState.InProgress;
				}
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.SuspendMonitoring" />
		///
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
			// Once no live monitor remains, the state becomes MonitoringSuspended.
			if (MonitoringSuspended)
			{
				State = VarRefState.MonitoringSuspended;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.MonitoringSuspended" />
		///
		public bool MonitoringSuspended
		{
			get
			{
				if (_bInvalidated)
				{
					return true;
				}
				// Only collected entries at the head are pruned; the loop stops at the first live
				// one.
				while (_monitoringRefs.Count > 0 && _monitoringRefs[0].Target == null)
				{
					_monitoringRefs.RemoveAt(0);
				}
				return _monitoringRefs.Count == 0;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.CreateOnlineVarRef()" />
		///
		public IOnlineVarRef CreateOnlineVarRef()
		{
			// The new handle's constructor already registers it as a monitor through
			// ResumeMonitoring, before it is added to the notification list below.
			OnlineVarRef onlineVarRef = new OnlineVarRef(this);
			_onlineVarRefs.Add(new WeakReference(onlineVarRef));
			return onlineVarRef;
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.ReleaseVarRef" />
		///
		public void ReleaseVarRef(IOnlineVarRef onlineVarRef)
		{
			SuspendMonitoring(onlineVarRef);
			// Walks backwards so RemoveAt does not shift entries not yet visited; collected
			// entries are dropped on the way.
			for (int i = _onlineVarRefs.Count - 1; i >= 0; i--)
			{
				object target = null;
				try
				{
					target = _onlineVarRefs[i].Target;
				}
				catch (InvalidOperationException)
				{
					// A weak reference that throws on Target is treated like a collected one.
					target = null;
				}
				if (target == null)
				{
					_onlineVarRefs.RemoveAt(i);
				}
				else if (target == onlineVarRef)
				{
					_onlineVarRefs.RemoveAt(i);
				}
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.GetOnlineVarRefs" />
		///
		public OnlineVarRef[] GetOnlineVarRefs()
		{
			CleanWeakReferenceList(_onlineVarRefs);
			OnlineVarRef[] result = new OnlineVarRef[_onlineVarRefs.Count];
			for (int i = 0; i < _onlineVarRefs.Count; i++)
			{
				result[i] = (OnlineVarRef)_onlineVarRefs[i].Target;
			}
			return result;
		}

		private bool _bReached;

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.Reached" />
		///
		public bool Reached
		{
			get
			{
				return _bReached;
			}
			set
			{
				// Ignored while no handle monitors; otherwise the timestamp moves and a change is
				// raised only when the flag flips.
				if (!MonitoringSuspended)
				{
					_timeStamp = DateTime.Now;
					if (_bReached != value)
					{
						_bReached = value;
						OnStateChanged();
					}
				}
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.RawValue" />
		///
		public byte[] RawValue
		{
			get
			{
				// Checks the stored state, not State, so a constant variable with no accepted raw
				// value still throws here.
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
					_timeStamp = DateTime.Now;
					// Compares contents, so a fresh array holding the same bytes as the last one
					// counts as unchanged.
					bool bChanged = !ArraysEqual(value, _byRaw);
					// Example: while Valid, receiving {1,2} again only moves the timestamp, and
					// receiving {1,3} stores it and raises a change. The first value after
					// InProgress is always stored and raised.
					if (_state != VarRefState.Valid || bChanged)
					{
						_byRaw = value;
						VarRefState oldState = _state;
						_state = VarRefState.Valid;
						if (oldState != _state || bChanged)
						{
							OnStateChanged();
						}
					}
				}
			}
		}

		///
		///<summary>
		///special case for byte[]. This is important for tracing, because
		///otherwise every tick would create a State change event if the value is
		///existing but not updated...
		///</summary>
		///
		public bool ArraysEqual(byte[] a, byte[] b)
		{
			// The same reference, including both null, is equal and a single null is not;
			// otherwise lengths and then bytes are compared, so {1,2} and {1,3} differ at index 1.
			if (a == b)
			{
				return true;
			}
			if (a == null || b == null)
			{
				return false;
			}
			if (a.Length != b.Length)
			{
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}
			return true;
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.PreparedRawValue" />
		///
		public byte[] PreparedRawValue
		{
			get
			{
				if (_preparedValue.HasValue)
				{
					return new byte[] { _preparedValue.Value };
				}
				return null;
			}
			set
			{
				_preparedValue = null;
				// Any array not exactly one byte long, including an empty one, clears the prepared
				// value shared with PreparedValue.
				if (value != null && value.Length == 1)
				{
					_preparedValue = value[0];
				}
			}
		}

		private IVarRef _varRef;

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.Expression" />
		///
		public IExpression Expression
		{
			get
			{
				return _varRef.WatchExpression;
			}
		}

		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.VarRef" />
		///
		public IVarRef VarRef
		{
			get
			{
				return _varRef;
			}
			set
			{
				// The value must not be null, as its AddressInfo is read at once; the state is
				// then reset to InProgress, with a notification if that is a change.
				_varRef = value;
				_addressInfo = _varRef.AddressInfo;
				State = VarRefState.InProgress;
			}
		}

		private VarRefState _state;

		private IAddressInfo _addressInfo;

		/// <summary>
		/// Starts InProgress without notifying, since no handle exists yet.
		/// </summary>
		internal OnlineVariable(IVarRef varRef, IAddressInfo addressInfo)
		{
			_varRef = varRef;
			_state = VarRefState.InProgress;
			_timeStamp = DateTime.Now;
			_addressInfo = addressInfo;
		}

		internal void Invalidate()
		{
			_bInvalidated = true;
			// With the flag set first, the setter sees monitoring as suspended, stores Invalid and
			// notifies every live handle.
			State = VarRefState.Invalid;
		}

		internal String GetStateMessage()
		{
			if (_bInvalidated)
			{
				return "Invalid ref";
			}
			return _state.ToString();
		}

		///Just  for external visiting of the addressinfo.
		internal IAddressInfo AddressInfo
		{
			get
			{
				return _addressInfo;
			}
		}

		///
		///<summary>
		///Removes the entries whose target has been collected.
		///</summary>
		///
		protected void CleanWeakReferenceList(System.Collections.IList list)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (((WeakReference)list[i]).Target == null)
				{
					list.RemoveAt(i);
				}
			}
		}

		///
		///<summary>
		///is called iff state changed or pvalue changed
		///</summary>
		///
		protected void OnStateChanged()
		{
			// Walks backwards so collected handles can be removed in the same pass that notifies
			// live ones.
			for (int i = _onlineVarRefs.Count - 1; i >= 0; i--)
			{
				OnlineVarRef onlineVarRef = (OnlineVarRef)_onlineVarRefs[i].Target;
				if (onlineVarRef == null)
				{
					_onlineVarRefs.RemoveAt(i);
				}
				else
				{
					onlineVarRef.RaiseChanged();
				}
			}
		}

		internal event EventHandler NoMoreOnlineVarRefs;

		///
		///<summary>
		///Raises the OnlineVariable.NoMoreOnlineVarRefs event.
		///</summary>
		///
		protected void RaiseNoMoreOnlineVarRefs()
		{
			if (NoMoreOnlineVarRefs != null)
			{
				NoMoreOnlineVarRefs(this, new EventArgs());
			}
		}

		///
		///<summary>
		///Creates _dicTags if it does not exist yet
		///</summary>
		///
		private void EnsureTagDictionary()
		{
			if (_dicTags == null)
			{
				_dicTags = new LDictionary<object, object>();
			}
		}
		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.HasMonitoringExpressionTag(System.Object)" />
		///
		public bool HasMonitoringExpressionTag(object key)
		{
			if (_dicTags == null)
			{
				return false;
			}
			return _dicTags.ContainsKey(key);
		}
		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.GetMonitoringExpressionTag(System.Object)" />
		///
		public object GetMonitoringExpressionTag(object key)
		{
			// A missing key and a key stored with null both yield null; HasMonitoringExpressionTag
			// tells them apart.
			if (_dicTags == null || !_dicTags.ContainsKey(key))
			{
				return null;
			}
			return _dicTags[key];
		}
		///
		///<see cref = "PELTELOR.ElreVia.Core.Online.IMonitoringExpression3.SetMonitoringExpressionTag(System.Object,System.Object)" />
		///
		public void SetMonitoringExpressionTag(object key, object value)
		{
			EnsureTagDictionary();
			_dicTags[key] = value;
		}
		///
		///<summary>
		///Tags of the monitoring expression, stored by key.
		///</summary>
		///
		private LDictionary<object, object> _dicTags;
	}
}
