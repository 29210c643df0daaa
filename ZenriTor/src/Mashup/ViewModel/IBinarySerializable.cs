/*
 * Contract for types that write themselves to, and read themselves back from, binary streams.
 */
using System.IO;


namespace ZenriTor.Mashup.ViewModel
{
    public interface IBinarySerializable
    {
        void Write(BinaryWriter writer);
        void Read(BinaryReader reader);
    }
}
