/*
 * Extends the LorvoRa IncDecBox so that every edit, increment or decrement snaps the field value
 * to a multiple of _resolution. It then rewrites the box text with fixed decimals and zero
 * padding, and raises _IncDecResBoxChanged with the snapped value.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using LorvoRa;

namespace QUATEVOJobs
{
	public class IncDecResBox : IncDecBox
	{
		public double _resolution;
		public int _fieldDigits;

		//Events
		public delegate void IncDecResBoxEvent(int field, int val, double fval);
		public event IncDecResBoxEvent _IncDecResBoxChanged;

		//Constructor
		public IncDecResBox(string formatString) : base(formatString)
		{
			_resolution = 1.0;
			_fieldDigits = 0;
			char c;
			// Counts every digit character in the format string, so "00.0" gives 3;
			// ConvertToInputString uses this count as the padded width.
			for(int i = 0; i < formatString.Length; i++)
			{
				c = formatString[i];
				if(c >= '0' && c <= '9')
					_fieldDigits++;
			}

			this.IncDecBoxChanged += new LorvoRa.IncDecBox.IncDecBoxEvent(this.HandleEditChange);
			this.Incremented += new LorvoRa.IncDecBox.IncDecBoxEvent(this.HandleIncrementChange);
			this.Decremented += new LorvoRa.IncDecBox.IncDecBoxEvent(this.HandleDecrementChange);
		}

		private void HandleEditChange(int field, int value1, double fieldfloat)
		{
			//newvalue2 = _resolution * round(value2 / _resolution)
			double value2 = this._resolution * System.Math.Round(fieldfloat / this._resolution, 0);
			this.InputString = ConvertToInputString(value2);
			// Convert.ToInt32 also rounds to the nearest even integer, so a snapped 1.5 is passed
			// as 2 alongside the exact double.
			if(this._IncDecResBoxChanged != null)
				this._IncDecResBoxChanged(field, System.Convert.ToInt32(value2), value2);
		}

		private void HandleIncrementChange(int field, int value1, double fieldfloat)
		{
			// newvalue2 = _resolution * Ceiling(value2 / _resolution)
			double	value2 = this._resolution * System.Math.Ceiling(fieldfloat / this._resolution);
			this.InputString = ConvertToInputString(value2);
			if (this._IncDecResBoxChanged != null)
				this._IncDecResBoxChanged(field, System.Convert.ToInt32(value2), value2);
		}

		private void HandleDecrementChange(int field, int value1, double fieldfloat)
		{
			// newvalue2 = _resolution * Floor(value2 / _resolution)
			double value2 = this._resolution * System.Math.Floor(fieldfloat / this._resolution);
			this.InputString = ConvertToInputString(value2);
			if (this._IncDecResBoxChanged != null)
				this._IncDecResBoxChanged(field, System.Convert.ToInt32(value2), value2);
		}

		public string ConvertToInputString(double newfloat)
		{
			string s;
			NumberFormatInfo formatInfo = new CultureInfo(QUATEVOLanguage.QUATEVOStrings.STR("en-US"),false).NumberFormat;
			formatInfo.NumberDecimalDigits = this.PrecisionFields[0];
			int fldsize;
			// With PrecisionFields[0] = 1 and _fieldDigits = 3, the width is 3 + 1 + 1 = 5, so 2.5
			// pads to "002.5". A negative value is formatted by its magnitude and the sign goes in
			// front of the padding, giving "-002.5".
			if (this.PrecisionFields[0] == 0)
				fldsize = this._fieldDigits;
			else
				fldsize = this._fieldDigits + this.PrecisionFields[0] + 1;

			if (newfloat >= 0)
			{
				s = System.Math.Round(newfloat, this.PrecisionFields[0]).ToString("F", formatInfo);
				s = s.PadLeft(fldsize, '0');
				return s;
			}
			else
			{
				s = System.Math.Round(-newfloat, this.PrecisionFields[0]).ToString("F", formatInfo);
				s = "-" + s.PadLeft(fldsize, '0');
				return s;
			}
		}
	}
}
