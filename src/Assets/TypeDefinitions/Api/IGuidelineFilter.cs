/*
 * Element filter for guidelines, narrowing by one folder id and a list of guideline types.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
public interface IGuidelineFilter : IElementFilter
{
    string FolderId { get; }

    IList<string> GuidelineTypes { get; }
}
