/*
 * Reads folders backed by one mailbox file a message at a time. QueryAsset opens the file on first
 * use, collects lines from one "From " line up to the next, and leaves the file positioned at the
 * next message. AppleMailArchiveAssetFolder reuses this for the mbox file inside an exported .mbox
 * directory. PSTMAPIAssetFolder and its mutable subclass only hold MAPI session and folder
 * pointers and yield no assets. ResetQuery or Dispose closes the mailbox file, so the next query
 * starts again at the first message.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using MIMEEngineIF;

namespace CalviNix
{
    //************************************************
    partial class MBOXAssetFolder: AssetFolderBase
    {
        /// <summary>
        /// Path of the mailbox file that QueryAsset reads; AppleMailArchiveAssetFolder replaces the
        /// value the base constructor sets.
        /// </summary>
        protected string                        _mboxFilePath;
        /// <summary>
        /// Valid only while _mboxFileOpened is true.
        /// </summary>
        protected unsafe std.NativeFileStream*  _mboxFileStreamP;
        /// <summary>
        /// Set by the first QueryAsset that finds the file and cleared by DisposeMembers; it guards
        /// both opening and closing.
        /// </summary>
        protected Boolean                       _mboxFileOpened;

        //============================================================
        public MBOXAssetFolder(string folderDiskPath, string folderNameOverride, IAssetStore ownerStore, AssetFolderBase parentFolder):
            base(-1, folderNameOverride, folderDiskPath, ownerStore, parentFolder)
        {
            // constructed is set to true on every normal path, so base.Dispose runs only if an
            // exception escapes; this releases the tree link the base constructor added.
            Boolean constructed = false;
            try
            {
                _mboxFileOpened = false;
                _mboxFilePath   = folderDiskPath;
                // A missing file is not an error: the folder stays a plain asset folder and
                // QueryAsset returns null. File.Exists is also false for a directory path, which
                // AppleMailArchiveAssetFolder relies on.
                if ( !System.IO.File.Exists(folderDiskPath) )
                {
                    constructed = true;
                    return;
                }

                _folderType     = AssetFolderType.kAssetFolderTypeEmail;
                constructed     = true;
            }
            finally
            {
                if ( !constructed )
                    base.Dispose(true);
            }
        }

        //============================================================
        public override long QueryTotalAssetUnits()
        {
            // Units are bytes: the whole file length, or 0 when the file is missing, matching the
            // byte-length unit sizes of returned messages.
            long size = 0;
            if ( System.IO.File.Exists(_mboxFilePath) )
                size = new FileInfo(_mboxFilePath).Length;
            return size;
        }

        //============================================================
        // Note: returns null when no more are found; each message runs from its "From " line up to
        // the next line that starts with "From ", and its size is its length in bytes.
        public override unsafe IAssetQueryResult QueryAsset()
        {
            if ( !_mboxFileOpened )
            {
                // When the file is missing nothing is opened and the flag stays false, so each
                // later call checks again.
                if ( !System.IO.File.Exists(_mboxFilePath) )
                    return null;
                _mboxFileStreamP    = std.NativeFileStream.Open(_mboxFilePath);
                _mboxFileOpened     = true;
            }

            MemoryStream message = new MemoryStream();
            // Start of the line just read, kept so the stream can be moved back to it.
            long    lineStart   = _mboxFileStreamP->Position;
            byte[]  line;
            while ( (line = _mboxFileStreamP->ReadLine()) != null )
            {
                // The first line is always taken, whatever it holds, and a later line starting
                // with From and a space ends the message. For the lines From a, Subject: x, a
                // blank line and From b, the first call returns the first three lines and leaves
                // the stream at From b for the next call.
                if ( message.Length > 0 && line.AsSpan().StartsWith("From "u8) )
                {
                    _mboxFileStreamP->Seek(lineStart); // the next message starts here
                    break;
                }
                message.Write(line);
                lineStart = _mboxFileStreamP->Position;
            }

            // Once the file is exhausted, every call returns null until ResetQuery closes the
            // file.
            if ( message.Length == 0 )
                return null;
            // The result owns the new asset, and its unit size is the number of bytes collected.
            return new AssetQueryResult(new MBOXEmailAsset(message.ToArray()), message.Length);
        }

        //============================================================
        public override void ResetQuery()
        {
            DisposeMembers(); // the next QueryAsset opens the file again
        }

        //C4:dtor
        private unsafe void DisposeMembers()
        {
            // A second call finds the flag false and closes nothing.
            if ( _mboxFileOpened )
                std.NativeFileStream.Close(_mboxFileStreamP);
            _mboxFileStreamP    = null;
            _mboxFileOpened     = false;
        }

        //============================================================
        // force any parsing/enumeration during Store open so that Folders are populated with asset count
        //C4
        public override void PrepareContent()
        {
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
                    // Closes the mailbox file before the base unlinks the folder from its tree.
                    DisposeMembers();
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
    class AppleMailArchiveAssetFolder: MBOXAssetFolder
    {
        //============================================================
        public AppleMailArchiveAssetFolder(string folderDiskPath, string folderNameOverride, IAssetStore ownerStore, AssetFolderBase parentFolder):
            base(folderDiskPath, folderNameOverride, ownerStore, parentFolder)
        {
            Boolean constructed = false;
            try
            {
                // The base constructor was given the .mbox directory itself, which File.Exists
                // treats as missing, so it left the type as plain assets. The messages are in the
                // file named mbox inside that directory: for C:\A\Inbox.mbox the file read is
                // C:\A\Inbox.mbox\mbox, and the folder is named Inbox.
                string mboxFilePath = folderDiskPath + Path.DirectorySeparatorChar + "mbox";
                _mboxFilePath       = mboxFilePath;
                // Without this file, as with the plain directories PopulateMailFolders also
                // creates, the folder stays a plain asset folder.
                if ( !System.IO.File.Exists(mboxFilePath) )
                {
                    constructed = true;
                    return;
                }

                _folderType     = AssetFolderType.kAssetFolderTypeEmail;
                constructed     = true;
            }
            finally
            {
                if ( !constructed )
                    base.Dispose(true);
            }
        }
    }

    //*********************************************************
    partial class PSTMAPIAssetFolder: AssetFolderBase
    {
        /// <summary>
        /// Pointers supplied by the caller; this class stores them but does not release them.
        /// </summary>
        protected unsafe IMAPIFolder*   _mapiFolderP;
        protected unsafe IMAPISession*  _mapiSessionP;

        //============================================================
        public unsafe PSTMAPIAssetFolder(
            IMAPISession* mapiSession,
            IMAPIFolder*  mapiFolder,
            string              folderName,
            AssetFolderType  folderType,
            IAssetStore         ownerStore,
            AssetFolderBase parentFolder):
            base(0, folderName, null, ownerStore, parentFolder)
        {
            {
                Boolean constructed = false;
                try
                {
                    // Unlike in the mailbox folders, the folder type comes from the caller.
                    _folderType     = folderType;
                    _mapiFolderP    = mapiFolder;
                    _mapiSessionP   = mapiSession;
                    constructed     = true;
                }
                finally
                {
                    if ( !constructed )
                        base.Dispose(true);
                }
            }
        }

        //C4:dtor
        private unsafe void DisposeMembers()
        {
            // dropped without a release: this class took no reference on them
            _mapiFolderP    = null;
            _mapiSessionP   = null;
        }

        //============================================================
        public override long QueryTotalAssetUnits()
        {
            return _contentCount;
        }

        //============================================================
        public override IAssetQueryResult QueryAsset()
        {
            return null;
        }

        //============================================================
        public override void ResetQuery()
        {
        }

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
            if ( finalizing )
            {
                try
                {
                    // Clears the MAPI pointers before the base unlinks the folder.
                    DisposeMembers();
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

    //*********************************************************
    class PSTMAPIAssetFolderMutable: PSTMAPIAssetFolder
    {
        //============================================================
        public unsafe PSTMAPIAssetFolderMutable(
            IMAPISession* mapiSession,
            IMAPIFolder* mapiFolder,
            string folderName,
            AssetFolderType folderType,
            IAssetStore ownerStore,
            AssetFolderBase parentFolder):
            base(mapiSession, mapiFolder, folderName, folderType, ownerStore, parentFolder)
            {}


        //C4:dtor
        private void DisposeMembers()
        { }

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
