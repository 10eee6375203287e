/*
 * Collects the outcome of one command (a success flag, the command name, named string values,
 * errors and warnings) and renders it as an iXResult XML string. Dispatcher methods write into one
 * instance while a command runs, and GetXml serializes everything gathered so far. Nothing is ever
 * removed, so errors from nested calls accumulate.
 */
using System.IO;
using System.Xml;
using System.Collections;

namespace Q2CrNet
{
    //
    //  QCrResult
    //
    public class QCrResult
    {
        /// <summary>
        /// GetXml overwrites the iXCommand and IsOK attributes of this template, and its UTF-16
        /// declaration is carried into the output.
        /// </summary>
        private const string S_XML_EMPTYRESULT = "<?xml version=\"1.0\" encoding=\"UTF-16\" ?><iXResult iXCommand=\"empty\" IsOK=\"true\" />";

        private ArrayList   m_lstErrors;
        private ArrayList   m_lstWarnings;
        /// <summary>
        /// Maps names to strings; setting an existing name replaces its value, and Hashtable
        /// enumeration gives GetXml no fixed element order.
        /// </summary>
        private Hashtable   m_hashValues;
        private string      m_sCommandName;
        private bool        m_bValue;

        public QCrResult()
        {
            m_sCommandName = "";
            m_bValue = false;

            m_lstErrors =    new ArrayList();
            m_lstWarnings =  new ArrayList();
            m_hashValues =   new Hashtable();
        }

        public void AddError( string a_sError )
        {
            m_lstErrors.Add( a_sError );
        }

        public void AddWarning( string a_sWarning )
        {
            m_lstWarnings.Add( a_sWarning );
        }

        public string CommandName
        {
            get { return m_sCommandName; }
            set { m_sCommandName = value; }
        }

        public bool Value
        {
            get { return m_bValue; }
            set { m_bValue = value; }
        }

        //
        //   NamedValues
        //
        public void SetNamedValue( string a_sName, string a_sValue )
        {
            m_hashValues[a_sName] = a_sValue;
        }

        public string GetNamedValue( string a_sName )
        {
            // A name that was never set yields null.
            return (string)m_hashValues[a_sName];
        }

        public void SetNamedValue( string a_sName, int a_nValue )
        {
            // Stores the number as text, e.g. -1 becomes -1 as a string, so every value in the
            // table is a string and GetXml can cast them.
            m_hashValues[a_sName] = string.Format("{0}", a_nValue);
        }

        //
        //  GetXml
        //
        public string GetXml()
        {
            XmlDocument oXmlDocument = new XmlDocument();
            oXmlDocument.LoadXml( S_XML_EMPTYRESULT );

            XmlNode oResult = oXmlDocument.DocumentElement;

            // iXResult
            for( int i = 0; i < oResult.Attributes.Count; i++ )
            {
                // Attributes are matched by name, so the order of attributes in the template does
                // not matter.
                switch( oResult.Attributes.Item(i).Name )
                {
                    case "iXCommand":   oResult.Attributes.Item(i).Value = m_sCommandName; break;
                    case "IsOK":        oResult.Attributes.Item(i).Value = (m_bValue) ? "true" : "false"; break;
                }                
            }

            // iXValues
            foreach( DictionaryEntry oEntry in m_hashValues )
            {
                XmlNode oXmlValueNode = oXmlDocument.CreateElement("iXValue");
            
                XmlAttribute oNameAttribute = oXmlDocument.CreateAttribute("Name");
                oNameAttribute.Value = (string)oEntry.Key;
                oXmlValueNode.Attributes.Append( oNameAttribute );

                // The value is written as element text, so XML special characters are escaped on
                // output.
                oXmlValueNode.InnerText = (string)oEntry.Value;

                oResult.AppendChild( oXmlValueNode );
            }


            // iXErrors
            foreach( string sError in m_lstErrors )
            {
                XmlNode oXmlValueNode = oXmlDocument.CreateElement("iXError");
            
                XmlAttribute oNameAttribute = oXmlDocument.CreateAttribute("Description");
                oNameAttribute.Value = sError;
                oXmlValueNode.Attributes.Append( oNameAttribute );
                oResult.AppendChild( oXmlValueNode );
            }

            // iXWarnings
            foreach( string sWarning in m_lstWarnings )
            {
                XmlNode oXmlValueNode = oXmlDocument.CreateElement("iXWarning");
            
                XmlAttribute oNameAttribute = oXmlDocument.CreateAttribute("Description");
                oNameAttribute.Value = sWarning;
                oXmlValueNode.Attributes.Append( oNameAttribute );
                oResult.AppendChild( oXmlValueNode );
            }


            // Return the result
            StringWriter oStringWriter = new StringWriter();
            // StringWriter reports UTF-16 encoding, which matches the declaration the template
            // carries into the output.
            XmlTextWriter oXmlWriter = new XmlTextWriter( oStringWriter );
            oXmlDocument.WriteTo( oXmlWriter );

            return oStringWriter.ToString();
        }
    }
}
