// Stand-in for Chilkat's CkEmail, which no registry here serves. Not the real library: it only holds
// one message's bytes in unmanaged memory, made from bytes, giving them back, and freed.
using System;
using System.Runtime.InteropServices;

//************************************************
public unsafe struct CkEmail
{
    private byte*   _mime;
    private Int32   _length;

    public static CkEmail* Create(ReadOnlySpan<byte> mime)
    {
        CkEmail* email  = (CkEmail*)NativeMemory.Alloc((nuint)sizeof(CkEmail));
        email->_mime    = (byte*)NativeMemory.Alloc((nuint)mime.Length);
        email->_length  = mime.Length;
        mime.CopyTo(new Span<byte>(email->_mime, mime.Length));
        return email;
    }

    public ReadOnlySpan<byte> Mime { get { return new ReadOnlySpan<byte>(_mime, _length); } }

    public static void Free(CkEmail* email)
    {
        NativeMemory.Free(email->_mime);
        NativeMemory.Free(email);
    }
}
