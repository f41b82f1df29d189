using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Runtime.CompilerServices;
using LibStxEtx_Shared;

namespace STool_WPF
{
	/// <summary>
	/// Keys come from buildKey. New records are added to both the dictionary and
	/// ObservableTagCollection only through updateRecord, and both are cleared together only in
	/// reset.
	/// </summary>
	public class TagDictionary : Dictionary<string, DataRecord>
	{
		/// <summary>
		/// used for binding to ui...
		/// records added to dictionary are also added to this collection
		/// </summary>
		public ObservableCollection<DataRecord> ObservableTagCollection { get; private set; }

		public TagDictionary()
			: base()
		{
			ObservableTagCollection = new ObservableCollection<DataRecord>();
		}

		public void resetRecordCounter()
		{
			foreach (DataRecord record in Values)
			{
				record.setScannedByAnt(-1); // for min/max ant test...
				record.NoScans = 0;
			}
		}

		public void resetRecordTimer()
		{
			foreach (DataRecord record in Values)
				if (record.IsInRange) // skip not-scanned (grayed) records
					record.LastScan = DateTime.Now;
		}

		public void reset()
		{
			Clear();
			ObservableTagCollection.Clear();
		}

		/// <summary>
		/// set unscanned tags to !inRange
		/// </summary>
		/// <param name="timeout"></param>
		public void updateIsInRange(double timeout)
		{
			foreach (DataRecord record in Values)
				record.updateIsInRange(timeout);
		}

		/// <summary>
		/// set unscanned tags to !inRange if doesn't appear in a row X times
		/// </summary>
		/// <param name="threshold"></param>
		public void updateIsInRange(int threshold)
		{
			foreach (DataRecord record in Values)
				record.updateIsInRange(threshold);
		}

		/// <summary>Count all items - optionally count only ones still in range</summary>
		public int countItems(bool onlyInRange = true)
		{
			if (!onlyInRange)// return number of all records...
				return Count;

			// count only ones with 'IsInRange == true'
			int result = 0;
			foreach (DataRecord record in Values)
                if (record.IsInRange)
					++result;

			return result;
		}

		/// <summary>
		/// add/update scanned record in dictionary, also updates gui observable collection
		/// </summary>
		/// <param name="newdRec">data to add/update</param>
		/// <param name="ant">which antenna scan was reported from</param>
		/// <param name="timeout">from settings - indicate that we have to 'gray out' the tag</param>
		/// <param name="RSSImax">from settings last parameter thats not omitted is taken - indicate that we have to 'gray out' the tag</param>
		public DataRecord updateRecord(DataRecord newdRec, int ant, double timeout, double RSSImax = -1.0)
		{
			string key = buildKey(newdRec);

			if (this.ContainsKey(key))
			{
				DataRecord oldRec = null;

				// ContainsKey already proved a stored record builds this key, so the loop always
				// sets oldRec.
				foreach(var record in this.Values)
					if (buildKey(record).Equals(key))
					{
						oldRec = record;
						break;
					}

				oldRec.NoScans++;
				// The stored instance is updated in place and returned, so the object already in
				// ObservableTagCollection stays the bound one; newdRec is not stored.
				oldRec.updateFrom(newdRec);
				oldRec.setScannedByAnt(ant);
				oldRec.Rssi = newdRec.Rssi;
				// A reading stronger than the limit is grayed out: with RSSImax -40, -35 is grayed
				// and -45 is shown. With the default -1.0, only readings above -1 are grayed.
				if(oldRec.Rssi > RSSImax) 
				{
					oldRec.updateIsInRange(0); // RSSI too strong ->>>> gray (fade) out
				}
				else
				{
					oldRec.updateIsInRange(-1); // strong enough ->>>> show
				}

				return oldRec;
			}

			// new item: add to dictionary and collection
			ObservableTagCollection.Add(newdRec);
			// The new record is stored as passed, without applying ant or the RSSI limit.
			Add(key, newdRec);
			return newdRec;
		}

		private string buildKey(DataRecord record)
		{
			// All EAS records with the same display string share one entry.
			if(record.Type.IsEAS)
				return record.Type.GetDisplayString();

			return record.IdStr; // collides with gen2 id's of the same number...
		}

	}
}
