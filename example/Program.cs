/*
 * Exports mail to disk from the command line. With two arguments it opens an archive store, walks
 * its folder tree, and writes each email folder's messages as numbered .eml files plus one .mbox
 * file. With "--mail" first, it treats the path as a single mailbox folder and exports every
 * folder in that tree. ConsoleCaller is passed to OpenStore three times, as the progress
 * presenter, the cancel source and the logger. For each message, ExportMessages drains the
 * folder's query and converts it twice: into a fresh native buffer for EML, and into one shared
 * buffer for mbox.
 */
using System;
using System.IO;
using MIMEEngineIF;

namespace CalviNix
{
    //************************************************
    // The caller's part: shows progress on standard error and cancels on Ctrl+C.
    class ConsoleCaller : IProgressPresenter, ICancelable, ILogger
    {
        /// <summary>
        /// Set only by the Ctrl+C handler and read by Cancel(); once true it stays true.
        /// </summary>
        private Boolean _canceled;

        public ConsoleCaller()
        {
            // Setting e.Cancel keeps the process alive, so the store can see the request through
            // Cancel() and return instead of being killed.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; _canceled = true; };
        }

        public String CurrentProgressLabel
        {
            // Labels are only written to standard error, so reading one always gives null.
            get { return null; }
            set { Console.Error.WriteLine(value); }
        }

        public Boolean Cancel()
        { return _canceled; }
    }

    //************************************************
    static class Program
    {
        //============================================================
        // prints a folder's line, writes the messages of an email folder, then goes down the tree
        static void ExportTree(IAssetFolder folder, String outDir, Boolean exportAll)
        {
            // Tab-separated columns: full path, folder type, content count, total asset units.
            Console.WriteLine(String.Join("\t", folder.FullFolderPath, folder.FolderType, folder.ContentCount, folder.QueryTotalAssetUnits()));
            // In archive mode only email folders are exported; mailbox mode passes exportAll as
            // true, so every folder in the tree is exported.
            if ( exportAll || folder.FolderType == AssetFolderType.kAssetFolderTypeEmail )
                ExportMessages(folder, outDir);
            foreach ( IAssetFolder subFolder in folder.GetSubFolders() )
                ExportTree(subFolder, outDir, exportAll);
        }

        //============================================================
        static unsafe void ExportMessages(IAssetFolder folder, String outDir)
        {
            // Each folder's .eml files go into a directory under outDir named after FolderName
            // alone.
            String emlDir = Path.Combine(outDir, folder.FolderName);
            Directory.CreateDirectory(emlDir);
            std.NativeStreamBuffer* mboxStream = std.NativeStreamBuffer.Create();
            Int32 n = 0;
            IAssetQueryResult rs;
            // QueryAsset hands out one message at a time until it returns null; ResetQuery is not
            // called first.
            while ( (rs = folder.QueryAsset()) != null )
            {
                using ( rs )
                {
                    std.NativeStreamBuffer* emlStream = std.NativeStreamBuffer.Create();
                    // n grows only on a successful EML conversion, so the files are numbered
                    // 1.eml, 2.eml and so on without gaps.
                    if ( rs.Asset.ConvertToEML(emlStream) )
                        File.WriteAllBytes(Path.Combine(emlDir, ++n + ".eml"), emlStream->ToArray());
                    // The EML buffer is freed each round, while mboxStream keeps collecting across
                    // the whole loop.
                    std.NativeStreamBuffer.Free(emlStream);
                    // The mbox append runs even when the EML conversion failed, and its result is
                    // ignored.
                    rs.Asset.ConvertToMBOX(mboxStream);
                }
            }
            // A folder with no messages still gets a .mbox file, which is empty.
            File.WriteAllBytes(Path.Combine(outDir, folder.FolderName + ".mbox"), mboxStream->ToArray());
            std.NativeStreamBuffer.Free(mboxStream);
        }

        //============================================================
        static Int32 Main(String[] args)
        {
            Boolean mailbox = args.Length > 0 && args[0] == "--mail";
            // "--mail" counts only as the first argument and then needs three arguments in all;
            // otherwise exactly two are needed.
            if ( args.Length != (mailbox ? 3 : 2) )
            {
                Console.Error.WriteLine("usage: Example ARCHIVE OUT | Example --mail MAILBOX OUT");
                return 1;
            }
            String diskPath = args[mailbox ? 1 : 0];
            String outDir   = args[mailbox ? 2 : 1];
            Directory.CreateDirectory(outDir);

            ConsoleCaller caller = new ConsoleCaller();
            // The store name "Mail" becomes the prefix of every FullFolderPath, as "Mail-"
            // followed by the disk path.
            using ( AppleMailArchiveStore store = new AppleMailArchiveStore(diskPath, "Mail") )
            {
                if ( mailbox )
                {
                    using ( AppleMailAssetFolderV2 folder = new AppleMailAssetFolderV2(0, null, diskPath, store, null) )
                    {
                        // The folder is built by hand rather than through OpenStore, so
                        // PrepareContent has to fill it before ExportTree reads ContentCount and
                        // queries it.
                        folder.PrepareContent();
                        ExportTree(folder, outDir, true);
                    }
                }
                else
                {
                    // The result is checked only after the export, so a canceled open still
                    // exports whatever tree the store built, and the program then exits with 1.
                    OperationResultCode code = store.OpenStore(caller, caller, false, caller);
                    ExportTree(store.GetStoreRootFolder(), outDir, false);
                    if ( code == OperationResultCode.Canceled )
                        return 1;
                }
            }
            return 0;
        }
    }
}
