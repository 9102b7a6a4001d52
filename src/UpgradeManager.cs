using UnityEngine;

/// <summary>
/// Three upgrades bought with Denarii: max energy, apple energy and wheel repair. Each level is
/// kept in PlayerPrefs, so the race reads the values the menu bought.
/// </summary>
public class UpgradeManager : MonoBehaviour
{
    public enum Upgrade { Energy, AppleEnergy, WheelsRepair }

    public static UpgradeManager Instance { get; private set; }

    [SerializeField] private float baseEnergy = 100f;
    [SerializeField] private float energyPerLevel = 20f;
    [SerializeField] private int energyPrice = 10;
    [SerializeField] private int baseAppleEnergy = 10;
    [SerializeField] private int appleEnergyPerLevel = 5;
    [SerializeField] private int appleEnergyPrice = 10;
    [SerializeField] private int baseWheelsRepair = 10;
    [SerializeField] private int wheelsRepairPerLevel = 5;
    [SerializeField] private int wheelsRepairPrice = 10;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning($"Duplicate UpgradeManager on {gameObject.name}, destroying this instance.");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public float GetEnergyValue() => baseEnergy + energyPerLevel * GetLevel(Upgrade.Energy);
    public int GetAppleEnergy() => baseAppleEnergy + appleEnergyPerLevel * GetLevel(Upgrade.AppleEnergy);
    public int GetWheelsRepairValue() => baseWheelsRepair + wheelsRepairPerLevel * GetLevel(Upgrade.WheelsRepair);

    public int GetLevel(Upgrade upgrade) => PlayerPrefs.GetInt(LevelKey(upgrade), 0);

    public int GetPrice(Upgrade upgrade)
    {
        switch (upgrade)
        {
            case Upgrade.Energy: return energyPrice;
            case Upgrade.AppleEnergy: return appleEnergyPrice;
            default: return wheelsRepairPrice;
        }
    }

    /// <summary>
    /// Spends the price in Denarii and raises the level; returns false with nothing changed when
    /// the Denarii are short.
    /// </summary>
    public bool BuyUpgrade(Upgrade upgrade)
    {
        if (!CurrencyManager.Instance.SpendDenarii(GetPrice(upgrade))) return false;
        PlayerPrefs.SetInt(LevelKey(upgrade), GetLevel(upgrade) + 1);
        PlayerPrefs.Save();
        return true;
    }

    public void ResetUpgrades()
    {
        foreach (Upgrade upgrade in System.Enum.GetValues(typeof(Upgrade)))
        {
            PlayerPrefs.SetInt(LevelKey(upgrade), 0);
        }
        PlayerPrefs.Save();
        Debug.Log("Upgrades reset");
    }

    // "EnergyUpgradeLevel", "AppleEnergyUpgradeLevel", "WheelsRepairUpgradeLevel".
    private static string LevelKey(Upgrade upgrade) => $"{upgrade}UpgradeLevel";
}
