// Stand-in for the DrawCallMinimizer plug-in: combining gives one blank material and each texture's cell in an atlas strip.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShaderProperties
{
	public bool markAsNormal;
	public string propertyName;

	public ShaderProperties(bool markAsNormal, string propertyName)
	{
		this.markAsNormal = markAsNormal;
		this.propertyName = propertyName;
	}
}

public class DrawCallMinimizerInfo
{
	public List<ShaderProperties> shaderPropertiesToLookFor = new List<ShaderProperties>();
}

public class TexturePosition
{
	public string textureName;
	public Rect position;
}

public static class TextureCombineUtility
{
	public class CombinedResult
	{
		public Material combinedMaterial;
		public TexturePosition[] texturePositions;
	}

	/// <summary>The materials' main textures, side by side in one strip of UV space.</summary>
	public static CombinedResult Combine(List<Material> combines, DrawCallMinimizerInfo info)
	{
		var names = combines.Where(m => m != null && m.mainTexture != null).Select(m => m.mainTexture.name).Distinct().ToList();
		return new CombinedResult {
			combinedMaterial = new Material(),
			texturePositions = names.Select((n, i) => new TexturePosition { textureName = n, position = new Rect((float)i / names.Count, 0f, 1f / names.Count, 1f) }).ToArray(),
		};
	}
}

public class DrawCallMinimizer : MonoBehaviour
{
	public static TexturePosition GetReferenceTexturePosition(TexturePosition[] texturePositions, string textureReference)
	{
		return texturePositions.FirstOrDefault(t => t.textureName == textureReference);
	}

	/// <summary>Would map the mesh's UVs into the atlas cell; the engine stand-in's meshes carry no UVs, so there is nothing to move.</summary>
	public static void OffsetUvs(Mesh mesh, Rect position) { }
}
