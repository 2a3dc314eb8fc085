/*
 * Deserializes an item's variants grouped by shape, along with the default variant id for each
 * group. Once Json.NET finishes, it marks one default variant in each non-empty group. Both keys
 * are required, so missing data fails deserialization before the marking step runs.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

public class ItemVariants : IItemVariants
{
	[JsonProperty(PropertyName = "defaultVariantIds", Required = Required.Always)]
	private DefaultVariantIds _defaultVariantIds;

	[JsonProperty(PropertyName = "variantsByShape", Required = Required.Always)]
	[JsonConverter(typeof(ConcreteConverter<IVariantInfoLists, VariantInfoLists>))]
	public IVariantInfoLists VariantInfoLists { get; private set; }

	[OnDeserialized]
	internal void OnDeserializedMethod(StreamingContext context)
	{
		SetDefaultVariant();
	}

	/// <summary>
	/// Works per group: the first variant whose Id equals the group's default id gets IsDefault,
	/// and with no match the first variant does. For Laid ids a, b, c and default b, only b is
	/// flagged; with default z, a is flagged. Null or empty groups are skipped, since a null Count
	/// compares as false.
	/// </summary>
	private void SetDefaultVariant()
	{
		if (VariantInfoLists.Laid?.Count > 0)
		{
			bool defaultVariantEnforced = false;
			foreach (var variantInfo in VariantInfoLists.Laid)
			{
				if (variantInfo.Id == _defaultVariantIds.Laid)
				{
					variantInfo.IsDefault = true;
					defaultVariantEnforced = true;
					break;
				}
			}

			if (!defaultVariantEnforced)
			{
				VariantInfoLists.Laid[0].IsDefault = true;
			}
		}

		if (VariantInfoLists.Hanging?.Count > 0)
		{
			bool defaultVariantEnforced = false;
			foreach (var variantInfo in VariantInfoLists.Hanging)
			{
				if (variantInfo.Id == _defaultVariantIds.Hanging)
				{
					variantInfo.IsDefault = true;
					defaultVariantEnforced = true;
					break;
				}
			}

			if (!defaultVariantEnforced)
			{
				VariantInfoLists.Hanging[0].IsDefault = true;
			}
		}
		
		if (VariantInfoLists.Mannequin?.Count > 0)
		{
			var defaultVariantEnforced = false;
			foreach (var variantInfo in VariantInfoLists.Mannequin)
			{
				if (variantInfo.Id == _defaultVariantIds.Mannequin)
				{
					variantInfo.IsDefault = true;
					defaultVariantEnforced = true;
					break;
				}
			}

			if (!defaultVariantEnforced)
			{
				VariantInfoLists.Mannequin[0].IsDefault = true;
			}
		}
	}
}

public class DefaultVariantIds
{
	[JsonProperty(PropertyName = "laid")]
	public string Laid { get; private set; }

	[JsonProperty(PropertyName = "hanging")]
	public string Hanging { get; private set; }
	
	[JsonProperty(PropertyName = "mannequin")]
	public string Mannequin { get; private set; }
}
