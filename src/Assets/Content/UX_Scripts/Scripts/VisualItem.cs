using LORREDOR.Displayer.Scene;
using LORREDOR.Utils;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

public class VisualItem : Item
{
	public override bool CanHaveBlisterBehaviour => false;

    public override void OnDrop(Node receiver)
	{
		// Up vector in local space
		Vector3 worldUpInLocalSpace = m_transform.InverseTransformDirection(Vector3.up);
		// Project in XZ plane
		Vector3 worldUpProjOnLocalPlane = worldUpInLocalSpace - worldUpInLocalSpace.y * Vector3.up;
		// Acts only when world up lies more than 45° from local Y (its squared projection on local
		// XZ over 0.5).
		if(worldUpProjOnLocalPlane.sqrMagnitude > 0.5f)
		{
			worldUpProjOnLocalPlane.Normalize();

			// Front vector
			Vector3 forward = Vector3.forward;
			// Turns about local Y until local forward points along the projection. When they are
			// opposite the cross product vanishes, so a fixed 180° turn is used.
			if (Vector3.Dot(forward, worldUpProjOnLocalPlane) > -1f + MathUtils.dotEpsilon)
			{
				// Rotate 
				float angle = Vector3.Angle(forward, worldUpProjOnLocalPlane);
				Vector3 rotAxis = Vector3.Cross(forward, worldUpProjOnLocalPlane);
				Transform.Rotate(rotAxis, angle, Space.Self);
			}
			else
			{
				// Up is down, RotateAround to prevent impossible rotation
				Transform.Rotate(Vector3.up, 180, Space.Self);
			}
		}
	}
}
