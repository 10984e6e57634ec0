/*
 * Carries the outcome of a copy: how many assets succeeded, how many failed, and the overall
 * result code. The fields are public and can change after construction.
 */
using System;
using MIMEEngineIF;

namespace CalviNix
{  
    //************************************************
    public class CopyResult
    {
        public OperationResultCode Code; // succ?
   
        public Int32 SuccessAssetCount;
        public Int32 FailAssetCount;

        //C4:ctor
        public CopyResult(Int32 successCount, Int32 failCount, OperationResultCode code)
        {
            SuccessAssetCount = successCount;
            FailAssetCount = failCount;
            Code = code; // succ?
        }
    }

    
}
