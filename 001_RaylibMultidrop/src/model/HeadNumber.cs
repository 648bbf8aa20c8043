using System;
using System.Xml.Serialization;

namespace Raylib.Multidrop.model
{
    [Serializable]
    [XmlTypeAttribute(Namespace = "http://www.teldadex.de/asciitalk")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    public enum HeadNumber
    {
        NA,
    }
}
