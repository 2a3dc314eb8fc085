/*
 * Root of the 2D document JSON, holding the "bays" array as Bays.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObjectAttribute(MemberSerialization.OptIn)]
public class Document2D
{
	[JsonProperty(PropertyName = "bays")]
	public List<Bay2D> Bays { get; private set; }
}
