/*
 * Typed list of elements, limited to IElement, that Populate fills from a serialized string.
 */
using System.Collections.Generic;
public interface IElementList<T> where T: IElement
{
    void Populate(string serializedSource);
    List<T> Elements { get; }
}
