/*
 * Stores open a directory tree as a hierarchy of asset folders under one root folder, which the
 * store owns and disposes. AppleMailArchiveStore builds this hierarchy in OpenStore by walking the
 * root disk path. A directory ending in .mbox becomes a mailbox folder, and a same-named directory
 * without the extension holds its nested mailboxes. Other directories become plain folders that
 * may contain more folders. Each folder attaches itself to its parent as it is created, so the
 * tree holds everything found when the walk returns or is cancelled.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using MIMEEngineIF;

namespace CalviNix
{
    //************************************************
    abstract class AssetStoreBase : IAssetStore
    {
        /// <summary>
        /// Owned by the store: set by OpenStore and disposed with the store, which in turn disposes
        /// every folder below it.
        /// </summary>
        protected AssetFolderBase   _storeRootAssetFolder;
        protected string            _storeRootDiskPath;
        protected string            _storeName;

        //========================================
        public AssetStoreBase(string rootDiskFolder, string storeName)
        {
            _storeRootDiskPath  = rootDiskFolder;
            // Joins the given name and the root path: Apple Mail and C:\Export give Apple
            // Mail-C:\Export. The root folder's full path, and so every folder path, starts with
            // this.
            _storeName          = storeName + @"-" + rootDiskFolder;
        }

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        // Sub destructor interprets Dispose
        //======================================
        private void DisposeMembers()
        {
            if ( _storeRootAssetFolder != null )
            {
                // Disposing the root cascades through all of its subfolders.
                _storeRootAssetFolder.Dispose();
                _storeRootAssetFolder = null;
            }

            _storeRootDiskPath  = null;
            _storeName          = null;
        }

        //============================================================
        // IAssetStore implementation
        //============================================================

        //============================================================
        public virtual String StoreName     { get { return _storeName; } }
        public virtual String StoreDiskPath { get { return _storeRootDiskPath; } }

        //============================================================
        public virtual IAssetFolder GetStoreRootFolder()
            { return _storeRootAssetFolder; }

        //============================================================
        // only defined by subclasses ...
        public abstract OperationResultCode OpenStore(
            IProgressPresenter progressPresenter,
            ICancelable        cancelable,
            Boolean create,
            ILogger logger);

        //============================================================
        // only supported by smart Apps such as Outlook, Berkeley
        public abstract IAssetFolder GetDefaultFolder(AssetFolderType folderType);

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        //======================================
        protected virtual void Dispose(Boolean finalizing)
        {
            if ( finalizing )
            {
                DisposeMembers();
            }
        }

        //======================================
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    //************************************************
    class AppleMailArchiveStore: AssetStoreBase
    {
        //============================================================
        public AppleMailArchiveStore(string rootDiskFolder, string storeName): base(rootDiskFolder, storeName)
        {
        }

        //============================================================
        // enumerate all MBOX files under root diskpath
        protected void PopulateMailFolders(
            string                  folderDiskPath,
            AppleMailArchiveAssetFolder parentFolderArg,
            IProgressPresenter      progressPresenter,
            ICancelable             cancelable)
        {
            string        encounteredFolderDiskPath;

            // Any exception, such as an unreadable directory, silently ends the walk of this
            // directory and its remaining siblings. Folders already created stay in the tree, and
            // the caller sees no error.
            try
            {
                progressPresenter.CurrentProgressLabel = folderDiskPath;
                // Directory names are copied up front, so the walk works on a fixed list.
                foreach ( String subDir in new List<string>(Directory.EnumerateDirectories(folderDiskPath)) )
                {
                    // Cancellation is checked before each subdirectory; returning here leaves the
                    // folders made so far in the tree.
                    if ( cancelable.Cancel() )
                        return;

                    // For Inbox.mbox and Inbox side by side, Inbox.mbox becomes a mailbox folder
                    // named Inbox, and the Inbox directory is walked with that folder as parent.
                    // The subdirectories of Inbox.mbox itself are not walked.
                    if ( Path.GetExtension(subDir).Equals(".mbox", StringComparison.InvariantCultureIgnoreCase) )
                    {
                        // Asset.MBOX specific init: for spec extensions, you may want to prepare the "child" folders or any other implementation specifics
                        AppleMailArchiveAssetFolder dirFolder = new AppleMailArchiveAssetFolder(subDir, null, this, parentFolderArg);
                        dirFolder.PrepareContent();

                        // presumed to be archived small mailbox if there is an unarchived folder of the same name .. pass that down
                        encounteredFolderDiskPath = Path.GetDirectoryName(subDir) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(subDir);
                        // Built from the parent directory plus the name without extension:
                        // C:\A\Inbox.mbox gives C:\A\Inbox.
                        if ( Directory.Exists(encounteredFolderDiskPath) )
                            PopulateMailFolders(encounteredFolderDiskPath, dirFolder, progressPresenter, cancelable);
                    }
                    else if ( Directory.Exists(subDir + ".mbox") )
                    {
                        // A directory with a .mbox twin is walked under that mailbox, before or
                        // after this point, so it is skipped here to keep it from appearing twice
                        // in the tree.
                        continue;
                    }
                    else
                    {
                        // The new folder adds itself to parentFolderArg from its constructor; mailboxes
                        // deeper down go under it.
                        AppleMailArchiveAssetFolder plainFolder = new AppleMailArchiveAssetFolder(subDir, null, this, parentFolderArg);
                        PopulateMailFolders(subDir, plainFolder, progressPresenter, cancelable);
                    }
                }
            }
            catch ( Exception )
            {
            }
        }

        //C4:dtor
        private void DisposeMembers()
        {
        }

        //============================================================
        public override OperationResultCode OpenStore(
            IProgressPresenter  progressPresenter,
            ICancelable         cancelable,
            Boolean             create,
            ILogger             logger)
        {
            // The root has no disk path and no parent, so its full path is the store name alone.
            AppleMailArchiveAssetFolder rootFolder = new AppleMailArchiveAssetFolder(null, null, this, null);
            _storeRootAssetFolder = rootFolder;

            // Every folder found is hung under this root.
            PopulateMailFolders(_storeRootDiskPath, rootFolder, progressPresenter, cancelable);

            // Cancel is read again after the walk. Errors inside the walk are swallowed there, so
            // without cancellation the result is Completed.
            return cancelable.Cancel() ? OperationResultCode.Canceled : OperationResultCode.Completed;
        }

        //============================================================
        public override IAssetFolder GetDefaultFolder(AssetFolderType folderType)
        {
            return null; // no default concept with mailboxes
        }

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        //======================================
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean finalizing)
        {
            // This class has nothing of its own to release; the finally keeps the base release
            // running.
            if ( finalizing )
            {
                try
                {
                }
                finally
                {
                    base.Dispose(finalizing); // call the base dtor w/ override
                }
            }
            else
            {
                base.Dispose(finalizing);
            }
        }
    }
}
