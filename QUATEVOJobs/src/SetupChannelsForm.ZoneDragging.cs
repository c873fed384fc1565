/*
 * Lets the user move and resize a channel's detection zone on the drawn roadway with the mouse,
 * and keeps the zone's stored ranges and the range, speed and ETA text boxes in step with the
 * drawing. The draw methods paint handles and labels and save their hit rectangles in fields.
 * SimpleZoneMouseDown tests those rectangles and sets one drag flag, OnMouseMove reshapes
 * _simpleZoneBounds or the discovery range while the left button is held, and the mouse-up
 * handlers clear the flags and push the zone back inside its limits. After each change,
 * UpdateSimpleZoneRange turns pixel rows into ranges and reloads the boxes, then UpdateSimpleZone
 * repaints at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOProtocol;
using QUATEVOLanguage;

namespace QUATEVOJobs                        
{
    /// <summary>
    /// Summary description for SetupChannelsForm.
    /// </summary>
        public partial class SetupChannelsForm : BaseForm
        {
            /// <summary>
            /// Fills the boxes from the first zone of the channel's first alert. Ranges are turned
            /// into feet plus _sensorDistance, and the far end gets 5 more feet, the same 5 that
            /// DrawSimpleZoneLabels adds to its far label. The boxes' parsed values are copied into
            /// the _prev fields before InputString is overwritten, so those fields keep what was
            /// shown before this reload.
            /// </summary>
            private void LoadSimpleChannelZoneControls()
            {
                Zone z = this.CurrentChannel.Alert1.Zone1;
                int space = 5;
                int rangeNear = (int)BinsToFeet(z.NearRange) + _sensorDistance;
                int rangeFar = (int)BinsToFeet(z.FarRange) + _sensorDistance + space;
                float rangeNearF = 0;
                float rangeFarF = 0;

                if (QUATEVODriver.MetricUnits)
                {
                    _prevNearRangeF = _rangeBox.FieldFloatValues[0];
                    _prevFarRangeF = _rangeBox.FieldFloatValues[1];

                    rangeNearF = (float)FeetToMeters(rangeNear);
                    rangeFarF = (float)FeetToMeters(rangeFar);
                    _rangeBox.InputString = rangeNearF.ToString("0.0") + QUATEVOStrings.STR(" to ") + rangeFarF.ToString("0.0");
                }
                else
                {
                    _prevNearRange = _rangeBox.FieldValues[0];
                    _prevFarRange = _rangeBox.FieldValues[1];
                    _rangeBox.InputString = rangeNear.ToString() + 
                        QUATEVOStrings.STR(" to ") + rangeFar.ToString();
                }
                if (QUATEVODriver.MetricUnits)
                {
                    // Applies the miles-to-kilometres factor and rounds half up: 45 gives 72.42 +
                    // 0.5 = 72.92, truncated to 72.
                    rangeNear = (int)(z.MinSpeed * 1.6093f + 0.5f);
                    rangeFar = (int)(z.MaxSpeed* 1.6093f + 0.5f);
                }
                else
                {
                    rangeNear = z.MinSpeed;
                    rangeFar = z.MaxSpeed;
                }
                _speedBox.InputString = rangeNear.ToString() + 
                    " - " + rangeFar.ToString();
                _etaBox.InputString = z.MinETA.ToString("0.0") + 
                    " - " + z.MaxETA.ToString("0.0");
            }

            /// <summary>
            /// Like LoadSimpleChannelZoneControls, but the range, speed and ETA boxes follow the
            /// zone of the selected alert, while the discovery box always shows the first alert's
            /// discovery range plus _sensorDistance.
            /// </summary>
            private void LoadPriorityChannelZoneControls()
            {
                Zone z = this.CurrentChannel.Alerts[_selectedAlert].Zone1;

                int discoveryRange = this.CurrentChannel.Alert1.Zone1.DiscoveryRange;
                int space = 5;
                int rangeNear = (int)BinsToFeet(z.NearRange) + _sensorDistance;
                int rangeFar = (int)BinsToFeet(z.FarRange) + _sensorDistance + space;
                float rangeNearF = 0;
                float rangeFarF = 0;

                // Alert 0 can edit the discovery box, alert 1 sees it read-only, and any higher
                // alert hides it together with _rangeCheck.
                if (_selectedAlert == 1)
                {
                    _discoveryBox.Enabled = false;
                }
                else
                {
                    _discoveryBox.Enabled = true;
                }
                
                // priority zone
                if (this._selectedAlert <= 1)
                {
                    _discoveryBox.Visible = true;
                    _rangeCheck.Visible = true;
                }
                else
                {
                    _discoveryBox.Visible = false;
                    _rangeCheck.Visible = false;
                }

                if (QUATEVODriver.MetricUnits)
                {
                    // Discovery range is shown in meters with one decimal, or in feet zero-padded
                    // to three digits, so 95 shows as "095" and 1050 as "1050".
                    _discoveryBox.InputString = FeetToMeters(discoveryRange + _sensorDistance).ToString("0.0");
                    _prevNearRangeF = _rangeBox.FieldFloatValues[0];
                    _prevFarRangeF = _rangeBox.FieldFloatValues[1];
                    _prevDiscoveryRangeF = _discoveryBox.FieldFloatValues[0];

                    rangeNearF = (float)FeetToMeters(rangeNear);
                    rangeFarF = (float)FeetToMeters(rangeFar);
                    _rangeBox.InputString = rangeNearF.ToString("0.0") + QUATEVOStrings.STR(" to ") + rangeFarF.ToString("0.0");
                }
                else
                {
                    _discoveryBox.InputString = (discoveryRange + _sensorDistance).ToString("000");
                    _prevNearRange = _rangeBox.FieldValues[0];
                    _prevFarRange = _rangeBox.FieldValues[1];
                    _prevDiscoveryRange = _discoveryBox.FieldValues[0];
                    _rangeBox.InputString = rangeNear.ToString() + QUATEVOStrings.STR(" to ") + rangeFar.ToString();
                }
                if (QUATEVODriver.MetricUnits)
                {
                    // Same half-up rounding to km/h as for the simple channel.
                    rangeNear = (int)(z.MinSpeed * 1.6093f + 0.5f);
                    rangeFar = (int)(z.MaxSpeed * 1.6093f + 0.5f);
                }
                else
                {
                    rangeNear = z.MinSpeed;
                    rangeFar = z.MaxSpeed;
                }
                _speedBox.InputString = rangeNear.ToString() + " - " + 
                    rangeFar.ToString();
                _etaBox.InputString = z.MinETA.ToString("0.0") + 
                    " - " + z.MaxETA.ToString("0.0");
            }

            // --- new discovery zone stuff ---

            private void DrawDiscoveryRangeLabels(ref System.Drawing.Graphics g)
            {
                // Draws the discovery line across the zone with a handle at each end and a
                // distance label, and saves the handle rectangles for SimpleZoneMouseDown. Drawing
                // also enforces the floor of 100 that OnMouseMove applies. The row is _sensorY
                // minus DiscoveryRange / 5 (integer division) times _pixels, plus ReferencePt.Y:
                // 250 or 252 with _pixels 2 and _sensorY 300 both give row 200.
                if (this.CurrentZone.DiscoveryRange < 100) this.CurrentZone.DiscoveryRange = 100;
                // find y coordinate offsets
                int y = (int)(this._sensorY - this.CurrentZone.DiscoveryRange / 5 * this._pixels) + BaseGlobals.ReferencePt.Y;

                // horizontal extent of the discovery line
                int x1 = _simpleZoneBounds.Left - 20;
                int x2 = _simpleZoneBounds.Right + 11;

                // --- draw discovery range line ---
                BaseGlobals.DrawLine(g, System.Drawing.Color.FromArgb(255, 255, 128), x1, y, x2, y, false);
                BaseGlobals.DrawLine(g, System.Drawing.Color.Black, x1, y + 1, x2, y + 1, false);
                // --- draw handles ---
                BaseGlobals.DrawIcon(g, this._leftHandleIcon, x1, y - 7, false);
                BaseGlobals.DrawIcon(g, this._rightHandleIcon, x2, y - 7, false);

                // --- save handle rectangles ---
                this._leftDiscoveryRect = new System.Drawing.Rectangle(x1, y - 7, 10, 17);
                // Each handle rectangle is 10 by 17 and starts 7 pixels above the line, where the
                // icon was drawn.
                this._rightDiscoveryRect = new System.Drawing.Rectangle(x2, y - 7, 10, 17);

                // The label shows DiscoveryRange plus _sensorDistance as a magnitude; metric
                // multiplies by 0.3048, so 120 shows "36.6". Units come from _units here, not from
                // QUATEVODriver.MetricUnits as in the Load methods.
                int val = this.CurrentZone.DiscoveryRange;
                val += _sensorDistance;
                float fval = 0;
                int ival = 0;
                String s = "";
                System.Drawing.SizeF sizeF = new System.Drawing.SizeF(0,0);
                if (this._units == Units.metric)
                {
                    if ( val < 0) val = 0 - val;
                    fval = (float) (val * 0.3048f);
                    s = fval.ToString("0.0");
                }
                else
                {
                    if ( val < 0) val = 0 - val;
                    ival = val;
                    s = ival.ToString();
                }
                // The text is centred on x 181 and then drawn 18 pixels further right: a width of
                // 20 gives 181 - 11 = 170, drawn at 188.
                int x = 180 + 1;			

                System.Drawing.Font smallBold = new System.Drawing.Font("Tahoma", 7, System.Drawing.FontStyle.Bold);
                sizeF = g.MeasureString(s, smallBold);
                x -= (int)((sizeF.Width+2)/2);
                int width = 0;
                if(!BaseGlobals.FullFramework)
                {		
                    width++;	
                }
                BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 
                    (x + 18) - width,
                    y - 5,
                    (int)sizeF.Width + 2 + width,
                    (int)sizeF.Height - 1, false);
                BaseGlobals.DrawString(g, s, smallBold, System.Drawing.Color.Black, 
                    x + 18 + width,
                    y - 5, false);
            }

            /// <summary>
            /// Draws the near and far handles beside the zone and the near and far distance labels
            /// below and above it, saving the handle and label rectangles. When the zone reaches
            /// past _minRangeY or _maxRangeY nothing is drawn and the saved rectangles keep their
            /// previous values.
            /// </summary>
            private void DrawSimpleZoneLabels(ref System.Drawing.Graphics g)
            {
                if (_simpleZoneBounds.Bottom > _minRangeY ||
                    _simpleZoneBounds.Top < _maxRangeY) return;

                System.Drawing.Font smallBold = new System.Drawing.Font("Tahoma", 7, System.Drawing.FontStyle.Bold);
                System.Drawing.SizeF sizeF = new System.Drawing.SizeF(0,0);
                int x1 = _simpleZoneBounds.Left - 1;
                int x2 = _simpleZoneBounds.Right + 2;
                int y1 = _simpleZoneBounds.Top - 5;
                int y2 = _simpleZoneBounds.Bottom - 5;

                String farString = "";
                String nearString = "";
        
                // The near handle sits 11 pixels left of the zone at bottom - 8; the far handle
                // sits 2 pixels right of it at top - 8.
                x1 = x1 - 10;
                // draw near handle
                BaseGlobals.DrawIcon(g, this._leftHandleIcon,x1,y2 - 3, false);
                // draw far handle
                BaseGlobals.DrawIcon(g, this._rightHandleIcon,x2,y1 - 3, false);

                // save handle rects 
                this._leftHandleRect = new System.Drawing.Rectangle(x1, y2 - 3, 10, 17);
                this._rightHandleRect = new System.Drawing.Rectangle(x2, y1 - 3, 10, 17);

                int intDistance = 0;
                float metricDistance = 0;
                int imper = 0;

                Zone zone1 = this.CurrentZone;

                if (this._units == Units.metric)
                {
                    // --------- get far sensor range in meters ---------
                    intDistance = zone1.FarRange;
                    // Distances are the zone range in bins plus the sensor offset in bins, shown
                    // as a magnitude. The far value gets one bin added back, undoing the - 1 that
                    // UpdateSimpleZoneRange applied when storing FarRange; for a negative sum the
                    // flip and -1 give |sum + 1|, so -10 shows as 9.
                    intDistance += FeetToBins(_sensorDistance);

                    int subtractThis = 1;

                    if (intDistance < 0)
                    {
                        subtractThis = -1;
                        intDistance = 0 - intDistance;
                    }

                    metricDistance = BinsToMeters(intDistance + subtractThis);
                    farString = metricDistance.ToString();
                    // ".0" is appended only when ToString produced no point, so 30 shows "30.0"
                    // while 30.48 keeps both decimals.
                    if (farString.IndexOf(".") < 0) farString = farString	+ ".0";
                    // --------- get near sensor range in meters ---------
                    intDistance = zone1.NearRange;
                    intDistance += FeetToBins(_sensorDistance);

                    if (intDistance < 0)
                    {
                        intDistance = 0 - intDistance;
                    }

                    metricDistance = BinsToMeters(intDistance);
                    nearString = metricDistance.ToString();
                    if (nearString.IndexOf(".") < 0) nearString = nearString + ".0";
                }
                else
                {
                    // --------- get far sensor range in feet ---------
                    intDistance = zone1.FarRange;
                    intDistance += FeetToBins(_sensorDistance);

                    // In feet the far label adds 5, or takes 5 off the magnitude when the sum is
                    // negative.
                    int subtractThis = 5;

                    if (intDistance < 0)
                    {
                        intDistance = 0 - intDistance;
                        subtractThis = -5;
                    }
                    imper = BinsToFeet(intDistance) + subtractThis;
                    farString = imper.ToString();

                    // --------- get near sensor range in feet ---------
                    intDistance = zone1.NearRange;
                    intDistance += FeetToBins(_sensorDistance);
                    if (intDistance < 0)
                    {
                        intDistance = 0 - intDistance;
                    }
                    imper = BinsToFeet(intDistance);
                    nearString = imper.ToString();
                }

                // Both labels are centred on x 179, the near one 5 pixels below y2 and the far one
                // 5 pixels above y1.
                x1 = x2 = 179;
                sizeF = g.MeasureString(nearString, smallBold);
                x1 -= (int)((sizeF.Width+2)/2);
                int width = 0;
                if(!BaseGlobals.FullFramework)
                {		
                    width++;	
                }
                // draw near label
                this._nearLabelRect = new System.Drawing.Rectangle(x1-2, y2+5, 
                    (int)sizeF.Width + 2, (int)sizeF.Height - 1);
                BaseGlobals.FillRectangle(g, System.Drawing.Color.White,
                    this._nearLabelRect.X - width,
                    this._nearLabelRect.Y, 
                    this._nearLabelRect.Width + width,
                    this._nearLabelRect.Height, false);
                BaseGlobals.DrawString(g, nearString, smallBold, System.Drawing.Color.Black, 
                    x1-2 + width,
                    y2+5, false);
                sizeF = g.MeasureString(farString, smallBold);
                x2 -= (int)((sizeF.Width+2)/2);
                // draw far label
                this._farLabelRect = new System.Drawing.Rectangle(x2, y1-5,  
                    (int)sizeF.Width + 1, (int)sizeF.Height - 1);
                BaseGlobals.FillRectangle(g, System.Drawing.Color.White,
                    this._farLabelRect.X - width,
                    this._farLabelRect.Y, 
                    this._farLabelRect.Width + width,
                    this._farLabelRect.Height, false);
                BaseGlobals.DrawString(g, farString, smallBold, System.Drawing.Color.Black,
                    x2 - 1 + width,
                    y1-5, false);
            }

            // ---------- methods ---------

            private bool SimpleZoneMouseDown(MouseEventArgs e)
            {
                // Starts a drag on a left press for simple, priority and count channels and
                // returns true when something was hit. Every drag flag is cleared first, so no
                // earlier drag carries on. Hits are tried in order: zone body, far handle, near
                // handle, and the discovery handles only on a priority channel with alert 0
                // selected. Each stored rectangle goes through BaseGlobals.MultiAdjust before it
                // is compared with the raw mouse point.
                this._dragNearBound = this._dragFarBound = this._dragSimpleZone = false;
                this._dragFarX = this._dragNearX = false;
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    if (CurrentChannel.Type == ChannelType.simple ||
                        CurrentChannel.Type == ChannelType.priority || 
                        CurrentChannel.Type == ChannelType.count)
                    {
                        Rectangle tempsimpleZoneBounds = 
                            BaseGlobals.MultiAdjust( this._simpleZoneBounds, true, true, false);
                        if (tempsimpleZoneBounds.Contains(new Point(e.X, e.Y)))
                        {
                            this._dragSimpleZone = true;
                            // The press row is rounded down to even, so 37 becomes 36, as
                            // OnMouseMove does on each move. The offsets record the adjusted zone
                            // corner relative to that point.
                            int snappedYCoordinate = e.Y;
                            if (snappedYCoordinate%2 > 0)
                            {
                                snappedYCoordinate--;
                            }
                            this._clickPoint = new System.Drawing.Point(e.X, snappedYCoordinate);
                            this._clickXOffset = BaseGlobals.MultiAdjust(this._simpleZoneBounds.X, true, true) - e.X;
                            this._clickYOffset = BaseGlobals.MultiAdjust(this._simpleZoneBounds.Y, true, true) - snappedYCoordinate;
                            this.UpdateSimpleZone();
                            return true;
                        }
                        else if (BaseGlobals.MultiAdjust(this._rightHandleRect, true, true, false).Contains(e.X, e.Y))
                        {
                            this._dragFarBound = true;
                            return true;
                        }
                        else if (BaseGlobals.MultiAdjust(this._leftHandleRect, true, true, false).Contains(e.X, e.Y))
                        {
                            this._dragNearBound = true;
                            return true;
                        }
                        else if (this.CurrentChannel.Type == ChannelType.priority && this._selectedAlert == 0)
                        {
                            if (BaseGlobals.MultiAdjust(this._rightDiscoveryRect, true, true, false).Contains(e.X, e.Y))
                            {
                                this._dragFarX = true;
                                return true;
                            }
                            else if (BaseGlobals.MultiAdjust(this._leftDiscoveryRect, true, true, false).Contains(e.X, e.Y))
                            {
                                this._dragNearX = true;
                                return true;
                            }
                        }
                    }
                }
                return false;
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                // Acts only while the left button is held and a drag flag is set. trueYCoordinate
                // divides the pointer row by DpiFactor * ZoomFactor back into the units of
                // _simpleZoneBounds: with both factors 1.5, e.Y 300 gives 133.
                int snappedYCoordinate=e.Y;
                int trueYCoordinate = (int)(e.Y/(BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    if (snappedYCoordinate%2 > 0)
                        snappedYCoordinate--;

                    // The 999 offsets are set by the mouse-up handlers, so a body drag stays inert
                    // until the next press. The new top is the point saved on the previous event
                    // plus the grab offset, scaled back; x, width and height stay the same.
                    if (this._dragSimpleZone && this._clickXOffset != 999 && this._clickYOffset != 999)
                    {
                        // If any part of the moved zone would leave _simpleRoadwayRect, the move
                        // is dropped, but _clickPoint is still updated so the next step starts
                        // from the current pointer.
                        int width = this._simpleZoneBounds.Width;
                        int height = this._simpleZoneBounds.Height;
                        // calculate screen points
                        int y = (int)((this._clickPoint.Y + this._clickYOffset) / (BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));
                        // calclate temporary rectangle
                        Rectangle tempRect = new System.Drawing.Rectangle(
                            this._simpleZoneBounds.X,
                            y,
                            width,
                            height);
                        // if the temporary rectangle is within the roadway 
                        if (this._simpleRoadwayRect.Contains(tempRect))
                        {
                            // adjust the subject zone rectangle
                            this._simpleZoneBounds = tempRect;	
                            // update range
                            this.UpdateSimpleZoneRange();
                            // set new click point
                            this._clickPoint = new Point(e.X, snappedYCoordinate);
                            // update canvas
                            this.UpdateSimpleZone();
                        }
                        else
                        {
                            // set new click point
                            this._clickPoint = new Point(e.X, snappedYCoordinate);
                        }
                    }
                    else if (this._dragFarBound)
                    {
                        // The top follows the pointer and the bottom stays: Y 100 with height 40
                        // and the pointer at 90 gives Y 90, height 50. Past the limits with at
                        // least 2 rows left, the top is clamped to _maxRangeY (pointer 40, limit
                        // 50 gives Y 50, height 90). With fewer than 2 rows, the zone becomes 2
                        // rows tall with its top _pixels above the old bottom.
                        System.Drawing.Rectangle tempRect = this._simpleZoneBounds;
                        tempRect.Height = tempRect.Bottom - trueYCoordinate;
                        tempRect.Y = trueYCoordinate;
                        // check for crossing bottom
                        if (!this.ExceedsAllowableRangeLimits(tempRect))
                        {
                            this._simpleZoneBounds = tempRect;
                        }
                        else
                        {
                            if (tempRect.Bottom - 2 >= tempRect.Top)
                            {
                                tempRect.Height += (tempRect.Y - this._maxRangeY);
                                tempRect.Y = this._maxRangeY;
                            }
                            else
                            {
                                tempRect.Y = (int)(tempRect.Bottom - this._pixels);
                                tempRect.Height = 2;
                            }
                            this._simpleZoneBounds = tempRect;
                        }
                        this.UpdateSimpleZoneRange();
                        this.UpdateSimpleZone();
                    }
                    else if (this._dragNearBound)
                    {
                        // The bottom follows the pointer and the top stays. Past the limits with 2
                        // or more rows, the bottom is clamped to _minRangeY; otherwise the height
                        // is set to 2, the smallest that ExceedsAllowableRangeLimits accepts.
                        System.Drawing.Rectangle tempRect = this._simpleZoneBounds;
                        tempRect.Height = trueYCoordinate - tempRect.Y;
                        // check for crossing top
                        if (!this.ExceedsAllowableRangeLimits(tempRect))
                        {
                            this._simpleZoneBounds = tempRect;
                        }
                        else
                        {
                            if (tempRect.Top + 2 <= tempRect.Bottom)
                            {
                                tempRect.Height = this._minRangeY - tempRect.Y;
                            }
                            else
                            {
                                tempRect.Height = 2;
                            }
                            this._simpleZoneBounds = tempRect;
                        }
                        this.UpdateSimpleZoneRange();
                        this.UpdateSimpleZone();
                    }
                    else if (this._dragNearX || this._dragFarX)
                    {
                        // Both discovery handles do the same thing and reverse the drawing
                        // formula: (_sensorY - (trueY - ReferencePt.Y)) / _pixels, truncated,
                        // times 5, with 100 as the floor. With _sensorY 300, _pixels 2 and the
                        // pointer 200 below the reference point this gives 50 * 5 = 250.
                        int num = (int)((this._sensorY - (trueYCoordinate - BaseGlobals.ReferencePt.Y)) / this._pixels)* 5;
                        if (num < 100) num = 100;
                        this.CurrentZone.DiscoveryRange = num;
                        this.UpdateSimpleZoneRange();
                        this.UpdateSimpleZone();
                    }
                }
                base.OnMouseMove (e);
            }

            /// <summary>
            /// On left release after a body or bound drag, it pushes the zone back inside the
            /// limits, recomputes the ranges and boxes, repaints and returns true. Any left release
            /// resets the offsets to 999. The discovery flags are not cleared here; they stay set
            /// until the next SimpleZoneMouseDown.
            /// </summary>
            private bool SimpleZoneMouseUp(MouseEventArgs e)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    if (this._dragSimpleZone || this._dragFarBound || this._dragNearBound)
                    {
                        this._dragSimpleZone = this._dragFarBound = this._dragNearBound = false;
                        this.UpdateSimpleZoneLocation();
                        this.UpdateSimpleZoneRange();
                        this.UpdateSimpleZone();
                        this._clickXOffset = this._clickYOffset = 999;
                        return true;
                    }
                    this._clickXOffset = this._clickYOffset = 999;
                }
                return false;
            }

            /// <summary>
            /// Repeats SimpleZoneMouseUp step for step.
            /// </summary>
            private bool PriorityZoneMouseUp(MouseEventArgs e)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    if (this._dragSimpleZone || this._dragFarBound || this._dragNearBound)
                    {
                        this._dragSimpleZone = this._dragFarBound = this._dragNearBound = false;
                        this.UpdateSimpleZoneLocation();
                        this.UpdateSimpleZoneRange();
                        this.UpdateSimpleZone();
                        this._clickXOffset = this._clickYOffset = 999;
                        return true;
                    }
                    this._clickXOffset = this._clickYOffset = 999;
                }
                return false;
            }


            /// <summary>
            /// Invalidates the fixed 84 by 260 area at (140, 23), adjusted through MultiAdjust.
            /// Update then paints it immediately instead of waiting for the message queue, so each
            /// drag step shows at once.
            /// </summary>
            private void UpdateSimpleZone()
            {
                base.Invalidate(BaseGlobals.MultiAdjust(new Rectangle(140, 23, 84, 260), true, true, false));
                base.Update();
            }

            private void UpdateSimpleZoneRange()
            {
                // Turns the zone edges back into ranges: a row y gives (_sensorY - (y -
                // ReferencePt.Y)) / _pixels + 0.5, truncated. With _sensorY 300, ReferencePt.Y 20
                // and _pixels 4, a top at 120 gives 50, so FarRange is 49, and a bottom at 160
                // gives NearRange 40. The zone is assigned back to CurrentAlert.Zone1, so the
                // change is kept whether Zone is a class or a struct.
                Zone tempZone = this.CurrentAlert.Zone1;

                // calculate far range
                int localRange = (int)(((float)(this._sensorY - (this._simpleZoneBounds.Top - BaseGlobals.ReferencePt.Y))/this._pixels) + 0.5);
                tempZone.FarRange = localRange -1;
                localRange = (int)(((float)(this._sensorY - (this._simpleZoneBounds.Bottom - BaseGlobals.ReferencePt.Y))/this._pixels) + 0.5);
                tempZone.NearRange = localRange;
                // set zone1 range values
                this.CurrentAlert.Zone1 = tempZone;

                if (this.CurrentChannel.Type == ChannelType.priority)
                {
                    this.LoadPriorityChannelZoneControls();
                }
                else if (this.CurrentChannel.Type == ChannelType.count)
                {
                    this.LoadCountingChannelZoneControls();
                }
                else
                {
                    this.LoadSimpleChannelZoneControls();
                }
            }

            /// <summary>
            /// Moves the zone inside the limits without resizing it. A top above _maxRangeY is set
            /// to _maxRangeY; otherwise a bottom past _minRangeY is lifted to end there. Only one
            /// side is corrected per call.
            /// </summary>
            private void UpdateSimpleZoneLocation()
            {
                Rectangle tempRect = this._simpleZoneBounds;
                if (tempRect.Top < this._maxRangeY)
                {
                    tempRect.Y = this._maxRangeY;
                    this._simpleZoneBounds = tempRect;
                }
                else if (tempRect.Bottom > this._minRangeY)
                {
                    tempRect.Y = this._minRangeY - tempRect.Height;
                    this._simpleZoneBounds = tempRect;
                }
            }

            /// <summary>
            /// True when the bottom passes _minRangeY, the top passes _maxRangeY, or the height is
            /// 1 or less.
            /// </summary>
            private bool ExceedsAllowableRangeLimits(Rectangle rect)
            {
                if ((rect.Bottom > _minRangeY)
                    ||
                    (rect.Top < _maxRangeY))
                {
                    return true;
                }
                else if ((rect.Bottom - 1) <= rect.Top)
                {
                    return true;
                }
                return false;
            }

            public delegate void ShowStatusDlgDelegate(bool show);
            public delegate void UpdateChannelConfiguration();



    }
}
