/*
 * Reads an .emlx file, takes the message out of it by its declared byte length, and gives it
 * either as is (EML) or as an mbox entry. The mbox entry starts with a "From - " line stamped from
 * the file's last write time. Each conversion reads the file again through ReadMessage. When the
 * length line is missing or bad, the conversion returns false and writes nothing.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using MIMEEngineIF;

namespace CalviNix
{
    //*********************************************************
    // An Apple Mail .emlx file: a first line holding the message's length in bytes, then the
    // RFC 822 message of that length, then Apple's XML property list.
    class EMLEmailAsset : EmailAssetBase
    {
        /// <summary>
        /// Only the path is kept; the file is not opened until a conversion runs.
        /// </summary>
        protected String _emlxPath;

        //C4:ctor
        public EMLEmailAsset(String emlxPath)
        {
            _emlxPath = emlxPath;
        }

        //========================================
        // Note: returns null when the first line is no length.
        protected byte[] ReadMessage()
        {
            byte[] emlx        = File.ReadAllBytes(_emlxPath);
            Int32  lineEnd     = Array.IndexOf(emlx, (byte)'\n');
            Int32  length;
            // Rejects a file with no newline, a first line that is not plain digits once trimmed
            // (Trim also removes a trailing \r), or a length longer than the bytes after the line.
            // For example, "12\n" followed by 20 bytes gives lineEnd 2 and returns bytes 3 to 14,
            // leaving out the property list.
            if ( lineEnd < 0
              || !Int32.TryParse(Encoding.ASCII.GetString(emlx, 0, lineEnd).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out length)
              || length > emlx.Length - lineEnd - 1 )
                return null;
            return new ReadOnlySpan<byte>(emlx, lineEnd + 1, length).ToArray();
        }

        //========================================
        public override unsafe Boolean ConvertToMBOX(std.NativeStreamBuffer * mboxStream)
        {
            Boolean rs = false;
            byte[] message = ReadMessage();
            if ( message == null )
                return rs;

            DateTime lastWrite = File.GetLastWriteTime(_emlxPath);
            // Day of the month is right-aligned in two columns (5 becomes " 5") between the month
            // and the time, in the file's local last-write time.
            mboxStream->Write(Encoding.ASCII.GetBytes(String.Format(CultureInfo.InvariantCulture, "From - {0:ddd MMM} {1,2} {0:HH:mm:ss yyyy}\n", lastWrite, lastWrite.Day)));

            // lines of the message that start with "From " are quoted as ">From "
            ReadOnlySpan<byte> rest = message;
            while ( rest.Length > 0 )
            {
                // IndexOf gives -1 when no newline is left, so lineLength becomes 0 and the last
                // line takes the rest of the span.
                Int32 lineLength = rest.IndexOf((byte)'\n') + 1;
                if ( lineLength == 0 )
                    lineLength = rest.Length;
                // Only a line that begins with "From " is quoted; a line such as "Fromage" is left
                // as it is.
                if ( rest.StartsWith("From "u8) )
                    mboxStream->Write(">"u8);
                mboxStream->Write(rest.Slice(0, lineLength));
                rest = rest.Slice(lineLength);
            }
            // Makes the entry end in a newline so the next entry's From line starts on its own
            // line; an empty message gets just "\n".
            if ( message.Length == 0 || message[message.Length - 1] != '\n' )
                mboxStream->Write("\n"u8);
            rs = true;
            return rs;
        }

        //========================================
        public override unsafe Boolean ConvertToEML(std.NativeStreamBuffer * emlStream)
        {
            Boolean rs = false;
            byte[] message = ReadMessage();
            if ( message != null )
            {
                emlStream->Write(message);
                rs = true;
            }
            return rs;
        }
    }
}
