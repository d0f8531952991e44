/*
 * Holds the state of the memory scan form and turns it into a search of the target's memory. The
 * view reports value, type, alignment and area choices through the setters, and SetValue and
 * SetType re-check whether the value converts to the chosen type. Errors are kept per form
 * element, and RunScan refuses to start while any remain. Initialize must run once so the view
 * gets its choices and follows the online state. RunScan hands the value's bytes to MemoryScanner
 * and streams matches into the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.MemoryTools.Common;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;
using PELTELOR.ElreVia.MemoryTools.Checks;

namespace PELTELOR.ElreVia.MemoryTools.Scan
{
	public class MemoryScanPresenter
	{
		private readonly IMemoryScanView _view;

		/// <summary>
		/// Upper bound on reported matches; reaching it also stops the scan.
		/// </summary>
		private const Int32 MaxPositions = 1000;

		public _ILiteralExpression Value { get; private set; }
		public TypeClass? Type { get; private set; }
		public Int32 Alignment { get; private set; }
		public Int32 AreaId { get; private set; }

		private readonly MemoryScanner _scanner = new MemoryScanner();
		private readonly ApplicationOnlineSubject _applicationOnlineSubject = new ApplicationOnlineSubject();
		/// <summary>
		/// Only elements with an active error have an entry, so an empty dictionary means the form
		/// is valid.
		/// </summary>
		private readonly Dictionary<MemoryScanViewElement, String> _errors = new Dictionary<MemoryScanViewElement, String>();

		public MemoryScanPresenter(IMemoryScanView view)
		{
			_view = view;
		}

		public void Initialize()
		{
			_view.SetAvailableTypes(new[] { TypeClass.T_BOOL, TypeClass.T_BYTE, TypeClass.T_WORD, TypeClass.T_DWORD, TypeClass.T_LWORD,
				TypeClass.T_SINT, TypeClass.T_INT, TypeClass.T_DINT, TypeClass.T_LINT, TypeClass.T_REAL, TypeClass.T_LREAL,
				TypeClass.T_STRING, TypeClass.T_WSTRING });
			_view.SetAvailableAlignment(new[] { 1, 2, 4, 8 });
			_applicationOnlineSubject.Subscribe(UpdateApplicationOnline);
			// Applies the current online state immediately as well as on each later notification.
			UpdateApplicationOnline(ApplicationOnlineSubject.IsActiveApplicationOnline);
		}

		private void UpdateApplicationOnline(Boolean isOnline)
		{
			_view.SetEnabled(isOnline);
			var guid = APEnvironment.Engine.Projects.PrimaryProject?.ActiveApplication;
			// Without a primary project or an active application the area list is empty.
			var availableAreas = guid != null
				? Common.Utilities.GetAreaListWithCodeAreas(guid.Value, true).Select(a => a.Index)
				: Enumerable.Empty<Int32>();
			_view.SetAvailableAreas(availableAreas);
		}

		private void SetError(MemoryScanViewElement element, String error)
		{
			// A null error clears the entry; the view is told in both cases so it can drop the
			// mark.
			if (error == null)
			{
				_errors.Remove(element);
			}
			else
			{
				_errors[element] = error;
			}
			_view.SetError(element, error);
		}

		public void SetValue(String value)
		{
			value = value.Trim();
			// C-style hex is rewritten into the IEC form the parser reads, e.g. " 0x1F " becomes
			// "16#1F".
			if (value.StartsWith("0x") || value.StartsWith("0X"))
			{
				value = value.Remove(0, 2).Insert(0, "16#");
			}

			String error;
			Value = _scanner.ParseScanExpression(value, out error);
			SetError(MemoryScanViewElement.Value, error);
			// The natural type is only shown to the user as a hint and is not written into Type.
			var typeClass = Value != null ? _scanner.GetAutomaticTypeClass(Value) : default(TypeClass?);
			_view.SetNaturalType(typeClass);
			CheckForErrors();
		}

		private void CheckForErrors()
		{
			String conversionError = null;
			if (Value != null)
			{
				if (Type != null)
				{
					conversionError = _scanner.GetConversionError(Value, Type.Value);
				}
			}
			// Filed under the Type element and cleared whenever Value or Type is missing.
			SetError(MemoryScanViewElement.Type, conversionError);
		}

		public void SetType(TypeClass? type)
		{
			// Repeating the current type does nothing, so the alignment hint and the checks are
			// not redone.
			if (type != Type)
			{
				Type = type;
				_view.SetNaturalAlignment(_scanner.GetNaturalAlignment(Type));
				CheckForErrors();
			}
		}

		public void SetAlignment(Int32 alignment)
		{
			Alignment = alignment;
		}

		public void SetArea(Int32 areaId)
		{
			AreaId = areaId;
		}

		/// <summary>
		/// A negative AreaId selects every area, otherwise only the area with that index; e.g. -1
		/// keeps all, 3 keeps area 3.
		/// </summary>
		public IEnumerable<IArea> GetSelectedAreas() => Common.Utilities.GetAreaListWithCodeAreas(MemoryChecker.GetActiveOnlineApp(true).ApplicationGuid, true).Where(a => AreaId < 0 || AreaId == a.Index);

		public void RunScan()
		{
			if (_errors.Any() || Value == null || Type == null)
			{
				// When Value or Type is missing and no error is stored, the generic invalid-value
				// text stands in for the list.
				var message = $"{Strings.ErrorsInForm}{Environment.NewLine}{String.Join(Environment.NewLine, _errors.Values.DefaultIfEmpty(Strings.GenericInvalidValueExpression))}";
				APEnvironment.MessageService.Error(message, "MemoryScanError");
				return;
			}

			var onlineApp = MemoryChecker.GetActiveOnlineApp(true);

			if (onlineApp == null || !onlineApp.IsLoggedIn)
				return;

			// Byte order follows the online application's code generator, so the pattern is laid
			// out the way values lie in its memory.
			var byteOrder = APEnvironment.LanguageModelMgr.GetCompileContext(onlineApp.ApplicationGuid).Codegenerator.MotorolaByteOrder ? ByteOrder.Motorola : ByteOrder.Intel;
			var comcon = (ICompileContext21)APEnvironment.LanguageModelMgr.GetCompileContext(onlineApp.ApplicationGuid);
			String error;
			var scanBytes = _scanner.GetScanBytes(Value, (TypeClass)Type, byteOrder, out error);

			var areas = GetSelectedAreas();

			_view.ClearResults();
			var progressCallback = APEnvironment.Engine.StartLengthyOperation();
			progressCallback.Abortable = true;
			try
			{
				var itemCount = 0;
				_scanner.Scan(onlineApp, areas, scanBytes, Alignment, progressCallback, onNext: pos =>
				{
					// Matches beyond the cap are dropped, and isCancelled then stops the scan
					// before the next window, so extra calls within the current window are
					// ignored.
					if (itemCount < MaxPositions)
					{
						_view.AddResult(pos, pos.ToString(comcon.PointerSize));
						itemCount++;
					}
				},
				isCancelled: () => progressCallback.Aborting || itemCount >= MaxPositions);

				// The cap is tested before the abort flag, so a scan that hit both shows the
				// too-many-results message.
				if (itemCount >= MaxPositions)
				{
					_view.FinishResults(String.Format(Strings.Info_ToManyResults, MaxPositions));
					return;
				}

				if (progressCallback.Aborting)
				{
					_view.FinishResults(Strings.Info_SearchAborted);
					return;
				}

				_view.FinishResults(String.Format(Strings.ScanResult, itemCount));
			}
			catch (Exception e)
			{
				APEnvironment.MessageService.Error(e.Message, "MemoryScanException");
			}
			finally
			{
				// Runs after success, early return and exception alike, ending the lengthy
				// operation started above.
				progressCallback.Finish();
			}
		}

		public void GotoMemoryPosition(ScannedPosition position)
		{
			var cmd = APEnvironment.Engine.CommandManager.GetBatchCommand("view", "memory");
			// Area and offset are passed as decimal strings to the "view memory" command; nothing
			// happens if that command is not registered.
			cmd?.ExecuteBatch(new[] { position.AreaId.ToString(), position.Offset.ToString() });
		}
	}
}
