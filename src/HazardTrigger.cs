/*
 * Passes the player's entry into this object's trigger collider to a ColumnHazardManager and logs
 * each step. Start only reports whether the manager is assigned. If it is missing, the
 * null-conditional call does nothing.
 */
using UnityEngine;

public class HazardTrigger : MonoBehaviour
{
    [SerializeField] private ColumnHazardManager hazardManager;

    void Start()
    {
        Debug.Log("[HazardTrigger] START method ran on " + gameObject.name);

        if (hazardManager == null)
        {
            Debug.LogError("[HazardTrigger] hazardManager is NULL!");
            return;
        }

        Debug.Log("[HazardTrigger] hazardManager is assigned correctly.");
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("[HazardTrigger] OnTriggerEnter called by: " + other.name +
                  " (Tag: '" + other.tag + "') | Layer: " +
                  LayerMask.LayerToName(other.gameObject.layer));

        if (other.CompareTag("Player"))
        {
            Debug.Log("[HazardTrigger] Player tag confirmed. Calling manager...");
            hazardManager?.PlayerEnteredTrigger();
        }
    }
}
