/*
 * Element filter that also narrows assets to a list of 3D model ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
public interface IAssetFilter : IElementFilter
{
	IList<string> Model3dIds { get; }
}
