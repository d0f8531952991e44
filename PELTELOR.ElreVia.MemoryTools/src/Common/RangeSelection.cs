/*
 * A WinForms control that draws a thin horizontal reference line and, over it, a thick segment for
 * a sub-range whose start and end are fractions from 0 to 1, with a centered "start%-end%" label
 * when it fits. The mouse handlers split the current segment into thirds. Dragging the left or
 * right third moves that end, dragging the middle third shifts the whole segment, and a double
 * click resets to the full range. Every change goes through the RangeStart and RangeEnd setters,
 * which clamp the value, raise RangeChanged and repaint at once. When no button is held, the third
 * under the pointer sets the cursor and the tooltip text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	///
	///<summary>
	///Lets the user select a sub range of a reference range.
	///</summary>
	///
	public class RangeSelection : UserControl
	{
		/// <summary>
		/// Colors, font and thicknesses are plain public fields that are read at each paint, so
		/// changing one shows only after the next Redraw or Invalidate.
		/// </summary>
		public Color ReferenceLineColor = SystemColors.ControlDark;
		/// <summary>
		/// Sets the pen width of the lines and outline, and also the side margin, since XOffset is
		/// twice this value.
		/// </summary>
		public int LineThickness = 4;
		public Color RangeColor = SystemColors.MenuHighlight;
		public Color RangeOutlineColor = SystemColors.ButtonShadow;
		public Font LabelFont = SystemFonts.SmallCaptionFont;

		public Color LabelColor = SystemColors.HighlightText;

		public int ArrowLineThickness = 1;
		public RangeSelection()
		{
			InitializeComponent();
			// Double buffering with all painting in WM_PAINT keeps drags from flickering, and
			// ResizeRedraw repaints the whole control so the line rescales to a new width.
			this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		private double _rangeStart;

		///
		///<summary>
		///Start offset of the reference range.
		///</summary>
		///
		public double RangeStart
		{
			get
			{
				return _rangeStart;
			}
			set
			{
				// The new start is clamped to [0,1] but not compared with RangeEnd here; only the
				// mouse handlers keep the two ends at least MinRangeSize apart.
				_rangeStart = Utilities.Clamp01(value);
				// RangeChanged fires on every assignment, even when the value is unchanged, and
				// before the repaint.
				this.OnRangeChanged(EventArgs.Empty);
				this.Redraw();
			}
		}

		private double _rangeEnd = 1.0;

		///
		///<summary>
		///End offset of the reference range.
		///</summary>
		///
		public double RangeEnd
		{
			get
			{
				return _rangeEnd;
			}
			set
			{
				// Same sequence as RangeStart: clamp, raise RangeChanged, then repaint
				// synchronously.
				_rangeEnd = Utilities.Clamp01(value);
				this.OnRangeChanged(EventArgs.Empty);
				this.Redraw();
			}
		}

		///
		///<summary>
		///Raises the OnRangeChanged
		///</summary>
		///
		///<param name = "e"></param>
		///
		protected virtual void OnRangeChanged(EventArgs e)
		{
			if (RangeChanged != null)
			{
				RangeChanged(this, e);
			}
		}

		/// <summary>
		/// Raised from both setters, so a middle-section drag or a double-click reset raises it
		/// twice.
		/// </summary>
		public event EventHandler RangeChanged;
		
		///
		///<summary>
		///Offset to leave at the sides to make visuals look nice. Measured in pixels.
		///</summary>
		///
		public int XOffset
		{
			get
			{
				// With the default LineThickness of 4 this leaves an 8 px margin on each side, so
				// the round end caps are not clipped.
				return LineThickness * 2;
			}
		}

		///
		///<summary>
		///total *useful* width (i.e. not including the lines' thicknesses).
		///</summary>
		///
		public int TotalWidth
		{
			get
			{
				// For example, a 200 px wide client area with XOffset 8 gives 200 - 16 = 184
				// usable pixels.
				return this.ClientSize.Width - 2 * XOffset;
			}
		}

		private void DrawReferenceRange(Graphics gfx)
		{
			int startX = XOffset;
			int endX = startX + TotalWidth;
			int y = this.ClientSize.Height / 2;
			using (Pen pen = new Pen(ReferenceLineColor, LineThickness))
			{
				gfx.DrawLine(pen, startX, y, endX, y);
			}
		}
		
		///
		///<summary>
		///Draw range and appended infomation.
		///</summary>
		///
		private void DrawRange(Graphics gfx)
		{
			// Fractions are mapped to pixels by truncation: with TotalWidth 184 and RangeStart
			// 0.25, startX = 8 + 46 = 54.
			int startX = XOffset + (int)(TotalWidth * RangeStart);
			int top = 0;
			int endX = XOffset + (int)(TotalWidth * RangeEnd);
			int width = endX - startX;
			int height = this.ClientSize.Height;
			int y = top + height / 2;
			using (Pen pen = new Pen(RangeColor, LineThickness))
			{
				// Round anchor caps draw the segment ends as knobs.
				pen.StartCap = System.Drawing.Drawing2D.LineCap.RoundAnchor;
				pen.EndCap = System.Drawing.Drawing2D.LineCap.RoundAnchor;
				gfx.DrawLine(pen, startX, y, endX, y);
			}
			// Rounds to whole percents, so 0.254 and 1.0 give the label "25%-100%".
			int startPercent = (int)Math.Round(RangeStart * 100);
			int endPercent = (int)Math.Round(RangeEnd * 100);
			String label = startPercent + "%" + "-" + endPercent + "%";
			Size size = TextRenderer.MeasureText(label, LabelFont);
			// The label and its box are drawn only when the measured text fits inside the
			// segment's pixel width and the control height; a narrow segment shows only the line.
			if (size.Width <= width && size.Height <= height)
			{
				using (SolidBrush brush = new SolidBrush(RangeColor))
				{
					// The box is centered horizontally in the segment and spans the full control
					// height.
					int x = startX + (width - size.Width) / 2;
					Rectangle rect = new Rectangle(x, 0, size.Width, height);
					gfx.FillRectangle(brush, rect);
					using (Pen pen = new Pen(RangeOutlineColor, LineThickness))
					{
						gfx.DrawRectangle(pen, rect);
					}
				}
				using (SolidBrush labelBrush = new SolidBrush(LabelColor))
				{
					using (StringFormat format = new StringFormat())
					{
						format.Alignment = StringAlignment.Center;
						Rectangle layoutRectangle = new Rectangle(startX, top, width, height);
						gfx.DrawString(label, LabelFont, labelBrush, layoutRectangle, format);
					}
				}
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gfx = e.Graphics;
			// The reference line is drawn first so the range segment covers it.
			DrawReferenceRange(gfx);
			DrawRange(gfx);
		}

		/// <summary>
		/// Smallest gap, as a fraction of the reference range, that the start and end drags must
		/// keep between the two ends.
		/// </summary>
		private const double MinRangeSize = 0.025;

		/// <summary>
		/// Captured on mouse down: whether a button is held, which third was grabbed, and for
		/// middle drags the last pointer fraction.
		/// </summary>
		internal struct MouseDragState
		{
			public bool IsDown;

			public Section Section;

			/// <summary>
			/// Used only for MiddleSection drags; it holds the pointer fraction from the previous
			/// move, so each move applies only the step since then.
			/// </summary>
			public double DragStart;
		}

		internal enum Section
		{
			StartSection,
			EndSection,
			MiddleSection
		}

		private const double tickHeightPrct = 0.75;

		private MouseDragState _mouseDragState;

		/// <summary>
		/// Set by mouse move and hover, and cleared when the pointer leaves the control.
		/// </summary>
		private Section? _hoveringSection;

		private System.ComponentModel.IContainer components;
		private ToolTip _toolTip;


		#region Methods

		private void RangeSelection_MouseDown(object sender, MouseEventArgs e)
		{
			// A press anywhere starts a drag: X left of the segment counts as StartSection and X
			// right of it as EndSection, because GetSection compares only against the third
			// boundaries.
			_mouseDragState.IsDown = true;
			Section section = GetSection(e.Location.X);
			_mouseDragState.Section = section;
			if (section == Section.MiddleSection)
			{
				// Start and end drags need no anchor, because they set the end directly from the
				// pointer position.
				_mouseDragState.DragStart = Utilities.InverseLerp(e.Location.X, XOffset, XOffset + TotalWidth);
			}
		}

		private void RangeSelection_MouseUp(object sender, MouseEventArgs e)
		{
			_mouseDragState.IsDown = false;
		}

		private Section GetSection(int x)
		{
			int startX = XOffset + (int)(RangeStart * (double)TotalWidth);
			// Pixel distance between the segment's ends. With width 184, start 0.25 and end 0.75:
			// startX = 54, rangeWidth = 92, middleStart = 84, middleEnd = 115.
			int rangeWidth = XOffset + (int)(RangeEnd * (double)TotalWidth) - startX;
			int middleStart = startX + rangeWidth / 3;
			int middleEnd = startX + 2 * rangeWidth / 3;
			Section result;
			// The boundaries are inclusive, so in that example x = 84 is StartSection and x = 115
			// is MiddleSection.
			if (x <= middleStart)
			{
				result = Section.StartSection;
			}
			else
			{
				if (x <= middleEnd)
				{
					result = Section.MiddleSection;
				}
				else
				{
					result = Section.EndSection;
				}
			}
			return result;
		}

		private void RangeSelection_MouseMove(object sender, MouseEventArgs e)
		{
			if (_mouseDragState.IsDown)
			{
				// The pointer fraction is clamped, so dragging past either side pins the position
				// to 0 or 1.
				double position = Utilities.InverseLerp(e.Location.X, XOffset, XOffset + TotalWidth);
				switch (_mouseDragState.Section)
				{
					case Section.StartSection:
						// A move that would bring the start within MinRangeSize of the end is
						// ignored rather than clamped, so the handle stays at its last accepted
						// position.
						if (position + MinRangeSize <= RangeEnd)
						{
							RangeStart = position;
						}
						break;

					case Section.EndSection:
						if (position - MinRangeSize >= RangeStart)
						{
							RangeEnd = position;
						}
						break;

					case Section.MiddleSection:
						double delta = position - _mouseDragState.DragStart;
						// The shift is applied only when the moved start stays at or above 0 and
						// the moved end at or below 1; otherwise the segment stays where it is.
						if (RangeStart + delta >= 0.0 && RangeStart + delta + MinRangeSize <= 1.0 && RangeEnd + delta <= 1.0)
						{
							RangeStart += delta;
							RangeEnd += delta;
						}
						// The anchor advances even when the shift was rejected, so after the
						// segment is pushed against an edge it moves back as soon as the pointer
						// does.
						_mouseDragState.DragStart += delta;
						break;
				}
			}
			else
			{
				_hoveringSection = GetSection(e.X);
				if (_hoveringSection.HasValue)
				{
					string text = null;
					switch (_hoveringSection.Value)
					{
						case Section.StartSection:
							text = Strings.RangeHintStart;
							this.Cursor = Cursors.VSplit;
							break;

						case Section.EndSection:
							text = Strings.RangeHintEnd;
							this.Cursor = Cursors.VSplit;
							break;

						case Section.MiddleSection:
							text = Strings.RangeHintCenter;
							this.Cursor = Cursors.NoMoveHoriz;
							break;
					}
					// Repaints on every hover move, not only when the hovered third changes.
					this.Redraw();
					// Compares before setting, so the same tooltip text is not re-assigned on
					// every mouse move.
					if (this._toolTip.GetToolTip(this) != text)
					{
						this._toolTip.SetToolTip(this, text);
					}
				}
				else
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		public void Redraw()
		{
			// Invalidate followed by Update paints at once instead of waiting for the message
			// queue, so a drag redraws inside the same handler.
			this.Invalidate();
			this.Update();
		}
		private void RangeSelection_DoubleClick(object sender, EventArgs e)
		{
			RangeStart = 0.0;
			RangeEnd = 1.0;
		}
		private void RangeSelection_MouseHover(object sender, EventArgs e)
		{
			// MouseHover carries no coordinates, so the screen cursor position is converted to
			// client coordinates.
			Point pos = Cursor.Position;
			pos = this.PointToClient(pos);
			_hoveringSection = GetSection(pos.X);
			this.Redraw();
		}
		private void RangeSelection_MouseLeave(object sender, EventArgs e)
		{
			_hoveringSection = null;
			this.Redraw();
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				// components owns the tooltip created in InitializeComponent, so disposing it also
				// releases the tooltip.
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RangeSelection));
			this._toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// RangeSelection
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "RangeSelection";
			this.DoubleClick += new System.EventHandler(this.RangeSelection_DoubleClick);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RangeSelection_MouseDown);
			this.MouseLeave += new System.EventHandler(this.RangeSelection_MouseLeave);
			this.MouseHover += new System.EventHandler(this.RangeSelection_MouseHover);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.RangeSelection_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RangeSelection_MouseUp);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
