using UnityEngine;

/// <summary>
/// Holds the menu's two currencies: Gravitas (the "TotalGravitas" key the race writes, so race
/// earnings can be spent) and Denarii. Every change is saved at once.
/// </summary>
public class CurrencyManager : MonoBehaviour
{
    public static CurrencyManager Instance { get; private set; }

    [SerializeField] private int debugGravitasGrant = 1000;
    [SerializeField] private int debugDenariiGrant = 50;

    private int gravitas;
    private int denarii;

    private void Awake()
    {
        // A later copy, such as the one built when MainMenu loads again, destroys itself untouched.
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning($"Duplicate CurrencyManager on {gameObject.name}, destroying this instance.");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        LoadCurrency();
    }

    public void LoadCurrency()
    {
        gravitas = PlayerPrefs.GetInt("TotalGravitas", 0);
        denarii = PlayerPrefs.GetInt("Denarii", 0);
    }

    public int GetGravitas() => gravitas;
    public int GetDenarii() => denarii;

    public void AddGravitas(int amount)
    {
        gravitas += amount;
        SaveCurrency();
    }

    public void AddDenarii(int amount)
    {
        denarii += amount;
        SaveCurrency();
    }

    /// <summary>
    /// Returns false and changes nothing when the balance is short.
    /// </summary>
    public bool SpendGravitas(int amount)
    {
        if (gravitas < amount)
        {
            Debug.LogWarning($"Not enough Gravitas: {gravitas} of {amount}");
            return false;
        }
        gravitas -= amount;
        SaveCurrency();
        return true;
    }

    public bool SpendDenarii(int amount)
    {
        if (denarii < amount)
        {
            Debug.LogWarning($"Not enough Denarii: {denarii} of {amount}");
            return false;
        }
        denarii -= amount;
        SaveCurrency();
        return true;
    }

    public void ResetCurrency()
    {
        gravitas = 0;
        denarii = 0;
        SaveCurrency();
        Debug.Log("Currency reset");
    }

    /// <summary>
    /// The F test key: grants the fixed serialized amounts of both currencies.
    /// </summary>
    public void DebugAddCurrency()
    {
        gravitas += debugGravitasGrant;
        denarii += debugDenariiGrant;
        SaveCurrency();
        Debug.Log($"Debug currency added: +{debugGravitasGrant} Gravitas, +{debugDenariiGrant} Denarii");
    }

    private void SaveCurrency()
    {
        PlayerPrefs.SetInt("TotalGravitas", gravitas);
        PlayerPrefs.SetInt("Denarii", denarii);
        PlayerPrefs.Save();
    }
}
