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
		Vector3 n = m_transform.InverseTransformDirection(Vector3.up);
		// Project in XZ plane
		Vector3 n_proj = n - n.y * Vector3.up;
		if(n_proj.sqrMagnitude > 0.5f)
		{
			n_proj.Normalize();

			// Front vector
			Vector3 z = Vector3.forward;
			if (Vector3.Dot(z, n_proj) > -1f + MathUtils.dotEpsilon)
			{
				// Rotate 
				float angle = Vector3.Angle(z, n_proj);
				Vector3 rotAxis = Vector3.Cross(z, n_proj);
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
