/*
 * Holds the store prices of four consumables behind getters on one instance that survives scene
 * loads. Awake keeps the first copy in Instance; a later copy logs a warning and destroys its own
 * game object.
 */
using UnityEngine;

/// <summary>
/// Gravitas prices of the consumables sold in the store.
/// </summary>
public class PriceManager : MonoBehaviour
{
    public static PriceManager Instance { get; private set; }

    [SerializeField] private int nitroatsPrice = 100;
    [SerializeField] private int wheelsPrice = 100;
    [SerializeField] private int verutaPrice = 50;
    [SerializeField] private int revivesPrice = 200;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning($"Duplicate PriceManager on {gameObject.name}, destroying this instance.");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public int GetNitroatsPrice() => nitroatsPrice;
    public int GetWheelsPrice() => wheelsPrice;
    public int GetVerutaPrice() => verutaPrice;
    public int GetRevivesPrice() => revivesPrice;
}
