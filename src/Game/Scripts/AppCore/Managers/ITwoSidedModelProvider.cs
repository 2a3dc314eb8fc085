using UnityEngine;

public interface ITwoSidedModelProvider
{
	Mesh GetMesh(Vector3 modelPivot, Vector3 size, float yOffset, Direction modelUp, ICropData cropData);
}
