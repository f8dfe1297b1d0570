// Stand-in for Unity Netcode's BufferSerializer, IReaderWriter, INetworkSerializable and the reader/writer serializers over the fast buffers.
using System;

namespace Unity.Netcode
{
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
        FastBufferReader GetFastBufferReader();
        /// <summary>
        /// This stub accepts any unmanaged value and copies its raw bytes. Netcode's overloads take
        /// only primitives, enums and structs marked INetworkSerializeByMemcpy, and they serialize
        /// INetworkSerializable types through their own NetworkSerialize.
        /// </summary>
        void SerializeValue<T>(ref T value) where T : unmanaged;
        void SerializeValue<T>(ref T[] array) where T : unmanaged;
    }

    /// <summary>One serialization routine for both directions: the wrapped reader or writer decides.</summary>
    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private TReaderWriter _implementation;

        public BufferSerializer(TReaderWriter implementation)
        {
            _implementation = implementation;
        }

        public bool IsReader => _implementation.IsReader;
        public bool IsWriter => _implementation.IsWriter;

        public FastBufferReader GetFastBufferReader() => _implementation.GetFastBufferReader();

        public void SerializeValue<T>(ref T value) where T : unmanaged => _implementation.SerializeValue(ref value);

        /// <summary>An int length, then the elements; reading makes a new array.</summary>
        public void SerializeValue<T>(ref T[] array) where T : unmanaged => _implementation.SerializeValue(ref array);
    }

    public struct BufferSerializerWriter : IReaderWriter
    {
        private FastBufferWriter _writer;

        public BufferSerializerWriter(FastBufferWriter writer)
        {
            _writer = writer;
        }

        public bool IsReader => false;
        public bool IsWriter => true;

        public FastBufferReader GetFastBufferReader() => throw new InvalidOperationException("A writing serializer has no reader");

        public void SerializeValue<T>(ref T value) where T : unmanaged => _writer.WriteValueSafe(in value);

        public void SerializeValue<T>(ref T[] array) where T : unmanaged => _writer.WriteValueSafe(array);
    }

    public struct BufferSerializerReader : IReaderWriter
    {
        private FastBufferReader _reader;

        public BufferSerializerReader(FastBufferReader reader)
        {
            _reader = reader;
        }

        public bool IsReader => true;
        public bool IsWriter => false;

        public FastBufferReader GetFastBufferReader() => _reader;

        public void SerializeValue<T>(ref T value) where T : unmanaged => _reader.ReadValueSafe(out value);

        public void SerializeValue<T>(ref T[] array) where T : unmanaged => _reader.ReadValueSafe(out array);
    }
}
