// Stand-in for the C++ standard library's streams, under the names the converted code gives them.
// Not the real library: it holds only what CalviNix calls, a byte buffer that converted messages are
// written into and a file read a line at a time.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace std
{
    //************************************************
    // Appends bytes in unmanaged memory; its owner takes them out with ToArray and frees it.
    public unsafe struct NativeStreamBuffer
    {
        private byte*   _bytes;
        private Int32   _length;
        private Int32   _capacity;

        public static NativeStreamBuffer* Create()
        {
            return (NativeStreamBuffer*)NativeMemory.AllocZeroed((nuint)sizeof(NativeStreamBuffer));
        }

        public void Write(ReadOnlySpan<byte> bytes)
        {
            if ( _length + bytes.Length > _capacity )
            {
                _capacity   = Math.Max(_capacity * 2, _length + bytes.Length);
                _bytes      = (byte*)NativeMemory.Realloc(_bytes, (nuint)_capacity);
            }
            bytes.CopyTo(new Span<byte>(_bytes + _length, bytes.Length));
            _length += bytes.Length;
        }

        public byte[] ToArray()
        {
            return new ReadOnlySpan<byte>(_bytes, _length).ToArray();
        }

        public static void Free(NativeStreamBuffer* buffer)
        {
            NativeMemory.Free(buffer->_bytes);
            NativeMemory.Free(buffer);
        }
    }

    //************************************************
    // A file opened for reading, a line at a time; it can go back to an earlier position.
    public unsafe struct NativeFileStream
    {
        private GCHandle _fileStream;

        public static NativeFileStream* Open(String path)
        {
            NativeFileStream* stream = (NativeFileStream*)NativeMemory.AllocZeroed((nuint)sizeof(NativeFileStream));
            stream->_fileStream = GCHandle.Alloc(File.OpenRead(path));
            return stream;
        }

        private FileStream FileStream { get { return (FileStream)_fileStream.Target; } }

        public long Position { get { return FileStream.Position; } }

        public void Seek(long position)
        {
            FileStream.Position = position;
        }

        // Returns the line's bytes, its line end included; null at the end of the file.
        public byte[] ReadLine()
        {
            MemoryStream line = new MemoryStream();
            Int32 b;
            while ( (b = FileStream.ReadByte()) >= 0 )
            {
                line.WriteByte((byte)b);
                if ( b == '\n' )
                    break;
            }
            return line.Length == 0 ? null : line.ToArray();
        }

        public static void Close(NativeFileStream* stream)
        {
            stream->FileStream.Dispose();
            stream->_fileStream.Free();
            NativeMemory.Free(stream);
        }
    }
}
