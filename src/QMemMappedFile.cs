/*
 * Reads and writes one NUL-terminated UTF-16 string in a named memory mapping that must already
 * exist. GetContent decodes the whole view and cuts it at the first NUL. SetContent writes the
 * string and a NUL from the view's start, overwriting old bytes only as far as the new ones reach.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace Q2CrNet
{
    //
    //  QMemMappedFile: one NUL-terminated UTF-16 string in the named mapping that the caller created
    //
    public static class QMemMappedFile
    {
        //
        //  GetContent
        //
        public static string GetContent( string a_sName )
        {
            using( MemoryMappedFile oFile = MemoryMappedFile.OpenExisting( a_sName ) )
            using( StreamReader oReader = new StreamReader( oFile.CreateViewStream(), Encoding.Unicode ) )
            {
                string sContent = oReader.ReadToEnd();
                // A view with no NUL gives IndexOf -1, so Substring throws.
                return sContent.Substring( 0, sContent.IndexOf( '\0' ) );
            }
        }


        //
        //  SetContent
        //
        public static void SetContent( string a_sName, string a_sContent )
        {
            using( MemoryMappedFile oFile = MemoryMappedFile.OpenExisting( a_sName ) )
            using( Stream oStream = oFile.CreateViewStream() )
            {
                byte[] aBytes = Encoding.Unicode.GetBytes( a_sContent + "\0" );
                oStream.Write( aBytes, 0, aBytes.Length );
            }
        }
    }
}
