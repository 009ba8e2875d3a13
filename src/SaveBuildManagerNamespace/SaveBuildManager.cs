/*
 * Turns drawing objects into JSON with JsonUtility and rebuilds them from DataModels records,
 * using the prefabs and parent transforms held by the sibling SaveManager. It covers chambers and
 * ACO channels, drainage lines, plots, line shapes, shapes, assets and roads, text boxes, defects
 * and dimensions. A line can bind only chambers that already exist under DotParent: it matches
 * them by code and registers itself on each one. Files whose version is empty or starts with "1."
 * take legacy paths for chamber styles, label placement, line direction and reference layout, and
 * undo and redo data skips those paths. BeginBatchLoad and the FinaliseBatchLoad coroutine move
 * line overlay, arrow and reference rebuilding into one sliced pass.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DataModels;

namespace SaveBuildManagerNamespace
{
    /// <summary>
    /// Works as a scene singleton through Instance. It needs a SaveManager on the same GameObject,
    /// because every instantiate method reads that component's prefabs, parents and loaded file
    /// version.
    /// </summary>
    public class SaveBuildManager : MonoBehaviour
    {
        ChamberStyleManager CSM;
		SaveManager saveManager;
		/// <summary>
		/// Supplies the road prefabs that InstantiateAssetFromInfo picks by asset name.
		/// </summary>
		RoadTool roadTool;
		/// <summary>
		/// Provides the style library used for chamber styles, and turns combine nodes into
		/// connection points.
		/// </summary>
		DrainageTool drainTool;

		/// <summary>
		/// Holds the lines created while _isBatchLoading is set, each with its LineInfo and legacy
		/// flag, until FinaliseBatchLoad handles them. BeginBatchLoad empties it, and so does the
		/// end of FinaliseBatchLoad.
		/// </summary>
		private readonly System.Collections.Generic.List<PendingLineRestore> _pendingLineRestores = new();

		/// <summary>
		/// While true, InstantiateLineFromInfo leaves overlay and arrow rebuilding suppressed and
		/// queues the line instead of restoring its reference at once.
		/// </summary>
		private bool _isBatchLoading;

		//Reference Cache
		private ActionManager actionManagerCache;

		/// <summary>
		/// Each Awake sets this, so the instance that wakes last is the one returned.
		/// </summary>
		public static SaveBuildManager Instance { get; private set; }

		void Awake()
		{
			Instance = this;

			// SaveManager must sit on the same GameObject; the instantiate methods read its
			// prefabs, parents and loadedFileVersion.
			saveManager = GetComponent<SaveManager>();
			// When GlobalRefs is ready its cached references are used; otherwise the first
			// matching object in the scene is searched for.
			CSM = GlobalRefs.IsReady ? GlobalRefs.ChamberStyleManager : FindFirstObjectByType<ChamberStyleManager>();
			roadTool = GlobalRefs.IsReady ? GlobalRefs.RoadTool : FindFirstObjectByType<RoadTool>();
			drainTool = GlobalRefs.IsReady ? GlobalRefs.DrainageTool : FindFirstObjectByType<DrainageTool>();
		}

		/// <summary>
		/// Call this before instantiating lines, then run FinaliseBatchLoad as a coroutine once
		/// they all exist. Lines created outside this pairing take the immediate path. Clearing the
		/// list drops anything left over from an unfinished batch.
		/// </summary>
		public void BeginBatchLoad()
		{
			_pendingLineRestores.Clear();
			_isBatchLoading = true;
		}

		/// <summary>
		/// Uses the pending structural features inside lines to bind them all quickly.
		/// </summary>
		/// <returns></returns>
		public IEnumerator FinaliseBatchLoad()
		{
			// The flag is cleared first, so any line created from here on takes the immediate path
			// instead of joining the list being walked. The method only runs when iterated, for
			// example through StartCoroutine.
			_isBatchLoading = false;

			// The first pass lifts the suppression set at instantiate time and rebuilds overlays
			// and arrows for every queued line.
			foreach (var pending in _pendingLineRestores)
			{
				// A queued line destroyed before finalising compares equal to null under Unity's
				// object rules, so it is skipped.
				if (pending.lc == null) continue;
                
				pending.lc.suppressOverlayRebuild = false;

				if (pending.lc.arrowlinerenderer != null)
				{
					pending.lc.arrowlinerenderer.suppressUpdates = false;
				}

				var creator = pending.lc.GetComponentInChildren<AddOverlayToLineRenderer>();
				if (creator != null)
				{
					// A batched line's creator has stayed in its loading state since
					// instantiation. The flag is raised again around this rebuild and lowered
					// after it, which ends the loading state that the immediate path ends inside
					// InstantiateLineFromInfo.
					creator.isLoading = true;
					creator.UpdateLineOverlays();
					creator.isLoading = false;
				}

				//Flush Out Deferred Arrow Calculations
				if (pending.lc.arrowlinerenderer != null)
				{
					// Arrows are cleared and rebuilt after the overlays, so the updates suppressed
					// during loading happen once per line.
					pending.lc.arrowlinerenderer.ClearArrows();
					pending.lc.arrowlinerenderer.UpdateArrows();
				}
			}

			// Forces canvas layout and waits one frame, so the overlays built above exist and are
			// laid out before the second pass binds references to them.
			Canvas.ForceUpdateCanvases();
			yield return null;
            
			int count = 0;
			// The second pass restores saved pipe references. Unlike RestoreReferenceWhenReady it
			// does not wait: a line whose OverlayLine has no BindedRef at this point gets no
			// reference restored.
			foreach (var pending in _pendingLineRestores)
			{
				if (pending.lc == null) continue;
				var mathCore = pending.lc.GetComponentInChildren<OverlayLine>();

				//Restore Core Reference Pipes Physically
				if (mathCore != null && mathCore.BindedRef != null)
					RestoreLineReference(pending.lc.gameObject, pending.info, pending.isLegacy);

				// Only lines that still exist are counted. With 45 live lines the loop yields
				// after the 20th and the 40th, so the work spreads over three frames.
				count++;
				// Yield every 20 lines to prevent frame drops
				if (count % 20 == 0) yield return null;
			}

			_pendingLineRestores.Clear();
		}

		/// <summary>
		/// Serializes Chambers
		/// </summary>
		/// <param name="dot"></param>
		/// <returns></returns>
		public string SaveDotToJson(GameObject dot, bool usePreviousText = false)
		{
			// Returns null when neither the dot nor its children carry ChamberProperties. An
			// AcoScript above the chamber marks an ACO. With usePreviousText set, the stored
			// previousRef and previousIL are written instead of the live field texts.
			var chamber = dot.GetComponent<ChamberProperties>();
			if (chamber == null)
				chamber = dot.GetComponentInChildren<ChamberProperties>();
			if (chamber == null)
			{
				Debug.LogWarning("[SaveDotToJson] No ChamberProperties found.");
				return null;
			}
            
			AcoScript aco = chamber.GetComponentInParent<AcoScript>();
			bool isAco = aco != null;
            
			// For an ACO the chamber sits on the ACO's point, so name, position and rotation come
			// from the ACO root, which is what InstantiateDotFromInfo recreates.
			Transform saveTransform = isAco ? aco.transform : dot.transform;
            
			Vector3 size = (Vector3)chamber.chamberSize;
			Vector3 nodeLocalPos = chamber.node.transform.localPosition;
			Vector3 rotation = Vector3.zero;
			Vector2 pivot = Vector2.zero;

			// An ACO stores its rect size, its point's anchored position, its rotation and its
			// pivot. A plain chamber stores chamberSize and its node's local position here, with
			// zero rotation and pivot.
			if (isAco)
			{
				var acoRT = aco.GetComponent<RectTransform>();
				var pointRT = aco.Point.GetComponent<RectTransform>();
				size = (Vector3)acoRT.sizeDelta;
				nodeLocalPos = (Vector3)pointRT.anchoredPosition;
				rotation = saveTransform.localRotation.eulerAngles;
				pivot = acoRT.pivot;
			}
            
			string refText = usePreviousText ? chamber.textProperties.previousRef : chamber.ReferenceInputField.text;
			string ilText = usePreviousText ? chamber.textProperties.previousIL : chamber.ILInputField.text;
			// A missing attach point is saved as the origin.
			Vector3 attachA = chamber.AttachPointA ? chamber.AttachPointA.transform.localPosition : Vector3.zero;
			Vector3 attachB = chamber.AttachPointB ? chamber.AttachPointB.transform.localPosition : Vector3.zero;
			
			// Parallel-blind data is written only for a blind chamber on a line with more than one
			// lane and a chosen lane. In every other case lane -1, an empty core code and a zero
			// position are saved, and loading rebuilds its own defaults.
			bool hasBlindParallel = chamber.ChamberBlind && chamber.line != null && chamber.line.lineCount > 1 && chamber.blindTargetLane >= 0;
            
			DotInfo info = new DotInfo(
				chamber.linecode, chamber.blindlinecode, chamber.GetIndexOnLine(), chamber.chamberColor.a,
				chamber.GetChamberColorAsHexCode(), size, nodeLocalPos, rotation, pivot,
				saveTransform.gameObject.name, isAco ? "Aco" : "Chamber", refText, ilText,
				saveTransform.localPosition, chamber.code, chamber.GetRefColourAsHex(), chamber.GetILColourAsHex(),
				chamber.ReferenceInputField.textComponent.color.a, chamber.ILInputField.textComponent.color.a,
				chamber.isBend, chamber.ChamberBlind, chamber.Branchpoint, saveTransform.localRotation.eulerAngles,
				chamber.ReferenceText.transform.localPosition, chamber.ReferenceInputField.textComponent.fontSize,
				chamber.ILInputField.textComponent.fontSize, chamber.IsRefBold(), chamber.IsILBold(),
				chamber.IsRefItalic(), chamber.IsILItalic(), chamber.IsRefUnderline(), chamber.IsILUnderline(),
				chamber.isHighlight(), chamber.GethighlightColAsHex(), chamber.GetHighlightColOpacity(),
				chamber.sewerType.ToString(), chamber.drainStyle.ToString(), attachA, attachB, chamber.isCombineNode,
				hasBlindParallel, hasBlindParallel ? chamber.blindTargetLane : -1,
				hasBlindParallel ? chamber.blindTargetCoreLineCode : string.Empty,
				hasBlindParallel ? chamber.blindLogicalPosition : Vector3.zero);
                
			return JsonUtility.ToJson(info);
		}

		/// <summary>
		/// Init method for chamber saves
		/// </summary>
		/// <param name="dotInfo"></param>
		/// <param name="forceInstantiate"></param>
		/// <returns></returns>
		public GameObject InstantiateDotFromInfo(DataModels.DotInfo dotInfo, bool forceInstantiate = false, bool isUndoRedo = true)
		{
			if (saveManager == null)
				Debug.LogWarning("[SaveBuildManager] SaveManager is null!");

			// A file counts as legacy when no version is recorded or the version starts with "1.".
			// For example "1.4" is legacy and "2.0" is not.
			string d = saveManager.loadedFileVersion;
			bool isLegacyFile = string.IsNullOrEmpty(d) || d.StartsWith("1.");
			// isUndoRedo defaults to true, which turns legacy handling off and keeps the saved
			// object name. A file load must pass false to get legacy handling and renaming.
			if (isUndoRedo) isLegacyFile = false;

			// Unless forceInstantiate is set, an existing dot with the same non-empty code is
			// returned instead of a duplicate. The search checks each direct child of DotParent
			// together with its descendants.
			if (!forceInstantiate && !string.IsNullOrEmpty(dotInfo.code))
			{
				foreach (Transform child in saveManager.DotParent.transform)
				{
					var chamberProperties = child.GetComponentInChildren<ChamberProperties>();
					if (chamberProperties != null && chamberProperties.code == dotInfo.code)
					{
						return child.gameObject;
					}
				}
			}

			bool isAco = dotInfo.objTag == "Aco";
			GameObject dot;
			ChamberProperties cp;

			// Instantiate Database GameObjects
			dot = Instantiate(isAco ? saveManager.AcoPrefab : saveManager.DotPrefab, dotInfo.position, Quaternion.identity, saveManager.DotParent);
			if (!string.IsNullOrEmpty(dotInfo.objectName)) dot.name = dotInfo.objectName;
			if (!string.IsNullOrEmpty(dotInfo.objTag)) dot.tag = dotInfo.objTag;

			// An ACO's ChamberProperties lives on its point, which is activated first.
			if (isAco)
			{
				AcoScript aco = dot.GetComponent<AcoScript>();
				aco.Point.gameObject.SetActive(true);
				cp = aco.Point.GetComponent<ChamberProperties>();
			}
			else
			{
				cp = dot.GetComponent<ChamberProperties>();
			}

			cp.code = dotInfo.code;
			cp.linecode = dotInfo.linecode;
			cp.blindlinecode = dotInfo.blindlinecode;
			cp.isCombineNode = dotInfo.isCombineNode;
			cp.isBend = dotInfo.isbend;
			cp.ChamberBlind = dotInfo.isblindpoint;
			cp.Branchpoint = dotInfo.isbranchMh;

			// A blind chamber with saved parallel data gets its lane and core line back. A missing
			// core code falls back to the chamber's own linecode. A NaN or infinite logical
			// position falls back to the saved position, flattened to z = 0.
			if (cp.ChamberBlind && dotInfo.hasBlindParallelData)
			{
				cp.blindTargetLane = dotInfo.blindTargetLane;
				cp.blindTargetCoreLineCode = !string.IsNullOrEmpty(dotInfo.blindTargetCoreLineCode) ? dotInfo.blindTargetCoreLineCode : cp.linecode;
				Vector3 savedLogical = dotInfo.blindLogicalPosition;
				bool valid = !float.IsNaN(savedLogical.x) && !float.IsNaN(savedLogical.y) && !float.IsInfinity(savedLogical.x) && !float.IsInfinity(savedLogical.y);
				cp.blindLogicalPosition = valid ? savedLogical : dotInfo.position;
				cp.blindLogicalPosition.z = 0f;
			}
			else if (cp.ChamberBlind)
			{
				// A blind chamber saved without that data starts with no lane, its own line as
				// core line, and its saved position.
				cp.blindTargetLane = -1;
				cp.blindTargetCoreLineCode = cp.linecode;
				cp.blindLogicalPosition = dotInfo.position;
				cp.blindLogicalPosition.z = 0f;
			}
			

			// An empty or unknown sewer type leaves the prefab's value in place.
			if (!string.IsNullOrEmpty(dotInfo.Sewertype) && System.Enum.TryParse(dotInfo.Sewertype, out DrainPlan.SewerType sewer))
			{
				cp.sewerType = sewer;
			}

			dot.transform.localPosition = dotInfo.position;
			// Rotation is held at identity while style, size, node position and label are applied;
			// the saved z rotation is set only afterwards.
			dot.transform.localRotation = Quaternion.identity;

			// Style Block
			if (isAco)
			{
				// Every ACO gets a fixed black 300 by 300 Point style; its saved size is applied
				// afterwards.
				cp.SetChamberStyle(new DrainPlan.DrainConfig
				{
					drainStyle = DrainPlan.DrainStyle.Point,
					sewerType = cp.sewerType,
					styleColor = Color.black,
					styleSizeMM = new Vector2(300f, 300f)
				}, false);
			}
			else
			{
				// Legacy files map old style names through ResolveLegacyDrainStyle. Newer files
				// parse the enum name case-insensitively and fall back to MH_Square_Filled.
				DrainPlan.DrainStyle resolvedDrainStyle;
				if (isLegacyFile)
				{
					resolvedDrainStyle = ResolveLegacyDrainStyle(dotInfo.chambertype, dotInfo.isblindpoint, dotInfo.isbend);
				}
				else
				{
					if (!System.Enum.TryParse(dotInfo.chambertype, true, out resolvedDrainStyle))
						resolvedDrainStyle = DrainPlan.DrainStyle.MH_Square_Filled;
				}

				// A blind chamber is never drawn as a Point; that style is changed to None.
				if (cp.ChamberBlind && resolvedDrainStyle == DrainPlan.DrainStyle.Point) resolvedDrainStyle = DrainPlan.DrainStyle.None;
                
				cp.SetChamberStyle(drainTool.styleLibrary.GetStyle(resolvedDrainStyle), false);
			}

			// For an ACO, size, pivot and connection point go onto the RectTransforms and its
			// drain style is fixed to Channel. A legacy chamber keeps the size its style gave it;
			// only newer chambers apply the saved DrainSize.
			if (isAco)
			{
				RectTransform dotTransform = dot.GetComponent<RectTransform>();
				dotTransform.sizeDelta = dotInfo.DrainSize;
				dotTransform.pivot = dotInfo.Pivot;
                
				AcoScript aco = dot.GetComponent<AcoScript>();
				RectTransform ACOPointTransform = aco.Point.GetComponent<RectTransform>();
				ACOPointTransform.anchoredPosition = dotInfo.ConnectionPoint;
				cp.chamberSize = dotInfo.DrainSize;
				cp.drainStyle = DrainPlan.DrainStyle.Channel;
			}
			else if (!isLegacyFile)
			{
				cp.ApplyChamberSize(dotInfo.DrainSize);
			}

			if (!isAco)
			{
				RectTransform nodeRect = cp.node.GetComponent<RectTransform>();
				RectTransform chamberRect = cp.GetComponent<RectTransform>();
				// The saved node offset must fit inside the chamber. With a 40 by 40 chamber and a
				// 10 by 10 node the limit is 15 on each axis, so (10, -5) is kept and (20, 0)
				// resets to the centre. Any offset also resets when the node is wider or taller
				// than the chamber.
				Vector2 savedPos = dotInfo.ConnectionPoint;

				// Reject broken Numerical Variables
				if (float.IsNaN(savedPos.x) || float.IsNaN(savedPos.y) || float.IsInfinity(savedPos.x) || float.IsInfinity(savedPos.y))
				{
					Debug.LogWarning($"[NodePos] Invalid numeric values {savedPos}, resetting to center.");
					savedPos = Vector2.zero;
				}
				else
				{
					Vector2 totalSz = chamberRect.rect.size;
					Vector2 nodeSz = nodeRect.rect.size;
					float maxX = (totalSz.x * 0.5f) - (nodeSz.x * 0.5f);
					float maxY = (totalSz.y * 0.5f) - (nodeSz.y * 0.5f);

					if (maxX < 0 || maxY < 0 || savedPos.x < -maxX || savedPos.x > maxX || savedPos.y < -maxY || savedPos.y > maxY)
					{
						savedPos = Vector2.zero;
					}
				}
                
				nodeRect.localPosition = savedPos;
			}

			if (!string.IsNullOrEmpty(dotInfo.colorHex))
				cp.SetChamberColorWithHex(dotInfo.colorHex, dotInfo.colorOpacity);

			cp.ReferenceInputField.SetTextWithoutNotify(dotInfo.reference);
			cp.ILInputField.SetTextWithoutNotify(dotInfo.invertlevel);
			// A saved size of zero or less leaves the prefab's font size.
			if (dotInfo.refsize > 0) cp.ReferenceInputField.textComponent.fontSize = dotInfo.refsize;
			if (dotInfo.ilsize > 0) cp.ILInputField.textComponent.fontSize = dotInfo.ilsize;

			RectTransform refRect = cp.ReferenceText.GetComponent<RectTransform>();
			Vector3 worldPos = Vector3.zero;

			// A legacy label is placed by anchoredPosition before the dot rotates, and its world
			// position is noted so the later rotation does not carry it around.
			if (isLegacyFile)
			{
				refRect.anchoredPosition = dotInfo.refpos;
				worldPos = refRect.position;
			}
			else
			{
				refRect.localPosition = dotInfo.refpos;
			}

			// Only the z angle is restored.
			dot.transform.localRotation = Quaternion.Euler(0f, 0f, dotInfo.rotation.z);

			// Counter-rotates the label by the dot's rotation so it does not turn with the
			// chamber, and resets the label's scale.
			refRect.localRotation = Quaternion.Inverse(dot.transform.localRotation);
			refRect.localScale = Vector3.one;

			// A legacy label is put back at the world position noted before rotation and set
			// upright in world space.
			if (isLegacyFile)
			{
				refRect.position = worldPos;
				refRect.rotation = Quaternion.identity;
			}

			cp.SetRefColourFromHex(dotInfo.RefHexColour);
			cp.SetILColourFromHex(dotInfo.ILHexColour);

			//Restore Typefaces
			FontStyles refStyle = FontStyles.Normal, ilStyle = FontStyles.Normal;
			// Styles are rebuilt from the saved flags, so any style already on the prefab text is
			// replaced.
			if (dotInfo.isRefbold) refStyle |= FontStyles.Bold;
			if (dotInfo.isRefitalic) refStyle |= FontStyles.Italic;
			if (dotInfo.isRefunderline) refStyle |= FontStyles.Underline;
			if (dotInfo.isILbold) ilStyle |= FontStyles.Bold;
			if (dotInfo.isILitalic) ilStyle |= FontStyles.Italic;
			if (dotInfo.isILunderline) ilStyle |= FontStyles.Underline;
			cp.ReferenceInputField.textComponent.fontStyle = refStyle;
			cp.ILInputField.textComponent.fontStyle = ilStyle;

			// A highlight needs both the flag and a colour. Its saved opacity is set after the
			// colour, so it overrides the alpha that the colour gives. Without both, the highlight
			// object is hidden.
			if (dotInfo.ishighlight && !string.IsNullOrEmpty(dotInfo.highlightcol))
			{
				cp.TextSelected.SetActive(true);
				cp.SetHighlightColFromHex(dotInfo.highlightcol);
				Image img = cp.TextSelected.GetComponent<Image>();
				if (img != null)
				{
					Color c = img.color; c.a = dotInfo.highlightopacity;
					img.color = c;
				}
			}
			else cp.TextSelected.SetActive(false);

			if (cp.AttachPointA != null) cp.AttachPointA.transform.localPosition = dotInfo.AttachPosA;
			if (cp.AttachPointB != null) cp.AttachPointB.transform.localPosition = dotInfo.AttachPosB;

			// Override Default Startup States
			cp.LineControllers.Clear(); 

			// LineControllers was emptied above, so the chamber is linked to a line again only
			// when InstantiateLineFromInfo finds it by code. A combine node is turned into a
			// connection point by DrainageTool.
			if (cp.isCombineNode)
			{
				drainTool.MakeNodeConnectionPoint(cp);
			}

			// On load this replaces the saved objectName set earlier (undo and redo keep it). That
			// name is cleared first, so that GenerateObjectName counts only the chambers before this
			// one, as DrainageTool numbers a new chamber (a file's MH01 loads as MH01).
			if (!isUndoRedo)
			{
				dot.name = string.Empty;
				dot.name = GenerateObjectName(dot.transform.parent, cp.drainStyle);
			}
            
			return dot;
		}

		/// <summary>
		/// Saves the LineController to a seralised Json
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		public string SaveLineToJson(lineController line)
		{
			// Returns null for a null line. Only the reference bound to the line's first
			// OverlayLine is saved. For size, material and length, a non-empty previous value is
			// written in place of the current one.
			if (line == null) return null;

			var references = new List<RefOverlayInfo>();
			OverlayLine mathOverlay = line.GetComponentInChildren<OverlayLine>();
			if (mathOverlay != null && mathOverlay.BindedRef != null)
			{
				ReferenceScript refScript = mathOverlay.BindedRef.GetComponentInChildren<ReferenceScript>();
				if (refScript != null)
				{
					string s = !string.IsNullOrEmpty(refScript.prevSize) ? refScript.prevSize : refScript.Size;
					string m = !string.IsNullOrEmpty(refScript.prevMaterial) ? refScript.prevMaterial : refScript.Material;
					string l = !string.IsNullOrEmpty(refScript.prevLength) ? refScript.prevLength : refScript.Length;
					RectTransform rt = refScript.GetComponent<RectTransform>();

					references.Add(new RefOverlayInfo(refScript.gameObject.name, "true", rt != null ? rt.localPosition : Vector3.zero, rt != null ? rt.sizeDelta : Vector2.zero, refScript.ReferenceBox.sizeDelta, refScript.ReferenceBox.localPosition, refScript.PipeReference.textComponent.fontSize, refScript.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Bold), refScript.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Italic), refScript.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Underline), refScript.IsHighlight(), refScript.GetHighlightColAsHex(), refScript.PipeReference.GetComponent<UnityEngine.UI.Image>().color.a, refScript.GetTextColAsHex(), refScript.PipeReference.textComponent.color.a, s, m, l));
				}
			}

			List<string> dotCodes = new (); //Serialise chamber codes
			List<int> dotIndices = new (); //index order

			// Dots are written in list order with indices 0 to n-1; loading sorts by these
			// indices.
			for (int i = 0; i < line.dots.Count; i++)
			{
				dotCodes.Add(line.dots[i].code);
				dotIndices.Add(i);
			}

			// Direction is written both as a flag and as its name; loading reads the flag.
			bool isDownStreamValue = line.direction == DrainPlan.Direction.Downstream;

			return JsonUtility.ToJson(new LineInfo(
				line.code,
				line.gameObject.name,
				line.transform.localPosition,
				line.GetLineColorAsHEX(),
				line.GetLineOpacity().ToString(),
				line.sewerType.ToString(),
				line.isbranched,
				isDownStreamValue,
				line.blindline,
				line.isgullyline,
				line.arrowType.ToString(),
				line.arrowCount,
				line.ArrowSize,
				line.lineThickness,
				line.lineCount,
				references,
				dotCodes,
				dotIndices,
				line.direction.ToString(),
				line.lineType.ToString(),
				line.arrowlinerenderer.isCreate.ToString(),
				line.branchStartPort.ToString(),
				line.hasExplicitBranchStartPort,
				line.branchEndPort.ToString(),
				line.hasExplicitBranchEndPort
			), prettyPrint: true);
		}

		/// <summary>
		/// Returns null for null info, or when the prefab lacks a lineController or a LineRenderer.
		/// cleanState skips binding chambers. includeReferences matters only on the immediate path,
		/// because a batched line's reference is handled in FinaliseBatchLoad either way.
		/// isUndoRedo defaults to true and turns legacy handling off.
		/// </summary>
		public GameObject InstantiateLineFromInfo(LineInfo info, bool cleanState = false, bool includeReferences = true, bool isUndoRedo = true)
		{
			if (info == null) return null;
			string d = saveManager.loadedFileVersion;
			bool isLegacyFile = string.IsNullOrEmpty(d) || d.StartsWith("1.");
			if (isUndoRedo) isLegacyFile = false;

			GameObject line = Instantiate(saveManager.LinePrefab, saveManager.LineParent);
			line.name = info.Line_Name;
			line.transform.localPosition = info.lineobjpos;
			line.transform.localRotation = Quaternion.identity;
			line.transform.localScale = Vector3.one;
			lineController lc = line.GetComponent<lineController>();
			LineRenderer lr = line.GetComponent<LineRenderer>();

			if (lc == null || lr == null)
			{
				Debug.LogError("[InstantiateLineFromInfo] Missing lineController or LineRenderer");
				Destroy(line);
				return null;
			}

			lc.code = info.code;
			// The renderer stays off until its positions are set from the bound chambers.
			lr.enabled = false; 

			// Locks out arrows updating every time a dot propagates
			AddOverlayToLineRenderer creator = line.GetComponentInChildren<AddOverlayToLineRenderer>();
			if (creator != null)
			{
				creator.autoCreateOnStart = false;
				creator.isLoading = true;
			}

			// In a batch, overlay rebuilding and arrow updates stay off until FinaliseBatchLoad
			// turns them back on.
			if (_isBatchLoading)
			{
				lc.suppressOverlayRebuild = true;
				if (lc.arrowlinerenderer != null)
					lc.arrowlinerenderer.suppressUpdates = true;
			}
			
			// Style Maps gracefully against Edge Saves
			if (!string.IsNullOrEmpty(info.Type) && System.Enum.TryParse(info.Type, out DrainPlan.SewerType sewer)) lc.sewerType = sewer;

			// A thickness of zero or less falls back to 2.
			lc.SetLineThickness(info.lineThickness > 0 ? info.lineThickness : 2f);

			// Both current and older line type names are accepted; anything else gives the Default
			// type.
			if (!string.IsNullOrEmpty(info.linetype) && TryResolveLineType(info.linetype, out var parsedLineType)) lc.SetLineType(parsedLineType, lc);
			else lc.SetLineType(DrainPlan.LineType.Default, lc);

			lc.isgullyline = info.isgullyline;
			lc.blindline = info.blindline;
			lc.isbranched = info.branchedline;
			// Each port defaults to Center and takes the saved name only when it parses, ignoring
			// case. The explicit flags are copied as saved.
			lc.branchStartPort = DrainPlan.ChamberBranchPort.Center;
			if (!string.IsNullOrEmpty(info.branchStartPort) &&
				System.Enum.TryParse(info.branchStartPort, true, out DrainPlan.ChamberBranchPort parsedStartPort))
			{
				lc.branchStartPort = parsedStartPort;
			}
			lc.hasExplicitBranchStartPort = info.hasExplicitBranchStartPort;
			lc.branchEndPort = DrainPlan.ChamberBranchPort.Center;
			if (!string.IsNullOrEmpty(info.branchEndPort) &&
				System.Enum.TryParse(info.branchEndPort, true, out DrainPlan.ChamberBranchPort parsedEndPort))
			{
				lc.branchEndPort = parsedEndPort;
			}
			lc.hasExplicitBranchEndPort = info.hasExplicitBranchEndPort;

			DrainPlan.Direction direction;
			// Legacy files store direction as arrowflip text: "true" in any case means Upstream,
			// and anything else, including a missing value, means Downstream. Newer files use
			// isDownStream.
			if (isLegacyFile)
			{
				string flipStr = info.arrowflip ?? "";
				direction = flipStr.ToLowerInvariant() == "true" ? DrainPlan.Direction.Upstream : DrainPlan.Direction.Downstream;
			}
			else
			{
				direction = info.isDownStream ? DrainPlan.Direction.Downstream : DrainPlan.Direction.Upstream;
			}

			lc.SetLineDirection(direction);
			// Arrow creation is on only for the text "true", in any case.
			lc.arrowlinerenderer.isCreate = !string.IsNullOrEmpty(info.isCreate) && info.isCreate.ToLowerInvariant() == "true";

			// The hex is stored without '#', so one is added for parsing. The colour is applied
			// only when the hex parses, with the saved opacity text as alpha, or 1 when that text
			// is missing.
			if (!string.IsNullOrEmpty(info.Color) && ColorUtility.TryParseHtmlString("#" + info.Color, out Color parsedCol))
			{
				float opacity = 1f;
				if (!string.IsNullOrEmpty(info.opacity)) float.TryParse(info.opacity, out opacity);
				lc.SetColor(new Color(parsedCol.r, parsedCol.g, parsedCol.b, opacity));
			}

			// Lane count, arrow count and arrow size apply only when positive, so zero keeps the
			// prefab's values. The arrow type applies only when it parses.
			if (info.lineCount > 0) lc.SetLineCount(info.lineCount);
			if (!string.IsNullOrEmpty(info.arrowType) && System.Enum.TryParse(info.arrowType, out DrainPlan.ArrowType at)) lc.SetArrowType(at);

			if (info.arrowCount > 0) lc.SetArrowCount(info.arrowCount);
			if (info.arrowSize > 0) lc.SetArrowSize(info.arrowSize);

			// Chambers are matched by code among every ChamberProperties under DotParent, inactive
			// ones included, so they must be loaded first. Empty codes are dropped. Each code is
			// paired with its saved index, or its list position when indices are missing, then
			// sorted: codes [A, B, C] with indices [2, 0, 1] bind in the order B, C, A.
			if (!cleanState && info.dotCodes != null)
			{
				lc.dots.Clear();
				var allDots = saveManager.DotParent.GetComponentsInChildren<ChamberProperties>(true);

				var pairs = new System.Collections.Generic.List<(int order, string code)>();
				for (int i = 0; i < info.dotCodes.Count; i++)
				{
					string targetCode = info.dotCodes[i];
					if (string.IsNullOrEmpty(targetCode)) continue;
					int originalIndex = (info.dotIndices != null && i < info.dotIndices.Count) ? info.dotIndices[i] : i;
					pairs.Add((originalIndex, targetCode));
				}

				pairs.Sort((a, b) => a.order.CompareTo(b.order));

				foreach (var pair in pairs)
				{
					// A code with no matching chamber is skipped, so the line can end up with
					// fewer dots than were saved. When codes repeat, the first chamber found is
					// used.
					ChamberProperties match = System.Array.Find(allDots, c => c.code == pair.code);
					if (match != null)
					{
						lc.dots.Add(match);
						if (!match.LineControllers.Contains(lc)) match.LineControllers.Add(lc);
						// A normal chamber takes this line as its own when it has no line yet or
						// its linecode names this line. Otherwise it keeps the line it already
						// has.
						if (!match.ChamberBlind)
						{
							if (match.line == null || match.linecode == lc.code)
								match.line = lc;
						}
						else if (!lc.blindline)
						{
							// A blind chamber is claimed only by a non-blind line named as its
							// core line or its linecode. Both codes are then set to this line.
							if (match.blindTargetCoreLineCode == lc.code || match.linecode == lc.code)
							{
								match.line = lc;
								match.linecode = lc.code;
								match.blindTargetCoreLineCode = lc.code;
							}
						}
					}
				}
			}

			// Renderer points are set from the chambers' world positions, in bound order.
			lr.positionCount = lc.dots.Count;
            
			for (int i = 0; i < lc.dots.Count; i++)
			{
				if (lc.dots[i] != null) lr.SetPosition(i, lc.dots[i].transform.position);
			}

			lr.enabled = true;

			// Deferred execution logic handler
			if (_isBatchLoading)
			{
				// A batched line is queued with the legacy flag decided here. Otherwise overlays
				// rebuild now, the reference is restored once it appears, and the overlay creator
				// leaves its loading state.
				_pendingLineRestores.Add(new PendingLineRestore { lc = lc, info = info, isLegacy = isLegacyFile });
			}
			else
			{
				lc.suppressOverlayRebuild = false;
				if (lc.arrowlinerenderer != null)
					lc.arrowlinerenderer.suppressUpdates = false;
				
				lc.RebuildOverlays();

				if (includeReferences)
					StartCoroutine(RestoreReferenceWhenReady(lc, info, isLegacyFile));

				if (creator != null) creator.isLoading = false;
			}

			return line;
		}

		/// <summary>
		/// Polls once per frame until the line's OverlayLine, inactive ones included, has a bound
		/// reference, then restores it once. It stops quietly if the line is destroyed. It logs a
		/// warning after two seconds of scaled game time, because elapsed adds Time.deltaTime.
		/// </summary>
		private IEnumerator RestoreReferenceWhenReady(lineController lc, LineInfo info, bool isLegacyFile)
		{
			// Validate up front - if already destroyed, nothing to do
			if (!lc || info == null) yield break;

			float timeout = 2f;
			float elapsed = 0f;

			while (elapsed < timeout)
			{
				// Guard every loop iteration - lc may be destroyed mid-wait
				if (!lc) yield break;

				OverlayLine mathOverlay = null;
				try
				{
					mathOverlay = lc.GetComponentInChildren<OverlayLine>(true);
				}
				catch (MissingReferenceException)
				{
					// Accessing a destroyed line can throw MissingReferenceException; that ends
					// the wait.
					yield break;
				}

				if (mathOverlay != null && mathOverlay.BindedRef != null)
				{
					if (!lc) yield break;
					RestoreLineReference(lc.gameObject, info, isLegacyFile);
					yield break;
				}

				elapsed += Time.deltaTime;
				yield return null;
			}

			if (lc)
				Debug.LogWarning($"[RestoreReferenceWhenReady] Timed out waiting for reference on '{lc.name}'");
		}

		/// <summary>
		/// Applies the first saved reference that carries size, material or length data to the
		/// ReferenceScript bound to the line's OverlayLine. Returns early when the line, its saved
		/// overlays, the overlay or the script is missing.
		/// </summary>
		private void RestoreLineReference(GameObject lineObj, LineInfo info, bool isLegacyFile)
		{
			if (lineObj == null || info.RefOverlays == null || info.RefOverlays.Count == 0) return;

			var catalogOverlays = FilterLegacyRefOverlays(info.RefOverlays, info.Line_Name);
			if (catalogOverlays == null || catalogOverlays.Count == 0)
			{
				// A blank reference has no saved layout to apply: it is placed as the program
				// places a blank reference, so a saved and reloaded run saves the same again.
				OverlayLine blankOverlay = lineObj.GetComponentInChildren<OverlayLine>(true);
				ReferenceScript blankRef = blankOverlay != null && blankOverlay.BindedRef != null ? blankOverlay.BindedRef.GetComponent<ReferenceScript>() : null;
				if (blankRef != null) blankRef.UpdateOverlay();
				return;
			}

			DataModels.RefOverlayInfo overlayToApply = catalogOverlays[0];
			OverlayLine mathOverlay = lineObj.GetComponentInChildren<OverlayLine>(true);

			if (mathOverlay == null || mathOverlay.BindedRef == null) return;

			ReferenceScript refScript = mathOverlay.BindedRef.GetComponent<ReferenceScript>();
			if (refScript == null) return;

			// isRestoring is raised for the whole restore and lowered only at the end.
			refScript.isRestoring = true;

			refScript.Size = overlayToApply.size;
			refScript.Material = overlayToApply.material;
			refScript.Length = overlayToApply.length;

			RectTransform refRect = refScript.GetComponent<RectTransform>();
			// Legacy files skip saved positions and sizes, so the reference and its text box keep
			// the layout the program gives them. Font, style and colours still apply.
			if (!isLegacyFile)
			{
				refRect.localPosition = overlayToApply.refobjposition;
				refRect.sizeDelta = overlayToApply.refobjscale;
				refScript.ReferenceBox.localPosition = overlayToApply.reftextpos;
				refScript.ReferenceBox.sizeDelta = overlayToApply.reftextscale;
			}

			TMP_Text refText = refScript.PipeReference.textComponent;
			refText.fontSize = overlayToApply.reftextsize;

			FontStyles style = FontStyles.Normal;
			if (overlayToApply.isbold) style |= FontStyles.Bold;
			if (overlayToApply.isitalic) style |= FontStyles.Italic;
			if (overlayToApply.isunderline) style |= FontStyles.Underline;
			refText.fontStyle = style;

			// Unlike the line colour, no '#' is added here, so the saved value is parsed as
			// written. When parsing fails, the text keeps its current colour.
			if (!string.IsNullOrEmpty(overlayToApply.textcolor) && ColorUtility.TryParseHtmlString(overlayToApply.textcolor, out Color refTextCol))
			{
				refTextCol.a = overlayToApply.textalpha;
				refText.color = refTextCol;
			}

			// Without the highlight flag, the highlight colour and opacity are left as they are.
			if (overlayToApply.ishighlight)
			{
				refScript.SetHighlightColFromHex(overlayToApply.highlightcol);
				var img = refScript.PipeReference.GetComponent<Image>();
                
				if (img != null)
				{
					Color c = img.color;
					c.a = overlayToApply.highlightopacity;
					img.color = c;
				}
			}

			// Rebuilds the text mesh now, so the new font size and style are in it before the rect
			// is resized and the overlays and references update.
			refText.ForceMeshUpdate();
			refScript.ResizeRectTransform();
			refScript.UpdateOverlay();
			refScript.UpdateReferences();
			refScript.isRestoring = false;
		}
        
		private List<RefOverlayInfo> FilterLegacyRefOverlays(List<RefOverlayInfo> overlays, string lineName)
		{
			// Keeps entries with a non-blank size, material or length. Returns null rather than an
			// empty list when none qualify, so callers check for both.
			if (overlays == null || overlays.Count == 0) return null;

			var actualCatalogOverlays = new List<RefOverlayInfo>();

			foreach (var overlay in overlays)
			{
				if (overlay == null) continue;
				// Check if data actually exists to prevent loading empty arrays
				bool hasData = !string.IsNullOrWhiteSpace(overlay.size)
							   || !string.IsNullOrWhiteSpace(overlay.material)
							   || !string.IsNullOrWhiteSpace(overlay.length);

				if (hasData)
					actualCatalogOverlays.Add(overlay);
			}

			return actualCatalogOverlays.Count > 0 ? actualCatalogOverlays : null;
		}

		/// <summary>
		/// Numbers a name by counting siblings under parent whose names start with the prefix. MH_
		/// and IC_ styles use the prefixes MH and IC; other styles use their full name. With
		/// siblings MH01, MH02 and IC01, an MH_Circle_Filled chamber becomes MH03, padded to two
		/// digits. A Gully is counted under its style name but written with the prefix G.
		/// </summary>
		internal static string GenerateObjectName(Transform parent, DrainPlan.DrainStyle style)
		{
			string prefix;

			if (style.ToString().StartsWith("MH_"))
				prefix = "MH";
			else if (style.ToString().StartsWith("IC_"))
				prefix = "IC";
			else
				prefix = style.ToString();

			int index = 1;
			foreach (Transform child in parent)
			{
				if (child.name.StartsWith(prefix))
					index++;
			}

			if (style == DrainPlan.DrainStyle.Gully)
			{
				prefix = "G";
			}

			return $"{prefix}{index:00}";
		}

		/// <summary>
		/// The order of checks matters. Empty text gives MH_Square_Filled. An exact enum name in
		/// any case wins next. Then any blind or bend chamber, or the text Blind, becomes Point.
		/// Only after that are old names mapped. A blind chamber saved as "FMH.Circle" therefore
		/// resolves to Point, which InstantiateDotFromInfo turns into None.
		/// </summary>
		private DrainPlan.DrainStyle ResolveLegacyDrainStyle(string oldStyle, bool isBlind, bool isBend)
		{
			if (string.IsNullOrEmpty(oldStyle))
				return DrainPlan.DrainStyle.MH_Square_Filled;

			if (System.Enum.TryParse(oldStyle, true, out DrainPlan.DrainStyle exactMatch))
				return exactMatch;

			if (isBlind || isBend || oldStyle == "Blind" || oldStyle == "None")
				return DrainPlan.DrainStyle.Point;

			// Each old name maps to one current style, through either of its two spellings where
			// two exist. Unknown names log a warning and fall back to MH_Square_Filled.
			switch (oldStyle)
			{
				case "FMH.Circle": case "CircleClosed": return DrainPlan.DrainStyle.MH_Circle_Filled;
				case "SMH.Circle": case "CircleOpen": return DrainPlan.DrainStyle.MH_Circle_Outline;
				case "FMH.Square": case "SquareClosed": return DrainPlan.DrainStyle.MH_Square_Filled;
				case "SMH.Square": case "SquareOpen": return DrainPlan.DrainStyle.MH_Square_Outline;
				case "FMH.Triangle": return DrainPlan.DrainStyle.MH_Triangle_Filled;
				case "SMH.Triangle": return DrainPlan.DrainStyle.MH_Triangle_Outline;

				case "FIC.Circle": return DrainPlan.DrainStyle.IC_Circle_Filled;
				case "SIC.Circle": return DrainPlan.DrainStyle.IC_Circle_Outline;
				case "FIC.Square": return DrainPlan.DrainStyle.IC_Square_Filled;
				case "SIC.Square": return DrainPlan.DrainStyle.IC_Square_Outline;
				case "FIC.Rect": return DrainPlan.DrainStyle.IC_Rect_Filled;
				case "SIC.Rect": case "RectOpen": return DrainPlan.DrainStyle.IC_Rect_Outline;

				case "Point": return DrainPlan.DrainStyle.Point;
				case "Node": return DrainPlan.DrainStyle.Node;
				case "RE": return DrainPlan.DrainStyle.RoddingEye;
				case "Gully": return DrainPlan.DrainStyle.Gully;
				case "SinkGully": return DrainPlan.DrainStyle.SinkGully;
				case "RWP": return DrainPlan.DrainStyle.RWP;
				case "SVP": return DrainPlan.DrainStyle.SVP;
				case "Outfall": return DrainPlan.DrainStyle.Outfall;
				case "Interceptor": return DrainPlan.DrainStyle.Interceptor;
				case "HydroBrake": return DrainPlan.DrainStyle.HydroBrake;
				case "SepticTank": return DrainPlan.DrainStyle.SepticTank;
				case "Soakaway": return DrainPlan.DrainStyle.Soakaway;

				default:
					Debug.LogWarning($"[LegacyStyle] Unknown legacy chambertype '{oldStyle}', defaulting to MH_Square");
					return DrainPlan.DrainStyle.MH_Square_Filled;
			}
		}

		/// <summary>
		/// Tries the enum name case-insensitively first, then older names such as DashDotLine for
		/// Hybrid. On failure it returns false with Default, and the caller applies Default as
		/// well.
		/// </summary>
		private bool TryResolveLineType(string rawType, out DrainPlan.LineType result)
		{
			if (System.Enum.TryParse(rawType, true, out result)) return true;

			switch (rawType)
			{
				case "Default": result = DrainPlan.LineType.Default; return true;
				case "DashedLine": result = DrainPlan.LineType.Dashed; return true;
				case "DottedLine": result = DrainPlan.LineType.Dotted; return true;
				case "DashDotLine": result = DrainPlan.LineType.Hybrid; return true;
			}

			result = DrainPlan.LineType.Default;
			return false;
		}

		/// <summary>
		/// Saves LineGenerator plot metadata and data to JSON.
		/// </summary>
		/// <param name="lineGen"> The LineGenerator component.</param>
		/// <param name="meshClick">The MeshClickHandler component.</param>
		/// <returns>A JSON string representing the Plot.</returns>
		public string SavePlotToJson(LineGenerator lineGen, MeshClickHandler meshClick)
		{
			// Saves each point's local position and curve flag, the lock state from the click
			// handler, the outline and infill settings, and the SortingGroup order, which is 0
			// when there is no SortingGroup. Rotation is read in world space, which is also how
			// InstantiatePlotFromInfo sets it.
			var list = new List<PlotPointInfo>();

			// Store points
			foreach (var point in lineGen.Points)
			{
				var plotPointScript = point.GetComponent<PlotPointScript>();
				bool isCurve = plotPointScript != null && plotPointScript.IsCurvePoint;
				list.Add(new PlotPointInfo(point.transform.localPosition, isCurve));
			}

			// Store sorting order
			var sortGroup = lineGen.gameObject.GetComponent<UnityEngine.Rendering.SortingGroup>();
			int plotSortingOrder = sortGroup != null ? sortGroup.sortingOrder : 0;

			return JsonUtility.ToJson(
				new PlotInfo(
					lineGen.code,
					lineGen.gameObject.name,
					lineGen.transform.localPosition,
					lineGen.transform.rotation.eulerAngles,
					list,
					meshClick.islocked,
					lineGen.IsOutline(),
					lineGen.GetOutLineColour(),
					lineGen.GetOutlineOpacity(),
					lineGen.GetInfilColour(),
					lineGen.GetInfilOpacity(),
					lineGen.GetOutlineType(),
					lineGen.GetOutlineThickness(),
					plotSortingOrder
				)
			);
		}

		/// <summary>
		/// Instantiates a Plot GameObject from saved PlotInfo.
		/// </summary>
		/// <param name="info">The deserialized PlotInfo data.</param>
		/// <returns>The instantiated GameObject for the Plot.</returns>
		public GameObject InstantiatePlotFromInfo(PlotInfo info)
		{
			// Builds the plot under PlotParent at the saved local position. Only the z rotation is
			// restored. The sorting layer is set to Shapes, and the saved order is copied to both
			// the SortingGroup and the generator.
			GameObject plotObj =
				Instantiate(saveManager.PlotBasePrefab,
							Vector3.zero,
							Quaternion.identity,
							saveManager.PlotParent);

			plotObj.name = info.name;

			// Set plot position and rotation
			plotObj.transform.localPosition = info.PlotPos;
			plotObj.transform.rotation = Quaternion.Euler(0, 0, info.PlotRotation.z);

			LineGenerator lg = plotObj.GetComponent<LineGenerator>();
			MeshClickHandler mh = plotObj.GetComponent<MeshClickHandler>();

			// Apply sorting order - add SortingGroup if missing (older saves)
			var sortGroup = plotObj.GetComponent<UnityEngine.Rendering.SortingGroup>()
							?? plotObj.AddComponent<UnityEngine.Rendering.SortingGroup>();

			lg.code = info.code;
			lg.isOutline = info.isOutline;
			mh.islocked = info.islocked;

			// Restore sorting order
			sortGroup.sortingLayerName = "Shapes";
			sortGroup.sortingOrder = info.sortingOrder;

			lg.sortingOrder = info.sortingOrder;

			// The prefab's points are cleared and the renderer count reset, so positionCount grows
			// in step with the points added below.
			lg.Points.Clear();
			lg.LR.positionCount = 0;

			// Reconstruct plot points
			for (int i = 0; i < info.points.Count; i++)
			{
				var point = info.points[i];

				GameObject pointObj =
					Instantiate(saveManager.PointPrefab,
								point.position,
								Quaternion.identity,
								plotObj.transform);

				pointObj.transform.localPosition = point.position;

				lg.Points.Add(pointObj);
				lg.LR.positionCount++;

				// Hide editor-only visuals
				var image = pointObj.GetComponent<Image>();
				if (image != null)
					image.enabled = false;

				// Point editing stays off for a locked plot.
				var plotPointScript = pointObj.GetComponent<PlotPointScript>();
				if (plotPointScript != null)
					plotPointScript.enabled = !info.islocked;
			}

			// Restore Bezier curves
			for (int i = 0; i < info.points.Count; i++)
			{
				// Curves are set in a second pass, once every point is in lg.Points.
				if (info.points[i].isCurvePoint)
				{
					var ps = lg.Points[i].GetComponent<PlotPointScript>();
					if (ps != null)
						ps.SetBezierCurve();
				}
			}

			lg.SetOutLine(info.isOutline);
			lg.SetOutLineColourFromHex(info.OutlineColour);
			// An outline thickness of zero or less falls back to 1; the outline type applies only
			// when one is present.
			lg.SetOutlineThickness(info.outlineThickness > 0 ? info.outlineThickness : 1f);
			if (info.outlineType != null && info.outlineType.Length > 0)
				lg.SetOutlineTypeFromData(info.outlineType);

			// Infill applies only with a non-blank colour and an opacity text that parses as a
			// float.
			if (!string.IsNullOrWhiteSpace(info.InfilColour) &&
				float.TryParse(info.InfilOpacity, out float infilOpacity))
			{
				lg.SetInfilColourAndOpacityFromHex(info.InfilColour, infilOpacity);
			}

			return plotObj;
		}

		/// <summary>
		/// Serializes the LineShape data into a JSON string.
		/// </summary>
		/// <param name="lineDrawController">The LineShape to serialize.</param>
		/// <returns> A JSON string representing the LineShapeInfo data.</returns>
		public string SaveLineShapeToJson(LineDrawController lineDrawController)
		{
			// Returns null for a missing or inactive shape. Width is saved from the renderer's
			// start width only, and each point's curve flag comes from its LinePointScript.
			if (lineDrawController != null && lineDrawController.gameObject.activeSelf)
			{
				GameObject root = lineDrawController.gameObject;

				// Collect all points
				var points = new List<PointInfo>();
				foreach (var p in lineDrawController.Points)
				{
					var info = new PointInfo
					(
						p.gameObject.transform.localPosition,
						p.GetComponent<LinePointScript>().IsCurvePoint
					);

					points.Add(info);
				}

				return JsonUtility.ToJson(
					new LineShapeInfo(
						root.gameObject.name,
						lineDrawController.code,
						lineDrawController.islooped,
						lineDrawController.splineMode,
						lineDrawController.lr.startWidth,
						lineDrawController.GetLineType(),
						lineDrawController.GetColAsHex(),
						lineDrawController.GetOpacity(),
						points,
						lineDrawController.sortingOrder
					)
				);
			}
			return null;
		}

		/// <summary>
		/// Creates a ShapeLine GameObject based on the provided LineShapeInfo data.
		/// </summary>
		/// <param name="info">The LineShapeInfo data used to construct the shape.</param>
		/// <returns>A GameObject representing the loaded line shape.</returns>
		public GameObject InstantiateLineShapeFromInfo(LineShapeInfo info)
		{
			// Sorting is applied before the points are built and again at the end, after line type
			// and colour are set.
			GameObject obj = Instantiate(
				saveManager.LineBasePrefab,
				saveManager.LineShapeParent.transform.position,
				Quaternion.identity,
				saveManager.LineShapeParent.transform);

			obj.name = info.name;

			LineDrawController lineDrawController = obj.GetComponent<LineDrawController>();

			// Set core properties
			lineDrawController.code = info.code;
			lineDrawController.islooped = info.islooped;
			lineDrawController.splineMode = info.isSpline;
			lineDrawController.sortingOrder = info.sortingOrder;
			lineDrawController.ApplySorting(info.sortingOrder);

			// Reconstruct points
			foreach (var p in info.points)
			{
				GameObject thisPoint = Instantiate(
					saveManager.LinePointPrefab,
					p.position,
					Quaternion.identity,
					obj.transform);

				thisPoint.transform.localPosition = p.position;
				lineDrawController.Points.Add(thisPoint);

				// Loaded points are hidden and do not catch raycasts.
				var image = thisPoint.GetComponent<Image>();
				image.raycastTarget = false;
				image.enabled = false;

				var pointScript = thisPoint.GetComponent<LinePointScript>();

				if (p.isCurvePoint)
				{
					pointScript.IsCurvePoint = true;
					pointScript.SetCurvePointStyle();
				}
				else
				{
					pointScript.SetDefaultStyle();
				}

				// In spline mode every point is marked as a curve point and given the spline
				// style, which replaces the style set just above.
				if (info.isSpline)
				{
					pointScript.IsCurvePoint = true;
					pointScript.SetSplinePointStyle();
				}

				lineDrawController.lr.positionCount++;
			}

			// Restore visual properties
			float weight = info.weight;
			// A weight of zero keeps the prefab's width.
			if (weight != 0)
			{
				lineDrawController.lr.startWidth = weight;
				lineDrawController.lr.endWidth = weight;
			}

			lineDrawController.SetLineType(info.linetype);

			// Opacity is applied only when a colour was saved.
			if (!string.IsNullOrEmpty(info.hexcol))
			{
				lineDrawController.SetColFromHex(info.hexcol);
				lineDrawController.SetOpacity(info.opacity);
			}

			lineDrawController.ApplySorting(info.sortingOrder);
			lineDrawController.UpdateButtonsToLineRenderer(true);
			
			return obj;
		}

		/// <summary>
		/// Serializes the provided ShapeScript object into a JSON string representation.
		/// </summary>
		/// <param name="shapeScript">The ShapeScript instance to serialize.</param>
		/// <returns>The JSON string, or null if the shape is missing or inactive.</returns>
		public string SaveShapeToJson(ShapeScript shapeScript)
		{
			// A tag other than Shape or Asset also gives null. A shape saves its Canvas sorting
			// order. An asset saves its sprite name, an enclosed flag of false and the ShapeScript
			// sorting order, and InstantiateAssetFromInfo routes it by that name.
			if (shapeScript != null && shapeScript.gameObject != null)
			{
				GameObject rootObject = shapeScript.gameObject;

				if (rootObject.gameObject.activeSelf)
				{
					ShapeScript shape = rootObject.GetComponent<ShapeScript>();
					string json = null;

					if (shape.gameObject.tag == "Shape")
					{
						json = JsonUtility.ToJson(
							new ShapeInfo(
								shape.code,
								shape.getShapeID(),
								rootObject.gameObject.GetComponent<Canvas>().sortingOrder,
								rootObject.gameObject.name,
								rootObject.gameObject.transform.localPosition,
								rootObject.gameObject.GetComponent<RectTransform>().sizeDelta,
								rootObject.gameObject.transform.rotation.eulerAngles,
								shape.IsOutLine(),
								shape.GetOutLineColourAsHex(),
								shape.GetOutLineOpacity(),
								shape.GetOutlineThickness(),
								shape.GetInfilColourAsHex(),
								shape.GetInfilOpacity()));
					}
					else if (shape.gameObject.tag == "Asset")
					{
						json = JsonUtility.ToJson(
							new AssetInfo(
								rootObject.GetComponent<Image>().sprite.name,
								rootObject.transform.localPosition,
								rootObject.GetComponent<RectTransform>().sizeDelta,
								rootObject.transform.rotation.eulerAngles,
								false,
								shape.code,
								shape.sortingOrder));
					}
					return json;
				}
			}
			return null;
		}

		/// <summary>
		/// Creates a Shape GameObject from the specified ShapeInfo data and returns a reference to the created object.
		/// </summary>
		/// <remarks>If the specified shape identifier is not recognized, a warning is logged and no object
		/// is returned. The method also applies canvas to ensure proper rendering and raycasting for UI
		/// interactions.</remarks>
		/// <param name="info">The ShapeInfo containing the properties used to construct the Shape.</param>
		/// <param name="identifierOverride">An optional shape identifier used to determine which shape prefab to instantiate. If not provided, the
		/// shape identifier from info is used instead.</param>
		/// <returns>A GameObject representing the instantiated Shape, or null if the shape identifier is unknown.</returns>
		public GameObject InstantiateShapeFromInfo(DataModels.ShapeInfo info, string identifierOverride = null)
		{
			string shapeIdentifier = !string.IsNullOrEmpty(identifierOverride) ? identifierOverride : info.shapeIdentifier;

			GameObject prefab;
			Transform sParent;

			// The identifier is matched case-insensitively, so "Circle" and "circle" both pick the
			// circle prefab and parent.
			switch (shapeIdentifier.ToLower())
			{
				case "circle":
					prefab = saveManager.CirclePrefab;
					sParent = saveManager.CircleParent;
					break;
				case "square":
					prefab = saveManager.SquarePrefab;
					sParent = saveManager.SquareParent;
					break;
				default:
					Debug.LogWarning($"InstantiateShapeFromInfo: Unknown shapeIdentifier '{shapeIdentifier}'");
					return null;
			}

			GameObject shapeObj = Instantiate(prefab, info.position, Quaternion.identity, sParent);
			shapeObj.name = info.name;

			var shapeRectTransform = shapeObj.GetComponent<RectTransform>();

			// When the saved identifier is exactly "circle" and its size is zero, the shape gets
			// 100 by 100; in every other case it takes the saved size as is.
			if (info.shapeIdentifier == "circle" && info.size.x == 0f && info.size.y == 0f)
			{
				shapeRectTransform.sizeDelta = new Vector2(100f, 100f);
			}
			else
			{
				shapeRectTransform.sizeDelta = info.size;
			}

			shapeObj.transform.localPosition = info.position;
			// Only the z rotation is restored, in world space.
			shapeObj.transform.rotation = Quaternion.Euler(0f, 0f, info.rotation.z);

			ShapeScript shape = shapeObj.GetComponent<ShapeScript>();

			if (shape != null)
			{
				shape.code = info.code;
				shape.SetOutLine(info.isoutline);
				shape.SetOutLineColourFromHex(info.outlineColour);

				if (info.outlineWeight != 0f)
				{
					shape.SetOutlineThickness(info.outlineWeight);
				}

				// Outline opacity and infill are applied whatever their saved values; only a zero
				// outline weight is skipped.
				shape.SetOutLineOpacity(info.outlineOpacity);
				shape.SetInfilColourFromHex(info.InfilColour);
				shape.SetInfilOpacity(info.InfilOpacity);

				// setup canvas so it renders above others
				if (shapeObj.GetComponent<Canvas>() == null)
					shapeObj.AddComponent<Canvas>();

				if (shapeObj.GetComponent<GraphicRaycaster>() == null)
					shapeObj.AddComponent<GraphicRaycaster>();

				// The Canvas and GraphicRaycaster are in place before the sorting order is
				// applied.
				shape.ApplySorting(info.sortingOrder);
			}

			return shapeObj;

		}

		/// <summary>
		/// Instantiantes a Asset Prefab based on saved data.
		/// </summary>
		/// <param name="Assetinfo"></param>
		/// <returns></returns>
		public GameObject InstantiateAssetFromInfo(AssetInfo Assetinfo)
		{
			// Get the relevant shape prefab, parent
			GameObject prefab = null;
			Transform Parent = null;


			// The prefab and parent are chosen from the saved name. Bush and Tree use the shared
			// asset prefab under FoliageParent. Road pieces pick a RoadTool prefab by their last
			// two characters, _T, _D or _B, under RoadParent. A name that matches nothing leaves
			// the prefab null and returns null.
			string extensionLetter = Assetinfo.name.Substring(Assetinfo.name.Length - 2);
			if (Assetinfo.name == "Bush")
			{
				prefab = saveManager.AssetPrefab;
				Parent = saveManager.FoliageParent;
			}
			else if (Assetinfo.name == "Tree")
			{
				prefab = saveManager.AssetPrefab;
				Parent = saveManager.FoliageParent;

			}
			else if (extensionLetter == "_T")
			{
				if (Assetinfo.name == "Road_Straight_T") { prefab = roadTool.Straight_Road_T; }
				else if (Assetinfo.name == "Road_bend_90_T") { prefab = roadTool.Bend_90_Road_T; }
				else if (Assetinfo.name == "Road_T_Junction_T") { prefab = roadTool.T_Junction_Road_T; }
				else if (Assetinfo.name == "Cross_Intersection_Road_T") { prefab = prefab = roadTool.Cross_Intersection_Road_T; }
				else if (Assetinfo.name == "Road_bend_45_T") { prefab = roadTool.Bend_45_Road_T; }

				Parent = saveManager.RoadParent;
			}
			else if (extensionLetter == "_D")
			{
				if (Assetinfo.name == "Road_Straight_D") { prefab = roadTool.Straight_Road_D; }
				else if (Assetinfo.name == "Road_bend_90_D") { prefab = roadTool.Bend_90_Road_D; }
				else if (Assetinfo.name == "Road_T_Junction_D") { prefab = roadTool.T_Junction_Road_D; }
				else if (Assetinfo.name == "Cross_Intersection_Road_D") { prefab = prefab = roadTool.Cross_Intersection_Road_D; }
				else if (Assetinfo.name == "Road_bend_45_D") { prefab = roadTool.Bend_45_Road_D; }

				Parent = saveManager.RoadParent;
			}
			else if (extensionLetter == "_B")
			{
				if (Assetinfo.name == "Road_Straight_B") { prefab = roadTool.Straight_Road_B; }
				else if (Assetinfo.name == "Road_bend_90_B") { prefab = roadTool.Bend_90_Road_B; }
				else if (Assetinfo.name == "Road_T_Junction_B") { prefab = roadTool.T_Junction_Road_B; }
				else if (Assetinfo.name == "Cross_Intersection_Road_B") { prefab = prefab = roadTool.Cross_Intersection_Road_B; }
				else if (Assetinfo.name == "Road_bend_45_B") { prefab = roadTool.Bend_45_Road_B; }

				Parent = saveManager.RoadParent;
			}
			else //if there is no suffix letter, load by default T type
			{
				// A name without a suffix loads the _T variant. For example, "Road_bend_90" ends
				// in "90" and becomes Bend_90_Road_T, while "Road_bend_90_D" picks Bend_90_Road_D.
				if (Assetinfo.name == "Road_Straight") { prefab = roadTool.Straight_Road_T; }
				else if (Assetinfo.name == "Road_bend_90") { prefab = roadTool.Bend_90_Road_T; }
				else if (Assetinfo.name == "Road_T_Junction") { prefab = roadTool.T_Junction_Road_T; }
				else if (Assetinfo.name == "Cross_Intersection_Road") { prefab = roadTool.Cross_Intersection_Road_T; }
				else if (Assetinfo.name == "Road_bend_45") { prefab = roadTool.Bend_45_Road_T; }

				Parent = saveManager.RoadParent;
			}


			if (prefab != null)
			{
				// Instantiate and apply the properties from the AssetInfo
				GameObject obj = Instantiate(prefab, Assetinfo.pos, Quaternion.identity, Parent.transform);
				obj.name = Assetinfo.name;

				obj.transform.localPosition = Assetinfo.pos;

				var shapeRectTransform = obj.GetComponent<RectTransform>();

				shapeRectTransform.sizeDelta = Assetinfo.size;

				// Bush and Tree share one prefab, so the sprite is chosen here from the name.
				if (Assetinfo.name == "Bush")
				{
					obj.GetComponent<Image>().sprite = saveManager.BushSprite;
					obj.gameObject.GetComponent<ShapeScript>().code = Assetinfo.code;
				}

				if (Assetinfo.name == "Tree")
				{
					obj.GetComponent<Image>().sprite = saveManager.TreeSprite;
					obj.gameObject.GetComponent<ShapeScript>().code = Assetinfo.code;
				}

				ShapeScript sscript;
				// A road shows its enclosure when it was saved enclosed, and takes the saved code.
				if (obj.gameObject.tag == "Road")
				{

					RoadScript scripts = obj.GetComponent<RoadScript>();

					if (Assetinfo.enclosed)
					{
						scripts.enclosureParent.gameObject.SetActive(true);
					}

					obj.gameObject.GetComponent<RoadScript>().code = Assetinfo.code;

				}

				obj.transform.rotation = Quaternion.Euler(0f, 0f, Assetinfo.rotation.z);

				// Set shape-specific properties like sorting order if necessary
				sscript = obj.GetComponent<ShapeScript>();
				// Any ShapeScript takes the saved code and sorting order; roads are saved with an
				// order of 1.
				if (sscript != null)
				{
					sscript.code = Assetinfo.code;
					sscript.ApplySorting(Assetinfo.sortingOrder);
				}

				return obj;
			}
			return null;
		}

		/// <summary>
		/// Saves a TextBox to Json.
		/// </summary>
		/// <param name="textBoxScrript"></param>
		/// <returns></returns>
		public string SaveTextBoxToJson(TextBoxScript textBoxScrript)
		{
			// Returns null for a null script. The highlight opacity saved is the alpha of the
			// field's background Image.
			if (textBoxScrript != null)
			{
				var json = JsonUtility.ToJson(
					new TextBoxInfo(
					textBoxScrript.code,
					textBoxScrript.TextBoxField.text,
					textBoxScrript.gameObject.transform.localPosition,
					textBoxScrript.gameObject.GetComponent<RectTransform>().sizeDelta,
					textBoxScrript.gameObject.transform.rotation.eulerAngles,
					textBoxScrript.HasBold(),
					textBoxScrript.HasItalic(),
					textBoxScrript.HasUnderline(),
					textBoxScrript.HasHighlight(),
					textBoxScrript.GetHighlightColasHex(),
					textBoxScrript.TextBoxField.gameObject.GetComponent<Image>().color.a,
					textBoxScrript.GetHexColor(),
					textBoxScrript.GetTextAlpha(),
					textBoxScrript.GetFontSize()
					));
				return json;
			}
			return null;

		}

		/// <summary>
		/// Init method for loading saved text boxes
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public GameObject InstantiateTextBoxFromInfo(TextBoxInfo info)
		{
			// The box is placed at the saved local position with only its z rotation restored,
			// then sized, filled and styled.
			GameObject obj = Instantiate(
					saveManager.TextBoxPrefab,
					info.position,
					Quaternion.identity,
					saveManager.TextBoxParent.transform);

			obj.transform.localPosition = info.position;
			obj.transform.rotation = Quaternion.Euler(0f, 0f, info.rotation.z);

			obj.gameObject.GetComponent<RectTransform>().sizeDelta = info.size;

			TextBoxScript script = obj.GetComponent<TextBoxScript>();

			script.code = info.code;
			script.TextBoxField.text = info.text;
			// previousText starts out equal to the loaded text.
			script.previousText = info.text;
			script.TextBoxField.textComponent.fontSize = info.fontsize;

			// The button's normal colour is set to fully transparent black.
			Button buttonComp = script.gameObject.GetComponent<Button>();
			ColorBlock colors = buttonComp.colors;
			Color normal = Color.black;
			normal.a = 0f;
			colors.normalColor = normal;
			buttonComp.colors = colors;

			// The alpha comes from textalpha. An unparseable colour logs a warning and leaves the
			// prefab colour.
			if (ColorUtility.TryParseHtmlString(info.hexcolour, out Color color))
			{
				color.a = info.textalpha;
				script.TextBoxField.textComponent.color = color;
			}
			else
			{
				Debug.LogWarning("Invalid hex color format");
			}

			FontStyles styles = FontStyles.Normal;

			if (info.isbold)
			{
				styles |= FontStyles.Bold;
			}

			if (info.isitalic)
			{
				styles |= FontStyles.Italic;
			}

			if (info.isunderline)
			{
				styles |= FontStyles.Underline;
			}

			// A highlight needs the flag and a non-null colour; its opacity then replaces the
			// Image alpha that the colour set.
			if (info.ishighlight && info.highlightcol != null)
			{
				script.SetHighlightColFromHex(info.highlightcol);
				var col = script.TextBoxField.gameObject.GetComponent<Image>().color;
				col.a = info.highlightopacity;
				script.TextBoxField.gameObject.GetComponent<Image>().color = col;
			}

			script.TextBoxField.textComponent.fontStyle = styles;

			// Sizing runs last, after text, font size and styles are in place.
			script.UpdateSize();

			return obj;
		}

		/// <summary>
		/// Saves a road to Json.
		/// </summary>
		/// <param name="roadScript"></param>
		/// <returns></returns>
		public string SaveRoadToJson(RoadScript roadScript)
		{
			// Returns null for a null or inactive road. Enclosure is the active state of
			// enclosureParent, or false when there is none. The sorting order is always written as
			// 1.
			if (roadScript != null)
			{
				GameObject rootObject = roadScript.gameObject;

				if (rootObject.activeSelf)
				{
					if (roadScript != null)
					{
						bool isEnclosed = false;
						if (roadScript.enclosureParent != null)
						{
							isEnclosed = roadScript.enclosureParent.gameObject.activeSelf;
						}
						string json = JsonUtility.ToJson(
							new AssetInfo(
								rootObject.gameObject.name,
								rootObject.transform.localPosition,
								rootObject.gameObject.GetComponent<RectTransform>().sizeDelta,
								rootObject.transform.rotation.eulerAngles,
								isEnclosed,
								roadScript.code,
								1
								));
						return json;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Reads the label from a TMP_InputField on the Textbox. Without one it saves empty text,
		/// no styles, alpha 1 and font size 0. The highlight flag is always written as true. The
		/// host line code, lane, segment index and position along the segment are saved so loading
		/// can place the defect on its line.
		/// </summary>
		public string SaveDefectToJson(DefectScript defectScript)
		{
			if (defectScript == null)
			{
				return null;
			}

			TMP_InputField textField = defectScript.Textbox.GetComponent<TMP_InputField>();
			string reference = textField != null ? textField.text : string.Empty;
			DefectInfo info = new DefectInfo(
				reference,
				defectScript.transform.localPosition,
				defectScript.Textbox.transform.localPosition,
				textField != null && textField.textComponent.fontStyle.HasFlag(FontStyles.Bold),
				textField != null && textField.textComponent.fontStyle.HasFlag(FontStyles.Italic),
				textField != null && textField.textComponent.fontStyle.HasFlag(FontStyles.Underline),
				true,
				defectScript.GetBoxColourAsHex(),
				defectScript.TextBoxFill.GetComponent<Image>().color.a,
				defectScript.GetTextColorAsHex(),
				textField != null ? textField.textComponent.color.a : 1f,
				textField != null ? textField.textComponent.fontSize : 0f,
				defectScript.saveLinecode(),
				defectScript.code,
				defectScript.GetTargetLane(),
				defectScript.GetTargetSegmentIndex(),
				defectScript.GetTargetSegmentT());
			return JsonUtility.ToJson(info);
		}

		/// <summary>
		/// Returns null for null info, or for a prefab without DefectScript, which is then
		/// destroyed. The defect is styled, attached to its host line and left to a coroutine that
		/// settles its final position.
		/// </summary>
		public GameObject InstantiateDefectFromInfo(DataModels.DefectInfo info)
		{
			if (info == null)
			{
				return null;
			}

			GameObject obj = Instantiate(
				saveManager.DefectPrefab,
				info.defectpos,
				Quaternion.identity,
				saveManager.DefectParent.transform);

			DefectScript defectScript = obj.GetComponent<DefectScript>();
			if(defectScript == null)
			{
				Debug.LogWarning("[Load Defect] DefectScript missing from defect prefab.");
				Destroy(obj);
				return null;
			}
			
            // A missing label code leaves the prefab's code.
            if (!string.IsNullOrEmpty(info.labelCode))
            {
                defectScript.code = info.labelCode;
            }

            // Final Z is always 0
            Vector3 finalPos = info.defectpos;
            finalPos.z = 0f;
            defectScript.transform.localPosition = finalPos;

            Vector3 finalTextPos = info.textpos;
            finalTextPos.z = 0f;
            defectScript.Textbox.transform.localPosition = finalTextPos;

			TMP_InputField field = defectScript.Textbox.GetComponentInChildren<TMP_InputField>();
			if (field != null)
			{
				field.text = info.text;
				// A font size of 1 or less, such as the 0 saved when there is no text field,
				// becomes 8.5.
				field.textComponent.fontSize = info.fontsize > 1f ? info.fontsize : 8.5f;

				if (ColorUtility.TryParseHtmlString(info.hexcolour, out Color color))
				{
					color.a = info.textalpha;
					field.textComponent.color = color;
				}

				FontStyles styles = FontStyles.Normal;
				if (info.isbold) styles |= FontStyles.Bold;
				if (info.isitalic) styles |= FontStyles.Italic;
				if (info.isunderline) styles |= FontStyles.Underline;
				field.textComponent.fontStyle = styles;
			}

			Image backgroundFill = defectScript.TextBoxFill != null
				? defectScript.TextBoxFill.GetComponent<Image>()
				: null;
			if (backgroundFill != null)
			{
				// The fill colour is used only when highlightcol parses; either way, ishighlight
				// shows or hides the fill.
				if (ColorUtility.TryParseHtmlString(info.highlightcol, out Color fillColor))
				{
					fillColor.a = info.highlightopacity;
					backgroundFill.color = fillColor;
				}

				backgroundFill.enabled = info.ishighlight;
			}

			// The ActionManager is looked up on the first defect load and reused afterwards.
			if (actionManagerCache == null)
			{
				actionManagerCache = GlobalRefs.IsReady ? GlobalRefs.ActionManager : FindFirstObjectByType<ActionManager>();
			}
			lineController hostLine = null;
			if (actionManagerCache != null && !string.IsNullOrEmpty(info.lineCode))
			{
				hostLine = actionManagerCache.FindLineByCode(info.lineCode);
			}

			if (hostLine != null)
			{
				defectScript.SetDrainLC(hostLine);
				// With several lanes the saved lane is clamped into range, so lane 5 on a 3-lane
				// line becomes 2. A single-lane line uses -1. The position along the segment is
				// clamped to 0..1.
				int targetLane = hostLine.lineCount > 1
					? Mathf.Clamp(info.targetLaneIndex, 0, hostLine.lineCount - 1)
					: -1;
				int segIdx = info.targetSegmentIndex;
				float segT = Mathf.Clamp01(info.targetSegmentT);

				defectScript.RestoreLinePositionData(targetLane, segIdx, segT);
				// The defect joins the host line's list only once.
				if (!hostLine.defects.Contains(defectScript))
				{
					hostLine.defects.Add(defectScript);
				}
			}
			else
			{
				// Without a host line, the saved lane, segment and position are kept unclamped.
				defectScript.RestoreLinePositionData(info.targetLaneIndex, info.targetSegmentIndex, info.targetSegmentT);
			}

			StartCoroutine(RestoreLoadedDefectNextFrame(defectScript, hostLine));
			return obj;
		}

		/// <summary>
		/// Waits two frames before placing the defect on its line renderer. Each wait is followed
		/// by a null check, because the defect may be destroyed in between.
		/// </summary>
		private IEnumerator RestoreLoadedDefectNextFrame(DefectScript defectScript, lineController hostLine)
		{
			if (defectScript == null)
			{
				yield break;
			}

			// Give Unity one full layout/canvas cycle so line renderer geometry is stable.
			yield return null;
			yield return null;

			if (defectScript == null)
			{
				yield break;
			}

			// Restore exactly to the saved local position first.
			if (!defectScript.RestorePositionOnTargetRenderer())
			{
				// When the saved placement cannot be restored, the defect snaps back to the line
				// and its new position is captured.
				defectScript.SnapDefectBackToLine(forceReposition: false);
				defectScript.CaptureCurrentLinePosition();
			}

			// At end of frame the defect is resized. Its leader line then runs from the defect
			// (point 0) to its text box (point 1).
			yield return new WaitForEndOfFrame();

			if (defectScript == null)
			{
				yield break;
			}

			defectScript.UpdateSize();
			if (defectScript.LR != null)
			{
				defectScript.LR.SetPosition(0, defectScript.transform.position);
				if (defectScript.Textbox != null)
				{
					defectScript.LR.SetPosition(1, defectScript.Textbox.transform.position);
				}
			}
		}

		/// <summary>
		/// Saves each direct child that has a RectTransform by name, text, position, size and
		/// rotation; a child without TextInputScript gets the text "x". The font size comes from a
		/// child tagged Dimension, or 8 when there is none. Anchor data and code are saved as
		/// given.
		/// </summary>
		public string SaveDimensionToJson(DimensionScript dimensionScript)
		{
			if (dimensionScript == null)
			{
				return null;
			}

			var childDimInfoList = new List<PosSizeinfo>();
			float referenceTextFontSize = 8f;

			foreach (Transform t in dimensionScript.transform)
			{
				string ti = "x";
				TextInputScript tiScript = t.GetComponentInChildren<TextInputScript>();

				if (tiScript != null)
				{
					ti = tiScript.inputField.text;

					// Capture the font size from the dimension text
					if (t.CompareTag("Dimension"))
						referenceTextFontSize = tiScript.inputField.textComponent.fontSize;
				}

				RectTransform rt = t.GetComponent<RectTransform>();
				// A child without a RectTransform is left out, though its font size may already
				// have been taken.
				if (rt == null) continue;

				childDimInfoList.Add(new PosSizeinfo(
					t.gameObject.name,
					ti,
					t.localPosition,
					rt.sizeDelta,
					t.localRotation.eulerAngles
				));
			}

			return JsonUtility.ToJson(new DimensionInfo(
				"Dimension",
				dimensionScript.transform.localPosition,
				childDimInfoList,
				referenceTextFontSize,
				dimensionScript.anchorPointsData,
				dimensionScript.code
			));
		}

		/// <summary>
		/// Builds the dimension from an empty RectTransform object rather than a prefab, and
		/// recreates its parts from the saved child records by name.
		/// </summary>
		public GameObject InstantiateDimensionFromInfo(DimensionInfo info)
		{
			if (info == null) return null;

			GameObject dimension = new GameObject("Dimension");
			dimension.gameObject.tag = "Dimension";
			RectTransform dimensionRect = dimension.AddComponent<RectTransform>();
			// Parented with worldPositionStays false, so the saved position is local to
			// DimensionParent.
			dimension.transform.SetParent(saveManager.DimensionParent.transform, false);
			dimensionRect.localPosition = info.Position;
			dimensionRect.localRotation = Quaternion.identity;

			DimensionScript dimscript = dimension.AddComponent<DimensionScript>();

			if (dimscript != null)
			{
				// Auto-calculated text is turned off before the text child is filled in from the
				// save.
				dimscript.useAutoCalculatedText = false;
			}

			if (!string.IsNullOrEmpty(info.code))
			{
				dimscript.code = info.code;
			}

			foreach (PosSizeinfo p in info.Dimdata)
			{
				GameObject go = null;
				GameObject bracketPrefab = saveManager.BracketPrefab;
				GameObject textPrefab = saveManager.TextPrefab_Dim;

				// B1, B2, Line and Area all come from the bracket prefab and Text from the text
				// prefab; any other saved name is skipped.
				switch (p.name)
				{
					case "B1":
						go = Instantiate(bracketPrefab, dimension.transform);
						dimscript.B1 = go;
						break;
					case "B2":
						go = Instantiate(bracketPrefab, dimension.transform);
						dimscript.B2 = go;
						break;
					case "Line":
						go = Instantiate(bracketPrefab, dimension.transform);
						dimscript.Line = go;
						break;
					case "Area":
						go = Instantiate(bracketPrefab, dimension.transform);
						dimscript.Area = go;
						Image areaImage = go.GetComponent<Image>();
						if (areaImage != null) areaImage.enabled = false;
						// MoveObject is searched for among the children created so far, the Area
						// included.
						MoveObject md = dimension.GetComponentInChildren<MoveObject>();
						if (md != null) md.Area = go;
						break;
					case "Text":
						go = Instantiate(textPrefab, dimension.transform);
						dimscript.Text = go;
						var ti = go.GetComponentInChildren<TextInputScript>();
						if (ti != null && !string.IsNullOrEmpty(p.textinput))
							ti.SetText(p.textinput);
						// Apply font size to auto-calculated text
						var textField = go.GetComponentInChildren<TMP_InputField>();
						if (textField != null)
							textField.textComponent.fontSize = info.fontsize;
						break;
					default:
						continue;
				}

				go.name = p.name;
				RectTransform child = go.GetComponent<RectTransform>();
				if (child != null)
				{
					child.localPosition = p.position;
					child.localRotation = Quaternion.Euler(0f, 0f, p.rotation.z);
					child.sizeDelta = p.size;
				}
			}

			// The dimension starts unhighlighted. Anchors are restored, and post-load setup runs,
			// only when anchor data was saved.
			dimscript.SetDimensionHighlight(false);

			if (!string.IsNullOrEmpty(info.anchorData))
			{
				dimscript.RestoreAnchorsFromData(info.anchorData);
				dimscript.PostLoadInitialize();
			}
			return dimension;
		}

		/// <summary>
		/// Queued state for one batched line. isLegacy is the value decided in
		/// InstantiateLineFromInfo, so FinaliseBatchLoad restores the reference under the same
		/// rule.
		/// </summary>
		private struct PendingLineRestore
		{
			public lineController lc;
			public LineInfo info;
			public bool isLegacy;
		}
	}
	}
