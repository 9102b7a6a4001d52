using UnityEngine;

/// <summary>
/// Follows the chariot from behind and above, smoothed; the offset is in the chariot's own space.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private Vector3 offset = new Vector3(0f, 4f, -8f);
    [SerializeField] private float smoothSpeed = 5f;

    private void Start()
    {
        if (target == null)
        {
            PlayerMovement player = FindFirstObjectByType<PlayerMovement>();
            if (player != null) target = player.transform;
        }
        if (target == null)
        {
            Debug.LogError("CameraFollow has no target!");
            return;
        }
        SnapToPlayer();
    }

    private void LateUpdate()
    {
        if (target == null) return;
        transform.position = Vector3.Lerp(transform.position, target.position + target.rotation * offset, smoothSpeed * Time.deltaTime);
        transform.rotation = Quaternion.LookRotation(target.position - transform.position, Vector3.up);
    }

    public void SnapToPlayer()
    {
        if (target == null) return;
        transform.position = target.position + target.rotation * offset;
        transform.rotation = Quaternion.LookRotation(target.position - transform.position, Vector3.up);
    }
}
