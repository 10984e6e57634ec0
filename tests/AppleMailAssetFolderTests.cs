/*
 * Tests the folder that collects .emlx files and the asset that converts one. WriteEmlx writes a
 * correct length line ahead of the message and a property list after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MIMEEngineIF;
using Xunit;

namespace CalviNix.Tests
{
    public class AppleMailAssetFolderTests
    {
        static String WriteEmlx(String dir, String relativePath, String message)
        {
            // The length is the message's ASCII byte count, matching what ReadMessage expects.
            return TestFiles.Write(dir, relativePath, Encoding.ASCII.GetByteCount(message) + "\n" + message + "<?xml version=\"1.0\"?>\n<plist/>\n");
        }

        [Fact]
        public void QueryAssetGivesEachEmlxOnce()
        {
            String dir = TestFiles.NewDirectory();
            WriteEmlx(dir, "UUID/Data/Messages/1.emlx", "Subject: a\n\na\n");
            WriteEmlx(dir, "UUID/Data/1/Messages/2.emlx", "Subject: b\n\nb\n");
            // A "._" file and a file outside a Messages directory must both be skipped, so only
            // 1.emlx and 2.emlx count.
            WriteEmlx(dir, "UUID/Data/Messages/._3.emlx", "Subject: junk\n\njunk\n");
            WriteEmlx(dir, "UUID/Data/Attachments/4.emlx", "Subject: outside\n\nx\n");
            using AppleMailArchiveStore store = new AppleMailArchiveStore(dir, "Mail");
            using AppleMailAssetFolderV2 folder = new AppleMailAssetFolderV2(-1, null, dir, store, null);

            folder.PrepareContent();
            // A second PrepareContent leaves the count at 2 rather than doubling it.
            folder.PrepareContent();
            Assert.Equal(2, folder.ContentCount);

            using ( IAssetQueryResult first = folder.QueryAsset() )
                Assert.Equal(1, first.AssetUnitSize);
            // Starts over so the loop sees both messages; the third query gives null, which sorts
            // first, because the order is not fixed.
            folder.ResetQuery();
            String[] messages = new String[3];
            for ( Int32 i = 0; i < 3; i++ )
            {
                using IAssetQueryResult rs = folder.QueryAsset();
                messages[i] = rs == null ? null : TestFiles.Convert(rs.Asset, false, out _);
            }
            Assert.Equal(new[] { null, "Subject: a\n\na\n", "Subject: b\n\nb\n" }, messages.Order());
        }

        [Fact]
        public void EmlxConvertsToEMLAndMBOX()
        {
            String dir = TestFiles.NewDirectory();
            // A "From " line and no final newline check the quoting and the added line end.
            String path = WriteEmlx(dir, "1.emlx", "Subject: a\n\nFrom here\nno line end");
            File.SetLastWriteTime(path, new DateTime(2024, 3, 5, 7, 8, 9));
            using EMLEmailAsset asset = new EMLEmailAsset(path);

            Assert.Equal("Subject: a\n\nFrom here\nno line end", TestFiles.Convert(asset, false, out Boolean emlRs));
            Assert.True(emlRs);
            // The day is padded to two columns, the "From " line is quoted, and a newline is
            // added.
            Assert.Equal("From - Tue Mar  5 07:08:09 2024\nSubject: a\n\n>From here\nno line end\n", TestFiles.Convert(asset, true, out Boolean mboxRs));
            Assert.True(mboxRs);

            using EMLEmailAsset bad = new EMLEmailAsset(TestFiles.Write(dir, "2.emlx", "length\nSubject: a\n\n"));
            Assert.Equal("", TestFiles.Convert(bad, false, out emlRs));
            Assert.False(emlRs);
            Assert.Equal("", TestFiles.Convert(bad, true, out mboxRs));
            Assert.False(mboxRs);
        }
    }
}
