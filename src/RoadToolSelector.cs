/*
 * Drives a road-piece picker. Five buttons choose a piece type, and prev/next buttons step through
 * three road styles. The chosen style and type are passed to the Toolbar found at Start. Sprites
 * sit in a nested dictionary, keyed first by style and then by piece-type string, and it is built
 * in Start before any preview is drawn. currentStyle and currentRoadType together select what
 * previewImage shows, and the style alone selects the five dropdown icons. Choosing a piece or
 * clicking the content button hands the pair to the Toolbar and closes the dropdown, while
 * stepping styles only redraws the previews.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoadToolSelector : MonoBehaviour
{
    //SelectorUI UI Components
    [Header("UI Components")]
    public Image previewImage;
    public Button contentButton;
    public GameObject dropdownContent;
    public CustomToggle dropdownToggle;
    public Button prevButton;
    public Button nextButton;

    [Header("Preview Icons")]
    public Image straightIcon;
    public Image bend90Icon;
    public Image bend45Icon; 
    public Image tJunctionIcon;
    public Image crossRoadIcon;

    [Header("Button References")]
    public Button straightButton;
    public Button tJunctionButton;
    public Button bend45Button;
    public Button bend90Button;
    public Button crossRoadButton;

    //Road icons
    [Header("Default Icons")]
    public Sprite straightDefaultIcon;
    public Sprite bend90DefaultIcon;
    public Sprite bend45DefaultIcon;
    public Sprite tJunctionDefaultIcon;
    public Sprite crossroadDefaultIcon;

    [Header("Tarmac Icons")]
    public Sprite straightTarmacIcon;
    public Sprite bend90TarmacIcon;
    public Sprite bend45TarmacIcon;
    public Sprite tJunctionTarmacIcon;
    public Sprite crossroadTarmacIcon;

    [Header("Brick Icons")]
    public Sprite straightBrickIcon;
    public Sprite bend90BrickIcon;
    public Sprite bend45BrickIcon;
    public Sprite tJunctionBrickIcon;
    public Sprite crossroadBrickIcon;

    /// <summary>
    /// Converted to Toolbar.RoadStyle by underlying number, so reordering these members changes
    /// which Toolbar style each one maps to.
    /// </summary>
    public enum RoadStyle
    {
        Tarmac,     //0
        Default,   //1
        Brick    //2
    }

    /// <summary>
    /// Default is the first stop of the prev/next sequence Default, Brick, Tarmac, which is why
    /// Start disables prevButton even though Default is not value 0.
    /// </summary>
    private RoadStyle currentStyle = RoadStyle.Default;
    /// <summary>
    /// Must be one of the five keys built in InitializeIconDictionary, or the dictionary lookups
    /// throw KeyNotFoundException.
    /// </summary>
    private string currentRoadType = "Straight"; // Default road type

    private Dictionary<RoadStyle, Dictionary<string, Sprite>> roadIcons;

    private Toolbar tb;

    void Start()
    {
        // Looked up once and used by SetRoadType and OnContentButtonClick without a null check, so
        // a Toolbar must exist in the scene.
        tb = FindFirstObjectByType<Toolbar>();

        // Initialize dictionaries
        InitializeIconDictionary();
        // The dictionary must be built first, because UpdatePreview indexes it immediately.
        InitializeButtons();
        UpdatePreview();

        // Set up button listeners
        prevButton.onClick.AddListener(OnPrevButtonClick);
        nextButton.onClick.AddListener(OnNextButtonClick);
        contentButton.onClick.AddListener(OnContentButtonClick);

        // Initially disable the prev button
        prevButton.interactable = false;

        UpdateContentButton();
    }

    private void InitializeIconDictionary()
    {
        roadIcons = new Dictionary<RoadStyle, Dictionary<string, Sprite>>
        {
            {
                RoadStyle.Default,
                new Dictionary<string, Sprite>
                {
                    { "Straight", straightDefaultIcon },
                    { "Bend_90", bend90DefaultIcon },
                    { "Bend_45", bend45DefaultIcon },
                    { "T_Junction", tJunctionDefaultIcon },
                    { "Cross_Road", crossroadDefaultIcon }
                }
            },
            {
                RoadStyle.Tarmac,
                new Dictionary<string, Sprite>
                {
                    { "Straight", straightTarmacIcon },
                    { "Bend_90", bend90TarmacIcon },
                    { "Bend_45", bend45TarmacIcon },
                    { "T_Junction", tJunctionTarmacIcon },
                    { "Cross_Road", crossroadTarmacIcon }
                }
            },
            {
                RoadStyle.Brick,
                new Dictionary<string, Sprite>
                {
                    { "Straight", straightBrickIcon },
                    { "Bend_90", bend90BrickIcon },
                    { "Bend_45", bend45BrickIcon },
                    { "T_Junction", tJunctionBrickIcon },
                    { "Cross_Road", crossroadBrickIcon }
                }
            }
        };
    }

    private void InitializeButtons()
    {
        // Each lambda passes a fixed key, and these strings must match the dictionary keys
        // exactly, underscores included.
        straightButton.onClick.AddListener(() => SetRoadType("Straight"));
        tJunctionButton.onClick.AddListener(() => SetRoadType("T_Junction"));
        bend45Button.onClick.AddListener(() => SetRoadType("Bend_45"));
        bend90Button.onClick.AddListener(() => SetRoadType("Bend_90"));
        crossRoadButton.onClick.AddListener(() => SetRoadType("Cross_Road"));
    }

    private void SetRoadType(string roadType)
    {
        currentRoadType = roadType;
        // The Toolbar is told before the local previews are refreshed, and a piece choice always
        // commits together with the style currently shown.
        tb.SetRoadStyle((Toolbar.RoadStyle)currentStyle, roadType);
        HideDropDownField();

        UpdatePreview();
        UpdateContentButton();
    }

    private void UpdateContentButton()
    {
        // Update the content button image to the currently selected road type
        previewImage.sprite = roadIcons[currentStyle][currentRoadType];
    }

    /// <summary>
    /// Redraws the main preview and all five dropdown icons from the current style's sprite set;
    /// only the main preview depends on currentRoadType.
    /// </summary>
    private void UpdatePreview()
    {
        //Main Preview Button
        previewImage.sprite = roadIcons[currentStyle][currentRoadType];
        straightIcon.sprite = roadIcons[currentStyle]["Straight"];
        bend90Icon.sprite = roadIcons[currentStyle]["Bend_90"];
        bend45Icon.sprite = roadIcons[currentStyle]["Bend_45"];
        tJunctionIcon.sprite = roadIcons[currentStyle]["T_Junction"];
        crossRoadIcon.sprite = roadIcons[currentStyle]["Cross_Road"];
    }

    /// <summary>
    /// Walks Tarmac, then Brick, then Default, and stops there: at Default neither branch matches,
    /// so the click only redraws. Reaching Brick re-enables next, and reaching Default disables
    /// prev.
    /// </summary>
    private void OnPrevButtonClick()
    {
        // Cycle to the previous icon when the prev button is clicked
        if (currentStyle == RoadStyle.Tarmac)
        {
            currentStyle = RoadStyle.Brick; // Move to the previous road type
            nextButton.interactable = true;
        }
        else if (currentStyle == RoadStyle.Brick)
        {
            currentStyle = RoadStyle.Default; // Move to the previous road type
            prevButton.interactable = false;
        }

        UpdatePreview(); // Update preview with the new icon based on currentStyle
    }

    /// <summary>
    /// Mirror of OnPrevButtonClick, going Default, Brick, Tarmac, with no change at Tarmac. A style
    /// step only redraws icons; the Toolbar hears of it only on a piece or content click.
    /// </summary>
    private void OnNextButtonClick()
    {
        // Cycle to the next icon when the next button is clicked
        if (currentStyle == RoadStyle.Default)
        {
            currentStyle = RoadStyle.Brick; // Move to the next road type
            prevButton.interactable = true;
        }
        else if (currentStyle == RoadStyle.Brick)
        {
            currentStyle = RoadStyle.Tarmac; // Move to the last road type
            nextButton.interactable = false;
        }

        UpdatePreview(); // Update preview with the new icon based on currentStyle
    }

    /// <summary>
    /// Commits the style now shown together with the last chosen piece type, so the user can switch
    /// style without picking the piece again.
    /// </summary>
    private void OnContentButtonClick()
    {
        // Set the road style and road type when the content is selected
        tb.SetRoadStyle((Toolbar.RoadStyle)currentStyle, currentRoadType);
        HideDropDownField();
    }

    /// <summary>
    /// Also switches the toggle off, keeping it in step with the hidden content.
    /// </summary>
    private void HideDropDownField()
    {
        dropdownContent.gameObject.SetActive(false);
        dropdownToggle.isOn = false;
    }
}
