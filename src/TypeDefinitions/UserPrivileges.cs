/*
 * Reads nested privilege flags through Populate and exposes three booleans. Each is true only when
 * its whole JSON path exists and the flag is true.
 */
using Newtonsoft.Json;

public class UserPrivileges : IUserPrivileges
{
	[JsonProperty(PropertyName = "guidelines")]
	private GuidelinesPrivileges _guidelinesPrivileges;

	[JsonProperty(PropertyName = "catalog")]
	private CatalogPrivileges _catalogPrivileges;

	/// <summary>
	/// The null-conditional chain yields a nullable bool, and == true turns null into false.
	/// {"catalog":{"item":{"create":true}}} enables creation, while update and guideline editing
	/// stay false.
	/// </summary>
	public bool OthersGuidelinesWriteEnabled => _guidelinesPrivileges?.Guideline?.EditOthersGuidelines == true;

	public bool ItemCompositeUpdateEnabled => _catalogPrivileges?.ItemRelatedPrivileges?.Update == true;

	public bool ItemCompositeCreationEnabled => _catalogPrivileges?.ItemRelatedPrivileges?.Create == true;

	/// <summary>
	/// Fills this instance in place, so keys absent from a later call keep their earlier values.
	/// </summary>
	public void Populate(string serializedSource)
	{
		JsonConvert.PopulateObject(serializedSource, this);
	}

	private class CatalogPrivileges
	{
		[JsonProperty(PropertyName = "item")]
		public ItemPrivileges ItemRelatedPrivileges { get; private set; }
		
		internal class ItemPrivileges
		{
			[JsonProperty(PropertyName = "create")]
			public bool Create { get; private set; }
			
			[JsonProperty(PropertyName = "update")]
			public bool Update { get; private set; }
		}
	}

	private class GuidelinesPrivileges
	{
		[JsonProperty(PropertyName = "guideline")]
		public GuidelinePrivileges Guideline { get; private set; }
		
		internal class GuidelinePrivileges
		{	
			[JsonProperty(PropertyName = "editOthersGuidelines")]
			public bool EditOthersGuidelines { get; private set; }
		}
	}
}
