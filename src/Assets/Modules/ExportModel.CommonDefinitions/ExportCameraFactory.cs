/*
 * Zenject factory taking hFov, nearClip, translate and rotate, in the same order as ExportCamera's
 * constructor.
 */
using Zenject;
using UnityEngine;

public class ExportCameraFactory : PlaceholderFactory<float, float, Vector3, Vector3, IExportCamera>
{
}
