//
//  Stand-in for the Crystal Reports runtime (SAP's CrystalDecisions.Shared), which no registry serves
//  and which runs on Windows only: the types and members that Q2CrNet's QCrDispatcher reaches through
//  reflection, written from those callers. CrystalDecisions.CrystalReports.Engine fills them in.
//
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CrystalDecisions.CrystalReports.Engine")]

namespace CrystalDecisions.Shared
{
    public enum ParameterValueKind
    {
        StringParameter,
        NumberParameter,
        DateParameter,
        TimeParameter,
        DateTimeParameter
    };

    public enum ExportFormatType
    {
        PortableDocFormat,
        RichText,
        HTML40,
        Xml
    };

    public enum ReportObjectKind
    {
        TextObject,
        SubreportObject
    };

    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; }
    }

    public class ParameterField
    {
        internal ParameterField( string a_sName, ParameterValueKind a_eKind )
        {
            Name = a_sName;
            ParameterValueType = a_eKind;
        }

        public string Name { get; private set; }
        public ParameterValueKind ParameterValueType { get; private set; }
        internal object Value { get; set; }
    }

    public class ParameterFields
    {
        internal List<ParameterField> m_lstFields = new List<ParameterField>();

        public int Count { get { return m_lstFields.Count; } }
        public ParameterField this[int a_nIndex] { get { return m_lstFields[a_nIndex]; } }
    }
}
