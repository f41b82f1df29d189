
namespace Quabera
{
    /// <summary>
    /// Access protocol for transponders
    /// </summary>
    public interface ITransponderProtocol
    {
        /// <summary>
        /// Gets a value indicating that this protocol support reading of block using ReadBlocks
        /// </summary>
        bool IsReadBlocksImplemented { get; }
        
        /// <summary>
        /// Gets a value indicating that this protocol support writing of block using WriteBlocks
        /// </summary>
        bool IsWriteBlocksImplemented { get; }

    }
}
