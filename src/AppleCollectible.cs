using UnityEngine;

public class AppleCollectible : MonoBehaviour
{
    [SerializeField] private HUDManager hudManager;
    [SerializeField] private AudioSource audioSource; // Reference to AudioSource on PlayerChariot
    [SerializeField] private AudioClip appleCollisionSound; // Optional, assign if not on AudioSource
    private bool isCollected;

    /// <summary>
    /// Counts only a collider tagged Player that has PlayerMovement on the same object.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !isCollected)
        {
            PlayerMovement player = other.GetComponent<PlayerMovement>();
            if (player != null)
            {
                float currentEnergy = player.GetCurrentEnergy();
                // Without an UpgradeManager, max energy 100 and an apple gain of 10 are used.
                float maxEnergy = UpgradeManager.Instance != null ? UpgradeManager.Instance.GetEnergyValue() : 100f;
                // A full player leaves the apple in place, so it can still be collected later.
                if (currentEnergy < maxEnergy)
                {
                    // Only collect if below max energy
                    int gain = UpgradeManager.Instance != null ? UpgradeManager.Instance.GetAppleEnergy() : 10;
                    // Set at once, as Destroy below is deferred to the end of the frame.
                    isCollected = true;
                    player.AddEnergy(gain);
                    // Play sound on PlayerChariot's AudioSource (spatialBlend 0)
                    if (audioSource != null && appleCollisionSound != null)
                    {
                        audioSource.PlayOneShot(appleCollisionSound);
                        Debug.Log("Apple collected - playing sound via PlayerChariot AudioSource");
                    }
                    else
                    {
                        Debug.LogError("AudioSource or AppleCollisionSound not assigned on AppleCollectible!");
                    }
                    // The apple is destroyed whether or not the sound played. A sound on another
                    // object's AudioSource keeps playing.
                    Destroy(gameObject);
                }
                else
                {
                    Debug.Log("Player at max energy - apple not collected");
                }
            }
        }
    }
}
