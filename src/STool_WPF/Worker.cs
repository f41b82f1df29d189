/*
 * Runs reader jobs on a BackgroundWorker and reports the results as CurrentState objects through
 * ReportProgress. process picks the job from the task type. Scan tasks repeat inventory cycles
 * over the active antennas while holding MainWindow.mutex, and release it between antennas so the
 * UI can take the reported snapshot. Data tasks read or write a block range on one DataRecord
 * through getsetBlocks. Before any block I/O, a tag with no known block size is analysed first.
 * The shared muxStep is changed in place each time an antenna is selected, and activeAnt remembers
 * the last antenna applied.
 */
namespace STool_WPF
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;

    using System.Linq;
    using Quabera;

    class Worker : BackgroundTaskBase, IBackgroundTask
    {
        private MainWindow mw;

        private IEnumerable<TransponderType> enabledTypes;
        private DataRecord dRec;
        private int startBlock, endBlock;
        private Gen2Bank bankType;
        private Stopwatch stopwatch = new Stopwatch(); 
        /// <summary>
        /// The last antenna that setActiveAntenna applied, reused when it is given a null antenna.
        /// </summary>
        private Antenna activeAnt;

        List<Antenna> ActiveAntennaList;
        readonly List<Antenna> AntennaList;
        /// <summary>
        /// Loop flag for the scan tasks. measureSWR also checks it.
        /// </summary>
        bool stop;
        /// <summary>
        /// False only when exactly one antenna is active. An empty active list counts as enabled.
        /// </summary>
        bool IsMuxEnabled;
        /// <summary>
        /// A single instance, changed in place for every antenna switch, so its port and power
        /// always reflect the last antenna set.
        /// </summary>
        MuxStep muxStep;
        bool _readerSupportsMUX;

        /// <summary>
        /// The lower bound last sent to the reader. It starts at 0, so the first scan cycle always
        /// sends the filter.
        /// </summary>
        short readerRssiFilter;

#region Construktor

        /// <summary>
        /// Takes its antenna lists straight from the main window. With one active antenna on a
        /// reader that supports the multiplexer, that antenna is applied once here and not per
        /// cycle.
        /// </summary>
        public Worker(
            MainWindow mw,
            Reader reader,
            IEnumerable<TransponderType> transponderTypes,
            TaskType task,
            MuxStep muxStep,
            DataRecord dRec = null,
            int startBlock = -1,
            int endBlock = -1,
            Gen2Bank bank = Gen2Bank.User): base(reader, task)
        {
            this.mw = mw;
            this.enabledTypes = transponderTypes;
            this.dRec = dRec;
            this.startBlock = startBlock;
            this.endBlock = endBlock;
            this.bankType = bank;
            this.muxStep = muxStep;

            ActiveAntennaList = mw.ActiveAntennaList;
            AntennaList = mw.AntennaList;

            // Readers whose name contains SIH900 are treated as lacking multiplexer support, even
            // if they report it.
            _readerSupportsMUX = reader.Supports.Multiplexer && !reader.Name.Contains("SIH900");
            // Example: with 3 active antennas the scan cycles over all of them. With 1 it uses the
            // single-antenna path.
            IsMuxEnabled = ActiveAntennaList.Count != 1; // false if single antenna mode
            if (!IsMuxEnabled && _readerSupportsMUX)
                setActiveAntenna(ActiveAntennaList[0]);
        }

#endregion

#region Get Scan Result

        /// <summary>
        /// Runs one job, chosen by task, and reports its outcome through worker.ReportProgress.
        /// Block contents are read during scans only when both startBlock and endBlock were given,
        /// that is, both are above -1.
        /// </summary>
        public void process (BackgroundWorker worker, DoWorkEventArgs e)
        {
            var state = new CurrentState(task, startBlock > -1 && endBlock > -1);
            // This check fires only when the active list is empty. SWR measurement is exempt
            // because it walks AntennaList instead.
            if (IsMuxEnabled && (ActiveAntennaList.Count < 1) && task != TaskType.scan_swr)
            {
                state.ReturnCode = ReturnCodes.error_noAntennas;
                worker.ReportProgress(0, state);
                return;
            }

            // Switch start and end block if start is greater than end
            if (startBlock > endBlock)
            {
                int temp = startBlock;
                startBlock = endBlock;
                endBlock = temp;
            }

            LogTaskInfo();
            switch (task)
            {
                #region TagList Tasks
                case TaskType.scan_single:
                case TaskType.scan_cyclic:
                    {
                        state.ReturnCode = ReturnCodes.ok;

                        // Takes the window's stop request once before the first cycle. It is
                        // polled again at the end of each cycle and after each antenna.
                        stop = mw.stopWorker;
                        // Go through all active antennas
                        try
                        {
                            while (!stop)
                            {
                                // Runs before every cycle, so a changed LowerBound reaches the
                                // reader on the next cycle.
                                CheckAdaptRssiFilter();
                                stopwatch.Restart(); // reset and start timing
                                state.cycleState = CycleState.started;
                                // A pending cancellation sets e.Cancel and skips scanning for that
                                // cycle.
                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                }
                                else if (reader != null && reader.IsConnected)
                                {
                                    // If the mutex is not obtained within 1 s, the cycle is
                                    // skipped without a report, and the loop continues unless stop
                                    // is set.
                                    if (MainWindow.mutex.WaitOne(1000))
                                    {
                                        state.TagList.Clear();

                                        if (IsMuxEnabled) // Multiple antennas
                                        {
                                            Antenna last = null;
                                            if (ActiveAntennaList.Count > 0)
                                                last = ActiveAntennaList[ActiveAntennaList.Count - 1];

                                            for (int i = 0; i < ActiveAntennaList.Count; ++i)
                                            {
                                                Antenna current = ActiveAntennaList[i];
                                                // The modulo wraps the last antenna back to the
                                                // first. With 3 antennas, i = 2 gives next = index
                                                // 0.
                                                Antenna next = ActiveAntennaList[(i + 1) % ActiveAntennaList.Count];

                                                state.nextActiveAntenna = next.id;
                                                state.TagList.Clear();

                                                muxStep.Power = current.selectedPower;
                                                // The port goes to the primary slot whenever the
                                                // step has primary ports, otherwise to the secondary
                                                // slot.
                                                if (muxStep.PrimaryCnt > 0)
                                                    muxStep.PrimaryPort = (byte)current.id;
                                                else if (muxStep.SecondaryCnt > 0)
                                                    muxStep.SecondaryPort = (byte)current.id;

                                                // A protocol error on one antenna is swallowed, so
                                                // the remaining antennas are still scanned.
                                                try
                                                {
                                                    reader.PeripheryControl.SetAntennaMux(muxStep);
                                                    state = getTags(state, current);
                                                }
                                                catch (StxEtxException) { }

                                                // Write Tags in current state if antenna has changed
                                                if (current != last)
                                                {
                                                    worker.ReportProgress(0, state.TakeSnapshot());
                                                    MainWindow.mutex.ReleaseMutex();
                                                    // The pause grows with the number of tags found: 1
                                                    // tag gives 10 ms, and 25 tags give 100 ms.
                                                    Thread.Sleep(state.TagList.Count * 4 < 10 ? 10 : state.TagList.Count * 4); // to refresh GUI correctly
                                                    // Waits without a timeout to get the mutex back
                                                    // before switching to the next antenna.
                                                    MainWindow.mutex.WaitOne();
                                                }

                                                if (mw.stopWorker)
                                                {
                                                    stop = true;
                                                    // A stop request that arrives after the last antenna
                                                    // leaves the cycle finished. An earlier stop marks
                                                    // it interrupted.
                                                    if (current == last)
                                                        break;

                                                    state.cycleState = CycleState.interrupted;
                                                    break;
                                                }
                                            }

                                        }
                                        else // Single antenna
                                        {
                                            try
                                            {
                                                // With multiplexer support, the prepared muxStep is
                                                // applied with the antenna's power. Otherwise an
                                                // empty step on port 0 carries only the power.
                                                if (_readerSupportsMUX)
                                                {
                                                    muxStep.Power = ActiveAntennaList[0].selectedPower;
                                                    reader.PeripheryControl.SetAntennaMux(muxStep);
                                                }
                                                else
                                                    reader.PeripheryControl.SetAntennaMux(new MuxStep(), 0, ActiveAntennaList[0].selectedPower);

                                                state = getTags(state, ActiveAntennaList[0]);
                                            }
                                            catch (StxEtxException) { }
                                        }

                                        // Milliseconds become seconds, so 1234 ms is stored as
                                        // 1.234.
                                        state.elapsedtime = (double)stopwatch.ElapsedMilliseconds / 1000;
                                        Console.WriteLine("Processing time={0:0.000} s", state.elapsedtime);
                                        // Send antenna cycle finished last inventory is not a break
                                        if (state.cycleState != CycleState.interrupted)
                                            state.cycleState = CycleState.finished;

                                        worker.ReportProgress(100, state.TakeSnapshot());

                                        MainWindow.mutex.ReleaseMutex();
                                        Thread.Sleep(5);

                                        // The single scan ends after one full cycle. The cyclic
                                        // scan runs until the window requests a stop.
                                        stop = task == TaskType.scan_single;
                                    }
                                }
                                else
                                {
                                    // Without a connected reader, the loop ends after reporting an
                                    // empty tag list.
                                    stop = true;
                                    if (MainWindow.mutex.WaitOne(1000))
                                    {
                                        state.TagList.Clear();
                                        MainWindow.mutex.ReleaseMutex();
                                    }
                                    worker.ReportProgress(0, state.TakeSnapshot());                                    
                                }

                                if (!stop)
                                    stop = mw.stopWorker;
                            }
                            stopwatch.Stop();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Worker.process() Exception");
                            Console.WriteLine(ex);
                            try { MainWindow.mutex.ReleaseMutex(); } catch (ApplicationException) { } // not held if the exception came between two cycles
                        }
                    } break;
                #endregion
                #region Data Tasks
                case TaskType.scan_only_data:
                    {
                        state.ReturnCode = ReturnCodes.ok;

                        // Mode 0 means read. With no antenna passed, getsetBlocks searches for one
                        // that can reach the tag.
                        getsetBlocks(0, dRec, startBlock, endBlock);

                        if(dRec.BlocksUpdated)
                        {
                            state.TagList.Add(dRec);
                            state.ReturnCode = ReturnCodes.ok;
                        }
                        else
                            state.ReturnCode = ReturnCodes.error_read;

                        worker.ReportProgress(0, state);
                    }
                    break;
                case TaskType.write_data:
                    {
                        state.ReturnCode = ReturnCodes.ok;
                        // The range is echoed back in the state so the receiver knows which blocks
                        // were written.
                        state.StartBlock = startBlock;
                        state.EndBlock = endBlock;

                        // Mode 1 means write. The data comes from the record's bank shown in the
                        // detail view.
                        getsetBlocks(1, dRec, startBlock, endBlock);

                        if (dRec.BlocksUpdated)
                        {
                            state.TagList.Add(dRec);
                            state.ReturnCode = ReturnCodes.ok;
                        }
                        else
                            state.ReturnCode = ReturnCodes.error_write;

                        worker.ReportProgress(0, state);
                    }
                    break;
                #endregion
                #region SWR Task
                case TaskType.scan_swr:
                    {
                        state.ReturnCode = ReturnCodes.ok;

                        // A null result means the measurement failed, and it is reported as a read
                        // error.
                        state.SWRValues = measureSWR();
                        if (state.SWRValues == null)
                            state.ReturnCode = ReturnCodes.error_read;

                        worker.ReportProgress(0, state);
                    }
                    break;
                #endregion
                #region AnalyzeTags
                case TaskType.run_tag_analysis:
                    {
                        state.ReturnCode = ReturnCodes.ok;

                        RunTagAnalysis(dRec);

                        // A count of 0 or less, including -1 when no antenna reached the tag, is
                        // reported as a read error.
                        if (dRec.getBlockCountOfBank(bankType) <= 0)
                            state.ReturnCode = ReturnCodes.error_read;

                        worker.ReportProgress(0, state);
                    }
                    break;
                #endregion
                default:
                    LogTaskNotSupported();
                    break;
            }
        }

        /// <summary>
        /// Sends the lower RSSI bound to the reader only when a Gen2 type is enabled and the bound
        /// differs from the cached value. The cache is updated only after the reader accepts it, so
        /// a failed send is retried next cycle.
        /// </summary>
        private void CheckAdaptRssiFilter()
        {
            if (enabledTypes.Any(t => t.TagType == TagType.Gen2) && readerRssiFilter != mw.RssiFilter.LowerBound)
            {
                try
                {
                    reader.Gen2.SetRssiFilter(mw.RssiFilter.LowerBound);
                    readerRssiFilter = mw.RssiFilter.LowerBound;
                }
                catch (StxEtxException) { }
            }
        }

        /// <summary>
        /// Inventories every enabled transponder type on the currently set antenna and appends one
        /// DataRecord per tag to state.TagList. An exception for one type is logged and the loop
        /// moves on to the next type.
        /// </summary>
        private CurrentState getTags(CurrentState state, Antenna activeAnt = null)
        {
            state.activeAntenna = activeAnt == null ? -1 : activeAnt.id;

            // Go through all enabled types
            foreach (TransponderType type in enabledTypes)
            {
                try
                {
                    Inventory inventory = null;

                    switch (type.TagType)
                    {
                        case TagType.Gen2:
                            {
                                ushort tagCount = reader.Gen2.CreateInventory(false);
                                inventory = new Inventory();

                                // AS3993 Reader: Unable to get 255st Tag 
                                for (int i = 0; i < tagCount; i = i + 10)
                                {
                                    // Fetches the IDs in chunks of at most 10. For 23 tags this
                                    // makes calls (0,10), (10,10) and (20,3).
                                    var inventoryPart = reader.Gen2.GetIdRange((ushort)i, (ushort)((i + 10 < tagCount) ? 10 : (tagCount - i)), InventoryGetMode.Localization);
                                    inventory.Merge(inventoryPart);
                                }

                                foreach (Tag tag in inventory)
                                {
                                    // The first four characters of the UID string are dropped, and
                                    // the signal strength is divided by 10 before it is stored.
                                    DataRecord rec = new DataRecord(tag.Uid.ToString().Substring(4), type, 1, state.activeAntenna, tag.SignalStrength/10);

                                    // When block contents are requested, each tag's range is read
                                    // on the same antenna that found it.
                                    if (state.readTagContent)
                                        getsetBlocks(0, rec, startBlock, endBlock, activeAnt);

                                    state.ReturnCode = rec == null ? ReturnCodes.error_read : ReturnCodes.ok;
                                    state.TagList.Add(rec);
                                }
                            }
                            break;
                        case TagType.Iso15693:
                            {
                                // EAS types have no inventory: an alarm adds a single record with
                                // no ID, and no alarm adds nothing.
                                if (type.IsEAS)
                                {
                                    if (reader.Iso15693.EASAlarm())
                                    {
                                        DataRecord rec = new DataRecord(null, type, 1, state.activeAntenna, -1);
                                        state.TagList.Add(rec);
                                    }
                                }
                                else
                                {
                                    ushort tagCount = reader.Iso15693.CreateInventory(false, true);
                                    inventory = new Inventory();

                                    // AS3993 Reader: Unable to get 255st Tag 
                                    for (int i = 0; i < tagCount; i = i + 10)
                                    {
                                        var inventoryPart = reader.Iso15693.GetIdRange((ushort)i, (ushort)((i + 10 < tagCount) ? 10 : (tagCount - i)), InventoryGetMode.Localization);
                                        inventory.Merge(inventoryPart);
                                    }

                                    foreach (Tag tag in inventory)
                                    {
                                        DataRecord rec = new DataRecord(tag.Uid, type, 1, state.activeAntenna);

                                        if (state.readTagContent)
                                            getsetBlocks(0, rec, startBlock, endBlock, activeAnt);

                                        // Here a result already marked as an error is kept. The
                                        // Gen2 and Mode3 branches overwrite it for every tag.
                                        if (state.ReturnCode == ReturnCodes.ok)
                                            state.ReturnCode = rec == null ? ReturnCodes.error_read : ReturnCodes.ok;

                                        state.TagList.Add(rec);
                                    }
                                }
                            } break;
                        case TagType.Mode3:
                            {
                                if (type.IsEAS)
                                {
                                    if (reader.Mode3.EASAlarm())
                                    {
                                        DataRecord rec = new DataRecord(null, type, 1, state.activeAntenna, -1);

                                        state.TagList.Add(rec);
                                    }
                                }
                                else
                                {
                                    ushort tagCount = reader.Mode3.CreateInventory(false, true);
                                    inventory = new Inventory();

                                    // AS3993 Reader: Unable to get 255st Tag 
                                    for (int i = 0; i < tagCount; i = i + 10)
                                    {
                                        var inventoryPart = reader.Mode3.GetIdRange((ushort)i, (ushort)((i + 10 < tagCount) ? 10 : (tagCount - i)), InventoryGetMode.Localization);
                                        inventory.Merge(inventoryPart);
                                    }

                                    foreach (Tag tag in inventory)
                                    {
                                        DataRecord rec = new DataRecord(tag.Uid, type, 1, state.activeAntenna);

                                        if (state.readTagContent)
                                        {
                                            getsetBlocks(0, rec, startBlock, endBlock, activeAnt);
                                        }
                                        state.ReturnCode = rec == null ? ReturnCodes.error_read : ReturnCodes.ok;

                                        state.TagList.Add(rec);
                                    }
                                }
                            }
                            break;
                        case TagType.ICode:
                            {
                                if (type.IsEAS)
                                {
                                    if (reader.ICode.EASAlarm())
                                    {
                                        DataRecord rec = new DataRecord(null, type, 1, state.activeAntenna, -1);
                                        state.TagList.Add(rec);
                                    }
                                }
                                else
                                {
                                    ushort tagCount = reader.ICode.CreateInventory(false, true);
                                    inventory = new Inventory();

                                    // AS3993 Reader: Unable to get 255st Tag 
                                    for (int i = 0; i < tagCount; i = i + 10)
                                    {
                                        var inventoryPart = reader.ICode.GetIdRange((ushort)i, (ushort)((i + 10 < tagCount) ? 10 : (tagCount - i)), InventoryGetMode.Localization);
                                        inventory.Merge(inventoryPart);
                                    }

                                    foreach (Tag tag in inventory)
                                    {
                                        DataRecord rec = new DataRecord(tag.Uid, type, 1, state.activeAntenna);
                                        if (state.readTagContent)
                                        {
                                            getsetBlocks(0, rec, startBlock, endBlock, activeAnt);
                                        }
                                        if(state.ReturnCode == ReturnCodes.ok)
                                            state.ReturnCode = rec == null ? ReturnCodes.error_read : ReturnCodes.ok;
                                        state.TagList.Add(rec);
                                    }
                                }
                            }
                            break;
                        case TagType.Unique:
                            {
                                // Reads one UID directly and wraps it with Tag.Create to get a
                                // Uid, giving at most one record per call.
                                DataRecord rec = new DataRecord(Tag.Create(new Uid(reader.Unique.GetUid()), type.TagType, reader, 0, new MuxStep(), 0, 0).Uid, type, 1, state.activeAntenna);
                                state.TagList.Add(rec);
                            } break;
                        case TagType.Hitag1:
                            {
                                DataRecord rec = new DataRecord(Tag.Create(new Uid(reader.Hitag1.GetUid()), type.TagType, reader, 0, new MuxStep(), 0, 0).Uid, type, 1, state.activeAntenna);
                                state.TagList.Add(rec);
                            } break;
                        case TagType.Titan:
                            {
                                DataRecord rec = new DataRecord(Tag.Create(new Uid(reader.Titan.GetUid()), type.TagType, reader, 0, new MuxStep(), 0, 0).Uid, type, 1, state.activeAntenna);
                                state.TagList.Add(rec);
                            } break;
                        case TagType.TemicE555x:
                            // Recognition only proves that a tag is present, so the record carries
                            // no ID.
                            if (reader.TemicE555x.Recognize())
                            {
                                DataRecord rec = new DataRecord(null, type, 1, state.activeAntenna);
                                state.TagList.Add(rec);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            return state;
        }

        /// <summary>
        /// Switch to antenna with highest RSSI
        /// </summary>
        /// <param name="dRec"></param>
        /// <returns></returns>
        private Antenna findAntenna(DataRecord dRec)
        {
            Antenna ant = null;
            var scanAnt = dRec.getScannedByAntID();

            foreach (Antenna a in ActiveAntennaList)
            {
                if (a.id == scanAnt)
                {
                    ant = a;
                    break;
                }
            }

            bool res = false;
            int i = 0;
            if (ant != null)
                res = readBlocks(dRec, 0, 0, ant, false);
            while (!res && i < ActiveAntennaList.Count)
            {
                ant = ActiveAntennaList[i];
                res = readBlocks(dRec, 0, 0, ant, false);
                i++;
            }
            if (res)
                return ant;

            return null;
        }

        /// <summary>
        /// mode 0 reads and mode 1 writes. Any other value does nothing after the checks. Returns
        /// early when the tag type has no bank of the current bankType. Runs tag analysis first if
        /// the block size is still 0, and skips the I/O entirely once the window has requested a
        /// stop.
        /// </summary>
        private void getsetBlocks(int mode, DataRecord dRec, int startBlock, int endBlock, Antenna ant = null)
        {
            if (!dRec.Type.HasMemoryBank(bankType))
            {
                return;
            }
            if (dRec.BlockSizeInBytes == 0)
            {
                RunTagAnalysis(dRec);
            }
            if (!mw.stopWorker)
            {
                Console.WriteLine("Worker-Info: Getting/setting blocks [bank={0}, start={1}, end={2}]", bankType.ToString(), startBlock, endBlock);
                if (ant != null)
                {
                    if (mode == 0)
                        readBlocks(dRec, startBlock, endBlock, ant);
                    else if (mode == 1)
                        writeBlocks(dRec, startBlock, endBlock, ant);
                }
                else
                {
                    if (mode == 0)
                        readBlocks(dRec, startBlock, endBlock, findAntenna(dRec));
                    else if (mode == 1)
                        writeBlocks(dRec, startBlock, endBlock, findAntenna(dRec));
                }
            }
        }

        #region Private Helper

        /// <summary>
        /// ISO 15693 tags report their block size and, when available, the block count through
        /// system information, with the count stored in the User bank. Other types, and ISO tags
        /// that give no count, fall back to probing for the count.
        /// </summary>
        private void RunTagAnalysis(DataRecord dRec)
        {
            if(dRec.Type.TagType == TagType.Iso15693)
            {
                var TagAnalysis = reader.Iso15693.GetSystemInformation(dRec.ID);

                dRec.BlockSizeInBytes = TagAnalysis.BytesPerBlock;
                if (TagAnalysis.AvailableBlocks != null)
                {
                    dRec.getMemoryBank(Gen2Bank.User).BlockCount = TagAnalysis.AvailableBlocks.Value;
                }
                else
                {
                    DetectAvailableBlockNumber(dRec);
                }
            }
            else
            {
                DetectAvailableBlockNumber(dRec);
            }
        }

        /// <summary>
        /// Stores the probed block count in the bank of the current bankType, or -1 when no antenna
        /// can reach the tag.
        /// </summary>
        private void DetectAvailableBlockNumber(DataRecord dRec)
        {
            Antenna ant = findAntenna(dRec);

            if(ant != null)
            {
                int maxBlocknum = getLastBlockAvailable(ref ant, dRec); // number of existing blocks
                dRec.setBlockCountOfBank(bankType, maxBlocknum);
            }
            else
            {
                dRec.setBlockCountOfBank(bankType, -1);
            }
        }
        
        /// <summary>
        /// Binary search over [min, max] with single-block probe reads. A successful read moves min
        /// up, a failure moves max down, and max is returned once the gap is 1 or less. With blocks
        /// 0 to 27 readable, the probes at 22, 33, 27, 30 and 28 narrow the range to (27, 28) and
        /// return 28, the number of readable blocks. The result lies between 1 and 45.
        /// </summary>
        private int getLastBlockAvailable(ref Antenna ant, DataRecord dRec, int min = 0, int max = 45)
        {
            if (max - min <= 1)
                return max;

            // The ref parameter is passed through unchanged. This method never reassigns it.
            if(readBlocks(dRec, (min + max)/2, (min + max)/2, ant, false))
                return getLastBlockAvailable(ref ant, dRec, (min + max)/2, max);
            else
                return getLastBlockAvailable(ref ant, dRec, min, (min + max)/2);
        }

        /// <summary>
        /// Reads blocks startBlock to endBlock inclusive on ant. With hot false it only probes, and
        /// the values read are not stored. Returns true when the reader call does not throw,
        /// including for tag types with no case below. Returns false for a null antenna or any
        /// exception.
        /// </summary>
        private bool readBlocks(DataRecord dRec, int startBlock, int endBlock, Antenna ant, bool hot = true)
        {
            MemoryBank bank;
            // Tags with a single memory bank always use the User bank, whatever bankType is.
            if (dRec.Type.HasMultipleMemoryBanks)
                bank = dRec.getMemoryBank(bankType);
            else
                bank = dRec.getMemoryBank(Gen2Bank.User);
            
            try
            {
                dRec.ResetBlocksUpdatedFlag();
                if (IsMuxEnabled)
                {
                    // In multi-antenna mode, a null ant re-applies the last active antenna, but
                    // ant itself stays null and the method returns false below.
                    setActiveAntenna(ref ant);
                }

                if (ant == null)
                    return false;
                                
                switch (dRec.Type.TagType)
                {
                    case TagType.Gen2:
                        if(!dRec.BlocksUpdated)
                        {
                            // The count is end - start + 1, so blocks 2 to 5 read 4 blocks.
                            // Convert.ToByte throws for counts above 255, which ends up as a false
                            // return.
                            var readValues = reader.Gen2.ReadBlocks(bankType, Convert.ToUInt16(startBlock), Convert.ToByte(endBlock - startBlock + 1), dRec.ID);
                            if (readValues != null & hot)
                                bank.SetBlocks(readValues, startBlock);
                        }
                        break;

                    case TagType.Iso15693:
                        if (!dRec.BlocksUpdated)
                        {
                            var readValues = reader.Iso15693.ReadBlocks(startBlock, endBlock - startBlock + 1, dRec.BlockSizeInBytes, dRec.ID);
                            if (readValues != null & hot)
                                bank.SetBlocks(readValues, startBlock);
                        }
                        break;

                    case TagType.ICode:
                        if (!dRec.BlocksUpdated)
                        {
                            var readValues = reader.ICode.ReadBlocks(startBlock, endBlock - startBlock + 1, dRec.ID);
                            if (readValues != null & hot)
                                bank.SetBlocks(readValues, startBlock);
                        }
                        break;

                    case TagType.Mode3:
                        if (!dRec.BlocksUpdated)
                        {
                            var readValues = reader.Mode3.ReadBlocks(bankType, (ushort)startBlock, Convert.ToByte(endBlock - startBlock + 1), dRec.ID);
                            if (readValues != null & hot)
                                bank.SetBlocks(readValues, startBlock);
                        }
                        break;
                }

                return true;
            }
            catch (Exception)
            {
                Console.WriteLine("Worker-Info: Can't read blocks with antenna {0}", ant.id);
                return false;
            }
        }

        /// <summary>
        /// Writes blocks startBlock to endBlock from the bank shown in the detail view, and records
        /// success in that bank's BlocksUpdated flag. Exceptions are only logged, which leaves the
        /// flag as set by the reset.
        /// </summary>
        private void writeBlocks(DataRecord dRec, int startBlock, int endBlock, Antenna ant)
        {
            try
            {
                MemoryBank bank = dRec.MemoryBankShownInDetailView;

                dRec.ResetBlocksUpdatedFlag();
                if (IsMuxEnabled)
                {            
                    setActiveAntenna(ref ant);
                }
                
                switch (dRec.Type.TagType)
                {
                    case TagType.Gen2:
                        {
                            ushort[] blocksToBeWritten = bank.GetBlocksAsUshort(startBlock, endBlock);

                            bank.BlocksUpdated = reader.Gen2.WriteBlocks(bankType, Convert.ToUInt16(startBlock), blocksToBeWritten, dRec.ID) == ReturnStatus.OK;
                        }
                        break;

                    case TagType.Iso15693: 
                        {
                            IList<byte[]> blocksToBeWritten = bank.GetBlocks(startBlock, endBlock);

                            bank.BlocksUpdated = reader.Iso15693.WriteBlocks(startBlock, blocksToBeWritten, dRec.ID) == ReturnStatus.OK;
                        }
                        break;

                    case TagType.Mode3:
                        {
                            ushort[] blocksToBeWritten = bank.GetBlocksAsUshort(startBlock, endBlock);

                            ReturnStatus writeReturn = ReturnStatus.OK;
                            // Mode3 writes one block per call and stops at the first status other
                            // than OK. The bank counts as updated only if every block succeeded.
                            for (int i = 0; i < blocksToBeWritten.Length && writeReturn == ReturnStatus.OK; i++)
                            {
                                writeReturn = reader.Mode3.WriteBlock(bankType, Convert.ToUInt16(startBlock + i), blocksToBeWritten[i], dRec.ID);
                            }

                            bank.BlocksUpdated = writeReturn == ReturnStatus.OK;
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Worker-Info: {0}", ex);
                Console.WriteLine("Worker-Info: Can't write blocks with antenna {0}", ant?.id);
            }            
        }        

        /// <summary>
        /// Measures SWR on each antenna port in turn. The array has room for primary plus secondary
        /// ports, but only the first PrimaryCnt entries are filled, or SecondaryCnt when there are
        /// no primary ports; any others stay 0. Returns a partial array if stop is set, null on a
        /// measurement error, and all zeros when no reader is connected.
        /// </summary>
        private double[] measureSWR()
        {
            double[] measuredSWRs = new double[muxStep.PrimaryCnt + muxStep.SecondaryCnt];
            
            if (reader != null && reader.IsConnected)
            {
                try
                {
                    int intersectionCount = muxStep.PrimaryCnt > 0 ? muxStep.PrimaryCnt : muxStep.SecondaryCnt;
                                        
                    for (int portIndex = 0; portIndex < intersectionCount; portIndex++)
                    {
                        if (!stop)
                        {
                            if (_readerSupportsMUX)
                                reader.PeripheryControl.SetAntennaMux(muxStep, portIndex + 1, AntennaList[portIndex].selectedPower); // port is 1 based
                            else
                                reader.PeripheryControl.SetAntennaMux(new MuxStep(), 0, AntennaList[portIndex].selectedPower);

                            measuredSWRs[portIndex] = reader.PeripheryControl.MeasureSWR();
                        }
                        else
                            return measuredSWRs;
                    }
                }
                catch (TimeoutException)
                {
                    return null;
                }
                catch (StxEtxFunctionMismatchException)
                {
                    return null;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message); 
                    return null;
                }
            }
            return measuredSWRs;
        }

        /// <summary>
        /// Sets muxStep's power and its primary or secondary port from the antenna, applies the
        /// step, and remembers the antenna as activeAnt. A null antenna re-applies the remembered
        /// one. Errors are swallowed, and activeAnt keeps its previous value.
        /// </summary>
        private void setActiveAntenna(Antenna ant)
        {
            try
            {
                if (ant != null)
                {
                    muxStep.Power = ant.selectedPower;
                    if (ant.isPrimary)
                        muxStep.PrimaryPort = (byte)ant.id;
                    else
                        muxStep.SecondaryPort = (byte)ant.id;
                    reader.PeripheryControl.SetAntennaMux(muxStep);
                    activeAnt = ant;
                }
                else
                {
                    if (activeAnt != null)
                        setActiveAntenna(activeAnt);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Same steps as the overload above. The ref parameter is never reassigned, so the caller's
        /// variable keeps its value, including null.
        /// </summary>
        private void setActiveAntenna(ref Antenna ant)
        {
            try
            {
                if (ant != null)
                {
                    muxStep.Power = ant.selectedPower;
                    if (ant.isPrimary)
                        muxStep.PrimaryPort = (byte)ant.id;
                    else
                        muxStep.SecondaryPort = (byte)ant.id;
                    reader.PeripheryControl.SetAntennaMux(muxStep);
                    activeAnt = ant;
                }
                else
                {
                    if (activeAnt != null)
                        setActiveAntenna(activeAnt);
                }
            }
            catch (Exception)
            { }
        }

        #endregion
        #endregion
    }
}
