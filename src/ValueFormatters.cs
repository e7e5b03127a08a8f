/*
 * Converts single primitive values and strings to and from an IBinarySerializer stream, with one
 * formatter class per type that reports its type through FormattedType. Fixed-size types pass
 * WritePureStruct a pointer to a local copy of the value together with its size in bytes. To read,
 * they let ReadPureStruct fill the address of the incoming parameter, which is then returned.
 * Writer and reader must use the same formatter so that the byte counts line up. Strings go
 * through the serializer's enumerable methods as a char sequence instead. Create throws for every
 * type here except string and ushort.
 */
using GalsaNia.Core.Util;
using System;

public class BoolValueFormatter : IBinarySerializerValueFormatter<bool>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(bool);
		}
	}

	public unsafe void Write(bool source, IBinarySerializer target)
	{
		// Packs the bool into one explicit byte, 1 for true and 0 for false, so exactly one byte
		// with a known value is written.
		byte b = source ? ((byte)1) : ((byte)0);
		target.WritePureStruct(&b, 1u);
	}

	public bool Create()
	{
		// Always throws InvalidOperationException, as does Create in every fixed-size formatter
		// below except UShortValueFormatter.
		throw new InvalidOperationException();
	}

	public unsafe bool Read(IBinarySerializer source, bool target)
	{
		// The incoming target is ignored; the byte starts at 0 and is overwritten by the one byte
		// read.
		byte b = 0;
		source.ReadPureStruct(&b, 1u);
		// Any nonzero byte reads as true, so a stored 1 and a stored 5 both give true; only 0
		// gives false.
		return 0 != b;
	}
}
public class CharValueFormatter : IBinarySerializerValueFormatter<char>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(char);
		}
	}

	public unsafe void Write(char source, IBinarySerializer target)
	{
		// Two bytes is the full size of a char, and taking the address of the parameter works
		// because it is a by-value local copy.
		target.WritePureStruct(&source, 2u);
	}

	public unsafe char Read(IBinarySerializer source, char value)
	{
		// Whatever value the caller passed in is overwritten entirely by the two bytes read, and
		// that local is what gets returned.
		source.ReadPureStruct(&value, 2u);
		return value;
	}

	public char Create()
	{
		throw new InvalidOperationException();
	}
}
public class DecimalValueFormatter : IBinarySerializerValueFormatter<decimal>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(decimal);
		}
	}

	public unsafe void Write(decimal source, IBinarySerializer target)
	{
		// A decimal occupies 16 bytes, so the whole value, sign and scale included, is copied in
		// one call.
		target.WritePureStruct(&source, 16u);
	}

	public unsafe decimal Read(IBinarySerializer source, decimal target)
	{
		source.ReadPureStruct(&target, 16u);
		return target;
	}

	public decimal Create()
	{
		throw new InvalidOperationException();
	}
}
public class DoubleValueFormatter : IBinarySerializerValueFormatter<double>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(double);
		}
	}

	public unsafe void Write(double source, IBinarySerializer target)
	{
		// Eight bytes is the full size of a double; the read side must request the same count or
		// the stream falls out of step.
		target.WritePureStruct(&source, 8u);
	}

	public unsafe double Read(IBinarySerializer source, double target)
	{
		source.ReadPureStruct(&target, 8u);
		return target;
	}

	public double Create()
	{
		throw new InvalidOperationException();
	}
}
public class FloatValueFormatter : IBinarySerializerValueFormatter<float>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(float);
		}
	}

	public unsafe void Write(float source, IBinarySerializer target)
	{
		// Four bytes is the size of a float, the same width that the int and uint formatters use.
		target.WritePureStruct(&source, 4u);
	}

	public unsafe float Read(IBinarySerializer source, float target)
	{
		source.ReadPureStruct(&target, 4u);
		return target;
	}

	public float Create()
	{
		throw new InvalidOperationException();
	}
}
public class IntValueFormatter : IBinarySerializerValueFormatter<int>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(int);
		}
	}

	public unsafe void Write(int source, IBinarySerializer target)
	{
		target.WritePureStruct(&source, 4u);
	}

	public unsafe int Read(IBinarySerializer source, int target)
	{
		source.ReadPureStruct(&target, 4u);
		return target;
	}

	public int Create()
	{
		throw new InvalidOperationException();
	}
}
public class LongValueFormatter : IBinarySerializerValueFormatter<long>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(long);
		}
	}

	public unsafe void Write(long source, IBinarySerializer target)
	{
		target.WritePureStruct(&source, 8u);
	}

	public unsafe long Read(IBinarySerializer source, long target)
	{
		source.ReadPureStruct(&target, 8u);
		return target;
	}

	public long Create()
	{
		throw new InvalidOperationException();
	}
}
public class SByteValueFormatter : IBinarySerializerValueFormatter<sbyte>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(sbyte);
		}
	}

	public unsafe void Write(sbyte source, IBinarySerializer target)
	{
		// A single byte, the same width as the bool formatter's output, but read back as a signed
		// value from -128 to 127.
		target.WritePureStruct(&source, 1u);
	}

	public unsafe sbyte Read(IBinarySerializer source, sbyte target)
	{
		source.ReadPureStruct(&target, 1u);
		return target;
	}

	public sbyte Create()
	{
		throw new InvalidOperationException();
	}
}
public class ShortValueFormatter : IBinarySerializerValueFormatter<short>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(short);
		}
	}

	public unsafe void Write(short source, IBinarySerializer target)
	{
		target.WritePureStruct(&source, 2u);
	}

	public unsafe short Read(IBinarySerializer source, short target)
	{
		source.ReadPureStruct(&target, 2u);
		return target;
	}

	public short Create()
	{
		throw new InvalidOperationException();
	}
}
public class StringValueFormatter : IBinarySerializerValueFormatter<string>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(string);
		}
	}

	public void Write(string source, IBinarySerializer target)
	{
		// source must not be null, since ToCharArray is called on it; the chars are then framed
		// however WriteEnumerable writes a sequence.
		target.WriteEnumerable(source.ToCharArray());
	}

	public string Read(IBinarySerializer source, string target)
	{
		// Builds a new string from the chars read back, ignoring the target argument; an empty
		// char sequence yields an empty string.
		return new string(source.ReadEnumerable<char>().AsArray<char>());
	}

	public string Create()
	{
		// Unlike the fixed-size formatters, this Create returns null instead of throwing.
		return null;
	}
}
public class UintValueFormatter : IBinarySerializerValueFormatter<uint>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(uint);
		}
	}

	public unsafe void Write(uint source, IBinarySerializer target)
	{
		target.WritePureStruct(&source, 4u);
	}

	public unsafe uint Read(IBinarySerializer source, uint target)
	{
		source.ReadPureStruct(&target, 4u);
		return target;
	}

	public uint Create()
	{
		throw new InvalidOperationException();
	}
}
public class ULongValueFormatter : IBinarySerializerValueFormatter<ulong>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(ulong);
		}
	}

	public unsafe void Write(ulong source, IBinarySerializer target)
	{
		target.WritePureStruct(&source, 8u);
	}

	public unsafe ulong Read(IBinarySerializer source, ulong target)
	{
		source.ReadPureStruct(&target, 8u);
		return target;
	}

	public ulong Create()
	{
		throw new InvalidOperationException();
	}
}
public class UShortValueFormatter : IBinarySerializerValueFormatter<ushort>, IBinarySerializerValueFormatter
{
	public Type FormattedType
	{
		get
		{
			return typeof(ushort);
		}
	}

	public unsafe void Write(ushort source, IBinarySerializer target)
	{
		target.WritePureStruct(&source, 2u);
	}

	public unsafe ushort Read(IBinarySerializer source, ushort target)
	{
		source.ReadPureStruct(&target, 2u);
		return target;
	}

	public ushort Create()
	{
		// Returns 0 rather than throwing, unlike the other numeric formatters in this file.
		return 0;
	}
}
