/*
 * Answers for the memory-view read-only setting when LocalTargetSettings' lookup throws. Every
 * value it reports is false, zero or null, and only the path and documentation are filled.
 */
using System;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	internal sealed class FallbackReadonlyTargetSetting : IRegisteredTargetSetting
	{
		public Version CompilerVersion
		{
			get { return null; } 
		}

		public object DefaultValue
		{
			get { return false; } 
		}

		public string Documentation
		{
			get { return "??"; } 
		}

		public string Path
		{
			// The same path that LocalTargetSettings queries the provider with.
			get { return "runtime_features\\memory-view-readonly"; } 
		}

		public object RecommendedValue
		{
			get { return false; } 
		}

		public string RequiredRuntimeComponents
		{
			get { return null; } 
		}

		public Version RuntimeVersion
		{
			get { return null; } 
		}

		public bool GetBoolValue(ITargetSettings deviceSettings)
		{
			// Reads as false, matching DefaultValue and RecommendedValue.
			return false;
		}

		public string GetCDATAValue(ITargetSettings deviceSettings)
		{
			return null;
		}

		public int GetIntValue(ITargetSettings deviceSettings)
		{
			return 0;
		}

		public double GetRealValue(ITargetSettings deviceSettings)
		{
			return 0;
		}

		public string GetStringValue(ITargetSettings deviceSettings)
		{
			return null;
		}
	}
}
