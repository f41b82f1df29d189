namespace STool_WPF {
    using System.ComponentModel;
    using Quabera;
    /// <summary>
    /// Implemented by work run from a BackgroundWorker's DoWork handler, so process executes off
    /// the UI thread.
    /// </summary>
    internal interface IBackgroundTask {
        void process(BackgroundWorker worker, DoWorkEventArgs e);
    }
    /// <summary>
    /// An uninitialised CycleState reads as started.
    /// </summary>
    public enum CycleState {
        started = 0,
        interrupted = 1,
        finished = 2,
    }
    public enum MessageTypes : int {

        /// <summary>
        /// Dummy message
        /// </summary>
        dummy = 0,

        /// <summary>
        /// Message that no device is selected.
        /// </summary>
        error_no_device = 1,

        /// <summary>
        /// Error message that connection to reader is disturbed
        /// </summary>
        error_connection_error = 2,

        /// <summary>
        /// Error message that the connection to the reader could be lost.
        /// </summary>
        error_connection_lost = 3,

        error_timeout = 4,

        error_no_antennas = 5,

        success_tag_write = 6,

        /// <summary>
        /// Error message that tag could not be written
        /// </summary>
        error_tag_write = 7,

        /// <summary>
        /// Error message that tag could not be read.
        /// </summary>
        error_tag_read = 8,

        error_reader_not_found = 9,

        error_no_serial_no = 10,
             
        error_swr = 11,

        msg_select_block_range = 12,

        msg_factory_settings_recovered = 13,

    	error_factory_settings_recovery = 14,

        msg_select_tag_first = 15,
    }
    /// <summary>
    /// Because ok is 0, an unset ReturnCodes field reads as success.
    /// </summary>
    public enum ReturnCodes : int {
        ok = 0,
        error_read = 1,
        error_write = 2,
        info_newIteration = 3,
        error_noAntennas = 4,
    }
    /// <summary>
    /// An uninitialised TaskType is scan_single, not idle, because scan_single holds the value 0.
    /// </summary>
    public enum TaskType {
        scan_single = 0,
        scan_cyclic = 1,
        scan_only_data = 2,
        write_data = 3,
        scan_swr = 4,
        update_scan_parameter = 5,
        run_tag_analysis = 6,
        idle = 7,
        suspend_worker = 8,
        recover_factory_settings = 9,
        recover_factory_settings_and_freeze_as_current = 10,
    }
}
