using UnityEngine;

public interface IGlorifierModelProvider
{
	GameObject Create(Vector3 size);
}
