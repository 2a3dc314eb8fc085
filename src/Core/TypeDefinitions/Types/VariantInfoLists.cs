using System.Collections.Generic;
using Newtonsoft.Json;
using Zenject;
using UnityEngine;

/// <summary>
/// Model for Json of Variant Info List.
/// </summary>
public class VariantInfoLists : IVariantInfoLists {
    /// <summary>
    /// Laid list.
    /// </summary>
    [JsonProperty(PropertyName = "laid", ItemConverterType = typeof(ConcreteConverter<IVariantInfo, VariantInfo>))]
    private List<IVariantInfo> _laid;

    /// <summary>
    /// Variant info's where the Laid value is not null.
    /// </summary>
    private List<IVariantInfo> _laidWithoutNullValues;

    /// <summary>
    /// The hanging list.
    /// </summary>
    [JsonProperty(PropertyName = "hanging", ItemConverterType = typeof(ConcreteConverter<IVariantInfo, VariantInfo>))]
    private List<IVariantInfo> _hanging;

    /// <summary>
    /// Variant info's where the Hanging value is not null.
    /// </summary>
    private List<IVariantInfo> _hangingWithoutNullValues;

    [JsonProperty(PropertyName = "mannequin", ItemConverterType = typeof(ConcreteConverter<IVariantInfo, VariantInfo>))]
    private List<IVariantInfo> _mannequin;

    /// <summary>
    /// Variant info wheres the mannequin value is not null.
    /// </summary>
    private List<IVariantInfo> _mannequinWithoutNullValues;

    /// <summary>
    /// List of all variant info.
    /// </summary>
    private List<IVariantInfo> _variantInfoList;

    /// <summary>
    /// Varinat info without null values for laid.
    /// </summary>
    public List<IVariantInfo> Laid {
        get {
            // The filtered copy is built on first read and reused. When filtering returns null,
            // nothing is cached, so the source is filtered again on each read.
            if (this._laid != null && this._laidWithoutNullValues == null) {
                this._laidWithoutNullValues = this.RemoveNullValues(this._laid);
            }

            return this._laidWithoutNullValues;
        }
    }

    /// <summary>
    /// Varinat info without null values for hanging.
    /// </summary>
    public List<IVariantInfo> Hanging {
        get {
            if (this._hanging != null && this._hangingWithoutNullValues == null) {
                this._hangingWithoutNullValues = this.RemoveNullValues(this._hanging);
            }

            return this._hangingWithoutNullValues;
        }
    }

    /// <summary>
    /// Varinat info without null values for mannequin.
    /// </summary>
    public List<IVariantInfo> Mannequin {
        get {
            if (this._mannequin != null && this._mannequinWithoutNullValues == null) {
                this._mannequinWithoutNullValues = this.RemoveNullValues(this._mannequin);
            }

            return this._mannequinWithoutNullValues;
        }
    }

    /// <summary>
    /// Varinat info without null values.
    /// </summary>
    public List<IVariantInfo> All {
        // Built once in laid, hanging, mannequin order and never rebuilt. Unlike the single lists,
        // it is empty rather than null when nothing is present. For example, laid [a, null], no
        // hanging and mannequin [b] give [a, b].
        get {
            if (this._variantInfoList == null) {
                this._variantInfoList = new List<IVariantInfo>();
                if (this.Laid != null) {
                    this._variantInfoList.AddRange(this.Laid);
                }

                if (this.Hanging != null) {
                    this._variantInfoList.AddRange(this.Hanging);
                }

                if (this.Mannequin != null) {
                    this._variantInfoList.AddRange(this.Mannequin);
                }
            }

            return this._variantInfoList;
        }
    }

    /// <summary>
    /// Removes null values from list.
    /// </summary>
    /// <param name="variantInfoList">List to remove from.</param>
    /// <returns>List without null value.</returns>
    private List<IVariantInfo> RemoveNullValues(List<IVariantInfo> variantInfoList) {
        // A new list is returned, so the deserialized source lists keep their null entries.
        List<IVariantInfo> variantsWithoutNull = new List<IVariantInfo>();

        foreach (IVariantInfo variant in variantInfoList) {
            if (variant != null) {
                variantsWithoutNull.Add(variant);
            }
        }
        // An empty or all-null source yields null rather than an empty list, so callers of Laid,
        // Hanging and Mannequin must check for null in both cases.
        if (variantsWithoutNull.Count > 0) {
            return variantsWithoutNull;
        }

        return null;
    }
}
