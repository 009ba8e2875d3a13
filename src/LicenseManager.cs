/*
 * Gates the app behind a license: at startup it moves old PlayerPrefs license entries into
 * LicenseStore, loads the stored license, and either unlocks, shows the license screen, or asks a
 * server to check the key. Trial licenses are judged only against their stored expiry date, while
 * paid licenses must carry this device's identifier and are re-checked by a server POST once their
 * stored next-validation date arrives. Typed keys are regrouped live into four blocks of four
 * characters, and activation posts the key with the device identifier. On success it saves a
 * LocalLicense and calls UnlockSoftware. The fields _license, nextValidationDate and isActive
 * carry the outcome between these paths.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Text;
using System;
using UnityEngine.Networking;
using System.Globalization;

public class LicenseManager : MonoBehaviour
{
    /// <summary>
    /// Used only when PostRetrieveLicenseData parses server activation dates. TryParseStoredDate
    /// accepts a narrower list of its own.
    /// </summary>
    private readonly string[] _dateFormats = new string[] {
        "dd/MM/yy",
        "dd/MM/yyyy",
        "dd/MM/yyyy HH:mm:ss",
        "M/d/yyyy h:mm:ss tt",
        "yyyy-MM-dd",
        "yyyy-MM-dd HH:mm:ss",
        "ddd MMM dd yyyy",
        "yyyy-MM-ddTHH:mm:ss.fffZ" };
    /// <summary>
    /// Writing stored dates with the invariant culture keeps the "/" separator fixed, so a
    /// "dd/MM/yy" string reads back the same on any machine locale.
    /// </summary>
    private readonly CultureInfo invariantCulture = CultureInfo.InvariantCulture;

    // Script flags
    public bool isActive;

    /// <summary>
    /// Activation endpoint, posted to by PostLicenseKey.
    /// </summary>
    private string firebaseFunctionUrl = "https://us-central1-YOUR_PROJECT_ID.cloudfunctions.net/validateLicense";
    /// <summary>
    /// Routine re-check endpoint, posted to by PostCheckLicenseKey.
    /// </summary>
    private string checkingFunctionUrl = "https://us-central1-YOUR_PROJECT_ID.cloudfunctions.net/CheckLicenseKeyValidity";

    [Header("UI References")]
    public GameObject LicenseUI;
    public GameObject WelcomeScreen;
    public GameObject LicenseTab;
    public GameObject CheckingLicensePrompt;
    public GameObject NoInternetUI;

    [Header("Checking License Prompt")]
    public RectTransform TextresponseContainer;
    public GameObject LoadingIcon;
    public TextMeshProUGUI CheckResponseText;
    public GameObject logo;
    public GameObject checkPromptCloseBttn;

    [Header("Text Fields")]
    [SerializeField] public TMP_InputField licenseKeyInput;
    public TextMeshProUGUI formatCheckPrompt;
    public TextMeshProUGUI noInternetResponseText;

    [Header("WelcomeScreen UI")]
    public TextMeshProUGUI WelcomeTextInfo;

    [Header("LicensePill")]
    public UnityEngine.UI.Image pillBackground;
    public UnityEngine.UI.Outline pillOutline;
    public UnityEngine.UI.Image pillIndicator;
    public TextMeshProUGUI licenseStatusText;
    public TextMeshProUGUI licenseStateInfoText;

    [Header("Activate Button")]
    public Button activateBttn;
    public GameObject activateBttnSpinner;
    public TextMeshProUGUI activateButtonText;

    [Header("BusyButtons")]
    public BusyButton activateBttbUI;
    public BusyButton retryBttnUI;

    [Header("Connectivity Retry")]
    [SerializeField] private int maxRetryAttempts = 3;
    [SerializeField] private float attemptInterval = 1.2f;
    /// <summary>
    /// Upper bound, in real-time seconds, that RetryInternetFlow waits for connectivity while the
    /// retry button shows as busy.
    /// </summary>
    [SerializeField] private float minRetryButtonSpin = 1f;

    /// <summary>
    /// Parsed from the stored string or computed at activation or check time. UpdateTrialPill
    /// derives the days left from it, and the pill shows it as the next validation date for paid
    /// licenses.
    /// </summary>
    public DateTime nextValidationDate;

    private MessagePromptScript prompt;
    /// <summary>
    /// While true, HandleLicenseKeyInputFormat returns at once, so pasted text is not regrouped
    /// mid-write.
    /// </summary>
    private bool isPasting = false;
    /// <summary>
    /// Sixteen key characters plus three dashes.
    /// </summary>
    private const int MaxLength = 19;
    /// <summary>
    /// Holds the pending one-frame text write. A newer keystroke stops it, so only the latest
    /// formatted text is applied.
    /// </summary>
    private Coroutine _applyCo;
    /// <summary>
    /// Prevents a second AutoRetryConnectivity loop from starting while one is still polling.
    /// </summary>
    private bool _isConnCheckRunning;
    /// <summary>
    /// A null value means no license is held. LockSoftware with clearLicense and a fresh Load are
    /// the ways it returns to null.
    /// </summary>
    private LicenseStore.LocalLicense _license;

    // PlayerPrefs flag marking that legacy license data has been migrated
    private const string LicenseMigrationVersionKey = "LicenseMigration_v2";

    // PlayerPrefs flag marking that a trial has been used on this machine
    private const string TrialMachineKey = "TrialUsedOnMachine_v1";
    /// <summary>
    /// Reachability only reports whether a network route exists. A request can still fail with no
    /// HTTP response, which PostCheckLicenseKey handles through response code 0.
    /// </summary>
    private bool HasInternetConnection() => Application.internetReachability != NetworkReachability.NotReachable;

    /// <summary>
    /// Public so a UI button can start the retry flow.
    /// </summary>
    public void RetryInternet() => StartCoroutine(RetryInternetFlow());

    /// <summary>
    /// Custom content type with validation set to None leaves all character filtering to
    /// OnValidateKeyChar. It is hooked here so it is in place before the user can type.
    /// </summary>
    private void Awake()
    {
        licenseKeyInput.contentType = TMP_InputField.ContentType.Custom;
        licenseKeyInput.inputType = TMP_InputField.InputType.Standard;
        licenseKeyInput.lineType = TMP_InputField.LineType.SingleLine;
        licenseKeyInput.characterValidation = TMP_InputField.CharacterValidation.None;
        licenseKeyInput.richText = false;
        licenseKeyInput.onValidateInput += OnValidateKeyChar;
    }

    void Start()
    {
        // Normalize legacy PlayerPrefs data into JSON storage (and clear legacy keys).
        MigratePlayerPrefsToJsonIfNeeded();

        // Starts with the welcome screen active but the license UI hidden. LockSoftware reopens
        // the license UI when a key is needed.
        LicenseUI.SetActive(false);
        WelcomeScreen.SetActive(true);
        LicenseTab.SetActive(false);
        CheckingLicensePrompt.SetActive(false);
        // May find nothing, which is why every SendPrompt call uses the null-conditional operator.
        prompt = FindFirstObjectByType<MessagePromptScript>();

        // Migration must run first, so a legacy license is already in JSON form when it is loaded
        // here.
        _license = LicenseStore.Load();
        if (_license == null)
        {
            LockSoftware(showActiveMenu: true);
            UpdateLicensePillState(LicenseStatus.Warning, "Unlicensed", "No license found", "");
            return;
        }

        // Trial license handling
        if (_license.licenseType == "Trial")
        {
            // A trial with a missing or unreadable expiry is deleted rather than trusted, and the
            // user is sent back to the license menu.
            if (!TryParseStoredDate(_license.nextValidationDate, out nextValidationDate))
            {
                LockSoftware(showActiveMenu: true, clearLicense: true);
                return;
            }

            // Expiry is inclusive: a trial activated on day D stores D+28, runs through D+27, and
            // locks from D+28 onward.
            if (DateTime.Today >= nextValidationDate)
                ShowTrialExpiredScreen();
            else
            {
                UpdateTrialPill();
                UnlockSoftware();
            }
            return;
        }

        // Device binding: block use if license is for a different device (paid licenses only)
        if (_license.uniqueIdentifier != SystemInfo.deviceUniqueIdentifier)
        {
            UpdateLicensePillState(LicenseStatus.Error, "Device not recognized", "", "");
            LockSoftware(showActiveMenu: true);
            return;
        }

        // Validation logic for paid licenses
        bool hasStoredNextValidation = !string.IsNullOrWhiteSpace(_license.nextValidationDate);
        // Produces three cases: a date that parses, no date at all (rebuild the record from the
        // server), or a date that will not parse (ask the server to re-check).
        bool storedNextValidationIsValid = hasStoredNextValidation && TryParseStoredDate(_license.nextValidationDate, out nextValidationDate);

        if (hasStoredNextValidation && storedNextValidationIsValid)
        {
            Debug.Log($"[LicenseManager] Using stored validation date: {nextValidationDate:dd/MM/yy}");
        }
        else if (!hasStoredNextValidation)
        {
            Debug.Log("[LicenseManager] No stored validation date, refreshing license data");
            // Returns without unlocking. The coroutine unlocks or locks once the server answers.
            StartCoroutine(PostRetrieveLicenseData(_license.licenseKey, _license.uniqueIdentifier));
            return;
        }
        else
        {
            Debug.LogWarning($"[LicenseManager] Could not parse stored date '{_license.nextValidationDate}'. Checking license with server.");
            CheckLicenseKeyValidity();
            return;
        }

        // Monthly/Yearly checks, validate recheck date
        if (DateTime.Today < nextValidationDate)
        {
            UnlockSoftware();
            UpdateLicensePillState(LicenseStatus.Valid, "Licensed", "", nextValidationDate.ToString("dd/MM/yy", invariantCulture));
        }
        else
        {
            CheckLicenseKeyValidity();
        }
    }

    void Update()
    {
        // Keyboard shortcuts apply only while the license UI is shown.
        if (!LicenseUI.activeSelf) return;

        if (licenseKeyInput.isFocused && Input.GetKeyDown(KeyCode.V))
        {
            // Either Control or Command with V triggers the delayed clipboard overwrite.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                HandlePasteInput();
        }

        // Return submits whatever is in the field, the same as pressing the activate button.
        if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrEmpty(licenseKeyInput.text))
            ValidateLicenseKey();
    }

    // Brings any legacy PlayerPrefs-stored licenses into JSON system on first launch post-migration.
    // Clears PlayerPrefs data after. Sets migration version to prevent repeated migrations.
    private void MigratePlayerPrefsToJsonIfNeeded()
    {
        // A stored value of 1 marks the migration as done, and later launches skip everything
        // below.
        int migrationVersion = PlayerPrefs.GetInt(LicenseMigrationVersionKey, 0);
        if (migrationVersion == 1) return;

        // If a JSON license already exists, it wins. The migration is marked done and any legacy
        // keys are left in place.
        if (LicenseStore.Exists())
        {
            PlayerPrefs.SetInt(LicenseMigrationVersionKey, 1);
            PlayerPrefs.Save();
            return;
        }

        // The presence of "LicenseKey" alone decides whether legacy data exists. The other keys
        // fall back to defaults below.
        bool hasLegacyData = PlayerPrefs.HasKey("LicenseKey");
        if (!hasLegacyData)
        {
            // No legacy data to migrate, don't set version yet so we can migrate later if needed
            return;
        }

        Debug.Log("[LicenseManager] Migrating legacy license");

        // Missing legacy values become empty strings, except the type, which defaults to
        // "Monthly". An empty next-validation date later sends Start down the server-refresh path.
        LicenseStore.LocalLicense migratedLicense = new LicenseStore.LocalLicense
        {
            licenseKey = PlayerPrefs.GetString("LicenseKey", ""),
            uniqueIdentifier = PlayerPrefs.GetString("UniqueIdentifier", ""),
            licenseType = PlayerPrefs.GetString("LicenseType", "Monthly"),
            activationDate = PlayerPrefs.GetString("ActivationDate", ""),
            nextValidationDate = PlayerPrefs.GetString("NextValidationDate", "")
        };

        // Saved before the legacy keys are deleted, so if Save throws, the PlayerPrefs copy
        // survives for a later attempt.
        LicenseStore.Save(migratedLicense);

        // Wipe out legacy data to prevent future migration
        PlayerPrefs.DeleteKey("LicenseKey");
        PlayerPrefs.DeleteKey("UniqueIdentifier");
        PlayerPrefs.DeleteKey("LicenseType");
        PlayerPrefs.DeleteKey("ActivationDate");
        PlayerPrefs.DeleteKey("NextValidationDate");

        // Mark migration as complete
        PlayerPrefs.SetInt(LicenseMigrationVersionKey, 1);
        PlayerPrefs.Save();
        Debug.Log("[LicenseManager] Migration completed successfully");
    }

    // Detect if on this computer any other DrainPlan license had previously consumed the free trial.
    private bool HasTrialBeenUsedOnMachine() => PlayerPrefs.GetInt(TrialMachineKey, 0) == 1;
    /// <summary>
    /// This key is separate from the license file, so deleting the license on trial expiry or
    /// invalidation does not let a trial be activated again.
    /// </summary>
    private void SaveMachineTrialFlag()
    {
        PlayerPrefs.SetInt(TrialMachineKey, 1);
        PlayerPrefs.Save();
    }

    public void ValidateLicenseKey()
    {
        // Trial keys are only uppercased, while paid keys pass through FormatLicenseKey, which
        // returns an empty string unless exactly 16 usable characters remain. For example, "abcd
        // efgh-ijkl mnop" becomes "ABCD-EFGH-IJKL-MNOP".
        string rawKey = (licenseKeyInput.text ?? "").Trim();
        bool isTrialKey = IsTrialKey(rawKey);

        // For trial keys, do NOT reformat
        string formattedKey = isTrialKey ? rawKey.ToUpperInvariant() : FormatLicenseKey(rawKey);

        // An empty result also covers keys of the wrong length. A 15-character key formats to 18
        // characters and is rejected with this same message.
        if (string.IsNullOrEmpty(formattedKey))
        {
            setFormatCheckPrompt("Please enter a license key...");
            return;
        }

        // Checked here and again in HandleLicenseKeyResponse, so no request is spent on a key this
        // device cannot use.
        if (isTrialKey && HasTrialBeenUsedOnMachine())
        {
            setFormatCheckPrompt("Trial already used on this device.");
            return;
        }

        if (!HasInternetConnection())
        {
            setFormatCheckPrompt("No internet connection! Please try again...");
            return;
        }

        // Paired with SetBusy(false) at the end of PostLicenseKey, which runs whether the request
        // succeeds or fails.
        activateBttbUI.SetBusy(true);
        StartCoroutine(PostLicenseKey(formattedKey, SystemInfo.deviceUniqueIdentifier));
    }

    public void HandlePasteInput() => StartCoroutine(DelayedPaste());

    // Configure the 28-day trial offer activation; save it to disk and show results.
    private void ActivateTrial(string trialKey)
    {
        // The expiry is counted from the local date, while activationDate below is taken from UTC.
        // Near midnight the two can fall on different calendar days.
        nextValidationDate = DateTime.Today.AddDays(28);

        _license = new LicenseStore.LocalLicense
        {
            licenseKey = trialKey,
            uniqueIdentifier = SystemInfo.deviceUniqueIdentifier,
            licenseType = "Trial",
            activationDate = DateTime.UtcNow.ToString("yyyy-MM-dd", invariantCulture),
            nextValidationDate = nextValidationDate.ToString("dd/MM/yy", invariantCulture)
        };

        // The license is saved before the machine flag, and both are written before the UI
        // unlocks.
        LicenseStore.Save(_license);
        SaveMachineTrialFlag();
        UpdateTrialPill();

        prompt?.SendPrompt("28-Day Trial Activated!", overrideCurrent: false);
        UnlockSoftware();
    }

    private bool TryParseStoredDate(string dateString, out DateTime result)
    {
        // Only these three layouts are accepted. A "dd/MM/yy" value has its two-digit year
        // expanded by the invariant calendar's rule, and AssumeLocal marks the result as local
        // time so it compares directly with DateTime.Today.
        result = default;
        if (string.IsNullOrWhiteSpace(dateString)) return false;

        string[] formats = new[] { "dd/MM/yy", "dd/MM/yyyy", "yyyy-MM-dd" };
        return DateTime.TryParseExact(dateString, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out result);
    }

    private string FormatLicenseKey(string input)
    {
        // Removes spaces and dashes and uppercases the rest, then inserts a dash before every
        // fourth character. Other characters are not removed, so they count toward the length.
        input = input.Replace(" ", "").ToUpper();
        string cleanInput = input.Replace("-", "");
        StringBuilder formatted = new StringBuilder();
        for (int i = 0; i < cleanInput.Length; i++)
        {
            if (i > 0 && i % 4 == 0) formatted.Append('-');
            formatted.Append(cleanInput[i]);
        }
        // Only 16 characters produce 19. For example, "ABCD1234EFGH5678" becomes
        // "ABCD-1234-EFGH-5678", while 17 characters give 21 and are rejected as empty.
        return (formatted.Length == MaxLength) ? formatted.ToString() : string.Empty;
    }

    private void UnlockSoftware()
    {
        // isActive is the flag other scripts can read to decide whether the software is usable.
        isActive = true;
        logo.SetActive(true);

        // Trials show days left, and paid licenses show the current nextValidationDate, so that
        // field must be set before this call.
        if (_license != null && _license.licenseType == "Trial")
            UpdateTrialPill();
        else
            UpdateLicensePillState(LicenseStatus.Valid, "Licensed", "", nextValidationDate.ToString("dd/MM/yy"));

        LicenseUI.SetActive(false);
    }

    private void LockSoftware(bool showActiveMenu = true, bool clearLicense = false)
    {
        // Deletes both the stored file and the in-memory copy, so the next Start treats the user
        // as unlicensed.
        if (clearLicense) { LicenseStore.Delete(); _license = null; }

        isActive = false;
        logo.SetActive(false);

        // Callers pass false when the checking prompt must stay visible with an error message, so
        // the license menu does not open over it.
        if (showActiveMenu)
        {
            LicenseUI.SetActive(true);
            WelcomeScreen.SetActive(true);
            LicenseTab.SetActive(false);
        }
    }

    // Routine validation check
    private IEnumerator PostCheckLicenseKey(string licenseKey, string deviceUniqueIdentifier)
    {
        // Height for one line of text
        TextresponseContainer.sizeDelta = new Vector2(TextresponseContainer.sizeDelta.x, 47f);
        checkPromptCloseBttn.SetActive(false);
        CheckingLicensePrompt.SetActive(true);
        LoadingIcon.SetActive(true);

        CheckResponseText.text = $"<size=120%><b><color=#4A90E2>Validating your license…</color></b></size>";

        // The same two-field JSON body is sent to all three endpoints.
        string jsonBody = "{\"licenseKey\":\"" + licenseKey + "\",\"uniqueIdentifier\":\"" + deviceUniqueIdentifier + "\"}";

        var www = new UnityWebRequest(checkingFunctionUrl, "POST")
        {
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonBody)),
            downloadHandler = new DownloadHandlerBuffer()
        };
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();
        // The extra two seconds keep the spinner visible after the response arrives, whatever the
        // outcome.
        yield return new WaitForSeconds(2f);
        LoadingIcon.SetActive(false);

        if (www.result == UnityWebRequest.Result.Success)
        {
            HandleLicenseCheckResponse(www.downloadHandler.text);
        }
        else
        {
            // Network errors
            if (www.responseCode == 0)
            {
                Debug.LogWarning("[LicenseManager] Lost connection during check");
                CheckingLicensePrompt.SetActive(false);
                NoInternetUI.SetActive(true);
                UpdateLicensePillState(LicenseStatus.Warning, "License Check In Progress");
            }
            else // When response is received
            {
                // Login prompt height for 3lines
                TextresponseContainer.sizeDelta = new Vector2(TextresponseContainer.sizeDelta.x, 75f);
                // 404 shows the key masked to its last four characters, 403 reports use on another
                // computer, and any other code gets a generic message.
                if (www.responseCode == 404)
                {
                    string maskedLicenseKey = MaskLicenseKey(licenseKey);
                    CheckResponseText.text = $"<size=120%><b>License: <color=#FF7F7F>{maskedLicenseKey}</color></b></size>\n\n" + "License could not be verified.\nPlease contact <b>support@licensing.example</b> for assistance.";
                }
                else if (www.responseCode == 403)
                {
                    CheckResponseText.text = $"<size=120%><b><color=#FFB347>This license is already in use on another computer.</color></b></size>\n\n" + "Each license can be used on one computer at a time.\nIf you need help moving your license, please contact <b>support@licensing.example</b>.";
                }
                else
                {
                    CheckResponseText.text = $"<size=120%><b><color=#7F8C8D>Couldn’t verify license.</color></b></size>\n" + "For help, contact <b>support@licensing.example</b>.";
                }

                Debug.LogWarning($"[LicenseManager] Routine check FAILURE: HTTP/{www.responseCode}");

                // Locks without opening the license menu and keeps the stored license. The close
                // button is revealed so the user can dismiss the message.
                LockSoftware(false);
                checkPromptCloseBttn.SetActive(true);
            }
        }
    }

    // Activation check
    private IEnumerator PostLicenseKey(string licenseKey, string deviceUniqueIdentifier)
    {
        string jsonBody = "{\"licenseKey\":\"" + licenseKey + "\",\"uniqueIdentifier\":\"" + deviceUniqueIdentifier + "\"}";
        var www = new UnityWebRequest(firebaseFunctionUrl, "POST") { uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonBody)), downloadHandler = new DownloadHandlerBuffer() };
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        // Success covers any 2xx reply. HandleLicenseKeyResponse then reads the body text itself
        // to decide whether the key was accepted.
        if (www.result == UnityWebRequest.Result.Success)
        {
            HandleLicenseKeyResponse(www.downloadHandler.text);
        }
        else
        {
            // Only 404 gets its own wording, and every other failed request shows the generic
            // invalid-key message.
            setFormatCheckPrompt(www.responseCode == 404 ? "License Key Not Found." : "Invalid License Key.");
            Debug.LogWarning($"[LicenseManager] Invalid Key: {www.error}");
        }

        activateBttbUI.SetBusy(false);
    }

    // Auto-recover content that was dropped between app updates
    private IEnumerator PostRetrieveLicenseData(string rawKey, string deviceUniqueIdentifier)
    {
        // The stored key is regrouped before sending. Stored trial keys never arrive here, because
        // Start returns earlier for trials.
        string formattedKey = FormatLicenseKey(rawKey);
        if (string.IsNullOrEmpty(formattedKey))
        {
            setFormatCheckPrompt("Invalid license key format...");
            yield break;
        }

        string licenseKey = formattedKey;
        string uid = deviceUniqueIdentifier;

        string jsonBody = "{\"licenseKey\":\"" + licenseKey + "\",\"uniqueIdentifier\":\"" + uid + "\"}";
        const string url = "https://us-central1-YOUR_PROJECT_ID.cloudfunctions.net/retrieveLicenseData";

        // The using block disposes the request on every exit, including each yield break below.
        using (var www = new UnityWebRequest(url, "POST"))
        {
            www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonBody));
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[LicenseManager] License key not found: {www.error} (HTTP {www.responseCode})");
                setFormatCheckPrompt(www.responseCode == 404 ? "License key not found." : "Could not refresh license data.");
                LockSoftware();
                yield break;
            }

            string responseText = www.downloadHandler.text;
            if (string.IsNullOrEmpty(responseText))
            {
                Debug.LogWarning("[LicenseManager] Empty response.");
                setFormatCheckPrompt("Could not refresh license data.");
                LockSoftware();
                yield break;
            }

            // JsonUtility fills fields by exact name, so the server's keys must match the
            // RetrieveResponseWrapper and RetrieveResponse field names below.
            var wrapper = JsonUtility.FromJson<RetrieveResponseWrapper>(responseText);

            if (wrapper == null || !wrapper.success)
            {
                Debug.LogWarning($"[LicenseManager] Failed: {wrapper?.message} (code: {wrapper?.code})");
                setFormatCheckPrompt(wrapper?.message ?? "Could not refresh license data.");
                LockSoftware();
                yield break;
            }

            var response = wrapper.data;
            // Key, identifier and plan type are all needed to rebuild a usable local license. Any
            // of them missing locks the software.
            if (string.IsNullOrEmpty(response.LicenseKey) || string.IsNullOrEmpty(response.UniqueIdentifier) || string.IsNullOrEmpty(response.PlanType))
            {
                Debug.LogWarning($"[LicenseManager] Incomplete data: LicenseKey={MaskLicenseKey(response.LicenseKey)}, UID={response.UniqueIdentifier}, PlanType={response.PlanType}");
                setFormatCheckPrompt("Could not refresh license data.");
                LockSoftware();
                yield break;
            }

            // The activation date comes from ActivatedAt first, then PlanStartDate, and falls back
            // to today if both are missing.
            string activationDateString = response.ActivatedAt;
            if (string.IsNullOrEmpty(activationDateString))
            {
                activationDateString = response.PlanStartDate;
                if (string.IsNullOrEmpty(activationDateString))
                {
                    Debug.LogWarning("[LicenseManager] Both ActivatedAt and PlanStartDate missing. Using today.");
                    activationDateString = DateTime.Today.ToString("yyyy-MM-dd", invariantCulture);
                }
            }

            DateTime licenseActivationDate;
            // AdjustToUniversal converts values carrying a zone, such as the trailing Z format, to
            // UTC. A value that still does not parse falls back to today.
            bool parsed = DateTime.TryParseExact(activationDateString, _dateFormats, invariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AdjustToUniversal, out licenseActivationDate);
            if (!parsed)
            {
                Debug.LogWarning($"[LicenseManager] Invalid activation date '{activationDateString}'. Using today.");
                licenseActivationDate = DateTime.Today;
            }

            // Any plan name containing "Monthly", in any case, adds one month, and everything else
            // adds a year. AddMonths clamps the day, so an activation on the 31st lands on the
            // last day of a shorter next month.
            bool isMonthly = response.PlanType.IndexOf("Monthly", StringComparison.OrdinalIgnoreCase) >= 0;
            nextValidationDate = isMonthly ? licenseActivationDate.AddMonths(1) : licenseActivationDate.AddYears(1);

            string nextValidationString = nextValidationDate.ToString("dd/MM/yy", invariantCulture);

            // Save to json
            _license = new LicenseStore.LocalLicense
            {
                licenseKey = response.LicenseKey,
                uniqueIdentifier = response.UniqueIdentifier,
                licenseType = response.PlanType,
                activationDate = licenseActivationDate.ToString("yyyy-MM-dd", invariantCulture),
                nextValidationDate = nextValidationString
            };

            LicenseStore.Save(_license);

            UpdateLicensePillState(LicenseStatus.Valid, "Licensed", "", nextValidationString);
            prompt?.SendPrompt("License data refreshed successfully.", overrideCurrent: false);
            Debug.Log("[LicenseManager] License data refreshed successfully.");

            UnlockSoftware();
        }
    }

    public static bool IsLicenseKeyFormatComplete(string text)
    {
        // Requires exactly four dash-separated groups of four letters or digits, 19 characters in
        // all. Letter case is ignored.
        return !string.IsNullOrEmpty(text) &&
               System.Text.RegularExpressions.Regex.IsMatch(
                   text,
                   @"^[A-Z0-9]{4}(?:-[A-Z0-9]{4}){3}$",
                   System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// TMP calls this for each typed character. It always returns '\0', so TMP inserts nothing
    /// itself, and the full regrouped text is written on the next frame instead.
    /// </summary>
    private char OnValidateKeyChar(string currentText, int charIndex, char added)
    {
        // Filter invalid characters at source — only allow A-Z, 0-9, reject everything else
        if (!char.IsLetterOrDigit(added)) return '\0';

        char upper = char.ToUpperInvariant(added);

        // Rebuilds the key without dashes, capped at 16 characters, so the inserted character can
        // be placed by key position instead of screen position.
        StringBuilder raw = new StringBuilder(16);
        for (int i = 0; i < currentText.Length && raw.Length < 16; i++)
        {
            char c = currentText[i];
            if (char.IsLetterOrDigit(c)) raw.Append(char.ToUpperInvariant(c));
        }

        // Counts the letters and digits before the insertion point. For example, in "ABCD-EF" with
        // charIndex 7, rawCaret is 6.
        int rawCaret = 0, maxIdx = Mathf.Clamp(charIndex, 0, currentText.Length);
        for (int i = 0; i < maxIdx; i++) if (char.IsLetterOrDigit(currentText[i])) rawCaret++;

        // A key that already has 16 characters accepts no more input.
        if (raw.Length >= 16) return '\0';

        raw.Insert(rawCaret, upper);

        string formatted = FormatWithDashes(raw.ToString());
        // Continuing the example, inserting 'g' gives raw "ABCDEFG", formatted "ABCD-EFG", and a
        // caret of MapRawIndexToFormatted(7) = 8, just after the G.
        int desiredCaret = MapRawIndexToFormatted(rawCaret + 1, formatted);

        if (_applyCo != null) StopCoroutine(_applyCo);
        _applyCo = StartCoroutine(ApplyFormattedNextFrame(formatted, desiredCaret));

        return '\0';
    }

    /// <summary>
    /// Defers the write until the next frame, after the validation callback has returned its '\0'.
    /// </summary>
    private IEnumerator ApplyFormattedNextFrame(string formatted, int caret)
    {
        // await till the current frame finished
        yield return null;
        // Unity's overloaded bool check also catches an input field destroyed during the wait.
        if (!licenseKeyInput) yield break;

        // SetTextWithoutNotify does not raise onValueChanged, so the new text is not run through
        // formatting again.
        licenseKeyInput.SetTextWithoutNotify(formatted);

        // Sets the string and visual positions of both the caret and the selection anchor to the
        // same index, leaving no text selected.
        licenseKeyInput.stringPosition = licenseKeyInput.selectionStringAnchorPosition = caret;
        licenseKeyInput.caretPosition = licenseKeyInput.stringPosition;
        licenseKeyInput.selectionAnchorPosition = licenseKeyInput.caretPosition;

        // triggers text labels
        licenseKeyInput.ForceLabelUpdate();

        if (IsLicenseKeyFormatComplete(formatted))
            setFormatCheckPrompt("Looks valid - Ready to activate", true);
        else
            setFormatCheckPrompt(null);
    }

    /// <summary>
    /// For example, "ABCDE" becomes "ABCD-E". The capacity reserves one slot for each dash.
    /// </summary>
    private static string FormatWithDashes(string raw)
    {
        var sb = new System.Text.StringBuilder(raw.Length + raw.Length / 4);
        for (int i = 0; i < raw.Length; i++)
        {
            if (i > 0 && i % 4 == 0) sb.Append('-');
            sb.Append(raw[i]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Walks the formatted string until rawIndex non-dash characters have been passed and returns
    /// the index just after the last one. In "ABCD-EFGH", rawIndex 5 returns 6 and rawIndex 4
    /// returns 4, so the caret sits before a dash.
    /// </summary>
    private static int MapRawIndexToFormatted(int rawIndex, string formatted)
    {
        int dst = 0, seen = 0;
        while (dst < formatted.Length && seen < rawIndex)
        {
            if (formatted[dst++] != '-') seen++;
        }
        return dst;
    }

    /// <summary>
    /// Complains only about non-empty text that is not a full key. A complete key leaves the
    /// current prompt as it is.
    /// </summary>
    public void OnKeyEndEdit()
    {
        if (licenseKeyInput != null && !string.IsNullOrEmpty(licenseKeyInput.text))
        {
            if (!IsLicenseKeyFormatComplete(licenseKeyInput.text))
            {
                setFormatCheckPrompt("Invalid format - please ensure you typed the entire key");
            }
        }
    }

    private void ShowTrialExpiredScreen()
    {
        // Deletes the stored trial, but the machine trial flag stays set, so no trial key can be
        // activated again on this machine.
        LockSoftware(showActiveMenu: true, clearLicense: true);
        UpdateLicensePillState(LicenseStatus.Warning, "Unlicensed", "Trial expired");
        WelcomeTextInfo.text = $"<b>Trial Expired</b><size=50%><color=#6F6F6F>\nYour trial has ended. Enter a valid license key to continue using DrainPlan.\nIf you need help or would like to upgrade, select Plans & Pricing below.</color></size>";
    }

    private void UpdateTrialPill()
    {
        // Days left are the whole days between today and the expiry, floored at 0. On the day of
        // activation this gives 28, and two days before expiry the pill switches to Warning.
        int daysRemaining = (nextValidationDate - System.DateTime.Today).Days;
        daysRemaining = Mathf.Max(0, daysRemaining);

        var status = daysRemaining <= 2 ? LicenseStatus.Warning : LicenseStatus.Valid;

        string text = (daysRemaining == 1)
            ? "1 day left"
            : $"{daysRemaining} days left";

        UpdateLicensePillState(status, "Trial Active", text, "");
    }

    private void SetCheckText(string msg) { if (CheckResponseText != null) CheckResponseText.text = msg; }

    public enum LicenseStatus { Valid, Warning, Error }

    /// <summary>
    /// For Valid status, an empty infoText shows the date under "Next Validation:" and appends " |"
    /// to the status. Warning and Error always show infoText and ignore the date, and a null
    /// infoText simply concatenates as empty.
    /// </summary>
    public void UpdateLicensePillState(LicenseStatus status, string statusText, string infoText = null, string date = "")
    {
        switch (status)
        {
            case LicenseStatus.Valid:
                licenseStatusText.text = $"<color=#29764B>" + statusText + "</color>";
                if (!string.IsNullOrEmpty(infoText)) licenseStateInfoText.text = $"<size=90%><color=#6F6F6F>|  " + infoText + "</color>";
                else
                {
                    licenseStatusText.text += " |";
                    licenseStateInfoText.text = $"Next Validation:\n<size=90%><color=#6F6F6F>" + date + "</color>";
                }
                pillBackground.color = HexToColor("#EAF8F0");
                pillOutline.effectColor = HexToColor("#B7E4CD");
                pillIndicator.color = HexToColor("#5DC983");
                break;

            case LicenseStatus.Warning:
                licenseStatusText.text = $"<color=#C96C00>" + statusText + "</color>";
                licenseStateInfoText.text = $"<size=90%><color=#8A4C00>" + infoText + "</color>";
                pillBackground.color = HexToColor("#FFF4E5");
                pillOutline.effectColor = HexToColor("#FFE0B3");
                pillIndicator.color = HexToColor("#FDB65B");
                break;

            case LicenseStatus.Error:
                licenseStatusText.text = $"<color=#D33B3B>" + statusText + "</color>";
                licenseStateInfoText.text = $"<size=90%><color=#9C2B2B>" + infoText + "</color>";
                pillBackground.color = HexToColor("#FDEBEC");
                pillOutline.effectColor = HexToColor("#F8D3D6");
                pillIndicator.color = HexToColor("#F2A1A8");
                break;
        }
    }

    private void setFormatCheckPrompt(string message, bool success = false)
    {
        // The prompt's parent object is treated as the container that is tinted, shown and
        // resized, so the text must sit directly under it.
        if (formatCheckPrompt == null) return;

        GameObject container = formatCheckPrompt.transform.parent?.gameObject;
        if (container == null) return;

        // A null or empty message hides the whole container unless success is set.
        if ((string.IsNullOrEmpty(message)) && !success)
        {
            container.SetActive(false);
            return;
        }

        // Colours
        Color outerBg, outerBorder, innerText, iconTint;
        // The success flag chooses between two fixed palettes for the background, border, text and
        // icon.
        if (success)
        {
            ColorUtility.TryParseHtmlString("#ECFDF5", out outerBg);
            ColorUtility.TryParseHtmlString("#A7F3D0", out outerBorder);
            ColorUtility.TryParseHtmlString("#047857", out innerText);
            ColorUtility.TryParseHtmlString("#16A34A", out iconTint);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#FEF2F2", out outerBg);
            ColorUtility.TryParseHtmlString("#FECACA", out outerBorder);
            ColorUtility.TryParseHtmlString("#991B1B", out innerText);
            ColorUtility.TryParseHtmlString("#DC2626", out iconTint);
        }

        // Backgroud + outline & border 
        Image containerImg = container.GetComponent<Image>();
        if (containerImg) containerImg.color = outerBg;

        UnityEngine.UI.Outline outerOutline = container.GetComponent<UnityEngine.UI.Outline>();
        if (outerOutline) outerOutline.effectColor = outerBorder;

        // The Border and Icon children are looked up by name and skipped if missing.
        Image border = container.transform.Find("Border")?.GetComponent<Image>();
        if (border) border.color = outerBorder;

        // Tint the icon
        Image icon = container.transform.Find("Icon")?.GetComponent<Image>();
        if (icon) icon.color = iconTint;

        // Text
        formatCheckPrompt.text = message;
        formatCheckPrompt.color = innerText;
        container.SetActive(true);

        var textComp = formatCheckPrompt;
        var groupRect = container.GetComponent<RectTransform>();
        if (textComp == null || groupRect == null) return;

        // Forces TMP to rebuild its mesh so preferredWidth reflects the new message before the
        // width is measured.
        textComp.ForceMeshUpdate();

        // Width estimate based on text width plus padding and icon
        float textPreferredWidth = Mathf.Ceil(textComp.preferredWidth);

        // These defaults apply only when the container has no HorizontalLayoutGroup. Otherwise its
        // spacing and horizontal padding replace them.
        float spacing = 6f;
        float hPad = 20f;
        float iconWidth = 0f;

        var hlg = container.GetComponent<HorizontalLayoutGroup>();
        if (hlg)
        {
            spacing = hlg.spacing;

            hPad = hlg.padding.left + hlg.padding.right;
        }

        if (icon && icon.gameObject.activeInHierarchy)
            iconWidth = icon.rectTransform.rect.width;

        // For example, text 120 wide with 20 padding, a 16-wide icon and spacing 6 gives 120 + 20
        // + 1 + 16 + 6 = 163. The clamp then keeps the result between 30 and 215.
        float target = textPreferredWidth + hPad + 1f;
        if (iconWidth > 0f)
        {
            target += iconWidth + spacing;
        }

        target = Mathf.Clamp(target, 30f, 215f);
        var layoutElement = container.GetComponent<LayoutElement>();
        // A LayoutElement is preferred so a parent layout group respects the width. Otherwise the
        // RectTransform is resized directly.
        if (layoutElement != null)
            layoutElement.preferredWidth = target;
        else
            groupRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, target);

    }

    private bool IsTrialKey(string key)
    {
        if (string.IsNullOrEmpty(key)) return false;
        // A trial key is any key starting with "TEMP_" or "TEMP-" in any case. Such keys skip the
        // 16-character grouping rule.
        return key.StartsWith("TEMP_", StringComparison.OrdinalIgnoreCase) || key.StartsWith("TEMP-", StringComparison.OrdinalIgnoreCase);
    }

    // For security privacy
    private string MaskLicenseKey(string key)
    {
        // Keeps the last four characters and stars out the rest. For example, a 19-character key
        // shows 15 asterisks and its final four characters, while a key of four characters or
        // fewer appears unmasked.
        if (string.IsNullOrEmpty(key)) return "****";

        var length = Mathf.Min(4, key.Length);
        var lastChars = key.Substring(key.Length - length, length);
        var masked = new string('*', key.Length - length);
        return masked + lastChars;
    }

    // Check with Firebase that the stored license key is still valid.
    // Starts a retry coroutine for connectivity issues if no internet is available.
    private void CheckLicenseKeyValidity()
    {
        // Trials are never checked with the server. Past this line _license is dereferenced, so
        // callers must hold a loaded paid license.
        if (_license != null && _license.licenseType == "Trial") return;

        Debug.Log("[LicenseManager] CheckLicenseKeyValidity() called");

        // The checking prompt is shown before the connectivity test, so both the request path and
        // the retry path start from the same screen.
        UpdateLicensePillState(LicenseStatus.Warning, "License Check In Progress");
        NoInternetUI.SetActive(false);
        CheckingLicensePrompt.SetActive(true);
        LoadingIcon.SetActive(true);

        if (HasInternetConnection())
        {
            StartCoroutine(PostCheckLicenseKey(_license.licenseKey, _license.uniqueIdentifier));
        }
        else
        {
            // Without a connection, the retry loop starts unless one is already polling.
            if (!_isConnCheckRunning) StartCoroutine(AutoRetryConnectivity());
        }
    }

    private IEnumerator AutoRetryConnectivity()
    {
        if (_license == null) { Debug.LogWarning("[LicenseManager] No local license during retry"); yield break; }

        _isConnCheckRunning = true;
        noInternetResponseText.text = "We couldn't reach DrainPlan. Check your internet and try again.";

        // Polls every frame within each attempt window. Real-time seconds keep the timing
        // independent of Time.timeScale, and the first frame with connectivity starts the check
        // and ends the loop.
        for (int i = 1; i <= maxRetryAttempts; i++)
        {
            SetCheckText($"<size=120%><b><color=#4A90E2>Validating your license…</color></b></size>\n" + $"<size=80%><color=#6B7280>\nAttempt {i}/{maxRetryAttempts}</color>");
            float tEnd = Time.realtimeSinceStartup + attemptInterval;
            while (Time.realtimeSinceStartup < tEnd)
            {
                if (HasInternetConnection())
                {
                    StartCoroutine(PostCheckLicenseKey(_license.licenseKey, _license.uniqueIdentifier));
                    _isConnCheckRunning = false;
                    yield break;
                }
                yield return null;
            }
        }

        // After all attempts fail, the checking prompt gives way to the no-internet panel, whose
        // retry button leads to RetryInternetFlow.
        CheckingLicensePrompt.SetActive(false);
        LoadingIcon.SetActive(false);
        NoInternetUI.SetActive(true);
        UpdateLicensePillState(LicenseStatus.Warning, "License Check In Progress");
        _isConnCheckRunning = false;
    }

    private void HandleLicenseCheckResponse(string response)
    {
        LoadingIcon.SetActive(false);
        CheckingLicensePrompt.SetActive(false);

        // Success is decided by the phrase "validated successfully" appearing anywhere in the
        // body, ignoring case.
        if (response.IndexOf("validated successfully", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            DateTime storedNextValidationDate;
            bool parsedStored = TryParseStoredDate(_license.nextValidationDate, out storedNextValidationDate);

            bool isMonthly = _license.licenseType == "Monthly";
            // A stored date still in the future is kept. Otherwise the next check is set to today
            // plus one month for "Monthly" or one year for any other type, and saved.
            if (!parsedStored || storedNextValidationDate <= DateTime.Today)
            {
                nextValidationDate = isMonthly
                    ? DateTime.Today.AddMonths(1)
                    : DateTime.Today.AddYears(1);

                _license.nextValidationDate = nextValidationDate.ToString("dd/MM/yy", invariantCulture);
                LicenseStore.Save(_license);
            }
            else
            {
                nextValidationDate = storedNextValidationDate;
            }

            UpdateLicensePillState(LicenseStatus.Valid, "Licensed", "", nextValidationDate.ToString("dd/MM/yy", invariantCulture));
            prompt?.SendPrompt($"License checked successfully. Next validation: {nextValidationDate:dd/MM/yy}", overrideCurrent: false);
        }
        else
        {
            CheckResponseText.text = "<size=120%><b><color=#FF7F7F>License key invalid.</color></b></size>";
            // Any other body text deletes the stored license and locks without reopening the
            // license menu.
            LockSoftware(false, true);
        }
    }

    private IEnumerator RetryInternetFlow()
    {
        retryBttnUI?.SetBusy(true);
        float t0 = Time.realtimeSinceStartup;

        // Polls each frame for up to minRetryButtonSpin seconds and stops early once a connection
        // appears. The second check below decides the outcome.
        while (Time.realtimeSinceStartup - t0 < minRetryButtonSpin)
        {
            if (HasInternetConnection()) break;
            yield return null;
        }

        if (!HasInternetConnection())
        {
            retryBttnUI?.SetBusy(false);

            UpdateLicensePillState(LicenseStatus.Error, "License Check In Progress");
            noInternetResponseText.text = "<color=#FF6262>Unable to connect to the internet.</color> Please try again...";
            yield break;
        }

        retryBttnUI?.SetBusy(false);

        NoInternetUI.SetActive(false);
        CheckingLicensePrompt.SetActive(true);
        LoadingIcon.SetActive(true);
        SetCheckText("<size=120%><b><color=#4A90E2>Validating your license…</color></b></size>");

        // Reuses the same request path as a normal routine check, so the server's answer is
        // handled identically.
        StartCoroutine(PostCheckLicenseKey(_license.licenseKey, _license.uniqueIdentifier));
    }

    // Called by the input field itself when the text changes, eg. typing/deleting.
    // Reformats the text: removing junk, uppercase, hyphens every 4 chars.
    public void HandleLicenseKeyInputFormat()
    {
        // While DelayedPaste is writing, the pasted text is left unformatted.
        if (isPasting) return;

        TMP_InputField f = licenseKeyInput;

        string input = f.text ?? string.Empty;
        // Counts the letters and digits before the caret so it can be placed at the same key
        // position after regrouping.
        int caret = f.stringPosition;

        int rawCaret = 0, maxIndex = Mathf.Min(caret, input.Length);
        for (int i = 0; i < maxIndex; i++) if (char.IsLetterOrDigit(input[i])) rawCaret++;

        StringBuilder raw = new StringBuilder(16);

        // Keeps at most 16 letters and digits and uppercases them. Anything beyond the 16th is
        // dropped.
        for (int i = 0; i < input.Length && raw.Length < 16; i++)
        {
            char c = input[i];

            if (char.IsLetterOrDigit(c)) raw.Append(char.ToUpperInvariant(c));
        }

        string clean = raw.ToString();
        // A caret at the very end stays at the end. For example, "ABCDEFG" with the caret at 5
        // gives raw caret 5, text "ABCD-EFG" and caret 6, just after the E.
        int desiredRawCaret = (caret >= input.Length) ? clean.Length : Mathf.Min(rawCaret, clean.Length);

        StringBuilder formatted = new StringBuilder(clean.Length + clean.Length / 4);

        for (int i = 0; i < clean.Length; i++)
        {
            if (i > 0 && i % 4 == 0) formatted.Append('-');
            formatted.Append(clean[i]);
        }

        string formattedString = formatted.ToString();

        // Same walk as MapRawIndexToFormatted: it stops just after the desiredRawCaret-th non-dash
        // character.
        int dst = 0, seen = 0;
        while (dst < formattedString.Length && seen < desiredRawCaret)
        {
            if (formattedString[dst++] != '-') seen++;
        }

        f.SetTextWithoutNotify(formattedString);

        // Set the caret position to the formatted string's hyphen position
        f.stringPosition = f.selectionStringAnchorPosition = dst;
        f.caretPosition = f.stringPosition;
        f.selectionAnchorPosition = f.caretPosition;

        // update the label immediately, so it can be seen without moving one char across the screen
        f.ForceLabelUpdate();

        if (IsLicenseKeyFormatComplete(formattedString))
            setFormatCheckPrompt("Looks valid - Ready to activate", true);
        else
            setFormatCheckPrompt(null);
    }

    // Wait one frame and let Unity do paste, then sanitize the pasted text and show the formatted string.
    private IEnumerator DelayedPaste()
    {
        // Let Unity perform the paste first
        yield return null;

        isPasting = true;
        string pasted = GUIUtility.systemCopyBuffer;
        if (pasted.Length > MaxLength) pasted = pasted.Substring(0, MaxLength);
        licenseKeyInput.SetTextWithoutNotify(pasted);
        // Place caret at end after paste
        licenseKeyInput.caretPosition = pasted.Length;
        licenseKeyInput.ForceLabelUpdate();
        isPasting = false;

        if(!string.IsNullOrEmpty(pasted))
        {
            if (IsLicenseKeyFormatComplete(pasted))
                setFormatCheckPrompt("Looks valid - Ready to activate", true);
            else
                setFormatCheckPrompt("Invalid format - please ensure you typed the entire key");
        }
    }

    private void HandleLicenseKeyResponse(string response)
    {
        LoadingIcon.SetActive(false);
        CheckingLicensePrompt.SetActive(false);

        // An empty body from a 2xx reply leaves the field as it is and reports an unexpected
        // response.
        if (string.IsNullOrEmpty(response))
        {
            setFormatCheckPrompt("Unexpected server response.");
            return;
        }

        // Acceptance is a case-insensitive search for "Validated Successfully". The rejection
        // wording is then matched for "not found" and "not available" to choose the message.
        bool isValid = response.IndexOf("Validated Successfully", StringComparison.OrdinalIgnoreCase) >= 0;

        if (!isValid)
        {
            if (response.IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                setFormatCheckPrompt("License key not found...");
            }
            else if (response.IndexOf("not available", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                setFormatCheckPrompt("License key already in use...");
            }
            else
            {
                setFormatCheckPrompt("Invalid license key...");
            }
            return;
        }

        // Reads the key again from the input field rather than from the request, so the field's
        // contents at response time are what gets stored.
        string rawKey = (licenseKeyInput.text ?? "").Trim();
        if (string.IsNullOrEmpty(rawKey))
        {
            setFormatCheckPrompt("Invalid license key.");
            return;
        }

        // Trial first
        if (IsTrialKey(rawKey))
        {
            // Repeats the machine check in case a trial was activated while this request was in
            // flight.
            if (HasTrialBeenUsedOnMachine())
            {
                setFormatCheckPrompt("Trial already used on this device.");
                return;
            }

            ActivateTrial(rawKey.ToUpperInvariant());
            return;
        }

        // Format check
        string formattedKey = FormatLicenseKey(rawKey);
        if (string.IsNullOrEmpty(formattedKey))
        {
            setFormatCheckPrompt("Invalid license key format.");
            return;
        }

        // Normal license
        bool isMonthly = response.IndexOf("Monthly", StringComparison.OrdinalIgnoreCase) >= 0;
        nextValidationDate = isMonthly ? DateTime.Today.AddMonths(1) : DateTime.Today.AddYears(1);

        // Unlike PostRetrieveLicenseData, this binds the license to this device's own identifier,
        // which Start compares on every later launch.
        _license = new LicenseStore.LocalLicense
        {
            licenseKey = formattedKey,
            uniqueIdentifier = SystemInfo.deviceUniqueIdentifier,
            licenseType = isMonthly ? "Monthly" : "Yearly",
            activationDate = DateTime.UtcNow.ToString("yyyy-MM-dd", invariantCulture),
            nextValidationDate = nextValidationDate.ToString("dd/MM/yy", invariantCulture)
        };

        LicenseStore.Save(_license);

        UpdateLicensePillState(LicenseStatus.Valid, "Licensed", "", nextValidationDate.ToString("dd/MM/yy", invariantCulture));
        prompt?.SendPrompt("License Key Activated!", overrideCurrent: false);

        UnlockSoftware();
    }

    /// <summary>
    /// Wraps TryParseHtmlString for the fixed pill colours, ignoring its success flag.
    /// </summary>
    private Color HexToColor(string hex)
    {
        Color color;
        ColorUtility.TryParseHtmlString(hex, out color);
        return color;
    }

    //KEEP for testing purposes

    [ContextMenu("TESTS / Seed Legacy PlayerPrefs (Migration Test)")]
    private void Test_SeedLegacyPlayerPrefsForMigration()
    {
        Debug.Log("[TEST] Seeding legacy PlayerPrefs license for migration test");

        // Ensure migration does NOT get skipped
        LicenseStore.Delete();
        _license = null;

        // Write legacy PlayerPrefs format (what your migration expects)
        PlayerPrefs.SetString("LicenseKey", "TEST-TEST-TEST-TEST");
        PlayerPrefs.SetString("UniqueIdentifier", SystemInfo.deviceUniqueIdentifier);
        PlayerPrefs.SetString("LicenseType", "Monthly");

        // Use dd/MM/yy to match your other code paths
        string activationDateString = DateTime.Today.ToString("dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture);
        string nextValidationString = DateTime.Today.AddMonths(1).ToString("dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture);

        PlayerPrefs.SetString("ActivationDate", activationDateString);
        PlayerPrefs.SetString("NextValidationDate", nextValidationString);
        PlayerPrefs.Save();

        Debug.Log("[TEST] Legacy PlayerPrefs written and JSON cleared.\nRestart the app to verify migration.");
    }

    /// <summary>
    /// Setting the next validation to today makes Start's strict "before" test fail on the next
    /// launch, so the routine server check runs.
    /// </summary>
    [ContextMenu("TESTS / Check Key Today (JSON)")]
    private void Test_ForceJsonValidationToday()
    {
        Debug.Log("[TEST] Forcing JSON license NextValidationDate = today");

        var license = LicenseStore.Load();
        if (license == null)
        {
            Debug.LogWarning("[TEST] No existing JSON license found.\nActivate a real license first before running this test.");
            return;
        }

        if (license.uniqueIdentifier != SystemInfo.deviceUniqueIdentifier)
        {
            Debug.LogWarning("[TEST] Stored UID does not match this machine.\nRefusing to modify license.");
            return;
        }

        license.nextValidationDate = DateTime.Today.ToString("dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture);

        LicenseStore.Save(license);
        _license = license;

        Debug.Log("[TEST] JSON license updated: NextValidationDate set to today.\nRestart app to force routine validation.");
    }

    /// <summary>
    /// With expiry set to today, Start's inclusive test shows the trial-expired screen on the next
    /// launch.
    /// </summary>
    [ContextMenu("TESTS / Set Trial Expiry To Today")]
    private void Test_SetTrialExpiryToToday()
    {
        var license = LicenseStore.Load();
        if (license == null)
        {
            Debug.LogWarning("[TEST] No license found. Activate a trial first.");
            return;
        }

        if (license.licenseType != "Trial")
        {
            Debug.LogWarning("[TEST] Current license is not a Trial. Activate a trial key first.");
            return;
        }

        license.nextValidationDate = DateTime.Today.ToString("dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture);

        LicenseStore.Save(license);

        _license = license;

        Debug.Log("[TEST] Trial nextValidationDate set to today. Restart app to verify lockout behaviour.");
    }

    /// <summary>
    /// Clears the JSON license and the five legacy keys. The migration version and machine trial
    /// flags are left in place.
    /// </summary>
    [ContextMenu("TESTS / Clear ALL License Data")]
    private void Test_ClearAllLicenseData()
    {
        Debug.Log("[TEST] Clearing ALL license data (PlayerPrefs + JSON)");

        LicenseStore.Delete();
        _license = null;

        PlayerPrefs.DeleteKey("LicenseKey");
        PlayerPrefs.DeleteKey("UniqueIdentifier");
        PlayerPrefs.DeleteKey("LicenseType");
        PlayerPrefs.DeleteKey("ActivationDate");
        PlayerPrefs.DeleteKey("NextValidationDate");
        PlayerPrefs.Save();

        Debug.Log("[TEST] License data fully cleared. Restart app for clean state.");
    }

    /// <summary>
    /// Shape of the retrieveLicenseData reply read by JsonUtility. Success and data must be present
    /// for the license to be rebuilt.
    /// </summary>
    [Serializable]
    private class RetrieveResponseWrapper
    {
        public bool success;
        public string code;
        public string message;
        public RetrieveResponse data;
    }

    /// <summary>
    /// Field names are case-sensitive matches for the server's JSON keys. PostRetrieveLicenseData
    /// reads the key, identifier, plan type and both date fields.
    /// </summary>
    [Serializable]
    private class RetrieveResponse
    {
        public string Email;
        public string PlanType;
        public string PlanID;
        public string PlanStartDate;
        public string ActivatedAt;
        public bool Availability;
        public string UniqueIdentifier;
        public string LicenseKey;
    }
}
