/*
 * Loads a set of named mappings that describe how DataTable rows become XML. The text is first
 * validated against an embedded XSD and then deserialized with XmlSerializer, and Get picks one
 * mapping by name. Validation and deserialization each read the same string separately, so the
 * schema in SchemaXsd and the serialization attributes on the mapping classes must be kept in
 * step.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// The XmlRoot namespace must equal the schema's targetNamespace. Because elementFormDefault is
    /// qualified, child elements must be in that namespace too.
    /// </summary>
    [Serializable]
    [XmlRoot("XmlMappingSource", Namespace = "http://www.QualeLor.com/XmlMappingSource.xsd", IsNullable = false)]
    public class XmlMappingSource : IListSource
    {
        //Xml文档的命名空间
        private XNamespace NameSpace = "http://www.QualeLor.com/XmlMappingSource.xsd";

        [XmlElement("XmlMapping")]
        public XmlMapping[] Mappings { get; set; }

        /// <summary>
        /// 从指定文件加载Xml文档映射源实例
        /// </summary>
        /// <param name="fileName">文件路径</param>
        public static XmlMappingSource Load(string fileName)
        {
            // A missing file is reported as NullReferenceException, with the path in the message.
            if (!File.Exists(fileName)) throw new NullReferenceException(string.Format("没有找到Xml数据文档映射配置文件 [{0}]", fileName));
            return Parse(File.ReadAllText(fileName));
        }

        public static XmlMappingSource Parse(string xml)
        {
            //验证Xml文档是否符合XSD架构规范
            XDocument document = XDocument.Load(new StringReader(xml));

            // Validation runs first, so a document that breaks the schema never reaches
            // XmlSerializer.
            string errMsg = Validate(document);

            // A non-empty message from Validate is raised as InvalidCastException.
            if (!string.IsNullOrEmpty(errMsg))
                throw new InvalidCastException(errMsg);

            //把Xml文档序列化成对象
            XmlSerializer xs = new XmlSerializer(typeof(XmlMappingSource));
            // The as cast yields null instead of throwing if the result is not an
            // XmlMappingSource.
            return xs.Deserialize(new StringReader(xml)) as XmlMappingSource;
        }

        public XmlMapping Get(string name)
        {
            // Returns null when there are no mappings or none matches. Names are compared with ==,
            // which is case-sensitive, and among duplicates the first in document order wins.
            if (Mappings == null || Mappings.Length == 0) return null;
            return Mappings.Where(m => m.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// 验证Xml文档是否符合XSD架构规范
        /// </summary>
        /// <param name="document">Xml文档实例</param>
        /// <returns></returns>
        private static string Validate(XDocument document)
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            // A null target namespace makes the schema set take it from the XSD's targetNamespace.
            schemas.Add(null, XmlReader.Create(new StringReader(SchemaXsd)));
            string errMsg = string.Empty;
            // The handler overwrites errMsg on each validation event, so only the last reported
            // message is returned. An empty string means no event was raised.
            System.Xml.Schema.Extensions.Validate(document, schemas, (o, e) => errMsg = e.Message);
            return errMsg;
        }

        /// <summary>
        /// Element order inside each sequence is enforced: a mapping lists its elements before its
        /// collections, and a collection lists elements, then at most one collection, then at most
        /// one row. A row needs at least one element.
        /// </summary>
        private static string SchemaXsd = @"<?xml version='1.0' encoding='utf-8'?>
<xs:schema id='XmlMappingSource'
    targetNamespace='http://www.QualeLor.com/XmlMappingSource.xsd'
    elementFormDefault='qualified'
    xmlns='http://www.QualeLor.com/XmlMappingSource.xsd'
    xmlns:mstns='http://www.QualeLor.com/XmlMappingSource.xsd'
    xmlns:xs='http://www.w3.org/2001/XMLSchema'
        >

  <!--行类型-->
  <xs:complexType name='_XmlRow'>
    <xs:sequence>
      <xs:element name='XmlElement' type='_XmlElement' minOccurs='1' maxOccurs='unbounded'/>
    </xs:sequence>
    <xs:attribute name='Name' type='xs:string'/>
  </xs:complexType>
  
  <!--集合类型-->
  <xs:complexType name='_XmlCollection'>
    <xs:sequence>
      <xs:element name='XmlElement' type='_XmlElement' minOccurs='0' maxOccurs='unbounded'/>
      <xs:element name='XmlCollection' type='_XmlCollection' minOccurs='0' maxOccurs='1'/>
      <xs:element name='XmlRow' type='_XmlRow' minOccurs='0' maxOccurs='1'/>
    </xs:sequence>
    <xs:attribute name='Name' type='xs:string'/>
    <xs:attribute name='Where' type='xs:string'/>
    <xs:attribute name='Groupby' type='xs:string'/>
    <xs:attribute name='CountAs' type='xs:string'/>
    <xs:attribute name='Visible' type='xs:boolean' default='true'/>
  </xs:complexType>

  <!--元素类型-->
  <xs:complexType name='_XmlElement'>
    <xs:attribute name='Name' type='xs:string'/>
    <xs:attribute name='DefaultValue' type='xs:string'/>
    <xs:attribute name='Mapper' type='xs:string'/>
  </xs:complexType>

  <!--映射类型-->
  <xs:complexType name='_XmlMapping'>
    <xs:sequence>
      <xs:element name='XmlElement' type='_XmlElement' minOccurs='0' maxOccurs='unbounded'/>
      <xs:element name='XmlCollection' type='_XmlCollection' minOccurs='0' maxOccurs='unbounded'/>
    </xs:sequence>
    <xs:attribute name='Name' type='xs:string'/>
    <xs:attribute name='Root' type='xs:string'/>
  </xs:complexType>

  <!--映射源类型-->
  <xs:complexType name='_XmlMappingSource'>
    <xs:sequence>
      <xs:element name='XmlMapping' type='_XmlMapping' minOccurs='0' maxOccurs='unbounded'/>
    </xs:sequence>
  </xs:complexType>

  <!--映射源-->
  <xs:element name='XmlMappingSource' type='_XmlMappingSource'/>

</xs:schema>";

        #region IListSource Members

        public bool ContainsListCollection
        {
            get { return true; }
        }

        public IList GetList()
        {
            // Returns the Mappings array itself as the list; it may be null, as Get also allows.
            return Mappings;
        }

        #endregion
    }
}
