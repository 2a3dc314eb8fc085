/*
 * Variant infos grouped into laid, hanging and mannequin lists, plus an All list.
 */
using System.Collections.Generic;

public interface IVariantInfoLists
{
    List<IVariantInfo> Laid { get; }

    List<IVariantInfo> Hanging { get; }

    List<IVariantInfo> Mannequin { get; }

    List<IVariantInfo> All { get; }
}
