/*
 * Loads the cube and cylinder bay-part prefabs from Resources on first request, keeps each in its
 * own cache field, and returns a new clone on every call. If a load gives nothing,
 * FileNotFoundException is thrown before any clone is made. Only cube clones get their Customizer
 * materials set up.
 */
using System;
using System.IO;
using UnityEngine;

public interface IBayPartModelsProvider
{
	GameObject CreateCube();
	GameObject CreateCylinder();
}

public class BayPartModelsProvider : IBayPartModelsProvider
{
    private GameObject _cubeModelCache;
    private GameObject _cylinderModelCache;

    public GameObject CreateCube()
    {
	    // A failed load leaves the cache null, so the next call tries the load again.
	    if (_cubeModelCache == null)
	    {
		    _cubeModelCache = Resources.Load("BayPartPrefabs/BayPartCube") as GameObject;
	    }

	    if (_cubeModelCache == null)
	    {
		    throw new FileNotFoundException("The file could not be found in the Resources folders.", "BayPartPrefabs/BayPartCube");    
	    }

	    var clone = UnityEngine.Object.Instantiate(_cubeModelCache);
	    clone.GetComponent<Customizer>().InitMaterials();

	    return clone;
    }

    public GameObject CreateCylinder()
    {
	    if (_cylinderModelCache == null)
	    {
		    _cylinderModelCache = Resources.Load("BayPartPrefabs/BayPartCylinder") as GameObject;
	    }

	    if (_cylinderModelCache == null)
	    {
		    throw new FileNotFoundException("The file could not be found in the Resources folders.", "BayPartPrefabs/BayPartCylinder");    
	    }

	    return UnityEngine.Object.Instantiate(_cylinderModelCache);
    }
}
