using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGen
{
	/// <summary>
	/// A pass-through sprite effect in MonoGame's compiled effect format (MGFX version 10, the
	/// OpenGL profile that DesktopGL reads): one technique with one pass whose pixel shader draws
	/// texture 0 times the vertex colour. Parameters: param=Name:type, once per parameter the game
	/// sets, type one of float, float2, float3, float4, float4x4. An effect that declares
	/// MatrixTransform also gets a vertex shader that transforms by it (the game sets it before
	/// drawing); any other effect has a pixel shader only, so SpriteBatch's own vertex shader stays
	/// in place.
	/// </summary>
	public static class Mgfx
	{
		const int Version = 10;
		const int OpenGLProfile = 0;

		// EffectParameterClass and EffectParameterType values.
		const byte ClassScalar = 0, ClassVector = 1, ClassMatrix = 2, ClassObject = 3;
		const byte TypeSingle = 3, TypeTexture2D = 7;

		const string VertexShader =
@"#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

uniform vec4 vs_uniforms_vec4[4];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec4 position = vec4(dot(vs_v0, vs_uniforms_vec4[0]), dot(vs_v0, vs_uniforms_vec4[1]), dot(vs_v0, vs_uniforms_vec4[2]), dot(vs_v0, vs_uniforms_vec4[3]));
	vFrontColor = vs_v1;
	vTexCoord0 = vec4(vs_v2.xy, 0.0, 0.0);
	// posFixup (set by MonoGame) flips y for render targets and shifts by the pixel offset.
	position.y = position.y * posFixup.y;
	position.xy += posFixup.zw * position.ww;
	position.z = position.z * 2.0 - position.w;
	gl_Position = position;
}
";

		const string PixelShader =
@"#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
}
";

		struct Parameter
		{
			public string Name;
			public byte Class, Type, Rows, Columns;
		}

		public static byte[] BuildXnb(Entry entry)
		{
			var code = Build(entry);
			return Xnb.Build(new[] { Xnb.EffectReader }, w => {
				w.Write(code.Length);
				w.Write(code);
			});
		}

		public static byte[] Build(Entry entry)
		{
			var parameters = new List<Parameter>();
			// The texture the pixel shader samples; SpriteBatch binds slot 0 itself.
			parameters.Add(new Parameter { Name = "Texture", Class = ClassObject, Type = TypeTexture2D });
			var matrix = -1;
			foreach (var spec in entry.GetAll("param")) {
				var colon = spec.IndexOf(':');
				if (colon <= 0) {
					throw new InvalidDataException("param must be Name:type, got '" + spec + "'");
				}
				var p = new Parameter { Name = spec.Substring(0, colon), Type = TypeSingle, Rows = 1 };
				switch (spec.Substring(colon + 1)) {
				case "float": p.Class = ClassScalar; p.Columns = 1; break;
				case "float2": p.Class = ClassVector; p.Columns = 2; break;
				case "float3": p.Class = ClassVector; p.Columns = 3; break;
				case "float4": p.Class = ClassVector; p.Columns = 4; break;
				case "float4x4": p.Class = ClassMatrix; p.Rows = 4; p.Columns = 4; break;
				default: throw new InvalidDataException("unknown parameter type in '" + spec + "'");
				}
				if (p.Name == "MatrixTransform" && p.Class == ClassMatrix) {
					matrix = parameters.Count;
				}
				parameters.Add(p);
			}

			var body = new MemoryStream();
			using (var w = new BinaryWriter(body, new UTF8Encoding(false), true)) {
				// Constant buffers: the vertex shader's four rows of MatrixTransform.
				if (matrix >= 0) {
					w.Write(1);
					w.Write("vs_uniforms_vec4");
					w.Write((short)64);
					w.Write(1);
					w.Write(matrix);
					w.Write((ushort)0);
				} else {
					w.Write(0);
				}

				// Shaders: the pixel shader first, then the vertex shader if any.
				w.Write(matrix >= 0 ? 2 : 1);
				WriteShader(w, false, PixelShader);
				w.Write((byte)1);
				w.Write((byte)0);
				w.Write((byte)0);
				w.Write((byte)0);
				w.Write(false);
				w.Write("ps_s0");
				w.Write((byte)0);
				w.Write((byte)0);
				w.Write((byte)0);
				if (matrix >= 0) {
					WriteShader(w, true, VertexShader);
					w.Write((byte)0);
					w.Write((byte)1);
					w.Write((byte)0);
					// Attributes: name, VertexElementUsage (Position, Color, TextureCoordinate),
					// usage index, location.
					w.Write((byte)3);
					for (var i = 0; i < 3; i++) {
						w.Write("vs_v" + i);
						w.Write((byte)i);
						w.Write((byte)0);
						w.Write((short)0);
					}
				}

				w.Write(parameters.Count);
				foreach (var p in parameters) {
					w.Write(p.Class);
					w.Write(p.Type);
					w.Write(p.Name);
					w.Write("");
					w.Write(0);
					w.Write(p.Rows);
					w.Write(p.Columns);
					w.Write(0);
					w.Write(0);
					if (p.Type == TypeSingle) {
						for (var i = 0; i < p.Rows * p.Columns; i++) {
							w.Write(0f);
						}
					}
				}

				// One technique, one pass, no render states.
				w.Write(1);
				w.Write("Technique1");
				w.Write(0);
				w.Write(1);
				w.Write("Pass1");
				w.Write(0);
				w.Write(matrix >= 0 ? 1 : -1);
				w.Write(0);
				w.Write(false);
				w.Write(false);
				w.Write(false);

				w.Write(Encoding.ASCII.GetBytes("MGFX"));
			}

			var bodyBytes = body.ToArray();
			var file = new MemoryStream();
			using (var w = new BinaryWriter(file)) {
				w.Write(Encoding.ASCII.GetBytes("MGFX"));
				w.Write((byte)Version);
				w.Write((byte)OpenGLProfile);
				// The device caches effects by this key, so each effect's differs.
				w.Write(Key(entry.Name, bodyBytes));
				w.Write(bodyBytes);
			}
			return file.ToArray();
		}

		static void WriteShader(BinaryWriter w, bool vertex, string glsl)
		{
			var bytes = Encoding.ASCII.GetBytes(glsl.Replace("\r\n", "\n"));
			w.Write(vertex);
			w.Write(bytes.Length);
			w.Write(bytes);
		}

		/// <summary>
		/// FNV-1a over the asset name and the effect body.
		/// </summary>
		static int Key(string name, byte[] body)
		{
			unchecked {
				var hash = 2166136261u;
				foreach (var b in Encoding.UTF8.GetBytes(name)) {
					hash = (hash ^ b) * 16777619u;
				}
				foreach (var b in body) {
					hash = (hash ^ b) * 16777619u;
				}
				return (int)hash;
			}
		}
	}
}
