using System;
using System.Collections.Generic;
using System.IO;

namespace ZenriTor.Mashup.ViewModel
{
    /// <summary>
    /// Binary forms of the view models and of the values they hold, shared by every Write/Read
    /// pair; each Read... reads exactly what its Write... wrote.
    /// </summary>
    public static class BinarySerializerExtensions
    {
        public static void Write<T>(this BinaryWriter writer, T value) where T : IBinarySerializable
        {
            value.Write(writer);
        }

        public static T ReadGeneric<T>(this BinaryReader reader) where T : IBinarySerializable, new()
        {
            T value = new T();
            value.Read(reader);
            return value;
        }

        /// <summary>
        /// Writes null as an empty string, so ReadString reads it back as empty.
        /// </summary>
        public static void WriteString(this BinaryWriter writer, string value)
        {
            writer.Write(value ?? string.Empty);
        }

        public static void Write(this BinaryWriter writer, DateTime value)
        {
            writer.Write(value.ToBinary());
        }

        public static DateTime ReadDateTime(this BinaryReader reader)
        {
            return DateTime.FromBinary(reader.ReadInt64());
        }

        /// <summary>
        /// A flag for a list present, then the count and the strings; ReadList gives null back for
        /// a list written as null.
        /// </summary>
        public static void WriteList(this BinaryWriter writer, List<string> list)
        {
            writer.Write(list != null);
            if (list != null)
            {
                writer.Write(list.Count);
                foreach (string value in list)
                {
                    writer.WriteString(value);
                }
            }
        }

        public static List<string> ReadList(this BinaryReader reader)
        {
            if (!reader.ReadBoolean())
            {
                return null;
            }

            int count = reader.ReadInt32();
            List<string> list = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(reader.ReadString());
            }
            return list;
        }
    }
}
