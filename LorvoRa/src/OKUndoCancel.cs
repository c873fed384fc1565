/*
 * Builds an OK, Undo and Cancel button row on a BaseForm and reports clicks through the
 * OKUndoCancelClick event with the matching result value. The constructor converts the given
 * position with the owner's SSMCEClientToPt. It scales a bold Tahoma 8 font and each button's
 * bounds by DPI and zoom, then widens all three buttons to the widest one. Undo is recentred, and
 * OK and Cancel are placed 5 pixels to its left and right before all three are added to the
 * owner's controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
  public class OKUndoCancel : Control.ControlCollection
  {
    // Define the values that are returned from the buttons
    public enum OKUndoCancelResult
    {
      ok,
      okYes,
      okNo,
      undo,
      undoYes,
      undoNo,
      cancel,
      cancelYes,
      cancelNo,
      // Results of the owner's own handlers; the buttons never raise them.
      close,
      UpdateUpgradeOS,
      /// <summary>
      /// These capitalised names are aliases with the same values as ok, undo and cancel.
      /// </summary>
      OK = ok,
      Undo = undo,
      Cancel = cancel
    }

    private SSMBaseButton _okButton;
    private SSMBaseButton _undoButton;
    private SSMBaseButton _cancelButton;
    private BaseForm _owner;
    private Point _location;

    public OKUndoCancel(Point location, BaseForm owner)
      : base(owner)
    {
      _okButton = new SSMBaseButton();
      _undoButton = new SSMBaseButton();
      _cancelButton = new SSMBaseButton();
      _owner = owner;
      // Only the Y of this converted point is used below; the X positions come from the original
      // location.X.
      _location = _owner.SSMCEClientToPt(location);
      Font localZoomedFont = new Font("Tahoma", 8, FontStyle.Bold);
      localZoomedFont = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(localZoomedFont));

      _okButton.MaxWidth = BaseGlobals.MultiAdjust(73, true, true);
      _okButton.GrowDirection = SSMBaseButton.Grow.left;
      _okButton.Text = Language.BaseStrings.STR("OK");
      // Buttons start as 58 by 18 layout units placed 64 apart, before DPI and zoom scaling.
      _okButton.Bounds = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(location.X, _location.Y, 58, 18));
      _okButton.Font = localZoomedFont;
      _okButton.Visible = true;
      _okButton.BackColor = Color.LightGray;

      _undoButton.MaxWidth = BaseGlobals.MultiAdjust(73, true, true);
      _undoButton.GrowDirection = SSMBaseButton.Grow.center;
      _undoButton.Text = Language.BaseStrings.STR("Undo");
      _undoButton.Bounds = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(location.X + 64, _location.Y, 58, 18));
      _undoButton.Font = localZoomedFont;
      _undoButton.BackColor = Color.LightGray;

      _cancelButton.MaxWidth = BaseGlobals.MultiAdjust(73, true, true);
      _cancelButton.GrowDirection = SSMBaseButton.Grow.right;
      _cancelButton.Text = Language.BaseStrings.STR("Cancel");
      _cancelButton.Bounds = BaseGlobals.Zoom(BaseGlobals.DpiAdjust(location.X + 130, _location.Y, 58, 18));
      _cancelButton.Font = localZoomedFont;
      _cancelButton.BackColor = Color.LightGray;

      // Make all buttons the same size
      int Wid = _okButton.Width;
      if (Wid < _undoButton.Width)
      {
        Wid = _undoButton.Width;
      }
      if (Wid < _cancelButton.Width)
      {
        Wid = _cancelButton.Width;
      }

      _okButton.Width = Wid;
      _cancelButton.Width = Wid;
      if (Wid > _undoButton.Width)
      {
        // Undo widens symmetrically by moving its left edge half the extra width, rounded: going
        // from 58 to 70 wide moves it 6 left.
        _undoButton.Left -= (int)((Wid - _undoButton.Width) / 2.0 + 0.5);
        _undoButton.Width = Wid;
      }

      // OK and Cancel are repositioned from Undo's final edges with 5 pixel gaps, so the row stays
      // centred on Undo.
      _cancelButton.Left = _undoButton.Left + _undoButton.Width + 5;
      _okButton.Left = _undoButton.Left - 5 - _okButton.Width;

      _owner.Controls.Add(_okButton);
      _owner.Controls.Add(_undoButton);
      _owner.Controls.Add(_cancelButton);

      _okButton.Click += new System.EventHandler(OKButtonClick);
      _undoButton.Click += new System.EventHandler(UndoButtonClick);
      _cancelButton.Click += new System.EventHandler(CancelButtonClick);
    }

    public delegate void OKUndoCancelEvent(OKUndoCancelResult result);
    public event OKUndoCancelEvent OKUndoCancelClick;
    /// <summary>
    /// The event is raised only when a subscriber exists; with none, a click does nothing.
    /// </summary>
    private void OKButtonClick(object sender, EventArgs e)
    {
      if (OKUndoCancelClick != null)
      {
        OKUndoCancelClick(OKUndoCancelResult.ok);
      }
    }
    private void UndoButtonClick(object sender, EventArgs e)
    {
      if (OKUndoCancelClick != null)
      {
        OKUndoCancelClick(OKUndoCancelResult.undo);
      }
    }
    private void CancelButtonClick(object sender, EventArgs e)
    {
      if (OKUndoCancelClick != null)
      {
        OKUndoCancelClick(OKUndoCancelResult.cancel);
      }
    }
    private void PaintMessages()
    {
    }
  }
}
