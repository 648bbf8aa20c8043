/*
 * Binds alarm settings to response parsers and keeps those bindings in step with the data-session
 * collection. A new session gets one evaluation for each communication item that matches a stored
 * alarm by device name, command id, head id and multidrop id. A removed session has the matching
 * evaluations disposed, and a reset rebuilds them all from the current sessions. Alarm feeds are
 * bound through AddAlarmFeed and released through DeRegister when the feed disposes. Evaluations
 * get this object as their dispatcher, and RaiseAlarmEvent forwards to the Alarm event. When the
 * data model reports Fahrenheit, evaluations are wrapped so that Celsius limits are converted.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine.alarms;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Drawing;
using System.Collections.Specialized;

namespace Raylib.Multidrop.engine.alarms
{
    internal class Alarms : IDisposable, IAlarmEventDispatcher, IAlarmDeRegister
    {
        /// <summary>
        /// The four default colours read and write the shared default setting directly, so a change
        /// here affects every later AddAlarm.
        /// </summary>
        public Color DefaultUpperAlarmColor { get { return defaultAlarmSetting.UpperAlarmColor; } set { defaultAlarmSetting.UpperAlarmColor = value; } }
        public Color DefaultUpperWarningColor { get { return defaultAlarmSetting.UpperWarningColor; } set { defaultAlarmSetting.UpperWarningColor = value; } }
        public Color DefaultLowerAlarmColor { get { return defaultAlarmSetting.LowerAlarmColor; } set { defaultAlarmSetting.LowerAlarmColor = value; } }
        public Color DefaultLowerWarningColor { get { return defaultAlarmSetting.LowerWarningColor; } set { defaultAlarmSetting.LowerWarningColor = value; } }


        protected ObservableCollection<AlarmSetting> alarmStorage;
        protected ObservableCollection<DataSession<CommunicationData>> dataSessions;
        /// <summary>
        /// Holds every evaluation created here, whether from sessions or from feeds; the
        /// constructors that take no alarm storage leave it null.
        /// </summary>
        protected List<AlarmEvaluation> alarmEvals;
        /// <summary>
        /// When set, alarms are added and removed through the data model, and its temperature unit
        /// decides which evaluation type is built.
        /// </summary>
        protected IAlarmData dataModelInteface;
        private AlarmSetting defaultAlarmSetting;

        public IParserProvider ParserProvider { get; set; }
        internal delegate void AlarmEventHandler(object sender, AlarmEventArgs e);
        internal event AlarmEventHandler Alarm;

        /// <summary>
        /// Only the parser provider is set; the storage, sessions, evaluation list and default
        /// setting stay null until Update supplies them.
        /// </summary>
        public Alarms()
        {
            ParserProvider = new DummyParserProvider();

        }

        public Alarms(AlarmSetting defaultAlarmSetting)
        {
            ParserProvider = new DummyParserProvider();
            this.defaultAlarmSetting = defaultAlarmSetting;
        }

        /// <summary>
        /// Listens for later session changes only; sessions already in the collection get no
        /// evaluations until an Add, Replace or Reset arrives.
        /// </summary>
        public Alarms(ObservableCollection<AlarmSetting> alarmStorage, ObservableCollection<DataSession<CommunicationData>> dataSessions, AlarmSetting defaultAlarmSetting)
            : this(defaultAlarmSetting)
        {
            this.alarmStorage = alarmStorage;
            this.dataSessions = dataSessions;
            this.alarmEvals = new List<AlarmEvaluation>();
            attachDataSessionListeners(dataSessions);
        }

        public Alarms(ObservableCollection<AlarmSetting> alarmStorage, AlarmSetting defaultAlarmSetting) : this(defaultAlarmSetting)
        {
            this.alarmStorage = alarmStorage;
            this.alarmEvals = new List<AlarmEvaluation>();
        }

        public Alarms(IAlarmData dataModelInteface) : this(dataModelInteface.AlarmConfiguration, dataModelInteface.DataSessions, dataModelInteface.DefaultAlarmSetting)
        {
            this.dataModelInteface = dataModelInteface;
        }

        /// <summary>
        /// Dispose runs first, detaching from the old sessions and disposing all evaluations before
        /// the new model is bound. As with the constructor, existing sessions are not parsed. The
        /// parser provider is reset to the default one, so any provider assigned earlier must be
        /// set again.
        /// </summary>
        internal void Update(IAlarmData dataModelInteface)
        {
            Dispose();
            this.dataModelInteface = dataModelInteface;
            this.alarmStorage = this.dataModelInteface.AlarmConfiguration;
            this.dataSessions = this.dataModelInteface.DataSessions;
            this.defaultAlarmSetting = dataModelInteface.DefaultAlarmSetting;
            this.attachDataSessionListeners(this.dataSessions);
            this.ParserProvider = new DummyParserProvider();
        }

        protected virtual void attachDataSessionListeners(ObservableCollection<DataSession<CommunicationData>> dataSessions)
        {
            dataSessions.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(dataSessions_CollectionChanged);
        }

        protected virtual void detachDataSessionListeners(ObservableCollection<DataSession<CommunicationData>> dataSessions)
        {
            dataSessions.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(dataSessions_CollectionChanged);
        }
        /// <summary>
        /// For Replace the old items' evaluations are released before the new items get parsers.
        /// </summary>
        protected virtual void dataSessions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (object item in e.NewItems)
                    {
                        this.AddParser(item as DataSession<CommunicationData>);
                    }
                }
            }

            // Replace both removes the old items and adds the new ones. A Move changes nothing.
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        this.RemoveParser(item as DataSession<CommunicationData>);
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (object item in e.NewItems)
                    {
                        this.AddParser(item as DataSession<CommunicationData>);
                    }
                }
            }

            // Reset disposes every evaluation, including those created by AddAlarmFeed, and
            // rebuilds only the session-based ones; feed evaluations are not recreated here.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                removeAllAlarmEvaluationObjects();
                createParsersForAllAlarms();
            }
        }
        protected virtual void createParsersForAllAlarms()
        {
            foreach (DataSession<CommunicationData> dataSession in this.dataSessions)
            {
                this.AddParser(dataSession);
            }
        }
        protected virtual void removeAllAlarmEvaluationObjects()
        {
            foreach (AlarmEvaluation evalObj in this.alarmEvals)
            {
                evalObj.Dispose();
            }
            this.alarmEvals.Clear();
        }

        /// <summary>
        /// Each item gets at most one evaluation, for the first matching setting in storage order,
        /// because every path out of a match breaks. If the provider returns null, that item is
        /// skipped.
        /// </summary>
        protected virtual void AddParser(DataSession<CommunicationData> dataSession)
        {
            ResponseParser parser;
            foreach (CommunicationData item in dataSession)
            {
                foreach (AlarmSetting alarm in this.alarmStorage)
                {
                    if (doesCommunicationDataMatchAlarm(item, alarm))
                    {
                        parser = ParserProvider.NewResponseParser(item, alarm);
                        if (parser == null)
                        {
                            break;
                        }
                        // The handler here does nothing; it is virtual so that a subclass can
                        // react to parser updates.
                        parser.DataUpdated += new ResponsePipeline.ResponseDataEventHandler(parserDataUpdateHandler);
                        // Only Fahrenheit gets the converting wrapper; any other unit uses the
                        // plain evaluation, which compares against the Celsius limits.
                        if (dataModelInteface != null && dataModelInteface.ApplicationTemperatureUnit == Units.Fahrenheit)
                        {
                            this.alarmEvals.Add(new TemperatureUnitAwareAlarmEvaluation(this, parser, alarm, dataModelInteface.ApplicationTemperatureUnit));
                            break;
                        }
                        this.alarmEvals.Add(new AlarmEvaluation(this, parser, alarm));
                        break;
                    }
                }
            }
        }

        protected virtual void parserDataUpdateHandler(object sender, ResponsePipeline.ResponseDataEventArgs e)
        {

        }

        /// <summary>
        /// All four keys must be equal; the names are compared as ordinal strings.
        /// </summary>
        protected virtual bool doesCommunicationDataMatchAlarm(CommunicationData item, AlarmSetting alarm)
        {
            return item.ConnectionConfig.Name == alarm.DeviceName &&
                                                item.CommandDeclaration.cmd_id == alarm.CmdId &&
                                                item.HeadID == alarm.HeadID &&
                                                item.MultidropID == alarm.MultidropID;
        }

        /// <summary>
        /// Matches evaluations by setting, not by parser, so when two sessions match one alarm, the
        /// first qualifying evaluation in the list is the one removed.
        /// </summary>
        protected virtual void RemoveParser(DataSession<CommunicationData> dataSession)
        {
            foreach (CommunicationData item in dataSession)
            {
                foreach (AlarmSetting alarm in this.alarmStorage)
                {
                    if (doesCommunicationDataMatchAlarm(item, alarm))
                    {
                        foreach (AlarmEvaluation alarmEvaluation in alarmEvals)
                        {
                            // Evaluations on an alarm feed belong to the feed, which releases them.
                            if ((alarmEvaluation.Setting == alarm || (alarmEvaluation as TemperatureUnitAwareAlarmEvaluation)?.Original == alarm) && !(alarmEvaluation.ResponseParser is AlarmFeed))
                            {
                                // The break is required: removing from alarmEvals inside its
                                // foreach would make the next iteration throw.
                                alarmEvaluation.Dispose();
                                alarmEvals.Remove(alarmEvaluation);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the setting's four colours with the defaults, so any colours set before the
        /// call are lost; defaultAlarmSetting must not be null.
        /// </summary>
        internal virtual void AddAlarm(AlarmSetting setting)
        {
            setDefaults(setting, defaultAlarmSetting);

            if (dataModelInteface != null)
            {
                dataModelInteface.AddAlarm(setting);
            }
            else
            {
                this.alarmStorage.Add(setting);
            }
        }

        private void setDefaults(AlarmSetting setting, AlarmSetting defaultAlarmSetting)
        {
            setting.UpperAlarmColor = defaultAlarmSetting.UpperAlarmColor;
            setting.LowerAlarmColor = defaultAlarmSetting.LowerAlarmColor;
            setting.UpperWarningColor = defaultAlarmSetting.UpperWarningColor;
            setting.LowerWarningColor = defaultAlarmSetting.LowerWarningColor;
        }

        /// <summary>
        /// Only removes the setting from storage or the model; evaluations already built for it are
        /// not disposed here.
        /// </summary>
        internal virtual void RemoveAlarm(AlarmSetting setting)
        {
            if (dataModelInteface != null)
            {
                dataModelInteface.RemoveAlarm(setting);
                return;
            }
            if (this.alarmStorage.Contains(setting))
            {
                this.alarmStorage.Remove(setting);
            }
        }

        /// <summary>
        /// Unlike AddParser, this does not stop at the first match: every matching alarm gets its
        /// own evaluation on the same feed. If nothing matches, the feed gets no callback, and
        /// disposing it releases nothing.
        /// </summary>
        internal void AddAlarmFeed(AlarmFeed alarmFeed, string DeviceName, CommandName cmdID, int HeadID, int multidropID)
        {
            foreach (AlarmSetting alarm in this.alarmStorage)
            {
                if (alarm.MultidropID == multidropID &&
                   alarm.HeadID == HeadID &&
                   alarm.DeviceName == DeviceName &&
                   alarm.CmdId == cmdID)
                {
                    if (dataModelInteface != null && dataModelInteface.ApplicationTemperatureUnit == Units.Fahrenheit)                    {
                        this.alarmEvals.Add(new TemperatureUnitAwareAlarmEvaluation(this, alarmFeed, alarm, dataModelInteface.ApplicationTemperatureUnit));
                    }
                    else
                    {
                        this.alarmEvals.Add(new AlarmEvaluation(this, alarmFeed, alarm));
                    }
                    alarmFeed.SetDeRegisterCallback(this);
                    
                }
            }
        }

        public void RaiseAlarmEvent(AlarmSetting setting, AlarmState state, double triggerTemperature)
        {
            // With no subscribers, nothing happens.
            this.Alarm?.Invoke(this, new AlarmEventArgs() { Alarm = setting, AlarmState = state, TriggerTemperature = triggerTemperature });
        }

        /// <summary>
        /// Alarm storage is left untouched, and the method can run more than once, as Update does.
        /// </summary>
        public virtual void Dispose()
        {
            this.detachDataSessionListeners(this.dataSessions);
            this.removeAllAlarmEvaluationObjects();
        }

        /// <summary>
        /// Removes every evaluation on the given parser. After RemoveAt, i is stepped back so that
        /// the item shifted into slot i is checked too. Example: with [A(p), B(p), C(q)], A is
        /// removed, then B (now at index 0) is removed, and C stays.
        /// </summary>
        public void DeRegister(IResponseParser parser)
        {
            for (int i = 0; i < this.alarmEvals.Count; i++)
            {
                if (alarmEvals[i].ResponseParser == parser)
                {
                    this.alarmEvals[i].Dispose();
                    this.alarmEvals.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Returns a new ResponseParser for each match and never null, so the null check in
        /// AddParser does not trigger with it.
        /// </summary>
        private class DummyParserProvider : IParserProvider
        {
            public ResponseParser NewResponseParser(CommunicationData item, AlarmSetting alarm)
            {
                return new ResponseParser();
            }
        }

        /// <summary>
        /// Returns the live collection, so changes made by the caller change the stored alarms
        /// directly.
        /// </summary>
        internal ObservableCollection<AlarmSetting> GetAlarmList()
        {
            return alarmStorage;
        }
    }
}
