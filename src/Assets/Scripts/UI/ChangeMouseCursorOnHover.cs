using UnityEngine;

/// <summary>
/// Shows the link cursor while the pointer is over the object (e.g. a clickable notification); nothing is drawn.
/// </summary>
public class ChangeMouseCursorOnHover : MonoBehaviour
{
}
