/*
 * Contract for requesting filtered catalog items, handed to a callback with a list of strings.
 */
using System;
using System.Collections.Generic;

public interface ICatalogItemListRequester
{
    void Request(ICatalogItemFilter filter, string provenanceId, Action<List<ICatalogItem>, List<string>> onCatalogItemsReceived);
}
