//
//  Stand-in for the Q2 application, which starts and drives the proxy and is not on these machines.
//  Mono keeps named mappings and window messages inside one process, so this program runs the proxy's
//  own FormMain in its process and plays Q2's part: each command-line argument is one command's XML,
//  written into the mapping and sent as the registered message to FormMain's window; it prints the
//  value that the message returned and the iXResult read back.
//
using System;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Q2CrNet;

namespace Q2Client
{
    public static class Program
    {
        private const string S_FILEMAPPING_NAME = "Q2CrystalFileMappingName";
        private const string S_MESSAGE_NAME = "Q2CrystalRegisteredMessage";
        private const long N_CAPACITY = 1 << 20;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern UInt32 RegisterWindowMessage(String lpString);

        //
        //  CreateMapping
        //
        public static MemoryMappedFile CreateMapping()
        {
            return MemoryMappedFile.CreateNew( S_FILEMAPPING_NAME, N_CAPACITY );
        }


        //
        //  Send: writes the command into the mapping, sends the message to the window, reads the answer back
        //
        public static int Send( Form a_oForm, string a_sCommand, out string a_sResult )
        {
            QMemMappedFile.SetContent( S_FILEMAPPING_NAME, a_sCommand );

            Type typeXplatUI = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
            Type typeMsg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
            MethodInfo miSendMessage = typeXplatUI.GetMethod( "SendMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                                                              new Type[]{ typeof(IntPtr), typeMsg, typeof(IntPtr), typeof(IntPtr) }, null );
            object oMsg = Enum.ToObject( typeMsg, RegisterWindowMessage( S_MESSAGE_NAME ) );
            IntPtr nResult = (IntPtr)miSendMessage.Invoke( null, new object[]{ a_oForm.Handle, oMsg, IntPtr.Zero, IntPtr.Zero } );

            a_sResult = QMemMappedFile.GetContent( S_FILEMAPPING_NAME );
            return (int)nResult;
        }


        [STAThread]
        static void Main( string[] a_asCommands )
        {
            using( MemoryMappedFile oMapping = CreateMapping() )
            {
                FormMain oForm = new FormMain();
                oForm.Shown += delegate
                {
                    foreach( string sCommand in a_asCommands )
                    {
                        string sResult;
                        Console.WriteLine( Send( oForm, sCommand, out sResult ) );
                        Console.WriteLine( sResult );
                        if( oForm.IsDisposed )
                            return;
                    }
                    oForm.Close();
                };
                Application.Run( oForm );
            }
        }
    }
}
