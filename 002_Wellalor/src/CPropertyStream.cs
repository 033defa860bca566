/*
 * Reads and writes a binary sequence of typed, keyed records over one stream, with nestable lists
 * that record their byte length so a reader can skip them. Each record is a one-byte PropertyType
 * tag, a length-prefixed UTF-8 key, then the value. Save_Done writes a None tag that makes Load
 * return false. When writing, Save_List leaves a zero size field and Save_List_Done seeks back to
 * fill it in. When reading, Load buffers one record at a time into per-type fields, read back
 * through Check, the getters and the Value_ properties. A stack of open-list entries serves both
 * directions; a reader calls HandleListBegin to step into a list it just loaded and HandleListEnd
 * to leave it, and otherwise the next Load jumps over the list's contents.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Wellalor
{
    namespace Data
    {
        /// <summary>
        /// Save_List_Done and the list skipping in Load both set Position, so any stream holding a
        /// list must be seekable.
        /// </summary>
        public class CPropertyStream
        {
            /// <summary>
            /// One open list. When writing, Offset is the stream position just after the list's
            /// size field, where its contents start. When reading, it is the position just past the
            /// contents. Handled is used only when reading, and is true while the caller has
            /// stepped into the list.
            /// </summary>
            private class CListEntry
            {
                public CListEntry(uint offset, bool handled)
                {
                    Offset = offset;
                    Handled = handled;
                }

                public uint Offset;
                public bool Handled;
            }

            /// <summary>
            /// The reader and the writer wrap this one stream, so they share its Position.
            /// </summary>
            private Stream _Stream;
            private BinaryReader _BinaryReader;
            private BinaryWriter _BinaryWriter;

            private string _PropertyKey;
            /// <summary>
            /// Load resets this to None before reading, so it is None whenever Load has returned
            /// false.
            /// </summary>
            private PropertyType _PropertyType = PropertyType.None;
            /// <summary>
            /// Load refreshes only the field that matches the record it just read; the other fields
            /// keep values from earlier records.
            /// </summary>
            private uint _Value_UInt32;
            private uint2 _Value_UInt32x2;
            private uint3 _Value_UInt32x3;
            private uint4 _Value_UInt32x4;
            private int _Value_SInt32;
            private int2 _Value_SInt32x2;
            private int3 _Value_SInt32x3;
            private int4 _Value_SInt32x4;
            private float _Value_Float32;
            private float2 _Value_Float32x2;
            private float3 _Value_Float32x3;
            private float4 _Value_Float32x4;
            private string _Value_String;
            /// <summary>
            /// Element count and content byte size from the most recently loaded list header.
            /// </summary>
            private uint _Value_ListCount = 0;
            private uint _Value_ListSize = 0;
            
            /// <summary>
            /// Used as a stack with its last element as the top; reading and writing both push and
            /// pop here.
            /// </summary>
            private List<CListEntry> _ListEntryStack = new List<CListEntry>();

            public Stream BaseStream { get { return _Stream; } }
            public BinaryReader BaseBinaryReader { get { return _BinaryReader; } }
            public BinaryWriter BaseBinaryWriter { get { return _BinaryWriter; } }

            /// <summary>
            /// A BinaryReader is created only if the stream can read, and a BinaryWriter only if it
            /// can write. Load needs the reader and the Save_ methods need the writer. Both use
            /// UTF-8, which sets how keys and string values are encoded.
            /// </summary>
            public CPropertyStream(Stream Stream)
            {
                _Stream = Stream;

                if (_Stream.CanRead)
                {
                    _BinaryReader = new BinaryReader(_Stream, System.Text.Encoding.UTF8);
                }

                if (_Stream.CanWrite)
                {
                    _BinaryWriter = new BinaryWriter(_Stream, System.Text.Encoding.UTF8);
                }
            }

            /// <summary>
            /// Reads the next record into the buffered fields. Returns false when the tag byte
            /// cannot be read, for example at end of stream, or when the tag is the None
            /// terminator. A record cut off after its tag is not caught and throws from the reader,
            /// and an unknown tag throws SystemException.
            /// </summary>
            public bool Load()
            {
                _PropertyKey = null;
                _PropertyType = PropertyType.None;

                // A list on top that the caller never entered, or left through HandleListEnd, is
                // skipped here by seeking to its end. The loop keeps going down the stack, so
                // several finished lists are all dropped in one call. Example: if a list whose
                // contents end at 131 is left unhandled, the stream jumps to 131 before the next
                // tag is read.
                while (_ListEntryStack.Count > 0 && !_ListEntryStack[_ListEntryStack.Count- 1].Handled)
                {
                    _Stream.Position = _ListEntryStack[_ListEntryStack.Count - 1].Offset;
                    _ListEntryStack.RemoveAt(_ListEntryStack.Count- 1);
                }

                try
                {
                    // Any exception from ReadByte, including end of stream, ends loading with
                    // false instead of propagating.
                    _PropertyType = (PropertyType)_BinaryReader.ReadByte();
                }
                catch
                {
                    return false;
                }
     
                // None is the terminator written by Save_Done; no key follows it, so none is read.
                if (_PropertyType == PropertyType.None)
                {
                    return false;
                }

                // The key comes before the value for every type, including List.
                _PropertyKey = _BinaryReader.ReadString();

                switch (_PropertyType)
                {
                    case PropertyType.UInt32:
                        _Value_UInt32 = _BinaryReader.ReadUInt32();
                        break;

                    case PropertyType.UInt32x2:
                        _Value_UInt32x2.X = _BinaryReader.ReadUInt32();
                        _Value_UInt32x2.Y = _BinaryReader.ReadUInt32();
                        break;

                    case PropertyType.UInt32x3:
                        _Value_UInt32x3.X = _BinaryReader.ReadUInt32();
                        _Value_UInt32x3.Y = _BinaryReader.ReadUInt32();
                        _Value_UInt32x3.Z = _BinaryReader.ReadUInt32();
                        break;

                    case PropertyType.UInt32x4:
                        _Value_UInt32x4.X = _BinaryReader.ReadUInt32();
                        _Value_UInt32x4.Y = _BinaryReader.ReadUInt32();
                        _Value_UInt32x4.Z = _BinaryReader.ReadUInt32();
                        _Value_UInt32x4.W = _BinaryReader.ReadUInt32();
                        break;

                    case PropertyType.SInt32:
                        _Value_SInt32 = _BinaryReader.ReadInt32();
                        break;

                    case PropertyType.SInt32x2:
                        _Value_SInt32x2.X = _BinaryReader.ReadInt32();
                        _Value_SInt32x2.Y = _BinaryReader.ReadInt32();
                        break;

                    case PropertyType.SInt32x3:
                        _Value_SInt32x3.X = _BinaryReader.ReadInt32();
                        _Value_SInt32x3.Y = _BinaryReader.ReadInt32();
                        _Value_SInt32x3.Z = _BinaryReader.ReadInt32();
                        break;

                    case PropertyType.SInt32x4:
                        _Value_SInt32x4.X = _BinaryReader.ReadInt32();
                        _Value_SInt32x4.Y = _BinaryReader.ReadInt32();
                        _Value_SInt32x4.Z = _BinaryReader.ReadInt32();
                        _Value_SInt32x4.W = _BinaryReader.ReadInt32();
                        break;

                    case PropertyType.Float32:
                        _Value_Float32 = _BinaryReader.ReadSingle();
                        break;

                    case PropertyType.Float32x2:
                        _Value_Float32x2.X = _BinaryReader.ReadSingle();
                        _Value_Float32x2.Y = _BinaryReader.ReadSingle();
                        break;

                    case PropertyType.Float32x3:
                        _Value_Float32x3.X = _BinaryReader.ReadSingle();
                        _Value_Float32x3.Y = _BinaryReader.ReadSingle();
                        _Value_Float32x3.Z = _BinaryReader.ReadSingle();
                        break;

                    case PropertyType.Float32x4:
                        _Value_Float32x4.X = _BinaryReader.ReadSingle();
                        _Value_Float32x4.Y = _BinaryReader.ReadSingle();
                        _Value_Float32x4.Z = _BinaryReader.ReadSingle();
                        _Value_Float32x4.W = _BinaryReader.ReadSingle();
                        break;

                    case PropertyType.String:
                        _Value_String = _BinaryReader.ReadString();
                        break;

                    case PropertyType.List:
                        // Save_List writes the count as a signed int; it is read back here as the
                        // same four bytes, unsigned.
                        _Value_ListCount = _BinaryReader.ReadUInt32();
                        _Value_ListSize = _BinaryReader.ReadUInt32();
                        // Pushes the end of the list's contents as an unhandled entry. If the
                        // caller does not call HandleListBegin before the next Load, that Load
                        // seeks here and skips the list. Example: a size of 20 read with Position
                        // at 111 records an end offset of 131.
                        _ListEntryStack.Add(new CListEntry((uint)(_Stream.Position + _Value_ListSize), false));
                        break;

                    default:
                        throw new SystemException("Unrecognized property type in property stream.");
                }

                return true;
            }

            /// <summary>
            /// Call right after Load has returned a List record. This marks that newest entry as
            /// entered, so the following Loads read its children instead of skipping them. With an
            /// empty stack, the indexing throws.
            /// </summary>
            public void HandleListBegin()
            {
                _ListEntryStack[_ListEntryStack.Count - 1].Handled = true;
            }

            /// <summary>
            /// First drops nested lists that were loaded but never entered. Then it clears Handled
            /// on the list being left, so the next Load seeks to that list's end and pops it, even
            /// if not all of its children were read. Throws from the indexing if the stack holds no
            /// entered list.
            /// </summary>
            public void HandleListEnd()
            {
                while (!_ListEntryStack[_ListEntryStack.Count - 1].Handled)
                {
                    _ListEntryStack.RemoveAt(_ListEntryStack.Count - 1);
                }

                _ListEntryStack[_ListEntryStack.Count - 1].Handled = false;
            }

            /// <summary>
            /// The key is compared by string value, and both key and type must match.
            /// </summary>
            public bool Check(string ExpectedKey, PropertyType ExpectedType)
            {
                return ((_PropertyKey == ExpectedKey) && (_PropertyType == ExpectedType));
            }

            public string GetPropertyKey()
            {
                return _PropertyKey;
            }

            public PropertyType GetPropertyType()
            {
                return _PropertyType;
            }

            public UInt32 GetListCount()
            {
                // The assert runs only in debug builds; in a release build a call on a non-list
                // record returns whatever the field last held.
                System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.List);
                return _Value_ListCount;
            }

            public UInt32 GetListSize()
            {
                System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.List);
                return _Value_ListSize;
            }

            /// <summary>
            /// Every Value_ property follows the same pattern: a debug-only type assert, then the
            /// buffered field, which may come from an earlier record if the types do not match.
            /// </summary>
            public uint Value_UInt32
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.UInt32);
                    return _Value_UInt32;
                }
            }

            public uint2 Value_UInt32x2
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.UInt32x2);
                    return _Value_UInt32x2;
                }
            }

            public uint3 Value_UInt32x3
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.UInt32x3);
                    return _Value_UInt32x3;
                }
            }

            public uint4 Value_UInt32x4
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.UInt32x4);
                    return _Value_UInt32x4;
                }
            }

            public int Value_SInt32
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.SInt32);
                    return _Value_SInt32;
                }
            }

            public int2 Value_SInt32x2
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.SInt32x2);
                    return _Value_SInt32x2;
                }
            }

            public int3 Value_SInt32x3
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.SInt32x3);
                    return _Value_SInt32x3;
                }
            }

            public int4 Value_SInt32x4
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.SInt32x4);
                    return _Value_SInt32x4;
                }
            }

            public float Value_Float32
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.Float32);
                    return _Value_Float32;
                }
            }

            public float2 Value_Float32x2
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.Float32x2);
                    return _Value_Float32x2;
                }
            }

            public float3 Value_Float32x3
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.Float32x3);
                    return _Value_Float32x3;
                }
            }

            public float4 Value_Float32x4
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.Float32x4);
                    return _Value_Float32x4;
                }
            }

            public string Value_String
            {
                get
                {
                    System.Diagnostics.Debug.Assert(_PropertyType == PropertyType.String);
                    return _Value_String;
                }
            }

            /// <summary>
            /// Writes the list header with a zero size placeholder and pushes the position right
            /// after it, where the contents begin. The children are then written with the Save_
            /// methods, and the list is closed with Save_List_Done. Count comes from the caller and
            /// is not checked against the number of children written.
            /// </summary>
            public void Save_List(string Key, int Count)
            {
                _BinaryWriter.Write((byte)PropertyType.List);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Count);
                // Placeholder for the content byte size, patched by Save_List_Done.
                _BinaryWriter.Write(0u);

                // Offsets are stored as uint, so the position must stay below UInt32.MaxValue;
                // this check runs only in debug builds.
                System.Diagnostics.Debug.Assert(_BinaryWriter.BaseStream.Position < UInt32.MaxValue);
                _ListEntryStack.Add(new CListEntry((uint) _BinaryWriter.BaseStream.Position, false));
            }

            /// <summary>
            /// Closes the innermost open list, so calls must pair with Save_List in nesting order.
            /// </summary>
            public void Save_List_Done()
            {
                long PostListPosition = _BinaryWriter.BaseStream.Position;

                // The size field is the 4 bytes just before the stored offset. Example: with a
                // header ending at 111 and children ending at 131, this writes 20 at position 107
                // and then returns to 131.
                _BinaryWriter.BaseStream.Position = (_ListEntryStack[_ListEntryStack.Count - 1].Offset - 4);
                _BinaryWriter.Write((uint)(PostListPosition - _ListEntryStack[_ListEntryStack.Count - 1].Offset));

                _ListEntryStack.RemoveAt(_ListEntryStack.Count - 1);
                
                // Restores the end position so the next record follows the list rather than
                // overwriting the children.
                _BinaryWriter.BaseStream.Position = PostListPosition;
            }

            /// <summary>
            /// Each scalar and vector save writes the tag, then the key, then the components in X,
            /// Y, Z, W order, matching the reads in Load.
            /// </summary>
            public void Save_UInt32(string Key, uint Value)
            {
                _BinaryWriter.Write((byte)PropertyType.UInt32);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value);
            }

            public void Save_UInt32x2(string Key, uint2 Value)
            {
                _BinaryWriter.Write((byte)PropertyType.UInt32x2);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value.X);
                _BinaryWriter.Write(Value.Y);
            }

            public void Save_UInt32x3(string Key, uint3 Value)
            {
                _BinaryWriter.Write((byte)PropertyType.UInt32x3);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value.X);
                _BinaryWriter.Write(Value.Y);
                _BinaryWriter.Write(Value.Z);
            }

            public void Save_UInt32x4(string Key, uint4 Value)
            {
                _BinaryWriter.Write((byte)PropertyType.UInt32x4);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value.X);
                _BinaryWriter.Write(Value.Y);
                _BinaryWriter.Write(Value.Z);
                _BinaryWriter.Write(Value.W);
            }
                        
            public void Save_SInt32(string Key, int Value)
            {
                _BinaryWriter.Write((byte)PropertyType.SInt32);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value);
            }

            public void Save_SInt32x2(string Key, int2 Value)
            {
                _BinaryWriter.Write((byte)PropertyType.SInt32x2);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value.X);
                _BinaryWriter.Write(Value.Y);
            }

            public void Save_SInt32x3(string Key, int3 Value)
            {
                _BinaryWriter.Write((byte)PropertyType.SInt32x3);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value.X);
                _BinaryWriter.Write(Value.Y);
                _BinaryWriter.Write(Value.Z);
            }

            public void Save_SInt32x4(string Key, int4 Value)
            {
                _BinaryWriter.Write((byte)PropertyType.SInt32x4);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value.X);
                _BinaryWriter.Write(Value.Y);
                _BinaryWriter.Write(Value.Z);
                _BinaryWriter.Write(Value.W);
            }

            public void Save_Float32(string Key, float Value)
            {
                _BinaryWriter.Write((byte)PropertyType.Float32);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value);
            }

            public void Save_Float32x2(string Key, float2 Value)
            {
                _BinaryWriter.Write((byte)PropertyType.Float32x2);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value.X);
                _BinaryWriter.Write(Value.Y);
            }

            public void Save_Float32x3(string Key, float3 Value)
            {
                _BinaryWriter.Write((byte)PropertyType.Float32x3);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value.X);
                _BinaryWriter.Write(Value.Y);
                _BinaryWriter.Write(Value.Z);
            }

            public void Save_Float32x4(string Key, float4 Value)
            {
                _BinaryWriter.Write((byte)PropertyType.Float32x4);
                _BinaryWriter.Write(Key);
                _BinaryWriter.Write(Value.X);
                _BinaryWriter.Write(Value.Y);
                _BinaryWriter.Write(Value.Z);
                _BinaryWriter.Write(Value.W);
            }

            public void Save_String(string Key, string Value)
            {
                _BinaryWriter.Write((byte)PropertyType.String);
                _BinaryWriter.Write(Key);
                // A null value is stored as the empty string, so Load never yields null for a
                // String record.
                _BinaryWriter.Write((Value == null) ? "" : Value);
            }

            /// <summary>
            /// Writes the None tag that makes Load return false; without it, Load stops only when
            /// reading the tag fails at the end of the stream.
            /// </summary>
            public void Save_Done()
            {
                _BinaryWriter.Write((byte)PropertyType.None);
            }
        }
    }
}
