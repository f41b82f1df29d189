/*
 * Holds the lower and upper RSSI limits that a view can bind to, with fixed ranges for each. Each
 * setter raises a change notification only when the value actually changes. The Worker reads
 * LowerBound each scan cycle and sends it to the reader.
 */
namespace STool_WPF
{
    public class RssiFilter : ViewModelBase
    {
        public short LowerBoundMin
        {
            get;
            private set;
        } = -100;

        public short LowerBoundMax
        {
            get;
            private set;
        } = -1;

        /// <summary>
        /// Has no initializer, so it keeps the default of 0.
        /// </summary>
        public short UpperBoundMax
        {
            get;
            private set;
        }

        public short UpperBoundMin
        {
            get;
            private set;
        } = -100;

        private short lowerBound;
        public short LowerBound
        {
            get { return lowerBound; }
            set
            {
                if (value != lowerBound)
                {
                    // A value of 0 is stored as LowerBoundMin, so setting 0 leaves LowerBound at
                    // -100.
                    if (value == 0)
                        lowerBound = LowerBoundMin;
                    else
                        lowerBound = value;

                    NotifyPropertyChanged("LowerBound");
                }
            }
        }

        private short upperBound;
        public short UpperBound
        {
            get { return upperBound; }
            set
            {
                if (value != upperBound)
                {
                    upperBound = value;

                    NotifyPropertyChanged("UpperBound");
                }
            }
        }

        /// <summary>
        /// Both bounds start at the widest range: lower -100 and upper 0, the default of
        /// UpperBoundMax.
        /// </summary>
        public RssiFilter()
        {
            lowerBound = LowerBoundMin;
            upperBound = UpperBoundMax;
        }
    }
}
