//
//  Stand-in for the Crystal Reports runtime (SAP's CrystalDecisions.Windows.Forms), which no registry
//  serves and which runs on Windows only: the viewer that Q2CrNet's FormViewer creates through
//  reflection, written from that caller. It shows the report's plain-text rendering in a read-only
//  multiline text box; the renderer is not rebuilt.
//
using System;
using System.Windows.Forms;

namespace CrystalDecisions.Windows.Forms
{
    public class CrystalReportViewer : TextBox
    {
        private object m_oReportSource;

        public CrystalReportViewer()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Both;
        }

        public int ActiveViewIndex { get; set; }

        public object ReportSource
        {
            get { return m_oReportSource; }
            set
            {
                m_oReportSource = value;
                Text = Convert.ToString( value );
            }
        }
    }
}
