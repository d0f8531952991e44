/*
 * Provides memory view creation and context menu support. MemoryViewFactory lets the frame create
 * MemoryView instances under its type GUID, and MemoryViewCommand uses that GUID to open them.
 * ExtensionToolStripMenuItem turns an IAddressContextMenuExtension into a menu entry and keeps a
 * reference to it, so a click can be traced back to the extension.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.MemoryTools.View
{
    /// <summary>
    /// Menu item that is added from a <see cref="IAddressContextMenuExtension"/>
    /// </summary>
    public class ExtensionToolStripMenuItem : ToolStripMenuItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contextMenuExtension">Address context menu extension on which this is based</param>
        internal ExtensionToolStripMenuItem(IAddressContextMenuExtension contextMenuExtension) : base(contextMenuExtension.LocalizedName)
        {
            // The base constructor takes the caption from LocalizedName, and the extension is kept
            // for whoever handles the click.
            ContextMenuExtension = contextMenuExtension;
            if (contextMenuExtension.Icon != null)
            {
                // The icon is turned into a bitmap through its handle because the menu item's
                // Image property takes an Image; an extension without an icon gives a text-only
                // item.
                Image = Bitmap.FromHicon(contextMenuExtension.Icon.Handle);
            }
        }

        /// <summary>
        /// Address context menu extension on which this menu item is based
        /// </summary>
        internal IAddressContextMenuExtension ContextMenuExtension { get; private set; }
    }

    /// <summary>
    /// Factory to create memory views.
    /// </summary>
    [TypeGuid("{5855A0C9-D008-4BA8-AD5E-E15D64A42C7C}")]
    public class MemoryViewFactory : IViewFactory
    {
        /// <inheritdoc />
        public Icon LargeIcon => SmallIcon;

        /// <inheritdoc />
        public string Description => APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), "MemoryViewDescription");

        /// <inheritdoc />
        public IView Create()
        {
            // Each call returns a new, separate memory view.
            return new MemoryView();
        }

        /// <inheritdoc />
        public string Name => APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), "MemoryViewCaption");

        /// <inheritdoc />
        public Icon SmallIcon => null;

        /// <summary>
        /// Type Guid
        /// </summary>
        public static Guid TypeGuid => ((TypeGuidAttribute) typeof(MemoryViewFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
    }
}
