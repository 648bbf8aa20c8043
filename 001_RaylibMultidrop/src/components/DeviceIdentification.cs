/*
 * Identifies a device over a multidrop connection in two stages: first the box, then the heads
 * behind it. IdentBox opens the connection if needed and runs a one-shot task that queries three
 * values through the multidrop ASCII protocol. It sets firstStageComplete only when all three
 * values could be extracted. IdentHeads requires that flag and loads its command list from an
 * embedded XML resource. It then probes head IDs one by one with the same kind of task, recording
 * each head's values and whether it answered, until enough heads are connected.
 */
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace Raylib.Multidrop.components
{
   public class DeviceIdentification : IDisposable
   {
      private ICommunication com;
      private DeviceDeclaration initCommands;
      /// <summary>
      /// Set to true only at the end of a successful IdentBox; IdentHeads throws
      /// NotSupportedException while it is false.
      /// </summary>
      private bool firstStageComplete = false;

      /// <summary>
      /// One entry per probed head ID; connected ends up false when the task faulted or any of the
      /// three values failed to extract.
      /// </summary>
      public struct Head
      {
         internal string fw;
         internal string uid;
         internal bool connected;
         public string serialnumber;
      }

      internal DeviceIdentification(ICommunication com)
      {
         this.com = com;
      }

      /// <summary>
      /// All three outputs start as empty strings, so they are never null even when the method
      /// returns false early.
      /// </summary>
      internal bool IdentBox(out string boxID, out string boxSerial, out string boxFW)
      {
         boxID = boxSerial = boxFW = string.Empty;
         if(!com.IsOpen())
         {
            if(!com.OpenConnection())
               return false;
         }
         // A second IsOpen check means a true result from OpenConnection alone is not enough to
         // proceed.
         if(!com.IsOpen())
            return false;

         //apply correct memory ascii protocol parser for multidrop devices
         AsciiProtocol p = SessionFactory.HandleMultidrop(com.CommunicationConfiguration as IMultidrop, new AsciiProtocol());

         // The order here fixes the indexes used below: DataStore[0..2] and commands[0..2] map to
         // identification, serial number and firmware.
         CommandName[] cmds = { CommandName.Unitidentification, CommandName.Serialnumber, CommandName.BoxFirmwareRevision };
         CommandDeclaration[] commands;
         var pt = SessionFactory.This.CreateTaskObject(cmds, com, new UserOperation(UserOperation.ExclusiveOperations.ONCE), p, out commands);

         //increase poll pause if using serialport to 1ms - (it seems to be necessary)
         if(com.CommunicationConfiguration is SerialPortCommunicationImp && pt.PollPause == 0)
            pt.PollPause = 1;

         // One response collection per command, read back below by the same index.
         pt.DataStore = new ICollection<ResponseData>[cmds.Length];

         try
         {
            // Wait(5000) returns false on timeout without throwing, so reading continues with
            // whatever responses arrived; only a faulted task (AggregateException) makes the
            // method return false.
            pt.Run().TaskObject.Wait(5000);
         }
         catch(AggregateException)
         {
            return false;
         }
         catch(Exception)
         {

         }

         // Last(o => true) takes the most recent response, so if two replies arrived for a command
         // the second one is used; an empty collection yields an empty string.
         boxID = pt.DataStore[0].Count > 0 ? pt.DataStore[0].Last(o => true).Response : string.Empty;
         boxSerial = pt.DataStore[1].Count > 0 ? pt.DataStore[1].Last(o => true).Response : string.Empty;
         boxFW = pt.DataStore[2].Count > 0 ? pt.DataStore[2].Last(o => true).Response : string.Empty;

         // ExtractResult rewrites the value in place using the command's ASCII text; a failure
         // here leaves firstStageComplete false.
         if(!p.ExtractResult(ref boxID,commands[0].ascii_cmd.Value))
            return false;

         if(!p.ExtractResult(ref boxSerial, commands[1].ascii_cmd.Value))
            return false;

         if(!p.ExtractResult(ref boxFW, commands[2].ascii_cmd.Value))
            return false;

         firstStageComplete = true;

         return firstStageComplete;
      }

      /// <summary>
      /// Call after bootstrap - or after you ident the box somehow else...
      /// </summary>
      internal bool IdentHeads(int maxHeads, int maxHeadIDs, out Head[] heads)
      {
         if(!this.firstStageComplete)
            throw new NotSupportedException("call boostrap box first");

         if(!this.com.IsOpen())
            this.com.OpenConnection();

         //The list of commands to use during the ident is read from an embedded XML resource

         XmlSerializer serializer = new XmlSerializer(typeof(DeviceDeclaration));

         Stream stream = null;

         // The second resource name is tried only when the first lookup returns null.
         stream = this.GetType().Assembly.GetManifestResourceStream("Raylib.Multidrop.devicedata.DeviceIdentificationCommands.xml");

         if(stream == null)
            stream = this.GetType().Assembly.GetManifestResourceStream("Raylib.MultidropLib.devicedata.DeviceIdentificationCommands.xml");

         initCommands = (DeviceDeclaration)serializer.Deserialize(stream);
         // Entries not reached because of the early break below keep their defaults: connected
         // false and null strings.
         heads = new Head[maxHeadIDs];

         //supply a specific identifying object
         AsciiProtocol p = SessionFactory.HandleMultidrop(com.CommunicationConfiguration as IMultidrop, new AsciiProtocol());

         int connectedHeads = 0;
         try
         {
            // Example: maxHeadIDs 4, maxHeads 2, heads 1 and 3 answer: IDs 1, 2 and 3 are probed,
            // the loop breaks after 3, and heads[3] is never touched.
            for(int i = 0; i < maxHeadIDs; i++)
            {
               // Assumed connected, then cleared on any failure below.
               heads[i].connected = true;
               // First throws if the command is missing, and the outer catch then makes the method
               // return false.
               CommandDeclaration hidCmd = initCommands.protocol[0].cmd.First(c => c.cmd_id == CommandName.Headidentification);
               if(hidCmd == null) throw new NullReferenceException("The needed command (CommandName.Headidentification) was not specificied in DeviceIdentificationCommands");

               // Head IDs on the wire start at 1, while the array index starts at 0.
               p.HeadID = i + 1;


               CommandName[] cmds = { CommandName.Headidentification, CommandName.Serialnumber, CommandName.HeadFirmwareRevision };
               CommandDeclaration[] commands;
               var pt = SessionFactory.This.CreateTaskObject(cmds, com, new UserOperation(UserOperation.ExclusiveOperations.ONCE), p, out commands);

               //increase poll pause if using serialport to 1ms - (it seems to be necessary)
               if(com.CommunicationConfiguration is SerialPortCommunicationImp && pt.PollPause == 0)
                  pt.PollPause = 1;

               // The remaining steps match IdentBox, except a fault only marks this head as not
               // connected instead of ending the whole call.
               pt.DataStore = new ICollection<ResponseData>[cmds.Length];
               try
               {
                  pt.Run().TaskObject.Wait(5000);
               }
               catch(AggregateException)
               {
                  heads[i].connected = false;
                  continue;
               }
               catch(Exception)
               {

               }

               heads[i].uid = pt.DataStore[0].Count > 0 ? pt.DataStore[0].Last(o => true).Response : string.Empty;
               heads[i].serialnumber = pt.DataStore[1].Count > 0 ? pt.DataStore[1].Last(o => true).Response : string.Empty;
               heads[i].fw = pt.DataStore[2].Count > 0 ? pt.DataStore[2].Last(o => true).Response : string.Empty;


               // The checks short-circuit, so after the first failed extraction the remaining
               // fields keep their raw response text.
               if(!p.ExtractResult(ref heads[i].uid,commands[0].ascii_cmd.Value) || !p.ExtractResult(ref heads[i].serialnumber, commands[1].ascii_cmd.Value) || !p.ExtractResult(ref heads[i].fw, commands[2].ascii_cmd.Value))
               {
                  heads[i].connected = false;
               }

               if(heads[i].connected)
                  connectedHeads++;

               if(connectedHeads >= maxHeads) break;
            }

            // Returns true even when no head answered, so callers must check each entry's
            // connected flag.
            return true;

         }
         catch(Exception)
         {
            // heads is already assigned at this point and may be partly filled.
            return false;
         }
      }

      /// <summary>
      /// Writes one line, waits the configured PollPause in milliseconds, then reads one reply
      /// line.
      /// </summary>
      private string SendCommand(string cmd)
      {
         this.com.WriteLine(cmd);
         Thread.Sleep(com.CommunicationConfiguration.PollPause);
         return com.ReadLine();
      }



      /// <summary>
      /// Only drops the reference; the connection itself is not closed here.
      /// </summary>
      public void Dispose()
      {
         this.com = null;
      }
   }
}
