// Stand-in for the fNbt library, which no package registry serves: only the members the launcher
// calls. It reads and writes uncompressed NBT files (such as servers.dat) with every tag type;
// tags the launcher does not edit are kept as their raw payload so that they are written back as
// they were.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace fNbt
{
    public enum NbtCompression
    {
        /// <summary>
        /// Only the uncompressed option exists in this stub; the fNbt library also offers
        /// AutoDetect, GZip and ZLib.
        /// </summary>
        None
    }

    public abstract class NbtTag
    {
        internal const byte End = 0, ByteArray = 7, String = 8, List = 9, Compound = 10, IntArray = 11, LongArray = 12;

        public string Name { get; set; }

        internal abstract byte TagType { get; }

        public virtual string StringValue
        {
            get { throw new InvalidCastException(GetType().Name + " has no string value"); }
        }

        internal abstract void WritePayload(NbtWriter writer);

        internal static NbtTag ReadPayload(NbtReader reader, byte type, string name)
        {
            switch (type)
            {
                case String:
                    return new NbtString(name, reader.ReadString());
                case List:
                    var list = new NbtList(name);
                    byte itemType = reader.ReadByte();
                    int count = reader.ReadInt();
                    for (int i = 0; i < count; i++)
                        list.Add(ReadPayload(reader, itemType, null));
                    return list;
                case Compound:
                    var compound = new NbtCompound(name);
                    for (byte t = reader.ReadByte(); t != End; t = reader.ReadByte())
                        compound.Add(ReadPayload(reader, t, reader.ReadString()));
                    return compound;
                default:
                    return new NbtRaw(name, type, reader.ReadRaw(type));
            }
        }
    }

    public class NbtString : NbtTag
    {
        public string Value { get; set; }

        public NbtString(string tagName, string value)
        {
            Name = tagName;
            Value = value;
        }

        internal override byte TagType { get { return String; } }

        public override string StringValue { get { return Value; } }

        internal override void WritePayload(NbtWriter writer)
        {
            writer.WriteString(Value);
        }
    }

    public class NbtList : NbtTag, IEnumerable<NbtTag>
    {
        private readonly List<NbtTag> tags = new List<NbtTag>();

        public NbtList(string tagName)
        {
            Name = tagName;
        }

        internal override byte TagType { get { return List; } }

        /// <summary>
        /// Adds any tag without checks in this stub, unlike fNbt, which throws for a named tag or
        /// for one whose type differs from the list's items.
        /// </summary>
        public void Add(NbtTag tag)
        {
            tags.Add(tag);
        }

        public IEnumerator<NbtTag> GetEnumerator()
        {
            return tags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void WritePayload(NbtWriter writer)
        {
            writer.WriteByte(tags.Count == 0 ? End : tags[0].TagType);
            writer.WriteInt(tags.Count);
            foreach (var tag in tags)
                tag.WritePayload(writer);
        }
    }

    public class NbtCompound : NbtTag
    {
        private readonly List<NbtTag> tags = new List<NbtTag>();

        public NbtCompound() : this(null)
        {
        }

        public NbtCompound(string tagName)
        {
            Name = tagName;
        }

        internal override byte TagType { get { return Compound; } }

        /// <summary>
        /// Null when no tag has that name. Setting replaces the tag of that name, or adds it.
        /// </summary>
        public NbtTag this[string tagName]
        {
            get { return tags.FirstOrDefault(t => t.Name == tagName); }
            // Renames the given tag to the key, then replaces or adds it; fNbt instead throws when
            // the tag's name differs from the key or the tag already has a parent.
            set
            {
                value.Name = tagName;
                int index = tags.FindIndex(t => t.Name == tagName);
                if (index < 0)
                    tags.Add(value);
                else
                    tags[index] = value;
            }
        }

        public void Add(NbtTag tag)
        {
            if (this[tag.Name] != null)
                throw new ArgumentException("A tag named " + tag.Name + " already exists");
            tags.Add(tag);
        }

        internal override void WritePayload(NbtWriter writer)
        {
            foreach (var tag in tags)
            {
                writer.WriteByte(tag.TagType);
                writer.WriteString(tag.Name);
                tag.WritePayload(writer);
            }
            writer.WriteByte(End);
        }
    }

    /// <summary>
    /// Any numeric or array tag, kept as the bytes of its payload.
    /// </summary>
    internal class NbtRaw : NbtTag
    {
        private readonly byte type;
        private readonly byte[] payload;

        public NbtRaw(string tagName, byte type, byte[] payload)
        {
            Name = tagName;
            this.type = type;
            this.payload = payload;
        }

        internal override byte TagType { get { return type; } }

        internal override void WritePayload(NbtWriter writer)
        {
            writer.WriteBytes(payload);
        }
    }

    public class NbtFile
    {
        public NbtCompound RootTag { get; private set; }

        public NbtFile()
        {
            RootTag = new NbtCompound("");
        }

        /// <summary>
        /// Reads only uncompressed data in this stub, unlike fNbt, whose one-argument load detects
        /// GZip or ZLib compression first.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            using (var reader = new NbtReader(File.OpenRead(fileName)))
            {
                if (reader.ReadByte() != NbtTag.Compound)
                    throw new InvalidDataException("The file does not start with a compound tag");
                RootTag = (NbtCompound)NbtTag.ReadPayload(reader, NbtTag.Compound, reader.ReadString());
            }
        }

        /// <summary>
        /// The compression argument is ignored here and the file is always written uncompressed,
        /// while fNbt compresses as the argument asks.
        /// </summary>
        public void SaveToFile(string fileName, NbtCompression compression)
        {
            using (var writer = new NbtWriter(File.Create(fileName)))
            {
                writer.WriteByte(NbtTag.Compound);
                writer.WriteString(RootTag.Name ?? "");
                RootTag.WritePayload(writer);
            }
        }
    }

    /// <summary>
    /// Big-endian reads, as NBT stores its numbers.
    /// </summary>
    internal class NbtReader : IDisposable
    {
        private readonly Stream stream;

        public NbtReader(Stream stream)
        {
            this.stream = stream;
        }

        public byte ReadByte()
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return (byte)b;
        }

        public byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(bytes, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return bytes;
        }

        public int ReadInt()
        {
            return ToInt(ReadBytes(4));
        }

        private static int ToInt(byte[] b)
        {
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        public string ReadString()
        {
            var b = ReadBytes(2);
            return Encoding.UTF8.GetString(ReadBytes((b[0] << 8) | b[1]));
        }

        /// <summary>
        /// The payload of a numeric or array tag: numbers have a fixed size, arrays a count first.
        /// </summary>
        public byte[] ReadRaw(byte type)
        {
            switch (type)
            {
                case 1: return ReadBytes(1);
                case 2: return ReadBytes(2);
                case 3: case 5: return ReadBytes(4);
                case 4: case 6: return ReadBytes(8);
                case NbtTag.ByteArray:
                case NbtTag.IntArray:
                case NbtTag.LongArray:
                    var countBytes = ReadBytes(4);
                    int count = ToInt(countBytes);
                    int size = type == NbtTag.ByteArray ? 1 : type == NbtTag.IntArray ? 4 : 8;
                    return countBytes.Concat(ReadBytes(count * size)).ToArray();
                default:
                    throw new InvalidDataException("Unknown tag type " + type);
            }
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }

    internal class NbtWriter : IDisposable
    {
        private readonly Stream stream;

        public NbtWriter(Stream stream)
        {
            this.stream = stream;
        }

        public void WriteByte(byte value)
        {
            stream.WriteByte(value);
        }

        public void WriteBytes(byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        public void WriteInt(int value)
        {
            WriteBytes(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        public void WriteString(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            WriteBytes(new[] { (byte)(bytes.Length >> 8), (byte)bytes.Length });
            WriteBytes(bytes);
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
