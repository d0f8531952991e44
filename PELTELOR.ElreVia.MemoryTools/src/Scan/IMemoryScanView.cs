using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Scan
{
    /// <summary>
    /// Interface for defining a Memory Scan view.
    /// </summary>
    public interface IMemoryScanView : IView
    {
        /// <summary>
        /// Sets an error for a view element that is shown to the user.
        /// </summary>
        /// <param name="element">The element of the view for which the error should be set.</param>
        /// <param name="error">The error which should be shown on the element.</param>
        void SetError(MemoryScanViewElement element, string error);
        /// <summary>
        /// Sets whether the whole view is enabled.
        /// </summary>
        /// <param name="enabled">Whether the whole view is enabled.</param>
        void SetEnabled(bool enabled);

        /// <summary>
        /// Sets the areas which should be available for the user to select in the memory scan.
        /// </summary>
        /// <param name="ids">An enumerable of identifiers of memory areas which should be available for scanning.</param>
        void SetAvailableAreas(IEnumerable<int> ids);
        /// <summary>
        /// Sets a string with which a found position is to be shown.
        /// </summary>
        /// <param name="position">The scanned position which is to be shown.</param>
        /// <param name="displayString">A preformatted string to show the found result to the user.</param>
        void AddResult(ScannedPosition position, string displayString);
        /// <summary>
        /// Clears all items indicating found positions.
        /// </summary>
        void ClearResults();
        /// <summary>
        /// Indicates that the memory scan results are done. Displays a string on the view with which the memory scan results can be described to the user.
        /// </summary>
        /// <param name="displayString">A string with which to describe the memory scan results to the user.</param>
        void FinishResults(string displayString);
        /// <summary>
        /// Sets the selected natural type.
        /// </summary>
        /// <param name="type">The currently selected natural type.</param>
        void SetNaturalType(TypeClass? type);
        /// <summary>
        /// Sets the natural alignment.
        /// </summary>
        /// <param name="alignment">The currently selected natural alignment.</param>
        void SetNaturalAlignment(int alignment);
        /// <summary>
        /// Sets the available alignment for the user to select which should be scanned for memory values.
        /// </summary>
        /// <param name="alignments">An enumerable of alignments which should be available to the user.</param>
        void SetAvailableAlignment(IEnumerable<int> alignments);
        /// <summary>
        /// Sets the available natural types which can be scanned for.
        /// </summary>
        /// <param name="types">An enumerable of natural types which should be available to the user.</param>
        void SetAvailableTypes(IEnumerable<TypeClass> types);
    }

    /// <summary>
    /// Defines the elements of a memory scan view for which an error can be shown
    /// </summary>
    public enum MemoryScanViewElement
    {
        /// <summary>
        /// The value element of the memory scan view.
        /// </summary>
        Value,
        /// <summary>
        /// The natural type element of the memory scan view.
        /// </summary>
        Type,
    }
}
