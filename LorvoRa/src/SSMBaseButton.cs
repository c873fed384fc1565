/*
 * A button that widens itself to fit its text whenever Text, Font, Bounds or GrowDirection
 * changes, up to MaxWidth, extending left, right or both ways. It never shrinks, and it does
 * nothing while MaxWidth is 0 or the direction is none.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	public class SSMBaseButton : Button
	{
		public delegate void ButtonEvent(MouseEventArgs e, int uID);

		#region Fields
		
		int _maxWidth;
		Grow _grow;

		/// <summary>
		/// Used only to obtain a Graphics for measuring text.
		/// </summary>
		Bitmap _bitmap;

		#endregion

		#region Constructors

		public SSMBaseButton()
		{
			_bitmap = new Bitmap(5, 5);
			
			BackColor = SSMColors._ButtonBackColor;
			ForeColor = SSMColors._ButtonForeColor;
		}

		#endregion

		#region Properties

		public new Rectangle Bounds
		{
			get
			{
				return base.Bounds;
			}
			set
			{
				base.Bounds = value;
				AdjustBounds();
			}
		}

		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				AdjustBounds();
			}
		}

		public int MaxWidth
		{
			set
			{
				_maxWidth = value;
			}
			get
			{
				return _maxWidth;
			}
		}

		public new string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
				AdjustBounds();
			}
		}

		public Grow GrowDirection
		{
			set
			{
				_grow = value;
				AdjustBounds();
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Measured width in logical units plus padding, capped at MaxWidth. For example, Width 60,
		/// padded text width 80 and MaxWidth 100 give a growth of 20; center then moves Left by 10
		/// and sets the width to 80. Setting MaxWidth alone triggers no resize.
		/// </summary>
		private void AdjustBounds()
		{
			if((_maxWidth > 0) && (_grow != Grow.none))
			{
				Graphics g = Graphics.FromImage(_bitmap);
				SizeF fSize = g.MeasureString(Text, Font);
				double dWidth = fSize.Width/BaseGlobals.DpiFactor;
				dWidth += BaseGlobals.MultiAdjust(10, true, true);
				if(dWidth > _maxWidth) dWidth = _maxWidth;

				if(dWidth > Width)
				{
					dWidth = dWidth - Width;

					switch(_grow)
					{
						case Grow.center:
							base.Bounds = new Rectangle(Bounds.Left - (int)((double)dWidth/2 + 0.5), Bounds.Top, (int)((double)Width + dWidth + 0.5), Height);
							break;
						case Grow.left:
							base.Bounds = new Rectangle(Bounds.Left - (int)((double)dWidth + 0.5), Bounds.Top, Width + (int)((double)dWidth + 0.5), Height);
							break;
						case Grow.right:
							base.Bounds = new Rectangle(Bounds.Left, Bounds.Top, Width + (int)((double)dWidth + 0.5), Height);
							break;
					}
				}
			}
		}

		#endregion

		#region Enums

		public enum Grow
		{
			none,
			left,
			right,
			center,
			Left = left,
			Right = right,
			Both = center,
			Up = center
		}

		#endregion
	}
}
