/*
 * Drives a menu scene's UI: Awake wires every menu button to a handler, and each handler logs,
 * switches panels, spends currency or launches the race scene. Panel changes go through the Show
 * methods. Each one hides every panel with SetAllPanelsInactive, activates one panel and refreshes
 * the balance labels, so menus do not stack. Money moves through CurrencyManager: Gravitas is
 * spent on consumables or converted to Denarii at a fixed rate. Prices come from PriceManager,
 * while consumable counts and the chosen chariot skin are kept directly in PlayerPrefs. Update
 * polls debug keys, counts down a message timer and re-evaluates the convert button every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Main menu widgets; gravitasText and denariiText are the balance labels that UpdateCurrencyUI
    /// rewrites after every panel switch and money change.
    /// </summary>
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private Button playButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private Button storeButton;
    [SerializeField] private Button accountButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button competitionButton;
    [SerializeField] private Button buttonAppearance;
    [SerializeField] private Image panelMain;
    [SerializeField] private TMP_Text gravitasText;
    [SerializeField] private TMP_Text denariiText;

    /// <summary>
    /// Settings panel; its audio and graphics buttons only log when clicked.
    /// </summary>
    [SerializeField] private Image panelSettings;
    [SerializeField] private TMP_Text titleSettingsText;
    [SerializeField] private Button buttonAudio;
    [SerializeField] private Button buttonGraphics;
    [SerializeField] private Button buttonBack;

    /// <summary>
    /// Store panel, from which the upgrades, consumables and banker views are opened; upgradesPanel
    /// is toggled through its own Show and Hide methods rather than SetActive.
    /// </summary>
    [SerializeField] private Image panelStore;
    [SerializeField] private TMP_Text titleStoreText;
    [SerializeField] private Button buttonChariots;
    [SerializeField] private Button buttonUpgrades;
    [SerializeField] private Button buttonConsumables;
    [SerializeField] private Button buttonStoreBack;
    [SerializeField] private Button buttonBanker;
    [SerializeField] private UpgradesPanel upgradesPanel;

    /// <summary>
    /// Consumables panel: each of the four items has a label showing owned count and current price,
    /// and a buy button whose interactable state follows the player's Gravitas.
    /// </summary>
    [SerializeField] private Image panelConsumables;
    [SerializeField] private TMP_Text titleConsumablesText;
    [SerializeField] private TMP_Text nitroatsText;
    [SerializeField] private Button nitroatsBuyButton;
    [SerializeField] private TMP_Text wheelsText;
    [SerializeField] private Button wheelsBuyButton;
    [SerializeField] private TMP_Text verutaText;
    [SerializeField] private Button verutaBuyButton;
    [SerializeField] private TMP_Text revivesText;
    [SerializeField] private Button revivesBuyButton;
    [SerializeField] private Button consumablesBackButton;
    /// <summary>
    /// Hidden by Update once messageDisplayTimer runs out.
    /// </summary>
    [SerializeField] private TMP_Text consumablesMessage;
    [SerializeField] private Button closeFundsButton;

    [SerializeField] private Image panelAccount;
    [SerializeField] private TMP_Text titleAccountText;
    [SerializeField] private Button buttonLogin;
    [SerializeField] private Button buttonProfile;
    [SerializeField] private Button buttonAccountBack;

    [SerializeField] private Image panelCompetition;
    [SerializeField] private TMP_Text titleCompetitionText;
    [SerializeField] private Button buttonLeaderboard;
    [SerializeField] private Button buttonEvents;
    [SerializeField] private Button buttonCompetitionBack;

    /// <summary>
    /// Course selection; buttonViaLatina hides the menu and loads the race scene.
    /// </summary>
    [SerializeField] private Image panelCourseSelection;
    [SerializeField] private Button buttonViaLatina;
    [SerializeField] private Button buttonCourseBack;

    /// <summary>
    /// Banker panel where Gravitas is exchanged for Denarii; the exchange is confirmed through the
    /// warning panel below before any money moves.
    /// </summary>
    [SerializeField] private Image panelBanker;
    [SerializeField] private TMP_Text titleBankerText;
    [SerializeField] private Button buttonBankerBack;
    [SerializeField] private Button buttonConvert;
    [SerializeField] private Button buttonPurchase;

    /// <summary>
    /// Confirmation dialog opened on top of the banker panel, which stays active beneath it.
    /// </summary>
    [SerializeField] private Image panelConvertWarning;
    [SerializeField] private TMP_Text convertWarningText;
    [SerializeField] private Button buttonYesConvert;
    [SerializeField] private Button buttonCancel;

    [SerializeField] private Image panelAppearance;
    [SerializeField] private Button buttonChariotSkin;
    [SerializeField] private Button buttonAvatarSkin;
    [SerializeField] private Button buttonHorsesSkin;
    [SerializeField] private Button buttonAppearanceBack;

    /// <summary>
    /// Chariot skin picker: one button per chariot cosmetic is instantiated from skinButtonPrefab
    /// under skinGrid, and the child order of skinGrid must match the cosmetic array order because
    /// RefreshChariotAppearanceButtons maps children to indices by position.
    /// </summary>
    [SerializeField] private Image panelChariotAppearance;
    [SerializeField] private TMP_Text chariotAppearanceText;
    [SerializeField] private Button buttonChariotChangeAppearance;
    [SerializeField] private Button buttonChariotAppearanceBack;
    [SerializeField] private Transform skinGrid;
    [SerializeField] private GameObject skinButtonPrefab;

    /// <summary>
    /// Scene objects hidden when a course is launched; mainMenuCanvas is destroyed one frame later,
    /// just before the scene load.
    /// </summary>
    [SerializeField] private GameObject panelBackground;
    [SerializeField] private GameObject textMainTitle;
    [SerializeField] private GameObject textGravitas;
    [SerializeField] private GameObject textDenarii;
    [SerializeField] private GameObject imageFiefdomLogo;
    [SerializeField] private GameObject mainMenuCanvas;

    /// <summary>
    /// Seconds left before consumablesMessage is hidden; Update only counts it down while it is
    /// above zero.
    /// </summary>
    private float messageDisplayTimer = 0f;
    /// <summary>
    /// Set for the duration of TryPurchaseConsumable so that a call arriving while a purchase is
    /// running returns at once.
    /// </summary>
    private bool isPurchasing = false;
    /// <summary>
    /// Fixed conversion rate: 1000 Gravitas buy 10 Denarii, which is 100 Gravitas per Denarius, and
    /// partial conversions are not possible; the convert button stays disabled below 1000 Gravitas.
    /// </summary>
    private int gravitasToConvert = 1000;
    private int denariiPerConversion = 10;
    /// <summary>
    /// Chariot skin index chosen in the picker; it is loaded from the saved "ChariotSkinIndex" when
    /// the picker opens, changed by skin button clicks, and written back only on confirm.
    /// </summary>
    private int selectedSkinIndex = 0;

    /// <summary>
    /// Wires buttons, then, only when titleText is assigned, sets titles and panel colours and
    /// opens the main menu.
    /// </summary>
    void Awake()
    {
        // RemoveAllListeners clears listeners added from script before the handler is added, so
        // each button gets a single script handler; listeners set persistently in the Inspector
        // are not removed by it. Each wiring is skipped when its reference is unassigned.
        if (playButton != null) { playButton.onClick.RemoveAllListeners(); playButton.onClick.AddListener(OnPlayButtonClicked); }
        if (quitButton != null) { quitButton.onClick.RemoveAllListeners(); quitButton.onClick.AddListener(OnQuitButtonClicked); }
        if (storeButton != null) { storeButton.onClick.RemoveAllListeners(); storeButton.onClick.AddListener(OnStoreButtonClicked); }
        if (accountButton != null) { accountButton.onClick.RemoveAllListeners(); accountButton.onClick.AddListener(OnAccountButtonClicked); }
        if (settingsButton != null) { settingsButton.onClick.RemoveAllListeners(); settingsButton.onClick.AddListener(OnSettingsButtonClicked); }
        if (competitionButton != null) { competitionButton.onClick.RemoveAllListeners(); competitionButton.onClick.AddListener(OnCompetitionButtonClicked); }
        if (buttonAppearance != null) { buttonAppearance.onClick.RemoveAllListeners(); buttonAppearance.onClick.AddListener(OnButtonAppearanceClicked); }
        if (buttonAudio != null) { buttonAudio.onClick.RemoveAllListeners(); buttonAudio.onClick.AddListener(OnButtonAudioClicked); }
        if (buttonGraphics != null) { buttonGraphics.onClick.RemoveAllListeners(); buttonGraphics.onClick.AddListener(OnButtonGraphicsClicked); }
        if (buttonBack != null) { buttonBack.onClick.RemoveAllListeners(); buttonBack.onClick.AddListener(OnButtonBackClicked); }
        if (buttonChariots != null) { buttonChariots.onClick.RemoveAllListeners(); buttonChariots.onClick.AddListener(OnButtonChariotsClicked); }
        if (buttonUpgrades != null) { buttonUpgrades.onClick.RemoveAllListeners(); buttonUpgrades.onClick.AddListener(OnButtonUpgradesClicked); }
        if (buttonConsumables != null) { buttonConsumables.onClick.RemoveAllListeners(); buttonConsumables.onClick.AddListener(OnButtonConsumablesClicked); }
        if (buttonStoreBack != null) { buttonStoreBack.onClick.RemoveAllListeners(); buttonStoreBack.onClick.AddListener(OnButtonStoreBackClicked); }
        if (buttonBanker != null) { buttonBanker.onClick.RemoveAllListeners(); buttonBanker.onClick.AddListener(OnButtonBankerClicked); }
        // The lambda asks PriceManager for the price on every click rather than once here, so
        // price changes after Awake are picked up; PriceManager.Instance must exist by the time of
        // the click.
        if (nitroatsBuyButton != null) { nitroatsBuyButton.onClick.RemoveAllListeners(); nitroatsBuyButton.onClick.AddListener(() => TryPurchaseConsumable("Nitroats", PriceManager.Instance.GetNitroatsPrice())); }
        if (wheelsBuyButton != null) { wheelsBuyButton.onClick.RemoveAllListeners(); wheelsBuyButton.onClick.AddListener(() => TryPurchaseConsumable("Wheels", PriceManager.Instance.GetWheelsPrice())); }
        if (verutaBuyButton != null) { verutaBuyButton.onClick.RemoveAllListeners(); verutaBuyButton.onClick.AddListener(() => TryPurchaseConsumable("Veruta", PriceManager.Instance.GetVerutaPrice())); }
        if (revivesBuyButton != null) { revivesBuyButton.onClick.RemoveAllListeners(); revivesBuyButton.onClick.AddListener(() => TryPurchaseConsumable("Revives", PriceManager.Instance.GetRevivesPrice())); }
        if (consumablesBackButton != null) { consumablesBackButton.onClick.RemoveAllListeners(); consumablesBackButton.onClick.AddListener(OnConsumablesBackClicked); }
        if (closeFundsButton != null) { closeFundsButton.onClick.RemoveAllListeners(); closeFundsButton.onClick.AddListener(CloseInsufficientFundsPanel); }
        if (buttonLogin != null) { buttonLogin.onClick.RemoveAllListeners(); buttonLogin.onClick.AddListener(OnButtonLoginClicked); }
        if (buttonProfile != null) { buttonProfile.onClick.RemoveAllListeners(); buttonProfile.onClick.AddListener(OnButtonProfileClicked); }
        if (buttonAccountBack != null) { buttonAccountBack.onClick.RemoveAllListeners(); buttonAccountBack.onClick.AddListener(OnButtonAccountBackClicked); }
        if (buttonLeaderboard != null) { buttonLeaderboard.onClick.RemoveAllListeners(); buttonLeaderboard.onClick.AddListener(OnButtonLeaderboardClicked); }
        if (buttonEvents != null) { buttonEvents.onClick.RemoveAllListeners(); buttonEvents.onClick.AddListener(OnButtonEventsClicked); }
        if (buttonCompetitionBack != null) { buttonCompetitionBack.onClick.RemoveAllListeners(); buttonCompetitionBack.onClick.AddListener(OnButtonCompetitionBackClicked); }
        if (buttonViaLatina != null) { buttonViaLatina.onClick.RemoveAllListeners(); buttonViaLatina.onClick.AddListener(OnButtonViaLatinaClicked); }
        if (buttonCourseBack != null) { buttonCourseBack.onClick.RemoveAllListeners(); buttonCourseBack.onClick.AddListener(OnButtonCourseBackClicked); }
        if (buttonBankerBack != null) { buttonBankerBack.onClick.RemoveAllListeners(); buttonBankerBack.onClick.AddListener(OnButtonBankerBackClicked); }
        if (buttonConvert != null) { buttonConvert.onClick.RemoveAllListeners(); buttonConvert.onClick.AddListener(OnButtonConvertClicked); }
        if (buttonPurchase != null) { buttonPurchase.onClick.RemoveAllListeners(); buttonPurchase.onClick.AddListener(OnButtonPurchaseClicked); }
        if (buttonYesConvert != null) { buttonYesConvert.onClick.RemoveAllListeners(); buttonYesConvert.onClick.AddListener(OnButtonYesConvertClicked); }
        if (buttonCancel != null) { buttonCancel.onClick.RemoveAllListeners(); buttonCancel.onClick.AddListener(OnButtonCancelClicked); }
        if (buttonChariotSkin != null) { buttonChariotSkin.onClick.RemoveAllListeners(); buttonChariotSkin.onClick.AddListener(OnButtonChariotSkinClicked); }
        if (buttonAvatarSkin != null) { buttonAvatarSkin.onClick.RemoveAllListeners(); buttonAvatarSkin.onClick.AddListener(OnButtonAvatarSkinClicked); }
        if (buttonHorsesSkin != null) { buttonHorsesSkin.onClick.RemoveAllListeners(); buttonHorsesSkin.onClick.AddListener(OnButtonHorsesSkinClicked); }
        if (buttonAppearanceBack != null) { buttonAppearanceBack.onClick.RemoveAllListeners(); buttonAppearanceBack.onClick.AddListener(OnButtonAppearanceBackClicked); }
        if (buttonChariotChangeAppearance != null) { buttonChariotChangeAppearance.onClick.RemoveAllListeners(); buttonChariotChangeAppearance.onClick.AddListener(OnButtonChariotChangeAppearanceClicked); }
        if (buttonChariotAppearanceBack != null) { buttonChariotAppearanceBack.onClick.RemoveAllListeners(); buttonChariotAppearanceBack.onClick.AddListener(OnButtonChariotAppearanceBackClicked); }

        // Titles, panel colours and the initial ShowMainMenu all depend on titleText being
        // assigned; without it the listeners above are still wired, but no panel is activated from
        // here.
        if (titleText != null)
        {
            titleText.text = "Escape from Rome";
            if (titleSettingsText != null) titleSettingsText.text = "Settings";
            if (titleStoreText != null) titleStoreText.text = "Store";
            if (titleConsumablesText != null) titleConsumablesText.text = "Supplies for the road";
            if (titleAccountText != null) titleAccountText.text = "Account";
            if (titleCompetitionText != null) titleCompetitionText.text = "Competition";
            if (titleBankerText != null) titleBankerText.text = "Banker";
            if (chariotAppearanceText != null) chariotAppearanceText.text = "Select a chariot skin and confirm";
            // Panel backgrounds get alpha 0, so their images are fully transparent while still
            // serving as the objects that are switched on and off; only the convert warning keeps
            // alpha 0.8, to dim what lies behind it.
            if (panelMain != null) panelMain.color = new Color(0.1f, 0.1f, 0.1f, 0f);
            if (panelSettings != null) panelSettings.color = new Color(0.2f, 0.2f, 0.2f, 0f);
            if (panelStore != null) panelStore.color = new Color(0.15f, 0.15f, 0.15f, 0f);
            // upgradesPanel must carry an Image on the same object, because GetComponent<Image>()
            // is used without a null check.
            if (upgradesPanel != null) upgradesPanel.GetComponent<Image>().color = new Color(0.15f, 0.15f, 0.15f, 0f);
            if (panelConsumables != null) panelConsumables.color = new Color(0.15f, 0.15f, 0.15f, 0f);
            if (panelAccount != null) panelAccount.color = new Color(0.18f, 0.18f, 0.18f, 0f);
            if (panelCompetition != null) panelCompetition.color = new Color(0.12f, 0.12f, 0.12f, 0f);
            if (panelCourseSelection != null) panelCourseSelection.color = new Color(0.13f, 0.13f, 0.13f, 0f);
            if (panelBanker != null) panelBanker.color = new Color(0.15f, 0.15f, 0.15f, 0f);
            if (panelConvertWarning != null) panelConvertWarning.color = new Color(0.20f, 0.20f, 0.20f, 0.8f);
            if (panelAppearance != null) panelAppearance.color = new Color(0.15f, 0.15f, 0.15f, 0f);
            if (panelChariotAppearance != null) panelChariotAppearance.color = new Color(0.15f, 0.15f, 0.15f, 0f);

            // ShowMainMenu dereferences CurrencyManager.Instance without a null check, so that
            // singleton must already be set when this Awake runs.
            ShowMainMenu();
            // Awake order across objects is not fixed in Unity, so UpgradeManager may not exist
            // yet; the panel refresh is then skipped here and left to later calls such as
            // AddDenarii or ResetAll.
            if (upgradesPanel != null && UpgradeManager.Instance != null)
            {
                upgradesPanel.UpdateUI();
            }
            else
            {
                Debug.LogWarning("Skipping UpgradesPanel UpdateUI in Awake");
            }
        }
    }

    /// <summary>
    /// Per-frame polling of three debug keys, the message timer and the banker button state.
    /// </summary>
    void Update()
    {
        // R wipes currency, upgrades and the unlocked chariot skin at index 2 through ResetAll.
        if (Input.GetKeyDown(KeyCode.R))
        {
            ResetAll();
        }
        // F adds currency through the CurrencyManager debug hook, then refreshes both the balance
        // labels and the upgrades panel so they show the new balance.
        if (Input.GetKeyDown(KeyCode.F))
        {
            CurrencyManager.Instance.DebugAddCurrency();
            UpdateCurrencyUI();
            if (upgradesPanel != null) upgradesPanel.UpdateUI();
        }
        // U unlocks chariot cosmetic 2, the counterpart of the relock in ResetAll; if the picker
        // is open, its buttons are re-enabled in place rather than rebuilt.
        if (Input.GetKeyDown(KeyCode.U))
        {
            CosmeticsManager.Instance.UnlockCosmetic("chariot", 2);
            if (panelChariotAppearance != null && panelChariotAppearance.gameObject.activeInHierarchy)
            {
                RefreshChariotAppearanceButtons();
            }
        }
        // Example: a timer of 2 with frames of 0.016 s hides the message on the 125th frame, when
        // the value first reaches zero or below; the hide runs once because the outer check stops
        // further decrements after that.
        if (messageDisplayTimer > 0)
        {
            messageDisplayTimer -= Time.deltaTime;
            if (messageDisplayTimer <= 0 && consumablesMessage != null)
            {
                consumablesMessage.gameObject.SetActive(false);
            }
        }
        // Runs every frame so that the convert button follows Gravitas changes made anywhere, such
        // as the F key or a consumable purchase.
        UpdateBankerUI();
    }

    void OnPlayButtonClicked()
    {
        Debug.Log("Play button clicked!");
        ShowCourseSelectionMenu();
    }

    void OnQuitButtonClicked()
    {
        Debug.Log("Quit button clicked!");
        Application.Quit();
    }

    void OnStoreButtonClicked()
    {
        Debug.Log("Store button clicked!");
        ShowStoreMenu();
    }

    void OnAccountButtonClicked()
    {
        Debug.Log("Account button clicked!");
        ShowAccountMenu();
    }

    void OnSettingsButtonClicked()
    {
        Debug.Log("Settings button clicked!");
        ShowSettingsMenu();
    }

    void OnCompetitionButtonClicked()
    {
        Debug.Log("Competition button clicked!");
        ShowCompetitionMenu();
    }

    void OnButtonAppearanceClicked()
    {
        Debug.Log("Appearance button clicked!");
        ShowAppearanceMenu();
    }

    void OnButtonAudioClicked()
    {
        Debug.Log("Audio settings clicked!");
    }

    void OnButtonGraphicsClicked()
    {
        Debug.Log("Graphics settings clicked!");
    }

    void OnButtonBackClicked()
    {
        Debug.Log("Back button clicked!");
        ShowMainMenu();
    }

    void OnButtonChariotsClicked()
    {
        Debug.Log("Chariots button clicked!");
    }

    /// <summary>
    /// Only the store panel is hidden here, instead of calling SetAllPanelsInactive, and the
    /// upgrades view handles its own visibility through Show.
    /// </summary>
    void OnButtonUpgradesClicked()
    {
        Debug.Log("Upgrades button clicked!");
        if (upgradesPanel != null)
        {
            if (panelStore != null) panelStore.gameObject.SetActive(false);
            upgradesPanel.Show();
        }
        else
        {
            Debug.LogError("Cannot show Upgrades panel: upgradesPanel is null!");
        }
    }

    void OnButtonConsumablesClicked()
    {
        Debug.Log("Consumables button clicked!");
        ShowConsumablesMenu();
    }

    void OnButtonStoreBackClicked()
    {
        Debug.Log("Store Back button clicked!");
        ShowMainMenu();
    }

    void OnButtonBankerClicked()
    {
        Debug.Log("Banker button clicked!");
        ShowBankerMenu();
    }

    void OnConsumablesBackClicked()
    {
        Debug.Log("Consumables Back button clicked!");
        ShowStoreMenu();
    }

    void CloseInsufficientFundsPanel()
    {
    }

    /// <summary>
    /// Spends cost Gravitas and, only when CurrencyManager reports success, adds one to the item's
    /// saved count and refreshes the labels; the four buy buttons pass exactly the four names
    /// handled by the switch.
    /// </summary>
    void TryPurchaseConsumable(string itemName, int cost)
    {
        if (isPurchasing) return;
        isPurchasing = true;

        // The bool from SpendGravitas decides everything: on false the count and labels stay as
        // they were, and no message is shown here.
        if (CurrencyManager.Instance.SpendGravitas(cost))
        {
            switch (itemName)
            {
                case "Nitroats":
                    // A missing key reads as 3, so the very first purchase stores 4;
                    // UpdateConsumablesUI uses the same default of 3, so the displayed count and
                    // the stored count agree.
                    int nitroatsCount = PlayerPrefs.GetInt("NitroatsCount", 3) + 1;
                    PlayerPrefs.SetInt("NitroatsCount", nitroatsCount);
                    if (nitroatsText != null) nitroatsText.text = $"Nitroats: {nitroatsCount} - Cost: {PriceManager.Instance.GetNitroatsPrice()}";
                    break;
                case "Wheels":
                    int wheelCount = PlayerPrefs.GetInt("WheelCount", 3) + 1;
                    PlayerPrefs.SetInt("WheelCount", wheelCount);
                    if (wheelsText != null) wheelsText.text = $"Wheels: {wheelCount} - Cost: {PriceManager.Instance.GetWheelsPrice()}";
                    break;
                case "Veruta":
                    int verutaCount = PlayerPrefs.GetInt("VerutaCount", 3) + 1;
                    PlayerPrefs.SetInt("VerutaCount", verutaCount);
                    if (verutaText != null) verutaText.text = $"Veruta: {verutaCount} - Cost: {PriceManager.Instance.GetVerutaPrice()}";
                    break;
                case "Revives":
                    int revivesCount = PlayerPrefs.GetInt("RevivesCount", 3) + 1;
                    PlayerPrefs.SetInt("RevivesCount", revivesCount);
                    if (revivesText != null) revivesText.text = $"Revives: {revivesCount} - Cost: {PriceManager.Instance.GetRevivesPrice()}";
                    break;
            }

            Debug.Log($"{itemName} purchased for {cost} Gravitas");
            // Balance labels first, then UpdateConsumablesUI re-checks every buy button against
            // the new balance, which can disable items the player can no longer afford.
            UpdateCurrencyUI();
            UpdateConsumablesUI();
        }

        // Cleared after both the paid and the refused path so the next click is accepted.
        isPurchasing = false;
    }

    void OnButtonLoginClicked()
    {
        Debug.Log("Login button clicked!");
    }

    void OnButtonProfileClicked()
    {
        Debug.Log("Profile button clicked!");
    }

    void OnButtonAccountBackClicked()
    {
        Debug.Log("Account Back button clicked!");
        ShowSettingsMenu();
    }

    void OnButtonLeaderboardClicked()
    {
        Debug.Log("Leaderboard button clicked!");
    }

    void OnButtonEventsClicked()
    {
        Debug.Log("Events button clicked!");
    }

    void OnButtonCompetitionBackClicked()
    {
        Debug.Log("Competition Back button clicked!");
        ShowMainMenu();
    }

    /// <summary>
    /// Hides every main-menu object at once, then hands the destroy and the scene load to a
    /// coroutine so the hides take effect in this frame first.
    /// </summary>
    void OnButtonViaLatinaClicked()
    {
        Debug.Log("=== VIA LATINA BUTTON CLICKED ===");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBackground != null) panelBackground.SetActive(false);
        if (textMainTitle != null) textMainTitle.SetActive(false);
        if (textGravitas != null) textGravitas.SetActive(false);
        if (textDenarii != null) textDenarii.SetActive(false);
        if (imageFiefdomLogo != null) imageFiefdomLogo.SetActive(false);
        
        StartCoroutine(LoadViaLatinaDelayed());
    }

    System.Collections.IEnumerator LoadViaLatinaDelayed()
    {
        // Resumes on the next frame, after this click handler and the rest of the current frame
        // have finished.
        yield return null;
        
        Debug.Log("Destroying mainMenuCanvas and UIManager");
        
        if (mainMenuCanvas != null)
        {
            // Destroy is deferred to the end of the frame, so the LoadScene call below still runs
            // even if this component sits under mainMenuCanvas.
            Destroy(mainMenuCanvas);
        }
        
        Debug.Log("Loading ViaLatina scene");
        // timeScale is global and survives scene loads, so it is set back to 1 here before the
        // race scene starts.
        Time.timeScale = 1f;
        // Single mode unloads the current scene's objects, this menu included, when the new scene
        // loads.
        SceneManager.LoadScene("ViaLatina", LoadSceneMode.Single);
    }

    void OnButtonCourseBackClicked()
    {
        Debug.Log("Course Back button clicked!");
        ShowMainMenu();
    }

    void OnButtonBankerBackClicked()
    {
        Debug.Log("Banker Back button clicked!");
        ShowStoreMenu();
    }

    /// <summary>
    /// Opens the confirmation without spending anything; the N0 format adds group separators, so
    /// 1000 shows as "1,000" in cultures that use commas.
    /// </summary>
    void OnButtonConvertClicked()
    {
        Debug.Log("Convert button clicked!");
        if (panelConvertWarning != null && convertWarningText != null)
        {
            convertWarningText.text = $"NOTE: {gravitasToConvert:N0} Gravitas will be exchanged for {denariiPerConversion} Denarii. Will you convert?";
            panelConvertWarning.gameObject.SetActive(true);
        }
    }

    void OnButtonPurchaseClicked()
    {
        Debug.Log("Purchase button clicked!");
    }

    /// <summary>
    /// SpendGravitas is the actual affordability check, while the button state only gates the
    /// click. On success 1000 Gravitas are removed and 10 Denarii added; both paths close the
    /// warning and call ShowBankerMenu, which hides every panel and reopens the banker with
    /// refreshed labels.
    /// </summary>
    void OnButtonYesConvertClicked()
    {
        Debug.Log("Yes Convert button clicked!");
        if (CurrencyManager.Instance.SpendGravitas(gravitasToConvert))
        {
            CurrencyManager.Instance.AddDenarii(denariiPerConversion);
            Debug.Log($"Converted {gravitasToConvert} Gravitas to {denariiPerConversion} Denarii");
            UpdateCurrencyUI();
            UpdateBankerUI();
            if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
            ShowBankerMenu();
        }
        else
        {
            Debug.LogWarning("Not enough Gravitas to convert!");
            if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
            ShowBankerMenu();
        }
    }

    void OnButtonCancelClicked()
    {
        Debug.Log("Cancel button clicked!");
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        ShowBankerMenu();
    }

    void OnButtonChariotSkinClicked()
    {
        Debug.Log("Chariot Skin button clicked!");
        ShowChariotAppearanceMenu();
    }

    void OnButtonAvatarSkinClicked()
    {
        Debug.Log("Avatar Skin button clicked!");
    }

    void OnButtonHorsesSkinClicked()
    {
        Debug.Log("Horses Skin button clicked!");
    }

    void OnButtonAppearanceBackClicked()
    {
        Debug.Log("Appearance Back button clicked!");
        ShowMainMenu();
    }

    /// <summary>
    /// The index is checked against the current number of chariot cosmetics before saving, but not
    /// against unlock state; locked skins are kept out only because their buttons are
    /// non-interactable. PlayerPrefs.Save writes to storage immediately instead of at quit.
    /// </summary>
    void OnButtonChariotChangeAppearanceClicked()
    {
        Debug.Log("Chariot Change Appearance button clicked!");
        if (selectedSkinIndex >= 0 && selectedSkinIndex < CosmeticsManager.Instance.GetAllCosmetics("chariot").Length)
        {
            PlayerPrefs.SetInt("ChariotSkinIndex", selectedSkinIndex);
            PlayerPrefs.Save();
            Debug.Log($"Chariot skin confirmed: Index {selectedSkinIndex}");
        }
        else
        {
            Debug.LogWarning("No skin selected or invalid index!");
        }
    }

    void OnButtonChariotAppearanceBackClicked()
    {
        Debug.Log("Chariot Appearance Back button clicked!");
        ShowAppearanceMenu();
    }

    /// <summary>
    /// Shared pattern for the Show methods: hide all panels, activate one, reload currency and then
    /// refresh labels, so the labels reflect the freshly loaded values.
    /// </summary>
    public void ShowMainMenu()
    {
        Debug.Log("Showing Main Menu");
        SetAllPanelsInactive();
        if (panelMain != null) panelMain.gameObject.SetActive(true);
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    public void ShowSettingsMenu()
    {
        Debug.Log("Showing Settings Menu");
        SetAllPanelsInactive();
        if (panelSettings != null) panelSettings.gameObject.SetActive(true);
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    public void ShowStoreMenu()
    {
        Debug.Log("Showing Store Menu");
        SetAllPanelsInactive();
        if (panelStore != null) panelStore.gameObject.SetActive(true);
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    /// <summary>
    /// UpdateConsumablesUI runs only when the panel exists, since the labels and buy buttons belong
    /// to it.
    /// </summary>
    public void ShowConsumablesMenu()
    {
        Debug.Log("Showing Consumables Menu");
        SetAllPanelsInactive();
        if (panelConsumables != null)
        {
            panelConsumables.gameObject.SetActive(true);
            UpdateConsumablesUI();
        }
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    /// <summary>
    /// Unlike the store-related panels, this one skips LoadCurrency and only refreshes the labels;
    /// the competition and course selection panels do the same.
    /// </summary>
    public void ShowAccountMenu()
    {
        Debug.Log("Showing Account Menu");
        SetAllPanelsInactive();
        if (panelAccount != null) panelAccount.gameObject.SetActive(true);
        UpdateCurrencyUI();
    }

    public void ShowCompetitionMenu()
    {
        Debug.Log("Showing Competition Menu");
        SetAllPanelsInactive();
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(true);
        UpdateCurrencyUI();
    }

    public void ShowCourseSelectionMenu()
    {
        Debug.Log("Showing Course Selection Menu");
        SetAllPanelsInactive();
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(true);
        UpdateCurrencyUI();
    }

    public void ShowBankerMenu()
    {
        Debug.Log("Showing Banker Menu");
        SetAllPanelsInactive();
        if (panelBanker != null)
        {
            panelBanker.gameObject.SetActive(true);
            UpdateBankerUI();
        }
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    public void ShowAppearanceMenu()
    {
        Debug.Log("Showing Appearance Menu");
        SetAllPanelsInactive();
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(true);
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    /// <summary>
    /// Rebuilds the picker each time it opens: old buttons are destroyed and one new button is
    /// created per chariot cosmetic, with locked ones non-interactable. Destroy takes effect at the
    /// end of the frame, so old and new buttons coexist under skinGrid until then.
    /// </summary>
    public void ShowChariotAppearanceMenu()
    {
        Debug.Log("Showing Chariot Appearance Menu");
        SetAllPanelsInactive();
        if (panelChariotAppearance != null)
        {
            panelChariotAppearance.gameObject.SetActive(true);
            // Starts from the saved choice, or 0 when none has been saved.
            selectedSkinIndex = PlayerPrefs.GetInt("ChariotSkinIndex", 0);

            foreach (Transform child in skinGrid)
            {
                Destroy(child.gameObject);
            }

            var skins = CosmeticsManager.Instance.GetAllCosmetics("chariot");
            for (int i = 0; i < skins.Length; i++)
            {
                // A copy of i is captured by the lambda; the for variable is shared across
                // iterations, so capturing i directly would make every button call
                // SelectChariotSkin(skins.Length).
                int index = i;
                Button skinButton = Instantiate(skinButtonPrefab, skinGrid).GetComponent<Button>();
                TMP_Text buttonText = skinButton.GetComponentInChildren<TMP_Text>();
                if (buttonText != null) buttonText.text = skins[i].name;

                // Set button interactable based on unlock state
                skinButton.interactable = CosmeticsManager.Instance.IsCosmeticUnlocked("chariot", i);

                skinButton.onClick.AddListener(() => SelectChariotSkin(index));
            }
        }
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    /// <summary>
    /// Hides every panel, including the convert warning and the upgrades view; every Show method
    /// calls this first so that only one panel is visible afterwards.
    /// </summary>
    private void SetAllPanelsInactive()
    {
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Updates only the interactable states of existing buttons. Child position maps to cosmetic
    /// index, so child 0 is cosmetic 0, and the counter advances even past children without a
    /// Button to keep positions aligned.
    /// </summary>
    private void RefreshChariotAppearanceButtons()
    {
        if (skinGrid == null) return;
        int index = 0;
        foreach (Transform child in skinGrid)
        {
            Button button = child.GetComponent<Button>();
            if (button != null)
            {
                button.interactable = CosmeticsManager.Instance.IsCosmeticUnlocked("chariot", index);
            }
            index++;
        }
    }

    /// <summary>
    /// Convert is allowed only when Gravitas is at least gravitasToConvert: 999 leaves it disabled
    /// and 1000 enables it.
    /// </summary>
    private void UpdateBankerUI()
    {
        if (buttonConvert != null)
        {
            int gravitas = CurrencyManager.Instance.GetGravitas();
            buttonConvert.interactable = gravitas >= gravitasToConvert;
        }
    }

    /// <summary>
    /// The Gravitas label reads the "TotalGravitas" PlayerPrefs key directly, so it shows whatever
    /// was last written under that key, while Denarii is read from CurrencyManager.
    /// </summary>
    public void UpdateCurrencyUI()
    {
        if (gravitasText != null) gravitasText.text = $"Gravitas: {PlayerPrefs.GetInt("TotalGravitas", 0)}";
        if (denariiText != null) denariiText.text = $"Denarii: {CurrencyManager.Instance.GetDenarii()}";
    }

    /// <summary>
    /// Reads the balance once, then for each item sets the label from the saved count (default 3)
    /// and current price and enables the buy button when balance is at least the price; for
    /// example, 50 Gravitas against a price of 60 disables it. An item whose label is unassigned is
    /// skipped entirely, buy button included.
    /// </summary>
    private void UpdateConsumablesUI()
    {
        int currentGravitas = CurrencyManager.Instance.GetGravitas();

        if (nitroatsText != null)
        {
            int nitroatsPrice = PriceManager.Instance.GetNitroatsPrice();
            nitroatsText.text = $"Nitroats: {PlayerPrefs.GetInt("NitroatsCount", 3)} - Cost: {nitroatsPrice}";
            if (nitroatsBuyButton != null) nitroatsBuyButton.interactable = currentGravitas >= nitroatsPrice;
        }

        if (wheelsText != null)
        {
            int wheelsPrice = PriceManager.Instance.GetWheelsPrice();
            wheelsText.text = $"Wheels: {PlayerPrefs.GetInt("WheelCount", 3)} - Cost: {wheelsPrice}";
            if (wheelsBuyButton != null) wheelsBuyButton.interactable = currentGravitas >= wheelsPrice;
        }

        if (verutaText != null)
        {
            int verutaPrice = PriceManager.Instance.GetVerutaPrice();
            verutaText.text = $"Veruta: {PlayerPrefs.GetInt("VerutaCount", 3)} - Cost: {verutaPrice}";
            if (verutaBuyButton != null) verutaBuyButton.interactable = currentGravitas >= verutaPrice;
        }

        if (revivesText != null)
        {
            int revivesPrice = PriceManager.Instance.GetRevivesPrice();
            revivesText.text = $"Revives: {PlayerPrefs.GetInt("RevivesCount", 3)} - Cost: {revivesPrice}";
            if (revivesBuyButton != null) revivesBuyButton.interactable = currentGravitas >= revivesPrice;
        }
    }

    /// <summary>
    /// Entry points for other scripts to credit currency and keep the labels in step; AddDenarii
    /// also refreshes the upgrades panel, while AddGravitas does not.
    /// </summary>
    public void AddGravitas(int amount)
    {
        CurrencyManager.Instance.AddGravitas(amount);
        UpdateCurrencyUI();
    }

    public void AddDenarii(int amount)
    {
        CurrencyManager.Instance.AddDenarii(amount);
        UpdateCurrencyUI();
        if (upgradesPanel != null) upgradesPanel.UpdateUI();
    }

    /// <summary>
    /// Clears currency first, then upgrades only if UpgradeManager exists, then relocks chariot
    /// cosmetic 2, undoing the U key; the picker is refreshed only while it is open.
    /// </summary>
    private void ResetAll()
    {
        CurrencyManager.Instance.ResetCurrency();
        UpdateCurrencyUI();
        if (UpgradeManager.Instance != null) UpgradeManager.Instance.ResetUpgrades();
        if (upgradesPanel != null) upgradesPanel.UpdateUI();
        CosmeticsManager.Instance.LockCosmetic("chariot", 2);
        if (panelChariotAppearance != null && panelChariotAppearance.gameObject.activeInHierarchy)
        {
            RefreshChariotAppearanceButtons();
        }
        Debug.Log("All progress reset");
    }

    /// <summary>
    /// Called by the skin buttons; the index is re-checked against the current cosmetic list, and
    /// an out-of-range index leaves the previous selection. Only the in-memory choice changes; the
    /// confirm button saves it.
    /// </summary>
    void SelectChariotSkin(int index)
    {
        var skins = CosmeticsManager.Instance.GetAllCosmetics("chariot");
        if (index >= 0 && index < skins.Length)
        {
            selectedSkinIndex = index;
            Debug.Log($"Selected chariot skin: Index {index}");
        }
    }
}
