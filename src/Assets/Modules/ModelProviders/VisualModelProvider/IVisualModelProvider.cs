/*
 * Declares one factory call that hands callers a GameObject model.
 */
using UnityEngine;

public interface IVisualModelProvider
{
  GameObject CreateModel();
}
