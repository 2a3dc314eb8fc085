/*
 * Declares the one method callers use to get a new floorplan GameObject.
 */
using UnityEngine;

public interface IFloorplanModelProvider
{
    GameObject CreateModel();
}
