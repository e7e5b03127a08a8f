namespace GalsaNia.Core.Util
{
    /// <summary>
    /// Writes and reads values of one type. Create gives the instance that Read fills for a
    /// reference type.
    /// </summary>
    public interface IBinarySerializerValueFormatter<T> : IBinarySerializerValueFormatter
    {
        void Write(T source, IBinarySerializer target);

        T Create();

        T Read(IBinarySerializer source, T target);
    }
}
