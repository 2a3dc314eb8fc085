/*
 * Toggles image effects with Ctrl+Shift+G or the inspector flag and keeps the camera in step: the
 * volume is enabled with deferred rendering when effects are on, and disabled with forward
 * rendering when they are off.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[RequireComponent(typeof(PostProcessVolume))]
public class PostProcessingSwitch : MonoBehaviour
{
    [Header("Shift+Ctrl+G To toggle ImageFX")]
    public bool imageFxActivated;

    private Camera mainCamera;

    private void Awake()
    {
        mainCamera = Camera.main;
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.G))
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    imageFxActivated = !imageFxActivated;
                }
            }
        }

        // Acts only on a mismatch, meaning forward rendering while effects are on, or any other
        // path while they are off.
        if((mainCamera.renderingPath == RenderingPath.Forward) == imageFxActivated)
        {
            GetComponent<PostProcessVolume>().enabled = imageFxActivated;
            mainCamera.renderingPath = imageFxActivated
                ? RenderingPath.DeferredShading
                : RenderingPath.Forward;
        }       
    }
}
