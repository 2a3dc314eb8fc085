/*
 * Nested string dictionaries, both levels keyed by string, filled by Populate from a serialized
 * string.
 */
using System.Collections.Generic;
public interface ILocales
{
	Dictionary<string, Dictionary<string, string>> Dictionary { get; }
	void Populate (string serializedSource);
}
