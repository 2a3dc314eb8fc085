/*
 * Fills the list from JSON that is either a bare array of items or an object with an "items"
 * array, and reads each entry as a CatalogItem. Both paths install an error handler that logs
 * VariantInfo creation failures and marks them handled, so deserialization goes on past them;
 * other errors still propagate.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

public class CatalogItemList : IElementList<ICatalogItem>
{
    [JsonProperty("items", ItemConverterType = typeof(ConcreteConverter<ICatalogItem, CatalogItem>))]
    public List<ICatalogItem> Elements { get; private set; }

    public void Populate(string serializedSource)
    {
        // JToken.Parse reads the whole text only to test its shape; the chosen branch then parses
        // the text a second time.
        if (JToken.Parse(serializedSource) is JArray)
        {
            var settings = new JsonSerializerSettings();
            settings.Error = HandleVariantInfoError;

            settings.Converters.Add(new ConcreteConverter<ICatalogItem, CatalogItem>());
            Elements = JsonConvert.DeserializeObject<List<ICatalogItem>>(serializedSource, settings);
        }
        else
        {
            var settings = new JsonSerializerSettings();
            settings.Error = HandleVariantInfoError;

            JsonConvert.PopulateObject(serializedSource, this, settings);
        }
    }

    private void HandleVariantInfoError(object sender, ErrorEventArgs args)
    {
        if (args.ErrorContext.Error is VariantInfo.VariantInfoCreationException)
        {
            Logger.LogError(args.ErrorContext.Error.Message);
            args.ErrorContext.Handled = true;
        }
    }
}
