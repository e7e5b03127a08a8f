/*
 * Exercises the binary serializer. A serializer created without data is a writer that appends
 * values, and its buffer seeds a reader that must ask for the same types in the same order. The
 * tests cover the built-in value types, null and repeated strings, counted and fixed-length
 * sequences, the split between read and write modes, failure on short data or an unknown type, and
 * a caller type handled by a registered formatter. Registration happens once, in the static
 * constructor, before any test in the class runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalsaNia.Core.Util;
using Xunit;

namespace GalsaNia.Core.Tests
{
    public class SerializationTests
    {
        public class Point
        {
            public int X;
            public string Name;
        }

        /// <summary>
        /// Write and Read must handle the fields in the same order; Create supplies the empty Point
        /// that Read then fills and returns.
        /// </summary>
        class PointFormatter : IBinarySerializerValueFormatter<Point>
        {
            public Type FormattedType
            {
                get { return typeof(Point); }
            }

            public void Write(Point source, IBinarySerializer target)
            {
                target.Write(source.X);
                target.Write(source.Name);
            }

            public Point Create()
            {
                return new Point();
            }

            public Point Read(IBinarySerializer source, Point target)
            {
                target.X = source.Read<int>();
                target.Name = source.Read<string>();
                return target;
            }
        }

        /// <summary>
        /// Makes Point readable and writable for every test here; a type with no formatter, such as
        /// DateTime, throws KeyNotFoundException further down.
        /// </summary>
        static SerializationTests()
        {
            BinarySerializer.RegisterFormatter(new PointFormatter());
        }

        [Fact]
        public void ValuesAreReadBackInTheOrderWritten()
        {
            var writer = BinarySerializer.CreateSerializer();
            writer.Write(-42);
            writer.Write(uint.MaxValue);
            writer.Write(long.MinValue);
            writer.Write((short)-3);
            writer.Write((ushort)65000);
            writer.Write((sbyte)-8);
            writer.Write((byte)200);
            writer.Write(ulong.MaxValue);
            writer.Write(2.5f);
            writer.Write(-1.125);
            writer.Write(3.75m);
            writer.Write(true);
            writer.Write('\u00e9');
            writer.Write("hello");
            // A null string sits between two equal strings, so the reads show that null comes back
            // as null and the repeat comes back as the first instance.
            writer.Write<string>(null);
            writer.Write("hello");
            writer.WriteEnumerable(new[] { 1, 2, 3 });
            // A null sequence is written too, and it reads back as null rather than as an empty
            // sequence.
            writer.WriteEnumerable<int>(null);
            // The const form is read with an explicit length, 2 here, which the reader must pass
            // itself.
            writer.WriteConstEnumerable(new List<char> { 'a', 'b' });

            var reader = BinarySerializer.CreateSerializer(writer.GetBuffer());
            Assert.Equal(-42, reader.Read<int>());
            Assert.Equal(uint.MaxValue, reader.Read<uint>());
            Assert.Equal(long.MinValue, reader.Read<long>());
            Assert.Equal((short)-3, reader.Read<short>());
            Assert.Equal((ushort)65000, reader.Read<ushort>());
            Assert.Equal((sbyte)-8, reader.Read<sbyte>());
            Assert.Equal((byte)200, reader.Read<byte>());
            Assert.Equal(ulong.MaxValue, reader.Read<ulong>());
            Assert.Equal(2.5f, reader.Read<float>());
            Assert.Equal(-1.125, reader.Read<double>());
            Assert.Equal(3.75m, reader.Read<decimal>());
            Assert.True(reader.Read<bool>());
            Assert.Equal('\u00e9', reader.Read<char>());
            var first = reader.Read<string>();
            Assert.Equal("hello", first);
            Assert.Null(reader.Read<string>());
            // Assert.Same: the repeated string is the very object returned by the first read, not
            // just an equal one.
            Assert.Same(first, reader.Read<string>());
            Assert.Equal(new[] { 1, 2, 3 }, reader.ReadEnumerable<int>());
            Assert.Null(reader.ReadEnumerable<int>());
            Assert.Equal(new[] { 'a', 'b' }, reader.ReadConstEnumerable<char>(2));
        }

        [Fact]
        public void ReaderAndWriterRefuseTheOtherModeAndKeepTheirOwn()
        {
            var writer = BinarySerializer.CreateSerializer();
            writer.Write(1);
            // A writer throws InvalidOperationException on read but stays usable: the 7 written
            // afterwards still reaches the reader after the 1.
            Assert.Throws<InvalidOperationException>(() => writer.Read<int>());
            writer.Write(7);

            var reader = BinarySerializer.CreateSerializer(writer.GetBuffer());
            Assert.Equal(1, reader.Read<int>());
            Assert.Throws<InvalidOperationException>(() => reader.Write(1));
            Assert.Equal(7, reader.Read<int>());
        }

        [Fact]
        public void ReadingPastTheDataOrAnUnknownTypeFails()
        {
            var writer = BinarySerializer.CreateSerializer();
            writer.Write(5);
            // Only the first four bytes of the buffer are handed over, so asking them for five
            // ints must throw EndOfStreamException.
            var reader = BinarySerializer.CreateSerializer(writer.GetBuffer().Take(4));

            Assert.Throws<EndOfStreamException>(() => reader.ReadConstEnumerable<int>(5));
            Assert.Throws<KeyNotFoundException>(() => reader.Read<DateTime>());
        }

        [Fact]
        public void RegisteredFormatterRoundTripsTheCallersType()
        {
            var point = new Point { X = 9, Name = "well" };
            // The bytes go through a temporary file via SaveTo and come back with
            // File.ReadAllBytes; the file is deleted once they are in memory.
            var path = Path.GetTempFileName();
            using (var writer = BinarySerializer.CreateSerializer())
            {
                writer.Write(point);
                // The same object is written twice and then inside a sequence with a null, so
                // reading must give one shared instance and keep the null.
                writer.Write(point);
                writer.WriteEnumerable(new[] { point, null });
                writer.SaveTo(path);
            }

            var reader = BinarySerializer.CreateSerializer(File.ReadAllBytes(path));
            File.Delete(path);
            var read = reader.Read<Point>();
            Assert.Equal(9, read.X);
            Assert.Equal("well", read.Name);
            Assert.Same(read, reader.Read<Point>());
            Assert.Equal(new[] { read, null }, reader.ReadEnumerable<Point>());
        }
    }
}
