namespace Raylib.Multidrop.model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.teldadex.de/asciitalk")]
    [System.Xml.Serialization.XmlRootAttribute("device", Namespace="http://www.teldadex.de/asciitalk", IsNullable=false)]
    public partial class DeviceDeclaration {
        
        private includesInclude[] includesField;
        
        private CommunicationModel[] protocolField;
        
        private string device_idField;
        
        private bool rootTypeField;
        
        private video_type videoField;
        
        private int pollIntervalField;
        
        private int pollPauseField;
        
        private int headsField;
        
        private int headIDsField;
        
        public DeviceDeclaration() {
            this.rootTypeField = false;
            this.videoField = video_type.none;
            this.pollIntervalField = 0;
            this.pollPauseField = 0;
            this.headsField = 0;
            this.headIDsField = 0;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("include", IsNullable=false)]
        public includesInclude[] includes {
            get {
                return this.includesField;
            }
            set {
                this.includesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("protocol")]
        public CommunicationModel[] protocol {
            get {
                return this.protocolField;
            }
            set {
                this.protocolField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string device_id {
            get {
                return this.device_idField;
            }
            set {
                this.device_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool rootType {
            get {
                return this.rootTypeField;
            }
            set {
                this.rootTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(video_type.none)]
        public video_type video {
            get {
                return this.videoField;
            }
            set {
                this.videoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int pollInterval {
            get {
                return this.pollIntervalField;
            }
            set {
                this.pollIntervalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int pollPause {
            get {
                return this.pollPauseField;
            }
            set {
                this.pollPauseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int heads {
            get {
                return this.headsField;
            }
            set {
                this.headsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int headIDs {
            get {
                return this.headIDsField;
            }
            set {
                this.headIDsField = value;
            }
        }
    }
}
