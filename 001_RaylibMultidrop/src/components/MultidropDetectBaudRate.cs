/*
 * Finds a device on a multidrop serial line by trying each box address from lowID to highID and,
 * for each address, every configured baud rate. The search stops at the first address and rate
 * where tryConnection succeeds, or when the token is cancelled. The shared configuration is left
 * holding the last address tried, with multidrop enabled.
 */
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using System.Threading;

namespace Raylib.Multidrop.components
{
    public class MultidropDetectBaudRate: AutoDetectBaudRate
    {
        public int MultidropAddress { get; set; }

        protected int _currentMultidropID;
        protected int _originalMultidropID;
        protected int lowID;
        protected int highID;

        protected ISerialPortConfiguration _ispc;

        protected CancellationToken cancellationToken;

        /// <summary>
        /// Builds its own port wrapper from ispc. No cancellation token is given, so the search
        /// runs until a match is found or all addresses are exhausted.
        /// </summary>
        public MultidropDetectBaudRate(ISerialPortConfiguration ispc, int timeout, AsciiProtocol ap, int lowestID, int highestID)
            : base(new SerialPortCommunicationImp(ispc), timeout)
        {
            _ap = ap;
            lowID = lowestID;
            highID = highestID;
            _ispc = ispc;
        }

        /// <summary>
        /// Reuses the caller's port configuration and applies timeout as its read timeout.
        /// </summary>
        public MultidropDetectBaudRate(SerialPortCommunicationImp com, int timeout, AsciiProtocol ap, int lowestID, int highestID)
            : base(com, timeout)
        {
            _ap = ap;
            lowID = lowestID;
            highID = highestID;
            _ispc = com.Config;
            _ispc.ReadTimeOut = timeout;
        }

        public MultidropDetectBaudRate(SerialPortCommunicationImp com, int timeout, AsciiProtocol ap, int lowestID, int highestID, CancellationToken cancellationToken)
            : base(com, timeout)
        {
            _ap = ap;
            lowID = lowestID;
            highID = highestID;
            _ispc = com.Config;
            _ispc.ReadTimeOut = timeout;
            this.cancellationToken = cancellationToken;
        }

        protected override int iterateBaudRates(ref bool found) 
        {
            int baudratecounter = 0;
            var ap = (AsciiProtocol)_ap.DeepClone();
            // box ID iteration outer loop
            for (int id = lowID; (!found && id <= highID && !cancellationToken.IsCancellationRequested); id++)
            {
                // Each address starts again at the last entry of _baudrates and works down to
                // index 0.
                baudratecounter = _baudrates.Length - 1;

                do
                {
                    _icom.Config.BaudRate = _baudrates[baudratecounter];

                    // A fresh connection for each attempt picks up the baud rate just written to
                    // the shared configuration. It is closed in finally even if tryConnection
                    // throws.
                    using (ICommunication com = new SerialPortCommunicationImp(_icom.Config)) 
                    {
                        if (!com.IsOpen())
                        {
                            try
                            {
                                com.OpenConnection();
                                _ap.MultidropAddress = id;
                                found = tryConnection(com);
                                // These are set whether or not the attempt succeeded, so after a
                                // failed search they hold the last address tried.
                                _ispc.MultidropAddress = id;
                                _ispc.MultidropEnabled = true;
                                MultidropAddress = id;

                            }
                            finally { com.CloseConnection(); }
                        }
                    }
                    if (found)
                        break;


                } while ((--baudratecounter >= 0) && (!cancellationToken.IsCancellationRequested));
            }
            // Index into _baudrates of the matching rate when found is true; after
            // exhausting all rates it is -1.
            return baudratecounter;
        }

    }
}
