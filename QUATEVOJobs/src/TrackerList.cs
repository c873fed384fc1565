/*
 * Keeps 25 tracker slots in step with successive tracker arrays and serves them in display order
 * with text for each column. UpdateTrackers merges each incoming array slot by slot, assigning or
 * carrying over IDs and discovery ranges. SortTrackers then rebuilds _sortedTrackers as a compact
 * copy ordered by descending ID, or by ascending discovery range when that type is shown. The data
 * properties format fields through GetTrackerData according to the chosen data types, and reading
 * NumTrackers while the type is disabled empties the list.
 */
using System;
using QUATEVOJobs;
using QUATEVOLanguage;
using QUATEVOProtocol;
using LorvoRa;
using System.Collections;

namespace QUATEVOJobs
{
    public class TrackerList
    {
        /// <summary>
        /// Type for the single-column view; the next three are the columns used when it is multi,
        /// starting as range, speed and eta.
        /// </summary>
        private TrackerDataType _dataType;
        private TrackerDataType _dataType1;
        private TrackerDataType _dataType2;
        private TrackerDataType _dataType3;

        private Tracker[] _trackers;
        private Tracker[] _sortedTrackers;
        /// <summary>
        /// Next ID handed to a newly adopted tracker that arrives with a negative ID; it starts at
        /// 1 and wraps back to 1 after 99999.
        /// </summary>
        private int _nextID;

        public TrackerList(Tracker[] newTrackers)
        {
            this._dataType = TrackerDataType.range;
            this._dataType1 = TrackerDataType.range;
            this._dataType2 = TrackerDataType.speed;
            this._dataType3 = TrackerDataType.eta;
            this._nextID = 1;

            this.UpdateTrackers(newTrackers);			
        }

        #region Properties

        public TrackerDataType CurrentDataType
        {
            get {return this._dataType;}
            set {this._dataType = value;}
        }
        public TrackerDataType MultiDataType1
        {
            get {return this._dataType1;}
            set {this._dataType1 = value;}
        }
        public TrackerDataType MultiDataType2
        {
            get {return this._dataType2;}
            set {this._dataType2 = value;}
        }
        public TrackerDataType MultiDataType3
        {
            get {return this._dataType3;}
            set {this._dataType3 = value;}
        }

        /// <summary>
        /// Gets the number of trackers in the list
        /// </summary>
        public int NumTrackers
        {
            // Reading this has a side effect: with CurrentDataType disabled it drops both arrays
            // and returns 0, so any member that checks the count clears the list in that state.
            get
            {
                if(this._sortedTrackers != null)
                {
                    if (this.CurrentDataType == TrackerDataType.disabled)
                    {
                        this._trackers = null;
                        this._sortedTrackers = null;
                        return 0;
                    }
                    else return this._sortedTrackers.Length;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the current list of trackers sorted by ID
        /// </summary>
        public Tracker[] Trackers
        {
            // The order follows the last sort, which is by descending ID or by ascending discovery
            // range.
            get {return this._sortedTrackers;}
        }

        /// <summary>
        /// Gets the tracker bins as an integer array
        /// </summary>
        public int[] TrackerBins
        {
            get 
            {
                if (this._sortedTrackers != null)
                {
                    int[] bins = new int[this._sortedTrackers.Length];
                    int index = 0;
                    for (int n = 0; n < this._sortedTrackers.Length; n++)
                    {
                        bins[index++] = this._sortedTrackers[n].Bin;
                    }
                    return bins;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the current trackers data (only 1 tracker type supported)
        /// </summary>
        public string[] CurrentData
        {
            get 
            {
                // Returns null when there are no sorted trackers or the type is none; for multi
                // every entry stays null. The loop re-checks _sortedTrackers because
                // GetTrackerData reads NumTrackers: when the type is disabled, that read drops the
                // array, so only the first entry gets the placeholder and the rest stay null.
                if (this._sortedTrackers != null && this._sortedTrackers.Length != 0 &&
                    this._dataType != TrackerDataType.none)
                {
                    string[] data = new string[this._sortedTrackers.Length];
                    int index = 0;
                    for (int n = 0; this._sortedTrackers != null && n < this._sortedTrackers.Length; n++)
                    {
                        if (this._sortedTrackers[n] != null && this._dataType != TrackerDataType.multi)
                        {
                            data[index++] = this.GetTrackerData(n, this._dataType);
                        }
                    }
                    return data;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the multi trackers data
        /// </summary>
        public string[] CurrentMultiData1
        {
            get 
            {
                // Each entry is first set to the placeholder and filled only when the type is
                // multi, which also advances index. Otherwise slot 0 is overwritten again and
                // again and the other entries stay null. The loop stops once index reaches the
                // tracker count.
                if (this.NumTrackers > 0 && this._dataType != TrackerDataType.none)
                {
                    string[] data = new string[this.NumTrackers];
                    int index = 0;
                    for (int n = 0; n < this._sortedTrackers.Length; n++)
                    {
                        data[index] = " - - -  ";
                        if (this._sortedTrackers[n] != null && this._dataType == TrackerDataType.multi)
                        {
                            data[index++] = this.GetTrackerData(n, this._dataType1);
                        }
                        if (index >= NumTrackers) break;                        
                    }
                    return data;
                }
                return null;
            }
        }
        public string[] CurrentMultiData2
        {
            get 
            {
                // Same as CurrentMultiData1, using the second column type.
                if (this.NumTrackers > 0 && this._dataType != TrackerDataType.none)
                {
                    string[] data = new string[this.NumTrackers];
                    int index = 0;
                    for (int n = 0; n < this._sortedTrackers.Length; n++)
                    {
                        data[index] = " - - -  ";
                        if (this._sortedTrackers[n] != null && this._dataType == TrackerDataType.multi)
                        {
                            data[index++] = this.GetTrackerData(n, this._dataType2);
                        }
                        if (index >= NumTrackers) break;                        
                    }
                    return data;
                }
                return null;
            }
        }
        public string[] CurrentMultiData3
        {
            get 
            {
                if (this.NumTrackers > 0 && this._dataType != TrackerDataType.none)
                {
                    string[] data = new string[this.NumTrackers];
                    int index = 0;
                    // Same as the other multi columns with the third type; the loop is bounded by
                    // NumTrackers, which equals the sorted length unless the type is disabled.
                    for (int n = 0; n < this.NumTrackers; n++)
                    {
                        data[index] = " - - -  ";
                        if (this._dataType == TrackerDataType.multi)
                        {
                            data[index++] = this.GetTrackerData(n, this._dataType3);
                        }
                        if (index >= NumTrackers) break;                        
                    }
                    return data;
                }
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Merges a fresh tracker array into _trackers by position and returns the re-sorted list;
        /// a null argument changes nothing and returns null. The incoming objects are stored
        /// themselves, so IDs and discovery ranges set here also show through the caller's array. A
        /// slot is emptied when its entry is null, inactive or in the wrong direction.
        /// </summary>
        public Tracker[] UpdateTrackers(Tracker[] newTrackers)
        {
            if (newTrackers != null)
            {
                if (this._trackers == null)
                {
                    this._trackers = new Tracker[25];
                }

                // parse through the updated trackers 
                for (int n = 0; n <newTrackers.Length; n++)
                {
                    // Checked before each slot, so a counter that passed 99999 restarts at 1
                    // before it is handed out again.
                    if (this._nextID > 99999)
                    {
                        this._nextID = 1;
                    }
                    if (newTrackers[n] == null)
                    {
                        this._trackers[n] = null;
                    }
                    else if (newTrackers[n].Active && newTrackers[n].CorrectDirection)
                    {
                        // A tracker is adopted when newly established, or when established and its
                        // slot was empty. It keeps an incoming ID of 0 or more; otherwise it takes
                        // _nextID, so with _nextID at 7, two trackers without IDs get 7 and 8.
                        if (newTrackers[n].NewlyEstablished || (newTrackers[n].Established && (this._trackers[n] == null)))
                        {
                            this._trackers[n] = newTrackers[n];
                            if (newTrackers[n].ID > -1)
                            {
                                this._trackers[n].ID = newTrackers[n].ID;
                            }
                            else
                            {
                                this._trackers[n].ID = this._nextID++;
                            }
                        }
                        else if (this._trackers[n] != null) 
                        {
                            // An update for an occupied slot replaces the object but keeps the old
                            // DiscoveryRange, and keeps the old ID unless the incoming one is 0 or
                            // more. An active tracker that is not yet established and finds its
                            // slot empty leaves it empty.
                            int temp = this._trackers[n].ID;
                            int dr = this._trackers[n].DiscoveryRange;
                            this._trackers[n] = newTrackers[n];
                            this._trackers[n].DiscoveryRange = dr;
                            if (newTrackers[n].ID > -1)
                            {
                                this._trackers[n].ID = newTrackers[n].ID;
                            }
                            else
                            {
                                this._trackers[n].ID = temp;
                            }
                        }
                    }
                    else
                    {
                        this._trackers[n] = null;
                    }
                }
                this.SortTrackers();
                return this._sortedTrackers;
            }
            return null;
        }

        /// <summary>
        /// Sorts the trackers
        /// </summary>
        private void SortTrackers()
        {
            // When discovery range is shown, as the single type or as the first multi column, the
            // order is by discovery range.
            if (this.CurrentDataType == TrackerDataType.discoveryrange || this.MultiDataType1== TrackerDataType.discoveryrange)
            {
                this.SortTrackersByDR();
                return;
            }
            int count = 0;
            // determine the real number of trackers
            for (int n = 0; n < this._trackers.Length; n++)
            {
                if (this._trackers[n] != null)
                {
                    count++;
                }
            }
            // apply that number to the temp tracker
            this._sortedTrackers = new Tracker[count];
            // fill the temp tracker
            int index = 0;
            for (int n = 0; n < this._trackers.Length; n++)
            {
                if (this._trackers[n] != null)
                {
                    this._sortedTrackers[index++] = this._trackers[n];
                }
            }
            // sort the tracker list by ID, highest first
            int a = this._sortedTrackers.Length - 1;		
            // Sorts by descending ID in place. The element at a is carried left past each smaller
            // ID, swapping into the spot it leaves, and a moves down only after a pass that
            // carries nothing: [3, 7, 5] becomes [5, 7, 3], then [7, 5, 3]. Equal IDs never swap.
            while (a > 0)
            {
                bool moved = false;
                Tracker tempVal = this._sortedTrackers[a];
                int k = a;
                for (int i = a; i >= 0; i--)
                {
                    if (tempVal.ID > this._sortedTrackers[i].ID  && k >= 0)
                    {
                        this._sortedTrackers[k] = this._sortedTrackers[i];
                        this._sortedTrackers[i] = tempVal;
                        moved = true;
                        k = i;
                    }
                }	
                if (!moved)
                {
                    a--;
                }
            }
        }

        /// <summary>
        /// Builds ascending DiscoveryRange order by insertion: each tracker goes before the first
        /// entry with a larger range, so equal ranges keep slot order. Ranges 40, 20, 40 in slots 0
        /// to 2 come out as 20, 40 (slot 0), 40 (slot 2).
        /// </summary>
        private void SortTrackersByDR()
        {

            ArrayList tempList = new ArrayList();

            //count
            int count = 0;
            for (int n = 0; n < this._trackers.Length; n++)
            {
                if (this._trackers[n] != null)
                {
                    count++;
                }
            }

            // insert to an array 1 by 1 based upon order 
            this._sortedTrackers = new Tracker[count];
            for (int i = 0; i < this._trackers.Length; i++)
            {
                if (this._trackers[i] != null)
                {
                    bool inserted = false;
                    for (int j = 0; j < tempList.Count; j++)
                    {
                        if (this._trackers[i].DiscoveryRange < ((Tracker)tempList[j]).DiscoveryRange)
                        {
                            tempList.Insert(j,this._trackers[i]);
                            inserted = true;
                            break;
                        }
                    }
                    if (!inserted)
                    {
                        tempList.Add(this._trackers[i]);
                    }
                }
            }
            for (int n = 0; n < tempList.Count; n++)
            {
                this._sortedTrackers[n] = (Tracker) tempList[n];
            }
        }

        /// <summary>
        /// Updates a tracker
        /// </summary>
        /// <param name="tracker"></param>
        public void UpdateTracker(Tracker tracker)
        {
            // Replaces the first slot holding the same ID and re-sorts; with no match nothing
            // changes and nothing is added. It reads _trackers.Length, so the slots must have been
            // allocated and not cleared since.
            bool sort = false;
            for (int n = 0; n < this._trackers.Length; n++)
            {
                if (this._trackers[n] != null && this._trackers[n].ID == tracker.ID)
                {
                    this._trackers[n] = tracker;
                    sort = true;
                    break;
                }
            }
            if (sort) this.SortTrackers();
        }

        /// <summary>
        /// Adds a tracker
        /// </summary>
        /// <param name="tracker"></param>
        public void AddTracker(Tracker tracker)
        {
            // Uses the first empty slot, else the slot of the first inactive tracker, else shifts
            // every slot up by one, dropping the last, and puts the tracker in slot 0; then it
            // re-sorts. The second scan can read Active on every slot because the first scan found
            // none empty.
            bool sort = false;
            if (this._trackers == null)
            {
                this._trackers = new Tracker[25];
            }

            // look for an open spot
            for (int n = 0; n < this._trackers.Length; n++)
            {
                if (this._trackers[n] == null)
                {
                    this._trackers[n] = tracker;
                    sort = true;
                    break;
                }
            }
            if (!sort)
            {
                for (int n = 0; n < this._trackers.Length; n++)
                {
                    if (!this._trackers[n].Active)
                    {
                        this._trackers[n] = tracker;
                        sort = true;
                        break;
                    }
                }
            }
            if (!sort)
            {
                for (int n = this._trackers.Length - 1; n > 0; n--)
                {
                    this._trackers[n] = this._trackers[n - 1];
                }
                this._trackers[0] = tracker;
            }
            this.SortTrackers();
        }

        /// <summary>
        /// Clears the tracker list
        /// </summary>
        public void Clear()
        {
            // Afterwards NumTrackers is 0 and Trackers, TrackerBins and the data properties return
            // null until UpdateTrackers or AddTracker runs again.
            this._trackers = null;
            this._sortedTrackers = null;
        }

        private Tracker GetTracker(int index)
        {
            if (this.NumTrackers > index)
            {
                return this._sortedTrackers[index];
            }
            return null;
        }

        /// <summary>
        /// Formats one field of the sorted tracker at index. An index out of range, or a type with
        /// no case below, gives the placeholder. ETA is shown only when positive. Metric speed and
        /// range get ".0" when ToString gave no point (36 becomes "36.0"). Range and discovery
        /// range print as magnitudes, and qcount gives an empty string.
        /// </summary>
        private string GetTrackerData(int index, TrackerDataType type)
        {
            string finalString = " - - -  ";
            if (this.NumTrackers > index)
            {
                switch (type)
                {
                    case TrackerDataType.eta:
                        if (this._sortedTrackers[index].ETA > 0)
                        {
                            finalString = this._sortedTrackers[index].ETA.ToString();
                            if (finalString.IndexOf('.') < 0) finalString += ".0";
                        }
                        else
                        {
                            finalString = " - - -  ";
                        }
                        break;
                    case TrackerDataType.speed:
                        if (QUATEVODriver.MetricUnits)
                        {
                            finalString = this._sortedTrackers[index].MetricSpeed.ToString();
                            if (finalString.IndexOf('.') < 0) finalString += ".0";
                        }
                        else
                        {
                            finalString = this._sortedTrackers[index].Speed.ToString();
                        }
                        break;
                    case TrackerDataType.range:
                        if (QUATEVODriver.MetricUnits)
                        {
                            finalString = (Math.Abs(this._sortedTrackers[index].MetricDistanceToStopbar)).ToString();
                            if (finalString.IndexOf('.') < 0) finalString += ".0";
                        }
                        else
                        {
                            finalString = (Math.Abs(this._sortedTrackers[index].DistanceToStopbar)).ToString();
                        }
                        break;
                    case TrackerDataType.id:
                        finalString = this._sortedTrackers[index].ID.ToString();
                        break;
                    case TrackerDataType.qcount:
                        finalString = "";
                        break;
                    // --- new discovery zone stuff ---
                    case TrackerDataType.discoveryrange:
                        if (QUATEVODriver.MetricUnits)
                        {
                            // Metric discovery range is rounded to one decimal by the format
                            // string rather than padded.
                            finalString = (Math.Abs(this._sortedTrackers[index].MetricDiscoveryRange)).ToString("0.0");
                        }
                        else
                        {
                            finalString = (Math.Abs(this._sortedTrackers[index].DiscoveryRange)).ToString();
                        }
                        break;
                    case TrackerDataType.priority:
                        finalString = this._sortedTrackers[index].PriorityLevelString;
                        break;
                }
            }
            return finalString;
        }

        /// <summary>
        /// Joins the three fields with "|", so range 120, speed 35 and ETA 4.5 give "120|35|4.5".
        /// </summary>
        private string GetMultiTrackerData(int index, TrackerDataType type1, TrackerDataType type2, TrackerDataType type3)
        {
            string returnstring = "";
            returnstring = this.GetTrackerData(index, type1) + "|" + this.GetTrackerData(index, type2);
            returnstring += "|" + this.GetTrackerData(index, type3);
            return returnstring;
        }

    }
}
