/*
 * Folders for Apple Mail data on disk. AppleAssetFolder reports the count it was constructed with
 * and yields no assets. AppleMailAssetFolderV1 finds the folders named Messages below its disk
 * path, without searching inside them, and hands out the .emlx files in them one at a time.
 * PrepareContent must run before QueryAsset, because it builds the list of Messages folders and
 * sets the count that QueryTotalAssetUnits returns. QueryAsset keeps its place across calls in two
 * enumerators, one over folders and one over the current folder's files; ResetQuery and Dispose
 * drop both. AppleMailAssetFolderV2 inherits all of this unchanged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices; 
using System.Runtime.ExceptionServices;
using MIMEEngineIF;

namespace CalviNix
{
    //************************************************
    class AppleAssetFolder: AssetFolderBase
    {
        //============================================================
        public AppleAssetFolder(Int32 contentCount, String folderName, String folderDiskPath, IAssetStore ownerStore, AssetFolderBase parentFolder):
            base(contentCount, folderName, folderDiskPath, ownerStore, parentFolder)
            {}

        //C4  
        private void DisposeMembers()
        { }

        /// <summary>
        /// Returns the stored count; in AppleMailAssetFolderV1 this is the number of .emlx files
        /// counted by PrepareContent.
        /// </summary>
        public override long QueryTotalAssetUnits()
        { return _contentCount; }

        //============================================================
        public override IAssetQueryResult QueryAsset()
        { return null; }
         
        //============================================================
        public override void ResetQuery()
        { }

        //============================================================
        // force any parsing/enumeration during Store open so that Folders are populated with asset count
        public override void PrepareContent()
        {
        }

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        //======================================
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean finalizing)
        {
            // Both branches end in the base dispose, and the finally keeps that call running even
            // if work placed in the empty try throws.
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

    //************************************************
    partial class AppleMailAssetFolderV1 : AppleAssetFolder
    {
        /// <summary>
        /// Filled by PrepareContent through PenetrateToMessageFolder and null before that, so
        /// QueryAsset needs PrepareContent to have run first.
        /// </summary>
        protected List<String>                  _messageFolderPaths;    // stop on "Messages" names folders

        /// <summary>
        /// Position in _messageFolderPaths; null means the next QueryAsset starts from the first
        /// Messages folder.
        /// </summary>
        protected System.Collections.Generic.IEnumerator<String> _messageFolderEnumerator;
        /// <summary>
        /// Position in the .emlx files of the current Messages folder; null means the next folder
        /// must be opened.
        /// </summary>
        protected System.Collections.Generic.IEnumerator<String> _emlxEnumerator;

        //============================================================
        public AppleMailAssetFolderV1(Int32 contentCount, String folderName, String folderDiskPath, IAssetStore ownerStore, AssetFolderBase parentFolder):
            base(contentCount, folderName, folderDiskPath, ownerStore, parentFolder)
            {}

        //============================================================
        protected void PenetrateToMessageFolder(string rootFolderDiskPath, List<String> retPaths)
        {
            // Depth-first walk that stops at a folder named Messages in any letter case, so that
            // folder's own subfolders are not searched. For root\A\Data\Messages the one path
            // root\A\Data\Messages is added, and if the root itself is named Messages only the
            // root is added.
            if ( System.IO.Path.GetFileName(rootFolderDiskPath).Equals("Messages", StringComparison.InvariantCultureIgnoreCase) )
            {
                retPaths.Add(rootFolderDiskPath);
                return;
            }
            else
            {
                // Subfolder names are copied into a list before recursing; nothing here catches,
                // so an unreadable folder throws out of the whole walk.
                foreach ( string subDir in new List<string>(Directory.EnumerateDirectories(rootFolderDiskPath)) )
                    PenetrateToMessageFolder(subDir, retPaths);
            }
        }

        //C4:dtor
        private void DisposeMembers()
        {
        }


        //============================================================
        // Note: returns null when no more are found.
        public override IAssetQueryResult QueryAsset()
        {
            string emlxPath;
            string emlxFilename;

            // Created lazily, so a call after the end, which clears this field, restarts from the
            // first Messages folder.
            if ( _messageFolderEnumerator == null )
                _messageFolderEnumerator = _messageFolderPaths.GetEnumerator();
            while ( true )
            {
                // Null on the first call and after the previous folder's files ran out.
                if ( _emlxEnumerator == null )  // first time
                {
                    // No Messages folders are left, so the loop ends and null is returned.
                    if ( !_messageFolderEnumerator.MoveNext() )
                        break;

                    String messageFolderPath = _messageFolderEnumerator.Current;
                    // Only files directly inside the Messages folder are returned, matching the
                    // top-directory count taken in PrepareContent.
                    _emlxEnumerator = Directory.EnumerateFiles(messageFolderPath, "*.emlx", System.IO.SearchOption.TopDirectoryOnly).GetEnumerator();
                }
                while ( true )
                {
                    if  ( _emlxEnumerator.MoveNext() )
                        emlxPath = _emlxEnumerator.Current;
                    else
                        emlxPath = null;

                    // Dropping the exhausted file enumerator makes the outer loop move to the next
                    // Messages folder.
                    if ( emlxPath == null ) // move to next folder
                    {
                        _emlxEnumerator = null;
                        break;
                    }

                    // Names starting with "._" and names whose extension is not .emlx are skipped
                    // by the same tests PrepareContent uses, so the files returned match the count
                    // taken there.
                    emlxFilename = Path.GetFileName(emlxPath);

                    // I *quess* these "._junk".emlx files are iCloud sym links
                    if ( emlxFilename.StartsWith("._") )
                        continue;

                    // test for proper filter extensions
                    if ( Path.GetExtension(emlxFilename).Equals(".emlx", StringComparison.InvariantCultureIgnoreCase) )
                        return new AssetQueryResult(new EMLEmailAsset(emlxPath), 1L); // found one
                }
            }

            // Clearing the folder enumerator after the last file means the next call begins a
            // fresh pass over all folders.
            _messageFolderEnumerator = null;
            return null;
        }

        //============================================================
        public override void ResetQuery()
        {
            _emlxEnumerator?.Dispose(); // closes the directory search of a partly read folder
            // With both cleared, the next QueryAsset starts again at the first file of the first
            // Messages folder.
            _messageFolderEnumerator    = null;
            _emlxEnumerator             = null;
        }

        //============================================================
        // force any parsing/enumeration during Store open so that Folders are populated with asset count
        public override void PrepareContent()
        {
            // populate message folder list (docs in each folder)
            List<String> retPaths = new List<String>();
            // The field takes the list before it is filled, so if the walk throws partway the
            // field keeps the paths found so far.
            _messageFolderPaths = retPaths;
            PenetrateToMessageFolder(_folderDiskPath, retPaths);

            // count eml assets for each message folder
            _contentCount = 0;
            // Each file counted becomes one asset with unit size 1 in QueryAsset, so this total is
            // both the asset count and the unit total. For a Messages folder holding a.emlx,
            // b.emlx and ._c.emlx, the count rises by 2.
            foreach (string msgFolder in _messageFolderPaths)
            {
                string[] emlFiles = Directory.GetFiles(msgFolder, "*.emlx", SearchOption.TopDirectoryOnly);
                for (int fileIndex = 0; fileIndex < emlFiles.Length; fileIndex++)
                {
                    string emlFile = emlFiles[fileIndex];

                    // I *quess* these "._junk".emlx files are iCloud sym links
                    if ( System.IO.Path.GetFileName(emlFile).StartsWith("._") )
                        continue;

                    if ( System.IO.Path.GetExtension(emlFile).Equals(".emlx", StringComparison.InvariantCultureIgnoreCase) )
                        ++_contentCount;
                }
            }
        }

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        //======================================
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean finalizing)
        {
            if ( finalizing )
            {
                try
                {
                    // Closes any directory search left open by a partly read folder before the
                    // base unlinks this folder from the tree.
                    ResetQuery();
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

    //*****************************************************
    partial class AppleMailAssetFolderV2 : AppleMailAssetFolderV1
    {
        //============================================================
        public AppleMailAssetFolderV2(Int32 contentCount, String folderName, String folderDiskPath, IAssetStore ownerStore, AssetFolderBase parentFolder):
            base(contentCount, folderName, folderDiskPath, ownerStore, parentFolder)
            {}

        //C4:dtor
        private void DisposeMembers()
        {
        }

        //======================================
        //C4: dtor... note: exceptions NEVER propogate out of finalize!!!
        //======================================
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean finalizing)
        {
            // Adds nothing to the V1 release; the finally keeps the chain down to the base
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
