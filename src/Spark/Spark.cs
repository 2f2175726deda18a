/*
 * Serialize gets the type's cached description through GetTypeInfo, and WriteValue dispatches on
 * its Kind. Classes and structs go to WriteObject, which writes each member into a scratch buffer
 * first to learn its length. Deserialize walks the same descriptions through ReadValue and
 * ReadObject, creating objects by their parameterless constructor where one exists and calling
 * ICallbacks around every member. DescribeType builds each description once and keeps it in a
 * locked dictionary, so reflection runs only on a type's first use. No type names are written, so
 * writer and reader must agree on declared types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Binary serializer of the client and the server's shared classes. A class or struct is written
/// as its members marked with Member, each under its number and with its length, so a reader
/// skips by number the members its own type lacks and leaves the ones the stream lacks at the
/// constructor's values. Values are written as their declared type; only the root value of
/// Serialize is written as its runtime type. Reference values (strings, arrays, lists,
/// dictionaries, classes) start with a 4-byte count, -1 for null; a nullable value starts with a
/// 0/1 byte.
/// </summary>
public static class Spark
{
    /// <summary>
    /// Numbers a serialized field or property. The number is the member's key in the stream, so
    /// it must stay the same for as long as saved data or the other side uses it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class MemberAttribute : Attribute
    {
        /// <summary>
        /// Numbers are ushort, so 0 to 65535; AddMember rejects two members of one type sharing a
        /// number.
        /// </summary>
        public MemberAttribute(ushort id)
        {
            Id = id;
        }

        public ushort Id { get; private set; }
    }

    /// <summary>
    /// Implemented by a class that wants to be told while Deserialize fills it. BeforeSetValue and
    /// AfterSetValue are called for every member number read from the stream; validMemberId is
    /// false for a number the class has no member for, whose value is skipped.
    /// </summary>
    public interface ICallbacks
    {
        void BeforeDeserialize(object instance);
        void AfterDeserialize(object instance);
        /// <summary>
        /// BeforeSetValue comes before the value is read, and AfterSetValue comes after the stream
        /// has moved past it, also for numbers the type lacks.
        /// </summary>
        void BeforeSetValue(object instance, ushort memberId, bool validMemberId);
        void AfterSetValue(object instance, ushort memberId, bool validMemberId);
    }

    /// <summary>
    /// For a value type T the value is written as T itself, so an int? holding null becomes a
    /// single 0 byte. For a reference T, null becomes the count -1. Otherwise the runtime type is
    /// used, so a subclass's extra members are written, and Deserialize of the base type skips them
    /// by number.
    /// </summary>
    public static byte[] Serialize<T>(T value)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            BinaryWriter writer = new BinaryWriter(stream);
            if (typeof(T).IsValueType)
                WriteValue(writer, typeof(T), value);
            else if (value == null)
                writer.Write(NullCount);
            else
                WriteValue(writer, value.GetType(), value);
            // Flushes the writer so every byte has reached the stream before ToArray copies it.
            writer.Flush();
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Bytes left after the root value are ignored.
    /// </summary>
    public static T Deserialize<T>(byte[] data)
    {
        using (MemoryStream stream = new MemoryStream(data, false))
        {
            return (T)ReadValue(new BinaryReader(stream), typeof(T));
        }
    }

    #region Writing

    /// <summary>
    /// Marks null in every length or count prefix.
    /// </summary>
    private const int NullCount = -1;

    private static void WriteValue(BinaryWriter writer, Type type, object value)
    {
        SparkType info = GetTypeInfo(type);
        switch (info.kind)
        {
            case Kind.Boolean: writer.Write((bool)value); break;
            case Kind.Byte: writer.Write((byte)value); break;
            case Kind.SByte: writer.Write((sbyte)value); break;
            // A char is written as its 2-byte UTF-16 code unit, not through the writer's encoding,
            // and ReadValue reads it back as a UInt16.
            case Kind.Char: writer.Write((ushort)(char)value); break;
            case Kind.Int16: writer.Write((short)value); break;
            case Kind.UInt16: writer.Write((ushort)value); break;
            case Kind.Int32: writer.Write((int)value); break;
            case Kind.UInt32: writer.Write((uint)value); break;
            case Kind.Int64: writer.Write((long)value); break;
            case Kind.UInt64: writer.Write((ulong)value); break;
            case Kind.Single: writer.Write((float)value); break;
            case Kind.Double: writer.Write((double)value); break;
            case Kind.Decimal: writer.Write((decimal)value); break;
            // ToBinary keeps the DateTime's Kind alongside its ticks, so FromBinary restores
            // local, UTC or unspecified as written.
            case Kind.DateTime: writer.Write(((DateTime)value).ToBinary()); break;
            case Kind.Enum:
                // Written as the underlying integer, so an enum over byte takes one byte.
                // Enum.ToObject turns it back on reading, so values without a named constant
                // survive too.
                WriteValue(writer, info.elementType, Convert.ChangeType(value, info.elementType));
                break;
            case Kind.String:
                if (value == null)
                {
                    writer.Write(NullCount);
                }
                else
                {
                    // The prefix counts UTF-8 bytes, not characters: "é" is written as length 2
                    // followed by its 2 bytes.
                    byte[] bytes = Encoding.UTF8.GetBytes((string)value);
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
                break;
            case Kind.Nullable:
                // An int? holding 5 is written as 01 then 05 00 00 00.
                writer.Write(value != null);
                if (value != null)
                    WriteValue(writer, info.elementType, value);
                break;
            case Kind.Bytes:
                if (value == null)
                {
                    writer.Write(NullCount);
                }
                else
                {
                    // A byte[] is written as one raw block after its length, not element by
                    // element as other arrays are.
                    writer.Write(((byte[])value).Length);
                    writer.Write((byte[])value);
                }
                break;
            case Kind.Array:
            case Kind.List:
                if (value == null)
                {
                    writer.Write(NullCount);
                }
                else
                {
                    // Each item is written as the element type, so an item of a derived class
                    // loses the members the element type lacks.
                    IList list = (IList)value;
                    writer.Write(list.Count);
                    foreach (object item in list)
                        WriteValue(writer, info.elementType, item);
                }
                break;
            case Kind.Dictionary:
                if (value == null)
                {
                    writer.Write(NullCount);
                }
                else
                {
                    IDictionary dictionary = (IDictionary)value;
                    writer.Write(dictionary.Count);
                    // Each entry is its key followed by its value, and ReadValue reads them back
                    // in the same pairing.
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        WriteValue(writer, info.keyType, entry.Key);
                        WriteValue(writer, info.elementType, entry.Value);
                    }
                }
                break;
            case Kind.Object:
                WriteObject(writer, info, value);
                break;
        }
    }

    /// <summary>
    /// The count is of the members the type declares, and all are always written, a null one as -1
    /// inside its block. Each member is its 2-byte number, a 4-byte length and the bytes. For
    /// example, CommitPeriodSeconds at 10 takes 02 00, 04 00 00 00, 0A 00 00 00.
    /// </summary>
    private static void WriteObject(BinaryWriter writer, SparkType info, object value)
    {
        if (value == null)
        {
            writer.Write(NullCount);
            return;
        }

        writer.Write(info.members.Count);
        using (MemoryStream memberStream = new MemoryStream())
        {
            BinaryWriter memberWriter = new BinaryWriter(memberStream);
            foreach (SparkMember member in info.members)
            {
                // One scratch stream serves every member; clearing it keeps the previous member's
                // bytes out of this block.
                memberStream.SetLength(0);
                WriteValue(memberWriter, member.type, member.GetValue(value));
                memberWriter.Flush();

                writer.Write(member.id);
                writer.Write((int)memberStream.Length);
                // GetBuffer avoids a copy, but its array can be longer than the data, so only
                // Length bytes are written.
                writer.Write(memberStream.GetBuffer(), 0, (int)memberStream.Length);
            }
        }
    }

    #endregion

    #region Reading

    /// <summary>
    /// Mirrors WriteValue kind by kind. Every read must consume exactly what its write produced,
    /// since only object members carry a length to realign on.
    /// </summary>
    private static object ReadValue(BinaryReader reader, Type type)
    {
        SparkType info = GetTypeInfo(type);
        switch (info.kind)
        {
            case Kind.Boolean: return reader.ReadBoolean();
            case Kind.Byte: return reader.ReadByte();
            case Kind.SByte: return reader.ReadSByte();
            case Kind.Char: return (char)reader.ReadUInt16();
            case Kind.Int16: return reader.ReadInt16();
            case Kind.UInt16: return reader.ReadUInt16();
            case Kind.Int32: return reader.ReadInt32();
            case Kind.UInt32: return reader.ReadUInt32();
            case Kind.Int64: return reader.ReadInt64();
            case Kind.UInt64: return reader.ReadUInt64();
            case Kind.Single: return reader.ReadSingle();
            case Kind.Double: return reader.ReadDouble();
            case Kind.Decimal: return reader.ReadDecimal();
            case Kind.DateTime: return DateTime.FromBinary(reader.ReadInt64());
            case Kind.Enum: return Enum.ToObject(type, ReadValue(reader, info.elementType));
            case Kind.String:
            {
                int length = reader.ReadInt32();
                // A negative length other than -1 reaches BinaryReader.ReadBytes, which throws.
                return length == NullCount ? null : Encoding.UTF8.GetString(ReadBytes(reader, length));
            }
            case Kind.Nullable:
                return reader.ReadBoolean() ? ReadValue(reader, info.elementType) : null;
            case Kind.Bytes:
            {
                int length = reader.ReadInt32();
                return length == NullCount ? null : ReadBytes(reader, length);
            }
            case Kind.Array:
            {
                int count = reader.ReadInt32();
                if (count == NullCount)
                    return null;
                // A negative count other than -1 makes Array.CreateInstance throw.
                Array array = Array.CreateInstance(info.elementType, count);
                for (int i = 0; i < count; i++)
                    array.SetValue(ReadValue(reader, info.elementType), i);
                return array;
            }
            case Kind.List:
            {
                int count = reader.ReadInt32();
                if (count == NullCount)
                    return null;
                // Activator uses the list type's public parameterless constructor, which List<T>
                // has.
                IList list = (IList)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++)
                    list.Add(ReadValue(reader, info.elementType));
                return list;
            }
            case Kind.Dictionary:
            {
                int count = reader.ReadInt32();
                if (count == NullCount)
                    return null;
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++)
                {
                    object key = ReadValue(reader, info.keyType);
                    // Assigning through the indexer means a repeated key keeps the last value
                    // instead of throwing; a null key makes Dictionary throw.
                    dictionary[key] = ReadValue(reader, info.elementType);
                }
                return dictionary;
            }
            default:
                // Only Kind.Object reaches here, since DescribeType throws for interfaces and
                // abstract types.
                return ReadObject(reader, info);
        }
    }

    private static object ReadObject(BinaryReader reader, SparkType info)
    {
        int count = reader.ReadInt32();
        // A struct never reads as null: a count of -1 for it falls through to the exception below.
        if (count == NullCount && !info.type.IsValueType)
            return null;
        if (count < 0)
            throw new InvalidDataException(string.Format("Spark: bad member count {0} for {1}", count, info.type));

        // The parameterless constructor, private ones included, runs so that members missing from
        // the stream keep its values. A type without one is created with every field zero or null
        // and no constructor code run. A struct is created boxed, so member sets change the value
        // that is returned.
        object instance = info.parameterless != null
            ? info.parameterless.Invoke(null)
            : RuntimeHelpers.GetUninitializedObject(info.type);
        ICallbacks callbacks = instance as ICallbacks;

        if (callbacks != null)
            callbacks.BeforeDeserialize(instance);

        for (int i = 0; i < count; i++)
        {
            ushort id = reader.ReadUInt16();
            int length = reader.ReadInt32();
            long end = reader.BaseStream.Position + length;
            // The end is checked against the whole stream, so a length that overruns the data
            // throws before any member bytes are read.
            if (length < 0 || end > reader.BaseStream.Length)
                throw new EndOfStreamException(string.Format("Spark: member {0} of {1} runs past the data", id, info.type));

            SparkMember member;
            // A number the type lacks is skipped, which lets extra members from a newer writer
            // pass an older reader.
            bool valid = info.membersById.TryGetValue(id, out member);
            if (callbacks != null)
                callbacks.BeforeSetValue(instance, id, valid);
            if (valid)
                member.SetValue(instance, ReadValue(reader, member.type));
            // The length, not the member's own reading, decides where the next member starts.
            reader.BaseStream.Position = end;
            if (callbacks != null)
                callbacks.AfterSetValue(instance, id, valid);
        }

        if (callbacks != null)
            callbacks.AfterDeserialize(instance);
        return instance;
    }

    /// <summary>
    /// BinaryReader.ReadBytes returns a shorter array at end of stream instead of throwing, so the
    /// length is compared here.
    /// </summary>
    private static byte[] ReadBytes(BinaryReader reader, int length)
    {
        byte[] bytes = reader.ReadBytes(length);
        if (bytes.Length != length)
            throw new EndOfStreamException("Spark: data ends inside a value");
        return bytes;
    }

    #endregion

    #region Type descriptions

    /// <summary>
    /// Kinds exist only in memory and are never written, so their order can change without
    /// affecting saved data.
    /// </summary>
    private enum Kind
    {
        Boolean, Byte, SByte, Char, Int16, UInt16, Int32, UInt32, Int64, UInt64, Single, Double, Decimal,
        DateTime, Enum, String, Nullable, Bytes, Array, List, Dictionary, Object
    }

    /// <summary>
    /// Exactly one of field and property is set, and GetValue and SetValue use whichever is
    /// present.
    /// </summary>
    private class SparkMember
    {
        public ushort id;
        public Type type;
        public FieldInfo field;
        public PropertyInfo property;

        public object GetValue(object instance)
        {
            return field != null ? field.GetValue(instance) : property.GetValue(instance, null);
        }

        /// <summary>
        /// A marked property with no set accessor cannot be filled here.
        /// </summary>
        public void SetValue(object instance, object value)
        {
            if (field != null)
                field.SetValue(instance, value);
            else
                property.SetValue(instance, value, null);
        }
    }

    /// <summary>
    /// elementType is the underlying type for Enum and Nullable, the item type for Array and List,
    /// and the value type for Dictionary, whose keys use keyType. parameterless and the member
    /// tables are filled only for Kind.Object.
    /// </summary>
    private class SparkType
    {
        public Type type;
        public Kind kind;
        public Type elementType;
        public Type keyType;
        public ConstructorInfo parameterless;
        public List<SparkMember> members;
        public Dictionary<ushort, SparkMember> membersById;
    }

    /// <summary>
    /// byte[] is listed here so it is matched before the array branch in DescribeType.
    /// </summary>
    private static readonly Dictionary<Type, Kind> s_primitiveKinds = new Dictionary<Type, Kind>
    {
        { typeof(bool), Kind.Boolean }, { typeof(byte), Kind.Byte }, { typeof(sbyte), Kind.SByte },
        { typeof(char), Kind.Char }, { typeof(short), Kind.Int16 }, { typeof(ushort), Kind.UInt16 },
        { typeof(int), Kind.Int32 }, { typeof(uint), Kind.UInt32 }, { typeof(long), Kind.Int64 },
        { typeof(ulong), Kind.UInt64 }, { typeof(float), Kind.Single }, { typeof(double), Kind.Double },
        { typeof(decimal), Kind.Decimal }, { typeof(DateTime), Kind.DateTime }, { typeof(string), Kind.String },
        { typeof(byte[]), Kind.Bytes }
    };

    /// <summary>
    /// Holds one description per Type for the life of the process; entries are never removed.
    /// </summary>
    private static readonly Dictionary<Type, SparkType> s_typeInfos = new Dictionary<Type, SparkType>();

    // Saves run on worker threads too, so the cache is shared under a lock.
    private static SparkType GetTypeInfo(Type type)
    {
        // DescribeType runs inside the lock but never calls GetTypeInfo, so the lock is not
        // re-entered. A member's type is described only when it is first written or read.
        lock (s_typeInfos)
        {
            SparkType info;
            if (!s_typeInfos.TryGetValue(type, out info))
            {
                info = DescribeType(type);
                s_typeInfos[type] = info;
            }
            return info;
        }
    }

    /// <summary>
    /// Checks run in this order, so byte[] and string are caught as primitives before the array and
    /// object branches. Only List&lt;&gt; and Dictionary&lt;,&gt; themselves get collection
    /// handling; a class deriving from either is treated as an object with Member-marked members.
    /// </summary>
    private static SparkType DescribeType(Type type)
    {
        SparkType info = new SparkType { type = type };
        Kind kind;
        if (s_primitiveKinds.TryGetValue(type, out kind))
        {
            info.kind = kind;
        }
        else if (type.IsEnum)
        {
            info.kind = Kind.Enum;
            info.elementType = Enum.GetUnderlyingType(type);
        }
        else if (Nullable.GetUnderlyingType(type) != null)
        {
            info.kind = Kind.Nullable;
            info.elementType = Nullable.GetUnderlyingType(type);
        }
        else if (type.IsArray && type.GetArrayRank() == 1)
        {
            info.kind = Kind.Array;
            info.elementType = type.GetElementType();
        }
        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            info.kind = Kind.List;
            info.elementType = type.GetGenericArguments()[0];
        }
        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
        {
            info.kind = Kind.Dictionary;
            info.keyType = type.GetGenericArguments()[0];
            info.elementType = type.GetGenericArguments()[1];
        }
        else if (type.IsInterface || type.IsAbstract || type == typeof(object))
        {
            // This throws when a value is first written or read under such a declared type, for
            // example a member typed as an interface, not when its owning class is described.
            throw new NotSupportedException(string.Format("Spark: {0} has no members of its own; serialize a concrete type", type));
        }
        else
        {
            info.kind = Kind.Object;
            // Non-public constructors count, so a private parameterless constructor still supplies
            // the defaults.
            info.parameterless = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            DescribeMembers(info);
        }
        return info;
    }

    /// <summary>
    /// Collects the instance fields and properties marked with Member, the base classes'
    /// included, in number order.
    /// </summary>
    private static void DescribeMembers(SparkType info)
    {
        // DeclaredOnly plus the walk over base types is needed because GetFields does not return a
        // base class's private fields otherwise.
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        info.membersById = new Dictionary<ushort, SparkMember>();

        for (Type type = info.type; type != null && type != typeof(object); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(flags))
            {
                MemberAttribute attribute = (MemberAttribute)Attribute.GetCustomAttribute(field, typeof(MemberAttribute));
                if (attribute != null)
                    AddMember(info, new SparkMember { id = attribute.Id, type = field.FieldType, field = field });
            }
            foreach (PropertyInfo property in type.GetProperties(flags))
            {
                // The attribute lookup includes inherited attributes, so an override of a marked
                // base property keeps its number without its own Member.
                MemberAttribute attribute = (MemberAttribute)Attribute.GetCustomAttribute(property, typeof(MemberAttribute));
                // Indexers are skipped, since they cannot be read or set without an index.
                if (attribute != null && property.GetIndexParameters().Length == 0)
                    AddMember(info, new SparkMember { id = attribute.Id, type = property.PropertyType, property = property });
            }
        }

        info.members = new List<SparkMember>(info.membersById.Values);
        // Sorting by number fixes the write order, whatever the declaration order or where a
        // member sits in the hierarchy.
        info.members.Sort((a, b) => a.id.CompareTo(b.id));
    }

    private static void AddMember(SparkType info, SparkMember member)
    {
        SparkMember other;
        // The walk starts at the most derived class, so when a property is met again in a base
        // class the derived one is already stored and is kept.
        if (info.membersById.TryGetValue(member.id, out other))
        {
            // A property overridden in a subclass is met again in its base class.
            if (other.property != null && member.property != null && other.property.Name == member.property.Name)
                return;
            // Two different members sharing a number, in one class or across the hierarchy, stop
            // the type from being described at all.
            throw new InvalidOperationException(string.Format("Spark: {0} numbers two members {1}", info.type, member.id));
        }
        info.membersById.Add(member.id, member);
    }

    #endregion
}
