/*
 * Rewrites addresses embedded in generated code so they point at absolute target addresses.
 * Relocate returns the code untouched when there is no relocation list. It uses the simple
 * in-place patcher for blob init or when the context has no Relocator, and otherwise hands each
 * relocation to the context's Relocator together with its area's base address. The simple patcher
 * reads each pointer, maps it through GetAbsoluteAddress and writes it back in the target byte
 * order.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

using PELTELOR.ElreVia.MemoryTools.Checks;


namespace PELTELOR.ElreVia.MemoryTools.Common
{
    internal static class RelocationHelper
    {
        /// <summary>
        /// Performs static relocation of code.
        /// </summary>
        /// <param name="context">Provides access to device information, used for extracting pointers and calculation</param>
        /// <param name="code">Code to be relocated</param>
        /// <param name="relocations">Describes the position of addresses in the code</param>
        /// <param name="nRelocationDisplacement">Displacement of relocated addresses in code. For blob cpous addresses are displaced by cpou prefix size.</param>
        /// <returns>Relocated code</returns>
        internal static byte[] Relocate(ICheckerContext context, byte[] code, IRelocationList relocations, int nRelocationDisplacement, bool isBlobInit)
        {
            // An absent relocation list is not an error; the same array comes back.
            if (relocations == null)
                return code;

            if (isBlobInit || context.Relocator == null)
                return RelocateSimple(context, code, relocations, nRelocationDisplacement);
            else 
                return RelocateWithCodeGen(context, code, relocations);

        }

        /// <summary>
        /// Relocates via codegenerator
        /// </summary>
        private static byte[] RelocateWithCodeGen(ICheckerContext context, byte[] code, IRelocationList relocations)
        {
            // Works on a copy in a stream, so the caller's array is left unchanged, unlike
            // RelocateSimple, which patches in place.
            using (var ms = new MemoryStream())
            {
                ms.Write(code, 0, code.Length);
                foreach (IRelocationAreaList list in relocations.RelocationAreaLists)
                    foreach (IRelocation reloc in list.Relocations)
                    {
                        // The relocator receives the absolute address of offset 0 in the
                        // relocation's area.
                        context.Relocator.DoRelocation(ms, reloc, (int)context.GetAbsoluteAddress(list.Area, 0));
                    }
                return ms.ToArray();
            }    
        }

        /// <summary>
        /// Simple Relocation: Looks for an address an replaces it.
        /// </summary>
        /// <param name="nRelocationDisplacement">
        ///     Displaces the search of the address for blob cpous where the prefix is one later in the code description
        ///     and therefore the addresses are displaced by the size of this prefix which is 4 bytes.
        /// </param>
        private static byte[] RelocateSimple(ICheckerContext context, byte[] code, IRelocationList relocations, int nRelocationDisplacement)
        {
            // Null code is returned as null.
            if (code ==  null)
                return code;

            foreach (IRelocationAreaList list in relocations.RelocationAreaLists)
            {
                int area = list.Area;
                foreach (IRelocation reloc in list.Relocations)
                {
                    // Example: relocation offset 10 with displacement 4 reads and writes the
                    // pointer starting at byte 14.
                    int offset = reloc.Offset + nRelocationDisplacement;
                    
                    var addr = Checkable.GetPointerAddress(code,  offset, context.PointerSize, context.ByteOrder);
                    // The stored pointer is treated as an offset inside the area and mapped to an
                    // absolute address.
                    var newAddress = context.GetAbsoluteAddress(area, addr);
                    byte[] newAddressBytes;

                    // The new address is cut to the pointer width; any pointer size other than 2,
                    // 4 or 8 throws.
                    switch (context.PointerSize)
                    {
                        case 2:
                            newAddressBytes = System.BitConverter.GetBytes((UInt16)newAddress); break;
                        case 4:
                            newAddressBytes = System.BitConverter.GetBytes((UInt32)newAddress); break;
                        case 8:
                            newAddressBytes = System.BitConverter.GetBytes((UInt64)newAddress); break;
                        default:
                            throw new RelocationHelperException("Cannot calculate relocations for current device");
                    }
                    
                    // BitConverter emits host byte order, and Intel order is little-endian; when
                    // the two differ the bytes are reversed. For example, 0x1234 as a 2-byte
                    // pointer goes from 34 12 to 12 34 for a Motorola target on a little-endian
                    // host.
                    if (System.BitConverter.IsLittleEndian != (context.ByteOrder == ByteOrder.Intel))
                    {
                        // host and target byte order differ
                        Array.Reverse(newAddressBytes);
                    }
                    
                    // Offset plus pointer size must lie inside code, otherwise indexing throws.
                    for (int i = 0; i < newAddressBytes.Length; i++)
		            {
                        code[offset + i] = newAddressBytes[i];
		            }

                }
            }
            
            return code;
        }

    }
    /// <summary>
    /// Exception class for RelocationHelper
    /// </summary>
    public sealed class RelocationHelperException : Exception
    {
        internal RelocationHelperException(String stExceptionText): base(stExceptionText)
        {
        }
    }
    

}
