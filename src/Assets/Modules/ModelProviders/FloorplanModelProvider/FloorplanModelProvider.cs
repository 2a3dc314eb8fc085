/*
 * Caches the Resources prefab on its first successful load and returns a new instantiated copy on
 * every CreateModel call.
 */
using System.IO;
using UnityEngine;

public class FloorplanModelProvider : IFloorplanModelProvider
{
    private const string MODEL_PATH = "FloorplanModel";
    private GameObject _floorplanModelCache;

    public GameObject CreateModel()
    {
        if (_floorplanModelCache == null)
        {
            _floorplanModelCache = Resources.Load(MODEL_PATH) as GameObject;
        }

        // A failed load leaves the cache null, so each later call retries the load before
        // throwing.
        if (_floorplanModelCache == null)
        {
            throw new FileNotFoundException("The file could not be found in the Resources folders.", MODEL_PATH);
        }

        return Object.Instantiate(_floorplanModelCache);
    }
}
