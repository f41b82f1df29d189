using System;


namespace STool_WPF
{
    // just a collection class
    class Statistic
    {
		/// <summary>
		/// count for each measurement added with addTimeUsed()
		/// </summary>
		public int noCycles { get; private set; }

		/// <summary>
		/// temporary tag counter
		/// is reset each time new value is calculated
		/// (when 'addTimeUsed()' is called)
		///</summary>
		private int tagsCountInCurrCycle;
		public int tagsPerSecond { get; private set; }

		/// <summary>
		/// pure cycle duration - not accumulated
		/// </summary>
		public double lastCycleDuration { get; private set; }

		/// <summary>
		/// uninitialized min value
		/// </summary>
		public int RSSImin { get; set; }

		/// <summary>
		/// uninitialized max value
		/// </summary>
		public int RSSImax { get; set; }

		public Statistic()
        {
            reset();
        }

        /// <summary>
        /// update tag counter,
        /// tag rate calculated after cycle completion
        /// </summary>
        /// <param name="count">number of tags found in a single reply </param>
        internal void updateTagCountInCycle(int count)
        {
            tagsCountInCurrCycle += count;
        }

        /// <summary>
		/// To be called after cycle was completed without any problems...
		/// 
		/// Calculate statistic values:
		///  -> cycle count with this function
		///  -> overall tag count
		///  -> tag per second for just this cycle only...
        /// </summary>
        /// <param name="timeUsed"></param>
        /// <param name="tagsProcessed"></param>
        public void addCompletedCycle(double timeUsed, int tagsProcessed)
        {
            lastCycleDuration = timeUsed;
            ++noCycles;
            tagsCountInCurrCycle += tagsProcessed;
			// When timeUsed is zero or negative the rate is not recomputed, so tagsPerSecond keeps
			// the previous cycle's value.
			if (timeUsed > 0) // inventory was repeated very fast...
				tagsPerSecond = (int)(tagsCountInCurrCycle / timeUsed);
            
            // Cleared so the next cycle's rate counts only its own tags.
            tagsCountInCurrCycle = 0;
        }

        /// <summary>
        /// Cycle was not completed because it was stopped with scanStop - command - hence no tag rate calculation!
        /// 
        /// Just update:
        ///  -> cycle count
        ///  -> overall tag count
        /// </summary>
        public void addInterruptedCycle()
        {
            ++noCycles;
            // Tags of an interrupted cycle are discarded; tagsPerSecond and lastCycleDuration keep
            // their previous values.
            tagsCountInCurrCycle = 0;
        }

        public void updateRSSI(int rssi)
        {
            RSSImin = System.Math.Min(rssi, RSSImin);
            RSSImax = System.Math.Max(rssi, RSSImax);
        }

        public void reset()
        {
            lastCycleDuration = 0;

            tagsCountInCurrCycle = 0;
            noCycles = 0;
            tagsPerSecond = 0;
            // Starting values: min only moves for readings below 0, max only for readings above
            // -100.
            RSSImax = -100;
            RSSImin = 0;
        }

		/// <summary>
		/// Leaves the tag counter, rate and RSSI range untouched.
		/// </summary>
		public void resetNoCycles()
		{
			noCycles = 0;
			lastCycleDuration = 0;
		}

		internal void resetTagsPerSecond()
		{
            tagsCountInCurrCycle = 0;
			tagsPerSecond = 0;
		}
	}
}
