//
//  Stand-in for the Crystal Reports runtime (SAP's CrystalDecisions.CrystalReports.Engine), which no
//  registry serves and which runs on Windows only: the types and members that Q2CrNet's QCrDispatcher
//  reaches through reflection, written from those callers. A real .rpt is SAP's binary format; Load
//  reads instead a plain XML report definition (Sample.rpt beside this file, and the README). The report
//  engine, renderer and printer are not rebuilt: one plain-text rendering of the report is what the
//  export, the printer (standard output) and the viewer put out.
//
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        private string m_sName;
        private List<ReportDocument> m_lstSubreports;

        public ReportDocument()
        {
            Close();
        }

        public DataDefinition DataDefinition { get; private set; }
        public Database Database { get; private set; }
        public ReportDefinition ReportDefinition { get; private set; }
        public ParameterFields ParameterFields { get; private set; }

        //
        //  Load
        //
        public void Load( string a_sFPath )
        {
            XmlDocument oXml = new XmlDocument();
            oXml.Load( a_sFPath );
            if( oXml.DocumentElement.Name != "Report" )
                throw new FormatException( "Not a report definition: " + a_sFPath );

            Close();
            Read( oXml.DocumentElement );
        }

        //
        //  Read: a report's or a subreport's definition
        //
        private void Read( XmlElement a_oReport )
        {
            m_sName = a_oReport.GetAttribute("Name");

            foreach( XmlElement oElement in a_oReport.SelectNodes("*") )
            {
                switch( oElement.Name )
                {
                    case "SelectionFormula":
                        DataDefinition.RecordSelectionFormula = oElement.InnerText;
                        break;

                    case "Table":
                        ConnectionInfo oConnectionInfo = new ConnectionInfo { ServerName = oElement.GetAttribute("Server"), UserID = oElement.GetAttribute("User") };
                        Database.Tables.m_lstTables.Add( new Table( oElement.GetAttribute("Name"), oConnectionInfo, oElement.GetAttribute("Password") ) );
                        break;

                    case "Parameter":
                        ParameterValueKind eKind = (ParameterValueKind)Enum.Parse( typeof(ParameterValueKind), oElement.GetAttribute("Kind") );
                        ParameterFields.m_lstFields.Add( new ParameterField( oElement.GetAttribute("Name"), eKind ) );
                        break;

                    case "Section":
                        Section oSection = new Section();
                        foreach( XmlElement oObject in oElement.SelectNodes("*") )
                        {
                            ReportObject oReportObject = new ReportObject();
                            if( oObject.Name == "Subreport" )
                            {
                                ReportDocument oSubreport = new ReportDocument();
                                oSubreport.Read( oObject );
                                m_lstSubreports.Add( oSubreport );
                                oReportObject = new SubreportObject { SubreportName = oSubreport.m_sName };
                            }
                            oReportObject.Kind = (ReportObjectKind)Enum.Parse( typeof(ReportObjectKind), oObject.Name + "Object" );
                            oSection.ReportObjects.m_lstObjects.Add( oReportObject );
                        }
                        ReportDefinition.Sections.m_lstSections.Add( oSection );
                        break;
                }
            }
        }

        public void SetParameterValue( int a_nIndex, object a_oValue )
        {
            ParameterFields[a_nIndex].Value = a_oValue;
        }

        public ReportDocument OpenSubreport( string a_sName )
        {
            return m_lstSubreports.Find( oSubreport => oSubreport.m_sName == a_sName );
        }

        //
        //  PrintToPrinter: the printer's stand-in is standard output
        //
        public void PrintToPrinter( int a_nCopies, bool a_bCollated, int a_nStartPage, int a_nEndPage )
        {
            // Only the copy count is used here, and the collation flag and the start and end pages
            // are ignored, whereas the Crystal Reports PrintToPrinter collates the copies and
            // limits printing to that page range.
            for( int i = 0; i < a_nCopies; i++ )
                Console.Write( ToString() );
        }

        //
        //  ExportToDisk: the rendering, headed by the format's name, for every format
        //
        public void ExportToDisk( ExportFormatType a_eFormat, string a_sFPath )
        {
            File.WriteAllText( a_sFPath, a_eFormat + Environment.NewLine + ToString() );
        }

        //
        //  Close: unloads the report
        //
        public void Close()
        {
            m_sName = "";
            m_lstSubreports = new List<ReportDocument>();
            DataDefinition = new DataDefinition();
            Database = new Database();
            ReportDefinition = new ReportDefinition();
            ParameterFields = new ParameterFields();
        }

        //
        //  ToString: the report's plain-text rendering
        //
        public override string ToString()
        {
            StringBuilder oText = new StringBuilder();
            Render( oText, "Report: ", "" );
            return oText.ToString();
        }

        private void Render( StringBuilder a_oText, string a_sHeading, string a_sIndent )
        {
            a_oText.AppendLine( a_sIndent + a_sHeading + m_sName );
            a_oText.AppendLine( a_sIndent + "Selection formula: " + DataDefinition.RecordSelectionFormula );
            foreach( ParameterField oField in ParameterFields.m_lstFields )
                a_oText.AppendFormat( "{0}Parameter {1} ({2}): {3:s}", a_sIndent, oField.Name, oField.ParameterValueType, oField.Value ).AppendLine();
            foreach( Table oTable in Database.Tables.m_lstTables )
            {
                ConnectionInfo oConnectionInfo = oTable.LogOnInfo.ConnectionInfo;
                a_oText.AppendFormat( "{0}Table {1}: server {2}, user {3}", a_sIndent, oTable.m_sName, oConnectionInfo.ServerName, oConnectionInfo.UserID ).AppendLine();
            }
            foreach( ReportDocument oSubreport in m_lstSubreports )
                oSubreport.Render( a_oText, "Subreport: ", a_sIndent + "  " );
        }
    }

    public class DataDefinition
    {
        public string RecordSelectionFormula { get; set; } = "";
    }

    public class Database
    {
        public Tables Tables { get; } = new Tables();
    }

    public class Tables
    {
        internal List<Table> m_lstTables = new List<Table>();

        public int Count { get { return m_lstTables.Count; } }
        public Table this[int a_nIndex] { get { return m_lstTables[a_nIndex]; } }
    }

    public class Table
    {
        internal string m_sName;
        private ConnectionInfo m_oConnectionInfo;
        private string m_sPassword;

        internal Table( string a_sName, ConnectionInfo a_oConnectionInfo, string a_sPassword )
        {
            m_sName = a_sName;
            m_oConnectionInfo = a_oConnectionInfo;
            m_sPassword = a_sPassword;
        }

        //  A new TableLogOnInfo each time: a change counts once it is applied
        public TableLogOnInfo LogOnInfo { get { return new TableLogOnInfo { ConnectionInfo = m_oConnectionInfo }; } }

        //  A table whose definition names a password refuses a logon with another one
        public void ApplyLogOnInfo( TableLogOnInfo a_oLogOnInfo )
        {
            if( m_sPassword != "" && a_oLogOnInfo.ConnectionInfo.Password != m_sPassword )
                throw new InvalidOperationException( "Logon failed: " + m_sName );
            m_oConnectionInfo = a_oLogOnInfo.ConnectionInfo;
        }
    }

    public class ReportDefinition
    {
        public Sections Sections { get; } = new Sections();
    }

    public class Sections
    {
        internal List<Section> m_lstSections = new List<Section>();

        public int Count { get { return m_lstSections.Count; } }
        public Section this[int a_nIndex] { get { return m_lstSections[a_nIndex]; } }
    }

    public class Section
    {
        public ReportObjects ReportObjects { get; } = new ReportObjects();
    }

    public class ReportObjects
    {
        internal List<ReportObject> m_lstObjects = new List<ReportObject>();

        public int Count { get { return m_lstObjects.Count; } }
        public ReportObject this[int a_nIndex] { get { return m_lstObjects[a_nIndex]; } }
    }

    public class ReportObject
    {
        public ReportObjectKind Kind { get; internal set; }
    }

    public class SubreportObject : ReportObject
    {
        public string SubreportName { get; internal set; }
    }
}
