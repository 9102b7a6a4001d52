/*
 * Keeps a moving animal's height on the ground below it. LateUpdate runs after animation has moved
 * the transform, skips animals whose current state on Animator layer 0 matches a listed idle name,
 * and otherwise casts a ray down against groundLayers and eases the y position toward the hit
 * point plus groundOffset. The x and z positions are never changed.
 */
using UnityEngine;

public class AnimalGrounding : MonoBehaviour
{
    [Header("Ground Detection")]
    [SerializeField] private float raycastDistance = 10f;
    /// <summary>
    /// ~0 sets every bit, so by default the ray tests all layers.
    /// </summary>
    [SerializeField] private LayerMask groundLayers = ~0;

    [Header("Positioning (only used while moving)")]
    [SerializeField] private float groundOffset = 0.15f;
    [SerializeField] private float smoothing = 10f;

    [Header("Idle States")]
    [Tooltip("When the animal is in any of these states, no grounding correction will be applied")]
    [SerializeField]
    private string[] idleStates = new string[] {
        "Idle",
        "Eat",
        "LookAround"
};

    private Animator animator;

    private Vector3 targetPosition;
    private bool isGrounded;

    private void Start()
    {
        animator = GetComponent<Animator>();
    }

    private void LateUpdate()
    {
        if (animator == null)
        {
            return;
        }

        if (IsInIdleState())
        {
            // Animal is idle → don't correct position → keep animation-provided ground contact
            return;
        }

        // Only correct position when actually moving
        if (Physics.Raycast(
            transform.position + Vector3.up * 3f,
            Vector3.down,
            out RaycastHit hit,
            raycastDistance,
            groundLayers))
        {
            targetPosition = new Vector3(
                transform.position.x,
                hit.point.y + groundOffset,
                transform.position.z
            );
            isGrounded = true;
        }
        else
        {
            // With no hit the position is left unchanged this frame.
            isGrounded = false;
        }

        if (isGrounded)
        {
            // The blend factor is Time.deltaTime * smoothing; at 60 fps with smoothing 10 about
            // 0.17 of the remaining gap closes each frame, and a factor above 1 is clamped by
            // Lerp, so the move snaps.
            transform.position = Vector3.Lerp(
                transform.position,
                targetPosition,
                Time.deltaTime * smoothing
            );
        }
    }

    private bool IsInIdleState()
    {
        if (animator == null || idleStates.Length == 0)
        {
            return false;
        }

        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        string layerPrefix = "Base Layer.";
        int fullPathHash = stateInfo.fullPathHash;
        // hashStateName is empty when the state matches "Base Layer." plus its own hash text, and
        // otherwise holds the full-path hash written as decimal digits.
        string hashStateName = stateInfo.IsName(layerPrefix + fullPathHash.ToString()) ? "" : GetStateName(stateInfo);

        // Check if current state name matches any in your list
        foreach (string stateName in idleStates)
        {
            // IsName accepts a short or full path name, so "Idle" matches a state named Idle; the
            // second test compares the list entry with the hash text.
            if (stateInfo.IsName(stateName) || hashStateName == stateName)
            {
                return true;
            }
        }

        return false;
    }

    private string GetStateName(AnimatorStateInfo stateInfo)
    {
        // Returns the hash as decimal digits, not a readable state name.
        return stateInfo.fullPathHash.ToString(); // fallback if IsName fails
    }
}
