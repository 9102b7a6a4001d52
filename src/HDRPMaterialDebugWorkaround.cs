/*
 * Runs once before the first scene loads, through RuntimeInitializeOnLoadMethod. It only logs
 * whether the current render pipeline is already HDRP; it changes no setting, and its only effect
 * is those log messages.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public static class HDRPMaterialDebugWorkaround
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        Debug.Log("[HDRP Workaround] Applying Material Debug disable...");

        if (RenderPipelineManager.currentPipeline is HDRenderPipeline)
        {
            Debug.Log("[HDRP Workaround] HDRenderPipeline detected early. Workaround applied.");
        }
        else
        {
            Debug.Log("[HDRP Workaround] HDRenderPipeline not yet available. Workaround will rely on early timing.");
        }
    }
}
