/*
 * Turns values into bytes and back again, using a per-type formatter table built from static
 * registrations plus one byte formatter bound to each instance. Value types go straight to their
 * formatter. Reference types get a marker byte and a uint id first, so an object that repeats is
 * written once and later occurrences read back as the same instance. Whichever of Write or Read
 * runs first locks the instance into that mode. Writing fills an in-memory stream, while reading
 * walks a byte array through a pointer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalsaNia.Core.Util;

public class BinarySerializer : IBinarySerializer
{
    static BinarySerializer()
    {
        RegisterFormatter(new BoolValueFormatter());
        RegisterFormatter(new CharValueFormatter());

        RegisterFormatter(new SByteValueFormatter());
        RegisterFormatter(new ShortValueFormatter());
        RegisterFormatter(new UShortValueFormatter());
        RegisterFormatter(new IntValueFormatter());
        RegisterFormatter(new UintValueFormatter());
        RegisterFormatter(new LongValueFormatter());
        RegisterFormatter(new ULongValueFormatter());

        RegisterFormatter(new FloatValueFormatter());
        RegisterFormatter(new DoubleValueFormatter());
        RegisterFormatter(new DecimalValueFormatter());

        RegisterFormatter(new StringValueFormatter());
    }

    public static void RegisterFormatter(IBinarySerializerValueFormatter formatter)
    {
        // Dictionary.Add throws on a duplicate key, so each type can be registered only once.
        _staticFormatters.Add(formatter.FormattedType, formatter);
    }

    public static IBinarySerializer CreateSerializer()
    {
        return new BinarySerializer();
    }

    public static IBinarySerializer CreateSerializer(IEnumerable<byte> data)
    {
        return new BinarySerializer(data);
    }

    #region Constructors

    private BinarySerializer()
    {
        _data = new MemoryStream();
        _readHeap = new Dictionary<uint, object>();
        _writeHeap = new Dictionary<object, uint>();
        // The extra slot is for the byte formatter. It is created per instance because it reads
        // and writes this instance's stream and pointer. The static table is copied here, so
        // formatters registered later reach only serializers created afterwards.
        _formatters = new Dictionary<Type, IBinarySerializerValueFormatter>(_staticFormatters.Count + 1);
        foreach (var type in _staticFormatters.Keys) _formatters.Add(type, _staticFormatters[type]);
        _formatters.Add(typeof(byte), new ByteValueFormatter(this));
    }

    private BinarySerializer(IEnumerable<byte> data)
    {
        _readBuffer = data.AsArray();
        // Every read pre-increments the pointer, so starting at -1 makes the first read take index
        // 0.
        _readBufferPointer = -1;
        _readHeap = new Dictionary<uint, object>();
        _writeHeap = new Dictionary<object, uint>();
        _formatters = new Dictionary<Type, IBinarySerializerValueFormatter>(_staticFormatters.Count + 1);
        foreach (var type in _staticFormatters.Keys) _formatters.Add(type, _staticFormatters[type]);
        _formatters.Add(typeof(byte), new ByteValueFormatter(this));
    }

    #endregion

    #region Write-Methods

    public void Write<T>(T value)
    {
        if (_read) throw new InvalidOperationException("Do read OR write");
        _written = true;

        if (!typeof(T).IsValueType) WriteReferenceType(value);
        else GetFormatter<T>().Write(value, this);
    }

    private void WriteReferenceType<T>(T value)
    {
        // Null is written as a reference marker with id 0. Ids come from a pre-incremented counter
        // starting at 1, so 0 never names an object.
        if (Equals(value, null))
        {
            Write(ReferenceByte);
            Write((uint)0);
        }
        else if (_writeHeap.ContainsKey(value))
        {
            // For example, writing one string twice gives ValueByte, 1, then its body, followed
            // later by only ReferenceByte, 1.
            Write(ReferenceByte);
            Write(_writeHeap[value]);
        }
        else
        {
            Write(ValueByte);
            Write(++_reference);
            // The object is added before its body is written, so a nested reference back to it is
            // written as its id.
            _writeHeap.Add(value, _reference);
            GetFormatter<T>().Write(value, this);
        }
    }

    #endregion

    #region Read-Methods

    public T Read<T>()
    {
        if (_written) throw new InvalidOperationException("Do read OR write");
        _read = true;

        var formatter = GetFormatter<T>();
        var result = Read(formatter);
        return result;
    }

    public unsafe void ReadPureStruct(void* target, uint length)
    {
        var t = (byte*)target;
        for (var i = 0; i < length; i++)
        {
            *t++ = _readBuffer[++_readBufferPointer];
        }
    }

    public unsafe void WritePureStruct(void* source, uint length)
    {
        var s = (byte*)source;
        for (var i = 0; i < length; i++)
            _data.WriteByte(*s++);
    }

    private T Read<T>(IBinarySerializerValueFormatter<T> formatter)
    {
        // Value types have no marker or id, and their formatter receives default(T) as the target.
        var result = typeof(T).IsValueType ? formatter.Read(this, default(T)) : ReadRef(formatter);
        return result;
    }

    private T ReadRef<T>(IBinarySerializerValueFormatter<T> formatter)
    {
        var type = Read<byte>();
        var refr = Read<uint>();
        // Id 0 reads back as default(T), which is null for reference types.
        if (refr == 0) return default(T);
        if (type == ReferenceByte) return (T)_readHeap[refr];

        var value = formatter.Create();
        // The created instance is stored before its body is read, so back-references inside the
        // body resolve to it. It is then replaced with whatever the formatter returns.
        _readHeap.Add(refr, value);
        var result = formatter.Read(this, value);
        _readHeap[refr] = result;
        return result;
    }

    public IEnumerable<T> ReadConstEnumerable<T>(int length)
    {
        // This check compares the element count with the bytes that remain, and throws when fewer
        // bytes than elements are left.
        if (length > RemainingReadBytes()) throw new EndOfStreamException();
        var result = new T[length];
        var formatter = GetFormatter<T>();
        for (var i = 0; i < length; i++) result[i] = Read(formatter);
        return result;
    }

    public IEnumerable<T> ReadEnumerable<T>()
    {
        var length = Read<int>();
        // A negative length matches the -1 that WriteEnumerable writes for null.
        if (length < 0) return null;

        return ReadConstEnumerable<T>(length);
    }

    #endregion

    #region Write-Methods

    /// <summary>
    /// No count is written here, so the reader must already know the length and pass it to
    /// ReadConstEnumerable.
    /// </summary>
    public void WriteConstEnumerable<T>(IEnumerable<T> enumerable)
    {
        foreach (var item in enumerable) Write(item);
    }

    public void WriteEnumerable<T>(IEnumerable<T> enumerable)
    {
        if (enumerable == null) Write(-1);
        else
        {
            // The sequence is turned into an array first, so the written count and the written
            // items come from one pass.
            T[] result = enumerable.AsArray();
            Write(result.Length);
            WriteConstEnumerable(result);
        }
    }

    public void SaveTo(string path)
    {
        // The stream is rewound, then copied byte by byte until ReadByte returns -1.
        _data.Position = 0;
        using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            int b;
            while ((b = _data.ReadByte()) > -1) stream.WriteByte((byte)b);
        }
    }

    #endregion

    #region helper

    private IBinarySerializerValueFormatter<T> GetFormatter<T>()
    {
        // The indexer throws KeyNotFoundException when no formatter is registered for T.
        return (IBinarySerializerValueFormatter<T>)_formatters[typeof(T)];
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeated calls do nothing. Only an explicit call disposes the stream, so the finalizer path
    /// never touches other managed objects.
    /// </summary>
    protected virtual void Dispose(bool explicitCall)
    {
        if (_disposed)
            return;

        if (explicitCall)
        {
            if (_data != null) _data.Dispose();
        }

        _disposed = true;
    }

    ~BinarySerializer()
    {
        Dispose(false);
    }

    #endregion

    #region read-helper

    private byte ReadByte()
    {
        return _readBuffer[++_readBufferPointer];
    }

    private int RemainingReadBytes()
    {
        // The pointer holds the index of the last byte consumed. With 10 bytes and the pointer at
        // 3, six bytes remain. With no read buffer, the result is 0.
        return _readBuffer == null ? 0 : _readBuffer.Length - _readBufferPointer - 1;
    }

    #endregion

    public byte[] GetBuffer()
    {
        // MemoryStream.GetBuffer returns the underlying array, which can be longer than the data
        // written. Bytes past the stream's Length carry no data.
        return _data.GetBuffer();
    }

    private class ByteValueFormatter : IBinarySerializerValueFormatter<byte>
    {
        private readonly BinarySerializer _serializer;

        public ByteValueFormatter(BinarySerializer serializer)
        {
            _serializer = serializer;
        }

        public Type FormattedType
        {
            get { return typeof(byte); }
        }

        /// <summary>
        /// Writes straight to the owning serializer's stream and ignores the target argument.
        /// </summary>
        public void Write(byte source, IBinarySerializer target)
        {
            _serializer._data.WriteByte(source);
        }

        public byte Create()
        {
            return 11;
        }

        public byte Read(IBinarySerializer source, byte target)
        {
            return _serializer.ReadByte();
        }
    }

    private static readonly Dictionary<Type, IBinarySerializerValueFormatter> _staticFormatters =
        new Dictionary<Type, IBinarySerializerValueFormatter>();

    /// <summary>
    /// A marker for an id that points to an earlier object, or to null when the id is 0.
    /// </summary>
    private const byte ReferenceByte = 104;
    /// <summary>
    /// A marker for a new object whose body follows its id.
    /// </summary>
    private const byte ValueByte = 139;

    private readonly MemoryStream _data;
    private readonly Dictionary<uint, object> _readHeap;
    private readonly Dictionary<object, uint> _writeHeap;
    /// <summary>
    /// Holds the last id handed out, which is 0 before any object is written.
    /// </summary>
    private uint _reference;
    private bool _read;
    private bool _written;


    private readonly Dictionary<Type, IBinarySerializerValueFormatter> _formatters;
    private readonly byte[] _readBuffer;
    private int _readBufferPointer;

    [NonSerialized]
    private bool _disposed;
}
