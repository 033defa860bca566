using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EffectPacker
{
    /// <summary>
    /// One effect read from a line-based .effect file (the effect is named after the file):
    ///   parameter NAME TYPE                       TYPE: float, float2, float3, float4, float4x4
    ///   shader NAME vertex|pixel FILE.glsl        followed by its own lines:
    ///       attribute GLSLNAME USAGE INDEX        vertex input; USAGE: Position, Color, TextureCoordinate
    ///       uniform PARAMETER                     one vec4 slot each (four for float4x4), in order
    ///       define NAME                           a #define for the GLSL, to build one file several ways
    ///   technique NAME VERTEXSHADER PIXELSHADER   one pass
    /// '#' starts a comment. The GLSL names each uniform by its parameter name; the packer puts the
    /// shader's uniform array and a #define for every name after the file's #version/#extension lines.
    /// </summary>
    public class EffectDescription
    {
        public class Parameter
        {
            public string Name;
            public string Type;
        }

        public class Attribute
        {
            public string Name;
            public int Usage;
            public int Index;
        }

        public class Shader
        {
            public string Name;
            public bool IsVertex;
            public string File;
            public List<Attribute> Attributes = new List<Attribute>();
            public List<string> Uniforms = new List<string>();
            public List<string> Defines = new List<string>();
            public string Code;
        }

        public class Technique
        {
            public string Name;
            public string VertexShader;
            public string PixelShader;
        }

        public string Name;
        public List<Parameter> Parameters = new List<Parameter>();
        public List<Shader> Shaders = new List<Shader>();
        public List<Technique> Techniques = new List<Technique>();

        /// <summary>
        /// VertexElementUsage values of MonoGame for the inputs the effects read.
        /// </summary>
        static readonly Dictionary<string, int> _Usages = new Dictionary<string, int>
        {
            { "Position", 0 },
            { "Color", 1 },
            { "TextureCoordinate", 2 },
        };

        public static EffectDescription Load(string File)
        {
            EffectDescription Description = new EffectDescription();
            Description.Name = Path.GetFileNameWithoutExtension(File);
            Shader Current = null;

            string[] Lines = System.IO.File.ReadAllLines(File);
            for (int i = 0; i < Lines.Length; i++)
            {
                string Line = Lines[i];
                int Comment = Line.IndexOf('#');
                if (Comment >= 0)
                    Line = Line.Substring(0, Comment);
                string[] Words = Line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (Words.Length == 0)
                    continue;

                string Where = File + "(" + (i + 1) + "): ";
                if (Words[0] == "parameter" && Words.Length == 3)
                {
                    if (SlotCount(Words[2]) == 0)
                        throw new FormatException(Where + "unknown parameter type " + Words[2]);
                    Description.Parameters.Add(new Parameter { Name = Words[1], Type = Words[2] });
                }
                else if (Words[0] == "shader" && Words.Length == 4 && (Words[2] == "vertex" || Words[2] == "pixel"))
                {
                    Current = new Shader { Name = Words[1], IsVertex = Words[2] == "vertex", File = Words[3] };
                    Description.Shaders.Add(Current);
                }
                else if (Words[0] == "attribute" && Words.Length == 4 && Current != null && Current.IsVertex)
                {
                    if (!_Usages.ContainsKey(Words[2]))
                        throw new FormatException(Where + "unknown usage " + Words[2]);
                    Current.Attributes.Add(new Attribute { Name = Words[1], Usage = _Usages[Words[2]], Index = int.Parse(Words[3]) });
                }
                else if (Words[0] == "uniform" && Words.Length == 2 && Current != null)
                {
                    if (Description.FindParameter(Words[1]) < 0)
                        throw new FormatException(Where + "undeclared parameter " + Words[1]);
                    Current.Uniforms.Add(Words[1]);
                }
                else if (Words[0] == "define" && Words.Length == 2 && Current != null)
                {
                    Current.Defines.Add(Words[1]);
                }
                else if (Words[0] == "technique" && Words.Length == 4)
                {
                    Description.Techniques.Add(new Technique { Name = Words[1], VertexShader = Words[2], PixelShader = Words[3] });
                }
                else
                {
                    throw new FormatException(Where + "cannot read \"" + Line.Trim() + "\"");
                }
            }

            foreach (Technique Technique in Description.Techniques)
            {
                int Vertex = Description.FindShader(Technique.VertexShader);
                int Pixel = Description.FindShader(Technique.PixelShader);
                if (Vertex < 0 || !Description.Shaders[Vertex].IsVertex || Pixel < 0 || Description.Shaders[Pixel].IsVertex)
                    throw new FormatException(File + ": technique " + Technique.Name + " needs a vertex and a pixel shader");
            }

            foreach (Shader Shader in Description.Shaders)
            {
                string Source = System.IO.File.ReadAllText(Path.Combine(Path.GetDirectoryName(File), Shader.File));
                Shader.Code = Description.InsertUniforms(Shader, Source);
            }
            return Description;
        }

        public int FindParameter(string Name)
        {
            return Parameters.FindIndex(P => P.Name == Name);
        }

        public int FindShader(string Name)
        {
            return Shaders.FindIndex(S => S.Name == Name);
        }

        /// <summary>
        /// How many vec4 slots a parameter of this type takes; 0 for an unknown type.
        /// </summary>
        public static int SlotCount(string Type)
        {
            switch (Type)
            {
                case "float":
                case "float2":
                case "float3":
                case "float4":
                    return 1;
                case "float4x4":
                    return 4;
            }
            return 0;
        }

        /// <summary>
        /// The name of the vec4 array MonoGame's OpenGL constant buffer uploads for this stage.
        /// </summary>
        public static string UniformArrayName(Shader Shader)
        {
            return Shader.IsVertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
        }

        /// <summary>
        /// The shader's vec4 slot count, with every uniform one after the other from slot 0.
        /// </summary>
        public int UniformSlots(Shader Shader)
        {
            int Slots = 0;
            foreach (string Uniform in Shader.Uniforms)
                Slots += SlotCount(Parameters[FindParameter(Uniform)].Type);
            return Slots;
        }

        private string InsertUniforms(Shader Shader, string Source)
        {
            StringBuilder Block = new StringBuilder();
            foreach (string Define in Shader.Defines)
                Block.Append("#define " + Define + "\n");
            if (Shader.Uniforms.Count > 0)
            {
                string Array = UniformArrayName(Shader);
                Block.Append("uniform vec4 " + Array + "[" + UniformSlots(Shader) + "];\n");

                int Slot = 0;
                foreach (string Uniform in Shader.Uniforms)
                {
                    string Type = Parameters[FindParameter(Uniform)].Type;
                    string Value;
                    switch (Type)
                    {
                        case "float": Value = Array + "[" + Slot + "].x"; break;
                        case "float2": Value = Array + "[" + Slot + "].xy"; break;
                        case "float3": Value = Array + "[" + Slot + "].xyz"; break;
                        case "float4": Value = Array + "[" + Slot + "]"; break;
                        default:
                            // EffectParameter.SetValue(Matrix) stores the matrix column by column,
                            // so the four slots are the columns of a GLSL mat4.
                            Value = "mat4(" + Array + "[" + Slot + "], " + Array + "[" + (Slot + 1) + "], " + Array + "[" + (Slot + 2) + "], " + Array + "[" + (Slot + 3) + "])";
                            break;
                    }
                    Block.Append("#define " + Uniform + " " + Value + "\n");
                    Slot += SlotCount(Type);
                }
            }

            // #version and #extension must come before anything else, so the block goes after them.
            string[] Lines = Source.Replace("\r\n", "\n").Split('\n');
            int After = 0;
            for (int i = 0; i < Lines.Length; i++)
            {
                string Trimmed = Lines[i].TrimStart();
                if (Trimmed.StartsWith("#version") || Trimmed.StartsWith("#extension"))
                    After = i + 1;
            }

            StringBuilder Code = new StringBuilder();
            for (int i = 0; i < Lines.Length; i++)
            {
                if (i == After)
                    Code.Append(Block);
                Code.Append(Lines[i]);
                if (i < Lines.Length - 1)
                    Code.Append('\n');
            }
            if (After == Lines.Length)
                Code.Append("\n").Append(Block);
            return Code.ToString();
        }
    }
}
