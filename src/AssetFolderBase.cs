/*
 * Holds the state every asset folder shares: its name, disk path, owning store, parent link, child
 * list and content count. It also keeps the folder tree linked. The constructor adds a new folder
 * to its parent's child list and builds its full path from the parent's, so a parent must exist
 * before its children. Disposing a folder unlinks it from its parent and disposes its children in
 * turn, so disposing the root releases the whole tree. Subclasses supply asset access through
 * QueryTotalAssetUnits, QueryAsset, ResetQuery and PrepareContent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MIMEEngineIF;
using System.Collections.ObjectModel;

namespace CalviNix
{
    abstract class AssetFolderBase: IAssetFolderMutable
    {
        //============================================================
        public AssetFolderBase(Int32 contentCount, String folderName, String folderDiskPath, IAssetStore ownerStore, AssetFolderBase parentFolder)
        {
            _contentCount       = contentCount;
            _folderDiskPath     = folderDiskPath;
            _ownerStore         = ownerStore;
            _parentFolder       = parentFolder; // I'm a child of you, my friend!
            // Every folder starts as a plain asset folder; the mailbox subclasses switch this to
            // email when they find a mailbox file.
            _folderType         = AssetFolderType.kAssetFolderTypeAssets;

            // With no name given, the name is the disk path's file name without its extension:
            // C:\Mail\Inbox.mbox gives Inbox. Path.GetFileNameWithoutExtension returns null for a
            // null path, so a folder with neither name nor path has a null name.
            if ( folderName == null )
                _folderName = Path.GetFileNameWithoutExtension(folderDiskPath);
            else
                _folderName = folderName;

            _subFolders         = new List<IAssetFolderMutable>();

            // A root's full path is the store name, plus a backslash and the folder name if there
            // is one. A child appends its name to its parent's full path, so with store name
            // Mail-C:\Export, a child Inbox of the root gets Mail-C:\Export\Inbox.
            if ( parentFolder == null )
                _fullFolderPath = _ownerStore.StoreName + (_folderName != null ? "\\" + _folderName : "");
            else
                _fullFolderPath = parentFolder.FullFolderPath + @"\" + _folderName;

            // The parent must already be fully constructed, since its FullFolderPath was read just
            // above.
            if ( parentFolder != null )
                parentFolder._subFolders.Add(this);
        }

        //C4
        private void DisposeMembers()
        {
            // The folder is unlinked first so that the parent's list no longer names it.
            if ( _parentFolder != null )
                ((AssetFolderBase)_parentFolder)._subFolders.Remove(this);
            _parentFolder   = null;
            _folderDiskPath = null;
            _folderName     = null;
            _fullFolderPath = null;
            _ownerStore     = null;

            if ( _subFolders != null )
            {
                // Children are disposed from the copy that GetSubFolders returns, because each
                // child's dispose removes that child from this _subFolders list while the loop
                // runs. For the same reason the list is cleared and nulled only after the loop.
                foreach ( AssetFolderBase subFolder in GetSubFolders() )
                    subFolder?.Dispose();
                _subFolders.Clear();
                _subFolders = null;
            }
        }
        //==========================================
        // IAssetFolder implementation
        //==========================================

        // these are inherited implementations
        public virtual AssetFolderType  FolderType      { get { return _folderType; } }
        /// <summary>
        /// Holds whatever count the constructor or PrepareContent last stored; the MBOX folders
        /// leave it at -1.
        /// </summary>
        public virtual long ContentCount    { get { return _contentCount; } }
        public virtual string               FolderName      { get { return _folderName; } }
        public virtual string               FullFolderPath  { get { return _fullFolderPath; } }
        public virtual string               FolderDiskPath  { get { return _folderDiskPath; } }

        public virtual IAssetFolder         ParentFolder    { get { return _parentFolder; } } // use incase of common parent
        public virtual IAssetStore          OwnerStore      { get { return _ownerStore; } }

        /// <summary>
        /// Returns a fresh read-only copy on each call, so callers can keep iterating while folders
        /// are added or removed.
        /// </summary>
        public virtual ReadOnlyCollection<IAssetFolder> GetSubFolders()
        {
            List<IAssetFolder> sfs = new List<IAssetFolder>();
            foreach (IAssetFolderMutable sf in _subFolders)
                sfs.Add(sf);
            return new ReadOnlyCollection<IAssetFolder>(sfs);
        }

        // helper method used at localpath specific implementation
        protected virtual void Dispose(Boolean finalizing)
        {
            // The public Dispose passes true, the branch that releases members; false releases
            // nothing at this level.
            if ( finalizing )
            {
                DisposeMembers();
            }
        }

        //============================================================
        // IAssetFolderMutable implementation
        //============================================================
        public virtual ReadOnlyCollection<IAssetFolderMutable> GetSubFoldersMutable()
        {
            // Wraps the live list, so unlike GetSubFolders this view shows later additions and
            // removals.
            return new ReadOnlyCollection<IAssetFolderMutable>(_subFolders);
        }

        public virtual IAssetFolderMutable CreateAssetFolder(string folderName, AssetFolderType folderType)
        {
            return null;
        }

        //=============================================================================
        public virtual Boolean DeleteAssetFolder(IAssetFolderMutable folderToDelete)
        {
            // The cast throws if the folder is not an AssetFolderBase; the method returns false
            // when the folder is not a direct child.
            AssetFolderBase folder = (AssetFolderBase)folderToDelete;
            bool ret = false;
            if ( _subFolders.Contains(folder) )
            {
                _subFolders.Remove(folder);
                ret = true;
            }
            return ret;
        }

        public virtual CopyResult CopyAssets(
            IAssetFolder       sourceFolder,
            IProgressPresenter progressPresenter,
            ILogger            logReport,
            ICancelable        cancelable)
        {
            // Copies nothing and reports zero successes, zero failures and completion.
            return new CopyResult(0, 0, OperationResultCode.Completed);
        }
        //============================================
        public Boolean AddAssetFolder(AssetFolderBase folderToAdd)
        {
            bool ret = false;
            // Only folders of the same store are accepted, with the stores compared by reference.
            if ( folderToAdd.OwnerStore == OwnerStore )
            {
                folderToAdd._parentFolder = this;
                _subFolders.Add(folderToAdd);
                ret = true;
            }
            return ret;
        }

        //============================================
        public Boolean RemoveAssetFolder(AssetFolderBase folderToRemove)
        {
            bool ret = false;
            if ( _subFolders.Contains(folderToRemove ) )
            {
                _subFolders.Remove(folderToRemove);
                ret = true;
            }
            return ret;
        }

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        //======================================
        public void Dispose()
        {
            // Passes true, which every Dispose(Boolean) override here treats as the signal to
            // release members.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        //==========================================
        // common members
        //==========================================
        protected List<IAssetFolderMutable>     _subFolders;

        protected AssetFolderType               _folderType;
        /// <summary>
        /// Set by each subclass: MBOX folders start at -1, MAPI folders at 0, and
        /// AppleMailAssetFolderV1 recounts it in PrepareContent.
        /// </summary>
        protected long                  _contentCount;
        protected String                        _folderName;
        protected String                        _fullFolderPath;
        protected String                        _folderDiskPath;

        protected IAssetStore                   _ownerStore;
        protected IAssetFolderMutable           _parentFolder;

        //==========================================
        // abstract methods
        //==========================================

        // used for connect/import operations
        public  abstract  long                  QueryTotalAssetUnits();
        /// <summary>
        /// Returns the next asset, or null at the end. Each result's unit size uses the same unit
        /// as QueryTotalAssetUnits: files for Apple Mail folders, bytes for MBOX folders.
        /// </summary>
        public  abstract  IAssetQueryResult     QueryAsset();
        public  abstract  void                  ResetQuery();

        // force any parsing/enumeration during Store open so that Folders are populated with asset count
        public abstract void                    PrepareContent();
    }
}
