/*
 * Runs a two-point measuring tool that draws a dimension line in world space. While
 * isDimensionTool is on, points come from mouse releases through HandleLeftClick, or from outside
 * calls to AddDimension and SnapSecondBracket, and RegisterPosition counts them. The first point
 * builds a preview object under DimensionParent, which HandlePreviewDimension redraws every frame
 * from anchor A to the cursor or the snapped position, showing the length in metres. The second
 * point finalizes it as a linked or free dimension, records a Create action with ActionManager and
 * clears the shared state through ResetDimensionToolState. ShowAllPoints and HideAllPoints recolor
 * the pickable points of plots, shapes and line shapes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DimensionTool : MonoBehaviour
{
	/// <summary>
	/// World units the brackets sit off the measured points, along the perpendicular. SpawnBracket
	/// also scales its perp argument by it, but every caller passes zero there.
	/// </summary>
	private const float bracketOffset = 15f;

	[Header("Tool State")]
	public bool isDimensionTool = false;

	[Header("Hierarchy Parents (assign in Inspector)")]
	public Transform DimensionParent;

	[Header("Prefabs")]
	public GameObject BracketPrefab;
	public GameObject TextInputPrefab;

	[Header("Point Colors")]
	public Color PointHighlightColor = Color.yellow;
	public Color PointSelectColor = Color.green;

	/// <summary>
	/// Points accepted for the dimension now being placed. Clicking the exact same spot again does
	/// not count as the second point. Cleared on finalize and on reset.
	/// </summary>
	List<Vector3> positions = new List<Vector3>();

	/// <summary>
	/// True from the first point until finalize or cancel, and HandlePreviewDimension only works
	/// while it is set. dimCount counts the registered points as 0, 1 or 2.
	/// </summary>
	bool isPlacingSecondPoint = false;
	int dimCount = 0;
	public enum DimensionInputMode { Points, Free }

	/// <summary>
	/// Set by SnapSecondBracket. While true, both the preview and the next click use
	/// snappedB2Position instead of the cursor.
	/// </summary>
	bool isB2Snapped = false;
	Vector3 snappedB2Position = Vector3.zero;

	/// <summary>
	/// Ends of the dimension. An end placed on a bare click has a null anchor and tag.
	/// CreatePreviewDimension replaces a null A with a generated FreeAnchor, but B stays null.
	/// </summary>
	Transform anchorTransformA = null, anchorTransformB = null;
	string sourceTagA = null, sourceTagB = null;

	Toolbar tb;
	InterfaceManager interfaceManager;
	SaveManager saveManager;
	public CursorManager cursorManager;
	HelperTextScript helpText;
	MessagePromptScript messagePrompt;

	GameObject previewDimensionGO = null;
	public DimensionScript previewDimensionScript = null;

	private SelectionManager selectionManager;

	/// <summary>
	/// angleIncrement is the step in degrees for angle snapping. unitsPerMeter converts world
	/// length to metres for display, so 144 units read as 10.00 m.
	/// </summary>
	float angleIncrement = 1f;
	float unitsPerMeter = 14.4f;

	/// <summary>
	/// Collaborators are looked up once here, which also overwrites any cursorManager assigned in
	/// the Inspector.
	/// </summary>
	void Start()
	{
		tb = FindFirstObjectByType<Toolbar>();
		saveManager = FindFirstObjectByType<SaveManager>();
		cursorManager = FindFirstObjectByType<CursorManager>();
		helpText = FindFirstObjectByType<HelperTextScript>();
		interfaceManager = FindFirstObjectByType<InterfaceManager>();
		selectionManager = FindFirstObjectByType<SelectionManager>();
		messagePrompt = FindFirstObjectByType<MessagePromptScript>();
	}

	/// <summary>
	/// Set by AddDimension so that the mouse release which triggered that call is not also taken by
	/// HandleLeftClick as another point. Cleared by the next release or by a reset.
	/// </summary>
	private bool consumeLeftClickThisFrame = false;

	void Update()
	{
		// Cancel in-progress dimension placement with Enter.
		if (isPlacingSecondPoint && Input.GetKeyDown(KeyCode.Return))
		{
			// The preview is destroyed before the reset, because ResetDimensionToolState only
			// drops the reference.
			if (previewDimensionGO != null) Destroy(previewDimensionGO);
			ResetDimensionToolState();
			isDimensionTool = false;
			interfaceManager.ExitEditMode();
			HideAllPoints();
			cursorManager.Default();
			selectionManager?.SelectTool(true);
			return;
		}

		// Exit dimension tool entirely with Enter when not in the middle of placing.
		if (isDimensionTool && Input.GetKeyDown(KeyCode.Return))
		{
			isDimensionTool = false;
			interfaceManager.ExitEditMode();
			HideAllPoints();
			cursorManager.Default();
			selectionManager?.SelectTool(true);
			return;
		}

		// Points are taken on button release, not press.
		if (isDimensionTool && Input.GetMouseButtonUp(0))
		{
			if (consumeLeftClickThisFrame)
			{
				consumeLeftClickThisFrame = false;
				return;
			}

			HandleLeftClick();
		}

		// Called every frame; it returns at once unless a first point has been placed.
		HandlePreviewDimension();
	}

	void HandlePreviewDimension()
	{
		if (!isPlacingSecondPoint || previewDimensionScript == null || cursorManager == null) return;

		// Never null here, because CreatePreviewDimension gives a free first point a FreeAnchor
		// transform.
		Vector3 a = anchorTransformA.position;

		Vector3 b = isB2Snapped
			? snappedB2Position
			: cursorManager.worldCursor.transform.position;

		b.z = 0f;

		Vector3 delta = b - a;

		// When the cursor sits on A, Atan2 would give a meaningless angle, so the preview keeps
		// its last pose.
		if (delta.sqrMagnitude < 0.0001f) return;

		// Snap angle to nearest angleIncrement degree step
		float angleDeg = Mathf.Round(
			Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg / angleIncrement
		) * angleIncrement;

		// Only the angle is rounded, not the end point. With increment 1, a delta of (10, 9.9)
		// gives 44.71° and rounds to 45°.
		float angleRad = angleDeg * Mathf.Deg2Rad;

		//Rotate World Cursor
		if (cursorManager.worldCursor != null)
		{
			cursorManager.worldCursor.transform.rotation = Quaternion.Euler(0, 0, angleDeg);
		}
		// dir comes from the snapped angle. prp is dir turned 90° counterclockwise, so at 0° the
		// brackets sit 15 units above both points.
		Vector3 dir = new Vector3(Mathf.Cos(angleRad), Mathf.Sin(angleRad), 0f);
		Vector3 prp = new Vector3(-dir.y, dir.x, 0f).normalized;

		Vector3 bracketPos1 = a + prp * bracketOffset;
		Vector3 bracketPos2 = b + prp * bracketOffset;

		//Lazy Spawn
		if (previewDimensionScript.B1 == null)
			previewDimensionScript.B1 = SpawnBracket(bracketPos1, Vector3.zero, angleDeg, previewDimensionGO, "B1");
		else
		{
			previewDimensionScript.B1.transform.position = bracketPos1;
			previewDimensionScript.B1.transform.rotation = Quaternion.Euler(0, 0, angleDeg);
		}
		if (previewDimensionScript.B2 == null)
			previewDimensionScript.B2 = SpawnBracket(bracketPos2, Vector3.zero, angleDeg, previewDimensionGO, "B2");
		else
		{
			previewDimensionScript.B2.transform.position = bracketPos2;
			previewDimensionScript.B2.transform.rotation = Quaternion.Euler(0, 0, angleDeg);
		}

		// Both brackets are shifted by the same vector, so w equals the unsnapped distance from a
		// to b.
		float w = Vector3.Distance(bracketPos1, bracketPos2);
		Vector3 mid = (bracketPos1 + bracketPos2) * 0.5f;

		if (previewDimensionScript.Line == null)
		{
			previewDimensionScript.Line = SpawnLine(bracketPos1, bracketPos2, angleDeg, w, previewDimensionGO);
		}


		// The line is re-centred, rotated and stretched every frame, including the frame that
		// spawns it.
		RectTransform lineRect = previewDimensionScript.Line.GetComponent<RectTransform>();
		previewDimensionScript.Line.transform.position = mid;
		previewDimensionScript.Line.transform.rotation = Quaternion.Euler(0, 0, angleDeg);

		lineRect.sizeDelta = new Vector2(w, lineRect.sizeDelta.y);

		if (previewDimensionScript.Text == null)
		{
			previewDimensionScript.Text = SpawnText(bracketPos1, bracketPos2, prp, w, previewDimensionGO);
		}
		float perpOffset = 10f;
		previewDimensionScript.Text.transform.position = mid + prp * perpOffset;
		// UprightAngle keeps the label from being drawn upside down.
		previewDimensionScript.Text.transform.rotation = Quaternion.Euler(0, 0, UprightAngle(angleDeg));

		// Rounded to centimetres. For w = 100: 100 / 14.4 = 6.944…, then ×100 and round gives 694,
		// so the label reads 6.94 m.
		float worldDist = Mathf.Round((w / unitsPerMeter) * 100f) / 100f;

		TMPro.TMP_InputField inputField = previewDimensionScript.Text.GetComponent<TMPro.TMP_InputField>();
		if (inputField != null) inputField.text = worldDist.ToString("F2") + " m";

		messagePrompt.SendPrompt(worldDist.ToString("F2") + " m", true, true);

		// The Area created by SpawnText follows the label and matches the current width.
		if (previewDimensionScript.Area != null)
		{
			RectTransform areaRect = previewDimensionScript.Area.GetComponent<RectTransform>();
			previewDimensionScript.Area.transform.position = mid + prp * perpOffset;
			areaRect.sizeDelta = new Vector2(w, areaRect.sizeDelta.y);
		}
	}

	/// <summary>
	/// Normalizes to [-180, 180), then folds into [-90, 90]. For example, 135 becomes -45 and -120
	/// becomes 60.
	/// </summary>
	float UprightAngle(float rawAngle)
	{
		float a = Mathf.Repeat(rawAngle + 180f, 360f) - 180f;
		if (a > 90f) a -= 180f;
		if (a < -90f) a += 180f;
		return a;
	}
	/// <summary>
	/// A snapped position wins first, then a DimensionPoint collider under the cursor, then the
	/// bare cursor. Only the collider case stores an anchor and tag. A zero-direction Raycast
	/// returns a collider that contains the point.
	/// </summary>
	void HandleLeftClick()
	{
		Vector3 pos = cursorManager.worldCursor.transform.position;
		pos.z = 0f;

		if (isB2Snapped)
		{
			RegisterPosition(snappedB2Position);
			return;
		}

		// Check if cursor is over a DimensionPoint
		RaycastHit2D hit = Physics2D.Raycast(pos, Vector2.zero);
		if (hit.collider != null)
		{
			Transform hitT = hit.collider.transform;
			if (hitT.CompareTag("DimensionPoint"))
			{
				RegisterPosition(hitT.position, hitT, hitT.tag);
				return;
			}
		}
		RegisterPosition(pos);
	}

	/// <summary>
	/// The stored tag comes from ResolveSourceTag on the point's parents. The consume flag stops
	/// the same mouse release from registering again in Update.
	/// </summary>
	public void AddDimension(GameObject selectedPoint, string sourceTag)
	{
		// Only act if the dimension tool is active and a valid point was clicked
		if (!isDimensionTool || selectedPoint == null) return;

		consumeLeftClickThisFrame = true;

		string resolvedTag = ResolveSourceTag(selectedPoint.transform);
		RegisterPosition(selectedPoint.transform.position, selectedPoint.transform, resolvedTag);
	}
	/// <summary>
	/// List.Contains uses Vector3.Equals, so only an exact repeat is dropped. The first accepted
	/// point fills the A fields and the second fills B. The count then chooses between starting the
	/// preview and finalizing.
	/// </summary>
	void RegisterPosition(Vector3 pos, Transform anchor = null, string _sourceTag = null)
	{
		if (positions.Contains(pos)) return;
		positions.Add(pos);

		if (dimCount == 0)
		{
			anchorTransformA = anchor;
			sourceTagA = _sourceTag;
		}
		else
		{
			anchorTransformB = anchor;
			sourceTagB = _sourceTag;
		}

		dimCount++;

		if (dimCount == 1)
		{
			CreatePreviewDimension(pos);
			isPlacingSecondPoint = true;

			if (helpText != null)
			{
				helpText.active = true;
				// active is raised only while the hints are added, then lowered again.
				helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
				{
					new KeyValuePair<Sprite,string>(helpText.LeftMouseButton,"Select Second Point"),
					new KeyValuePair<Sprite,string>(helpText.EnterKey,"Cancel Dimension")
				});
				helpText.active = false;
			}
		}
		else if (dimCount == 2)
		{
			FinalizePreviewDimension();
		}

		// Any registered point marks the scene as unsaved, looking SaveManager up again if Start
		// did not find one.
		if (saveManager == null) saveManager = FindFirstObjectByType<SaveManager>();
		if (saveManager != null)
			saveManager.hasUnsavedChanges = true;
	}
	/// <summary>
	/// The preview carries a RectTransform, so its UI children position correctly. It starts at
	/// anchor A, which this method ensures exists.
	/// </summary>
	void CreatePreviewDimension(Vector3 anchorWorld)
	{
		if (anchorTransformA == null)
		{
			GameObject freeAnchor = new GameObject("FreeAnchor");
			freeAnchor.transform.SetParent(DimensionParent, true);
			freeAnchor.transform.position = anchorWorld;
			anchorTransformA = freeAnchor.transform;
		}

		previewDimensionGO = new GameObject("DimensionPreview",
			typeof(RectTransform), typeof(DimensionScript));

		previewDimensionGO.gameObject.tag = "Dimension";
		previewDimensionGO.transform.SetParent(DimensionParent, true);
		previewDimensionGO.transform.position = anchorTransformA.position;

		previewDimensionScript = previewDimensionGO.GetComponent<DimensionScript>();
	}

	/// <summary>
	/// The result is a linked dimension only when both ends have an anchor and a non-empty tag.
	/// Otherwise it is free, and AnchorB may be null.
	/// </summary>
	void FinalizePreviewDimension()
	{
		isPlacingSecondPoint = false;

		if (anchorTransformA != null && anchorTransformB != null
			&& !string.IsNullOrEmpty(sourceTagA) && !string.IsNullOrEmpty(sourceTagB))
		{
			previewDimensionScript.setAnchorPointsAndSave(
				anchorTransformA, sourceTagA,
				anchorTransformB, sourceTagB);

			previewDimensionScript.IsFreeDimension = false;
		}
		else
		{
			previewDimensionScript.AnchorA = anchorTransformA;
			previewDimensionScript.AnchorB = anchorTransformB;
			previewDimensionScript.IsFreeDimension = true;
		}

		// Kept because previewDimensionGO is set to null before the action is recorded below.
		GameObject finalized = previewDimensionGO;
		previewDimensionGO.name = "Dimension";
		previewDimensionGO.tag = "Dimension";
		previewDimensionGO = null;
		previewDimensionScript = null;

		positions.Clear();
		dimCount = 0;
		isDimensionTool = false;
		interfaceManager.ExitEditMode();
		HideAllPoints();

		ResetDimensionToolState();
		selectionManager?.SelectTool(true);

		if (ActionManager.Instance != null && finalized != null)
		{
			DimensionScript ds = finalized.GetComponent<DimensionScript>();
			if (ds == null)
				return;
			// The finished dimension is serialized by SaveBuildManager, and that JSON is stored
			// with the Create action.
			string jsonData = SaveBuildManagerNamespace.SaveBuildManager.Instance.SaveDimensionToJson(ds);
			ActionManager.Instance.AddAction("[Dimension] Create", ActionManager.ActionType.Create, jsonData, finalized.tag);
		}
	}

	/// <summary>
	/// Clears all placement state without destroying any objects. It removes FreeAnchor children,
	/// shows the world cursor again after a snap hid it, and clears the hints.
	/// </summary>
	public void ResetDimensionToolState()
	{
		isPlacingSecondPoint = false;
		dimCount = 0;
		positions.Clear();
		previewDimensionGO = null;
		previewDimensionScript = null;
		anchorTransformA = anchorTransformB = null;
		sourceTagA = sourceTagB = null;
		isB2Snapped = false;
		snappedB2Position = Vector3.zero;
		consumeLeftClickThisFrame = false;

		CleanupFreeAnchors();

		if (cursorManager?.worldCursor != null)
		{
			cursorManager.worldCursor.gameObject.SetActive(true);
		}

		if (helpText != null)
		{
			helpText.active = true;
			helpText.ClearHelpTexts(true);
		}
	}

	/// <summary>
	/// Matches FreeAnchor by name among the direct children of DimensionParent only.
	/// </summary>
	void CleanupFreeAnchors()
	{
		if (DimensionParent == null) return;
		for (int i = DimensionParent.childCount - 1; i >= 0; i--)
		{
			Transform child = DimensionParent.GetChild(i);
			if (child.name == "FreeAnchor")
				Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Created under DimensionParent and then reparented with world position kept, so the given
	/// pose survives. It is drawn at half alpha as a preview.
	/// </summary>
	GameObject SpawnBracket(Vector3 pos, Vector3 perp, float ang, GameObject parent, string name)
	{
		GameObject b = Instantiate(BracketPrefab, pos + perp * bracketOffset, Quaternion.Euler(0, 0, ang), DimensionParent);
		b.name = name; b.transform.SetParent(parent.transform, true); SetAlpha(b, 0.5f); return b;
	}
	/// <summary>
	/// The line reuses the bracket prefab, stretched to width w and 1 unit high.
	/// </summary>
	GameObject SpawnLine(Vector3 a, Vector3 b, float ang, float w, GameObject parent)
	{
		Vector3 mid = (a + b) * 0.5f;
		GameObject l = Instantiate(BracketPrefab, mid, Quaternion.Euler(0, 0, ang), DimensionParent);
		l.name = "Line";
		l.GetComponent<RectTransform>().sizeDelta = new Vector2(w, 1f);
		l.transform.SetParent(parent.transform, true);
		SetAlpha(l, 0.5f);
		return l;
	}
	/// <summary>
	/// Also builds an invisible Area, w wide and 100 high, from the bracket prefab. That Area is
	/// shared with the label's MoveObject and the preview script. TextInputPrefab must carry
	/// MoveObject, because mo is used unchecked.
	/// </summary>
	GameObject SpawnText(Vector3 a, Vector3 b, Vector3 perp, float w, GameObject parent)
	{
		Vector3 mid = (a + b) * 0.5f;
		Vector3 t = mid + perp * 10f;
		GameObject txt = Instantiate(TextInputPrefab, t, Quaternion.identity, DimensionParent);
		txt.name = "Text";
		txt.transform.SetParent(parent.transform, true);
		if (txt.GetComponent<DragScriptWorld>() == null) txt.AddComponent<DragScriptWorld>();
		if (txt.GetComponent<EventTrigger>() == null) txt.AddComponent<EventTrigger>();


		MoveObject mo = txt.GetComponent<MoveObject>();

		GameObject ar = Instantiate(BracketPrefab, t, Quaternion.identity, DimensionParent);
		ar.name = "Area"; ar.GetComponent<Image>().enabled = false;
		ar.GetComponent<RectTransform>().sizeDelta = new Vector2(w, 100f);
		ar.transform.SetParent(parent.transform, true);
		mo.Area = ar;
		previewDimensionScript.Area = ar;
		return txt;
	}

	/// <summary>
	/// Resets dimCount. Every point turns red with 0.3 normal and 0.8 highlight alpha. Plot and
	/// line-shape point images are enabled, and shape scale points show through their activated
	/// TransformBox.
	/// </summary>
	public void ShowAllPoints()
	{
		dimCount = 0;

		foreach (Transform plot in saveManager.PlotParent)
		{
			LineGenerator lg = plot.GetComponentInChildren<LineGenerator>();
			foreach (GameObject pt in lg.Points)
			{
				ConfigurePoint(pt.GetComponent<Image>(), pt.GetComponent<Button>(),
					Color.red, 0.3f, 0.8f, 1f, true);
			}
		}

		// ShapeScript
		foreach (Transform shape in new[] { saveManager.SquareParent, saveManager.CircleParent })
		{
			foreach (Transform slot in shape)
			{
				ShapeScript s = slot.GetComponentInChildren<ShapeScript>();
				s.TransformBox?.gameObject?.SetActive(true);
				foreach (Transform btn in s.TransformBox.scalePointsParent.transform)
				{
					ConfigurePoint(null, btn.GetComponent<Button>(),
						Color.red, 0.3f, 0.8f, 1f);
				}
			}
		}

		// LineDrawController
		foreach (Transform child in saveManager.LineShapeParent)
		{
			LineDrawController ldc = child.GetComponent<LineDrawController>();
			foreach (GameObject pt in ldc.Points)
			{
				ConfigurePoint(pt.GetComponent<Image>(), pt.GetComponent<Button>(),
					Color.red, 0.3f, 0.8f, 1f, true);
			}
		}
	}

	/// <summary>
	/// Resets every point image and button back to default (invisible) state.
	/// </summary>
	public void HideAllPoints()
	{
		// PlotScript
		foreach (Transform plot in saveManager.PlotParent)
		{
			LineGenerator lg = plot.GetComponentInChildren<LineGenerator>();
			foreach (GameObject pt in lg.Points)
			{
				ConfigurePoint(pt.GetComponent<Image>(), pt.GetComponent<Button>(),
					PointSelectColor, 0f, 1f, 1f, false);
			}
		}

		// ShapeScript
		foreach (Transform shape in new[] { saveManager.SquareParent, saveManager.CircleParent })
		{
			foreach (Transform slot in shape)
			{
				ShapeScript s = slot.GetComponentInChildren<ShapeScript>();
				s.TransformBox?.gameObject?.SetActive(false);
				// Unlike ShowAllPoints, this reaches the scale points through TransformBoxHandler.
				foreach (Transform btn in s.TransformBox.GetComponent<TransformBoxHandler>()?.scalePointsParent.transform)
				{
					ConfigurePoint(null, btn.GetComponent<Button>(),
						PointSelectColor, 1f, 1f, 1f, false);
				}
			}
		}

		// LineDrawController
		foreach (Transform child in saveManager.LineShapeParent)
		{
			LineDrawController ldc = child.GetComponent<LineDrawController>();
			foreach (GameObject pt in ldc.Points)
			{
				ConfigurePoint(pt.GetComponent<Image>(), pt.GetComponent<Button>(),
					PointSelectColor, 1f, 1f, 1f, false);
			}
		}
	}

	/// <summary>
	/// Shared helper: sets image visibility/raycastTarget and full button color block.
	/// </summary>
	void ConfigurePoint(Image img, Button btn,
		Color baseColor, float normalA, float highA, float selA,
		bool enableImage = false)
	{
		if (img != null)
		{
			img.enabled = enableImage;
		}

		if (enableImage && img != null && !img.raycastTarget)
			img.raycastTarget = true;

		ColorBlock cb = btn.colors;
		cb.normalColor = WithAlpha(baseColor, normalA);
		cb.highlightedColor = WithAlpha(PointHighlightColor, highA);
		cb.pressedColor = WithAlpha(baseColor, selA);
		cb.selectedColor = WithAlpha(baseColor, selA);
		cb.disabledColor = WithAlpha(Color.black, 0.1f);
		btn.colors = cb;
	}

	/// <summary>
	/// Hides the world cursor in every case. Before a first point exists it only refreshes the
	/// hints and stores no snap. After that, it stores the position flattened to z = 0.
	/// </summary>
	public void SnapSecondBracket(Vector3 worldPos)
	{
		if (!isDimensionTool) return;

		if (helpText != null)
			helpText.active = true;

		cursorManager.worldCursor.gameObject.SetActive(false);

		if (!isPlacingSecondPoint || previewDimensionScript == null)
		{
			if (helpText != null)
				helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
				{
				new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "Set First Point"),
				new KeyValuePair<Sprite, string>(helpText.EnterKey, "Cancel Dimension")
				});
			return;
		}

		isB2Snapped = true;
		snappedB2Position = new Vector3(worldPos.x, worldPos.y, 0f);

		if (helpText != null)
		{
			helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
			{
			new KeyValuePair<Sprite,string>(helpText.LeftMouseButton,"Set Second Point"),
			new KeyValuePair<Sprite,string>(helpText.EnterKey,"Cancel Dimension")
			});
			helpText.active = false;
		}
	}

	/// <summary>
	/// Restores the cursor and drops the snap. The hint wording depends on how many points are
	/// registered.
	/// </summary>
	public void ClearSecondBracketSnap()
	{
		if (!isDimensionTool) return;

		cursorManager.worldCursor.gameObject.SetActive(true);

		isB2Snapped = false;

		if (helpText != null)
		{
			helpText.active = true;

			string hotkeyText = dimCount == 0 ? "Select First Point" : "Select Second Point";

			helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
			{
			new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, hotkeyText),
			new KeyValuePair<Sprite, string>(helpText.EnterKey, "Cancel Dimension")
			});
			helpText.active = false;
		}
	}

	/// <summary>
	/// Checked in this order, so an object under both a ChamberProperties and a ShapeScript gets
	/// "Chamber". A null result leaves that end free at finalization.
	/// </summary>
	string ResolveSourceTag(Transform t)
	{
		if (t == null) return null;
		if (t.GetComponentInParent<ChamberProperties>() != null) return "Chamber";
		if (t.GetComponentInParent<LineDrawController>() != null) return "LineShape";
		if (t.GetComponentInParent<LineGenerator>() != null) return "Plot";
		if (t.GetComponentInParent<ShapeScript>() != null) return "Shape";
		return null;
	}

	/// <summary>
	/// Changes alpha only when the object has an Image.
	/// </summary>
	void SetAlpha(GameObject go, float a) { Image img = go.GetComponent<Image>(); if (img != null) { Color c = img.color; c.a = a; img.color = c; } }
	Color WithAlpha(Color c, float a) { c.a = a; return c; }
}
