using UnityEngine;

/// <summary>
/// Cosmetic catalogues by type (only "chariot" so far). Index 0 of a catalogue is always
/// unlocked; the others are unlocked by a PlayerPrefs key.
/// </summary>
public class CosmeticsManager : MonoBehaviour
{
    /// <summary>
    /// One catalogue entry: a display name only, no art.
    /// </summary>
    [System.Serializable]
    public class Cosmetic
    {
        public string name;
    }

    public static CosmeticsManager Instance { get; private set; }

    [SerializeField] private Cosmetic[] chariotCosmetics =
    {
        new Cosmetic { name = "Oak Chariot" },
        new Cosmetic { name = "Bronze Chariot" },
        new Cosmetic { name = "Gilded Chariot" },
    };

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning($"Duplicate CosmeticsManager on {gameObject.name}, destroying this instance.");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public Cosmetic[] GetAllCosmetics(string type)
    {
        if (type == "chariot") return chariotCosmetics;
        Debug.LogWarning($"Unknown cosmetic type: {type}");
        return new Cosmetic[0];
    }

    public bool IsCosmeticUnlocked(string type, int index)
    {
        if (index < 0 || index >= GetAllCosmetics(type).Length) return false;
        return index == 0 || PlayerPrefs.GetInt(UnlockKey(type, index), 0) == 1;
    }

    public void UnlockCosmetic(string type, int index)
    {
        SetUnlocked(type, index, 1);
        Debug.Log($"Unlocked {type} cosmetic {index}");
    }

    public void LockCosmetic(string type, int index)
    {
        SetUnlocked(type, index, 0);
        Debug.Log($"Locked {type} cosmetic {index}");
    }

    private void SetUnlocked(string type, int index, int value)
    {
        PlayerPrefs.SetInt(UnlockKey(type, index), value);
        PlayerPrefs.Save();
    }

    private static string UnlockKey(string type, int index) => $"CosmeticUnlocked_{type}_{index}";
}
