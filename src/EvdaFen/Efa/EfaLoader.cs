using System.Collections.Generic;
using UnityEngine;

namespace EvdaFen.Efa
{
	/// <summary>
	/// The shaders the importer gives an avatar's materials, by the part a material covers: eyes,
	/// eyelashes, face, hair, skin, upper and lower limbs, and everything else (DefaultShader).
	/// The start sets them for the platform, then prewarms them.
	/// </summary>
	public static class EfaLoader
	{
		public static string DefaultEyeShader = "Diffuse";
		public static string DefaultEyeLashShader = "Diffuse";
		public static string DefaultFaceShader = "Diffuse";
		public static string DefaultHairShader = "Diffuse";
		public static string DefaultSkinShader = "Diffuse";
		public static string DefaultUpperLimbsShader = "Diffuse";
		public static string DefaultLowerLimbsShader = "Diffuse";
		public static string DefaultShader = "Diffuse";

		private static readonly Dictionary<string, Shader> PrewarmedShaders = new Dictionary<string, Shader>();

		/// <summary>Loads every default shader now, so the first import does not wait for them.</summary>
		public static void PrewarmShaders()
		{
			foreach (string shaderName in new[] { DefaultEyeShader, DefaultEyeLashShader, DefaultFaceShader, DefaultHairShader,
				DefaultSkinShader, DefaultUpperLimbsShader, DefaultLowerLimbsShader, DefaultShader })
			{
				GetShader(shaderName);
			}
		}

		internal static Shader GetShader(string shaderName)
		{
			lock (PrewarmedShaders)
			{
				Shader shader;
				if (!PrewarmedShaders.TryGetValue(shaderName, out shader) || shader == null)
				{
					PrewarmedShaders[shaderName] = shader = Shader.Find(shaderName);
				}
				return shader;
			}
		}

		/// <summary>
		/// The default shader for a material named after the part it covers ("Eyelash", "Hair",
		/// "UpperLimbs" ...); a name naming no part gets DefaultShader.
		/// </summary>
		internal static string GetDefaultShaderName(string materialName)
		{
			string part = (materialName ?? string.Empty).ToLowerInvariant();
			if (part.Contains("eyelash"))
				return DefaultEyeLashShader;
			if (part.Contains("eye"))
				return DefaultEyeShader;
			if (part.Contains("face"))
				return DefaultFaceShader;
			if (part.Contains("hair"))
				return DefaultHairShader;
			if (part.Contains("upperlimb"))
				return DefaultUpperLimbsShader;
			if (part.Contains("lowerlimb"))
				return DefaultLowerLimbsShader;
			if (part.Contains("skin"))
				return DefaultSkinShader;
			return DefaultShader;
		}
	}
}
