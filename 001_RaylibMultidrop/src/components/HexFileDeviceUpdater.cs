/*
 * Sends a firmware image in hex-file text form to a device, one line at a time. Before writing, it
 * asks the device for its %APP value. If the file's first line carries the matching address, the
 * first block is skipped; otherwise the reader is rewound so that block is written. Each line
 * starting with ':' goes out as a %P command and must be acknowledged with a reply containing
 * "!%P". The updater derives from ProgressChangedEventArgs and reports itself after each
 * acknowledged line, so listeners read WriteCount against LineCount.
 */
using Raylib.Multidrop.exceptions;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace Raylib.Multidrop.components
{

   /// <summary>
   /// The base is built with percentage 0 and null user state, so progress is carried only by
   /// WriteCount and LineCount.
   /// </summary>
   public class HexFileDeviceUpdater:ProgressChangedEventArgs
   {
      public Progress<HexFileDeviceUpdater> UpdateProgress { get; private set; }
      public int LineCount { get; private set; }
      public int WriteCount { get; private set; }
      protected IConnectionConfiguration config;
      public static string EVERYTHING = "99";
      protected GenericDeviceInterface iface;
      private ICommunication com;
      /// <summary>
      /// The device acknowledges each transferred line with a reply containing "!%P".
      /// </summary>
      private const string UPDATE_FIRMWARE_LINE_TRANSFER = "%P";
      private const string HEX_FILE_LINE_START_CHECK_STRING = ":";
      private const string LINE_PREFIX_REPLACEMENT_MARKER = ":";

      protected ICommunicationHelper comHelper = new ICommunicationHelper();

      public HexFileDeviceUpdater(ICommunication com, EstablishedDevice esta) : base(0, null)
      {
         this.com = com;
         // Progress<T> captures the current synchronization context here, so handlers run on the
         // thread that constructed the updater.
         this.UpdateProgress = new Progress<HexFileDeviceUpdater>();
         this.iface = new GenericDeviceInterface(com, esta);
      }

      /// <summary>
      /// Always false in this class; derived types decide compatibility.
      /// </summary>
      public virtual bool CheckIfDeviceTypeIsCompatible()
      {
         return false;
      }

      public virtual void WriteToDevice(Stream firmwareUpdateStream, bool pollPause)
      {
         var progress = this.UpdateProgress as IProgress<HexFileDeviceUpdater>;
         var sr = new StreamReader(firmwareUpdateStream);
         // Must run before the first ReadLine, because it may leave the reader positioned after
         // the first block.
         skipFirstFirmwareBlockIfNeeded(sr);
         string line = sr.ReadLine();

         // The first line read must start with ':', otherwise InvalidDataException is thrown
         // before anything is sent.
         if(line.Substring(0,1) == HEX_FILE_LINE_START_CHECK_STRING)
         {
            //read each line in the file, do task until the file is at its end (producing readline as null)
            this.WriteCount = 0;
            while(line != null)
            {
               string response = string.Empty;
               if(line.Substring(0,1) == HEX_FILE_LINE_START_CHECK_STRING)
               {
                  // The leading ':' is stripped, so ":10000000..." is sent as the %P data
                  // "10000000...".
                  iface.WriteLine(iface.Protocol.SetString(UPDATE_FIRMWARE_LINE_TRANSFER,line.Substring(1,line.Length-1)));
                  if(pollPause)
                     Thread.Sleep(1);

                  // The helper is given a timeout value of 35000 for this reply.
                  response = comHelper.ReadLineWithVariableTimeout(iface,35000);

                  // Lines already sent stay written on the device when this throws.
                  if(!response.Contains("!" + UPDATE_FIRMWARE_LINE_TRANSFER)) 
                  {
                     throw new Exception("Firmware write failed.");
                  }
                  
                  // The end line is sent and acknowledged, but it is not counted in WriteCount and
                  // no progress is reported for it.
                  if(line.Contains(":00000001FF"))
                  {
                     return;                     
                  }
                  this.WriteCount++;
                  // The same instance is reported every time, so a handler posted to another
                  // context may see a later WriteCount.
                  progress.Report(this);
               }
               else
               {
                  throw new InvalidDataException("Invalid data in firmware file.");                                    
               }
               line = sr.ReadLine();
            }           
         }
         else
         {
            throw new InvalidDataException("Could not test positive for file start.");
         }
      }

      protected void connectIfNecessary()
      {
         if(!this.iface.IsOpen)
         {
            this.iface.Connect();
         }
      }

      private void skipFirstFirmwareBlockIfNeeded(StreamReader sr)
      {
         // A reply without "!%APP" means the query failed, and DeviceCommunicationError is thrown.
         string appData = iface.Get("%APP");
         if(appData.Contains("!%APP"))
         {
            LineCount = 0;
            iface.Protocol.ExtractResult(ref appData,"%APP");
            // Example: if the extracted value starts with "0800", the first line is compared
            // against ":020000040800".
            string dataLineStart = ":02000004" + appData.Substring(0,4);
            // Saved so the reader can be rewound when the first block is not skipped.
            long positionBefore = sr.BaseStream.Position;
            string blockLine = sr.ReadLine();
            if(blockLine.Contains(dataLineStart))
            {
               // LineCount ends as the number of lines in the first block, including its end line.
               while(blockLine != null)
               {
                  LineCount++;
                  if(blockLine.Contains(":00000001FF"))
                  {
                     // Returns without rewinding, so WriteToDevice resumes at the line after the
                     // first block's end.
                     return;
                  }
                  blockLine = sr.ReadLine();
               }
            }
            else
            {
               while(blockLine != null)
               {
                  LineCount++;
                  if(blockLine.Contains(":00000001FF"))
                  {
                     break;
                  }
                  blockLine = sr.ReadLine();
               }
            }
            // DiscardBufferedData is needed because the StreamReader has read ahead; without it,
            // stale buffered text would be returned after the rewind.
            sr.BaseStream.Position = positionBefore;
            sr.DiscardBufferedData();
         }
         else
         {
            throw new DeviceCommunicationError("failed to communicate with device while trying to ask for %APP" + appData);
         }
      }
   }
}
