using Raylib.Multidrop.model;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.collections;
using Raylib.Multidrop.engine.ResponsePipeline;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raylib.Multidrop.components
{
    class ExportThread : RecordingThread
    {
        int _dataIndexPointer = 0;
        internal static ExportThread ExportDataSession(model.RecorderConfiguration rc)
        {
            ExportThread thread = new ExportThread(rc);
            return thread;
        }
        public ExportThread(model.RecorderConfiguration rc) : base(rc, null) { }

        protected override void doWork(object state)
        {
            double timeindex = 0;
            bool iscomming = true;
            // Each row advances timeindex by RecordingInterval * 1000, and timeindex is divided by
            // 1000 again when converted to milliseconds; an interval of 5 gives a step of 5000 per
            // row.
            int inc = RecorderConfiguration.RecordingInterval * 1000;
   // for recalculating the date time for each data element
            // Row times count from the earliest session's start, and each session's samples are
            // moved by its start's offset to it, as in a recording.
            DateTime starttime = _sessions.Count > 0 ? sessionWithEarliestStartTime(_sessions).SessionStart : DateTime.Now;
            List<double> offsetToEarliestSession = getTimeoffsetsToEarliest(_sessions);

            // WriteHeader must run first, because it returns the column count and sets
            // _dataIndexPointer to the number of temperature, percent and energy channels, which
            // sizes indexarray.
            int linedatacounter = WriteHeader(starttime, dr, _sessions, _cancellationToken, ref _dataIndexPointer);

            //line data for speed optimization
            DataRecorder.LineData ld = new DataRecorder.LineData();
            // One slot per channel with a column, counting session by session and then DataStore
            // by DataStore; both passes below must walk that same order.
            int[] indexarray = new int[_dataIndexPointer];
            for (int index = 0; index < indexarray.Length; index++) { indexarray[index] = 0; } //default closest index should be the first one

            while (!_cancellationToken.IsCancellationRequested && iscomming != false)
            {
                //First we check if any of the indexes can be incremented
                _dataIndexPointer = 0;
                // The export continues only while some channel still has entries after its current
                // index. An empty list never keeps it going, since 0 < -1 is false.
                iscomming = false;
                foreach (DataSession<CommunicationData> tmpSession in _sessions)
                {
                    for (int dataIndex = 0; dataIndex < tmpSession.DataStore.Length; dataIndex++)
                    {
                        // Channels that are not temperature, percent or energy have no header
                        // column, so they take no slot.
                        if (!hasColumn(tmpSession[dataIndex])) { continue; }
                        ICollection<ResponseData> tmpRDList = tmpSession.DataStore[dataIndex];
                        int currentIndex = indexarray[_dataIndexPointer];
                        if (tmpRDList.Count > 0)
                        {
                            indexarray[_dataIndexPointer] = findClosestResponseData(tmpRDList, currentIndex, timeindex - offsetToEarliestSession[_sessions.IndexOf(tmpSession)] * 1000);
                        }
                        iscomming |= (indexarray[_dataIndexPointer] < tmpRDList.Count - 1);
                        _dataIndexPointer++;
                    }
                }
                // Reset so the export pass addresses the same slots as the index pass.
                _dataIndexPointer = 0;
                //then we export it to the dataline
                ld.Values = new double[linedatacounter];
                ld.Formatting = new string[linedatacounter];
                foreach (DataSession<CommunicationData> tmpSession in _sessions)
                {
                    double tmpmaxscantime = double.MaxValue;
                    for (int dataIndex = 0; dataIndex < tmpSession.DataStore.Length; dataIndex++)
                    {
                        if (!hasColumn(tmpSession[dataIndex])) { continue; }
                        int closestIndex = indexarray[_dataIndexPointer];
                        ICollection<ResponseData> tmpRDList = tmpSession.DataStore[dataIndex];
                        // Temperature and percent get two decimals, energy the default formatting,
                        // as in a recording.
                        ld.Formatting[_dataIndexPointer] = tmpSession[dataIndex].CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Energy ? DataRecorder.LineData.UNFORMATTED : DataRecorder.LineData.DEFAULT;
                        if (tmpRDList.Count == 0)
                        {
                            // An empty channel still fills its column, with 0, so later columns
                            // stay aligned.
                            ld.Values[_dataIndexPointer++] = 0;
                            continue;
                        }
                        // The row's time is the export step's time, and the column gets the
                        // recorded value closest to it, in the application unit.
                        ResponsePipelineData cmd;
                        lock (tmpRDList)
                        {
                            tmpmaxscantime = timeindex;
                            cmd = new ResponsePipelineData
                            {
                                Protocol = tmpSession.Protocols[dataIndex],
                                RawCommand = tmpSession.CommandDeclarations[dataIndex].ascii_cmd.Value,
                                Response = tmpRDList.ElementAt(closestIndex),
                                TemperatureUnit = ICollectionExtension.GetUnitForCollection(tmpRDList)
                            };
                        }
                        ResponsePipelineFactory.CreateUnitCorrectedPipeline().HandleRequest(cmd);
                        ld.Values[_dataIndexPointer] = cmd.DResult;
                        if (RecorderConfiguration.IncludeDateInTimeColumn)
                        {
                            DateTime currenttime = starttime.AddMilliseconds(tmpmaxscantime / 1000);
                            ld.TimeString = string.Format(tools.CultureTools.ConvertMilisecondTimeStringToExcelCompatible("{0} {1:HH:mm:ss.fff}"), currenttime.ToShortDateString(), currenttime);
                        }
                        else
                        {
                            ld.TimeString = string.Format(tools.CultureTools.ConvertMilisecondTimeStringToExcelCompatible("{0:HH:mm:ss.fff}"), starttime.AddMilliseconds(tmpmaxscantime / 1000));
                        }
                        _dataIndexPointer++;

                    }
                }
                dr.WriteData(ld);
                timeindex += inc;
            }
        }

        private static bool hasColumn(CommunicationData data)
        {
            return data.CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Temperature
                || data.CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Percent
                || data.CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Energy;
        }

        /// <summary>
        /// Timestamps rise through the list, so the search goes on from the last closest entry
        /// while the next entry is no farther from timeindex.
        /// </summary>
        private int findClosestResponseData(ICollection<ResponseData> responseList, int currentIndex, double timeindex)
        {
            int closestIndex = currentIndex;
            double closestDistance = double.MaxValue;
            foreach (ResponseData responseData in responseList.Skip(currentIndex))
            {
                double distance = Math.Abs(responseData.Timestamp - timeindex);
                if (distance > closestDistance) { break; }
                closestDistance = distance;
                closestIndex++;
            }
            return closestIndex - 1;
        }
    }
}
