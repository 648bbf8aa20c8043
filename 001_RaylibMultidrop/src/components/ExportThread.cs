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
            return new ExportThread(rc);
        }
        public ExportThread(model.RecorderConfiguration rc) : base(rc, null) { }

        protected override void doWork(object state)
        {
            double timeindex = 0;
            bool moreDataComing = true;
            // Each row advances timeindex by RecordingInterval * 1000, and timeindex is divided by
            // 1000 again when converted to milliseconds; an interval of 5 gives a step of 5000 per
            // row.
            int timeStep = RecorderConfiguration.RecordingInterval * 1000;
   // for recalculating the date time for each data element
            // Row times count from the earliest session's start, and each session's samples are
            // moved by its start's offset to it, as in a recording.
            DateTime starttime = _sessions.Count > 0 ? sessionWithEarliestStartTime(_sessions).SessionStart : DateTime.Now;
            List<double> offsetToEarliestSession = getTimeoffsetsToEarliest(_sessions);

            // WriteHeader must run first, because it returns the column count and sets
            // _dataIndexPointer to the number of temperature, percent and energy channels, which
            // sizes closestIndexes.
            int columnCount = WriteHeader(starttime, dr, _sessions, _cancellationToken, ref _dataIndexPointer);

            //line data for speed optimization
            DataRecorder.LineData lineData = new DataRecorder.LineData();
            // One slot per channel with a column, counting session by session and then DataStore
            // by DataStore; both passes below must walk that same order.
            int[] closestIndexes = new int[_dataIndexPointer];
            for (int index = 0; index < closestIndexes.Length; index++) { closestIndexes[index] = 0; } //default closest index should be the first one

            while (!_cancellationToken.IsCancellationRequested && moreDataComing != false)
            {
                //First we check if any of the indexes can be incremented
                _dataIndexPointer = 0;
                // The export continues only while some channel still has entries after its current
                // index. An empty list never keeps it going, since 0 < -1 is false.
                moreDataComing = false;
                foreach (DataSession<CommunicationData> session in _sessions)
                {
                    for (int dataIndex = 0; dataIndex < session.DataStore.Length; dataIndex++)
                    {
                        // Channels that are not temperature, percent or energy have no header
                        // column, so they take no slot.
                        if (!hasColumn(session[dataIndex])) { continue; }
                        ICollection<ResponseData> responses = session.DataStore[dataIndex];
                        int currentIndex = closestIndexes[_dataIndexPointer];
                        if (responses.Count > 0)
                        {
                            closestIndexes[_dataIndexPointer] = findClosestResponseData(responses, currentIndex, timeindex - offsetToEarliestSession[_sessions.IndexOf(session)] * 1000);
                        }
                        moreDataComing |= (closestIndexes[_dataIndexPointer] < responses.Count - 1);
                        _dataIndexPointer++;
                    }
                }
                // Reset so the export pass addresses the same slots as the index pass.
                _dataIndexPointer = 0;
                //then we export it to the dataline
                lineData.Values = new double[columnCount];
                lineData.Formatting = new string[columnCount];
                foreach (DataSession<CommunicationData> session in _sessions)
                {
                    double rowTime = double.MaxValue;
                    for (int dataIndex = 0; dataIndex < session.DataStore.Length; dataIndex++)
                    {
                        if (!hasColumn(session[dataIndex])) { continue; }
                        int closestIndex = closestIndexes[_dataIndexPointer];
                        ICollection<ResponseData> responses = session.DataStore[dataIndex];
                        // Temperature and percent get two decimals, energy the default formatting,
                        // as in a recording.
                        lineData.Formatting[_dataIndexPointer] = session[dataIndex].CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Energy ? DataRecorder.LineData.UNFORMATTED : DataRecorder.LineData.DEFAULT;
                        if (responses.Count == 0)
                        {
                            // An empty channel still fills its column, with 0, so later columns
                            // stay aligned.
                            lineData.Values[_dataIndexPointer++] = 0;
                            continue;
                        }
                        // The row's time is the export step's time, and the column gets the
                        // recorded value closest to it, in the application unit.
                        ResponsePipelineData pipelineData;
                        lock (responses)
                        {
                            rowTime = timeindex;
                            pipelineData = new ResponsePipelineData
                            {
                                Protocol = session.Protocols[dataIndex],
                                RawCommand = session.CommandDeclarations[dataIndex].ascii_cmd.Value,
                                Response = responses.ElementAt(closestIndex),
                                TemperatureUnit = ICollectionExtension.GetUnitForCollection(responses)
                            };
                        }
                        ResponsePipelineFactory.CreateUnitCorrectedPipeline().HandleRequest(pipelineData);
                        lineData.Values[_dataIndexPointer] = pipelineData.DResult;
                        if (RecorderConfiguration.IncludeDateInTimeColumn)
                        {
                            DateTime currenttime = starttime.AddMilliseconds(rowTime / 1000);
                            lineData.TimeString = string.Format(tools.CultureTools.ConvertMilisecondTimeStringToExcelCompatible("{0} {1:HH:mm:ss.fff}"), currenttime.ToShortDateString(), currenttime);
                        }
                        else
                        {
                            lineData.TimeString = string.Format(tools.CultureTools.ConvertMilisecondTimeStringToExcelCompatible("{0:HH:mm:ss.fff}"), starttime.AddMilliseconds(rowTime / 1000));
                        }
                        _dataIndexPointer++;

                    }
                }
                dr.WriteData(lineData);
                timeindex += timeStep;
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
