using System;
using System.Collections.Generic;

namespace GalsaNia.Core.Util
{
    /// <summary>
    /// Writes values into a byte buffer or reads them back; one instance does one or the other.
    /// </summary>
    public unsafe interface IBinarySerializer : IDisposable
    {
        void Write<T>(T value);

        T Read<T>();

        void ReadPureStruct(void* target, uint length);

        void WritePureStruct(void* source, uint length);

        IEnumerable<T> ReadConstEnumerable<T>(int length);

        IEnumerable<T> ReadEnumerable<T>();

        void WriteConstEnumerable<T>(IEnumerable<T> enumerable);

        void WriteEnumerable<T>(IEnumerable<T> enumerable);

        void SaveTo(string path);

        byte[] GetBuffer();
    }
}
