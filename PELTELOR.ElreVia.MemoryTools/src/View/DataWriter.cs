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
            LList<IOnlineVarRef> varRefs = new LList<IOnlineVarRef>();
            foreach (ByteInfo byteInfo in byteInfos)
            {
                AbsoluteAddressInfo byteInfoAddress = new AbsoluteAddressInfo(byteInfo.area, byteInfo.offset, 1);
                VarRef varRef = new VarRef(onlApp.ApplicationGuid, byteInfoAddress);
                OnlineVariable ov = new OnlineVariable(varRef, varRef.AddressInfo);
                IOnlineVarRef onlVarRef = ov.CreateOnlineVarRef();
                onlVarRef.PreparedValue = byteInfo.value;
                varRefs.Add(onlVarRef);
            }
            onlApp.WriteVariables(varRefs.ToArray());
        }
    }
}
