/*
 * Maps a small subset of SVG onto classes for XmlSerializer. The svg root carries size, viewBox,
 * version and style attributes and contains a list of g groups, and each group holds one path.
 * Every element is bound to the SVG namespace, so elements without that namespace will not bind.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralmefen.SafeId.Base.Models
{
    [XmlRoot(ElementName = "g", Namespace = "http://www.w3.org/2000/svg")]
    public class G
    {

        [XmlElement(ElementName = "path", Namespace = "http://www.w3.org/2000/svg")]
        public SvgPath Path { get; set; }
        
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        
        [XmlAttribute(AttributeName = "transform")]
        public string Transform { get; set; }
    }

    [XmlRoot(ElementName = "svg", Namespace = "http://www.w3.org/2000/svg")]
    public class Svg
    {

        [XmlElement(ElementName = "g", Namespace = "http://www.w3.org/2000/svg")]
        public List<G> G { get; set; }

        /// <summary>
        /// Parsed as a float, so the attribute must be a plain number; a value with a unit suffix
        /// such as "24px" will not convert.
        /// </summary>
        [XmlAttribute(AttributeName = "width")]
        public float Width { get; set; }

        [XmlAttribute(AttributeName = "height")]
        public float Height { get; set; }

        [XmlAttribute(AttributeName = "viewBox")]
        public string ViewBox { get; set; }

        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }

        [XmlAttribute(AttributeName = "style")]
        public string Style { get; set; }
    }

    [XmlRoot(ElementName = "path", Namespace = "http://www.w3.org/2000/svg")]
    public class SvgPath
    {

        [XmlAttribute(AttributeName = "d")]
        public string D { get; set; }

        [XmlAttribute(AttributeName = "style")]
        public string Style { get; set; }
    }

}
