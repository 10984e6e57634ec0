/*
 * Pairs one asset with the number of units it stands for, and owns that asset: disposing the
 * result disposes the asset and drops the reference. A caller that takes Asset out must not
 * dispose the result while it still uses the asset.
 */
using System;
using MIMEEngineIF;

namespace CalviNix
{
    //*********************************************************
    class AssetQueryResult : IAssetQueryResult, IDisposable
    {
        //C4:ctor
        public AssetQueryResult(IAsset asset, long unitSize)
        {
            _asset              = asset;
            // Units are counted the way the folder counts them: 1 per file for Apple Mail folders,
            // the message's byte length for MBOX folders.
            _assetUnitSize      = unitSize;
        }

        //C4:dtor
        private void DisposeMembers()
        {
            if ( _asset != null )
                _asset.Dispose();
            _asset = null;
        }

        //===========================================
        public virtual IAsset                   Asset           { get { return _asset; } }
        public virtual long              AssetUnitSize   { get { return _assetUnitSize; } }

        //============================================================
        // data members
        //============================================================
        protected IAsset            _asset;
        protected long     _assetUnitSize;

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        //======================================
        protected virtual void Dispose(Boolean finalizing)
        {
            if ( finalizing )
            {
                // The asset is released once; a second Dispose finds the reference null.
                if ( _asset != null )
                    _asset.Dispose();
                _asset = null;
            }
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
