/*
 * Rotation contract: read local or world rotation, rotate relatively by Euler angles or
 * quaternion, set local rotation absolutely in either form, and RotateAxis.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Items.Behaviours
{
    public interface IRotatable
    {
        Quaternion GetLocalRotation();

        Quaternion GetWorldRotation();

        void LocalRotate(Vector3 eulerAngles);

        void LocalRotate(Quaternion localRotation);

        void SetLocalRotation(Vector3 eulerAngles);

        void SetLocalRotation(Quaternion localRotation);

        void RotateAxis();
    }
}
