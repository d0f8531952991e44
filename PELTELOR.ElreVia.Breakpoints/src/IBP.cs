/*
 * Declares the read-only description of a breakpoint as a chain of interfaces, each adding members
 * to the one before it. A code breakpoint is located by application, project handle, object and a
 * position plus length inside that object. The chain runs from a watchpoint flag and image up to a
 * step-into flag. Settable properties and state-changing methods appear only from IBP4 onward.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
namespace PELTELOR.ElreVia.Breakpoints
{
	[ReleasedInterface]
	public interface IBP
	{
		Guid ApplicationGuid { get; }
		int ProjectHandle { get; }
		Guid ObjectGuid { get; }
		long Position { get; }
		int Length { get; }
		/// <summary>
		/// Superseded by InstancePaths on IBP6, which holds a sequence of paths instead of a single
		/// string.
		/// </summary>
		[Obsolete("Use InstancePaths instead")]
		string InstancePath { get; }
		string[] Tasks { get; }
		HitCountCondition HitCountCondition { get; }
		int HitCount { get; }
		bool IsSet { get; }
		bool IsEnabled { get; }
		bool IsHit { get; }
		[Obsolete("IsPending is no longer used, it will be always false.")]
		bool IsPending { get; }
		int CurrentHitCount { get; }
	}

	[ReleasedInterface]
	public interface IBP2 : IBP
	{
		bool Watchpoint { get; }
		Image BPImage { get; }
	}

	[ReleasedInterface]
	public interface IBP3 : IBP2, IBP
	{
		string Condition { get; }
	}

	/// <summary>
	/// Each IBPn lists every earlier interface in its base list; only the first is needed by the
	/// compiler, and the rest restate the whole chain.
	/// </summary>
	[ReleasedInterface]
	public interface IBP4 : IBP3, IBP2, IBP
	{
		string CodeToExecute { get; set; }
		string LogMessageFormat { get; }
		IVarRef AddWatchVariable(string stExpression);
		void RemoveWatchVariable(string stExpression);
		string[] GetWatchedVariables();
		ISignature GetSignature();
		bool Reached
		{
			get;
		}
		bool Executed
		{
			get;
		}
		System.DateTime LastExecuted
		{
			get;
		}
	}

	[ReleasedInterface]
	public interface IBP5 : IBP4, IBP3, IBP2, IBP
	{
		string Data { get; }
		int DataLength { get; }
		/// <summary>
		/// Data and DataLength belong to data breakpoints, which IBPManager6.CreateDataBreakpoint
		/// builds without an object or position.
		/// </summary>
		bool IsDataBreakpoint();
		bool Visible { get; set; }
	}
	
	[ReleasedInterface]
	public interface IBP6 : IBP5, IBP4, IBP3, IBP2, IBP
	{
		IEnumerable<string> InstancePaths { get; }
		/// <summary>
		/// Enabling is per instance here, so it is checked against one entry of InstancePaths
		/// rather than only the single IsEnabled flag.
		/// </summary>
		bool IsEnabledForInstance(string stInstancePath);
		ICollection<string> Tags { get; }
		bool Locked { get; set; }
	}

	[ReleasedInterface]
	public interface IBP7 : IBP6, IBP5, IBP4, IBP3, IBP2, IBP
	{
		bool StepIntoBreakpoint { get; set; }
	}

}
