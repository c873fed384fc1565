/*
 * A masked numeric entry control: it lays a format string out as a row of character cells, some
 * holding the digits of numeric fields and the rest fixed characters, paints them itself, and lets
 * the user select digits with the mouse, step them with Increment or Decrement, or overtype them
 * with key presses. Setting FormatString, NegativeFields or PrecisionFields runs Reformat, which
 * rebuilds the cell-state lists, the field start and length arrays, the current string and the
 * selection arrays, then resizes the control. Every edit ends in the CurrentString setter, which
 * parses each field, clamps or wraps it against FieldMinimums and FieldMaximums, reformats it and
 * reassembles the string. Selection is kept in two arrays: handlers write the pending one, and
 * RepaintCells redraws the changed cells and copies it into the painted one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Collections;

namespace LorvoRa
{
  /// <summary>
	/// Numeric input ctrl
	/// </summary>
  public class NumericInput : Control
  {
    #region Events

    // Define the event handlers.
    public delegate void InputCtrlEvent();
    /// <summary>
    /// Raised by Increment after the selected digits have been stepped and the control refreshed,
    /// even when nothing was selected and the text did not change.
    /// </summary>
    public event InputCtrlEvent IncrementEvent;
    /// <summary>
    /// Raised by Decrement under the same rule as IncrementEvent: always after the refresh, whether
    /// or not the text changed.
    /// </summary>
    public event InputCtrlEvent DecrementEvent;
    /// <summary>
    /// Raised by InputKeyPress only when the typed digit differs from the text it replaced; typing
    /// the digit already shown raises nothing.
    /// </summary>
    public event InputCtrlEvent KeyInputEvent;

    #endregion	// Events

    #region Fields

    /// <summary>
    /// Set on a left-button press over an editable control; OnMouseMove extends the selection only
    /// while it is set, and OnMouseUp clears it.
    /// </summary>
    private bool _mousePressed;
    private bool _readOnly;
    /// <summary>
    /// Position within the selected string where the next typed digit goes. It is reset to 0 on
    /// every mouse down and up, and wraps to 0 once it reaches the selection length.
    /// </summary>
    private int _keyPressIndex;
    /// <summary>
    /// Set by OnMouseDown when the user clicks the single selected cell of a field; OnMouseUp then
    /// selects the whole field. Moving the mouse to another cell cancels it.
    /// </summary>
    private bool _selectEntireField;
    /// <summary>
    /// Index of the field to select whole on mouse up, or -1 when none is pending.
    /// </summary>
    private int _entireField;
    /// <summary>
    /// Records that the last out-of-range value was clamped to a maximum, so a second overshoot
    /// wraps to the minimum when the field allows wrapping. There is one flag for all fields, not
    /// one per field.
    /// </summary>
    private bool _alreadyHitMax;
    /// <summary>
    /// Mirror of _alreadyHitMax for values below a minimum: a second undershoot wraps to the
    /// maximum.
    /// </summary>
    private bool _alreadyHitMin;
    private bool _allowKeyInput;

    /// <summary>
    /// Only the first character of each current-culture string is used; the CurrentString setter,
    /// the step methods and InputKeyPress compare text against these characters.
    /// </summary>
    private char _decimalChar;
    private char _negativeChar;
    private char _positiveChar;

    /// <summary>
    /// Anchor cell of a mouse drag; -1 when no drag is in progress.
    /// </summary>
    private int _firstCell;			 // not visible
    /// <summary>
    /// Moving end of a drag selection. OnMouseMove stops it at the first fixed cell, so a drag
    /// never leaves one field.
    /// </summary>
    private int _lastCell;			   // not visible
    /// <summary>
    /// Starts as the format string length; Reformat adds one cell per sign cell and precision+1
    /// cells per decimal part, so it can exceed the format length.
    /// </summary>
    private int _numCells;			   // visible
    /// <summary>
    /// Number of fields: one for each maximal run of digit characters '0' to '9' in the format
    /// string.
    /// </summary>
    private int _numFields;			 // used only for fields

    /// <summary>
    /// Each digit character marks a field cell and its value becomes that cell's initial digit;
    /// every other character is shown unchanged as a fixed cell.
    /// </summary>
    private string _formatString;  // "##:## %"

    /// <summary>
    /// The text shown in the cells, one character per cell, in the order the cells are laid out.
    /// </summary>
    private string _currentString;	 // current string
    /// <summary>
    /// The text as last painted. RepaintCells compares it cell by cell with _currentString; setting
    /// it to null forces a full repaint.
    /// </summary>
    private string _previousString;
    /// <summary>
    /// The non-field characters in display order, taken one per fixed cell when the string is
    /// assembled.
    /// </summary>
    private string _fixedChars;

    /// <summary>
    /// Per-field settings, each resized to _numFields by Reformat with existing values kept at
    /// their index.
    /// </summary>
    private bool[] _wrapFieldsArr;
    private bool[] _negativeFieldsArr;		// allow negative numbers
    /// <summary>
    /// Number of cells after the decimal separator; a value of 0 or less gives the field no decimal
    /// part.
    /// </summary>
    private int[] _precisionFieldsArr;		// -1,0,1,2,3 ...
    /// <summary>
    /// Pixel width of each character of _currentString before BaseGlobals scaling; ResizeInputCtrl
    /// fills it and GetCellNum and RepaintCells read it.
    /// </summary>
    private int[] _charWidthsArr;

    /// <summary>
    /// Start cell of each field in _currentString; for a field that allows negatives this is its
    /// sign cell.
    /// </summary>
    private int[] _fieldIndexArr;
    /// <summary>
    /// Cell count of each field, including any sign cell, decimal separator and fraction digits.
    /// </summary>
    private int[] _fieldLenArr;

    /// <summary>
    /// Per-field range. The CurrentString setter clamps to it, and the property setters keep each
    /// minimum at or below its maximum.
    /// </summary>
    private double[] _fieldMinArr;       // minimum double
    private double[] _fieldMaxArr;     // maximum double
    /// <summary>
    /// Text of each field after the last parse; FieldFloatValues and FieldValues convert it and
    /// GetSelectedStringMax reads it.
    /// </summary>
    private string[] _curFieldsArr;

    /// <summary>
    /// One CellState per cell. Reformat writes the same value into both lists at each position, so
    /// they stay equal in length and content.
    /// </summary>
    ArrayList _cellStateArr;
    ArrayList _updateCellStateArr;
    /// <summary>
    /// positive marks the sign cell of a field that allows negatives and shows a space or the
    /// minus; decimalPt marks the separator cell inside a field.
    /// </summary>
    private enum CellState { numeric, decimalPt, fixedchar, positive, negative }

    /// <summary>
    /// Selection as painted. FieldSelected, StringSelected and GetSelectedString read it, so a
    /// change in the pending array counts here only after the next paint.
    /// </summary>
    bool[] _isCellSelectedArr;
    /// <summary>
    /// Pending selection written by the mouse handlers and step methods; RepaintCells copies each
    /// repainted cell's entry into _isCellSelectedArr.
    /// </summary>
    bool[] _updateIsCellSelectedArr;

    /// <summary>
    /// Off-screen buffer reused between paints and recreated only when the control size changes.
    /// </summary>
    Bitmap _bitmap;

    #endregion	// Fields

    #region Init

    public NumericInput(string formatString, bool readOnly)
    {
      // Reformat, run by the FormatString setter below, builds text with these characters, so they
      // must be set before it.
      _decimalChar = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator[0];
      _negativeChar = NumberFormatInfo.CurrentInfo.NegativeSign[0];
      _positiveChar = NumberFormatInfo.CurrentInfo.PositiveSign[0];

      BackColor = Color.White;

      _mousePressed = false;
      _readOnly = readOnly;
      _selectEntireField = false;
      _entireField = -1;

      _numCells = 0;
      _numFields = 0;
      _firstCell = _lastCell = -1;

      _keyPressIndex = 0;

      _alreadyHitMax = false;
      _alreadyHitMin = false;

      _allowKeyInput = true;

      // Any change to Enabled clears both selection arrays and repaints at once.
      this.EnabledChanged += new EventHandler(NumericInputEnabledChanged);

      // Runs Reformat, which builds every cell array; no other member works before this
      // assignment.
      FormatString = formatString;                        // "##:## %";

      // The font is set last; layout widths come from GetCharWidth's fixed tables, not from this
      // font.
      Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold), true, true);
    }

    #endregion	// Init

    #region Properties

    /// <summary>
    /// Gates only InputKeyPress; Increment, Decrement and mouse selection still work when it is
    /// false.
    /// </summary>
    public bool AllowKeyInput
    {
      get { return _allowKeyInput; }
      set { _allowKeyInput = value; }
    }

    /// <summary>
    /// Numbers fields by counting runs of non-fixed cells from the left and returns the field
    /// holding the first cell selected in either the painted or the pending array, or -1. For
    /// "12:34" without sign cells, cells 0 and 1 are field 0, cell 2 is fixed and cells 3 and 4 are
    /// field 1, so a selection at cell 3 returns 1. Because the pending array is checked, a click
    /// counts before it is painted.
    /// </summary>
    public int FieldSelected
    {
      get
      {
        int selCtrl = -1;

        CellState state;
        bool found = false;

        for (int cell = 0; cell < _cellStateArr.Count; cell++)
        {
          state = (CellState)_cellStateArr[cell];

          if (state == CellState.fixedchar)
          {
            // A fixed cell ends the current field, so the next non-fixed cell starts a new field
            // number.
            found = false;
          }
          else
          {
            if (found == false)
            {
              found = true;
              selCtrl++;
            }
          }

          if (found)
          {
            if (_isCellSelectedArr[cell] || _updateIsCellSelectedArr[cell])
            {
              return selCtrl;
            }
          }
        }
        return -1;	// not found
      }
    }

    /// <summary>
    /// Concatenates every painted-selected character, whether or not the cells are contiguous;
    /// spaces are kept, unlike in GetSelectedString.
    /// </summary>
    public string StringSelected
    {
      get
      {
        string str = "";
        for (int i = 0; i < _isCellSelectedArr.Length; i++)
        {
          if (_isCellSelectedArr[i])
            str += _currentString[i];
        }
        return str;
      }
    }

    /// <summary>
    /// Reading returns the assembled text. Setting parses the value field by field, taking each
    /// field's digits from the first digit found after the previous field. It pads or trims each
    /// field to its layout, clamps or wraps it against the field range, reformats it, reassembles
    /// the string with the fixed characters and repaints. Spaces in the value are not needed,
    /// because each field is found by scanning for digits.
    /// </summary>
    public string CurrentString
    {
      get
      {
        return _currentString;
      }
      set
      {
        int index = 0;

        _currentString = "";
        int field = 0;
        int i;

        string newStr = value;

        // An empty value is replaced by a default built from the cell layout: zeros for digits,
        // the decimal separator, the fixed characters in order, and a space for each sign cell.
        if (newStr == "")
        {
          for (i = 0; i < _cellStateArr.Count; i++)
          {
            switch ((CellState)_cellStateArr[i])
            {
              case CellState.decimalPt:
                newStr += _decimalChar; break;

              case CellState.fixedchar:
                newStr += _fixedChars[index++]; break;

              case CellState.negative:
                newStr += _negativeChar; break;

              case CellState.numeric:
                newStr += '0'; break;

              case CellState.positive:
                newStr += ' '; break;
            }
          }
        }

        int f;
        index = 0;
        // index carries the scan position through newStr, so field f is parsed only from text
        // after the digits consumed by field f-1.
        for (f = 0; f < _numFields; f++)
        {
          string fieldStr = "";
          bool allowNegative = _negativeFieldsArr[f];
          int maxDecimalDigits = _precisionFieldsArr[f];
          int decimalPtIndex = -1;

          // decimalPtIndex receives the position of the first digit at or after index, or stays -1
          // when no digit is left for this field.
          for (i = index; i < newStr.Length; i++)
          {
            if (newStr[i] >= '0' && newStr[i] <= '9')
            {
              decimalPtIndex = i;
              break;
            }
          }

          // maintain one space when the field can become negative and is NOT negative
          if (allowNegative && decimalPtIndex >= 0)
          {
            fieldStr = " ";

            if (decimalPtIndex > 0)
            {
              if (allowNegative && newStr[decimalPtIndex - 1] == _negativeChar)
              {
                fieldStr = "" + _negativeChar; ;
              }
            }
          }

          int fieldLen = _fieldLenArr[f];

          // For a field with a fraction part, the digits before and after the first decimal
          // separator are counted, stopping at the first character that is neither a digit nor
          // that separator.
          if (maxDecimalDigits > 0 && decimalPtIndex >= 0)
          {
            // if decimal point is not present, assume zero digits to the right
            // if more than maxDecimalDigits, truncate by rounding
            int strDecimalPtIndex = -1;
            int strLeftDigits = 0;
            int strRightDigits = 0;
            for (i = decimalPtIndex; i < newStr.Length; i++)
            {
              if (strDecimalPtIndex < 0)
              {
                if (newStr[i] == _decimalChar)
                {
                  strDecimalPtIndex = i;
                  continue;
                }
              }
              if (newStr[i] < '0' || newStr[i] > '9')
              {
                break;
              }

              if (strDecimalPtIndex >= 0)
              {
                strRightDigits++;
              }
              else
              {
                strLeftDigits++;
              }
            }

            // if strDecimalPtIndex < 0 then it is possible that there are not enough correct chars
            if (strDecimalPtIndex >= 0)
            {
              int numDigits = 0;
              bool nonDigitsFound = false;
              // Counts the numeric cells before the decimal cell of this field's layout, which is
              // the number of integer digits the field shows.
              for (i = _fieldIndexArr[f]; i < _fieldIndexArr[f] + fieldLen; i++)
              {
                if ((CellState)_cellStateArr[i] == CellState.decimalPt)
                  break;

                if ((CellState)_cellStateArr[i] == CellState.numeric)
                {
                  numDigits++;
                }
                else
                {
                  if (nonDigitsFound)
                    break;
                }
              }

              if (numDigits > strLeftDigits)
              {
                for (i = strLeftDigits; i < numDigits; i++)
                  fieldStr += "0";
                numDigits = strLeftDigits;
              }

              index = decimalPtIndex;
              for (i = decimalPtIndex; i < (decimalPtIndex + strLeftDigits) && i < newStr.Length; i++)
              {
                fieldStr += newStr[i];
                index++;
              }
              // The separator is written and index moves past it in newStr, so the fraction copy
              // starts at the first fraction digit.
              fieldStr += _decimalChar; index++;

              // Fraction digits are copied until the first non-digit; from then on, and after the
              // text ends, zeros fill up to fieldLen.
              bool ok = true;
              for (i = index; fieldStr.Length < fieldLen; i++)
              {
                if (i < newStr.Length && ok != false)
                {
                  if (newStr[i] >= '0' && newStr[i] <= '9')
                  {
                    fieldStr += newStr[i];
                    index++;
                  }
                  else
                  {
                    ok = false;
                    fieldStr += '0';
                  }
                }
                else
                {
                  fieldStr += '0';
                }
              }
            }
            else if (decimalPtIndex >= 0)
            {
              index = decimalPtIndex;

              bool ok = true;
              for (i = index; fieldStr.Length < fieldLen; i++)
              {
                if (i < newStr.Length && ok != false)
                {
                  if (newStr[i] >= '0' && newStr[i] <= '9')
                  {
                    fieldStr += newStr[i];
                    index++;
                  }
                  else
                  {
                    ok = false;

                    int start = 0;
                    if (fieldStr[0] == _negativeChar)
                      start = 1;

                    fieldStr = fieldStr.Insert(start, "0");
                  }
                }
                else
                {
                  fieldStr += '0';

                  int start = 0;
                  if (fieldStr[0] == _negativeChar)
                    start = 1;

                  fieldStr = fieldStr.Insert(start, "0");
                }
              }
            }
          }
          else if (decimalPtIndex >= 0)
          {
            index = decimalPtIndex;

            bool ok = true;
            for (i = index; fieldStr.Length < fieldLen; i++)
            {
              if (i < newStr.Length && ok != false)
              {
                if (newStr[i] >= '0' && newStr[i] <= '9')
                {
                  fieldStr += newStr[i];
                  index++;
                }
                else
                {
                  ok = false;

                  int start = 0;
                  if (fieldStr[0] == _negativeChar || fieldStr[0] == ' ')
                    start = 1;

                  fieldStr = fieldStr.Insert(start, "0");
                }
              }
              else
              {
                int start = 0;
                if (fieldStr[0] == _negativeChar || fieldStr[0] == ' ')
                    start = 1;

                fieldStr = fieldStr.Insert(start, "0");
              }
            }
          }

          // No digit was left for this field, so it is read as zero.
          if (fieldStr == null || fieldStr == "")
          {
            fieldStr = "0";
            fieldLen++;
          }

          string fieldStr2 = fieldStr;
          bool isNegative = false;
          if (fieldStr[0] == _negativeChar)
          {
            fieldStr2 = fieldStr2.Remove(0, 1);            // remove the negative char
            isNegative = true;
          }

          double fieldStrDoubleValue = Convert.ToDouble(fieldStr2.Trim());

          if (isNegative)
          {
            fieldStrDoubleValue = -fieldStrDoubleValue;
          }

          // The first value above the maximum is clamped to it and sets _alreadyHitMax; a second
          // overshoot while that flag is set jumps to the minimum when the field wraps. Example:
          // range 0..59 with wrap: 60 becomes 59, and the next step up to 60 becomes 0. The flags
          // are changed only in these branches, so an in-range value leaves them as they were.
          if (fieldStrDoubleValue > _fieldMaxArr[f])
          {
            if (_alreadyHitMax && _wrapFieldsArr[f])
            {
              fieldStrDoubleValue = _fieldMinArr[f];
              _alreadyHitMax = false;
              _alreadyHitMin = true;
            }
            else
            {
              fieldStrDoubleValue = _fieldMaxArr[f];
              _alreadyHitMax = true;
            }
          }
          else if (fieldStrDoubleValue < _fieldMinArr[f])
          {
            if (_alreadyHitMin && _wrapFieldsArr[f])
            {
              fieldStrDoubleValue = _fieldMaxArr[f];
              _alreadyHitMin = false;
              _alreadyHitMax = true;
            }
            else
            {
              fieldStrDoubleValue = _fieldMinArr[f];
              _alreadyHitMin = true;
            }
          }

          // When the first digit of the selected sign-capable field is selected, the sign cell's
          // pending selection follows the sign: it is selected for a negative value and cleared
          // otherwise.
          if ((f == FieldSelected) && IsFirstDigitSelected() && _negativeFieldsArr[f])
          {
            if (fieldStrDoubleValue < 0)
            {
              _updateIsCellSelectedArr[_fieldIndexArr[FieldSelected]] = true;
            }
            else
            {
              _updateIsCellSelectedArr[_fieldIndexArr[FieldSelected]] = false;
            }
          }

          // The pattern comes from the cell layout, for example "00.0". The space after the colon
          // becomes part of the custom format, and the next lines remove every space again.
          string format = GetFieldNumericFormat(f);
          fieldStr = string.Format("{0: " + format + "}", fieldStrDoubleValue);
          fieldStr = UpdateDecimalChar(fieldStr);

          // Spaces are stripped, so a positive value in a sign-capable field loses its sign cell
          // until the check below adds a leading space back.
          _curFieldsArr[f] = fieldStr.Replace(" ", "");

          char startChar = _curFieldsArr[f][0];
          //sometimes, the p-m char won't be there

          if (allowNegative && startChar != ' ' && startChar != _negativeChar && startChar != _positiveChar)
          {
            fieldStr = _curFieldsArr[f].Insert(0, " ");
            _curFieldsArr[f] = fieldStr;
          }

        }

        // We got the corrected value for all of the fields )now in strings
        // So, update the current string

        int fieldCount = 0;
        int fixedCount = 0;
        
        // Reassembly walks the cells: a fixed cell takes the next fixed character, and any other
        // cell appends the whole next field text and skips ahead by its length minus one. Field
        // texts must match their layout lengths, or later cells shift.
        for (i = 0; i < _cellStateArr.Count; i++)
        {
          if (fixedCount < _fixedChars.Length)
          {
            if ((CellState)_cellStateArr[i] == CellState.fixedchar)
            {
              _currentString += _fixedChars[fixedCount++];
              continue;
            }
          }

          if (fieldCount < _numFields)
          {
            _currentString += _curFieldsArr[fieldCount];
            i += _curFieldsArr[fieldCount++].Length - 1;
          }
        }
        // Repaints, which also commits any selection change made above.
        UpdateFields();
      }
    }

    /// <summary>
    /// Copies element by element up to the shorter of the two lengths; a maximum below the current
    /// minimum is raised to that minimum. Example: with minimum 0, setting -5 stores 0. Set
    /// minimums first when lowering both.
    /// </summary>
    public double[] FieldMaximums
    {
      get { return _fieldMaxArr; }
      set
      {
        int count;
        for (count = 0; count < value.Length && count < _fieldMaxArr.Length; count++)
        {
          _fieldMaxArr[count] = value[count];
          if (_fieldMaxArr[count] < _fieldMinArr[count])
            _fieldMaxArr[count] = _fieldMinArr[count];
        }
      }
    }

    /// <summary>
    /// Same copy rule as FieldMaximums; a minimum above the current maximum is lowered to that
    /// maximum.
    /// </summary>
    public double[] FieldMinimums
    {
      get { return _fieldMinArr; }
      set
      {
        int count;
        for (count = 0; count < value.Length && count < _fieldMinArr.Length; count++)
        {
          _fieldMinArr[count] = value[count];
          if (_fieldMinArr[count] > _fieldMaxArr[count])
            _fieldMinArr[count] = _fieldMaxArr[count];
        }
      }
    }

    /// <summary>
    /// Substrings of the current text at each field's layout position, including its sign cell,
    /// separator and fraction digits.
    /// </summary>
    public string[] FieldStrings
    {
      get
      {
        string[] strings = new string[NumFields];
        for (int i = 0; i < NumFields; i++)
        {
          strings[i] = _currentString.Substring(_fieldIndexArr[i], _fieldLenArr[i]);
        }
        return strings;
      }
    }

    public double[] FieldFloatValues
    {
      get
      {
        double[] floatValues = new double[NumFields];
        for (int i = 0; i < NumFields; i++)
        {
          string fieldStr = _curFieldsArr[i];
          if (fieldStr[0] == _positiveChar)
          {
            char[] charsToTrim = new char[1] { _positiveChar };
            fieldStr = fieldStr.TrimStart(charsToTrim);
          }
          floatValues[i] = Convert.ToDouble(fieldStr);
        }

        return floatValues;
      }
    }

    /// <summary>
    /// Same parse as FieldFloatValues, then cast to int, which truncates toward zero: 12.7 gives 12
    /// and -3.9 gives -3.
    /// </summary>
    public int[] FieldValues
    {
      get
      {
        int[] intValues = new int[NumFields];
        for (int i = 0; i < NumFields; i++)
        {
          string fieldStr = _curFieldsArr[i];
          if (fieldStr[0] == _positiveChar)
          {
            char[] charsToTrim = new char[1] { _positiveChar };
            fieldStr = fieldStr.TrimStart(charsToTrim);
          }
          double dval = Convert.ToDouble(fieldStr);
          intValues[i] = (int)dval;
        }
        return intValues;
      }
    }

    /// <summary>
    /// Lowest painted-selected cell, or -1; the pending array is not consulted.
    /// </summary>
    public int FirstCellSelected
    {
      get
      {
        for (int cell = 0; cell < _cellStateArr.Count; cell++)
        {
          if (_isCellSelectedArr[cell])
          {
            return cell;
          }
        }
        return -1;
      }
    }

    /// <summary>
    /// Reformat rebuilds the layout and clears the selection; ranges, sign, wrap and precision
    /// settings survive by field index.
    /// </summary>
    public string FormatString
    {
      get { return _formatString; }
      set
      {
        _formatString = value;
        Reformat();
      }
    }

    /// <summary>
    /// A copy is stored and the layout rebuilt, since each sign-capable field gains a sign cell.
    /// </summary>
    public bool[] NegativeFields
    {
      get { return _negativeFieldsArr; }
      set
      {
        _negativeFieldsArr = new bool[value.Length];
        for (int field = 0; field < value.Length; field++)
        {
          _negativeFieldsArr[field] = value[field];
        }
        Reformat();
      }
    }

    public int NumFields
    {
      get { return _numFields; }
    }

    public int NumCells
    {
      get { return _numCells; }
    }

    /// <summary>
    /// Reformat adds precision+1 cells per field, so a change shifts every later cell.
    /// </summary>
    public int[] PrecisionFields
    {
      get { return _precisionFieldsArr; }
      set
      {
        _precisionFieldsArr = new int[value.Length];
        for (int field = 0; field < value.Length; field++)
        {
          _precisionFieldsArr[field] = value[field];
        }
        Reformat();
      }
    }

    /// <summary>
    /// Stops mouse selection, key input and SetInitialSelection; Increment and Decrement do not
    /// check it.
    /// </summary>
    public bool ReadOnly
    {
      get { return _readOnly; }
      set { _readOnly = value; }
    }

    /// <summary>
    /// Stored without Reformat, because wrapping changes only the clamp and step rules, not the
    /// layout.
    /// </summary>
    public bool[] WrapFields
    {
      get { return _wrapFieldsArr; }
      set
      {
        _wrapFieldsArr = new bool[value.Length];
        for (int field = 0; field < value.Length; field++)
        {
          _wrapFieldsArr[field] = value[field];
        }
      }
    }

    #endregion	// Properties

    #region Overrides

    /// <summary>
    /// Left empty because OnPaint fills the whole client area from its bitmap.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
      // nothing here
    }

    /// <summary>
    /// Draws the frame and all cells into _bitmap, then copies the bitmap to the screen in one
    /// call. When BaseGlobals.FullFramework is set it draws a bevelled frame of four system shades,
    /// otherwise a single black rectangle.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      int width = Width;
      int height = Height;

      if (_bitmap == null || _bitmap.Width != width || _bitmap.Height != height)
      {
        _bitmap = new Bitmap(width, height);
      }

      Graphics g = Graphics.FromImage(_bitmap);

      Pen pen = new Pen(Color.White);
      // The grey disabled background is used only when BaseGlobals.FullFramework is set; otherwise
      // a disabled control keeps white cells and only its text turns grey.
      if (!Enabled && BaseGlobals.FullFramework)
      {
        g.Clear(SystemColors.ControlLight);
        pen = new Pen(SystemColors.ControlLight);
      }
      else
      {
        g.Clear(Color.White);
      }

      if (BaseGlobals.FullFramework)
      {
        g.DrawRectangle(pen, 2, 2, width - 5, height - 5);

        pen.Color = Color.White;
        g.DrawLine(pen, 0, height - 1, width - 1, height - 1);         // horizontal
        g.DrawLine(pen, width - 1, height - 1, width - 1, 0);          // vertical

        pen.Color = SystemColors.Control;
        g.DrawLine(pen, 1, height - 2, width - 2, height - 2);        // horizontal
        g.DrawLine(pen, width - 2, height - 2, width - 2, 1);         // vertical

        pen.Color = SystemColors.ControlDarkDark;
        g.DrawLine(pen, 1, 1, width - 3, 1);  // horizontal
        g.DrawLine(pen, 1, 1, 1, height - 3);

        pen.Color = SystemColors.ControlDark;
        g.DrawLine(pen, 0, 0, width - 2, 0);  // horizontal    (top)
        g.DrawLine(pen, 0, 0, 0, height - 2); // vertical      (left)
      }
      else
      {
        g.DrawRectangle(new Pen(Color.Black), 0, 0, width - 1, height - 1);
      }

      // all=true redraws every cell, since the bitmap may have been recreated or cleared.
      RepaintCells(g, true);

      e.Graphics.DrawImage(_bitmap, 0, 0);
      g.Dispose();
    }

    #endregion// Overrides

    #region Misc

    /// <summary>
    /// Rebuilds everything derived from _formatString and the per-field arrays: the field count,
    /// the resized setting arrays, the two cell-state lists, field starts and lengths, initial
    /// field texts, _currentString, default maximums and empty selection arrays, then resizes the
    /// control. Cells are written with an overwrite-or-append pattern, so both state lists stay the
    /// same length.
    /// </summary>
    private void Reformat()
    {
      // A null previous string makes the next RepaintCells redraw every cell.
      if (_previousString != null)
      {
        _previousString = null;
      }

      int ndx = 0;
      char ch = '\0';
      bool inField = false;
      int fieldLen = 0;

      // Get number of fields
      _numFields = 0;
      // Each maximal run of digit characters is one field; "12:34 %" gives 2 fields.
      for (ndx = 0; ndx < _formatString.Length; ndx++)
      {
        ch = _formatString[ndx];
        if (ch >= '0' && ch <= '9')
        {
          if (inField == false)
          {
            inField = true;
            _numFields++;
          }
        }
        else
        {
          if (inField)
          {
            inField = false;
          }
        }
      }

      // Sign, wrap, precision and minimum arrays are resized to the new field count, keeping
      // values at the same index; new slots default to false or 0. The maximum array is resized
      // further down.
      if (_negativeFieldsArr == null)
      {
        _negativeFieldsArr = new bool[_numFields];
      }
      else
      {
        bool[] tempNegArr = new bool[_numFields];
        for (ndx = 0; ndx < _numFields && ndx < _negativeFieldsArr.Length; ndx++)
        {
          fieldLen = _numFields;
          if (fieldLen > _negativeFieldsArr.Length)
          {
            fieldLen = _negativeFieldsArr.Length;
          }

          Array.Copy(_negativeFieldsArr, 0, tempNegArr, 0, fieldLen);
          _negativeFieldsArr = null;
          _negativeFieldsArr = new bool[_numFields];
          Array.Copy(tempNegArr, 0, _negativeFieldsArr, 0, _numFields);
        }
      }

      if (_wrapFieldsArr == null)
      {
        _wrapFieldsArr = new bool[_numFields];
      }
      else
      {
        bool[] tempWrapArr = new bool[_numFields];
        for (ndx = 0; ndx < _numFields && ndx < _wrapFieldsArr.Length; ndx++)
        {
          fieldLen = _numFields;
          if (fieldLen > _wrapFieldsArr.Length)
          {
            fieldLen = _wrapFieldsArr.Length;
          }

          Array.Copy(_wrapFieldsArr, 0, tempWrapArr, 0, fieldLen);
          _wrapFieldsArr = null;
          _wrapFieldsArr = new bool[_numFields];
          Array.Copy(tempWrapArr, 0, _wrapFieldsArr, 0, _numFields);
        }
      }

      if (_precisionFieldsArr == null)
      {
        _precisionFieldsArr = new int[_numFields];
      }
      else
      {
        int[] tempPrecArr = new int[_numFields];
        for (ndx = 0; ndx < _numFields && ndx < _precisionFieldsArr.Length; ndx++)
        {
          fieldLen = _numFields;
          if (fieldLen > _precisionFieldsArr.Length)
          {
            fieldLen = _precisionFieldsArr.Length;
          }

          Array.Copy(_precisionFieldsArr, 0, tempPrecArr, 0, fieldLen);
          _precisionFieldsArr = null;
          _precisionFieldsArr = new int[_numFields];
          Array.Copy(tempPrecArr, 0, _precisionFieldsArr, 0, _numFields);
        }
      }

      if (_fieldMinArr == null)
      {
        _fieldMinArr = new double[_numFields];
      }
      else
      {
        double[] tempMinArr = new double[_numFields];
        for (ndx = 0; ndx < _numFields && ndx < _fieldMinArr.Length; ndx++)
        {
          fieldLen = _numFields;
          if (fieldLen > _fieldMinArr.Length)
          {
            fieldLen = _fieldMinArr.Length;
          }

          Array.Copy(_fieldMinArr, 0, tempMinArr, 0, fieldLen);
          _fieldMinArr = null;
          _fieldMinArr = new double[_numFields];
          Array.Copy(tempMinArr, 0, _fieldMinArr, 0, _numFields);
        }
      }

      // Field positions, lengths and texts are always rebuilt from scratch.
      _fieldIndexArr = new int[_numFields];
      _fieldLenArr = new int[_numFields];

      _curFieldsArr = new string[_numFields];

      _numCells = _formatString.Length;

      _cellStateArr = new ArrayList(_formatString.Length);
      _updateCellStateArr = new ArrayList(_formatString.Length);

      bool canBeNegative = false;
      int maxDecimalDigits = -1;
      inField = false;
      string strField = "";

      int fieldIndex = 0;
      int charIndex = 0;
      fieldLen = 0;
      int fieldStrIndex = 0;

      _fixedChars = "";
      bool decimalPtAdded = false;
      // For each field, format characters are read from fieldStrIndex until the field ends; fixed
      // characters met before it become fixed cells on the way. fieldStrIndex walks the format
      // string and charIndex walks cells, and they drift apart by one for each sign cell and
      // decimal cell added.
      for (int field = 0; field < NumFields; field++)
      {
        canBeNegative = _negativeFieldsArr[field];
        maxDecimalDigits = _precisionFieldsArr[field];
        inField = false;
        bool addDecimalPoint = false;
        strField = "";
        while (charIndex < _numCells)
        {
          ch = _formatString[fieldStrIndex++];
          if (ch >= '0' && ch <= '9')
          {
            fieldLen++;

            if (inField == false)
            {
              inField = true;

              // The field start is recorded before any sign cell is added, so for a sign-capable
              // field the start is the sign cell.
              _fieldIndexArr[field] = charIndex;

              // maintain one space when the field can become negative and is NOT negative
              if (canBeNegative)
              {
                _numCells++;	  // +1 for '-+' field,  1 column wide
                fieldLen++;

                _cellStateArr.Capacity = _numCells;
                if (_cellStateArr.Count > charIndex)
                {
                  _updateCellStateArr[charIndex] = CellState.positive;
                  _cellStateArr[charIndex++] = CellState.positive;
                }
                else
                {
                  _updateCellStateArr.Add(CellState.positive);
                  _cellStateArr.Add(CellState.positive); charIndex++;
                }
                strField += ' ';
              }
            }

            if (_cellStateArr.Count > charIndex)
            {
              _updateCellStateArr[charIndex] = CellState.numeric;
              _cellStateArr[charIndex++] = CellState.numeric;
            }
            else
            {
              _updateCellStateArr.Add(CellState.numeric);
              _cellStateArr.Add(CellState.numeric); charIndex++;
            }
            // The format digit itself becomes the cell's initial text, so "23:59" starts with
            // field texts "23" and "59".
            strField += ch;

            // The field's digits reach the last cell, so a fraction part is added even though no
            // fixed character follows.
            if (charIndex == _numCells && maxDecimalDigits > 0)
            {
              // format is # instead of ## (only 1 digit for a field of 2 size)
              addDecimalPoint = true;
            }
          }
          else
          {
            _fixedChars += ch;

            // A fixed character ends the field. With a fraction part, the decimal cells come first
            // and the fixed cell is added after them through decimalPtAdded; without one, the
            // fixed cell is added and the field is finished.
            if (inField)
            {
              inField = false;
              if (maxDecimalDigits > 0)
              {
                addDecimalPoint = true;
                decimalPtAdded = true;
              }
              else
              {
                if (_cellStateArr.Count > charIndex)
                {
                  _updateCellStateArr[charIndex] = CellState.fixedchar;
                  _cellStateArr[charIndex++] = CellState.fixedchar;
                }
                else
                {
                  _updateCellStateArr.Add(CellState.fixedchar);
                  _cellStateArr.Add(CellState.fixedchar); charIndex++;
                }
                break;
              }
            }
            else
            {
              if (_cellStateArr.Count > charIndex)
              {
                _updateCellStateArr[charIndex] = CellState.fixedchar;
                _cellStateArr[charIndex++] = CellState.fixedchar;
              }
              else
              {
                _updateCellStateArr.Add(CellState.fixedchar);
                _cellStateArr.Add(CellState.fixedchar); charIndex++;
              }
            }
          }

          // Adds one separator cell and precision numeric cells, and extends the field text with
          // the culture separator and zeros. Example: precision 2 on "12" followed by ':' gives
          // cells 1, 2, separator, 0, 0 and then the ':' cell; the field length becomes 5.
          if (addDecimalPoint)
          {
            _numCells += (maxDecimalDigits + 1);
            _updateCellStateArr.Capacity = _numCells;
            _cellStateArr.Capacity = _numCells;
            strField += NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

            if (_cellStateArr.Count > charIndex)
            {
              _updateCellStateArr[charIndex] = CellState.decimalPt;
              _cellStateArr[charIndex++] = CellState.decimalPt;
            }
            else
            {
              _updateCellStateArr.Add(CellState.decimalPt);
              _cellStateArr.Add(CellState.decimalPt); charIndex++;
            }
            fieldLen += (maxDecimalDigits + 1);

            for (int precision = 0; precision < maxDecimalDigits; precision++)
            {
              strField += '0';
              if (_cellStateArr.Count > charIndex)
              {
                _updateCellStateArr[charIndex] = CellState.numeric;
                _cellStateArr[charIndex++] = CellState.numeric;
              }
              else
              {
                _updateCellStateArr.Add(CellState.numeric);
                _cellStateArr.Add(CellState.numeric); charIndex++;
              }
            }
            if (decimalPtAdded)
            {
              decimalPtAdded = false;
              if (_cellStateArr.Count > charIndex)
              {
                _updateCellStateArr[charIndex] = CellState.fixedchar;
                _cellStateArr[charIndex++] = CellState.fixedchar;
              }
              else
              {
                _updateCellStateArr.Add(CellState.fixedchar);
                _cellStateArr.Add(CellState.fixedchar); charIndex++;
              }
            }
            break;
          }
        }
        // fieldLen is reset after storing so the next field counts from zero.
        _fieldLenArr[field] = fieldLen;
        _curFieldsArr[field] = strField;
        fieldLen = 0;
      }

      // no fields left, need to attach just the fixedchar
      if (fieldStrIndex < _formatString.Length)
      {
        for (int i = fieldStrIndex; i < _formatString.Length; i++)
        {
          _fixedChars += _formatString[i];
          _updateCellStateArr.Add(CellState.fixedchar);
          _cellStateArr.Add(CellState.fixedchar);
        }
      }

      // Any cells still missing up to _numCells are filled as fixed cells so the state lists reach
      // the full cell count.
      if (charIndex < _numCells)
      {
        while (charIndex < _numCells)
        {
          _fixedChars += ch;          // ch = the last character read from _formatString

          if (_cellStateArr.Count > charIndex)
          {
            _updateCellStateArr[charIndex] = CellState.fixedchar;
            _cellStateArr[charIndex++] = CellState.fixedchar;
          }
          else
          {
            _updateCellStateArr.Add(CellState.fixedchar);
            _cellStateArr.Add(CellState.fixedchar); charIndex++;
          }
        }
      }

      // We have all of the parts : fields and fixed chars, now we need to form the fixed string
      fieldIndex = 0;
      // Assembles the text: each field's text is placed at its start cell, and a fixed character
      // goes at every other fixed cell.
      int j = 0;
      _currentString = "";
      for (int i = 0; i < _numCells; i++)
      {
        if (fieldIndex < _numFields && i == _fieldIndexArr[fieldIndex])
        {
          _currentString = _currentString + _curFieldsArr[fieldIndex];
          i = i + (_fieldLenArr[fieldIndex++] - 1);
        }
        else
        {
          if ((CellState)_cellStateArr[i] == CellState.fixedchar)
          {
            _currentString = _currentString + _fixedChars[j++];
          }
        }
      }

      double[] dtemp = new double[_numFields];
      if (_fieldMaxArr == null)
      {
        _fieldMaxArr = new double[_numFields];
      }
      else
      {
        for (int i = 0; i < _numFields && i < _fieldMaxArr.Length; i++)
        {
          fieldLen = _numFields;
          if (fieldLen > _fieldMaxArr.Length)
          {
            fieldLen = _fieldMaxArr.Length;
          }

          Array.Copy(_fieldMaxArr, 0, dtemp, 0, fieldLen);
          _fieldMaxArr = null;
          _fieldMaxArr = new double[_numFields];

          Array.Copy(dtemp, 0, _fieldMaxArr, 0, _numFields);
        }
      }

      // Parses the freshly built field texts, which are the format's own digits, so a maximum
      // still at 0 takes that value: "23:59" gives maximums 23 and 59 when none were set.
      dtemp = FieldFloatValues;

      for (int i = 0; i < _numFields; i++)
      {
        if (_fieldMaxArr[i] == 0.0)
        {
          _fieldMaxArr[i] = dtemp[i];
        }
      }

      // Both selection arrays are sized to the new text and cleared.
      _isCellSelectedArr = new bool[_currentString.Length];
      _updateIsCellSelectedArr = new bool[_currentString.Length];
      for (int i = 0; i < _isCellSelectedArr.Length; i++)
      {
        _isCellSelectedArr[i] = _updateIsCellSelectedArr[i] = false;
      }

      ResizeInputCtrl();

    }

    /// <summary>
    /// Replaces every '.' with the culture's decimal separator; where that separator is '.', the
    /// text is unchanged.
    /// </summary>
    public string UpdateDecimalChar(string fieldStr)
    {
      return fieldStr = fieldStr.Replace('.', _decimalChar);
    }

    /// <summary>
    /// Builds a custom numeric pattern for one field from its cells: '0' for each numeric cell and
    /// '.' for the separator cell, skipping the sign cell. Fields are numbered by runs of non-fixed
    /// cells, the same way FieldSelected numbers them. Cells [positive, numeric, numeric,
    /// decimalPt, numeric] give "00.0"; an unknown field index gives null.
    /// </summary>
    public string GetFieldNumericFormat(int field)
    {
      string format = "";
      int index = -1;
      bool inField = false;
      CellState state = CellState.fixedchar;

      for (int cell = 0; cell < _cellStateArr.Count; cell++)
      {
        state = (CellState)_cellStateArr[cell];
        if (state != CellState.fixedchar)
        {
          if (inField == false)
          {
            index++;
            inField = true;
          }

          if (index == field)
          {
            if (state == CellState.numeric)
              format += '0';

            if (state == CellState.decimalPt)
              format += '.';
          }
        }
        else
        {
          inField = false;
        }
      }

      if (format == null || format == "")
      {
        return null;
      }

      return format;
    }

    /// <summary>
    /// Width is the sum of each character's table width plus one pixel of gap, with 6 pixels of
    /// margin on each side, and height is 20; both pass through BaseGlobals.DpiAdjust and Zoom.
    /// Example: "12:34" gives 4×7+3 = 31, so 43 before adjustment.
    /// </summary>
    public void ResizeInputCtrl()
    {
      int totalWidth = 0;
      _charWidthsArr = new int[_currentString.Length];

      for (int charIndex = 0; charIndex < _currentString.Length; charIndex++)
      {
        _charWidthsArr[charIndex] = GetCharWidth (_currentString[charIndex]);
        totalWidth += _charWidthsArr[charIndex];
        totalWidth++;
      }

      Size = new System.Drawing.Size(BaseGlobals.Zoom(BaseGlobals.DpiAdjust(6 + totalWidth + 6)), BaseGlobals.Zoom(BaseGlobals.DpiAdjust(20)));
    }

    /// <summary>
    /// Does nothing when read-only or when any cell is already painted-selected; otherwise it
    /// selects every cell of field 0, including its sign cell, and repaints.
    /// </summary>
    public void SetInitialSelection()
    {
      if (ReadOnly)
        return;

      for (int index = 0; index < CurrentString.Length; index++)
      {
        if (_isCellSelectedArr[index])
        {
          return;
        }
      }

      // first click, 0th index defaults to being (should be) selected

      for (int i = _fieldIndexArr[0]; i < (_fieldIndexArr[0] + _fieldLenArr[0]); i++)
      {
        _updateIsCellSelectedArr[i] = true;
      }

      UpdateFields();
    }

    /// <summary>
    /// Has an event-handler signature so it can be attached to other controls' events; it clears
    /// the pending flag only for painted-selected cells.
    /// </summary>
    public void ClearSelections(object sender, EventArgs e)
    {
      for (int index = 0; index < CurrentString.Length; index++)
      {
        if (_isCellSelectedArr[index])
        {
          _updateIsCellSelectedArr[index] = false;
        }
      }
      UpdateFields();
    }

    /// <summary>
    /// Refresh paints at once, which is where pending selection changes are drawn and committed.
    /// </summary>
    public void UpdateFields()
    {
      Refresh();
    }

    /// <summary>
    /// An empty result means nothing was selected, and the text is left as is.
    /// </summary>
    public void Increment()
    {
      string str = IncrementSelectedString();
      if (str != "")
      {
        SetSelectedString(str);
      }
      Refresh();

      if (this.IncrementEvent != null)
      {
        IncrementEvent();
      }
    }
  
    public void Decrement()
    {
      string str = DecrementSelectedString();
      if (str != "")
      {
        SetSelectedString(str);
      }
      Refresh();

      if (this.DecrementEvent != null)
      {
        DecrementEvent();
      }
    }

    /// <summary>
    /// Collects the contiguous run of painted-selected cells from the first selected one and
    /// removes spaces: a selected " 05" gives "05".
    /// </summary>
    public string GetSelectedString()
    {
      string str = "";
      int index;
      int iStart = FirstCellSelected;

      for (index = iStart; (index >= 0) && (index < (_isCellSelectedArr.Length)); index++)
      {
        if (_isCellSelectedArr[index] == true)
        {
          str += _currentString[index];
        }
        else
        {
          break;
        }
      }
      str = str.Replace(" ", "");
      return str;
    }
    
    /// <summary>
    /// Text that does not parse shows a message box and returns 0.
    /// </summary>
    public double GetSelectedValue()
    {
      string str = GetSelectedString();
      double val = 0;
      try
      {
        val = Convert.ToDouble(str);
      }
      catch
      {
        MessageBox.Show("Exception in GetSelectedValue()");
      }

      return val;
    }

    /// <summary>
    /// Overlays str, in order, onto the cells selected in either array; selected cells beyond its
    /// length and all other cells keep their characters. Spaces are removed and the result goes
    /// through the CurrentString setter, which reparses, clamps and reformats every field.
    /// </summary>
    public void SetSelectedString(string str)
    {
      // assumes that the incoming string (IncrementSelectedString or DecrementSelectedString) 
      // is always the correct size

      string strDest = "";
      int index = 0;
      for (int i = 0; i < _currentString.Length; i++)
      {
        if ((_isCellSelectedArr[i] || _updateIsCellSelectedArr[i]) && index < str.Length)
        {
          strDest += str[index++];
        }
        else
        {
          strDest += _currentString[i];
        }
      }

      strDest = strDest.Replace(" ", "");
      CurrentString = strDest;
    }

    /// <summary>
    /// Finds the selected field's first digit cell, stepping past a sign cell, and reports whether
    /// it is painted-selected. Selecting this cell gives the step methods their sign-aware path.
    /// </summary>
    private bool IsFirstDigitSelected()
    {
      int field = FieldSelected;
      if (field >= 0)
      {
        int firstDigitIndex = _fieldIndexArr[field];

        if (_negativeFieldsArr[field])
        {
          // if the cell is a negative sign, see if we also need to skip over it

          if ((CellState)_updateCellStateArr[firstDigitIndex] == CellState.positive ||
              (CellState)_updateCellStateArr[firstDigitIndex] == CellState.negative)
            firstDigitIndex++;
        }

        if (_isCellSelectedArr[firstDigitIndex])
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Parses the painted selection after removing spaces and reports whether it is below zero.
    /// </summary>
    private bool IsSelectedStringNegative()
    {
      string str = StringSelected;
      str = str.Replace(" ", "");

      double val = Convert.ToDouble(str);
      if (val < 0)
        return true;

      return false;
    }

    /// <summary>
    /// Adds one to the selected digits like an odometer, from the rightmost digit leftward,
    /// stopping as soon as no carry remains. When the field's first digit is selected the step is
    /// sign-aware; otherwise the carry is confined to the selected digits. A failure inside shows a
    /// message box and returns the text as it stood at that point.
    /// </summary>
    private string IncrementSelectedString()
    {
      string str = GetSelectedString();
      if (str == "")
      {
        return str;
      }
      
      try
      {
        bool incDigit = true;
        int digit = 0;
        int digitIndex = 0;
        int d;

        // FieldSelected must be at least 0 here; an index of -1 throws and ends in the catch
        // below.
        bool wrapField = _wrapFieldsArr[FieldSelected];

        if (IsFirstDigitSelected() == true)
        {
          incDigit = true;
          digit = 0;
          digitIndex = 0;

          double val = Convert.ToDouble(str);
          bool isNegative = _negativeFieldsArr[FieldSelected];
          
          bool valnegsign = false;

          // Incrementing a negative value shrinks its magnitude, so on this path digits are
          // decremented instead.
          if (val < 0 && isNegative)
          {
            valnegsign = true;
          }
          else
          {
            valnegsign = false;
          }

          d = 0;
          // d skips a leading minus so the digit walk never reaches it.
          if (str[0] < '0' || str[0] > '9')
          {
            d++;
          }

          for (int index = str.Length - 1; index >= d && incDigit != false; index--)
          {
            char ch2 = str[index];
            if (ch2 >= '0' && ch2 <= '9')
            {
              digit = Convert.ToInt32(ch2) - '0';
              if (incDigit)
              {
                if (valnegsign)
                {
                  digit--;
                }
                else
                {
                  digit++;
                }
                incDigit = false;
              }

              // A digit below zero can only come from the negative path: borrow from the left when
              // a digit remains there; at the leftmost digit it becomes 0, or 9 when the field
              // wraps.
              if (digit < 0)
              {
                if (index > d)
                {
                  digit = 9;
                  incDigit = true;
                }
                else
                {
                  if (!valnegsign && isNegative)
                  {
                    digit = (-digit);
                  }
                  else
                  {
                    digit = 0;
                    if (wrapField)
                    {
                      digit = 9;
                    }
                  }
                }

              }
              else if (digit > 9)
              {
                incDigit = true;
                digit = 0;
                if (wrapField == false)
                {
                  digit = 9;
                  if (index > 0)
                  {
                    for (int i = 0; i < index; i++)
                    {
                      if (str[i] != ' ' && str[i] != _negativeChar && str[i] != '9')
                      {
                        digit = 0;
                      }
                    }
                  }
                }
              }
              // Replaces the character at index with the new digit.
              string newStr = digit.ToString();
              str = str.Insert(index, newStr);
              str = str.Remove(index + newStr.Length, 1);

              // A negative value whose digits all became zero loses its sign: "-01" steps to "-00"
              // and then to " 00", and the sign cell's pending selection is cleared.
              bool allNeg0 = true;

              int k = 0;
              if (valnegsign && str[0] == _negativeChar)
              {
                k++;
              }

              for (; k < str.Length; k++)
              {
                if (str[k] != '0')
                {
                  allNeg0 = false;
                }
              }

              if (valnegsign)
              {
                if (allNeg0)
                {
                  valnegsign = false;
                }
              }

              // Adds or removes the minus to match valnegsign and selects or deselects the sign
              // cell so that SetSelectedString writes the minus into it.
              if (valnegsign && str[0] != _negativeChar)
              {
                string negStr = "";
                negStr += _negativeChar;

                str = str.Insert(0, negStr);
                _updateIsCellSelectedArr[_fieldIndexArr[FieldSelected]] = true;
              }
              else if (!valnegsign && str[0] == _negativeChar)
              {
                str = str.Remove(0, 1);
                str = str.Insert(0, " ");
                _updateIsCellSelectedArr[_fieldIndexArr[FieldSelected]] = false;
              }
            }
          }
        }
        else
        {
          incDigit = true;
          digit = 0;
          digitIndex = 0;
          for (int index = str.Length - 1; index >= 0 && incDigit != false; index--)
          {
            char ch2 = str[index];
            if (ch2 >= '0' && ch2 <= '9')
            {
              digit = Convert.ToInt32(ch2) - '0';
              if (incDigit)
              {
                digit++;
                incDigit = false;
              }

              if (digit < 0)
              {
                digit = 9;
                if (index > 0)
                {
                  incDigit = true;
                }
              }
              else if (digit > 9)
              {
                incDigit = true;
                digit = 0;
                if (wrapField == false)
                {
                  digit = 9;
                  if (index > 0)
                  {
                    for (int i = 0; i < index; i++)
                    {
                      if (str[i] != ' ' && str[i] != _negativeChar && str[i] != '9')
                      {
                        digit = 0;
                      }
                    }
                  }
                }
              }
              string newStr = digit.ToString();
              str = str.Insert(index, newStr);
              str = str.Remove(index + newStr.Length, 1);
            }
          }
        }
      }
      catch
      {
        MessageBox.Show("Exception: DecrementSelectedString()");
      }
      return str;
    }
    
    /// <summary>
    /// Subtracts one from the selected digits with the same structure as IncrementSelectedString.
    /// On the sign-aware path, a value of zero or less in a sign-capable field counts as negative,
    /// so decrementing " 00" increments its magnitude: "00" becomes "01" and then "-01" with the
    /// sign cell selected.
    /// </summary>
    private string DecrementSelectedString()
    {
      string str = GetSelectedString();
      if (str == "")
      {
        return str;
      }

      try
      {
        bool decDigit = true;
        int digit = 0;
        int digitIndex = 0;

        int d;

        bool wrapField = _wrapFieldsArr[FieldSelected];

        if (IsFirstDigitSelected() == true)
        {
          decDigit = true;
          digit = 0;
          digitIndex = 0;

          double val = Convert.ToDouble(str);
          bool isNegative = _negativeFieldsArr[FieldSelected];

          bool valnegsign = false;

          if (val <= 0 && isNegative)
          {
            valnegsign = true;
          }
          else
          {
            valnegsign = false;
          }

          d = 0;
          if (str[0] < '0' || str[0] > '9')
          {
            d++;
          }

          for (int index = str.Length - 1; index >= d && decDigit != false; index--)
          {
            char ch2 = str[index];
            if (ch2 >= '0' && ch2 <= '9')
            {
              digit = Convert.ToInt32(ch2) - '0';
              if (decDigit)
              {
                if (valnegsign)
                {
                  digit++;
                }
                else
                {
                  digit--;
                }
                decDigit = false;
              }

              // A borrow on the positive path. Without wrap, the digit becomes 9 only if some
              // digit to its left is above 0, otherwise 0, so "10" becomes "09" and the value does
              // not drop below zero.
              if (digit < 0)
              {
                if (index > d)
                {
                  digit = 9;
                  if (wrapField == false)
                  {
                    digit = 0;
                    for (int i = 0; i < index; i++)
                    {
                      if (str[i] > '0' && str[i] <= '9')
                      {
                        digit = 9;
                      }
                    }
                  }
                  decDigit = true;
                }
                else
                {
                  // The leftmost digit went below zero: a sign-capable field that was positive
                  // turns negative with the digit's magnitude; otherwise it becomes 0, or 9 when
                  // the field wraps.
                  if (!valnegsign && isNegative)
                  {
                    digit = (-digit);

                    valnegsign = true;

                  }
                  else
                  {
                    digit = 0;
                    
                    if (wrapField)
                    {
                      digit = 9;
                    }
                  }
                }

              }
              else if (digit > 9)
              {
                if (index > d)
                {
                  bool allNines = true;

                  int k = 0;
                  if (valnegsign && str[0] == _negativeChar)
                  {
                    k++;
                  }

                  for (; k < str.Length; k++)
                  {
                    if (str[k] != '9')
                    {
                      allNines = false;
                    }
                  }

                  digit -= 10;
                  if (allNines)
                  {
                    digit = 9;
                  }

                  decDigit = true;
                }
                else
                {
                  digit = 9;
                  if (valnegsign && wrapField)
                  {
                    valnegsign = false;
                  }
                  else
                  {
                    if (wrapField)
                    {
                      if (isNegative)
                      {
                        valnegsign = true;
                      }
                    }
                  }
                }
              }

              string newStr = digit.ToString();
              str = str.Insert(index, newStr);
              str = str.Remove(index + newStr.Length, 1);
              
              if (valnegsign && str[0] != _negativeChar)
              {
                string negStr = "";
                negStr += _negativeChar;

                str = str.Insert(0, negStr);
                _updateIsCellSelectedArr[_fieldIndexArr[FieldSelected]] = true;
              }
              else if (!valnegsign && str[0] == _negativeChar)
              {
                str = str.Remove(0, 1);
                str = str.Insert(0, " ");
                _updateIsCellSelectedArr[_fieldIndexArr[FieldSelected]] = false;
              }
            }
          }
        }
        else
        {
          // The first digit is not selected: plain decrement, with a borrow that turns 0 into 9
          // and moves left within the selected digits.
          decDigit = true;
          digit = 0;
          digitIndex = 0;
          for (int index = str.Length - 1; index >= 0 && decDigit != false; index--)
          {
            char ch2 = str[index];
            if (ch2 >= '0' && ch2 <= '9')
            {
              digit = Convert.ToInt32(ch2) - '0';
              if (decDigit)
              {
                digit--;
                decDigit = false;
              }

              if (digit < 0)
              {
                digit = 9;
                if (index > 0)
                {
                  decDigit = true;
                }
              }
              else if (digit > 9)
              {
                decDigit = true;
                digit -= 10;
              }
              string newStr = digit.ToString();
              str = str.Insert(index, newStr);
              str = str.Remove(index + newStr.Length, 1);
            }
          }
        }
      }
      catch
      {
        MessageBox.Show("Exception: DecrementSelectedString()");
      }
      return str;
    }

    /// <summary>
    /// Maps the selected cells onto the field maximum's text by offset within the field; a
    /// sign-capable field with a non-negative maximum gets a leading space for its sign cell.
    /// Characters are taken by offset, so the result lines up only when the maximum's text is as
    /// long as the field. Returns null when no field is selected.
    /// </summary>
    public string GetSelectedStringMax()
    {
      int field = FieldSelected;
      if (field < 0)
      {
        return null;
      }
      string maxString = _fieldMaxArr[field].ToString();
      if (_negativeFieldsArr[field] && _fieldMaxArr[field] >= 0)
      {
        maxString = " " + maxString;
      }

      string str = _curFieldsArr[field].ToString();
      string selStr = "";
      int index2 = FirstCellSelected - _fieldIndexArr[field];
      for (int index1 = FirstCellSelected; index1 < _isCellSelectedArr.Length; index1++)
      {
        if (_isCellSelectedArr[index1] != true)
        {
          break;
        }
        selStr += maxString[index2];
        index2++;
      }
      return selStr;
    }

    /// <summary>
    /// Indexes the min's ToString() by offset within the field, not by absolute cell number.
    /// </summary>
    public string GetSelectedStringMin()
    {
      // Unlike GetSelectedStringMax, returns "" rather than null when no field is selected; it
      // also collects non-contiguous selected cells up to the end of the field's text.
      int field = FieldSelected;
      if (field < 0)
      {
        return "";
      }
      string minString = _fieldMinArr[field].ToString();
      if (_negativeFieldsArr[field] && _fieldMinArr[field] >= 0)
      {
        minString = " " + minString;
      }

      string str = _curFieldsArr[field].ToString();
      string selStr = "";
      for (int index = FirstCellSelected; index < _fieldIndexArr[field] + str.Length; index++)
      {
        if (_isCellSelectedArr[index] == true)
        {
          selStr += minString[index - _fieldIndexArr[field]];
        }
      }
      return selStr;
    }

    /// <summary>
    /// Resets the key position, then on a left click over a non-fixed, non-space cell replaces the
    /// pending selection. Clicking the single selected cell of a field arms whole-field selection
    /// for mouse up; clicking inside a wider selection narrows it to that cell; clicking an
    /// unselected cell selects just that cell and anchors a drag there.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      _keyPressIndex = 0;
      if (_readOnly)
      {
        return;
      }
      if (e.Button == MouseButtons.Left)
      {
        base.OnMouseDown(e);

        int cell = GetCellNum(new Point(e.X, e.Y));
        if ((CellState)_cellStateArr[cell] != CellState.fixedchar && _currentString[cell] != ' ')
        {
          for (int index = 0; index < NumCells; index++)
          {
            _updateIsCellSelectedArr[index] = false;
          }

          if (_isCellSelectedArr[cell])	// cell was already selected, check if all selected
          {
            int fldindex = -1;
            // Picks the last field whose start is at or before the clicked cell, which is the
            // field containing it.
            for (int i = 0; i < _fieldIndexArr.Length; i++)
            {
              if (cell >= _fieldIndexArr[i])
              {
                fldindex = i;
              }
            }

            int count = 0;
            for (int i = _fieldIndexArr[fldindex]; i < (_fieldIndexArr[fldindex] + _fieldLenArr[fldindex]); i++)
            {
              // The minus is not counted, so a lone digit selected together with the minus still
              // counts as a single-cell selection.
              if (_isCellSelectedArr[i] && _currentString[i] != _negativeChar)
              {
                count++;
              }
            }
            if (count == 1)
            {
              _selectEntireField = true;
              _entireField = fldindex;
            }

            if (count > 1)
            {
              _firstCell = _lastCell = cell;
              for (int index = _fieldIndexArr[fldindex]; index < (_fieldIndexArr[fldindex] + _fieldLenArr[fldindex]); index++)
              {
                _updateIsCellSelectedArr[index] = false;
                if (index == cell)
                {
                  _updateIsCellSelectedArr[index] = true;
                }
              }
            }
          }
          else
          {
            _updateIsCellSelectedArr[cell] = true;

            if (_negativeFieldsArr != null && _negativeFieldsArr.Length > FieldSelected)
            {
              if (_negativeFieldsArr[FieldSelected] == true)
              {
                if (cell > 0 && cell < _fieldIndexArr[FieldSelected])
                {
                  cell--;
                  _updateIsCellSelectedArr[cell] = false;
                }
              }
            }
            _firstCell = cell;
          }
        }

        // Keeps the minus selected together with the first digit before painting.
        SelectNegativeSign();
        UpdateFields();

        _mousePressed = true;
      }
    }

    /// <summary>
    /// When the selected field shows a minus and either the minus or the cell after it is
    /// pending-selected, both are selected, so a sign and its first digit are always stepped and
    /// overtyped together.
    /// </summary>
    void SelectNegativeSign()
    {
      if (FieldSelected >= 0)
      {
        if (_negativeFieldsArr != null && _negativeFieldsArr.Length > FieldSelected
            && _negativeFieldsArr[FieldSelected] == true)
        {
          int i = _fieldIndexArr[FieldSelected];
          if (_currentString[i] == _negativeChar)
          {
            if (_updateIsCellSelectedArr[i] || _updateIsCellSelectedArr[i + 1])
            {
              _updateIsCellSelectedArr[i] = _updateIsCellSelectedArr[i + 1] = true;
            }
          }
        }
      }
    }

    /// <summary>
    /// Completes a pending whole-field selection from the field start, skipping a sign cell that
    /// shows a space, up to the cell before start+length; the drag anchors are reset either way.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      _keyPressIndex = 0;

      if (_readOnly)
      {
        return;
      }

      if (e.Button == MouseButtons.Left && _mousePressed)
      {
        _mousePressed = false;

        int cell = GetCellNum(new Point(e.X, e.Y));

        if ((CellState)_updateCellStateArr[cell] == CellState.fixedchar)
        {
          return;
        }

        if (_selectEntireField && _entireField >= 0)
        {
          _firstCell = _fieldIndexArr[_entireField];
          if (_currentString[_firstCell] == ' ')
          {
            _firstCell++;
          }
          _lastCell = (_fieldIndexArr[_entireField] + (_fieldLenArr[_entireField]));

          for (int i = _firstCell; i < _lastCell; i++)
          {
            _updateIsCellSelectedArr[i] = true;
          }

          UpdateFields();

          _selectEntireField = false;
          _entireField = -1;
        }

        _firstCell = _lastCell = -1;
      }
    }

    /// <summary>
    /// While the button is held, extends the pending selection from the anchor toward the cursor,
    /// stopping at the first fixed cell so it stays inside one field. Cursor positions over fixed
    /// cells, spaces or cells before the selected field's start are ignored.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (_readOnly)
      {
        return;
      }
      if (_mousePressed && e.Button == MouseButtons.Left)
      {
        // Get the cell number where the mouse currently is
        int cell = GetCellNum(new Point(e.X, e.Y));
        if (cell != _firstCell)
        {
          _selectEntireField = false;
          _entireField = -1;
        }
        if ((CellState)_updateCellStateArr[cell] == CellState.fixedchar || _currentString[cell] == ' ')
        {
          return;
        }
        int field = FieldSelected;
        if (field >= 0 && cell < _fieldIndexArr[field])
        {
          return;
        }

        if (_firstCell < 0)
        {
          _firstCell = cell;
          _lastCell = cell;
        }
        else if (_firstCell <= cell)
        {
          // Walks from the anchor toward the cursor; _lastCell ends at the last non-fixed cell
          // reached.
          for (int i = _firstCell; i <= cell; i++)
          {
            if ((CellState)_updateCellStateArr[i] == CellState.fixedchar)
            {
              break;
            }
            _lastCell = i;
          }
        }
        else if (_firstCell > cell)
        {
          for (int i = _firstCell; i >= cell; i--)
          {
            if ((CellState)_updateCellStateArr[i] == CellState.fixedchar)
            {
              break;
            }
            _lastCell = i;
          }
        }

        // Every non-fixed cell between the two anchors, inclusive in either order, becomes
        // pending-selected and every other non-fixed cell is cleared; fixed cells are left as they
        // are.
        for (int index = 0; index < NumCells; index++)		// _currentString.Length
        {
          if ((CellState)_cellStateArr[index] != CellState.fixedchar)
          {
            if (_lastCell <= _firstCell)
            {
              if (index > _firstCell || index < _lastCell)
              {
                _updateIsCellSelectedArr[index] = false;
              }
              else if (index <= _firstCell && index >= _lastCell)
              {
                _updateIsCellSelectedArr[index] = true;
              }
            }
            else
            {
              if (index < _firstCell || index > _lastCell)
              {
                _updateIsCellSelectedArr[index] = false;
              }
              else if (index >= _firstCell && index <= _lastCell)
              {
                _updateIsCellSelectedArr[index] = true;
              }
            }
          }
        }

        SelectNegativeSign();
        UpdateFields();
      }
    }

    /// <summary>
    /// Hit test: subtracts the adjusted left margin of 7, then adds each cell's adjusted width plus
    /// one and returns the first cell whose right edge reaches the point; points left of the margin
    /// map to cell 0, and points past the end map to the last cell. Example with widths unchanged
    /// by BaseGlobals on "12:34": x offset 15 passes edges 7 and 14, then reaches 17, giving cell
    /// 2.
    /// </summary>
    private int GetCellNum(Point pt)
    {
      int dx = (pt.X - (BaseGlobals.Zoom(BaseGlobals.DpiAdjust(7))));
      if (dx < 0)
      {
        dx = 0;
      }

      int retCell = 0;

      int startx = BaseGlobals.Zoom(BaseGlobals.DpiAdjust((_charWidthsArr[0] + 1)));

      for (int i = 1; i < NumCells; i++)
      {
        if (startx >= dx)
        {
          return retCell;
        }

        startx += BaseGlobals.Zoom(BaseGlobals.DpiAdjust((_charWidthsArr[i] + 1)));
        retCell++;
      }

      return retCell;
    }

    /// <summary>
    /// Draws each cell left to right from x=6, advancing by its table width plus one to match
    /// ResizeInputCtrl. A cell is redrawn only when its pending selection differs from the painted
    /// one, its character changed, or all is set; redrawing it commits the pending selection.
    /// Selected cells get a highlight fill with white text.
    /// </summary>
    private void RepaintCells(Graphics g, bool all)
    {
      int x = 0;
      int y = 3;

      // Height of each cell's fill: the control height divided by BaseGlobals.ZoomFactor ×
      // DpiFactor, less 6.
      int cellWidth = (int)(Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor) - 6);

      Color grayColor = SystemColors.ControlLight;
      Color whiteColor = Color.White;
      Color highlightColor = SystemColors.Highlight;
      Color blackColor = Color.Black;

      Color normalCellColor = whiteColor;
      Color normalFontColor = blackColor;
      
      // While disabled, the pending selection is reset to the painted one, so the selection cannot
      // change on screen; text is drawn in the grey text colour.
      if (!Enabled)
      {
        if (BaseGlobals.FullFramework)
        {
          normalCellColor = grayColor;
        }
        normalFontColor = SystemColors.GrayText;
        for (int cell = 0; cell < NumCells; cell++)
        {
          _updateIsCellSelectedArr[cell] = _isCellSelectedArr[cell];
        }
      }
      
      x = 6;

      // The first paint after Reformat, or after construction, redraws every cell.
      if (_previousString == null)
      {
        _previousString = _currentString;
        all = true;
      }

      for (int cell = 0; cell < NumCells; cell++)
      {
        // _previousString is compared per cell, so it must be as long as _currentString; Reformat
        // sets it to null whenever the layout changes.
        if (_updateIsCellSelectedArr[cell] != _isCellSelectedArr[cell] || _previousString[cell] != _currentString[cell] || all == true)
        {
          int incx = 0;
          // Without BaseGlobals.FullFramework the fill is shifted 2 pixels left.
          if (!BaseGlobals.FullFramework)
            incx = -2;

          if (_updateIsCellSelectedArr[cell] == false)
          {
            char ch = _currentString[cell];
            BaseGlobals.FillRectangle(g, normalCellColor, x + 2 + incx, y, GetCharWidth(ch) + 1, cellWidth, false);
            string chStr = new string(ch, 1);                   // create a ch into a centered string
            g.DrawString(chStr, Font, new SolidBrush(normalFontColor), BaseGlobals.MultiAdjust(x, true, true), BaseGlobals.MultiAdjust(y, true, true));
          }
          else
          {
            char ch = _currentString[cell];
            BaseGlobals.FillRectangle(g, highlightColor, x + 2 + incx, y, GetCharWidth(ch) + 1, cellWidth, false);
            string chStr = new string(ch, 1);                   // create a ch into a centered string
            g.DrawString(chStr, Font, new SolidBrush(whiteColor), BaseGlobals.MultiAdjust(x, true, true), BaseGlobals.MultiAdjust(y, true, true));
          }
          _isCellSelectedArr[cell] = _updateIsCellSelectedArr[cell];
        }
        x += _charWidthsArr[cell] + 1;
      }

      _previousString = _currentString;
    }

    #endregion // Misc

    #region Action Methods

    /// <summary>
    /// Overtypes the selected digits one at a time. A typed digit replaces the character at
    /// _keyPressIndex, skipping a leading minus or a separator at that position. Example: selection
    /// "12", typing '5' gives "52", then '7' gives "57", and the index wraps to 0. The result goes
    /// through SetSelectedString, so range clamping can change what was typed.
    /// </summary>
    public void InputKeyPress(KeyPressEventArgs e)
    {
      // A box that takes no key input (AllowKeyInput false) changes only through its arrows.
      if (_readOnly || !_allowKeyInput)
      {
        return;
      }

      char ch = (char)e.KeyChar;
      if (ch >= '0' && ch <= '9')
      {
        bool hasPrefix = false;
        bool hasDecimalPoint = false;
        string str = GetSelectedString();
        string matchStr = "";
        int len = str.Length;
        if (len > 0)
        {
          for (int i = 0; i < len; i++)
          {
            if (i == _keyPressIndex)
            {
              if (i == 0 && str[i] == _negativeChar)
              {
                hasPrefix = true;
                matchStr += _negativeChar;
                i++;
              }

              if (str[i] == _decimalChar)
              {
                hasDecimalPoint = true;
                matchStr += _decimalChar;
                i++;
              }

              matchStr += ch;
            }
            else
            {
              matchStr += str[i];
            }
          }

          SetSelectedString(matchStr);
          Refresh();
          
          // The index steps past the digit written and past any minus or separator skipped, so the
          // next key goes to the following digit.
          _keyPressIndex++;
          if (hasPrefix)
          {
            _keyPressIndex++;
          }
          if (hasDecimalPoint)
          {
            _keyPressIndex++;
          }

          if (_keyPressIndex >= len)
          {
            _keyPressIndex = 0;
          }

          // Compared with the text before clamping, so a digit that gets clamped back still raises
          // the event.
          if (str != matchStr)
          {
            if (this.KeyInputEvent != null)
            {
              this.KeyInputEvent();
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears both selection arrays, then Invalidate followed by Update repaints at once.
    /// </summary>
    private void NumericInputEnabledChanged(Object sender, EventArgs e)
    {
      for (int index = 0; index < _updateIsCellSelectedArr.Length; index++)
      {
        _updateIsCellSelectedArr[index] = false;
      }
      for (int index = 0; index < _isCellSelectedArr.Length; index++)
      {
        _isCellSelectedArr[index] = false;
      }
      Invalidate();
      Update();
    }

    /// <summary>
    /// Returns a fixed pixel width for a character by finding it in one of several character
    /// groups, independent of the control's Font; '5', for example, is in the group that gives 6. A
    /// character in no group gives 0, so it occupies only the one-pixel gap.
    /// </summary>
    private int GetCharWidth(char ch)
    {
      Font numFont = new Font("Tahoma", 8.0f, FontStyle.Bold);

      string size2Str = "!.,:;";
      string size3Str = "il`";
      string size4Str = "Ijrt[] -";
      string size5Str = "cEFfJLsz/\\?";
      string size6Str = "aBCbdeghKkNnoPpqSTuVvXxYyZ0123456789{}~$*";
      string size7Str = "ADGHOQRU+<>_^";
      string size8Str = "w#&";
      string size9Str = "M@";
      string size10Str = "Wm";
      string size12Str = "%";

      string str = size2Str;
      if (BaseGlobals.FullFramework)
        str = "!.,:;";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 2;
        }
      }
      str = size3Str;
      if (BaseGlobals.FullFramework)
        str = "il`";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 3;
        }
      }
      str = size4Str;
      if (BaseGlobals.FullFramework)
        str = "Ijrt[] -";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 4;
        }
      }
      str = size5Str;
      if (BaseGlobals.FullFramework)
        str = "cEFfJLsz/\\?";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 5;
        }
      }
      str = size6Str;
      if (BaseGlobals.FullFramework)
        str = "aBCbdeghKkNnoPpqSTuVvXxYyZ0123456789{}~$*";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 6;
        }
      }
      str = size7Str;
      if (BaseGlobals.FullFramework)
        str = "ADGHOQRU+<>_^";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 7;
        }
      }
      str = size8Str;
      if (BaseGlobals.FullFramework)
        str = "w#&";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 8;
        }
      }
      str = size9Str;
      if (BaseGlobals.FullFramework)
        str = "M@";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 9;
        }
      }
      str = size10Str;
      if (BaseGlobals.FullFramework)
        str = "Wm";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 10;
        }
      }
      str = size12Str;
      if (BaseGlobals.FullFramework)
        str = "%";

      for (int i = 0; i < str.Length; i++)
      {
        if (str[i] == ch)
        {
          return 12;
        }
      }

      return 0;
    }

    /// <summary>
    /// Returns the first field whose range from its start cell to start+length, inclusive at both
    /// ends, contains the cell, or -1 when the field arrays do not match NumFields.
    /// </summary>
    private int GetFieldOfCell(int cell)
    {
      if (_fieldIndexArr != null && _fieldIndexArr.Length == NumFields)
      {
        for (int field = 0; field < NumFields; field++)
        {
          int start = _fieldIndexArr[field];
          int end = (start + _fieldLenArr[field]);
          if (cell >= start && cell <= end)
          {
            return field;
          }
        }
      }
      return -1;
    }

    /// <summary>
    /// Recomputes the control size from the current text through ResizeInputCtrl, without changing
    /// the layout or the text.
    /// </summary>
    public void Magnify()
    {
      ResizeInputCtrl();
    }

    #endregion // Action Methods
  }
}
