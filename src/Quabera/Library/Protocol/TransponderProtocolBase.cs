namespace Quabera {

    /// <summary>
    /// Base of the transponder protocols: holds the reader the requests go through.
    /// </summary>
    public abstract class TransponderProtocolBase : ITransponderProtocol {

        protected readonly Reader _reader;

        protected TransponderProtocolBase(Reader reader) {
            _reader = reader;
        }

        public bool IsReadBlocksImplemented {
            get {
                return GetType().GetMember("ReadBlocks").Length > 0;
            }
        }

        public bool IsWriteBlocksImplemented {
            get {
                return GetType().GetMember("WriteBlocks").Length > 0;
            }
        }

        /// <summary>
        /// Requests the EAS alarm state with the protocol's function code.
        /// </summary>
        /// <returns>true when a tag raised the EAS alarm</returns>
        protected bool EASAlarm(string functionCode) {
            return _reader.StxEtxRequest(functionCode).Substring(4) == "01";
        }
    }
}
