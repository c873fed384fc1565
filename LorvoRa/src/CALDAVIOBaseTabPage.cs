/*
 * A tab page that owns a BaseLabelCollection, added as a child control, and forwards mouse events
 * to it. The page's own mouse down and mouse up pass id 0, while the public LabelMouseDown and
 * LabelMouseUp pass an id chosen by the caller.
 */
using System.Windows.Forms;

namespace LorvoRa
{
	public class CALDAVIOBaseTabPage : System.Windows.Forms.TabPage
	{
		protected BaseLabelCollection _labels;

		public CALDAVIOBaseTabPage()
		{
			_labels = new BaseLabelCollection(this);
			Controls.Add(_labels);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			_labels.LabelMouseDown(e, 0);
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			_labels.LabelMouseUp(e, 0);
			base.OnMouseUp (e);
		}

		public void AddLabel(CALDAVIOBaseLabel label)
		{
			_labels.Add(label);
		}

		public void RemoveAllLabels()
		{
			_labels.RemoveAll();
		}

		public void LabelMouseDown(MouseEventArgs e, int id)
		{
			_labels.LabelMouseDown(e, id);
		}

		public void LabelMouseUp(MouseEventArgs e, int id)
		{
			_labels.LabelMouseUp(e, id);
		}
	}
}
