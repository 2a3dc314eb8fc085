/*
 * Loads the prefab from Resources once, caches it, and clones it on each call; a missing asset
 * throws.
 */
using System.IO;
using UnityEngine;

public class VisualModelProvider : IVisualModelProvider
{
  private const string MODEL_PATH = "VisualModelProvider/VisualModel";
  private GameObject _visualModelCache;

  public GameObject CreateModel()
  {
    if (_visualModelCache == null)
    {
      _visualModelCache = Resources.Load(MODEL_PATH) as GameObject;
    }

    // Null here means Resources.Load found nothing or the asset isn't a GameObject, so the next
    // call retries the load.
    if (_visualModelCache == null)
    {
      throw new FileNotFoundException("The file could not be found in the Resources folders.", MODEL_PATH);
    }

    return Object.Instantiate(_visualModelCache);
  }
}
