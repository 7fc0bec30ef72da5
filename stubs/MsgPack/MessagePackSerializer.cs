// Stand-in for MsgPack.Cli's MsgPack.Serialization (package MsgPack.Cli, not served): MessagePackMemberAttribute and
// MessagePackSerializer. An object whose members carry [MessagePackMember(n)] is a MessagePack array with member n at
// index n (nil where no member has that index); other types are left to the served MessagePack package, which also
// reads and writes every value.
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using MessagePack;

namespace MsgPack.Serialization
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class MessagePackMemberAttribute : Attribute
    {
        public MessagePackMemberAttribute(int id)
        {
            Id = id;
        }

        /// <summary>The member's index in the packed array.</summary>
        public int Id { get; private set; }
    }

    public abstract class MessagePackSerializer
    {
        private static readonly ConcurrentDictionary<Type, MessagePackSerializer> Serializers = new ConcurrentDictionary<Type, MessagePackSerializer>();

        internal MessagePackSerializer(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; private set; }

        public static MessagePackSerializer<T> Get<T>()
        {
            return (MessagePackSerializer<T>)Get(typeof(T));
        }

        public static MessagePackSerializer Get(Type targetType)
        {
            return Serializers.GetOrAdd(targetType, t => (MessagePackSerializer)Activator.CreateInstance(
                typeof(MessagePackSerializer<>).MakeGenericType(t), true));
        }

        public byte[] PackSingleObject(object value)
        {
            var buffer = new ByteBufferWriter();
            var writer = new MessagePackWriter(buffer);
            ArrayMapper.For(TargetType).Write(ref writer, value);
            writer.Flush();
            return buffer.ToArray();
        }

        public object UnpackSingleObject(byte[] data)
        {
            var reader = new MessagePackReader(new ReadOnlyMemory<byte>(data));
            return ArrayMapper.For(TargetType).Read(ref reader);
        }

        public void Pack(Stream stream, object value)
        {
            var data = PackSingleObject(value);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>Reads the rest of the stream as one packed object.</summary>
        public object Unpack(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            return UnpackSingleObject(data.ToArray());
        }
    }

    public class MessagePackSerializer<T> : MessagePackSerializer
    {
        internal MessagePackSerializer() : base(typeof(T))
        {
        }

        public byte[] PackSingleObject(T value) { return base.PackSingleObject(value); }
        public new T UnpackSingleObject(byte[] data) { return (T)base.UnpackSingleObject(data); }
        public void Pack(Stream stream, T value) { base.Pack(stream, value); }
        public new T Unpack(Stream stream) { return (T)base.Unpack(stream); }
    }

    /// <summary>How one type is packed: as an array of its [MessagePackMember] members, or by MessagePack itself.</summary>
    internal sealed class ArrayMapper
    {
        private static readonly ConcurrentDictionary<Type, ArrayMapper> Mappers = new ConcurrentDictionary<Type, ArrayMapper>();
        private static readonly MessagePackSerializerOptions Options = MessagePackSerializerOptions.Standard;
        private readonly Type _type;
        private readonly MemberInfo[] _byIndex;

        private ArrayMapper(Type type)
        {
            _type = type;
            var members = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Cast<MemberInfo>()
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                .Select(m => new { Member = m, Attribute = m.GetCustomAttribute<MessagePackMemberAttribute>() })
                .Where(m => m.Attribute != null)
                .ToList();
            _byIndex = new MemberInfo[members.Count == 0 ? 0 : members.Max(m => m.Attribute.Id) + 1];
            foreach (var m in members)
                _byIndex[m.Attribute.Id] = m.Member;
        }

        public static ArrayMapper For(Type type)
        {
            return Mappers.GetOrAdd(type, t => new ArrayMapper(t));
        }

        public void Write(ref MessagePackWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }
            // A type with no [MessagePackMember] member goes to MessagePack-CSharp's standard
            // resolver. Primitives, strings and collections pack as usual there. A plain class
            // without its own [MessagePackObject] attribute throws in that resolver, whereas
            // MsgPack.Cli would pack the class's public members.
            if (_byIndex.Length == 0)
            {
                MessagePack.MessagePackSerializer.Serialize(_type, ref writer, value, Options);
                return;
            }
            writer.WriteArrayHeader(_byIndex.Length);
            foreach (var member in _byIndex)
            {
                if (member == null)
                    writer.WriteNil();
                else
                    For(MemberType(member)).Write(ref writer, GetValue(member, value));
            }
        }

        /// <summary>Missing trailing items and nil items leave the member at its default.</summary>
        public object Read(ref MessagePackReader reader)
        {
            if (_byIndex.Length == 0)
                return MessagePack.MessagePackSerializer.Deserialize(_type, ref reader, Options);
            if (reader.TryReadNil())
                return null;
            var count = reader.ReadArrayHeader();
            var result = Activator.CreateInstance(_type, true);
            for (var i = 0; i < count; i++)
            {
                var member = i < _byIndex.Length ? _byIndex[i] : null;
                if (member == null)
                    reader.Skip();
                else if (!reader.TryReadNil())
                    SetValue(member, result, For(MemberType(member)).Read(ref reader));
            }
            return result;
        }

        private static Type MemberType(MemberInfo member)
        {
            return (member as PropertyInfo)?.PropertyType ?? ((FieldInfo)member).FieldType;
        }

        private static object GetValue(MemberInfo member, object target)
        {
            return (member as PropertyInfo)?.GetValue(target) ?? (member as FieldInfo)?.GetValue(target);
        }

        private static void SetValue(MemberInfo member, object target, object value)
        {
            if (member is PropertyInfo)
                ((PropertyInfo)member).SetValue(target, value);
            else
                ((FieldInfo)member).SetValue(target, value);
        }
    }

    internal sealed class ByteBufferWriter : IBufferWriter<byte>
    {
        private byte[] _buffer = new byte[256];
        private int _count;

        public void Advance(int count) { _count += count; }
        public Memory<byte> GetMemory(int sizeHint = 0) { Reserve(sizeHint); return new Memory<byte>(_buffer, _count, _buffer.Length - _count); }
        public Span<byte> GetSpan(int sizeHint = 0) { Reserve(sizeHint); return new Span<byte>(_buffer, _count, _buffer.Length - _count); }

        public byte[] ToArray()
        {
            var result = new byte[_count];
            Array.Copy(_buffer, result, _count);
            return result;
        }

        private void Reserve(int sizeHint)
        {
            var needed = _count + Math.Max(sizeHint, 1);
            if (needed > _buffer.Length)
                Array.Resize(ref _buffer, Math.Max(needed, _buffer.Length * 2));
        }
    }
}
