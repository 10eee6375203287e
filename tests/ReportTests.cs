/*
 * Runs the report commands against Sample.rpt. ProxyTest's constructor shows FormMain first, then
 * this constructor opens the report, so every test starts with it loaded. The expected values come
 * from the sample definition. Its five parameters, by ID, are Customer (string), MinAmount
 * (number), From (date), At (time) and Until (date-time). Its logon is server sales-db with user
 * reports. Export sends ExportToFile to a fresh temp file, reads back the text and deletes the
 * file. That export is how parameter values and logon changes are checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace Q2CrNet.Tests
{
    //
    //  ReportTests: the report commands on the sample definition, through the Crystal Reports stand-in
    //
    public class ReportTests : ProxyTest
    {
        /// <summary>
        /// BaseDirectory finds the sample next to the test assembly, whatever the working directory
        /// is.
        /// </summary>
        private static readonly string S_SAMPLE = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Sample.rpt" );

        public ReportTests()
        {
            // If this OpenReport fails, every test in the class fails at construction.
            Open();
        }

        private void Open()
        {
            Assert.True( IsOK( Send( "OpenReport", "ReportFPath", S_SAMPLE ) ) );
        }

        private string Export()
        {
            string sPath = Path.GetTempFileName();
            Assert.True( IsOK( Send( "ExportToFile", "FileType", "PDF", "FilePath", sPath ) ) );
            // The assertions expect text whose first word is the format's name, so "PDF" exports
            // as PortableDocFormat.
            string sText = File.ReadAllText( sPath );
            File.Delete( sPath );
            return sText;
        }

        [Fact]
        public void OpenReport_MissingFile_NamesThePath()
        {
            string sPath = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "missing.rpt" );
            XElement oResult = Send( "OpenReport", "ReportFPath", sPath );

            Assert.False( IsOK( oResult ) );
            Assert.Contains( sPath, Error( oResult ) );
            // A missing report file closes the proxy, just as a missing parameter does.
            AssertClosed();
        }

        [Fact]
        public void SelectionFormula_IsReadThenReplaced()
        {
            Assert.Equal( "{Orders.Amount} > 100", Value( Send( "GetSelectionFormula" ), "Formula" ) );
            Assert.True( IsOK( Send( "SetSelectionFormula", "Formula", "{Orders.Amount} > 500" ) ) );
            Assert.Equal( "{Orders.Amount} > 500", Value( Send( "GetSelectionFormula" ), "Formula" ) );
        }

        [Fact]
        public void Parameters_CountInfoAndFind()
        {
            Assert.Equal( "5", Value( Send( "GetParametersCount" ), "Count" ) );

            XElement oInfo = Send( "GetParameterInfo", "ID", "2" );
            Assert.Equal( "From", Value( oInfo, "Name" ) );
            Assert.Equal( "Date", Value( oInfo, "Type" ) );

            Assert.Equal( "1", Value( Send( "FindParameter", "Name", "MinAmount" ), "ID" ) );

            XElement oMissing = Send( "FindParameter", "Name", "Nothing" );
            Assert.False( IsOK( oMissing ) );
            // A name that is not found answers ID -1 with IsOK false, and the proxy closes.
            Assert.Equal( "-1", Value( oMissing, "ID" ) );
            AssertClosed();
        }

        [Fact]
        public void SetParameterValue_EachType_IsExported_AndABadDateIsRefused()
        {
            // Each row is ID, value and type. ID 1 is set twice, first as Long 3 and then as
            // Double 2.5, and the export shows 2.5, so the last write wins.
            string[,] asValues = { { "0", "Abcd", "String" }, { "1", "3", "Long" }, { "1", "2.5", "Double" }, { "2", "2012-04-15", "Date" },
                                   { "3", "07:32:56", "Time" }, { "4", "2012-04-22T03:28:57", "DateTime" } };
            for( int i = 0; i < asValues.GetLength( 0 ); i++ )
                Assert.True( IsOK( Send( "SetParameterValue", "ID", asValues[i, 0], "Value", asValues[i, 1], "Type", asValues[i, 2] ) ) );

            string sExport = Export();
            Assert.StartsWith( "PortableDocFormat", sExport );
            Assert.Contains( "Parameter Customer (StringParameter): Abcd", sExport );
            Assert.Contains( "Parameter MinAmount (NumberParameter): 2.5", sExport );
            // A date-only value exports with midnight as its time. A time-only value sits on
            // 0001-01-01, which is DateTime's default date.
            Assert.Contains( "Parameter From (DateParameter): 2012-04-15T00:00:00", sExport );
            Assert.Contains( "Parameter At (TimeParameter): 0001-01-01T07:32:56", sExport );
            Assert.Contains( "Parameter Until (DateTimeParameter): 2012-04-22T03:28:57", sExport );

            // "15.04.2012" is refused for a Date parameter, and the error ends with the ID and
            // value in parentheses.
            XElement oResult = Send( "SetParameterValue", "ID", "2", "Value", "15.04.2012", "Type", "Date" );
            Assert.False( IsOK( oResult ) );
            Assert.EndsWith( "(2: 15.04.2012)", Error( oResult ) );
            AssertClosed();
        }

        [Fact]
        public void ExportToFile_UnsupportedType_IsAnError()
        {
            string sPath = Path.GetTempFileName();
            XElement oResult = Send( "ExportToFile", "FileType", "DOC", "FilePath", sPath );
            // The temp file is deleted before the assertions, so it is removed even when they
            // fail.
            File.Delete( sPath );

            Assert.False( IsOK( oResult ) );
            Assert.Equal( "Unsupported file export type: DOC", Error( oResult ) );
        }

        [Fact]
        public void Logon_IsReadThenSet_OnTheSubreportToo()
        {
            XElement oLogon = Send( "GetLogonInfo" );
            Assert.Equal( "sales-db", Value( oLogon, "Server" ) );
            Assert.Equal( "reports", Value( oLogon, "User" ) );

            Assert.True( IsOK( Send( "SetLogonInfo", "Server", "test-db", "User", "tester", "Password", "secret" ) ) );

            oLogon = Send( "GetLogonInfo" );
            Assert.Equal( "test-db", Value( oLogon, "Server" ) );
            Assert.Equal( "tester", Value( oLogon, "User" ) );
            // The indented table line shows the new server and user, so the logon reached that
            // table too.
            Assert.Contains( "  Table Lines: server test-db, user tester", Export() );

            Assert.False( IsOK( Send( "SetLogonInfo", "Server", "test-db", "User", "tester", "Password", "wrong" ) ) );
        }

        [Fact]
        public void Preview_ShowsTheReport_AndAnswersItsSize()
        {
            string sShown = null;
            // While Send is in progress, the timer polls every 200 ms on the UI thread. It reads
            // the text of the first FormViewer's controls and then closes that viewer, which the
            // test relies on for Send to return.
            Timer oTimer = new Timer { Interval = 200 };
            oTimer.Tick += delegate
            {
                Form oViewer = Application.OpenForms.OfType<FormViewer>().FirstOrDefault();
                if( oViewer != null )
                {
                    oTimer.Stop();
                    sShown = string.Concat( oViewer.Controls.Cast<Control>().Select( o => o.Text ) );
                    oViewer.Close();
                }
            };
            oTimer.Start();

            XElement oResult = Send( "Preview", "Title", "Orders", "Size", "Normal", "Width", "500", "Height", "400" );
            // The timer is stopped once a viewer has been seen; disposing it here also covers the
            // case where none was.
            oTimer.Dispose();

            Assert.True( IsOK( oResult ) );
            Assert.Equal( "500", Value( oResult, "Width" ) );
            Assert.Equal( "400", Value( oResult, "Height" ) );
            Assert.Equal( "Normal", Value( oResult, "Size" ) );
            Assert.Contains( "Report: Orders", sShown );
        }

        [Fact]
        public void Print_WritesEachCopy()
        {
            StringWriter oOutput = new StringWriter();
            TextWriter oConsole = Console.Out;
            // Console output is captured so the printed copies can be counted. The finally block
            // restores it even if Send throws.
            Console.SetOut( oOutput );
            try
            {
                Assert.True( IsOK( Send( "Print", "NoOfCopies", "2" ) ) );
            }
            finally
            {
                Console.SetOut( oConsole );
            }

            // NoOfCopies 2 gives two "Report: Orders" headers in the output.
            Assert.Equal( 2, Regex.Matches( oOutput.ToString(), "Report: Orders" ).Count );
        }

        [Fact]
        public void CloseReport_UnloadsIt()
        {
            Assert.True( IsOK( Send( "CloseReport" ) ) );
            // CloseReport answers 1, so the proxy stays open while the report is unloaded, and a
            // later count reads 0.
            Assert.Equal( 1, m_nAnswer );
            Assert.Equal( "0", Value( Send( "GetParametersCount" ), "Count" ) );
        }
    }
}
