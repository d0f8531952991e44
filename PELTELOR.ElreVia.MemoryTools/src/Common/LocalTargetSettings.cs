/*
 * Looks up the runtime's target settings that the memory tools read, each by a fixed path through
 * the environment's settings provider, afresh on every access. Only the read-only setting is
 * guarded: if its lookup throws, a fallback that always reports false is returned instead.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.MemoryTools.Common;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	///
	///<summary>
	///Access to the target settings used by the memory tools.
	///</summary>
	///
	[TypeGuid("{043A3A76-5CAC-4739-816B-7017A67C6987}")]
	internal class LocalTargetSettings : ITargetSettingsUser
	{
		///
		///<summary>
		///Get the runtime version setting.
		///</summary>
		///

		internal static IRegisteredTargetSetting RuntimeVersion
		{
			get
			{
				// Not cached and not guarded, so any failure in the provider reaches the caller.
				return APEnvironment.TargetSettingsProvider.GetSetting("runtime_identification\\version");
			}
		}
		
		///
		///<summary>
		///TargetSetting of "Show the code areas ".
		///</summary>
		///
		internal static IRegisteredTargetSetting ShowCodeAreas
		{
			get
			{
				return APEnvironment.TargetSettingsProvider.GetSetting("runtime_features\\show-code-areas-in-memory-view");
			}
		}
		internal static IRegisteredTargetSetting MemoryViewReadonly
		{
			get
			{
				IRegisteredTargetSetting setting = null;
				try
				{
					// Every exception is caught, whatever its kind, and replaced by the fallback.
					setting =
						APEnvironment.TargetSettingsProvider.GetSetting("runtime_features\\memory-view-readonly");
				}
				catch
				{
					// The fallback carries the same path, so it cannot be told apart from the real
					// setting by path.
					setting = new FallbackReadonlyTargetSetting();
				}
				return setting;
			}
		}
	}
}
