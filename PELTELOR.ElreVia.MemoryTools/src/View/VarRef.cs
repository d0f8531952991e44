/*
 * Wraps an application guid and an absolute address into a variable reference whose watch
 * expression is an EmptyExpression. Its flags, position and constant value are always false or
 * null. AbsoluteAddressInfo holds the area, offset and size given to it.
 */
namespace PELTELOR.ElreVia.MemoryTools.View {
	using System;
	using PELTELOR.ElreVia.Core.LanguageModel;

	internal class VarRef : IVarRef {
		private System.Guid _appGuid;
		private IAbsoluteAddressInfo _adrInfo;
		/// <summary>
		/// Each VarRef creates its own EmptyExpression, which builds a void type when constructed.
		/// </summary>
		private EmptyExpression _emptyExpression = new EmptyExpression();

		public VarRef(Guid appGuid, IAbsoluteAddressInfo adrInfo) {
			_appGuid = appGuid;
			_adrInfo = adrInfo;
		}

		#region IVarRef Members

		public Guid ApplicationGuid {
			get {
				return _appGuid;
			}
		}

		public IExpression WatchExpression {
			get {
				return _emptyExpression;
			}
		}

		public bool GetFlag(VarRefFlag vrflag) {
			return false;
		}

		public ISourcePosition Position {
			get {
				return null;
			}
		}

		public IAddressInfo AddressInfo {
			get {
				return _adrInfo;
			}
		}

		public object ConstantValue {
			get {
				return null;
			}
		}

		#endregion
	}

	internal class AbsoluteAddressInfo : IAbsoluteAddressInfo {
		private ushort _area;
		private int _offset;
		private int _size;

		public AbsoluteAddressInfo(ushort area, int offset, int size) {
			_area = area;
			_offset = offset;
			_size = size;
		}

		#region IAbsoluteAddressInfo Members

		public int Area {
			get { return _area; }
		}

		public int Offset {
			get { return _offset; }
		}

		/// <summary>
		/// Fixed at 0xff for every instance, since the constructor takes no bit offset.
		/// </summary>
		public byte BitOffset {
			get { return 0xff; }
		}

		public int Size {
			get { return _size; }
		}

		#endregion
	}
}
