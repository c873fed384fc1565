/*
 * Holds one alert's settings: an enabled flag, AND/OR output logic, an output type, and four zones
 * that each have their own inversion flag. The zones sit in a four-slot array that Zone1 to Zone4,
 * GetZone and SetZone all read and write, so a zone set through one is seen through the others.
 * Latching output types force the enabled flag on in both its getter and setter, so Type has to be
 * set before Enabled. The copy constructor and Compare let a caller snapshot an alert and later
 * find out which parts changed.
 */
using System;

namespace QUATEVOJobs
{
    /// <summary>
    /// Defines a channel.
    /// </summary>
    public class Alert
    {
        /// <summary>
        /// Whether the channel is enabled or not.
        /// </summary>
        private bool _enabled;

        /// <summary>
        /// What output logic the channel is set up to use.
        /// </summary>
        private OutputLogic _logic;

        /// <summary>
        /// What type of output the channel is using.
        /// </summary>
        private AlertType _type;

        /// <summary>
        /// The zones that affect the channel.
        /// </summary>
        private Zone[] _zones;

        /// <summary>
        /// Which zone this alert is currently displaying for editing.
        /// </summary>
        private int _selectedZone;

        /// <summary>
        /// Which zones should be inverted.
        /// </summary>
        private bool[] _zonesInverted;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Alert()
        {
            // Unlike the typed constructor, this one leaves every zone slot empty, so Zone1 to
            // Zone4 and GetZone return null until zones are assigned.
            _selectedZone = 0;
            _zonesInverted = new bool[4];
            _zones = new Zone[4];
            Enabled = false;
        }
        /// <summary>
        /// Builds an alert of the given type with OR logic, the first zone selected, four fresh
        /// zones and no inversion. Type is assigned first so the Enabled setter can apply the latch
        /// rule, which means latchOn or latchOff alerts end up enabled even though false is passed
        /// in.
        /// </summary>
        public Alert(AlertType type)
        {
            Type = type;
            Enabled = false;
            Logic = OutputLogic.or;
            _zones = new Zone[4];
            _selectedZone = 0;
            Zone1 = new Zone();
            Zone2 = new Zone();
            Zone3 = new Zone();
            Zone4 = new Zone();
            _zonesInverted = new bool[4];
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public Alert(Alert alert)
        {
            // A null source leaves every field at its default, including null zone and inversion
            // arrays.
            if (alert != null)
            {
                // Type is copied before Enabled because the Enabled setter checks Type to decide
                // whether to force the flag on.
                this.Type = alert._type;
                this.Enabled = alert._enabled;
                this.Logic = alert._logic;
                this.SelectedZone = alert.SelectedZone;

                this._zonesInverted = new bool[4];
                this._zones = new Zone[4];
                for (int i = 0; i < 4; i++)
                {
                    this._zonesInverted[i] = alert.ZonesInverted[i];
                    // Each non-null source zone goes through the Zone copy constructor into a new
                    // object, and null slots stay null.
                    if (alert.Zones != null)
                    {
                        if (alert.Zones[i] != null)
                        {
                            this._zones[i] = new Zone(alert.Zones[i]);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns five change flags. Index 0 is set when the enabled state, the logic or any
        /// inversion flag differs, and indexes 1 to 4 hold Zone.Compare's result for zones 1 to 4
        /// in order. For example, flipping only the second inversion flag sets index 0 and leaves
        /// indexes 1 to 4 to Zone.Compare.
        /// </summary>
        public bool[] Compare(Alert alert)
        {
            bool[] ReturnArray = new bool[5];
            // The other alert's flag is read through its Enabled property, so a latching type
            // there reports true whatever its stored value.
            if (this._enabled != alert.Enabled || this._logic != alert.Logic)
            {
                ReturnArray[0] = true;
            }

            for (int i = 0; i < this._zonesInverted.Length; i++)
            {
                if (alert.ZonesInverted[i] != this._zonesInverted[i])
                {
                    ReturnArray[0] = true;
                }
            }

            // The loop runs over the other alert's zone array and uses the same counter to index
            // this alert's array, so both are expected to hold four zones.
            for (int i = 0; i < alert.Zones.Length; i++)
            {
                ReturnArray[i + 1] = this._zones[i].Compare(alert.Zones[i]);
            }

            return ReturnArray;
        }

        /// <summary>
        /// Whether the channel is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if ((this.Type == AlertType.latchOn) || (this.Type == AlertType.latchOff))
                {
                    return true;
                }

                return this._enabled;
            }
            // For latching types any assigned value becomes true, and the stored flag stays true
            // even if Type later changes to a non-latching one.
            set
            {

                if ((this.Type == AlertType.latchOn) || (this.Type == AlertType.latchOff))
                {
                    _enabled = true;
                }
                else
                {
                    this._enabled = value;
                }
            }
        }

        /// <summary>
        /// The output logic used by the channel.
        /// </summary>
        public OutputLogic Logic
        {
            get
            {
                return this._logic;
            }
            set
            {
                this._logic = value;
            }
        }

        /// <summary>
        /// The type of output.
        /// </summary>
        public AlertType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        /// <summary>
        /// A reference to the first zone set for this channel.
        /// </summary>
        public Zone Zone1
        {
            // Returns null instead of throwing when the array is missing or too short, and the
            // other three zone getters follow the same pattern with their own index.
            get
            {
                if (_zones != null)
                {
                    if (_zones.Length >= 1)
                    {
                        return _zones[0];
                    }
                }

                return null;

            }
            set
            {
                // A null value is ignored, so this setter can't clear a slot. A missing or
                // shorter-than-four array is first replaced by a fresh four-slot array, which
                // drops any zones it held.
                if (value != null)
                {
                    if (_zones == null)
                    {
                        _zones = new Zone[4];
                    }
                    if (_zones.Length < 4)
                    {
                        _zones = new Zone[4];
                    }

                    _zones[0] = value;
                }
            }
        }

        /// <summary>
        /// A reference to the second zone set for this channel.
        /// </summary>
        public Zone Zone2
        {
            get
            {
                if (_zones != null)
                {
                    if (_zones.Length >= 2)
                    {
                        return _zones[1];
                    }
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    if (_zones == null)
                    {
                        _zones = new Zone[4];
                    }
                    if (_zones.Length < 4)
                    {
                        _zones = new Zone[4];
                    }

                    _zones[1] = value;
                }
            }
        }

        /// <summary>
        /// A reference to the third zone set for this channel.
        /// </summary>
        public Zone Zone3
        {
            get
            {
                if (_zones != null)
                {
                    if (_zones.Length >= 3)
                    {
                        return _zones[2];
                    }
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    if (_zones == null)
                    {
                        _zones = new Zone[4];
                    }
                    if (_zones.Length < 4)
                    {
                        _zones = new Zone[4];
                    }

                    _zones[2] = value;
                }
            }
        }

        /// <summary>
        /// A reference to the fourth zone set for this channel.
        /// </summary>
        public Zone Zone4
        {
            get
            {
                if (_zones != null)
                {
                    if (_zones.Length >= 4)
                    {
                        return _zones[3];
                    }
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    if (_zones == null)
                    {
                        _zones = new Zone[4];
                    }
                    if (_zones.Length < 4)
                    {
                        _zones = new Zone[4];
                    }

                    _zones[3] = value;
                }
            }
        }

        /// <summary>
        /// References to all zones.
        /// </summary>
        public Zone[] Zones
        {
            get
            {
                return _zones;
            }
            set
            {
                // Copies references slot by slot into the existing array. A null entry keeps the
                // zone already there, and entries are stored as given instead of being copied as
                // SetZone does.
                if (value != null)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] != null)
                        {
                            _zones[i] = value[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// References to zones being inverted.
        /// </summary>
        public bool[] ZonesInverted
        {
            get
            {
                return _zonesInverted;
            }
            set
            {
                // Copies flags element by element into the existing array, so the caller's array
                // is not kept.
                if (value != null)
                {
                    for (int i = 0; i < value.Length; ++i)
                    {
                        _zonesInverted[i] = value[i];
                    }
                }
            }
        }

        /// <summary>
        /// Which zone is currently being viewed or edited.
        /// </summary>
        public int SelectedZone
        {
            get
            {
                return _selectedZone;
            }
            set
            {
                _selectedZone = value;
            }
        }

        /// <summary>
        /// Takes a 1-based zone number. Any number outside 1 to 4, a missing array or an empty slot
        /// gives null, and GetZone(1) returns the same object as Zone1.
        /// </summary>
        public Zone GetZone(int zoneNum)
        {

            if ((zoneNum > 0) && (zoneNum <= 4))
            {
                if (_zones != null)
                {
                    if (_zones[zoneNum - 1] != null)
                    {
                        return _zones[zoneNum - 1];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Takes a 0-based index into the inversion flags, unlike GetZone and SetZone, which number
        /// zones from 1. Index 0 is zone 1.
        /// </summary>
        public void InvertZone(int zoneNum, bool invert)
        {


            _zonesInverted[zoneNum] = invert;

        }
        /// <summary>
        /// For a 1-based zone number, stores a new Zone built from the argument and returns true.
        /// It returns false without changing anything when the type is none or the number is
        /// outside 1 to 4. As in the Zone1 setter, a missing or short array is first rebuilt to
        /// four slots.
        /// </summary>
        public bool SetZone(int zoneNum, Zone zone)
        {
            if ((_type == AlertType.none) || (zoneNum < 1) || (zoneNum > 4))
            {
                return false;
            }

            if (_zones == null)
            {
                _zones = new Zone[4];
            }
            if (_zones.Length < 4)
            {
                _zones = new Zone[4];
            }


            _zones[zoneNum - 1] = new Zone(zone);

            return true;
        }

    }
}
