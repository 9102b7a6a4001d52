using UnityEngine;

/// <summary>
/// Sets its columns falling once per race when HazardTrigger reports the player.
/// </summary>
public class ColumnHazardManager : MonoBehaviour
{
    [SerializeField] private Rigidbody[] columns;
    [SerializeField] private float pushForce = 5f;

    private bool hasTriggered;

    private void Start()
    {
        if (columns == null || columns.Length == 0)
        {
            Debug.LogWarning("No columns assigned to ColumnHazardManager!");
        }
    }

    public void PlayerEnteredTrigger()
    {
        if (hasTriggered) return;
        hasTriggered = true;
        if (columns != null)
        {
            foreach (Rigidbody column in columns)
            {
                if (column == null) continue;
                column.isKinematic = false;
                column.AddForce(column.transform.right * pushForce, ForceMode.Impulse);
            }
        }
        Debug.Log("Column hazard set off");
        GameEvents.RaiseBoostMessage("Earthquake! The columns are falling!");
    }
}
