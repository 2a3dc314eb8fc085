/*
 * Position contract for items: read local or world position, translate relatively in either space,
 * or set an absolute position in either space.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Items.Behaviours
{
    public interface IMovable
    {
        Vector3 GetLocalPosition();

        Vector3 GetWorldPosition();

        void LocalTranslate(Vector3 localTranslation);

        void WorldTranslate(Vector3 worldTranslation);

        void SetWorldPosition(Vector3 worldPosition);

        void SetLocalPosition(Vector3 localPosition);
    }
}
