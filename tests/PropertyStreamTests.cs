/*
 * Checks CPropertyStream and PropertySerializer by round trip: a writer saves named, typed records
 * into a MemoryStream, and a second CPropertyStream over a copy of those bytes reads them back in
 * the same order. Each Load steps to the next record and returns false at a Save_Done terminator
 * or at the end of the stream. Check then matches name and type before the test reads the matching
 * Value_ property. Lists carry a count, end each element with Save_Done and close with
 * Save_List_Done. The reader either steps over a whole list or enters it with HandleListBegin and
 * leaves it with HandleListEnd.
 */
using System.IO;
using Wellalor.Data;
using Xunit;

namespace Wellalor.Tests
{
    public class PropertyStreamTests
    {
        [Fact]
        public void EveryTypeReadsBackWhatWasWritten()
        {
            MemoryStream Stream = new MemoryStream();
            CPropertyStream Writer = new CPropertyStream(Stream);
            Writer.Save_UInt32("u1", 7);
            Writer.Save_UInt32x2("u2", new uint2 { X = 1, Y = 2 });
            Writer.Save_UInt32x3("u3", new uint3 { X = 1, Y = 2, Z = 3 });
            Writer.Save_UInt32x4("u4", new uint4 { X = 1, Y = 2, Z = 3, W = 4 });
            Writer.Save_SInt32("s1", -7);
            Writer.Save_SInt32x2("s2", new int2(-1, 2));
            Writer.Save_SInt32x3("s3", new int3 { X = -1, Y = 2, Z = -3 });
            Writer.Save_SInt32x4("s4", new int4(-1, 2, -3, 4));
            Writer.Save_Float32("f1", 1.5f);
            Writer.Save_Float32x2("f2", new float2(1.5f, -2.5f));
            Writer.Save_Float32x3("f3", new float3(new Microsoft.Xna.Framework.Vector3(1, 2, 3)));
            Writer.Save_Float32x4("f4", new float4(1, 2, 3, 4.5f));
            Writer.Save_String("str", "Room A");
            // Without this terminator the final Load would depend on the end-of-stream case tested
            // further down.
            Writer.Save_Done();

            Stream.Position = 0;
            // The reader gets its own non-writable stream over a copy of the bytes, so it starts
            // at position 0 and cannot change the written data.
            CPropertyStream Reader = new CPropertyStream(new MemoryStream(Stream.ToArray(), false));
            // Reads must follow write order, one Load per record; the && chain stops at the first
            // failure, so a missing or mistyped record fails the assert before its value is read.
            Assert.True(Reader.Load() && Reader.Check("u1", PropertyType.UInt32) && Reader.Value_UInt32 == 7);
            Assert.True(Reader.Load() && Reader.Check("u2", PropertyType.UInt32x2) && Reader.Value_UInt32x2.Y == 2);
            Assert.True(Reader.Load() && Reader.Check("u3", PropertyType.UInt32x3) && Reader.Value_UInt32x3.Z == 3);
            Assert.True(Reader.Load() && Reader.Check("u4", PropertyType.UInt32x4) && Reader.Value_UInt32x4.W == 4);
            Assert.True(Reader.Load() && Reader.Check("s1", PropertyType.SInt32) && Reader.Value_SInt32 == -7);
            Assert.True(Reader.Load() && Reader.Check("s2", PropertyType.SInt32x2) && Reader.Value_SInt32x2.X == -1);
            Assert.True(Reader.Load() && Reader.Check("s3", PropertyType.SInt32x3) && Reader.Value_SInt32x3.Z == -3);
            Assert.True(Reader.Load() && Reader.Check("s4", PropertyType.SInt32x4) && Reader.Value_SInt32x4.W == 4);
            Assert.True(Reader.Load() && Reader.Check("f1", PropertyType.Float32) && Reader.Value_Float32 == 1.5f);
            Assert.True(Reader.Load() && Reader.Check("f2", PropertyType.Float32x2) && Reader.Value_Float32x2.Y == -2.5f);
            Assert.True(Reader.Load() && Reader.Check("f3", PropertyType.Float32x3) && Reader.Value_Float32x3.AsVector3().Z == 3);
            Assert.True(Reader.Load() && Reader.Check("f4", PropertyType.Float32x4) && Reader.Value_Float32x4.AsVector4().W == 4.5f);
            Assert.True(Reader.Load() && Reader.Check("str", PropertyType.String) && Reader.Value_String == "Room A");
            // The Save_Done terminator ends the read.
            Assert.False(Reader.Load());
        }

        [Fact]
        public void ListNotEnteredIsSkippedWholeAndEnteredListIsRead()
        {
            MemoryStream Stream = new MemoryStream();
            CPropertyStream Writer = new CPropertyStream(Stream);
            // Two elements, each closed by its own Save_Done, then Save_List_Done closes the list;
            // the count 2 is what GetListCount reports below.
            Writer.Save_List("Skipped", 2);
            Writer.Save_SInt32("Inner", 1);
            Writer.Save_Done();
            Writer.Save_SInt32("Inner", 2);
            Writer.Save_Done();
            Writer.Save_List_Done();
            Writer.Save_List("Entered", 1);
            Writer.Save_String("Name", "Door");
            Writer.Save_Done();
            Writer.Save_List_Done();
            Writer.Save_SInt32("After", 3);
            Writer.Save_Done();

            CPropertyStream Reader = new CPropertyStream(new MemoryStream(Stream.ToArray(), false));
            Assert.True(Reader.Load() && Reader.Check("Skipped", PropertyType.List));
            Assert.Equal(2u, Reader.GetListCount());
            // Loading again without HandleListBegin steps over both elements of Skipped and lands
            // on the next list.
            Assert.True(Reader.Load() && Reader.Check("Entered", PropertyType.List));
            // Entering the list makes the following Loads return the element's records.
            Reader.HandleListBegin();
            Assert.True(Reader.Load() && Reader.Check("Name", PropertyType.String) && Reader.Value_String == "Door");
            // False here marks the element's Save_Done, not the end of the stream.
            Assert.False(Reader.Load());
            // Leaving the list lets the next Load continue at the top level with After.
            Reader.HandleListEnd();
            Assert.True(Reader.Load() && Reader.Check("After", PropertyType.SInt32) && Reader.Value_SInt32 == 3);
            Assert.False(Reader.Load());
        }

        [Fact]
        public void StreamCutAtRecordBoundaryEndsTheRead()
        {
            MemoryStream Stream = new MemoryStream();
            CPropertyStream Writer = new CPropertyStream(Stream);
            // One record and no Save_Done, so the stream ends right after it.
            Writer.Save_SInt32("Only", 5);

            CPropertyStream Reader = new CPropertyStream(new MemoryStream(Stream.ToArray(), false));
            Assert.True(Reader.Load() && Reader.Value_SInt32 == 5);
            // At the end of the stream Load returns false, as it would at a terminator, and throws
            // no exception.
            Assert.False(Reader.Load());
        }

        /// <summary>
        /// One property of each kind the serializer test checks: float, int, int2, string and bool.
        /// </summary>
        public class Settings
        {
            public float Speed { get; set; }
            public int Count { get; set; }
            public int2 Size { get; set; }
            public string Title { get; set; }
            public bool Enabled { get; set; }
        }

        [Fact]
        public void SerializerRoundTripsPublicProperties()
        {
            MemoryStream Stream = new MemoryStream();
            PropertySerializer.Serialize(Stream, new Settings { Speed = 2.5f, Count = -3, Size = new int2(4, 5), Title = "Wellalor", Enabled = true });

            Settings Loaded = new Settings();
            // Deserialize fills an existing object whose properties all start at their defaults,
            // so each assert below can only pass on a value read from the stream.
            PropertySerializer.Deserialize(new MemoryStream(Stream.ToArray(), false), Loaded);
            Assert.Equal(2.5f, Loaded.Speed);
            Assert.Equal(-3, Loaded.Count);
            Assert.Equal(5, Loaded.Size.Y);
            Assert.Equal("Wellalor", Loaded.Title);
            Assert.True(Loaded.Enabled);
        }
    }
}
