using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;
using System;
using System.Linq;

namespace PELTELOR.ElreVia.MemoryTools.Scan
{
	public partial class MemoryScanner
	{
		/// <summary>
		/// Parses <paramref name="value"/> as an IEC literal through the language model; null with an error where
		/// the value is empty or no literal.
		/// </summary>
		public _ILiteralExpression ParseScanExpression(String value, out String error)
		{
			error = null;
			_ILiteralExpression literal = null;
			if (!String.IsNullOrWhiteSpace(value))
			{
				try
				{
					literal = APEnvironment.LanguageModelMgr.ParseExpression(value) as _ILiteralExpression;
				}
				catch (Exception)
				{
					literal = null;
				}
			}
			if (literal == null)
			{
				error = Strings.GenericInvalidValueExpression;
			}
			return literal;
		}

		/// <summary>
		/// The bytes of the literal converted to <paramref name="typeClass"/>, in <paramref name="byteOrder"/>;
		/// STRING takes one byte per character, WSTRING two. Null with an error where the value does not convert.
		/// </summary>
		public Byte[] GetScanBytes(_ILiteralExpression litExp, TypeClass typeClass, ByteOrder byteOrder, out String error)
		{
			var value = CastData(GetData(litExp), typeClass, out error);
			if (value == null)
			{
				error = error ?? Strings.GenericInvalidValueExpression;
				return null;
			}

			Byte[] bytes;
			switch (value)
			{
				case Boolean b: return new Byte[] { b ? (Byte)1 : (Byte)0 };
				case SByte sb: return new Byte[] { unchecked((Byte)sb) };
				case Byte by: return new Byte[] { by };
				case Int16 i16: bytes = BitConverter.GetBytes(i16); break;
				case UInt16 u16: bytes = BitConverter.GetBytes(u16); break;
				case Int32 i32: bytes = BitConverter.GetBytes(i32); break;
				case UInt32 u32: bytes = BitConverter.GetBytes(u32); break;
				case Int64 i64: bytes = BitConverter.GetBytes(i64); break;
				case UInt64 u64: bytes = BitConverter.GetBytes(u64); break;
				case Single f: bytes = BitConverter.GetBytes(f); break;
				case Double d: bytes = BitConverter.GetBytes(d); break;
				case String s when typeClass == TypeClass.T_WSTRING:
					return s.SelectMany(c => Order(BitConverter.GetBytes(c), byteOrder)).ToArray();
				case String s:
					return s.Select(c => unchecked((Byte)c)).ToArray();
				default:
					error = String.Format(Strings.CastingError, value, typeClass.ToString().ToUpperInvariant());
					return null;
			}
			return Order(bytes, byteOrder);
		}

		private static Byte[] Order(Byte[] hostBytes, ByteOrder byteOrder)
		{
			if (BitConverter.IsLittleEndian != (byteOrder == ByteOrder.Intel))
			{
				Array.Reverse(hostBytes);
			}
			return hostBytes;
		}
	}
}
