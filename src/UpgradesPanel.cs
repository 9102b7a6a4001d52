using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The store's upgrades screen: a text and a buy button per upgrade, and a Back button to the
/// store. Show, Hide and UpdateUI use serialized fields only, because UIManager may call them
/// before this panel's first activation runs Awake.
/// </summary>
public class UpgradesPanel : MonoBehaviour
{
    [SerializeField] private TMP_Text energyText;
    [SerializeField] private Button energyBuyButton;
    [SerializeField] private TMP_Text appleEnergyText;
    [SerializeField] private Button appleEnergyBuyButton;
    [SerializeField] private TMP_Text wheelsRepairText;
    [SerializeField] private Button wheelsRepairBuyButton;
    [SerializeField] private Button backButton;
    [SerializeField] private UIManager uiManager;

    private void Awake()
    {
        // The panel stays inactive until Show, so this first-activation Awake wires the buttons
        // before any click can reach them.
        if (energyBuyButton != null) { energyBuyButton.onClick.RemoveAllListeners(); energyBuyButton.onClick.AddListener(() => Buy(UpgradeManager.Upgrade.Energy)); }
        if (appleEnergyBuyButton != null) { appleEnergyBuyButton.onClick.RemoveAllListeners(); appleEnergyBuyButton.onClick.AddListener(() => Buy(UpgradeManager.Upgrade.AppleEnergy)); }
        if (wheelsRepairBuyButton != null) { wheelsRepairBuyButton.onClick.RemoveAllListeners(); wheelsRepairBuyButton.onClick.AddListener(() => Buy(UpgradeManager.Upgrade.WheelsRepair)); }
        if (backButton != null) { backButton.onClick.RemoveAllListeners(); backButton.onClick.AddListener(OnBackClicked); }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        UpdateUI();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void UpdateUI()
    {
        if (UpgradeManager.Instance == null || CurrencyManager.Instance == null)
        {
            Debug.LogWarning("UpgradesPanel: UpgradeManager or CurrencyManager not found, not refreshed");
            return;
        }
        UpgradeManager upgrades = UpgradeManager.Instance;
        int denarii = CurrencyManager.Instance.GetDenarii();
        ShowUpgrade(UpgradeManager.Upgrade.Energy, "Max Energy", upgrades.GetEnergyValue(), energyText, energyBuyButton, denarii);
        ShowUpgrade(UpgradeManager.Upgrade.AppleEnergy, "Apple Energy", upgrades.GetAppleEnergy(), appleEnergyText, appleEnergyBuyButton, denarii);
        ShowUpgrade(UpgradeManager.Upgrade.WheelsRepair, "Wheel Repair", upgrades.GetWheelsRepairValue(), wheelsRepairText, wheelsRepairBuyButton, denarii);
    }

    private void ShowUpgrade(UpgradeManager.Upgrade upgrade, string label, float value, TMP_Text text, Button button, int denarii)
    {
        int price = UpgradeManager.Instance.GetPrice(upgrade);
        if (text != null) text.text = $"{label}: {value} (Level {UpgradeManager.Instance.GetLevel(upgrade)}) - Cost: {price} Denarii";
        // An exact balance is enough to buy.
        if (button != null) button.interactable = denarii >= price;
    }

    private void Buy(UpgradeManager.Upgrade upgrade)
    {
        int price = UpgradeManager.Instance.GetPrice(upgrade);
        if (UpgradeManager.Instance.BuyUpgrade(upgrade))
        {
            Debug.Log($"{upgrade} upgrade purchased for {price} Denarii, now level {UpgradeManager.Instance.GetLevel(upgrade)}");
        }
        UpdateUI();
        if (FindUIManager() != null) uiManager.UpdateCurrencyUI();
    }

    private void OnBackClicked()
    {
        Debug.Log("Upgrades Back button clicked!");
        if (FindUIManager() != null) uiManager.ShowStoreMenu();
    }

    private UIManager FindUIManager()
    {
        // Looked up on use: the panel's Awake may run while the scene is still being built.
        if (uiManager == null) uiManager = FindFirstObjectByType<UIManager>();
        if (uiManager == null) Debug.LogError("UIManager not found for UpgradesPanel!");
        return uiManager;
    }
}
