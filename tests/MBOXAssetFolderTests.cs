/*
 * Tests the mailbox folder that splits an mbox file into messages: query order, sizes, starting
 * over, a mailbox with no file, and both conversions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MIMEEngineIF;
using Xunit;

namespace CalviNix.Tests
{
    public class MBOXAssetFolderTests
    {
        /// <summary>
        /// "Fromage" is not a separator, and "&gt;From" is already quoted, so both stay inside the
        /// first message along with the trailing blank line.
        /// </summary>
        const String First  = "From a@b Mon Jan  1 10:00:00 2024\nSubject: one\n\nFromage is no separator\n>From quoted\n\n";
        const String Second = "From c@d Tue Jan  2 10:00:00 2024\nSubject: two\n\nbye\n";

        // an archive of Inbox.mbox holding the two messages, and Empty.mbox with no mbox file
        static IAssetFolder OpenMailbox(String name)
        {
            String dir = TestFiles.NewDirectory();
            TestFiles.Write(dir, "Inbox.mbox/mbox", First + Second);
            Directory.CreateDirectory(Path.Combine(dir, "Empty.mbox"));
            AppleMailArchiveStore store = new AppleMailArchiveStore(dir, "Mail");
            TestFiles.Caller caller = new TestFiles.Caller();
            store.OpenStore(caller, caller, false, caller);
            return store.GetStoreRootFolder().GetSubFolders().Single(f => f.FolderName == name);
        }

        static String ReadMBOX(IAssetFolder folder, List<long> sizes)
        {
            using IAssetQueryResult rs = folder.QueryAsset();
            sizes.Add(rs.AssetUnitSize);
            return TestFiles.Convert(rs.Asset, true, out _);
        }

        [Fact]
        public void QueryAssetGivesEachMessageInOrder()
        {
            using IAssetFolder inbox = OpenMailbox("Inbox");
            List<long> sizes = new List<long>();

            Assert.Equal(First, ReadMBOX(inbox, sizes));
            Assert.Equal(Second, ReadMBOX(inbox, sizes));
            Assert.Null(inbox.QueryAsset());
            // Each size is the message's length including its From line, so the sizes add up to
            // the whole file.
            Assert.Equal(inbox.QueryTotalAssetUnits(), sizes.Sum());
            Assert.Equal((First + Second).Length, sizes.Sum());

            // After a reset, the first message comes back again.
            inbox.ResetQuery();
            Assert.Equal(First, ReadMBOX(inbox, sizes));

            using IAssetFolder empty = OpenMailbox("Empty");
            // A mailbox directory with no mbox file gives no messages.
            Assert.Null(empty.QueryAsset());
        }

        [Fact]
        public void MessageConvertsToMBOXAndEML()
        {
            using IAssetFolder inbox = OpenMailbox("Inbox");
            using IAssetQueryResult rs = inbox.QueryAsset();

            // MBOX conversion returns the stored text unchanged, From line and existing quoting
            // included.
            Assert.Equal(First, TestFiles.Convert(rs.Asset, true, out Boolean mboxRs));
            Assert.True(mboxRs);
            // EML conversion leaves out only the From line.
            Assert.Equal(First.Substring(First.IndexOf('\n') + 1), TestFiles.Convert(rs.Asset, false, out Boolean emlRs));
            Assert.True(emlRs);
        }
    }
}
