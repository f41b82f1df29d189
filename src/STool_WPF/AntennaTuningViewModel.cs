/*
 * Drives the antenna tuning window. The constructor builds the antenna and power-step labels and
 * immediately starts a BackgroundWorker. That worker measures SWR about every 100 ms with whatever
 * antenna and power step are selected and publishes the result through CurrSwrValue. Close must be
 * called to stop the polling loop.
 */
using Quabera;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace STool_WPF
{
    public class AntennaTuningViewModel : ViewModelBase
    {
        private static readonly string ANTENNA_BASENAME = "Antenna ";

        private readonly Quabera.Reader reader;
        private readonly MuxStep muxStep;

        private BackgroundWorker bgWorker;

        private bool readerSupportsMux;
        private double currSwrValue;

        public List<string> Antennas { get; private set; }
        public int SelectedAntennaIx { get; set; }

        public List<string> PowerSteps { get; private set; }
        public int SelectedPowerStepIx { get; set; }

        public bool ReaderSupportsMux { get { return readerSupportsMux; } private set { this.readerSupportsMux = value; NotifyPropertyChanged("ReaderSupportsMux"); } }

        public double CurrSwrValue { get { return currSwrValue; } set { this.currSwrValue = value; NotifyPropertyChanged("CurrSwrValue"); } }

        public double SwrLowLimit { get { return SwrValues.LOW_LIMIT; } }
        public double SwrHighLimit { get { return SwrValues.HIGH_LIMIT; } }
        public double SwrMax { get { return SwrValues.MAXIMUM; } }

        public AntennaTuningViewModel()
        {
        }

        public AntennaTuningViewModel(Quabera.Reader reader, MuxStep muxStep, string[] powerStepsInMilliwatts)
        {
            // There is one antenna entry per primary and secondary multiplexer output, labelled
            // "Antenna 1" through "Antenna N".
            int num_antennas = muxStep.PrimaryCnt + muxStep.SecondaryCnt;
            this.reader = reader;
            this.muxStep = muxStep;
            
            // Readers whose name contains "SIH900" use the no-multiplexer path even if they report
            // multiplexer support.
            readerSupportsMux = reader.Supports.Multiplexer && !reader.Name.Contains("SIH900");

            Antennas = new List<string>();
            for (int i=1; i <= num_antennas; i++)
            {
                Antennas.Add(ANTENNA_BASENAME + i.ToString());
            }
            SelectedAntennaIx = 0;

            PowerSteps = new List<string>();

            foreach (String step in powerStepsInMilliwatts)
            {
                // Each step is a whole number of milliwatts shown in watts with two decimals, so
                // "500" becomes "0.50 W". Convert.ToInt16 throws on non-integer text or values
                // above 32767.
                double stepInWatts = (Convert.ToInt16(step) / 1000.0);
                PowerSteps.Add(string.Format("{0:#0.00} W", stepInWatts));
            }

            SelectedPowerStepIx = 0;
            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += BgWorker_DoWork;
            // An exception from the polling loop ends the worker and is shown in a message box
            // from the completed event.
            bgWorker.RunWorkerCompleted += (s, e) => { if (e.Error != null) System.Windows.MessageBox.Show(e.Error.Message, "Antenna Tuning"); };
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The selected indexes are re-read every iteration, so a UI change takes effect on the
        /// next measurement. Indexes are passed one-based. CurrSwrValue is set from the worker
        /// thread and raises PropertyChanged there.
        /// </summary>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (bgWorker.CancellationPending == false)
            {
                if (readerSupportsMux)
                {
                    // uses reader as intended
                    CurrSwrValue = reader.PeripheryControl.MeasureSWR(muxStep, SelectedAntennaIx + 1, SelectedPowerStepIx + 1);
                }
                else
                {
                    // fallback for devices without multiplexer
                    CurrSwrValue = reader.PeripheryControl.MeasureSWR(default(MuxStep), 0, SelectedPowerStepIx + 1);
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Cancellation is only a request. The loop notices it at its next check, after the current
        /// measurement and sleep.
        /// </summary>
        public void Close()
        {
            if (bgWorker.IsBusy)
            {
                bgWorker.CancelAsync();
                bgWorker.Dispose();
            }
        }
    }
}
