/*
 * Converts a parsed literal into the form used for a memory search and searches an online
 * application's memory areas for its bytes. GetAutomaticTypeClass and GetNaturalAlignment supply
 * the form's hints. GetData, the As helpers and CastData turn a literal into a boxed value of the
 * target type and report range or type failures as text. Scan walks each area through a Loader,
 * compares the pattern at every aligned offset and reports hits relative to the area start.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;
using PELTELOR.ElreVia.MemoryTools.Common;
using PELTELOR.ElreVia.MemoryTools.Checks;
using PELTELOR.ElreVia.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.MemoryTools.Scan
{
	using static DataLoader;

	public partial class MemoryScanner
	{
		#region Type conversion utilities

		public TypeClass? GetAutomaticTypeClass(_ILiteralExpression litExp)
		{
			switch (litExp.ConstantType)
			{
				// Unsigned integer types map to the bit-string type of the same width, e.g. USINT
				// becomes BYTE, matching the types the presenter offers.
				case TypeClass.T_USINT:
					return TypeClass.T_BYTE;

				case TypeClass.T_UINT:
					return TypeClass.T_WORD;

				case TypeClass.T_UDINT:
					return TypeClass.T_DWORD;

				case TypeClass.T_ULINT:
					return TypeClass.T_LWORD;

				case TypeClass.T_BOOL:
				case TypeClass.T_BYTE:
				case TypeClass.T_WORD:
				case TypeClass.T_DWORD:
				case TypeClass.T_LWORD:
				case TypeClass.T_SINT:
				case TypeClass.T_INT:
				case TypeClass.T_DINT:
				case TypeClass.T_LINT:
				case TypeClass.T_REAL:
				case TypeClass.T_LREAL:
				case TypeClass.T_STRING:
				case TypeClass.T_WSTRING:
					return litExp.ConstantType;

				default:
					// Untyped literals get the smallest fitting type: signed -5 gives INT, signed
					// 40000 DINT, unsigned 40000 WORD, unsigned 70000 DWORD, a real LREAL; any
					// other kind yields null.
					if (litExp.LiteralValue.KindOf == KindOfLiteral.Signed)
					{
						var ivalue = litExp.LiteralValue.SignedLong;

						// For decimals we allow signed and unsigned numbers
						if (ivalue >= short.MinValue && ivalue <= short.MaxValue)
							return TypeClass.T_INT;

						if (ivalue >= int.MinValue && ivalue <= int.MaxValue)
							return TypeClass.T_DINT;

						return TypeClass.T_LINT;
					}

					if (litExp.LiteralValue.KindOf == KindOfLiteral.Unsigned)
					{
						var uvalue = litExp.LiteralValue.UnsignedLong;

						// For decimals we allow signed and unsigned numbers
						if (uvalue <= ushort.MaxValue)
							return TypeClass.T_WORD;

						if (uvalue <= uint.MaxValue)
							return TypeClass.T_DWORD;

						return TypeClass.T_LWORD;
					}

					if (litExp.LiteralValue.KindOf == KindOfLiteral.Real)
					{
						return TypeClass.T_LREAL;
					}

					return null;
			}
		}

		public int GetNaturalAlignment(TypeClass? t)
		{
			// Returns the width in bytes for numbers and the character size for strings; BOOL, any
			// other type and null fall back to 1.
			if (t.HasValue)
			{
				switch (t.Value)
				{
					case TypeClass.T_BYTE:
					case TypeClass.T_SINT:
					case TypeClass.T_STRING:
						return 1;

					case TypeClass.T_WORD:
					case TypeClass.T_INT:
					case TypeClass.T_WSTRING:
						return 2;

					case TypeClass.T_DWORD:
					case TypeClass.T_DINT:
					case TypeClass.T_REAL:
						return 4;

					case TypeClass.T_LWORD:
					case TypeClass.T_LINT:
					case TypeClass.T_LREAL:
						return 8;
				}
			}

			return 1;
		}

		/// <summary>
		/// Picks the accessor by constant type: unsigned and bit-string types read ULongValue and
		/// signed types read LongValue, while untyped literals go by their literal kind.
		/// </summary>
		private object GetData(_ILiteralExpression litExp)
		{
			switch (litExp.ConstantType)
			{
				case TypeClass.T_BYTE:
				case TypeClass.T_WORD:
				case TypeClass.T_DWORD:
				case TypeClass.T_LWORD:
				case TypeClass.T_USINT:
				case TypeClass.T_UINT:
				case TypeClass.T_UDINT:
				case TypeClass.T_ULINT:
					return litExp.ULongValue;

				case TypeClass.T_BOOL:
					return litExp.LiteralValue.Bool;

				case TypeClass.T_SINT:
				case TypeClass.T_INT:
				case TypeClass.T_DINT:
				case TypeClass.T_LINT:
					return litExp.LongValue;

				case TypeClass.T_REAL:
				case TypeClass.T_LREAL:
					return litExp.RealValue;

				case TypeClass.T_STRING:
				case TypeClass.T_WSTRING:
					return litExp.StringValue;

				default:
					if (litExp.LiteralValue.KindOf == KindOfLiteral.Signed) return litExp.LongValue;
					if (litExp.LiteralValue.KindOf == KindOfLiteral.Unsigned) return litExp.ULongValue;
					if (litExp.LiteralValue.KindOf == KindOfLiteral.Real) return litExp.RealValue;
					if (litExp.LiteralValue.KindOf == KindOfLiteral.String) return litExp.StringValue;
					if (litExp.LiteralValue.KindOf == KindOfLiteral.Boolean) return litExp.LiteralValue.Bool;
					return null;
			}
		}

		private static Int64 AsLong(Object value)
		{
			// Object of type 'System.UInt16' cannot be converted to type 'System.Int64'.
			if (value is Int64)
				return (Int64)value;

			// Any other boxed value is unboxed as UInt64 and reinterpreted, e.g.
			// 18446744073709551615 becomes -1; a boxed Double or String throws
			// InvalidCastException here, which CastData turns into an error.
			return unchecked((Int64)(UInt64)value);
		}

		private static UInt64 AsULong(Object value)
		{
			if (value is UInt64)
				return (UInt64)value;

			// trau dich nicht im unchecked zu caste zwar fehlt eine exception
			// aber man busst den Check fuer negatives! :(
			return unchecked((UInt64)(Int64)value);
		}

		private static Double AsDouble(Object value)
		{
			if (value is Int64)
				return (Int64)value;

			if (value is UInt64)
				return (UInt64)value;

			// Past the integer cases only a boxed Double is accepted; a String or Boolean throws
			// InvalidCastException.
			return (Double)value;
		}

		private static Object CastData(Object value, TypeClass target, out String error)
		{
			error = null;
			try
			{
				switch (target)
				{
					case TypeClass.T_BOOL:
						// This is an unboxing, so only a boxed Boolean passes and a number throws
						// InvalidCastException.
						return (Boolean)value;

					case TypeClass.T_SINT:
						return checked((SByte)AsLong(value));

					case TypeClass.T_INT:
						return checked((Int16)AsLong(value));

					case TypeClass.T_DINT:
						return checked((Int32)AsLong(value));

					case TypeClass.T_LINT:
						return AsLong(value);

					case TypeClass.T_BYTE:
						return checked((Byte)AsULong(value));

					case TypeClass.T_WORD:
						return checked((UInt16)AsULong(value));

					case TypeClass.T_DWORD:
						return checked((UInt32)AsULong(value));

					case TypeClass.T_LWORD:
						return AsULong(value);

					case TypeClass.T_REAL:
						// The Single cast is unchecked, so a Double beyond Single range becomes
						// infinity without an error.
						return (Single)AsDouble(value);

					case TypeClass.T_LREAL:
						return AsDouble(value);

					case TypeClass.T_STRING:
						return (String)value;

					case TypeClass.T_WSTRING:
						return (String)value;

					default:
						return null;
				}
			}
			catch (Exception e) when (e is InvalidCastException || e is OverflowException)
			{
				// Only cast and overflow failures become text, e.g. 300 for SINT; other exceptions
				// propagate to the caller.
				error = String.Format(Strings.CastingError, value, target.ToString().ToUpperInvariant());
				return null;
			}

		}

		public String GetConversionError(_ILiteralExpression litExp, TypeClass typeClass)
		{
			String error;
			// Builds the bytes with Intel byte order only to obtain the error, and discards them.
			GetScanBytes(litExp, typeClass, ByteOrder.Intel, out error);
			return error;
		}

		#endregion

		public void Scan(IOnlineApplication onlineApp, IEnumerable<IArea> areas, Byte[] scanBytes, Int32 alignment, IProgressCallback callback, Action<ScannedPosition> onNext, Func<Boolean> isCancelled)
		{
			var appGuid = onlineApp.ApplicationGuid;
			var pointerSize = ((ICompileContext21)APEnvironment.LanguageModelMgr.GetCompileContext(appGuid)).PointerSize;

			// areas is enumerated twice, once here to total the sizes for the progress range and
			// once below to scan.
			var max = areas.Sum(a => a.Size);
			callback.NextTask(Strings.ScanningProgressName, max, Strings.ScanningProgressUnit);

			foreach (var area in areas)
			{
				var loader = new Loader(onlineApp, 0, area.Size, area.Index, pointerSize);
				// Offsets from the Loader count from the area start because each Loader begins at
				// 0.
				Scan(loader, scanBytes, alignment, callback, (off) => onNext(new ScannedPosition(area.Index, (UInt64)off)), isCancelled);
			}
		}

		private static void Scan(Loader loader, Byte[] scanBytes, Int32 alignment, IProgressCallback callback, Action<Int32> onNext, Func<Boolean> isCancelled)
		{
			// Stops once fewer bytes remain than the pattern needs, or when isCancelled says so,
			// which is checked only between windows.
			while (loader.Cursor + scanBytes.Length <= loader.End && !isCancelled())
			{
				var offset = loader.Cursor;
				var window = loader.LoadNext();
				var i = 0;
				// Only aligned offsets are tried; e.g. a 10-byte window with a 4-byte pattern and
				// alignment 2 tests 0, 2, 4 and 6.
				for (; i + scanBytes.Length <= window.Length; i += alignment)
				{
					var success = true;
					for (var j = 0; j < scanBytes.Length; j++)
					{
						if (window[i + j] != scanBytes[j])
						{
							success = false;
							break;
						}
					}
					if (success)
					{
						onNext(offset + i);
					}
				}
				callback.TaskProgress("", i);
				// Moves the cursor back to the first untested offset, 8 in that example, so a
				// match crossing the end of a short read is tried again with the next load.
				loader.Cursor = offset + i;
			}
		}

		private class Loader
		{
			public IOnlineApplication OnlineApplication { get; }
			public Int32 Start { get; }
			public Int32 End { get; }
			public Int32 Area { get; }
			public Int32 PointerSize { get; }
			public Int32 Cursor { get; set; }

			public Loader(IOnlineApplication onlApp, Int32 start, Int32 end, Int32 area, Int32 pointerSize)
			{
				OnlineApplication = onlApp;
				Start = start;
				End = end;
				Area = area;
				PointerSize = pointerSize;
				Cursor = Start;
			}

			/// <summary>
			/// Requests everything from the cursor to End; the read may deliver less.
			/// </summary>
			public Byte[] LoadNext() => LoadNext(End - Cursor);

			public Byte[] LoadNext(Int32 size)
			{
				var restSize = Math.Min(size, End - Cursor);
				var data = ReadFromArea(OnlineApplication, PointerSize, Area, Cursor, restSize, out int loaded);
				Cursor += loaded;
				// The cursor advances by the count ReadFromArea reports as loaded, and the array
				// is trimmed to that count, so callers see only loaded bytes.
				return data.Length != loaded ? data.Take(loaded).ToArray() : data;
			}
		}
	}
}
