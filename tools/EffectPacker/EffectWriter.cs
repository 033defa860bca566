using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EffectPacker
{
    /// <summary>
    /// Writes an effect in the compiled form MonoGame 3.8's Effect constructor reads (MGFX
    /// version 10, OpenGL profile 0), wrapped in an XNB for ContentManager.Load&lt;Effect&gt;.
    /// Shaders list no samplers: MonoGame sets a listed sampler's texture from an effect parameter
    /// on every Apply, which would drop the textures SceneDrawer puts on GraphicsDevice.Textures
    /// before applying, so the GLSL fixes each sampler's unit itself.
    /// </summary>
    public static class EffectWriter
    {
        const int MgfxVersion = 10;
        const int OpenGLProfile = 0;
        const string EffectReaderName = "Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";

        public static byte[] WriteXnb(EffectDescription Description)
        {
            byte[] Mgfx = WriteMgfx(Description);

            MemoryStream Body = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Body, Encoding.UTF8);
            Writer.Write7BitEncodedInt(1);          // type readers
            Writer.Write(EffectReaderName);
            Writer.Write(0);                        // reader version
            Writer.Write7BitEncodedInt(0);          // shared resources
            Writer.Write7BitEncodedInt(1);          // the asset, read by type reader 1
            Writer.Write(Mgfx.Length);
            Writer.Write(Mgfx);
            Writer.Flush();

            MemoryStream Xnb = new MemoryStream();
            BinaryWriter Header = new BinaryWriter(Xnb);
            Header.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });  // DesktopGL, XNB 5, Reach, uncompressed
            Header.Write((int)(10 + Body.Length));  // whole file size
            Header.Write(Body.ToArray());
            Header.Flush();
            return Xnb.ToArray();
        }

        public static byte[] WriteMgfx(EffectDescription Description)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Stream, Encoding.UTF8);

            // One constant buffer per shader that has uniforms.
            List<int> BufferOfShader = new List<int>();
            int Buffers = 0;
            foreach (EffectDescription.Shader Shader in Description.Shaders)
                BufferOfShader.Add(Shader.Uniforms.Count > 0 ? Buffers++ : -1);

            Writer.Write(Buffers);
            foreach (EffectDescription.Shader Shader in Description.Shaders)
            {
                if (Shader.Uniforms.Count == 0)
                    continue;
                Writer.Write(EffectDescription.UniformArrayName(Shader));
                Writer.Write((short)(Description.UniformSlots(Shader) * 16));
                Writer.Write(Shader.Uniforms.Count);
                int Offset = 0;
                foreach (string Uniform in Shader.Uniforms)
                {
                    int Parameter = Description.FindParameter(Uniform);
                    Writer.Write(Parameter);
                    Writer.Write((ushort)Offset);
                    Offset += EffectDescription.SlotCount(Description.Parameters[Parameter].Type) * 16;
                }
            }

            Writer.Write(Description.Shaders.Count);
            for (int s = 0; s < Description.Shaders.Count; s++)
            {
                EffectDescription.Shader Shader = Description.Shaders[s];
                byte[] Code = Encoding.ASCII.GetBytes(Shader.Code);
                Writer.Write(Shader.IsVertex);
                Writer.Write(Code.Length);
                Writer.Write(Code);
                Writer.Write((byte)0);              // samplers
                if (BufferOfShader[s] >= 0)
                {
                    Writer.Write((byte)1);
                    Writer.Write((byte)BufferOfShader[s]);
                }
                else
                {
                    Writer.Write((byte)0);
                }
                Writer.Write((byte)Shader.Attributes.Count);
                foreach (EffectDescription.Attribute Attribute in Shader.Attributes)
                {
                    Writer.Write(Attribute.Name);
                    Writer.Write((byte)Attribute.Usage);
                    Writer.Write((byte)Attribute.Index);
                    Writer.Write((short)0);         // location, looked up by MonoGame at link time
                }
            }

            Writer.Write(Description.Parameters.Count);
            foreach (EffectDescription.Parameter Parameter in Description.Parameters)
            {
                // EffectParameterClass Scalar 0, Vector 1, Matrix 2; EffectParameterType Single 3.
                int Class = Parameter.Type == "float" ? 0 : Parameter.Type == "float4x4" ? 2 : 1;
                int Rows = Parameter.Type == "float4x4" ? 4 : 1;
                int Columns = Parameter.Type == "float4x4" ? 4 : Parameter.Type == "float" ? 1 : Parameter.Type[5] - '0';
                Writer.Write((byte)Class);
                Writer.Write((byte)3);
                Writer.Write(Parameter.Name);
                Writer.Write("");                   // semantic
                Writer.Write(0);                    // annotations
                Writer.Write((byte)Rows);
                Writer.Write((byte)Columns);
                Writer.Write(0);                    // elements
                Writer.Write(0);                    // struct members
                for (int i = 0; i < Rows * Columns; i++)
                    Writer.Write(0.0f);
            }

            Writer.Write(Description.Techniques.Count);
            foreach (EffectDescription.Technique Technique in Description.Techniques)
            {
                Writer.Write(Technique.Name);
                Writer.Write(0);                    // annotations
                Writer.Write(1);                    // passes
                Writer.Write("P0");
                Writer.Write(0);                    // annotations
                Writer.Write(Description.FindShader(Technique.VertexShader));
                Writer.Write(Description.FindShader(Technique.PixelShader));
                Writer.Write(false);                // no blend, depth or rasterizer state of its own
                Writer.Write(false);
                Writer.Write(false);
            }

            Writer.Write(Encoding.ASCII.GetBytes("MGFX"));
            Writer.Flush();
            byte[] Body = Stream.ToArray();

            MemoryStream Result = new MemoryStream();
            BinaryWriter Header = new BinaryWriter(Result);
            Header.Write(Encoding.ASCII.GetBytes("MGFX"));
            Header.Write((byte)MgfxVersion);
            Header.Write((byte)OpenGLProfile);
            // MonoGame caches effects per device by this key, so each distinct effect needs its own.
            Header.Write(Fnv1a(Body));
            Header.Write(Body);
            Header.Flush();
            return Result.ToArray();
        }

        static int Fnv1a(byte[] Data)
        {
            uint Hash = 2166136261;
            foreach (byte Byte in Data)
            {
                Hash ^= Byte;
                Hash *= 16777619;
            }
            return unchecked((int)Hash);
        }
    }
}
