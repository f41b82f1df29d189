using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using LibStxEtx_Shared;

namespace STool_WPF
{
    /// <summary>
    /// One transponder in the tag grid. It holds four memory banks, indexed by the numeric value of
    /// Gen2Bank.
    /// </summary>
    public class DataRecord : ViewModelBase
    {
        private List<MemoryBank> memoryBanks;
        
        /// <summary>
        /// unique identifier of the transponder - shown in column 'ID'
        /// </summary>
        private Quabera.Uid id;
		public Quabera.Uid ID
        {
            get { return id; }
            private set 
            {
                // IdStr is derived from ID, so it is notified as well.
                if (value != id)
                {
                    id = value;
                    NotifyPropertyChanged(nameof(ID));
                    NotifyPropertyChanged(nameof(IdStr));
                }
            }
        }

        /// <summary>
        /// Unique identifier already converted to a string 
        /// to avoid bindings/converters in ui...;
        /// </summary>
		public string IdStr
		{
			get
			{
				// Checked before ID, so EAS tags always show "EAS".
				if(Type.IsEAS) // for EAS: no ID is sent: we add it
				    return "EAS";

				return ID == null ? "<n/a>" : ID.ToString();
			}
		}

        /// <summary>
        /// Short, two letter type name
        /// </summary>
        private TransponderType type;
        public TransponderType Type
        {
            get { return type; }
            private set 
            {
                // TypeDisplayStr is derived from Type, so it is notified as well.
                if (value != type)
                {
                    type = value;
                    NotifyPropertyChanged(nameof(Type));
                    NotifyPropertyChanged(nameof(TypeDisplayStr));
                }
            }
        }

        public string TypeDisplayStr
        {
            get { return Type.GetDisplayString(); }
        }

        /// <summary>
        /// Count how often inventory reported this UID
        /// </summary>
        private int noScans;
		public int NoScans
        {
            get { return noScans; }
            set 
            {
                if (value != noScans)
                {
                    noScans = value;
                    NotifyPropertyChanged(nameof(NoScans));
                }
            }
        }

        private DateTime lastScan;
		public DateTime LastScan
        {
            get { return lastScan; }
            set 
            {
                if (value != lastScan)
                {
                    lastScan = value;
                    NotifyPropertyChanged(nameof(LastScan));
                }
            }
        }

        private bool isInRange;
		public bool IsInRange
        {
            get { return isInRange; }
            private set 
            {
                if (value != isInRange)
                {
                    isInRange = value;
                    NotifyPropertyChanged(nameof(IsInRange));
                }
            }
        }

        /// <summary>
        /// This one is more for debug purposes...
        /// Do differently, if we have the time:
        ///   red, if just seen by this, otherweise how it was last seen
        /// </summary>
        private ObservableCollection<bool> scannedByAnt;
		public ObservableCollection<bool> ScannedByAnt
        {
            get { return scannedByAnt; }
            private set 
            {
                if (value != scannedByAnt)
                {
                    scannedByAnt = value;
                    NotifyPropertyChanged(nameof(ScannedByAnt));
                }
            }
        }

        private ObservableCollection<bool> scannedByAntHistory;
        public ObservableCollection<bool> ScannedByAntHistory
        {
            get { return scannedByAntHistory; }
            private set
            {
                if (value != scannedByAntHistory)
                {
                    scannedByAntHistory = value;
                    NotifyPropertyChanged(nameof(ScannedByAntHistory));
                }
            }
        }

        /// <summary>
        /// the size of a read access to a memory bank in bytes... - different per tag type
        /// 2 for gen2 and most others
        /// 4 for icode
        /// 0 for 15693
        /// </summary>
        private int blockSize;
        public int BlockSizeInBytes
        {
            get { return blockSize; }
            set 
            {
                if (value != blockSize)
                {
                    blockSize = value;
                    NotifyPropertyChanged(nameof(BlockSizeInBytes));
                }
            }
        }

        private MemoryBank memoryBankShownInDatagrid;
        public MemoryBank MemoryBankShownInDatagrid
        {
            get { return memoryBankShownInDatagrid; }
            private set 
            {
                if (value != memoryBankShownInDatagrid)
                {
                    memoryBankShownInDatagrid = value;
                    NotifyPropertyChanged(nameof(MemoryBankShownInDatagrid));
                }
            }
        }
        public void SetMemoryBankForDatagridView(Quabera.Gen2Bank bankType)
        {
            // The datagrid gets the bank itself, not a copy; block changes made by the worker show
            // up there.
            MemoryBankShownInDatagrid = getMemoryBank(bankType);
        }

        private MemoryBank memoryBankShownInDetailView;
        public MemoryBank MemoryBankShownInDetailView
		{
			get { return memoryBankShownInDetailView; }
			private set 
			{
				if (value != memoryBankShownInDetailView)
				{
					memoryBankShownInDetailView = value;
					NotifyPropertyChanged(nameof(MemoryBankShownInDetailView));
				}
			}
		}
		public void SetMemoryBankForDetailView(Quabera.Gen2Bank bankType)
		{
            // work with a _copy_ of the data,
            // so that the user cannot influence what the machine is just reading
            // the changes are only synced to the original memory banks by button click
			MemoryBankShownInDetailView = new MemoryBank(getMemoryBank(bankType));
		}

        //==============================================================

        private int rssi;
        public int Rssi
        {
            get { return rssi; }
            set 
            {
                if (value != rssi)
                {
                    rssi = value;
                    NotifyPropertyChanged(nameof(Rssi));
                }
            }
        }

        /// <summary>
        /// needed to detect if the user/machine modified something in the datarecord
        /// </summary>
        public bool BlocksUpdated
        {
            // The detail view holds a copy that is not in memoryBanks, so it is checked
            // separately.
            get
            {
                if (memoryBankShownInDetailView != null
                 && memoryBankShownInDetailView.BlocksUpdated)
                    return true;

                // combine working value with all other mem banks
                return memoryBanks.Where(m => m.BlocksUpdated).Any();
            }
        }
        
        /// <summary>
        /// Calls to updateIsInRange with a non-negative threshold since the last reset.
        /// </summary>
        private int lastTimeScanned { get; set; }

        /// <summary>
        /// Count scans for this record in a row if 0 reset
        /// to determine isInRange
        /// </summary>
        /// <param name="threshold">Consider as not in range after X misses. Negative: reset the counter and set in range.</param>
        public void updateIsInRange(int threshold = -1) 
        {
            // With threshold 1, the first miss after a reset gives 1, still in range; the second
            // gives 2, out of range.
            if (threshold < 0) 
            {
                lastTimeScanned = 0;
                IsInRange = true;
            }
            else
            {
                lastTimeScanned++;
                IsInRange = lastTimeScanned <= threshold;
            }
        }

        /// <summary>
        /// determine if we have to 'gray out' the tag (time elapsed)
        /// </summary>
        /// <param name="span">Use default to perform calculation</param>
        public void updateIsInRange(double timeout, double span = -1.0) 
        {
            // Timeouts below 0.3 s are replaced by 1.0 s. Example: timeout 0.2 and last scan 1.5 s
            // ago gives span 1.5, which is not below 1.0, so the tag is out of range.
            timeout = timeout < 0.3 ? 1.0 : timeout;
            
            if(span < 0.0)
                span = DateTime.Now.Subtract(LastScan).TotalSeconds;
            
            IsInRange = (span < timeout); 
        }
        
        /// <summary>
        /// if we only want to show the ID of the antenna
        /// the transponder was seen on, we may pass in the ID
        /// this one will set the members ScannedByAnt and ScannedByAntHistory
        /// to indicate the user that the transponder it somewhere in the area
        /// he is supposed to 'take care of'
        /// </summary>
        /// <param name="scannedByAntID">the ant ID he was seen</param>
        public void setScannedByAnt(int scannedByAntID)
        {
            // A new collection on every call. Antenna IDs 1..8 map to indices 0..7; an ID above 8
            // throws. An ID of 0 or less replaces the history with this all-false collection, so
            // both properties then refer to one collection.
            ScannedByAnt = new ObservableCollection<bool>(new bool[8]); // 8 x false
            if (scannedByAntID > 0)
            {
                ScannedByAnt[scannedByAntID - 1] = true;
                ScannedByAntHistory[scannedByAntID - 1] = true;
            }
            else
            {
                ScannedByAntHistory = ScannedByAnt;
            }
        }
        
        /// <summary>
        /// Each field is followed by the separator, so a line ends with one. Header names must
        /// match the grid column headers. Unknown names give an empty field. "A1".."A8" read
        /// history indices 0..7.
        /// </summary>
        public string ToCSV(string headers, char separator)
        {
            var blocks = MemoryBankShownInDatagrid.Blocks;
            string Result = "";
            string[] columns = headers.Split(new char[] { separator });
            for (int i = 0; i < columns.Length; i++, Result += separator)
            {
                switch (columns[i])
                {
                    case "ID": Result += this.IdStr; break;
                    case "Count": Result += this.NoScans.ToString(); break;
                    case "TagType": Result += Type.GetDisplayString(); break;
                    case "A1": Result += (ScannedByAntHistory[0] ? "x" : ""); break;
                    case "A2": Result += (ScannedByAntHistory[1] ? "x" : ""); break;
                    case "A3": Result += (ScannedByAntHistory[2] ? "x" : ""); break;
                    case "A4": Result += (ScannedByAntHistory[3] ? "x" : ""); break;
                    case "A5": Result += (ScannedByAntHistory[4] ? "x" : ""); break;
                    case "A6": Result += (ScannedByAntHistory[5] ? "x" : ""); break;
                    case "A7": Result += (ScannedByAntHistory[6] ? "x" : ""); break;
                    case "A8": Result += (ScannedByAntHistory[7] ? "x" : ""); break;
                    case "RSSI": Result += this.Rssi.ToString(); break;
                    case "inRange": Result += (IsInRange ? "true" : "false"); break;
                    default: if ((blocks != null) && (columns[i].StartsWith("block "))) { Result += HexValueOfBlock(blocks, columns[i]); }; break;
                }
            }
            return Result;
        }
        private string HexValueOfBlock(IList<BlockRecord> blocks, String columnName)
        {
            int bn;
            // Remove(0, 6) strips "block ": "block 3" reads blocks[3]. Text that is not a number,
            // or a number not below blocks.Count, gives an empty field.
            if (int.TryParse(columnName.Remove(0, 6), out bn) && bn < blocks.Count) { return blocks[bn].HexValue; }
            return string.Empty;
        }

        /// <summary>
        /// if we don't want to show ALL the ant it was seen, but only the first
        /// we can get this one via this convenience method,
        /// so that we can state the correct ID instead
        /// </summary>
        /// <returns>index of first item in ScannedByAnt set to true, +1 (due to the fact that the antenna is numbered from 1-8, while the list starts with 0)</returns>
        public int getScannedByAntID()
        {
            // If no antenna is set, this returns Count + 1, which is 9 for the eight entries.
            int i = 0;
            while (i < ScannedByAnt.Count && !ScannedByAnt[i])
                ++i;

            return i + 1;
        }

        internal void ResetBlocksUpdatedFlag()
        {
			foreach(var mb in memoryBanks)
				mb.ResetWasUpdatedFlag();
            memoryBankShownInDetailView?.ResetWasUpdatedFlag();
        }

        /// <summary>
        /// Only Rssi, LastScan and the banks that the new record actually read are taken over; the
        /// other values stay as they are. The block collection instance is assigned, not copied.
        /// </summary>
        internal void updateFrom(DataRecord newRecord)
        {
            if(this == newRecord)
                return;

            Rssi = newRecord.Rssi;
            LastScan = newRecord.LastScan;
            
            foreach(var newBank in newRecord.memoryBanks)
                if(newBank.Blocks != null && newBank.Blocks.Any()) // new record has read this mem bank
                    replaceBlocksInBank(newBank.Type, newBank.Blocks);
        }

        public MemoryBank getMemoryBank(Quabera.Gen2Bank type)
		{
			// The list order in the constructor (Reserved, Epc, Tid, User) must match the numeric
			// values of Gen2Bank.
			return memoryBanks[(int)type];
        }

        private void replaceBlocksInBank(Quabera.Gen2Bank bankType, ObservableCollection<BlockRecord> newBlocks)
        {
            getMemoryBank(bankType).Blocks = newBlocks;
        }

        public int getBlockCountOfBank(Quabera.Gen2Bank bankType)
        {
            return getMemoryBank(bankType).BlockCount;
        }
        public void setBlockCountOfBank(Quabera.Gen2Bank bankType, int count)
        {
            getMemoryBank(bankType).BlockCount = count;
        }
        
        public IList<BlockRecord> getBlocksOfBank(Quabera.Gen2Bank bankType)
        {
            return getMemoryBank(bankType).Blocks;
        }

        /// <summary>
        /// endBlock is exclusive. MemoryBankShownInDetailView must be set, and both banks must hold
        /// at least endBlock blocks. The values go through the plain setters, so they are not
        /// truncated again.
        /// </summary>
        internal void TakeOverChangesFromMemoryBankInDetailsView(int startBlock, int endBlock)
        {
			var currentBank = getMemoryBank(MemoryBankShownInDetailView.Type);
			for(int intBlockNumber = startBlock; intBlockNumber < endBlock; intBlockNumber++)
			{	
				currentBank.Blocks[intBlockNumber].HexValue = MemoryBankShownInDetailView.Blocks[intBlockNumber].HexValue;
				currentBank.Blocks[intBlockNumber].AsciiValue = MemoryBankShownInDetailView.Blocks[intBlockNumber].AsciiValue;
			}
			// The bank's combined text is rebuilt from the updated blocks.
			currentBank.UpdateAsciiStr();
        }

        public DataRecord(Quabera.Uid ID, TransponderType type, int noScans, int scannedByAntID = -1, int rssi = -1)
        {
            this.ID = ID;
            this.Type = type;

            this.NoScans = noScans;
            this.LastScan = DateTime.Now;
            this.IsInRange = true;

            // The history must exist before setScannedByAnt, which writes into it for a positive
            // antenna ID.
            this.ScannedByAntHistory = new ObservableCollection<bool>(new bool[8]); // 8 x false
            this.setScannedByAnt(scannedByAntID);

            this.Rssi = rssi;

            switch (type.TagType)
            {
                case Quabera.TagType.ICode:
                    this.BlockSizeInBytes = 4;
                    break;
				case Quabera.TagType.Iso15693:
					this.BlockSizeInBytes = 0;
					break;
                default:
                    this.BlockSizeInBytes = 2;
                    break;
            }

            // Created after BlockSizeInBytes is set, and before the datagrid is pointed at the
            // User bank.
            memoryBanks = new List<MemoryBank>()
            {
                new MemoryBank(Quabera.Gen2Bank.Reserved, this),
                new MemoryBank(Quabera.Gen2Bank.Epc, this),
                new MemoryBank(Quabera.Gen2Bank.Tid, this),
                new MemoryBank(Quabera.Gen2Bank.User, this)
            };
            MemoryBankShownInDatagrid = getMemoryBank(Quabera.Gen2Bank.User);

            this.lastTimeScanned = 0;
        }

        public DataRecord(string ID, TransponderType type, int NoScans, int scannedByAntID = -1, int rssi = -1, List<BlockRecord> blocks = null, string ascii = null)
            : this(new Quabera.Uid(ID), type, NoScans, scannedByAntID, rssi)
        {
            // The blocks are copied into a new ObservableCollection for the User bank.
            if (blocks != null) // the ASCII value is the blocks' text, taken from them
            {
                replaceBlocksInBank(Quabera.Gen2Bank.User, new ObservableCollection<BlockRecord>(blocks));
                getMemoryBank(Quabera.Gen2Bank.User).UpdateAsciiStr();
            }
        }
    }
}
