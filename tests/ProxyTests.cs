/*
 * Drives FormMain along the same message path the program uses. Each test creates the named
 * mapping and shows a form. Send builds a Command XML from name/value pairs and passes it through
 * Q2Client.Program.Send, then parses the iXResult XML that comes back. m_nAnswer holds the
 * message's return value for the latest command. The helpers read IsOK, iXValue and iXError from
 * the result. By the tests' own assertions, a command answers 1 while the proxy stays open, and 0
 * with a disposed form once it closes.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Xml.Linq;
using Q2CrNet;
using Xunit;

// The mapping's name is one for the process: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Q2CrNet.Tests
{
    //
    //  ProxyTest: FormMain as the program runs it, driven through the Q2 stand-in's sending code
    //
    public abstract class ProxyTest : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the mapping exists before
        /// FormMain is created. CreateMapping uses CreateNew with a fixed name, so the mapping must
        /// be disposed before the next test can create it again.
        /// </summary>
        private readonly MemoryMappedFile m_oMapping = Q2Client.Program.CreateMapping();
        protected FormMain m_oForm;
        protected int m_nAnswer;

        protected ProxyTest()
        {
            m_oForm = new FormMain();
            m_oForm.Show();
        }

        public void Dispose()
        {
            // This also runs after Quit or a failing command has already disposed the form. The
            // mapping goes last, which frees its name for the next test.
            m_oForm.Dispose();
            m_oMapping.Dispose();
        }

        protected XElement Send( string a_sName, params string[] a_asParameters )
        {
            XElement oCommand = new XElement( "Command", new XAttribute( "Name", a_sName ) );
            // Parameters come in name/value pairs: Send("FindParameter", "Name", "MinAmount") adds
            // Parameter Name="Name" with text MinAmount. An odd count throws on the i + 1 index.
            for( int i = 0; i < a_asParameters.Length; i += 2 )
                oCommand.Add( new XElement( "Parameter", new XAttribute( "Name", a_asParameters[i] ), a_asParameters[i + 1] ) );
            return SendXml( oCommand.ToString() );
        }

        protected XElement SendXml( string a_sXml )
        {
            string sResult;
            m_nAnswer = Q2Client.Program.Send( m_oForm, a_sXml, out sResult );
            return XElement.Parse( sResult );
        }

        protected static bool IsOK( XElement a_oResult )
        {
            return (bool)a_oResult.Attribute( "IsOK" );
        }

        protected static string Value( XElement a_oResult, string a_sName )
        {
            // Single throws when no iXValue, or more than one, carries that name, and that fails
            // the test.
            return a_oResult.Elements( "iXValue" ).Single( o => (string)o.Attribute( "Name" ) == a_sName ).Value;
        }

        protected static string Error( XElement a_oResult )
        {
            return (string)a_oResult.Element( "iXError" ).Attribute( "Description" );
        }

        protected void AssertClosed()
        {
            Assert.Equal( 0, m_nAnswer );
            Assert.True( m_oForm.IsDisposed );
        }
    }

    public class ProxyTests : ProxyTest
    {
        [Fact]
        public void Command_RoundTrip_ShowsItsName()
        {
            XElement oResult = Send( "IsCR12" );

            Assert.Equal( 1, m_nAnswer );
            Assert.Equal( "IsCR12", (string)oResult.Attribute( "iXCommand" ) );
            Assert.True( IsOK( oResult ) );
            Assert.Equal( "1", Value( oResult, "CR12" ) );
            // The status label shows the last command's name; after malformed XML it stays at
            // "Waiting...".
            Assert.Equal( "IsCR12", m_oForm.Controls["lblStatus"].Text );
        }

        [Fact]
        public void MalformedXml_AnswersUnknownWithAnError()
        {
            XElement oResult = SendXml( "<Command Name=" );

            Assert.Equal( "unknown", (string)oResult.Attribute( "iXCommand" ) );
            Assert.False( IsOK( oResult ) );
            Assert.NotEmpty( Error( oResult ) );
            Assert.Equal( "Waiting...", m_oForm.Controls["lblStatus"].Text );
        }

        [Fact]
        public void MissingParameter_IsAnError_AndClosesTheProxy()
        {
            XElement oResult = Send( "OpenReport" );

            Assert.False( IsOK( oResult ) );
            Assert.Equal( "Cannot find parameter: ReportFPath", Error( oResult ) );
            AssertClosed();
        }

        [Fact]
        public void Quit_ClosesTheProxy()
        {
            XElement oResult = Send( "Quit" );

            Assert.True( IsOK( oResult ) );
            AssertClosed();
        }
    }
}
