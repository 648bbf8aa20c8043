using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using System;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// Additional communication helper methods. I wonder if they should not be part
    /// of the corresponding type, the ICommunication.
    /// </summary>
    public class ICommunicationHelper
    {
        /// <summary>
        /// Must be intended to read complete lines, so you must start it right after a write.
        /// Or before, as the connection recvqeues everytime untill a complete line has been read so the connection does not hang
        /// between readcalls.
        /// </summary>
        /// <param name="com"></param>
        /// <param name="maxTimeout"></param>
        /// <returns></returns>
        public string ReadLineWithVariableTimeout(ICommunication com, int maxTimeout)
        {
            // Falls back to the full timeout when the configuration is neither Ethernet nor
            // serial, which allows exactly one read.
            int subTimeout = maxTimeout;
            string resp = string.Empty;
            int retry = 0;

            if (com.CommunicationConfiguration is EthernetConfiguration)
            {
                // The per-read timeout of the connection decides how many reads fit, e.g. 5000 ms
                // over a 1000 ms read timeout gives five attempts.
                subTimeout = (com.CommunicationConfiguration as EthernetConfiguration).ReadTimeout;
            }
            else if (com.CommunicationConfiguration is SerialPortConfiguration)
            {
                subTimeout = (com.CommunicationConfiguration as SerialPortConfiguration).ReadTimeOut;
            }

            do
            {
                try
                {
                    resp = com.ReadLine();
                }
                catch (Exception e)
                {
                    // Only timeouts and IO errors count as a retry; any other exception leaves at
                    // once.
                    if (e is TimeoutException || e is System.IO.IOException)
                    {
                        retry++;
                        resp = string.Empty;
                    }
                    else
                    {
                        throw;
                    }

                    // Once the budget is used up the last timeout is rethrown rather than
                    // returning an empty line.
                    if (retry >= maxTimeout / subTimeout)
                    {
                        throw;
                    }
                }
            } while (retry < maxTimeout / subTimeout && resp == string.Empty);

            return resp;
        }
    }
}
