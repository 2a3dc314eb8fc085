/*
 * Contract for requesting, through a callback, the asset bundle locations a filter selects.
 */
using System;
using System.Collections.Generic;

public interface IAssetBundleResourceLocationListRequester
{
    void Request(IAssetFilter filter, Action<List<IAssetBundleResourceLocation>> onLocationsReceived);
}
