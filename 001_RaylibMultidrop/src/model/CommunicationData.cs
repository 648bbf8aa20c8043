using Raylib.Multidrop.components.collections;
using Raylib.Multidrop.components.protocol;

using System.Collections.Generic;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// Represents communication data containing attributes related to communication settings and protocols.
    /// </summary>
    public class CommunicationData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationData"/> class.
        /// </summary>
        public CommunicationData()
        {
            // Retains at most 1000 responses per head. The setter accepts any ICollection, so the
            // cap holds only while this buffer is kept.
            DataStream = new CircularBuffer<ResponseData>(1000, true);
        }

        /// <summary>
        /// Gets or sets the command declaration associated with the communication.
        /// </summary>
        public CommandDeclaration CommandDeclaration { get; set; }
        /// <summary>
        /// Gets or sets the connection configuration for establishing communication.
        /// </summary>
        public IConnectionConfiguration ConnectionConfig { get; set; }
        /// <summary>
        /// Gets or sets the command string to be sent for communication.
        /// </summary>
        public string CommandString { get; set; }
        /// <summary>
        /// Gets or sets the multidrop identifier for communication.
        /// </summary>
        public int MultidropID { get; set; }
        /// <summary>
        /// Gets or sets the head identifier for communication.
        /// </summary>
        public int HeadID { get; set; }
        /// <summary>
        /// Gets or sets the ASCII protocol settings for communication.
        /// </summary>
        public AsciiProtocol Protocol { get; set; }
        /// <summary>
        /// Gets or sets the collection of response data streams related to communication.
        /// </summary>
        public ICollection<ResponseData> DataStream { get; set; }

        /// <summary>
        /// Implicit bool operator to check if the CommunicationData object is not null.
        /// </summary>
        /// <param name="d">The CommunicationData object to check.</param>
        /// <returns>True if the CommunicationData object is not null; otherwise, false.</returns>
        public static implicit operator bool(CommunicationData d)
        {
            // Only null converts to false. No property is checked, so a freshly constructed
            // instance with nothing set still converts to true.
            return !(d == null);
        }
    }
}
