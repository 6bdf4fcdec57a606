/*
 * Defines a running checksum over a byte stream. Callers feed data one byte at a time or as array
 * slices through the Update overloads, and the total builds up across calls. Value reports the
 * result at any point. Reset returns the checksum to the state it had before any data was added,
 * so one instance can be reused for another stream.
 */
using System.Linq;

namespace VALNEVIKDatabasePackager
{
    /// <summary>
    /// The single-byte Update takes an int but only its low byte counts, so the two overloads can
    /// be mixed over the same stream.
    /// </summary>
    public interface ICheckSum
    {
        /// <summary>
        /// Returns the data checksum computed so far.
        /// </summary>
        long Value { get; }

        /// <summary>
        /// Resets the data checksum as if no update was ever called.
        /// </summary>
        void Reset();

        /// <summary>
        /// Adds one byte to the data checksum.
        /// </summary>
        /// <param name = "b">
        /// the data value to add. The high byte of the int is ignored
        /// </param>
        void Update(int b);

        /// <summary>
        /// Updates the data checksum with the bytes taken from
        /// the array starting at buffPtr.index
        /// </summary>
        /// <param name = "b">
        /// an array of bytes
        /// </param>
        void Update(byte[] b, int startOffset, int length);
    }
}
