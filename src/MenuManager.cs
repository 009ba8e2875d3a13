/*
 * Runs the drawing-level workflow: starting a drawing from the blank, map or overlay template,
 * opening `.drainage` files from a dialog, the recent list or the command line, saving, switching
 * export mode on and off, and intercepting application quit so the user can save first. Every path
 * that starts a drawing goes through CreateBaseDrawing, which swaps the prefab instance under the
 * camera and rebinds the canvas scripts on the `app` hub. Unsaved work is guarded by the save
 * checker's yes/no/cancel callback before anything is replaced. Quitting is a chain:
 * WantsToQuitHandler, then DelayQuit, then Update, then KillAfterDelay, coordinated through static
 * flags and the static instance.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using SFB;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Application = UnityEngine.Application;
using System.Collections.Generic;

public class MenuManager : MonoBehaviour
{
    [Header("")]
    public bool BlankDrawing = true;
    /// <summary>
    /// Set back to true by CreateBlankDrawing and cleared the first time export mode opens
    /// afterwards, so title block defaults are offered once per blank drawing.
    /// </summary>
    public bool OnFirstOpen = true;
    public int tileSize = 1024;
    /// <summary>
    /// Service hub through which every other manager, tool and script in this class is reached.
    /// </summary>
    [SerializeField] private UIServiceHub app;
    public MenuManager() { }

    /// <summary>
    /// Static because the quit handler is static and needs this object to start coroutines and call
    /// Save; Start assigns it.
    /// </summary>
    static MenuManager instance;
    /// <summary>
    /// Stops a second quit request from stacking another save prompt. Only a cancelled prompt sets
    /// it back to false.
    /// </summary>
    static bool quitPromptShown = false;
    /// <summary>
    /// Set by DelayQuit and consumed by Update, so the actual quit happens a frame after the save
    /// checker callback.
    /// </summary>
    static bool quitNextFrame = false;
    /// <summary>
    /// Static, so the startup file is opened at most once per run even if another MenuManager
    /// starts later.
    /// </summary>
    static bool commandLineHandled = false;
    [Header("")]
    public Camera cam;
    [Header("")]
    public GameObject CurrentDrawing;
    [Header("Filename Input")]
    public TMP_InputField Filename;
    [Header("DrawingNameText")]
    public TMP_InputField Drawingnametext;
    [Header("")]
    public GameObject BlankDrawingPrefab;
    [Header("New Drawing UI")]
    public GameObject NewDrawingUI;

    /// <summary>
    /// One of the three template flags; the three Select methods keep exactly one of them true, and
    /// CreateDrawing checks them in the order blank, map, overlay.
    /// </summary>
    public bool MapDrawing;
    public bool overlayDrawing;

    [Header("")]
    public GameObject ToolSelection;

    [Header("UI")]
    public GameObject Toolbar;
    public GameObject NavMenus, MainToolsContent, Tools, Menu, BottomBar, contextTitle, ExportMode, TittleBlock;
    /// <summary>
    /// The command line is read before the blank drawing is made. Any startup file is loaded later
    /// by a coroutine that replaces this blank drawing. The unsaved flags are then cleared so the
    /// fresh canvas does not count as changed.
    /// </summary>
    public void Start()
    {
        instance = this;
        BlankDrawing = true;
        // Shows the blank template as preselected, matching BlankDrawing = true.
        BlankSelectButton.gameObject.GetComponent<Outline>().effectColor = SelectedCol;
        BlankSelectButton.interactable = false;

        ToolSelection.SetActive(false);
        Toolbar.SetActive(true);
        DrawingOverlay.SetActive(false);

        // Picks the file dialog filter string for the platform. On any other platform an error is
        // logged and `filters` stays unset.
        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            filters = "Image files;*.png;*.jpg;*.jpeg;";
        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            filters = "png";
        }
        else
        {
            UnityEngine.Debug.LogError("Unsupported platform.");
        }
        
        HandleCommandLineArguments();

        Filename.text = "Untitled";
        CreateBlankDrawing();

        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = false;
            app.saveManager.ClearAutoSaveFlag();

        }
    }

    /// <summary>
    /// Performs the deferred quit one frame after DelayQuit has set the flag.
    /// </summary>
    private void Update()
    {
        if (quitNextFrame)
        {
            quitNextFrame = false;

            UnityEngine.Debug.Log("Attempting to quit...");

            // Now force the actual quit
            Application.Quit();

            // Add a failsafe process kill after 1 second
            StartCoroutine(KillAfterDelay(1f));
        }
    }

    /// <summary>
    /// Hooks the quit interception into Unity once at startup. Returning false from a wantsToQuit
    /// handler cancels the quit.
    /// </summary>
    [RuntimeInitializeOnLoadMethod] static void OnRuntimeMethodLoad()
    {
        Application.wantsToQuit += WantsToQuitHandler;
    }

    /// <summary>
    /// Allows the quit at once when `--update-updater` is on the command line or no save checker
    /// exists. Otherwise it shows the prompt and refuses this quit. Yes saves and then quits, No
    /// quits without saving, and Cancel re-arms the prompt. After a yes or no, quitPromptShown
    /// stays true, so the Application.Quit issued from Update is refused here again, and the
    /// process ends through KillAfterDelay.
    /// </summary>
    static bool WantsToQuitHandler()
    {
        if (Array.Exists(Environment.GetCommandLineArgs(), arg => arg == "--update-updater"))
        {
            UnityEngine.Debug.Log("[MenuManager] Skipping Save prompt due to updater replacement mode.");
            return true;
        }

        if (quitPromptShown)
        {
            // Already waiting for user response — cancel this call
            return false;
        }

        quitPromptShown = true;

        if (instance.app.saveCheckScript != null)
        {
            instance.app.saveCheckScript.SetSaveChecker((bool? choice) =>
            {
                if (choice == true)
                {
                    instance.Save();
                    // Wait for save to actually happen before quitting
                    instance.StartCoroutine(instance.DelayQuit());
                }
                else if (choice == false)
                {
                    instance.StartCoroutine(instance.DelayQuit());
                }
                else
                {
                    quitPromptShown = false;
                }
            });

            return false;
        }


        return true;
    }
    /// <summary>
    /// Gives Save one frame to begin before Update performs the quit.
    /// </summary>
    IEnumerator DelayQuit()
    {
        // Wait a frame so any ongoing save can start
        yield return null;

        quitNextFrame = true;
    }
    /// <summary>
    /// Ends the process outright with Process.Kill after the delay, skipping Unity's normal
    /// shutdown.
    /// </summary>
    public IEnumerator KillAfterDelay(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        var process = System.Diagnostics.Process.GetCurrentProcess();
        process.Kill();
    }

    private void HandleCommandLineArguments()
    {
        if (commandLineHandled)
        {
            return;
        }

        commandLineHandled = true;
        string startupFile = null;

        foreach (string rawArg in Environment.GetCommandLineArgs())
        {
            string candidate = rawArg?.Trim('"');
            if (string.IsNullOrEmpty(candidate))
            {
                continue;
            }

            if (candidate.EndsWith(".drainage", StringComparison.OrdinalIgnoreCase))
            {
                startupFile = candidate;
                break;
            }

            if (candidate.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    startupFile = new Uri(candidate).LocalPath;
                    break;
                }
                catch
                {
                    // Ignore malformed URIs and continue scanning.
                }
            }
        }

        if (string.IsNullOrEmpty(startupFile))
        {
            return;
        }

        // A missing file only logs a warning, and the blank drawing from Start stays open.
        if (!File.Exists(startupFile))
        {
            UnityEngine.Debug.LogWarning("[MenuManager] Startup file not found: " + startupFile);
            return;
        }

        // The path is handed to the coroutine through a field, because the coroutine runs after
        // Start has finished.
        pendingStartupFile = startupFile;
        StartCoroutine(DeferredStartupLoad());
    }
    /// <summary>
    /// Waits until the end of the frame plus 0.1 s, so the blank drawing made in Start is set up
    /// before it is replaced. The field is cleared before use, so the path is consumed once. If
    /// loading throws, it falls back to an untitled blank drawing and tells the user the file could
    /// not be opened.
    /// </summary>
    IEnumerator DeferredStartupLoad()
    {
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(0.1f);

        string filePath = pendingStartupFile;
        pendingStartupFile = null;

        if (string.IsNullOrEmpty(filePath))
        {
            yield break;
        }

        try
        {
            UnityEngine.Debug.Log("[MenuManager] Loading startup drawing: " + filePath);
            CreateBlankDrawing();
            app.interfaceManager.setFileMenus(false);
            app.saveManager.LoadDrawing(filePath, true);
            app.recentDrawingManager.UpdateList(filePath);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("[MenuManager] Failed to load startup file:\n" + filePath + "\n" + ex);
            Filename.text = "Untitled";
            CreateBlankDrawing();
            app.prompt?.SendPrompt("Could not open file:\n" + filePath, true, true);
        }
    }
    public string filters;
    private string pendingStartupFile;
    /// <summary>
    /// Resets the layer toggles before saving. Save and SaveAs differ only in the flag passed to
    /// SaveDrawing.
    /// </summary>
    public void Save()
    {
        if (app.layerscript != null)
        {
            app.layerscript.ResetLayerToggles();
        }

        app.saveManager.SaveDrawing(false);
    }
    public void SaveAs()
    {
        if (app.layerscript != null)
        {
            app.layerscript.ResetLayerToggles();
        }

        app.saveManager.SaveDrawing(true);
    }
    /// <summary>
    /// The file dialog opens before any save prompt, so cancelling the dialog leaves the current
    /// drawing untouched. An autosave file is written before the prompt. A yes answer saves, then a
    /// fresh blank drawing is built and the chosen file is loaded into it and added to the recent
    /// list; a cancel does nothing.
    /// </summary>
    public void Load()
    {
        app.interfaceManager.setFileMenus(false);
        // If the dialog returns an empty array, no file was selected.
        string[] filePaths = StandaloneFileBrowser.OpenFilePanel("Load Drawing", "", "drainage", false);
        if (filePaths.Length == 0)
        {
            return;
        }        

        // Runs only after a file was actually chosen.
        app.autoSaveManager?.CreateAutoSaveFile();

        // Request the save checker to ask if the user wants to save current work.
        if (app.saveCheckScript == null)
        {
            UnityEngine.Debug.LogWarning("Save check script not found.");
            return;
        }

        app.saveCheckScript.SetSaveChecker((bool? userChoice) =>
        {
            if (userChoice == null)
            {
                UnityEngine.Debug.Log("User cancelled loading a new drawing.");
                return;
            }
            if (userChoice == true)
            {
                Save();
            }

            CreateBlankDrawing();

            // Now load the file. (filePaths[0] is the selected file path.)
            app.saveManager.LoadDrawing(filePaths[0], true);

            app.recentDrawingManager.UpdateList(filePaths[0]);
        });

    }

    /// <summary>
    /// Same prompt-then-load sequence as Load, using the first path. Unlike Load, it writes no
    /// autosave file and does not update the recent list.
    /// </summary>
    public void LoadRecentDrawing(string[] filepaths)
    {
        app.interfaceManager.setFileMenus(false);
        if (filepaths.Length == 0)
        {
            return;
        }

        // Request the save checker to ask if the user wants to save current work.
        app.saveCheckScript.SetSaveChecker((bool? userChoice) =>
        {
            if (userChoice == null)
            {
                UnityEngine.Debug.Log("User cancelled creating a new drawing.");
                return;
            }
            if (userChoice == true)
            {
                Save();
            }
            CreateBlankDrawing();

            // Now load the file. (filePaths[0] is the selected file path.)
            app.saveManager.LoadDrawing(filepaths[0], true);
        });

    }
    //EXPORT MENU===========================================
    [Header("ExportMode")]
    public GameObject ExportModeMenu;
    public GameObject ExportViewer;
    public RenderTexture cameraViewTexture;
    public GameObject DrawingOverlay;
    public string ExportName;

    [Header("")]
    public exportMenuOptions exportMenuOptions1;
    public exportMenuOptions exportMenuOptions2;
    /// <summary>
    /// Toggles export mode: a second call exits it. On entry the main camera renders into
    /// cameraViewTexture instead of the screen, and selections are cleared so their highlights stay
    /// out of the export. The stored logo is applied and export navigation is set up.
    /// </summary>
    public void InitExportMode()
    {
        if (ExportModeMenu.activeSelf)
        {
            ExitExportMode();
        }
        else
        {
            ExportModeMenu.SetActive(true);

            app.interfaceManager.setContextView(true, "Export Mode", true);

            UnityEngine.Camera.main.targetTexture = cameraViewTexture;

            DeselectAllObjects();

            if (OnFirstOpen)
            {
                LoadDefaults();
                OnFirstOpen = false;
            }

            // A legend already built keeps its keys and gains keys for what was drawn since.
            app.legendScript.ConfigureLegend(app.legendScript.LegendList.Count > 0);

            app.legendScript.ScheduleLegendLayout();
            LoadLogo();

            app.exportManager.InitExportModeNavigation();
        }

    }
    /// <summary>
    /// Undoes InitExportMode. Rendering goes back to the screen, anything placed on the drawing
    /// overlay is destroyed, the cursor is reset, and the selection tool is reselected.
    /// </summary>
    public void ExitExportMode()
    {
        UnityEngine.Camera.main.targetTexture = null;
        foreach (Transform child in DrawingOverlay.transform)
        {
            Destroy(child.gameObject);
        }

        app.interfaceManager.setContextView(false);
        ExportModeMenu.SetActive(false);
        DrawingOverlay.SetActive(false);
        app.cursor.Default();
        UnityEngine.Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

        if (app.selectionManager != null)
        {
            app.selectionManager.SelectTool(true);
        }

    }

    /// <summary>
    /// Clears the selection on every kind of object: drainage chambers (also hiding their attach
    /// point images), squares, circles, freehand lines with their points, text boxes and plots. It
    /// returns early if the shape, plot or drainage tool is missing.
    /// </summary>
    public void DeselectAllObjects()
    {
        if (app.shapeTool == null || app.plotTool == null || app.drainageTool == null) return;

        if (app.drainageTool != null || app.drainageTool.lineparent != null)
        {
            // Drainage objects are nested two levels deep: lines under lineparent, and under each
            // of them the children that carry a lineController with its chamber dots.
            foreach (Transform lineTransform in app.drainageTool.lineparent.transform)
            {
                if (lineTransform == null) continue;

                foreach (Transform chamber in lineTransform.transform)
                {
                    if (chamber == null) continue;

                    lineController line = chamber.GetComponent<lineController>();

                    if (line != null && line.dots != null && line.dots.Count > 0)
                    {
                        foreach (ChamberProperties dot in line.dots)
                        {
                            if (dot == null) continue;

                            dot.Deselect(true);

                            if (dot.AttachPointA != null)
                            {
                                dot.AttachPointA.GetComponent<Image>().enabled = false;
                            }
                            if (dot.AttachPointB != null)
                            {
                                dot.AttachPointB.GetComponent<Image>().enabled = false;
                            }
                        }
                    }
                }
            }
        }

        foreach (Transform card in app.shapeTool.SquareParent.transform)
        {
            card.GetComponent<ShapeScript>().Deselect();
        }
        
        foreach (Transform card in app.shapeTool.CircleParent.transform)
        {
            card.GetComponent<ShapeScript>().Deselect();
        }

        foreach (Transform card in app.shapeTool.LineParent.transform)
        {
            LineDrawController controller = card.GetComponentInChildren<LineDrawController>();
            if (controller != null)
            {
                controller.DeselectLine();
            }

            foreach (GameObject point in controller.Points)
            {
                point.GetComponent<LinePointScript>().Deselect();
            }
        }

        foreach (Transform card in app.shapeTool.TextParent.transform)
        {
            card.GetComponent<TextBoxScript>().Deselect();
        }
        foreach (Transform card in app.plotTool.ParentPlots.transform)
        {
            card.GetComponent<MeshClickHandler>().Deselect();
        }


        
    }
    /// <summary>
    /// Removes the current drawing object from the scene.
    /// </summary>
    public void StopLoad()
    {
        Destroy(CurrentDrawing);
    }
    /// <summary>
    /// The selected template's button gets the SelectedCol outline and is made non-interactable, so
    /// it cannot be chosen again while selected.
    /// </summary>
    public Button BlankSelectButton, MapSelectButton, overlaySelectButton;
    public Color SelectedCol, DeSelectedCol;
    public void BlankDrawingSelect()
    {
        BlankDrawing = true;
        MapDrawing = false;
        overlayDrawing = false;
        BlankSelectButton.gameObject.GetComponent<Outline>().effectColor = SelectedCol;
        MapSelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        overlaySelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        BlankSelectButton.interactable = false;
        MapSelectButton.interactable = true;
        overlaySelectButton.interactable = true;
    }
    public void MapDrawingSelect()
    {
        MapDrawing = true;
        BlankDrawing = false;
        overlayDrawing = false;
        BlankSelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        MapSelectButton.gameObject.GetComponent<Outline>().effectColor = SelectedCol;
        overlaySelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        BlankSelectButton.interactable = true;
        MapSelectButton.interactable = false;
        overlaySelectButton.interactable = true;
    }
    public void CustomOverlayDrawingSelect()
    {
        MapDrawing = false;
        BlankDrawing = false;
        overlayDrawing = true;
        BlankSelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        MapSelectButton.gameObject.GetComponent<Outline>().effectColor = DeSelectedCol;
        overlaySelectButton.gameObject.GetComponent<Outline>().effectColor = SelectedCol;
        BlankSelectButton.interactable = true;
        MapSelectButton.interactable = true;
        overlaySelectButton.interactable = false;
    }
    /// <summary>
    /// Closes the new-drawing dialog, writes an autosave file, then asks whether to save. Unless
    /// cancelled, it clears the overlay manager's map flags and builds the drawing for the selected
    /// template. With no template flag set, it only prompts the user.
    /// </summary>
    public void CreateDrawing()
    {
        NewDrawingUI.SetActive(false);

        if (app.autoSaveManager != null)
        {
            app.autoSaveManager.CreateAutoSaveFile();
        }

        //CREATES
        app.saveCheckScript.SetSaveChecker((bool? userChoice) =>
        {
            if (userChoice == null)
            {
                UnityEngine.Debug.Log("User cancelled creating a new drawing.");
                return;
            }
            if (userChoice == true)
            {
                Save();
            }
            if (app.overlayManager != null)
            {
                app.overlayManager.IsGeoMap = false;
                app.overlayManager.isCustomMap = false;
            }
            if (BlankDrawing)
            {
                CreateBlankDrawing();
            }
            else if (MapDrawing)
            {
                CreateMapDrawing();
            }
            else if (overlayDrawing)
            {
                CreateOverlayDrawing();
            }
            else
            {
                UnityEngine.Debug.Log("No Template Selected");
                app.prompt.SendPrompt("Select a template to create a drawing!", false, true);
            }
        });

    }

    /// <summary>
    /// Shared setup for all three templates. Menus and overlays are reset, the old drawing is
    /// destroyed, and the prefab is instantiated under the camera and named from the Filename
    /// field. The canvas scripts are then unbound and rebound to the new instance's
    /// WorkspaceContext. Returns null, with no CurrentDrawing change, when the prefab root lacks
    /// WorkspaceContext, and callers stop there.
    /// </summary>
    private GameObject CreateBaseDrawing()
    {

        app.interfaceManager.setFileMenus(false);
        if (app.overlayManager != null)
        {
            app.overlayManager.ResetAllOverlays();
        }

        NewDrawingUI.SetActive(false);
        app.interfaceManager.ExitMenu(false);
        // Destroy is deferred until the end of the frame, so the old drawing still exists while
        // the rest of this method runs.
        if (CurrentDrawing != null) { Destroy(CurrentDrawing); }
        GameObject Drawing = Instantiate(BlankDrawingPrefab, cam.transform);
        Drawing.name = Filename.text;
        WorkspaceContext workspaceContext = Drawing.GetComponent<WorkspaceContext>();
        if (!workspaceContext)
        {
            UnityEngine.Debug.LogError("[MenuManager] WorkspaceContext missing on canvas prefab root.");
            Destroy(Drawing);
            return null;
        }
        // Clearing before binding keeps the hub from holding references into the drawing being
        // destroyed.
        app.ClearCanvasScripts();
        app.BindCanvasScripts(workspaceContext);

        if (app.layerscript != null)
        {
            app.layerscript.ResetLayerToggles();
        }

        app.drawingManager.GetDrawingInfo();
        CurrentDrawing = Drawing;
        ToolSelection.SetActive(true);
        app.selectionManager.StartUpSequence();
        Drawingnametext.text = Drawing.name;

        app.overlayManager.GridSlider.value = 0.95f;
        app.overlayManager.UpdateGridOpacity();
        return Drawing;
    }
    /// <summary>
    /// Beyond the base setup, it re-arms title block defaults, sets zoom to 300, and disables the
    /// Google Maps tab. Three delayed steps follow: the grid opacity is reapplied after 0.1 s, the
    /// unsaved flags are cleared after 0.5 s so setup edits do not mark the drawing dirty, and the
    /// canvas camera is assigned at the end of the frame.
    /// </summary>
    public void CreateBlankDrawing()
    {
        OnFirstOpen = true;
        GameObject Drawing = CreateBaseDrawing();
        if (!Drawing)
        {
            return;
        }
        StartCoroutine(SetGridValues());

        app.panScript.SetZoom(300);

        app.mapManager.StartCoroutine(app.mapManager.DisableGoogleMapsTab());
        StartCoroutine(setUnsavedChangesFalse());

        if (app.autoSaveManager != null)
        {
            app.autoSaveManager.Initialize();
        }

        StartCoroutine(changeWorldCamTarget(Drawing.GetComponent<Canvas>()));
    }

    /// <summary>
    /// Unlike the blank template, this only adds the map toggle on top of the base setup.
    /// </summary>
    public void CreateMapDrawing()
    {
        //Creates new map based drawing without fuss
        if (!CreateBaseDrawing())
        {
            return;
        }
        if (app.mapManager != null)
        {
            app.mapManager.ToggleMap();
        }
    }

    /// <summary>
    /// Builds the base drawing and then starts adding a reference image for the overlay template.
    /// </summary>
    public void CreateOverlayDrawing()
    {
        if (!CreateBaseDrawing())
        {
            return;
        }

        app.tb.AddReferenceImage();
    }
    /// <summary>
    /// If the canvas was destroyed before the end of the frame (for example, replaced by a second
    /// new drawing), Unity's null comparison is true and the assignment is skipped.
    /// </summary>
    IEnumerator changeWorldCamTarget(Canvas canvas)
    {
        yield return new WaitForEndOfFrame();
        if (canvas == null)
        {
            yield break;        
        }

        canvas.worldCamera = cam;
    }

    /// <summary>
    /// The 0.5 s delay lets changes raised during drawing setup settle before the drawing is marked
    /// as saved.
    /// </summary>
    IEnumerator setUnsavedChangesFalse()
    {
        yield return new WaitForSeconds(0.5f);
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = false;
            app.saveManager.ClearAutoSaveFlag(); // OK here, not in CreateBaseDrawing

        }

    }

    /// <summary>
    /// Reapplies the 0.95 grid opacity set in CreateBaseDrawing once the new drawing has had 0.1 s
    /// to initialise.
    /// </summary>
    IEnumerator SetGridValues()
    {
        yield return new WaitForSeconds(0.1f);
        app.overlayManager.GridSlider.value = 0.95f;
        app.overlayManager.UpdateGridOpacity();
    }

    /// <summary>
    /// Empties and focuses the name field; CreateBaseDrawing names the next drawing from this text.
    /// </summary>
    public void ResetFileName()
    {
        Filename.text = "";
        Filename.ActivateInputField();
    }

    /// <summary>
    /// Adds default title blocks only when none exist, so user entries are never overwritten. The
    /// date uses a two-digit day/month/year format.
    /// </summary>
    public void LoadDefaults()
    {
        if (app.titleBlockScript.blocks.Count == 0)
        {
            app.titleBlockScript.ImportBlock("Site Address", "Address Details", true);
            app.titleBlockScript.ImportBlock("Client", "Client Details", true);
            app.titleBlockScript.ImportBlock("Revision", "01", true);
            app.titleBlockScript.ImportBlock("Date", System.DateTime.Today.ToString("dd/MM/yy"), true);
        }


    }

    /// <summary>
    /// Stores the export logo in PlayerPrefs as base64-encoded PNG under "LogoImage". A sprite
    /// named "Thicc Lines" is not stored.
    /// </summary>
    public void SaveLogo()
    {
        Image targetImage = app.exportManager.logoIcon;

        if (targetImage != null && targetImage.sprite != null)
        {
            if (targetImage.sprite.name != "Thicc Lines")
            {
                // Encode the logo as PNG and store it as base64.
                byte[] imageBytes = targetImage.sprite.texture.EncodeToPNG();
                PlayerPrefs.SetString("LogoImage", Convert.ToBase64String(imageBytes));
                PlayerPrefs.Save();
            }

        }
    }

    /// <summary>
    /// Rebuilds the sprite from the PNG bytes in PlayerPrefs. The 2×2 texture is resized by
    /// LoadImage to the image's real size, and the pivot is the bottom-left corner. The same sprite
    /// goes to both the logo and the logo toggle icon.
    /// </summary>
    public void LoadLogo()
    {
        if (PlayerPrefs.HasKey("LogoImage"))
        {
            byte[] imageBytes = Convert.FromBase64String(PlayerPrefs.GetString("LogoImage"));
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(imageBytes);

            // Create a sprite from the loaded texture.
            Sprite loadedSprite = Sprite.Create(texture,
                                                new UnityEngine.Rect(0, 0, texture.width, texture.height),
                                                Vector2.zero);

            // Apply the sprite to your designated logo components.
            app.exportManager.logoIcon.sprite = loadedSprite;
            app.exportManager.logoToggleIcon.sprite = loadedSprite;
        }
    }

    public void LoadURL(string URL)
    {
        StartCoroutine(OpenURL(URL));
    }

    /// <summary>
    /// Opens the URL only when the network is reachable and the URL starts with "http", which
    /// covers https. Anything else logs a warning. The single yield just ends the coroutine.
    /// </summary>
    private IEnumerator OpenURL(string URL)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable && URL.StartsWith("http"))
        {
            Application.OpenURL(URL);
        }
        else
        {
            UnityEngine.Debug.LogWarning("Invalid URL or no internet connection.");
        }

        yield return null; // Ensures valid IEnumerator return
    }

    /// <summary>
    /// Clears every selection except the given object, matched by GameObject. It does nothing when
    /// that object is tagged "Aco". Compared with DeselectAllObjects, it also includes inactive
    /// drainage lines and foliage assets, and it turns off the edit buttons and points of freehand
    /// lines instead of calling their deselect.
    /// </summary>
    public void DeselectObjectsExcept(GameObject exception)
    {
        if (app.shapeTool == null || app.plotTool == null || app.drainageTool == null || exception.gameObject.tag == "Aco") return;

        if (exception != null && exception.CompareTag("Aco"))
        {
            return;
        }

        if (app.drainageTool != null && app.drainageTool.lineparent != null)
        {
            // The true argument includes inactive children, so chambers on hidden lines are
            // deselected as well.
            lineController[] lines = app.drainageTool.lineparent.GetComponentsInChildren<lineController>(true);

            foreach (lineController line in lines)
            {
                if (line == null || line.dots == null) continue;

                foreach (ChamberProperties dot in line.dots)
                {
                    if (dot == null) continue;
                    if (exception != null && dot.gameObject == exception) continue;

                    dot.Deselect(true);
                }
            }
        }

        foreach (Transform child in app.shapeTool.SquareParent.transform)
        {
            if (child.gameObject != exception.gameObject)
            {
                child.GetComponent<ShapeScript>().Deselect();
            }
        }

        foreach (Transform child in app.shapeTool.CircleParent.transform)
        {
            if (child.gameObject != exception.gameObject)
            {
                child.GetComponent<ShapeScript>().Deselect();
            }
        }

        foreach (Transform child in app.shapeTool.TextParent.transform)
        {
            if (child.gameObject != exception.gameObject)
            {
                child.GetComponent<TextBoxScript>().Deselect();
            }
        }

        foreach (Transform child in app.plotTool.ParentPlots.transform)
        {
            if (child.gameObject != exception.gameObject)
            {
                child.GetComponent<MeshClickHandler>().Deselect(true);
            }
        }

        foreach (Transform child in app.shapeTool.LineParent.transform)
        {
            if (child.gameObject != exception.gameObject)
            {
                LineDrawController controller = child.GetComponent<LineDrawController>();
                // Turn off all edit buttons and restore visuals
                controller.SetAllButtons(false);
                controller.SetAllPoints(false);
            }
        }

        foreach (Transform child in app.assetTool.foliageParent.transform)
        {
            if (child.gameObject != exception.gameObject)
            {
                child.GetComponent<ShapeScript>().Deselect();
            }
        }

    }

    /// <summary>
    /// Returns the trimmed name field text, or the trimmed placeholder if the text is empty or
    /// whitespace, or "Untitled" if both are blank or the field is missing. For example, a text of
    /// "  " with placeholder "Site A" gives "Site A".
    /// </summary>
    public string GetEffectiveDrawingName()
    {
        if (Drawingnametext == null)
        {
            return "Untitled";
        }

        string drawingName = Drawingnametext.text?.Trim();
        if (!string.IsNullOrEmpty(drawingName))
        {
            return drawingName;
        }

        TMP_Text placeholderText = Drawingnametext.placeholder as TMP_Text;
        if (placeholderText != null && !string.IsNullOrWhiteSpace(placeholderText.text))
        {
            return placeholderText.text.Trim();
        }

        return "Untitled";
    }
}
