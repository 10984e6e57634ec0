/*
 * Tests that opening an archive turns ".mbox" directories into a folder tree, and that deleting or
 * disposing folders detaches them. NewArchive lays out a fixed set of directories in a new
 * temporary directory. Child finds a subfolder by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MIMEEngineIF;
using Xunit;

namespace CalviNix.Tests
{
    public class AppleMailArchiveStoreTests
    {
        // Inbox.mbox and Work.mbox hold an mbox file, Empty.mbox none; Work holds Work.mbox's nested mailbox,
        // the ordinary folder Plain holds one deeper down.
        static String NewArchive()
        {
            String dir = TestFiles.NewDirectory();
            // Each mailbox is a directory ending in ".mbox" that holds a file named "mbox" with
            // one message.
            TestFiles.Write(dir, "Inbox.mbox/mbox", "From a@b Mon Jan  1 10:00:00 2024\n\nhi\n");
            TestFiles.Write(dir, "Work.mbox/mbox", "From a@b Mon Jan  1 10:00:00 2024\n\nwork\n");
            TestFiles.Write(dir, "Work/Projects.mbox/mbox", "From a@b Mon Jan  1 10:00:00 2024\n\nproj\n");
            // A mailbox directory without its mbox file.
            Directory.CreateDirectory(Path.Combine(dir, "Empty.mbox"));
            TestFiles.Write(dir, "Plain/Sub/Deep.mbox/mbox", "From a@b Mon Jan  1 10:00:00 2024\n\ndeep\n");
            return dir;
        }

        static IAssetFolder Child(IAssetFolder folder, String name)
        {
            // Single throws unless exactly one subfolder has the name.
            return folder.GetSubFolders().Single(f => f.FolderName == name);
        }

        [Fact]
        public void OpenStoreBuildsTheMailboxTree()
        {
            String dir = NewArchive();
            TestFiles.Caller caller = new TestFiles.Caller();
            using AppleMailArchiveStore store = new AppleMailArchiveStore(dir, "Mail");

            Assert.Equal(OperationResultCode.Completed, store.OpenStore(caller, caller, false, caller));
            IAssetFolder root = store.GetStoreRootFolder();
            // The root's path is the store name, "-", then the disk path; child paths are joined
            // with a backslash on every platform.
            Assert.Equal("Mail-" + dir, root.FullFolderPath);
            // The ".mbox" suffix is dropped from names; the order is not fixed, so the names are
            // sorted before comparing.
            Assert.Equal(new[] { "Empty", "Inbox", "Plain", "Work" }, root.GetSubFolders().Select(f => f.FolderName).OrderBy(n => n));

            Assert.Equal(AssetFolderType.kAssetFolderTypeEmail, Child(root, "Inbox").FolderType);
            Assert.Equal("Mail-" + dir + @"\Inbox", Child(root, "Inbox").FullFolderPath);
            // Empty.mbox has no mbox file, so it counts as an Assets folder.
            Assert.Equal(AssetFolderType.kAssetFolderTypeAssets, Child(root, "Empty").FolderType);
            Assert.Equal(AssetFolderType.kAssetFolderTypeAssets, Child(root, "Plain").FolderType);

            IAssetFolder work     = Child(root, "Work");
            IAssetFolder projects = Child(work, "Projects");
            // The ordinary directory Work and the mailbox Work.mbox become one Email folder named
            // Work, which holds Projects.
            Assert.Equal(AssetFolderType.kAssetFolderTypeEmail, work.FolderType);
            Assert.Equal(AssetFolderType.kAssetFolderTypeEmail, projects.FolderType);
            Assert.Equal("Mail-" + dir + @"\Work\Projects", projects.FullFolderPath);
            Assert.Same(work, projects.ParentFolder);
            // A mailbox is found three levels down, below ordinary folders.
            Assert.Equal(AssetFolderType.kAssetFolderTypeEmail, Child(Child(Child(root, "Plain"), "Sub"), "Deep").FolderType);
            // One label for the root and for each ordinary directory scanned; the .mbox
            // directories add none.
            Assert.Equal(new[] { dir, Path.Combine(dir, "Plain"), Path.Combine(dir, "Plain", "Sub"), Path.Combine(dir, "Work") }, caller.Labels.Order());

            // With cancellation already on, OpenStore returns Canceled and the root has no
            // subfolders.
            caller.Canceled = true;
            using AppleMailArchiveStore canceled = new AppleMailArchiveStore(dir, "Mail");
            Assert.Equal(OperationResultCode.Canceled, canceled.OpenStore(caller, caller, false, caller));
            Assert.Empty(canceled.GetStoreRootFolder().GetSubFolders());
        }

        [Fact]
        public void EditingAndReleasingTheTree()
        {
            String dir = NewArchive();
            TestFiles.Caller caller = new TestFiles.Caller();
            // Not in a using statement, because the test disposes it by hand further down.
            AppleMailArchiveStore store = new AppleMailArchiveStore(dir, "Mail");
            using AppleMailArchiveStore other = new AppleMailArchiveStore(dir, "Mail");
            store.OpenStore(caller, caller, false, caller);
            other.OpenStore(caller, caller, false, caller);
            AssetFolderBase root = (AssetFolderBase)store.GetStoreRootFolder();

            // Adding another store's Inbox returns false, and the count stays at four.
            Assert.False(root.AddAssetFolder((AssetFolderBase)Child(other.GetStoreRootFolder(), "Inbox")));
            Assert.Equal(4, root.GetSubFolders().Count);

            IAssetFolderMutable inbox = (IAssetFolderMutable)Child(root, "Inbox");
            Assert.True(root.DeleteAssetFolder(inbox));
            // Deleting the same folder twice returns false the second time.
            Assert.False(root.DeleteAssetFolder(inbox));
            Assert.DoesNotContain(inbox, root.GetSubFolders());

            IAssetFolder work = Child(root, "Work");
            IAssetFolder projects = Child(work, "Projects");
            // Disposing a folder removes it from its parent, and its subfolders lose their path.
            work.Dispose();
            Assert.DoesNotContain(work, root.GetSubFolders());
            Assert.Null(projects.FullFolderPath);

            IAssetFolder empty = Child(root, "Empty");
            // Disposing the store clears the root and the paths of all its folders.
            store.Dispose();
            Assert.Null(store.GetStoreRootFolder());
            Assert.Null(root.FullFolderPath);
            Assert.Null(empty.FullFolderPath);
        }
    }
}
