/*
 * Writes downloaded script bytes into a local folder and sends the DastPut command for that file.
 * PutTestOnDevice sends the same command for a path that already exists.
 */
using System;
using System.IO;
using BELVINOR.Corporate.Diagnostics.WebServices;

namespace diagnostics
{
    public class TestPutter
    {
        private InstrumentManager _instrumentManager;

        public TestPutter (InstrumentManager instrumentManager)
        {
            _instrumentManager = instrumentManager;
        }

        public void PushBinaryData( string directory, ScriptInfo info, byte[] data )
        {
            // Any exception from creating the folder, writing the file or sending the command is
            // caught and discarded, and the method returns normally.
            try
            {
                if ( !Directory.Exists( directory ) )
                    Directory.CreateDirectory( directory );

                // Keeps only the last path segment of the supplied name, falling back to the whole
                // name when that segment is blank.
                var fileName = Path.GetFileName( info.FileName );

                if ( string.IsNullOrWhiteSpace( fileName ) )
                    fileName = info.FileName;

                var file = Path.Combine( directory, fileName );

                File.WriteAllBytes( file, data );

                _instrumentManager.SendDastPutCommand( file );

            }
            catch ( Exception )
            {
            }
        }

        public void PutTestOnDevice(string testPath)
        {
            _instrumentManager.SendDastPutCommand( testPath );
        }
    }
}
