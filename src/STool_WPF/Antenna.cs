/*
 * Ties one antenna's id, power and SWR state to the WPF check box, combo box and indicator panel
 * that show it. The reads and writes go through those controls, so its methods must run on the UI
 * thread.
 */
using System;
using System.Windows.Controls;

namespace STool_WPF
{
    public class Antenna
    {
        public int id;
        public bool isPrimary;
        public byte selectedPower;
        public double swr;
        public CheckBox chkBoxRef;
        public ComboBox coBoxRef;
        public StackPanel swrIndicator;
        public int swrRating;

        public Antenna(int id, CheckBox chkBox, ComboBox coBox, StackPanel swrIndicator)
        {
            this.id = id;
            this.chkBoxRef = chkBox;
            this.coBoxRef = coBox;
            this.swrIndicator = swrIndicator;
        }

        public bool IsEnabled
        {
            get { return chkBoxRef.IsChecked == true; }
        }

        /// <summary>
        /// The combo index is zero-based while power steps start at 1, so index 0 gives 1. No
        /// selection (-1) gives 0.
        /// </summary>
        public byte getSelectedPower()
        {
            selectedPower = Convert.ToByte(coBoxRef.SelectedIndex + 1);
            return selectedPower;
        }

        /// <summary>
        /// Maps SWR to a rating from 0 to 4: below 1.7 gives 4, below 3.0 gives 3, below 5.0 gives
        /// 2 and below 8.0 gives 1. Negative values, values of 8.0 or more, and NaN (all
        /// comparisons false) give 0. For example, 2.4 rates 3. With setCheckBox set, the antenna
        /// is checked only when the rating is above 0.
        /// </summary>
        public int setSWR(double swr, bool setCheckBox)
        {
            this.swr = swr;
            swrIndicator.ToolTip = swr.ToString();

            if (swr < 0.0)
                swrRating = 0;
            else if (swr < 1.7)
                swrRating = 4;
            else if (swr < 3.0)
                swrRating = 3;
            else if (swr < 5.0)
                swrRating = 2;
            else if (swr < 8.0)
                swrRating = 1;
            else
                swrRating = 0;

            if (setCheckBox)
            {
                chkBoxRef.IsChecked = swrRating > 0;
            }
            return swrRating;
        }
    }
}
