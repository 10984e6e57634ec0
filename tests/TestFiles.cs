/*
 * Shared test helpers: a caller that records labels and cancels from a flag, new temporary
 * directories, file writing, and Convert. Convert runs one conversion through a fresh native
 * buffer, reads the buffer as ASCII, and frees it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MIMEEngineIF;

namespace CalviNix.Tests
{
    // Builds the folders the tests read in a temporary directory, and runs a conversion.
    static class TestFiles
    {
        // the caller's part: records the progress labels and cancels when told to
        public class Caller : IProgressPresenter, ICancelable, ILogger
        {
            public List<String> Labels = new List<String>();
            public Boolean Canceled;
            /// <summary>
            /// Reading returns the last label recorded, or null before any.
            /// </summary>
            public String CurrentProgressLabel { get { return Labels.LastOrDefault(); } set { Labels.Add(value); } }
            public Boolean Cancel() { return Canceled; }
        }

        public static String NewDirectory()
        {
            // Each call makes a new unique directory, so tests do not share files.
            return Directory.CreateTempSubdirectory("calvinix").FullName;
        }

        public static String Write(String dir, String relativePath, String text)
        {
            String path = Path.Combine(dir, relativePath);
            // Creates the parent directories, so nested paths such as "a/b/c" can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static unsafe String Convert(IAsset asset, Boolean toMBOX, out Boolean rs)
        {
            std.NativeStreamBuffer* stream = std.NativeStreamBuffer.Create();
            rs = toMBOX ? asset.ConvertToMBOX(stream) : asset.ConvertToEML(stream);
            // The bytes are read out before the buffer is freed; a failed conversion writes
            // nothing and so gives "".
            String text = Encoding.ASCII.GetString(stream->ToArray());
            std.NativeStreamBuffer.Free(stream);
            return text;
        }
    }
}
