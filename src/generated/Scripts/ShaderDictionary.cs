using System;
using System.Collections.Generic;

/// <summary>
/// Shader name of each material of a model asset bundle (shaderDictionary.txt).
/// </summary>
[Serializable]
public class ShaderDictionary
{
	public List<string> materialNames = new List<string>();

	public List<string> shaderNames = new List<string>();

	/// <summary>
	/// Parallel lists matched by index, and the first matching name wins. Returns null for missing
	/// input, an unknown material, or a shader list that is too short.
	/// </summary>
	public string GetShader(string materialName)
	{
		if (materialName == null || materialNames == null || shaderNames == null)
		{
			return null;
		}
		int index = materialNames.IndexOf(materialName);
		return index >= 0 && index < shaderNames.Count ? shaderNames[index] : null;
	}
}
