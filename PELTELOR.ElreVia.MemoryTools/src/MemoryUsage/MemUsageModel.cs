/*
 * Keeps a memory item collection indexed two ways, and a model that loads memory usage data for a
 * chosen application. MemoryItemCollection files each item under its size and under its start
 * address, grouping items that share a key in one list, so it can be walked by address or by size
 * in reverse. MemUsageModel.Reload refreshes the application list, settles CurrentApp, and builds
 * Data only when CanShowUsage holds, under a progress callback, with errors sent to the message
 * storage. WriteToCSV then saves that Data to a file the user picks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.MemoryTools.Common;
using static PELTELOR.ElreVia.MemoryTools.Common.ViewData;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.MemoryUsage
{
	// not important documentation: ignoring warning
	#pragma warning disable 1591

	internal class MemoryItemCollection<T>
		where T : IMemoryItem
	{
		/// <summary>
		/// Maps each size to the items of that size in the order they were added, so two items of
		/// 64 bytes share one entry with a two-item list.
		/// </summary>
		private LSortedList<UInt64, IList<T>> _dataBySize = new LSortedList<ulong, IList<T>>();
		private LSortedList<UInt64, IList<T>> _dataByStartAddress = new LSortedList<ulong, IList<T>>();

		public MemoryItemCollection() { }

		public void Clear()
		{
			_dataByStartAddress.Clear();
			_dataBySize.Clear();
		}

		/// <summary>
		/// Appends to the list already under the key or starts a new one; writing it back changes
		/// nothing for an existing list but is needed to store a new one.
		/// </summary>
		private void AddItemToSet(T item, UInt64 key, LSortedList<UInt64, IList<T>> dataSet)
		{
			IList<T> items = null;
			if (dataSet.ContainsKey(key))
			{
				items = dataSet[key];
			}
			else
			{
				items = new LList<T>();
			}
			items.Add(item);
			dataSet[key] = items;
		}

		public void Add(T item)
		{
			// The item goes into both indexes, so Clear must empty both to keep them in step.
			AddItemToSet(item, item.Size, _dataBySize);
			AddItemToSet(item, item.StartAddress, _dataByStartAddress);
		}

		public IEnumerable<T> ByAddressAsc()
		{
			foreach (KeyValuePair<UInt64, IList<T>> keyValueItems in _dataByStartAddress)
			{
				foreach (T item in keyValueItems.Value)
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Walks the size index from its last key to its first, while items sharing a size still
		/// come out in insertion order.
		/// </summary>
		public IEnumerable<T> BySizeDesc()
		{
			foreach (KeyValuePair<UInt64, IList<T>> keyValueItems in _dataBySize.Reverse())
			{
				foreach (T item in keyValueItems.Value)
				{
					yield return item;
				}
			}
		}
	}

	internal class MemUsageModel
	{
		private LList<ApplicationOption> _applicationOptions;

		public void Reload()
		{
			IProgressCallback progressCallback = null;
			try
			{
				_applicationOptions = new LList<ApplicationOption>(Common.Utilities.CollectApplications());
				if (!_applicationOptions.Any()) Data = null;
				// Keeps a selected application that is still in the list and otherwise falls back
				// to the first one; with no applications, CurrentApp is left unchanged.
				if (CurrentApp == Guid.Empty || !(_applicationOptions.Any(opt => opt.Value == CurrentApp))) if (_applicationOptions.Any()) CurrentApp = _applicationOptions.First().Value;
				if (CanShowUsage)
				{
					// The progress callback is started only when data will be built, and the
					// finally block finishes it even if building throws.
					progressCallback = APEnvironment.Engine.StartLengthyOperation();
					progressCallback.Abortable = true;
					progressCallback.NextTask(Strings.MemUsageProgressText, 1, string.Empty);
					// Asks for the compile or reference context again; CanShowUsage has already
					// checked that it exists and, for a reference context, that it is up to date.
					Data = new UsageData(Common.Utilities.GetCompileOrRefContext(CurrentApp));
				}
				else Data = null;
			}
			catch (Exception ex)
			{
				// Any failure, including one while collecting applications, is reported as an
				// internal error message and does not reach the caller.
				APEnvironment.MessageStorage.AddMessage(MemoryToolsMessageCategory.Instance, new ErrorMessage(string.Format(Strings.ErrInternalError, ex.Message)));
			}
			finally
			{
				if (progressCallback != null)
				{
					progressCallback.Finish();
				}
			}
		}

		public UsageData Data { get; private set; }

		public IList<ApplicationOption> Applications { get { return _applicationOptions; } }

		public Guid CurrentApp { get; set; }

		public bool CanShowUsage
		{
			get
			{
				bool isRefContext;
				var appRefContext = Common.Utilities.GetCompileOrRefContext(CurrentApp, out isRefContext);

				// Without a compile or reference context there is nothing to show. A reference
				// context must also be up to date, and the modified flag it returns is not used.
				if (appRefContext == null) return false;

				if (isRefContext)
				{
					bool modified;
					if (!appRefContext.IsUpToDate(out modified)) return false;
				}

				return true;
			}
		}


		public void WriteToCSV()
		{
			using(var saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
				saveFileDialog.FilterIndex = 1;
				saveFileDialog.RestoreDirectory = true;
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					// Nothing is written if the dialog is cancelled, and an exception while saving
					// is posted as a generic message with its text.
					try
					{
						Data.SaveToCSV(saveFileDialog.FileName);
					}
					catch (Exception ex)
					{
						APEnvironment.MessageStorage.AddMessage(MemoryToolsMessageCategory.Instance, new GenericMessage(ex.Message));
					}
				}
			}
		}
	}
	#pragma warning restore 1591
}
