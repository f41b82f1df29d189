/*
 * Exercises the demo's model classes that load without WPF by calling them directly and checking
 * the results. Each test builds its own TagDictionary, DataRecord, Statistic or CurrentState, so
 * the only state two tests share is the class's read-only Gen2 transponder type. Some tests depend
 * on an order of calls: updateRecord for each read and then updateIsInRange to close a cycle, or
 * choosing a bank for the detail view, editing it and then taking the changes over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quabera;
using Xunit;

namespace STool_WPF.Tests
{
    /// <summary>
    /// The jobs of the WPF demo's classes that load without WPF: tag list, CSV, memory blocks, statistic, worker reports.
    /// </summary>
    public class DemoTests
    {
        private static readonly TransponderType Gen2 = new TransponderType(TagType.Gen2);

        [Fact]
        public void UpdateRecordCountsScansOfATagInOneRecord()
        {
            var tags = new TagDictionary();
            DataRecord first = tags.updateRecord(new DataRecord("E2001122", Gen2, 1, 1, -60), 1, 1, 0);
            // The same ID returns the record already kept rather than adding one, so the scan
            // count rises to 2 and the RSSI becomes the latest value, -40.
            DataRecord again = tags.updateRecord(new DataRecord("E2001122", Gen2, 1, 2, -40), 2, 1, 0);
            Assert.Same(first, again);
            Assert.Single(tags.ObservableTagCollection);
            Assert.Equal(2, first.NoScans);
            Assert.Equal(-40, first.Rssi);
            // Reads on antennas 1 and 2 set the first two of the eight history flags.
            Assert.Equal(new[] { true, true, false, false, false, false, false, false }, first.ScannedByAntHistory);
        }

        [Fact]
        public void ToCsvWritesTheGivenColumns()
        {
            var record = new DataRecord("E2001122", Gen2, 3, 2, -45);
            record.getMemoryBank(Gen2Bank.User).SetBlocks(new ushort[] { 0x1234, 0xABCD }, 0);
            // Each header name picks one field, and the output ends with a separator. A2 is "x"
            // because the fourth constructor argument is 2, and "block 1" yields ABCD because
            // block numbers start at zero.
            Assert.Equal("E2001122;3;EPC Gen2;;x;-45;true;ABCD;", record.ToCSV("ID;Count;TagType;A1;A2;RSSI;inRange;block 1", ';'));
        }

        [Fact]
        public void MemoryBankKeepsBlocksAtTheirAddresses()
        {
            MemoryBank bank = new DataRecord("E2001122", Gen2, 1).getMemoryBank(Gen2Bank.User);
            // Writing at start address 2 fills blocks 2 and 3 and leaves lower indexes null. The
            // Ascii text joins the blocks' characters, so 4142 and 4344 give "ABCD".
            bank.SetBlocks(new ushort[] { 0x4142, 0x4344 }, 2);
            Assert.Null(bank.Blocks[1]);
            Assert.Equal("4344", bank.Blocks[3].HexValue);
            Assert.Equal("ABCD", bank.Ascii);
            Assert.True(bank.BlocksUpdated);
            // Both ends of the 2..3 range are included, and each block comes back high byte first.
            Assert.Equal(new ushort[] { 0x4142, 0x4344 }, bank.GetBlocksAsUshort(2, 3));
            Assert.Equal(new byte[] { 0x43, 0x44 }, bank.GetBlocks(3, 3)[0]);
        }

        [Fact]
        public void DetailViewEditsReachTheBankWhenTakenOver()
        {
            var record = new DataRecord("E2001122", Gen2, 1);
            record.getMemoryBank(Gen2Bank.Epc).SetBlocks(new ushort[] { 0x3000, 0x1111, 0x2222 }, 0);
            record.SetMemoryBankForDetailView(Gen2Bank.Epc);
            record.MemoryBankShownInDetailView.Blocks[1].SetHEX("4142");
            record.MemoryBankShownInDetailView.Blocks[2].SetASCII("CD");
            // Edits to the detail-view copy stay out of the bank until they are taken over.
            Assert.Equal("1111", record.getBlocksOfBank(Gen2Bank.Epc)[1].HexValue);

            record.TakeOverChangesFromMemoryBankInDetailsView(1, 2 + 1); // the window passes the last block + 1
            Assert.Equal(Gen2Bank.Epc, record.MemoryBankShownInDetailView.Type);
            Assert.Equal(new[] { "3000", "4142", "4344" }, record.getBlocksOfBank(Gen2Bank.Epc).Select(b => b.HexValue));
            // 0x3000 gives "0" because its zero byte is left out.
            Assert.Equal("0ABCD", record.getMemoryBank(Gen2Bank.Epc).Ascii);
        }

        [Fact]
        public void BlockRecordConvertsHexAndAsciiWithinTheBlockSize()
        {
            var icode = new DataRecord("E004010012345678", new TransponderType(TagType.ICode), 1); // 4 bytes a block
            var block = new BlockRecord(0, "41004243", icode);
            Assert.Equal("ABC", block.AsciiValue); // 00 left out
            block.SetASCII("A\n");
            // Short text is right-aligned in the 4-byte block and padded with zero bytes in front.
            Assert.Equal("0000410A", block.HexValue);
            block.SetASCII("toolong");
            // Text and hex longer than the block size are cut to their first 4 bytes.
            Assert.Equal(("tool", "746F6F6C"), (block.AsciiValue, block.HexValue));
            block.SetHEX("4142434445");
            Assert.Equal(("41424344", "ABCD"), (block.HexValue, block.AsciiValue));
        }

        [Fact]
        public void StatisticRatesCompletedCyclesOnly()
        {
            var statistic = new Statistic();
            statistic.updateTagCountInCycle(4);
            statistic.updateTagCountInCycle(2);
            statistic.addCompletedCycle(2.0, 0);
            // Six tags over a 2.0 s cycle give 6 / 2.0 = 3 tags per second.
            Assert.Equal((1, 3, 2.0), (statistic.noCycles, statistic.tagsPerSecond, statistic.lastCycleDuration));

            statistic.updateTagCountInCycle(10);
            statistic.addInterruptedCycle(); // no rate, its tags dropped
            statistic.addCompletedCycle(1.0, 1);
            // The interrupted cycle still counts toward noCycles, but its 10 tags are not in the
            // rate.
            Assert.Equal((3, 1), (statistic.noCycles, statistic.tagsPerSecond));
        }

        [Fact]
        public void SnapshotKeepsWhatTheWorkerClearsAfterReporting()
        {
            var state = new CurrentState(TaskType.scan_cyclic, false) { activeAntenna = 2, cycleState = CycleState.finished, elapsedtime = 0.5, SWRValues = new[] { 1.5 } };
            state.TagList.Add(new DataRecord("01", Gen2, 1));
            // The worker clears and reuses its own state after reporting, and the snapshot's list,
            // array and scalars keep their values.
            CurrentState snapshot = state.TakeSnapshot();
            state.TagList.Clear();
            state.SWRValues[0] = 9;
            state.cycleState = CycleState.started;

            Assert.Single(snapshot.TagList);
            Assert.Equal(new[] { 1.5 }, snapshot.SWRValues);
            Assert.Equal((TaskType.scan_cyclic, 2, CycleState.finished, 0.5), (snapshot.task, snapshot.activeAntenna, snapshot.cycleState, snapshot.elapsedtime));
        }
    }

    /// <summary>
    /// The rules the jobs rest on: when a tag is in range, EAS keys, the types and banks offered, block areas.
    /// </summary>
    public class DemoRuleTests
    {
        private static readonly TransponderType Gen2 = new TransponderType(TagType.Gen2);

        [Fact]
        public void TagsAboveRssiMaxOrMissedInACycleAreOutOfRange()
        {
            var tags = new TagDictionary();
            DataRecord strong = tags.updateRecord(new DataRecord("01", Gen2, 1, 1, -40), 1, 1, -30);
            DataRecord weak = tags.updateRecord(new DataRecord("02", Gen2, 1, 1, -50), 1, 1, -30);
            // updateIsInRange closes a cycle and sets IsInRange from what that cycle saw.
            tags.updateIsInRange(1); // end of cycle
            // The maximum is -30, so a read at -20 counts as out of range.
            tags.updateRecord(new DataRecord("01", Gen2, 1, 1, -20), 1, 1, -30); // above RSSI max
            tags.updateRecord(new DataRecord("02", Gen2, 1, 1, -50), 1, 1, -30);
            tags.updateIsInRange(1);
            Assert.Equal((false, true), (strong.IsInRange, weak.IsInRange));

            // A tag that no read reaches in a cycle drops out of range even though it was in range
            // before.
            tags.updateRecord(new DataRecord("01", Gen2, 1, 1, -40), 1, 1, -30); // 02 missed
            tags.updateIsInRange(1);
            Assert.Equal((true, false), (strong.IsInRange, weak.IsInRange));
            // countItems() counts only tags in range, and countItems(false) counts every kept tag.
            Assert.Equal((1, 2), (tags.countItems(), tags.countItems(false)));
        }

        [Fact]
        public void EasAlarmsKeepOneRecordPerTagType()
        {
            var tags = new TagDictionary();
            var isoEas = new TransponderType(TagType.Iso15693, true);
            // EAS alarms have no ID and are keyed by the type's display string, so the two ISO
            // reads merge into one record with 2 scans and the I-Code alarm stays separate.
            tags.updateRecord(new DataRecord(null, isoEas, 1), 1, 1);
            tags.updateRecord(new DataRecord(null, isoEas, 1), 1, 1);
            tags.updateRecord(new DataRecord(null, new TransponderType(TagType.ICode, true), 1), 1, 1);
            Assert.Equal(2, tags.Count);
            Assert.Equal(2, tags["ISO 15693 EAS"].NoScans);
            Assert.Equal("EAS", tags["I-Code EAS"].IdStr);
        }

        [Fact]
        public void SupportedTagTypesGiveScanTypesEasVariantsAndBanks()
        {
            List<TransponderType> types = TransponderType.GetTransponderTypes(TagType.Gen2 | TagType.Iso15693 | TagType.Pcf7930);
            // The Pcf7930 flag adds nothing to the list, and Iso15693 adds both a scan entry and
            // an EAS entry.
            Assert.Equal(new[] { "EPC Gen2", "ISO 15693", "ISO 15693 EAS" }, types.Select(t => t.GetDisplayString()));

            // The Mode3 flag switches the bank names, so UII replaces EPC.
            Func<TransponderType, IEnumerable<string>> banks = t => BankType.GetAllItems(t.TagType == TagType.Mode3).Where(b => t.HasMemoryBank(b.Value)).Select(b => b.Name);
            Assert.Equal(new[] { "Reserved", "EPC", "TID", "User" }, banks(types[0]));
            Assert.Equal(new[] { "User" }, banks(types[1]));
            // The EAS variant has no memory banks.
            Assert.Empty(banks(types[2]));
            Assert.Equal(new[] { "Reserved", "UII", "TID", "User" }, banks(new TransponderType(TagType.Mode3)));
        }
    }
}
