using System;
using MIMEEngineIF;

namespace CalviNix
{
    //*********************************************************
    abstract class EmailAssetBase : IAsset, IDisposable
    {
        //==========================================
        // IAsset implementation
        //==========================================
        public abstract unsafe Boolean ConvertToMBOX(std.NativeStreamBuffer * mboxStream);
        public abstract unsafe Boolean ConvertToEML(std.NativeStreamBuffer * emlStream);

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        //======================================
        protected virtual void Dispose(Boolean finalizing)
        {
        }

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        //======================================
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
