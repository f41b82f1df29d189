/*
 * Connects to a reader, builds one row of controls per antenna, and runs scan, SWR, memory and
 * factory-settings tasks one at a time on a single BackgroundWorker. UseReader must succeed before
 * any task starts; otherwise CheckReader refuses. StartWorker fixes the active antennas, the tag
 * types, the memory target and a cleared stop flag before the worker runs. Each progress report
 * arrives as a CurrentState and is applied to the tag table, the statistics, the memory view or
 * the SWR bars according to its task. Settings are saved when a new reader is chosen and when the
 * window closes, and closing waits for a running task to end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using Quabera;
using STool_WPF.Properties;

namespace STool_WPF
{
    /// <summary>
    /// creates the demo's classes and runs Worker and BackgroundTask on one BackgroundWorker
    /// </summary>
    public partial class MainWindow : Window
    {
        // a tag is grayed out when missed in this many cycles (or seen with an RSSI above the maximum)
        private const int MissedCyclesUntilOutOfRange = 1;

        // read by Worker and BackgroundTask
        internal static readonly Mutex mutex = new Mutex();
        /// <summary>
        /// Set on the UI thread by Stop_Click and OnClosing and cleared by StartWorker; volatile so
        /// a read on the worker thread sees the latest write.
        /// </summary>
        internal volatile bool stopWorker;
        /// <summary>
        /// Rebuilt by CreateAntennas for each connected reader; its order matches the antenna rows
        /// and the SWR values by index.
        /// </summary>
        internal List<Antenna> AntennaList = new List<Antenna>();
        /// <summary>
        /// Taken once per start in StartWorker, so changing a check box during a run does not
        /// change this list.
        /// </summary>
        internal List<Antenna> ActiveAntennaList = new List<Antenna>();
        /// <summary>
        /// LowerBound comes from the reader in UseReader, UpperBound from the settings; UpperBound
        /// is also the RSSI limit passed to the tag dictionary for Gen2 tags.
        /// </summary>
        public RssiFilter RssiFilter { get; } = new RssiFilter();
        /// <summary>
        /// True only when the connected reader supports Gen2; it shows the RSSI panel and adds the
        /// RSSI range to the statistic line.
        /// </summary>
        public bool ShowRSSI { get; private set; }

        /// <summary>
        /// Shared by every task; RunWorkerAsync throws while it is busy, which is why Run disables
        /// the command panels.
        /// </summary>
        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };
        private readonly TagDictionary tagDictionary = new TagDictionary();
        private readonly Statistic statistic = new Statistic();
        private readonly RatingConverter ratingConverter = new RatingConverter { offBrush = Brushes.LightGray };
        private readonly SwrValueToColorConverter swrValueToColorConverter = new SwrValueToColorConverter();
        private Reader reader;
        private MuxStep muxStep;
        private PortConfiguration portConfiguration;
        /// <summary>
        /// Kept so RunWorkerCompleted can tell a factory-settings task from the others.
        /// </summary>
        private TaskType runningTask;
        private DataRecord memoryRecord; // the tag and the blocks of the running memory task
        /// <summary>
        /// Its bank is used after the task, in ProgressChanged, to show or size the bank of
        /// memoryRecord.
        /// </summary>
        private BlockArea memoryArea;
        /// <summary>
        /// Set when closing is asked for during a task; RunWorkerCompleted then closes the window.
        /// </summary>
        private bool closeWhenDone;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
            gridTags.ItemsSource = tagDictionary.ObservableTagCollection;
            checkBoxCumulative.IsChecked = User.Default.IsCumulativeEnabled;
            // Stored as a number in the settings and cast back to short here; StoreSettings writes
            // it back.
            RssiFilter.UpperBound = (short)User.Default.RSSImax;

            // visible columns: the header context menu switches them, the CSV export writes them
            string visibleColumns = User.Default.TagsDatagridColumnVisisbility;
            gridTags.ContextMenu = new ContextMenu();
            foreach (DataGridColumn column in gridTags.Columns)
            {
                var item = new MenuItem { Header = column.Header, IsCheckable = true };
                // An empty setting shows every column; otherwise a column is shown only if its
                // header text is in the ';' list, so matching is by header text.
                item.IsChecked = string.IsNullOrEmpty(visibleColumns) || visibleColumns.Split(';').Contains((string)column.Header);
                column.Visibility = item.IsChecked ? Visibility.Visible : Visibility.Collapsed;
                // A checkable MenuItem toggles IsChecked before raising Click, so the handler
                // reads the new state; each lambda captures its own column and item.
                item.Click += (s, e) => column.Visibility = item.IsChecked ? Visibility.Visible : Visibility.Collapsed;
                gridTags.ContextMenu.Items.Add(item);
            }

            // Any IBackgroundTask runs here; an exception it throws reaches RunWorkerCompleted as
            // e.Error.
            backgroundWorker.DoWork += (s, e) => ((IBackgroundTask)e.Argument).process((BackgroundWorker)s, e);
            backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            ShowStatistic();
        }

        #region Connect

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // No device stored means no reader was used before; the user connects by hand.
            if (User.Default.lastDevice == null)
                return;

            Reader lastReader = null;
            try
            {
                lastReader = new Reader(User.Default.lastDevice, InitStrategy.DetectCurrent);
                lastReader.SmartRead.Suspend();
            }
            catch (Exception)
            {
                // lastReader is null when the constructor itself threw, hence the null check.
                lastReader?.Close();
                ShowMessage(MessageTypes.error_reader_not_found);
                return;
            }
            UseReader(lastReader);
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            StoreSettings();
            reader?.Close(); // frees the port for the dialog
            reader = null;

            // The connector dialog takes Discover by ref and may replace it; its Bluetooth choices
            // are then saved.
            var discover = new Discover { BluetoothOut = User.Default.DiscoverBluetooth, BluetoothIn = User.Default.DiscoverBluetoothIn };
            var connectionType = ConnectionType.Unknown;
            Reader newReader = FenveLix.DeviceUtil.DisplayConnector(ref discover, ref connectionType);
            User.Default.DiscoverBluetooth = discover.BluetoothOut;
            User.Default.DiscoverBluetoothIn = discover.BluetoothIn;

            // reader was set to null above, so a cancelled or failed dialog leaves no reader
            // connected.
            if (newReader != null && newReader.IsConnected)
                UseReader(newReader);
        }

        /// <summary>
        /// antennas from mux status and port configuration, tag types from the supported ones, RSSI filter for Gen2
        /// </summary>
        private void UseReader(Reader newReader)
        {
            TagType supported;
            try
            {
                // Without a multiplexer a MuxStep with one secondary antenna stands for the single
                // port.
                muxStep = newReader.Supports.Multiplexer ? newReader.PeripheryControl.GetAntennaMuxStatus() : new MuxStep() { SecondaryCnt = 1 }; // the one antenna
                portConfiguration = newReader.PeripheryControl.GetPortConfiguration();
                supported = newReader.SystemControl.GetSupportedTagTypes();
                ShowRSSI = (supported & TagType.Gen2) == TagType.Gen2;
                if (ShowRSSI)
                    RssiFilter.LowerBound = newReader.Gen2.GetRssiFilter();
            }
            catch (Exception)
            {
                // reader is not assigned on failure, so the window keeps no half-set-up reader.
                newReader.Close();
                ShowMessage(MessageTypes.error_connection_error);
                return;
            }
            reader = newReader;
            // Window_Loaded reopens this device on the next start.
            User.Default.lastDevice = reader.Device;
            Title = "STool_WPF - " + reader.Name;
            rssiPanel.Visibility = ShowRSSI ? Visibility.Visible : Visibility.Collapsed;

            CreateAntennas();

            List<TransponderType> types = TransponderType.GetTransponderTypes(supported);
            string enabledTypes = User.Default.TagTypesEnabled;
            listTagTypes.ItemsSource = types;
            // An empty setting selects every non-EAS type; otherwise a type is selected when its
            // display string, including the " EAS" suffix, is in the ';' list.
            foreach (TransponderType type in types)
                if (string.IsNullOrEmpty(enabledTypes) ? !type.IsEAS : enabledTypes.Split(';').Contains(type.GetDisplayString()))
                    listTagTypes.SelectedItems.Add(type);
        }

        /// <summary>
        /// one antenna per multiplexer port (one without multiplexer): check box, power step, SWR bars
        /// </summary>
        private void CreateAntennas()
        {
            // Primary ports win when present, otherwise secondary ones, and at least one row is
            // made: PrimaryCnt 0 and SecondaryCnt 4 give 4 rows, PrimaryCnt 2 gives 2.
            int count = Math.Max(1, muxStep.PrimaryCnt > 0 ? (int)muxStep.PrimaryCnt : muxStep.SecondaryCnt);
            // One character per antenna, '1' meaning checked; antennas past its end are checked,
            // so "10" with four antennas checks antennas 1, 3 and 4.
            string enabled = User.Default.AntennasEnabled ?? "";
            string[] powerSteps = (User.Default.AntennasPwrSteps ?? "").Split(',');
            // Each power step in milliwatts becomes a watt label: 500 gives "0.50 W", 1500 gives
            // "1.50 W", with the current culture's decimal separator.
            List<string> powers = portConfiguration.MilliwatPerPWRStep.Select(mw => string.Format("{0:#0.00} W", Convert.ToInt32(mw) / 1000.0)).ToList();

            antennaPanel.Children.Clear();
            AntennaList = new List<Antenna>();
            for (int i = 0; i < count; i++)
            {
                int power;
                var checkBox = new CheckBox { Content = "Antenna " + (i + 1), Width = 80, VerticalAlignment = VerticalAlignment.Center, IsChecked = i >= enabled.Length || enabled[i] == '1' };
                var comboBox = new ComboBox { ItemsSource = powers, Width = 80 };
                // The saved step is used when it parses and is below the number of steps;
                // otherwise the last, highest-index step is chosen.
                comboBox.SelectedIndex = i < powerSteps.Length && int.TryParse(powerSteps[i], out power) && power < powers.Count ? power : powers.Count - 1;
                var swrIndicator = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(5, 0, 0, 0) };
                // Four bars of heights 8, 12, 16 and 20; each Tag holds its bar number, passed to
                // the rating converter in ShowSwr.
                for (int bar = 1; bar <= 4; bar++)
                    swrIndicator.Children.Add(new Rectangle { Width = 6, Height = 4 + 4 * bar, Margin = new Thickness(1, 0, 0, 0), VerticalAlignment = VerticalAlignment.Bottom, Fill = Brushes.LightGray, Tag = bar });

                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 0) };
                row.Children.Add(checkBox);
                row.Children.Add(comboBox);
                row.Children.Add(swrIndicator);
                antennaPanel.Children.Add(row);
                AntennaList.Add(new Antenna(i + 1, checkBox, comboBox, swrIndicator) { isPrimary = muxStep.PrimaryCnt > 0 });
            }
        }

        #endregion

        #region Tasks

        private bool CheckReader()
        {
            if (reader != null && reader.IsConnected)
                return true;
            ShowMessage(MessageTypes.error_no_device);
            return false;
        }

        private void StartWorker(TaskType task, DataRecord record = null, BlockArea area = null)
        {
            if (!CheckReader())
                return;

            // Called on every antenna, enabled or not, before the enabled ones are collected.
            foreach (Antenna antenna in AntennaList)
                antenna.getSelectedPower();
            ActiveAntennaList = AntennaList.Where(a => a.IsEnabled).ToList();
            List<TransponderType> types = listTagTypes.SelectedItems.Cast<TransponderType>().ToList();

            // Set for every task, so scan tasks clear them to null; ProgressChanged reads them for
            // memory tasks.
            memoryRecord = record;
            memoryArea = area;
            stopWorker = false;
            if (area == null)
                Run(new Worker(this, reader, types, task, muxStep), task);
            else
                Run(new Worker(this, reader, types, task, muxStep, record, area.StartBlock, area.EndBlock, area.Bank), task);
        }

        private void Run(IBackgroundTask task, TaskType type)
        {
            runningTask = type;
            // Disabling the command panels keeps the user from starting a second task while the
            // worker is busy.
            commandPanel.IsEnabled = memoryPanel.IsEnabled = false;
            buttonStop.IsEnabled = true;
            backgroundWorker.RunWorkerAsync(task);
        }

        private void ScanOnce_Click(object sender, RoutedEventArgs e)
        {
            StartScan(TaskType.scan_single);
        }

        private void ScanCyclic_Click(object sender, RoutedEventArgs e)
        {
            StartScan(TaskType.scan_cyclic);
        }

        private void StartScan(TaskType task)
        {
            if (!CheckReader())
                return;
            if (checkBoxCumulative.IsChecked != true) // cumulative: keep the tags and counts of earlier scans
            {
                tagDictionary.reset();
                statistic.reset();
                ShowStatistic();
            }
            StartWorker(task);
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the flag; the controls come back in RunWorkerCompleted when the task has
            // ended.
            stopWorker = true;
        }

        private void Swr_Click(object sender, RoutedEventArgs e)
        {
            StartWorker(TaskType.scan_swr);
        }

        private void AntennaTuning_Click(object sender, RoutedEventArgs e)
        {
            if (CheckReader())
                new AntennaTuningWindow(new AntennaTuningViewModel(reader, muxStep, portConfiguration.MilliwatPerPWRStep)) { Owner = this }.ShowDialog();
        }

        private void FactorySettings_Click(object sender, RoutedEventArgs e)
        {
            // Short-circuit: without a reader no question is asked.
            if (!CheckReader() || MessageBox.Show(this, "Recover the reader's factory settings?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            TaskType task = checkBoxFreeze.IsChecked == true ? TaskType.recover_factory_settings_and_freeze_as_current : TaskType.recover_factory_settings;
            // Runs a BackgroundTask instead of a Worker, so the antenna and tag type lists are not
            // collected.
            Run(new BackgroundTask(this, reader, task), task);
        }

        private void Analyze_Click(object sender, RoutedEventArgs e)
        {
            StartMemoryTask(TaskType.run_tag_analysis);
        }

        private void Read_Click(object sender, RoutedEventArgs e)
        {
            StartMemoryTask(TaskType.scan_only_data);
        }

        private void Write_Click(object sender, RoutedEventArgs e)
        {
            StartMemoryTask(TaskType.write_data);
        }

        private void StartMemoryTask(TaskType task)
        {
            var record = gridTags.SelectedItem as DataRecord;
            var bank = comboBank.SelectedItem as BankType;
            if (record == null || bank == null)
            {
                ShowMessage(MessageTypes.msg_select_tag_first);
                return;
            }
            // Analysis needs only the bank; the other tasks parse the block fields, where bad text
            // becomes -1.
            var area = task == TaskType.run_tag_analysis ? new BlockArea(bank.Value) : new BlockArea(bank.Value, ParseBlock(textStartBlock.Text), ParseBlock(textEndBlock.Text));
            var blocks = record.MemoryBankShownInDetailView.Blocks;
            // && binds tighter than ||: the area must be valid except for analysis, and a write
            // needs every block in range already read. For a write with an invalid area the first
            // clause short-circuits before Enumerable.Range runs. Example: blocks 2 to 4 with
            // three blocks read gives indexes 2, 3, 4; index 3 is past the end, so the write is
            // refused.
            if (task != TaskType.run_tag_analysis && !area.IsValid
                || task == TaskType.write_data && Enumerable.Range(area.StartBlock, area.EndBlock - area.StartBlock + 1).Any(i => i >= blocks.Count || blocks[i] == null)) // write only blocks read
            {
                ShowMessage(MessageTypes.msg_select_block_range);
                return;
            }
            StartWorker(task, record, area);
        }

        private static int ParseBlock(string text)
        {
            int block;
            // "12" gives 12, "-3" and "x" give -1.
            return int.TryParse(text, out block) && block >= 0 ? block : -1;
        }

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Raised on the UI thread; the state is the worker's report for one antenna or cycle.
            var state = (CurrentState)e.UserState;
            // A missing-antenna report is handled before the task switch, whatever the task.
            if (state.ReturnCode == ReturnCodes.error_noAntennas)
            {
                ShowMessage(MessageTypes.error_no_antennas);
                return;
            }

            switch (state.task)
            {
                case TaskType.scan_single:
                case TaskType.scan_cyclic:
                    foreach (DataRecord record in state.TagList)
                    {
                        bool hasRssi = record.Type.TagType == TagType.Gen2; // the others report no RSSI (-1)
                        // Non-Gen2 tags get double.MaxValue as the upper RSSI limit, so their RSSI
                        // never puts them out of range.
                        tagDictionary.updateRecord(record, state.activeAntenna, MissedCyclesUntilOutOfRange, hasRssi ? RssiFilter.UpperBound : double.MaxValue);
                        if (hasRssi)
                            statistic.updateRSSI(record.Rssi);
                    }
                    // Counted for every report, so with several antennas each antenna's tags count
                    // separately.
                    statistic.updateTagCountInCycle(state.TagList.Count);
                    if (state.cycleState == CycleState.finished)
                    {
                        statistic.addCompletedCycle(state.elapsedtime, 0);
                        // Only a finished cycle updates the in-range flags; an interrupted one is
                        // just counted.
                        tagDictionary.updateIsInRange(MissedCyclesUntilOutOfRange);
                    }
                    else if (state.cycleState == CycleState.interrupted)
                        statistic.addInterruptedCycle();
                    ShowStatistic();
                    break;
                case TaskType.scan_only_data:
                    if (state.ReturnCode == ReturnCodes.ok)
                        memoryRecord.SetMemoryBankForDetailView(memoryArea.Bank);
                    else
                        ShowMessage(MessageTypes.error_tag_read);
                    break;
                case TaskType.write_data:
                    if (state.ReturnCode == ReturnCodes.ok)
                    {
                        // Blocks 2 to 5 are passed as 2 and 6.
                        memoryRecord.TakeOverChangesFromMemoryBankInDetailsView(state.StartBlock, state.EndBlock + 1); // end exclusive there
                        ShowMessage(MessageTypes.success_tag_write);
                    }
                    else
                        ShowMessage(MessageTypes.error_tag_write);
                    break;
                case TaskType.run_tag_analysis:
                    if (state.ReturnCode == ReturnCodes.ok)
                    {
                        // After analysis the block fields cover the whole bank: a bank of 8 blocks
                        // gives 0 and 7.
                        var area = new BlockArea(memoryArea.Bank, 0, memoryRecord.getBlockCountOfBank(memoryArea.Bank) - 1);
                        textStartBlock.Text = area.StartBlock.ToString();
                        textEndBlock.Text = area.EndBlock.ToString();
                    }
                    else
                        ShowMessage(MessageTypes.error_tag_read);
                    break;
                case TaskType.scan_swr:
                    if (state.ReturnCode != ReturnCodes.ok)
                        ShowMessage(MessageTypes.error_swr);
                    else
                        for (int i = 0; i < AntennaList.Count && i < state.SWRValues.Length; i++)
                            ShowSwr(AntennaList[i], state.SWRValues[i]);
                    break;
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Re-enabled whatever the outcome, including after an error.
            commandPanel.IsEnabled = memoryPanel.IsEnabled = true;
            buttonStop.IsEnabled = false;
            if (closeWhenDone)
            {
                // IsBusy is already false here, so OnClosing runs through to saving and closing
                // the reader.
                Close();
                return;
            }

            // Checked in order: timeout, then factory-settings result, then any other error, then
            // a lost connection after a task without error.
            if (e.Error is TimeoutException)
                ShowMessage(MessageTypes.error_timeout);
            else if (runningTask == TaskType.recover_factory_settings || runningTask == TaskType.recover_factory_settings_and_freeze_as_current)
                ShowMessage(e.Error == null ? MessageTypes.msg_factory_settings_recovered : MessageTypes.error_factory_settings_recovery);
            else if (e.Error != null)
                ShowMessage(MessageTypes.error_connection_error);
            else if (!reader.IsConnected)
                ShowMessage(MessageTypes.error_connection_lost);
        }

        #endregion

        #region View

        private void ShowStatistic()
        {
            // The first count is shown as tags in range, the second as all tags.
            textStatistic.Text = string.Format("Tags in range: {0} of {1}   Cycles: {2}   Last cycle: {3:0.000} s   Tags/s: {4}",
                tagDictionary.countItems(), tagDictionary.countItems(false), statistic.noCycles, statistic.lastCycleDuration, statistic.tagsPerSecond)
                + (ShowRSSI ? string.Format("   RSSI: {0} .. {1}", statistic.RSSImin, statistic.RSSImax) : "");
        }

        /// <summary>
        /// rating bars of the antenna, lit in the colour of the SWR value
        /// </summary>
        private void ShowSwr(Antenna antenna, double swr)
        {
            antenna.setSWR(swr, true); // antennas without a usable SWR are unchecked
            // The converter is shared, so its on-colour is set for this antenna's SWR before its
            // bars are converted.
            ratingConverter.onBrush = (Brush)swrValueToColorConverter.Convert(swr, typeof(Brush), null, CultureInfo.CurrentCulture);
            foreach (Rectangle bar in antenna.swrIndicator.Children)
                bar.Fill = (Brush)ratingConverter.Convert(antenna.swrRating, typeof(Brush), bar.Tag, CultureInfo.CurrentCulture);
        }

        private void Tags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var record = gridTags.SelectedItem as DataRecord;
            comboBank.SelectedItem = null; // so that choosing the user bank below shows this tag's bank
            // Only banks the tag type has are offered: Gen2 and Mode3 all banks, ISO 15693 and
            // I-Code only User, EAS and the other types none.
            comboBank.ItemsSource = record == null ? null : BankType.GetAllItems(record.Type.TagType == TagType.Mode3).Where(b => record.Type.HasMemoryBank(b.Value)).ToList();
            comboBank.SelectedItem = BankType.User;
        }

        private void Bank_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var record = gridTags.SelectedItem as DataRecord;
            var bank = comboBank.SelectedItem as BankType;
            if (record != null && bank != null)
                record.SetMemoryBankForDetailView(bank.Value); // an editable copy, taken over after writing
        }

        private void Blocks_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var block = e.Row.Item as BlockRecord;
            // Only committed edits of block rows are applied.
            if (e.EditAction != DataGridEditAction.Commit || block == null)
                return;
            string text = ((TextBox)e.EditingElement).Text;
            try
            {
                // The ASCII column sets text, any other column hex.
                if ((string)e.Column.Header == "ASCII")
                    block.SetASCII(text);
                else
                    block.SetHEX(text);
            }
            catch (FormatException)
            {
                // A FormatException cancels the commit and keeps the cell in edit mode.
                e.Cancel = true;
            }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*" };
            if (dialog.ShowDialog(this) != true)
                return;

            // Visible columns only, in display order; the same header string goes to ToCSV so each
            // row's fields match the header.
            string headers = string.Join(";", gridTags.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).Select(c => (string)c.Header));
            var lines = new List<string> { headers };
            lines.AddRange(tagDictionary.ObservableTagCollection.Select(r => r.ToCSV(headers, ';')));
            try
            {
                // A failed write is reported, not thrown.
                File.WriteAllLines(dialog.FileName, lines);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowMessage(MessageTypes type)
        {
            string text;
            switch (type)
            {
                case MessageTypes.error_no_device: text = "No reader connected. Connect a reader first."; break;
                case MessageTypes.error_connection_error: text = "The communication with the reader failed."; break;
                case MessageTypes.error_connection_lost: text = "The connection to the reader was lost."; break;
                case MessageTypes.error_timeout: text = "The reader did not answer in time."; break;
                case MessageTypes.error_no_antennas: text = "No antenna selected."; break;
                case MessageTypes.success_tag_write: text = "The blocks were written to the tag."; break;
                case MessageTypes.error_tag_write: text = "The blocks could not be written to the tag."; break;
                case MessageTypes.error_tag_read: text = "The tag's memory could not be read."; break;
                case MessageTypes.error_reader_not_found: text = "The reader used last was not found. Connect a reader."; break;
                case MessageTypes.error_swr: text = "The SWR could not be measured."; break;
                case MessageTypes.msg_select_block_range: text = "Enter the first and the last block."; break;
                case MessageTypes.msg_factory_settings_recovered: text = "The factory settings were recovered."; break;
                case MessageTypes.error_factory_settings_recovery: text = "The factory settings could not be recovered."; break;
                case MessageTypes.msg_select_tag_first: text = "Select a tag with memory and a bank first."; break;
                default: text = type.ToString(); break;
            }
            // The icon is chosen by the enum name: names starting with "error" get the error icon;
            // unlisted types show their enum name.
            MessageBox.Show(this, text, Title, MessageBoxButton.OK, type.ToString().StartsWith("error") ? MessageBoxImage.Error : MessageBoxImage.Information);
        }

        #endregion

        #region Settings

        /// <summary>
        /// antennas and tag types of the connected reader, the columns shown, the options
        /// </summary>
        private void StoreSettings()
        {
            // Antennas and tag types belong to the connected reader, so without one the saved
            // values stay as they were.
            if (reader != null)
            {
                // One '1' or '0' per antenna, read back by CreateAntennas.
                User.Default.AntennasEnabled = string.Concat(AntennaList.Select(a => a.IsEnabled ? "1" : "0"));
                // The selected power step index of each antenna, comma-separated; -1 when none is
                // selected.
                User.Default.AntennasPwrSteps = string.Join(",", AntennaList.Select(a => a.coBoxRef.SelectedIndex));
                User.Default.TagTypesEnabled = string.Join(";", listTagTypes.SelectedItems.Cast<TransponderType>().Select(t => t.GetDisplayString()));
            }
            // Saved in collection order; loading matches by header text, so order does not matter.
            User.Default.TagsDatagridColumnVisisbility = string.Join(";", gridTags.Columns.Where(c => c.Visibility == Visibility.Visible).Select(c => (string)c.Header));
            User.Default.IsCumulativeEnabled = checkBoxCumulative.IsChecked == true;
            User.Default.RSSImax = RssiFilter.UpperBound;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            stopWorker = true;
            // Closing is postponed and repeated from RunWorkerCompleted, so the reader is never
            // closed under a running task.
            if (backgroundWorker.IsBusy) // close when the task has ended
            {
                closeWhenDone = true;
                e.Cancel = true;
                return;
            }
            StoreSettings();
            User.Default.Save();
            reader?.Close();
            base.OnClosing(e);
        }

        #endregion
    }
}
