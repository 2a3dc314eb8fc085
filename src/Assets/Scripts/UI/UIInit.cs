using UnityEngine;

/// <summary>
/// Root of the legacy user interface, whose text fields are localized once the user interface is enabled.
/// </summary>
public class UIInit : MonoBehaviour
{
}
