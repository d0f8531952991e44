/*
 * Writes single bytes to an online application in one batch: each ByteInfo becomes a one-byte
 * absolute address, wrapped as an online variable reference carrying its value, and all are passed
 * together to WriteVariables.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MemoryTools.View
{
    /// <summary>
    /// Schreibt Bytes in den Zielspeicher
    /// </summary>
    public abstract class DataWriter
    {
        internal static void WriteToOnlineApplication(IOnlineApplication onlApp, LList<ByteInfo> byteInfos)
        {
            LList<IOnlineVarRef> onlVarRefs = new LList<IOnlineVarRef>();
            foreach (ByteInfo byteInfo in byteInfos)
            {
                // Length 1 limits each reference to exactly the byte at this area and offset.
                AbsoluteAddressInfo byteInfoAddress = new AbsoluteAddressInfo(byteInfo.area, byteInfo.offset, 1);
                VarRef varRef = new VarRef(onlApp.ApplicationGuid, byteInfoAddress);
                OnlineVariable onlVar = new OnlineVariable(varRef, varRef.AddressInfo);
                IOnlineVarRef onlVarRef = onlVar.CreateOnlineVarRef();
                // The value has to be set here because it is carried to the write call below.
                onlVarRef.PreparedValue = byteInfo.value;
                onlVarRefs.Add(onlVarRef);
            }
            onlApp.WriteVariables(onlVarRefs.ToArray());
        }
    }
}
