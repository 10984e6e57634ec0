using System;
using System.Runtime.ExceptionServices;
using MIMEEngineIF;

namespace CalviNix
{  
    partial class MBOXEmailAsset : EmailAssetBase
    {
        /// <summary>
        /// Pointer to the native email object this asset wraps; it is unmanaged, so it is not
        /// tracked by the garbage collector.
        /// </summary>
        protected unsafe CkEmail * _emailP;

        //========================================
        public override unsafe Boolean ConvertToMBOX(std.NativeStreamBuffer * mboxStream)
        {
            Boolean rs = true;
            return rs;
        }

        //========================================
        public override unsafe Boolean ConvertToEML(std.NativeStreamBuffer *emlStream)
        {
            Boolean rs = false;
            return rs;
        }

        //C4:dtor
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean finalizing)
        {
            // The mime entity is released only on an explicit dispose; the try/finally makes sure
            // base cleanup still runs if DisposeEml throws.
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
