/*
 * Declares the breakpoint service, which finds valid breakpoint positions in an object, creates
 * breakpoints, and sets, clears, enables, disables and lists them. It also drives stepping and
 * reports the current statement. CreateBreakpoint returns an IBP, which the set, clear, enable and
 * disable methods then take. Each later manager version adds a CreateBreakpoint overload with more
 * parameters and a more derived result, from IBP2 up to IBP6. Events pass the affected breakpoint
 * in BPEventArgs, while statement and restore notifications use plain or online event arguments.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Breakpoints
{
	[ReleasedInterface]
	public interface IBPManager
	{
		[Obsolete("Better use now IBPManager3.GetBreakpointPositions. The application is necessary for retrieving breakpoint positions in case of conditional code like {if defined(Variable: x) then}")]
		bool GetBreakpointPositions(
			int nProjectHandle,
			Guid objectGuid,
			out long[] positions,
			out int[] lengths);
		/// <summary>
		/// Unlike the position queries, this one was not superseded by an overload that takes the
		/// application.
		/// </summary>
		bool GetImplicitReturnPosition(
			int nProjectHandle,
			Guid objectGuid,
			out long nPosition,
			out int nLength);
		[Obsolete("Better use now IBPManager3.IsBreakpointPosition. The application is necessary for retrieving breakpoint positions in case of conditional code like {if defined(Variable: x) then}")]
		bool IsBreakpointPosition(
			int nProjectHandle,
			Guid objectGuid,
			long nPosition,
			out long nStartPosition,
			out int nLength);
		IBP CreateBreakpoint(
			Guid applicationGuid,
			int nProjectHandle,
			Guid objectGuid,
			long nPosition,
			string stInstancePath,
			string[] tasks,
			HitCountCondition hitCountCondition,
			int nHitCount);
		/// <summary>
		/// Only setting and enabling report success; clearing and disabling return nothing to
		/// check.
		/// </summary>
		bool SetBreakpoint(IBP bp);
		void ClearBreakpoint(IBP bp);
		bool EnableBreakpoint(IBP bp);
		void DisableBreakpoint(IBP bp);
		IBP[] GetBreakpoints();
		IBP[] GetBreakpoints(Guid applicationGuid);
		/// <summary>
		/// Filters by application, project, object and a single instance path; IBPManager7 adds an
		/// overload without the instance path.
		/// </summary>
		IBP[] GetBreakpoints(
			Guid applicationGuid,
			int nProjectHandle,
			Guid objectGuid,
			string stInstancePath);
		/// <summary>
		/// Each Can query matches one of the four step methods below for the same application.
		/// </summary>
		bool CanStepInto(Guid applicationGuid);
		bool CanStepOver(Guid applicationGuid);
		bool CanStepOut(Guid applicationGuid);
		bool CanRunToCursor(Guid applicationGuid);
		void StepInto(Guid applicationGuid);
		void StepOver(Guid applicationGuid);
		void StepOut(Guid applicationGuid);
		void RunToCursor(Guid applicationGuid);
		/// <summary>
		/// The out values mirror the location fields of IBP, so a caller can compare the current
		/// statement with a breakpoint.
		/// </summary>
		bool GetCurrentStatement(
			Guid applicationGuid,
			out int nProjectHandle,
			out Guid objectGuid,
			out long nPosition,
			out int nLength,
			out string stInstancePath,
			out string stTask,
			out int nCurrentHitCount);
		event BPEventHandler BreakpointSet;
		event BPEventHandler BreakpointCleared;
		event BPEventHandler BreakpointChanged;
		event EventHandler CurrentStatementChanged;
	}

	/// <summary>
	/// Does not derive from IBPManager; IBPManager3 joins the two.
	/// </summary>
	[ReleasedInterface]
	public interface IBPManager2
	{
		IBP2 CreateBreakpoint(
			Guid applicationGuid,
			int nProjectHandle,
			Guid objectGuid,
			long nPosition,
			string stInstancePath,
			string[] tasks,
			HitCountCondition hitCountCondition,
			int nHitCount,
			bool bWatchpoint);
	}

	[ReleasedInterface]
	public interface IBPManager3 : IBPManager2, IBPManager
	{
		IBP3 CreateBreakpoint(
			Guid applicationGuid,
			int nProjectHandle,
			Guid objectGuid,
			long nPosition,
			string stInstancePath,
			string[] tasks,
			HitCountCondition hitCountCondition,
			int nHitCount,
			bool bWatchpoint,
			string stCondition);
		IBPHelper CreateBreakpointHelper();
		/// <summary>
		/// These overloads take the application first, so positions can depend on conditional code
		/// in that application.
		/// </summary>
		bool GetBreakpointPositions(
			Guid guidApplication,
			int nProjectHandle,
			Guid objectGuid,
			out long[] positions,
			out int[] lengths);
		bool IsBreakpointPosition(
			Guid guidApplication,
			int nProjectHandle,
			Guid objectGuid,
			long nPosition,
			out long nStartPosition,
			out int nLength);
	}

	[ReleasedInterface]
	public interface IBPManager4 : IBPManager3, IBPManager2, IBPManager
	{
		IBP4 CreateBreakpoint(Guid applicationGuid, int nProjectHandle,
			Guid objectGuid, long nPosition, string stInstancePath,
			string[] tasks, HitCountCondition hitCountCondition,
			int nHitCount, bool bWatchpoint, string stCondition,
			string stCodeToExecute, string stLogMessageFormat);
		/// <summary>
		/// Identifies the breakpoint by the area and offset pair rather than by an IBP. The flags
		/// and the count carry the kinds of values that IBP4.Reached, IBP4.Executed and
		/// IBP.CurrentHitCount expose.
		/// </summary>
		void UpdateBreakpointHitCount(
			Guid guidApplication,
			ushort usAreaBP,
			uint uiOffsetBP,
			bool bReached,
			bool bExecuted,
			int iCurrentHitCount);
		/// <summary>
		/// Same operation as IBP4.AddWatchVariable, but reached through the manager with the
		/// breakpoint passed explicitly.
		/// </summary>
		IVarRef AddWatchVariable(IBP4 bp, string stExpression);
		void RemoveWatchVariable(IBP4 bp, string stExpression);
		uint GetExecutionpointsCRC(Guid guidApplication);
		event EventHandler ActiveExecutionpointsRestored;
	}

	[ReleasedInterface]
	public interface IBPManager5 : IBPManager4, IBPManager3, IBPManager2, IBPManager
	{
		/// <summary>
		/// Returns the same values as GetCurrentStatement, plus bIsOnStackTop, which tells whether
		/// the statement is the top stack entry.
		/// </summary>
		bool GetStatementOnCallstack(
			Guid applicationGuid,
			out int nProjectHandle,
			out Guid objectGuid,
			out long nPosition,
			out int nLength,
			out string stInstancePath,
			out string stTask,
			out int nCurrentHitCount,
			out bool bIsOnStackTop);
	}

	[ReleasedInterface]
	public interface IBPManager6 : IBPManager5, IBPManager4, IBPManager3, IBPManager2, IBPManager
	{
		/// <summary>
		/// Takes stData and nDataLength in place of the object, position and instance path, and
		/// returns an IBP5 that describes them.
		/// </summary>
		IBP5 CreateDataBreakpoint(Guid applicationGuid, int nProjectHandle,
			string stData, int nDataLength,
			string[] tasks, HitCountCondition hitCountCondition,
			int nHitCount, bool bWatchpoint, string stCondition,
			string stCodeToExecute, string stLogMessageFormat);
	}

	[ReleasedInterface]
	public interface IBPManager7 : IBPManager6, IBPManager5, IBPManager4, IBPManager3, IBPManager2, IBPManager
	{
		IBP[] GetBreakpoints(
			Guid applicationGuid,
			int nProjectHandle,
			Guid objectGuid);

		/// <summary>
		/// Accepts several instance paths instead of one, and returns an IBP6 whose InstancePaths
		/// holds them.
		/// </summary>
		IBP6 CreateBreakpoint(Guid applicationGuid, int nProjectHandle,
			Guid objectGuid, long nPosition, IEnumerable<string> stInstancePaths,
			string[] tasks, HitCountCondition hitCountCondition,
			int nHitCount, bool bWatchpoint, string stCondition,
			string stCodeToExecute, string stLogMessageFormat);


		/// <summary>
		/// Both events pass OnlineEventArgs, unlike the plain EventArgs of
		/// ActiveExecutionpointsRestored.
		/// </summary>
		event EventHandler<OnlineEventArgs> ExecutionpointsRestored;
		event EventHandler<OnlineEventArgs> BeforeCheckExecutionpointsRemainActive;
	}
}
