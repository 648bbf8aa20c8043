/*
 * Wraps a connection configuration so it can be written to a stream as a line with its runtime
 * type name followed by the object's XML, and read back from one. Serialise writes that pair.
 * Deserialise reads the name back, resolves it with Type.GetType, hands the type to XmlSerializer
 * and replaces the wrapped configuration with the result. Name, Description, Type and ObjectID
 * pass through to the wrapped object. The other properties are held on this wrapper and are not
 * part of the written XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using Raylib.Multidrop.engine;

namespace Raylib.Multidrop.model
{
    public class XMLSerialisableConnectionConfigurationImp : ISerialisableConnectionConfiguration
    {
        #region Facade for XML Serialisation

        private IConnectionConfiguration ic;

        /// <summary>
        /// Setting Ic replaces the object that every forwarding property reads and writes.
        /// </summary>
        public IConnectionConfiguration Ic
        {
            get { return ic; }
            set { ic = value; }
        }

        #region IConnectionConfiguration
        public string Name
        {
            get { return ic.Name; }
            set { ic.Name = value; }
        }

        public string Description
        {
            get { return ic.Description; }
            set { ic.Description = value; }
        }

        public Type Type
        {
            get { return ic.Type; }
        }

        public bool Record { get; set; }

        public Guid ObjectID
        {
            get { return ic.ObjectID; }
            set { ic.ObjectID = value; }
        }

        /// <summary>
        /// Millseconds betweein poll requests
        /// </summary>
        public int PollInterval
        {
            get;
            set;
        }
        #endregion

        #region ILastKnowDeviceIdentificationData
        public string Serialnumber { get; set; }
        public string DeviceUID { get; set; }
        public List<Tuple<int, string, string>> ConnectedHeadFingerPrints { get; set; }
        public bool MonitorDeviceStatus { get; set; }
        #endregion

        #region IPhysicalDeviceID
        public string PhysicalInterfaceKey
        {
            get;
            private set;
        }
        #endregion
        #endregion

        public XMLSerialisableConnectionConfigurationImp(IConnectionConfiguration ic)
        {
            this.ic = ic;
        }
        /// <summary>
        /// Reads the configuration straight away; if the argument is neither a readable stream nor
        /// a StreamReader, nothing is read and Ic stays null.
        /// </summary>
        public XMLSerialisableConnectionConfigurationImp(Object o)
        {
            Deserialise(o);
        }

        internal static XMLSerialisableConnectionConfigurationImp New(IConnectionConfiguration ic)
        {
            return new XMLSerialisableConnectionConfigurationImp(ic);
        }

        /// <summary>
        /// The constructor reads the configuration from the stream once; its result is returned.
        /// </summary>
        internal static IConnectionConfiguration DeserialiseStatic(Object o)
        {
            return new XMLSerialisableConnectionConfigurationImp(o).Ic;
        }

        #region IConnectionConfiguration Member

        /// <summary>
        /// Accepts a writable Stream or a StreamWriter; anything else, or a stream that cannot
        /// write, is ignored without error. The writer made for a raw stream is not disposed, so
        /// the caller's stream stays open.
        /// </summary>
        public virtual void Serialise(Object o)
        {
            if (o is Stream)
            {
                Stream stream = o as Stream;
                if (stream.CanWrite)
                {
                    StreamWriter sw = new StreamWriter(stream);
                    serialise(sw);
                }
            }
            else if (o is StreamWriter)
                serialise(o as StreamWriter);
        }

        private void serialise(StreamWriter sw)
        {
            sw.WriteLine(ic.GetType().ToString());
            XmlSerializer x = new XmlSerializer(ic.GetType());
            x.Serialize(sw, ic);
            // Without this flush the text could stay in the writer's buffer and never reach the
            // stream.
            sw.Flush();
        }

        public virtual IConnectionConfiguration Deserialise(Object o)
        {
            if (o is Stream)
            {
                Stream stream = o as Stream;
                if (stream.CanRead)
                {
                    StreamReader sr = new StreamReader(stream);
                    deserialise(sr);
                }
            }
            else if (o is StreamReader)
                deserialise(o as StreamReader);
            return ic;
        }

        private void deserialise(StreamReader sr)
        {
            var typeName = sr.ReadLine();
            // The first line must be the type name written by serialise; XmlSerializer then reads
            // the rest of the reader as that type.
            Type t = Type.GetType(typeName);
            XmlSerializer x = new XmlSerializer(t);
            ic = (IConnectionConfiguration)x.Deserialize(sr);
        }
        #endregion

        /// <summary>
        /// Orders by ObjectID, which is read from the wrapped configuration.
        /// </summary>
        public int CompareTo(Guid other)
        {
            return this.ObjectID.CompareTo(other);
        }

        /// <summary>
        /// Millseconds betweein poll requests
        /// </summary>
        public int PollPause
        {
            get;
            set;
        }
        public string ReadLineTerminator
        {
            get;
            set;
        }
        public string WriteLineTerminator
        {
            get;
            set;
        }
    }


}
