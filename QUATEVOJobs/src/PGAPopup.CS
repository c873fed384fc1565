using System; 
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using LorvoRa;
using QUATEVOLanguage;
using WxCommunication;
using QUATEVOProtocol;

namespace QUATEVOJobs
{
	/// <summary>
	/// Summary description for PGAPopup.
	/// </summary>
	public class PGAPopup : BaseDlgBox
	{
		#region Controls, Events
		public delegate void PGAPopupEvent();

		private Button			  _okBtn;
		private Button			  _cancelBtn;

		private IncDecBox		     _pgaBox;
		
		private int					 _pga;
		private bool _popupChanged;

		public event PGAPopupEvent PopupClosed;
		#endregion Controls, Events
      
		#region Constructors

		public PGAPopup()
		{          
			Title = QUATEVOStrings.STR("Edit PGA");
			ShowTitleBar = true;

			Width  = BaseGlobals.MultiAdjust(125, true, true);
			Height = BaseGlobals.MultiAdjust(100, true, true);


			Font TimesRoman8 = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);

			_pgaBox = new LorvoRa.IncDecBox(" 0 ");
			_pgaBox.ReadOnly = false;
			_pgaBox.Location = LorvoRa.BaseGlobals.MultiAdjust(new Point(35, 40), true, true, false);
			_pgaBox.InputString = "0";           
			_pgaBox.BackColor = Color.White;
			_pgaBox.FieldMinValues = new double[]{1};
			if (QUATEVODriver.BackdoorEnabled)
				_pgaBox.FieldMaxValues = new double[] { 7 };
			else
				_pgaBox.FieldMaxValues = new double[]{7};
			_pgaBox.WrapFields[0] = true;
			_pgaBox.DisplaySIP = true;

            _okBtn = new Button();
            _okBtn.Text = QUATEVOStrings.STR("OK");
            _okBtn.Font = TimesRoman8;
            _okBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(6, 76, 54, 17), true, true, false);
            _okBtn.BackColor = Color.LightGray;
            _okBtn.Click += new EventHandler(OkBtnClick);

            _cancelBtn = new Button();
            _cancelBtn.Text = QUATEVOStrings.STR("Cancel");
            _cancelBtn.Font = TimesRoman8;
            _cancelBtn.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(64, 76, 54, 17), true, true, false);
            _cancelBtn.BackColor = Color.LightGray;
            _cancelBtn.Click += new EventHandler(CancelBtnClick);

			Controls.Add(_pgaBox);
			
			Controls.Add(_okBtn);
            Controls.Add(_cancelBtn);
		}
		#endregion Constructors

		#region Public Accessors: PGAGain, PopupChanged (2)
		public int PGAGain
		{
			get {return _pgaBox.FieldValues[0];}
			set 
			{
				_pgaBox.InputString = value.ToString();
				_pga = value;
				
			}
		}

		public bool PopupChanged
		{
			get {return _popupChanged;}
		}
		#endregion Public Accessors: PGAGain, PopupChanged

        #region Protected Methods: OnPaintBackground, OnPaint, OnMouseDown, OnMouseUp (4)
        protected override void OnPaintBackground(PaintEventArgs e)
		{                
			Width  = BaseGlobals.MultiAdjust(125, true, true);
			Height = BaseGlobals.MultiAdjust(100, true, true);

			base.OnPaintBackground(e);
		}       
              
		protected override void OnPaint(PaintEventArgs e)
		{             
            Graphics g = Graphics.FromImage(_bitmap);     
			Font TimesRoman8                       = new Font("Tahoma", 8, FontStyle.Bold);
			SolidBrush Black                       = new SolidBrush(Color.Black);
			SolidBrush White                       = new SolidBrush(Color.White);
			base.OnPaint( e );
          
            
			g.Dispose();
		}
           
		protected override void OnMouseDown(MouseEventArgs e)
		{                           
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
		}

        #endregion Protected Methods

        #region Priveate Methods: OkBtnClick, CancelBtnClick (2)
        private void OkBtnClick(object sender, EventArgs e)
		{
			_popupChanged = false;
			if (_pga != _pgaBox.FieldValues[0])
                _popupChanged = true;

			if (PopupClosed != null)
				PopupClosed();
		}

		private void CancelBtnClick(object sender, EventArgs e)
		{
			_popupChanged = false;
			if (PopupClosed != null)
				PopupClosed();
		}
        #endregion Priveate Methods
    }
}
