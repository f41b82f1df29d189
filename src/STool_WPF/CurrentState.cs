using System.Collections.Generic;

namespace STool_WPF
{
    /// <summary>
    /// what the worker reports to the window: the tags of one antenna or cycle, SWR values, the outcome
    /// </summary>
    public class CurrentState
    {
        /// <summary>
        /// Fields rather than properties: the worker fills them and the window reads a snapshot of
        /// them.
        /// </summary>
        public TaskType task;
        public List<DataRecord> TagList = new List<DataRecord>();
        public ReturnCodes ReturnCode;
        public CycleState cycleState;
        /// <summary>
        /// Antenna numbers start at 1; -1 stays until the worker sets a value.
        /// </summary>
        public int activeAntenna = -1;
        public int nextActiveAntenna = -1;
        public bool readTagContent;
        public double elapsedtime;
        public double[] SWRValues;
        /// <summary>
        /// Block range of the memory task; EndBlock is inclusive.
        /// </summary>
        public int StartBlock = -1;
        public int EndBlock = -1;

        public CurrentState(TaskType task, bool readTagContent)
        {
            this.task = task;
            this.readTagContent = readTagContent;
        }

        /// <summary>
        /// copy for ReportProgress: the view reads it later, while the worker clears and refills its TagList
        /// </summary>
        public CurrentState TakeSnapshot()
        {
            // MemberwiseClone is shallow, so the list and the array would still be shared with the
            // worker. Both are copied. The DataRecord objects inside stay shared.
            var snapshot = (CurrentState)MemberwiseClone();
            snapshot.TagList = new List<DataRecord>(TagList);
            snapshot.SWRValues = (double[])SWRValues?.Clone();
            return snapshot;
        }
    }
}
