namespace PELTELOR.ElreVia.MemoryTools.View {
	using System;

	internal class ChangedByte {
		private byte _oldValue;
		private byte _value;
		
		public ChangedByte (byte oldValue) {
			_oldValue = oldValue;
			_value = oldValue;
		}
		
		/// <summary>
		/// Old Value
		/// </summary>
		public byte OldValue {
			get {
				return _oldValue;
			}
		}
		
		/// <summary>
		/// New Value
		/// </summary>
		public byte Value {
			get {
				return _value;
			}
		}
		
		/// <summary>
		/// Sets the high or the low 4 bit
		/// </summary>
		/// <param name="value">Value, must '&lt; 16'!</param>
		/// <param name="higher">Higher or lower part?</param>
		public void SetNibble (byte value, bool higher) {
			if (value >= 0x10) {
				throw new ArgumentException ();
			}
			if (higher) {
				_value = (byte) ((_value & 0x0f) | (value << 4));
			} else {
				_value = (byte) ((_value & 0xf0) | value);
			}
		}
		
		/// <summary>
		/// Setzt den höher- oder niederwertigen 4 Bit wieder auf den alten Wert zurück
		/// </summary>
		/// <param name="higher">Höherwertig?</param>
		public void ResetNibble (bool higher) {
			if (higher) {
				_value = (byte) ((_oldValue & 0xf0) | (_value & 0x0f));
			} else {
				_value = (byte) ((_value & 0xf0) | (_oldValue & 0x0f));
			}
		}
		
		/// <summary>
		/// What changed?
		/// </summary>
		public NibbleChanged Changed {
			get {
				NibbleChanged changed = NibbleChanged.None;
				
				if ((_value & 0xf0) != (_oldValue & 0xf0)) {
					changed |= NibbleChanged.Higher;
				}
				if ((_value & 0x0f) != (_oldValue & 0x0f)) {
					changed |= NibbleChanged.Lower;
				}
				
				return changed;
			}
		}
	}
}
