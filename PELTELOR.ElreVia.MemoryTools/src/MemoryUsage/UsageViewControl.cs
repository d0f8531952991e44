/*
 * Paints each nonempty memory area as one of several equal-height horizontal bands, overlaid with
 * white gaps, shaded CPOU and variable rectangles with labels, an outline and an area label. Zoom
 * and ViewOffset choose which part of each area's address range spans the control width, and
 * changing either one repaints at once. Each painted rectangle is pushed into a RectStorage that
 * is emptied at every paint, and mouse moves look up the topmost item under the cursor to fill the
 * tooltip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using PELTELOR.ElreVia.MemoryTools.Common;


namespace PELTELOR.ElreVia.MemoryTools.MemoryUsage
{
    public partial class UsageViewControl : UserControl
    {
        private static readonly Color bgColor = SystemColors.Control;

        public UsageViewControl()
        {
            InitializeComponent();
            // ResizeRedraw rescales the bands whenever the control is resized; the
            // double-buffering flags keep the layered fills from flickering.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        internal MemUsageModel Model { get; set; }

        /// <summary>
        /// In DrawArea the first item narrower than this many pixels ends its loop, so later items
        /// of the same list are skipped even if they would be wider.
        /// </summary>
        private const int MinSizeToDraw = 2;
       
        /// <summary>
        /// The shade index in DrawArea wraps at this count, so GetSimilarColors must return at
        /// least this many colors.
        /// </summary>
        private const int NColorVariations = 5;
        private const float OutlineWidth = 1;

        // colors of individual areas
        private static readonly Color[] areaColors = { Color.Gold, Color.SandyBrown, Color.LightSkyBlue, Color.Tan, Color.LightSalmon };
        // thin color of rects outline used in visualization
        private static readonly Color OutlineColor = Color.FromArgb(92, 92, 92);
        // Color of free area space rect
        private static readonly Color GapColor = Color.White;
        // Font used for labels
        private static readonly Font LabelFont = SystemFonts.MenuFont;
        // Label text color
        private static readonly Color LabelColor = SystemColors.ControlText;

        private static readonly Color ZoomOverlayColor = Color.LightGray;

        // Storage object with  info about drawn rects; used for hit tests (e.g. tooltips)
        RectStorage _mappedRects = new RectStorage();

        public const double MinZoom = 1;
        public const double MaxZoom = 1 << 12;
        private double _zoom = MinZoom;
        /// <summary>
        /// Fraction of the area size that is scrolled off the left edge.
        /// </summary>
        private double _viewOffset = 0;
        private const int AreaLabelYOffset = 4;

        /// <summary>
        /// Converts a byte range to a rectangle in the parent's row: its start becomes a fraction
        /// of the parent size, the view offset is subtracted, and the result is multiplied by width
        /// times zoom. Example: width 800, zoom 2, offset 0.25, area size 1000, start 500 and size
        /// 100 give x = (0.5 - 0.25) * 1600 = 400 and w = 0.1 * 1600 = 160. OnPaint skips zero-size
        /// areas, so parentSize is never 0 here.
        /// </summary>
        private Rectangle GetRect(Rectangle parent, ulong parentStart, ulong parentSize, ulong thisStart, ulong thisSize)
        {
            var offset = (double)(thisStart - parentStart) / parentSize;
            var parentWidth = parent.Width * Zoom;
            var x = (int)((offset - ViewOffset) * parentWidth);
            var y = parent.Y;
            var w = (int)((double)thisSize / parentSize * parentWidth);
            var h = parent.Height;

            return new Rectangle(x, y, w, h);
        }

        internal enum TextOrientation
        {
            Top,
            Center,
            Bottom
        };

        /// <summary>
        /// Drops leading dot-separated tokens until the rest fits, and draws nothing if even the
        /// last token does not fit. For example, "App.Lib.POU" is tried whole, then "Lib.POU", then
        /// "POU".
        /// </summary>
        private void DrawLabel(Graphics gfx, Rectangle rect, string text, TextOrientation orientation = TextOrientation.Center)
        {
            // Choose such portion of text (namespace hierarchy) to fit in available space
            string[] nameSpaces = text.Split(new char[] { '.' });
            int lastTokenIx = nameSpaces.Length - 1;
            int nSkipped = 0;
            string s;

            Size size;
            bool fits;
            do
            {
                s = String.Join(".", nameSpaces.Skip(nSkipped));
                size = TextRenderer.MeasureText(s, LabelFont);
                fits = (size.Width <= rect.Width && size.Height <= rect.Height);
                if (!fits && nSkipped >= lastTokenIx)
                {
                    return;
                }
                nSkipped++;
            }
            while (!fits);
            
            // Top and Bottom shrink the rectangle to one text line at that edge.
            switch (orientation)
            {
                case TextOrientation.Top:
                    rect = new Rectangle(rect.Location, new Size(rect.Size.Width, size.Height));
                    break;
                case TextOrientation.Bottom:
                    var y = rect.Y + rect.Size.Height - size.Height;
                    rect = new Rectangle(rect.X, y, rect.Width, size.Height);
                    break;
                default:
                    break;
            }
            TextRenderer.DrawText(gfx, s, LabelFont, rect, LabelColor);
        }

        /// <summary>
        /// The band height uses integer division. A height of 301 with three bands gives 100-pixel
        /// bands at y 0, 100 and 200, and the last pixel row is left as background.
        /// </summary>
        private void DrawArea(int rowIx, int rowCount, AreaInfo area, Graphics gfx)
        {
            var color = areaColors[rowIx % areaColors.Length];

            using (Pen penOutline = new Pen(OutlineColor, OutlineWidth))
            {
                var paintArea = new Rectangle(0, this.Size.Height / rowCount * rowIx, this.Size.Width, this.Size.Height / rowCount);
                // The band is pushed first so it lies beneath its contents; RectStorage returns
                // the last pushed match, so gaps, CPOUs and variables win over the band for
                // tooltips.
                _mappedRects.Add(paintArea, area);
                using (SolidBrush brush = new SolidBrush(color))
                {
                    gfx.FillRectangle(brush, paintArea);
                }

                // gaps
                foreach (var s in area.SegmentsBySize)
                {
                    foreach (var g in s.GapsBySize)
                    {
                        var rectGap = GetRect(paintArea, 0, area.Size, g.StartAddress, g.Size);
                        if (rectGap.Width < MinSizeToDraw) break; // break further drawing when too small
                        // IsVisible clips the rectangle to the band, so both the fill and the
                        // stored hit rectangle are clipped.
                        if (IsVisible(paintArea, ref rectGap))
                        { //skip offscreen gaps
                            _mappedRects.Add(rectGap, g);

                            using (SolidBrush gapBrush = new SolidBrush(GapColor))
                            {
                                gfx.FillRectangle(gapBrush, rectGap);
                            }
                        }
                    }
                }

                // CPOUs and variables
                var shades = Common.Utilities.GetSimilarColors(color, NColorVariations);
                // The shade index carries on from CPOUs into variables and advances only for items
                // actually drawn, so neighbouring visible items get different shades.
                int shadeIx = 0;
                foreach (var c in area.CPOUsBySize)
                {
                    var cpouRect = GetRect(paintArea, 0, area.Size, c.StartAddress, c.Size);
                    if (cpouRect.Width < MinSizeToDraw) break;  // break further drawing when too small
                    if (IsVisible(paintArea, ref cpouRect))
                    {//skip offscreen rects
                        _mappedRects.Add(cpouRect, c);

                        using (SolidBrush itemBrush = new SolidBrush(shades[shadeIx]))
                        {
                            gfx.FillRectangle(itemBrush, cpouRect);
                        }

                        DrawLabel(gfx, cpouRect, c.Name);
                        shadeIx = (shadeIx + 1) % NColorVariations;
                    }
                }
                foreach (var v in area.VarsBySize)
                {
                    var varRect = GetRect(paintArea, 0, area.Size, v.StartAddress, v.Size);
                    if (varRect.Width < MinSizeToDraw) break; // break further drawing when too small
                    if (IsVisible(paintArea, ref varRect))
                    {   //skip offscreen rects
                        _mappedRects.Add(varRect, v);

                        using (SolidBrush itemBrush = new SolidBrush(shades[shadeIx]))
                        {
                            gfx.FillRectangle(itemBrush, varRect);
                        }

                        DrawLabel(gfx, varRect, v.Name);
                        shadeIx = (shadeIx + 1) % NColorVariations;
                    }
                }

                // area outline
                gfx.DrawRectangle(penOutline, paintArea);

                var label = String.Format(Strings.AreaNLabel,area.Index);
                // Shrinking the band by 4 pixels at top and bottom keeps the bottom-aligned label
                // off the outline.
                paintArea.Inflate(0, -AreaLabelYOffset);
                DrawLabel(gfx, paintArea, label, TextOrientation.Bottom);

            }
        }

        /// <summary>
        /// Replaces the caller's rectangle with the intersection, which is empty when false is
        /// returned.
        /// </summary>
        private bool IsVisible(Rectangle parent, ref Rectangle rect)
        {
            rect = Rectangle.Intersect(parent, rect);
            return !rect.IsEmpty;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var gfx = e.Graphics;
            gfx.Clear(bgColor);

            // Cleared before anything is drawn, so hit tests only see rectangles from this paint.
            _mappedRects.Clear();
            if (Model == null || Model.Data == null)
            {
                TextRenderer.DrawText(gfx, Strings.NoCompileInfoAvaiable, LabelFont, new Rectangle(new Point(0, 0), this.Size), Color.Black);
                return;
            }

            // count nonempty areas
            int areaCount = Model.Data.Areas.Count(a => a.Size != 0);
            int drawnAreaIx = 0;

            // Uses the same size filter as areaCount, so the drawn bands fill the full height.
            foreach (var areaInfo in Model.Data.Areas)
            {
                if (areaInfo.Size > 0)
                {
                    DrawArea(drawnAreaIx, areaCount, areaInfo, gfx);
                    drawnAreaIx++;
                }
            }
        }

        /// <summary>
        /// Clears the tooltip because the item under the cursor may change; Invalidate followed by
        /// Update repaints before returning.
        /// </summary>
        public void Redraw()
        {
            toolTip1.SetToolTip(this, String.Empty);
            this.Invalidate();
            this.Update();
        }
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            var p = this.PointToClient(Control.MousePosition);
            var m = _mappedRects.GetAt(p);
            if (m != null)
            {
                var size = Common.Utilities.FormatByteValue(m.Size);
                var s = String.Format("{0} {1}",m.Name, size);
                // The tooltip is set only when its text changes, so it is not reset on every move;
                // where nothing is hit, the old text stays.
                if (toolTip1.GetToolTip(this) != s)
                {
                    toolTip1.SetToolTip(this, s);
                }
            }
        }

        public double Zoom
        {
            get
            {
                return _zoom;
            }
            set
            {
                var oldValue = _zoom;
                _zoom = Common.Utilities.Clamp(value, MinZoom, MaxZoom);
                if (_zoom != oldValue)
                {
                    Redraw();
                }
            }
        }

        public double ViewOffset
        {
            get
            {
                // At zoom 1 a stale pan offset is reset to 0 when read, without a repaint.
                if (_zoom == MinZoom)
                {
                    _viewOffset = 0;
                }
                return _viewOffset;
            }
            set
            {
                var oldValue = _viewOffset;
                _viewOffset = Common.Utilities.Clamp(value, 0, 1); 
                if (_viewOffset != oldValue)
                {
                    Redraw();
                }
            }
        }
    }

    /// <summary>
    /// Enumerating the Stack starts at the last pushed entry, so GetAt returns the topmost item at
    /// a point, or null when no rectangle contains it.
    /// </summary>
    class RectStorage
    {
        // LIFO stack
        private Stack<Tuple<Rectangle, IMemoryItem>> _stack = new Stack<Tuple<Rectangle, IMemoryItem>>();

        public void Add(Rectangle rect, IMemoryItem item)
        {
            _stack.Push(new Tuple<Rectangle, IMemoryItem>(rect, item));
        }

        public void Clear()
        {
            _stack.Clear();
        }

        public IMemoryItem GetAt(Point p)
        {
            return _stack.Where(t => t.Item1.Contains(p)).Select(t => t.Item2).FirstOrDefault();
        }
    }
}
