/*
 * Pops up the full text of a registered label when the user presses and holds on it. The owner
 * forwards mouse-down and mouse-up events with a label UID. A press inside a matching label's
 * adjusted text rectangle starts a 500 ms one-shot timer, and a release before it fires cancels
 * it. The timer's thread-pool callback marshals ShowLabel onto the UI thread. ShowLabel sizes and
 * places the control, paints the text and starts a 2 second timer that collapses the bounds to
 * empty again. _clickedLabel, _show and _rect carry state between these steps.
 */
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using System;
using System.Drawing;

namespace LorvoRa
{
  /// <summary>
  /// Invisible overlay control that pops up the full text of a tapped CALDAVIOBaseLabel. It starts with
  /// empty bounds and only takes space while a popup is shown.
  /// </summary>
  public class BaseLabelCollection : System.Windows.Forms.Control
  {
    /// <summary>
    /// Offscreen buffer in screen pixels; OnPaint composes the whole popup here, then copies the
    /// clipped part to the screen.
    /// </summary>
    private Bitmap _bitmap;
    private ArrayList _labels;		// CALDAVIOBaseLabel
    private System.Threading.Timer _timer;
    /// <summary>
    /// One-shot 500 ms timer armed by a press and cancelled by a release, so only a held press
    /// opens a popup.
    /// </summary>
    private System.Threading.Timer _popupTimer;
    /// <summary>
    /// True while a popup is visible; while set, a press on a label replaces the popup at once
    /// instead of waiting for the hold timer.
    /// </summary>
    private bool _show;
    private Rectangle _rect;
    private Control _owner;
    private CALDAVIOBaseLabel _clickedLabel;

    public BaseLabelCollection.UpdateDelegate _updateDelegate=null;
    public BaseLabelCollection.UpdateDelegate _showLabelDelegate=null;

    public BaseLabelCollection()
    {
      _bitmap = new Bitmap(1,1);
      BackColor = Color.Beige;
      Bounds = new Rectangle(0,0,0,0);
      _labels = new ArrayList();

      _updateDelegate = new BaseLabelCollection.UpdateDelegate( UpdateHandler );
      _showLabelDelegate = new BaseLabelCollection.UpdateDelegate( ShowLabel );
    }

    public BaseLabelCollection(Control owner)
    {
      _bitmap = new Bitmap(1,1);
      BackColor = Color.Beige;
      Bounds = new Rectangle(0,0,0,0);
      _labels = new ArrayList();
      _owner = owner;

      _updateDelegate = new BaseLabelCollection.UpdateDelegate( UpdateHandler );
      _showLabelDelegate = new BaseLabelCollection.UpdateDelegate( ShowLabel );
    }

    protected override void Dispose(bool disposing)
    {
      if (_timer != null)
      {
        _timer.Dispose();
        _timer = null;
      }
      if (_popupTimer != null)
      {
        _popupTimer.Dispose();
        _popupTimer = null;
      }
      base.Dispose (disposing);
    }

    public int Add(CALDAVIOBaseLabel label)
    {
      return _labels.Add(label);
    }
    
    public void RemoveAll()
    {
      _labels.Clear();
    }

    public void LabelMouseDown(MouseEventArgs e, int uID)
    {
      // check the SSMLabel collection to see if the mouseUp qualifies as a click
      // and if so, popup the bullethole info
      for (int i=0; i<_labels.Count; i++)
      {
        CALDAVIOBaseLabel label = (CALDAVIOBaseLabel) _labels[i];
        if (label.UID == uID)
        {
          if (BaseGlobals.MultiAdjust(label.TextRect, true, true, label.UsedRefPt).Contains(e.X, e.Y))
          {
            // The loop does not stop at the first hit, so when several matching labels contain the
            // point the last one wins.
            _clickedLabel = label;
            if (_show)
            {
              ShowLabel();
            }
            else
            {
              if (_popupTimer != null)
              {
                _popupTimer.Dispose();
                _popupTimer = null;
              }
              _popupTimer = new System.Threading.Timer(new TimerCallback(this.PopupTimerExpired), null, 500, Timeout.Infinite);
            }
          }
        }
      }
    }

    public void LabelMouseUp(MouseEventArgs e, int uID)
    {
      // A release before 500 ms cancels the pending popup; a popup already shown is left for the 2
      // second timer to remove.
      if (_popupTimer != null)
      {
        _popupTimer.Dispose();
        _popupTimer = null;
      }
    }

    public void ShowLabel()
    {
      CALDAVIOBaseLabel label= _clickedLabel;
      _clickedLabel=null;
      if (label != null)
      {
        if(label.Expandable == false)
        {
          return;
        } 
        Text = label.Text;
        Font = label.TextFont;
        // Measure length of text
        Graphics gra = this.CreateGraphics();
        SizeF siz = gra.MeasureString(Text, Font);
        gra.Dispose();  
        // Special for Windows Mobile PieSlice  
        _rect = new Rectangle(label.TextRect.Left, label.TextRect.Top, (int) (siz.Width / BaseGlobals.DpiFactor) + 6, label.TextRect.Height); //Make a bit wider because of nasty bug!
        // _rect now holds the label's position, with a width equal to the measured text width
        // divided by DpiFactor plus 6, and the label's height; the edges below are shifted by
        // XAdjust and YAdjust.
        int left = _rect.Left + label.XAdjust;
        int right = _rect.Right + label.XAdjust;
        int w = _rect.Width;
        int h = _rect.Height;
        int top = _rect.Top + label.YAdjust;
        if (label.UsedRefPt)
        {
          right += BaseGlobals.ReferencePt.X;
        }
        //Check label length;
        int max = 240;
        // Without an owner the limit stays 240; with one it is the owner width in layout units,
        // e.g. 480 pixels at ZoomFactor 1 and DpiFactor 2 gives 240.
        if (_owner != null)
        {
          max = (int) (_owner.Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
        }
        // A popup running past max is moved left by the overshoot plus 2: right 260 with max 240
        // moves left 22 units.
        if (right >= max)
        {
          left -= right-max;    //Keep left edge unchanged.
          left -= 2;
        }
        if (left < 0)
        {
          left=2;
        }
        // Text wider than max-10 wraps: width is capped and height becomes one measured line
        // height per line plus 5; w 500 with max 240 gives Math.Ceiling(500/230) = 3 lines.
        if (w > max - 10)	//10 is a bit extra margin
        {
          h = (int)(siz.Height * Math.Ceiling(w / (max - 10.0d))) + 5;
          w = max - 10;
        }
        //Check for height overflow
        if (top + h > _rect.Bottom + label.YAdjust)
        {
          // Reached only when wrapping made h taller than the label, because top already includes
          // YAdjust; the popup grows upward by the extra height.
          top -= top + h - (_rect.Bottom + label.YAdjust);
          if (top < 25)  //Take room of topline and bottomline into account
          {
            top = 25;
          }
        }
        _rect = new Rectangle(left, top, w, h);

        Bounds = BaseGlobals.MultiAdjust(new Rectangle(left, top, w, h), true, true, label.UsedRefPt);
        _bitmap = new Bitmap(BaseGlobals.MultiAdjust(w, true, true), BaseGlobals.MultiAdjust(h, true, true));
        _show = true;
        this.Invalidate(Bounds);
        this.Refresh();
        if (_timer != null)
        {
          _timer.Dispose();
          _timer = null;
        }
        _timer = new System.Threading.Timer(new TimerCallback(this.TimerExpired), null, 2000, Timeout.Infinite);
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      if (_show)
      {
        Graphics g = Graphics.FromImage(_bitmap);
        PaintEventArgs pea = new PaintEventArgs(g, e.ClipRectangle);
        g.Clear(BackColor);
        OnPaintBackground(pea);
        Rectangle rect = new Rectangle(0, 0, _rect.Width, _rect.Height);
        BaseGlobals.DrawRectangle(g, Color.Black, rect, false);
        StringFormat sf = new StringFormat();
        sf.Alignment = StringAlignment.Center;
        sf.LineAlignment = StringAlignment.Center;
        if (BaseGlobals.FullFramework)
        {
         BaseGlobals.DrawString(g,Text,Font,Color.Black,rect,sf,false);
        }
        else
        {
          // The code below tries to implement some word-wrap that is lacking from PocketPC and Windows Mobile
          // It is UNTESTED for normal Windows .NET
          String S = Text;
          if (g.MeasureString(S, Font).Width/BaseGlobals.DpiFactor > rect.Width)
          {
            SizeF size = g.MeasureString(S, Font);
            // Splitting on spaces and newlines drops the newlines; rows are rebuilt by joining
            // words with single spaces.
            String[] P = S.Split(' ', '\n');
            String S2 = "";
            int Rad = 0;
            for (int i=0; i<P.Length; i++)
            {
              size = g.MeasureString(S2 + " " + P[i], Font);
              // Adding P[i] would exceed the width minus 4, so the row built so far is drawn at y
              // = 3 + Rad times line height and P[i] starts the next row.
              if (size.Width/BaseGlobals.DpiFactor > rect.Width-4)
              {
                Rectangle R2 = new Rectangle(rect.X, 3+(int)(Rad*size.Height+0.5), rect.Width, (int)(size.Height+0.5));
                BaseGlobals.DrawString(g,S2,Font,Color.Black,R2,sf,false);
                S2 = "";
                Rad++;
              }   
              if (S2.Length > 0)
              {
                S2 += " ";
              }
              S2 += P[i];
            }
            if (S2 != "")
            {
              Rectangle R2 = new Rectangle(rect.X, 3+(int)(Rad*size.Height+0.5), rect.Width, (int)(size.Height+0.5));
              BaseGlobals.DrawString(g,S2,Font,Color.Black,R2,sf,false);
            }   
          }
          else
          {
            BaseGlobals.DrawString(g,S,Font,Color.Black,rect,sf,false);
          }
        }
        e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
        g.Dispose();
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread 2 seconds after ShowLabel, clears _show there, and hands the
    /// bounds reset to the UI thread; any exception from Invoke is ignored.
    /// </summary>
    private void TimerExpired(Object obj)
    {
      if (_timer != null)
      {
        _timer.Dispose();
      }
      _timer = null;
      _show = false;
      try
      {
        this.Invoke(_updateDelegate, null);
      }
      catch {}
    }

    private void PopupTimerExpired(Object obj)
    {
      if (_popupTimer != null)
      {
        _popupTimer.Dispose();
      }
      _popupTimer = null;
      
      try
      {
        this.Invoke(_showLabelDelegate, null);
      }
      catch {}
    }

    private void UpdateHandler()
    {
      Bounds = new Rectangle(0,0,0,0);
      Update();
    }

    public delegate void UpdateDelegate();
  }
}
