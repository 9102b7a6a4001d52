/*
 * Turns on a depth texture for the camera when it is not using deferred shading, both in edit mode
 * and in play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DepthEnabler : MonoBehaviour
{
    [SerializeField] private Camera mainCamera;

    private void OnEnable()
    {
        CheckDepthTextureMode();
    }

    private void Awake()
    {
        CheckDepthTextureMode();
    }

    private void CheckDepthTextureMode()
    {
        if(mainCamera == null)
        {
            mainCamera = GetComponent<Camera>();
        }

        // Under deferred shading the camera's depth mode is left as it is.
        if(mainCamera.actualRenderingPath == RenderingPath.DeferredShading)
        {
            return;
        }

        // Only a mode of None is changed, so any depth modes already requested are kept.
        if(mainCamera.depthTextureMode == DepthTextureMode.None)
        {
            mainCamera.depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
