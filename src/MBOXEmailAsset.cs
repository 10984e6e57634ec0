/*
 * Wraps one mailbox message in a CkEmail built from its raw bytes, and writes it out in two forms:
 * as mbox with its "From " separator line, or as EML without it. The CkEmail is freed when the
 * asset is disposed.
 */
using System;
using System.Runtime.ExceptionServices;
using MIMEEngineIF;

namespace CalviNix
{  
    partial class MBOXEmailAsset : EmailAssetBase
    {
        protected unsafe CkEmail * _emailP;

        //C4:ctor
        // the message's bytes as read, its "From " line included
        public unsafe MBOXEmailAsset(byte[] messageBytes)
        {
            _emailP = CkEmail.Create(messageBytes);
        }

        //========================================
        public override unsafe Boolean ConvertToMBOX(std.NativeStreamBuffer * mboxStream)
        {
            Boolean rs = true;
            // Writes the stored bytes unchanged, so the "From " line the folder read stays in
            // front; the result is true on every path that reaches the return.
            mboxStream->Write(_emailP->Mime);
            return rs;
        }

        //========================================
        public override unsafe Boolean ConvertToEML(std.NativeStreamBuffer *emlStream)
        {
            Boolean rs = false;
            // the message without its "From " line
            ReadOnlySpan<byte> mime = _emailP->Mime;
            // Drops everything up to and including the first line feed: for From a followed by a
            // newline and then Subject: x, the output starts at Subject: x. With no line feed,
            // IndexOf gives -1 and Slice(0) keeps the whole message.
            if ( mime.StartsWith("From "u8) )
                mime = mime.Slice(mime.IndexOf((byte)'\n') + 1);
            emlStream->Write(mime);
            rs = true;
            return rs;
        }

        //C4:dtor
        private unsafe void DisposeEml()
        {
            // The null check lets a second dispose pass without freeing the email twice.
            if ( _emailP != null )
                CkEmail.Free(_emailP);
            _emailP = null;
        }

        //C4:dtor
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean finalizing)
        {
            if (finalizing)
            {
                try
                {
                    DisposeEml(); // Dipose mime entity
                }
                finally
                {
                    base.Dispose(finalizing);
                }
            }
            else
            {
                base.Dispose(finalizing);
            }
        }
    }
}
