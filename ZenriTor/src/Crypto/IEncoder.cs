/*
 * Declares a byte encoder that encodes or decodes a byte range, or decodes a string, writing the
 * output to a stream.
 */
using System.IO;

namespace ZenriTor.Crypto
{
    /**
     * Generic byte encoder interface.
     */
    public interface IEncoder
    {
        int Encode(byte[] data, int off, int length, Stream outStream);

        int Decode(byte[] data, int off, int length, Stream outStream);

        int DecodeString(string data, Stream outStream);
    }
}
