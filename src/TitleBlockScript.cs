using System.Collections.Generic;
using DataModels;
using TMPro;
using UnityEngine;

/// <summary>
/// The title block fields shown in export mode. Each block is a copy of BlockPrefab holding two
/// input fields: the header (first) and its content (second).
/// </summary>
public class TitleBlockScript : MonoBehaviour
{
    public List<GameObject> blocks = new List<GameObject>();

    [Header("Block")]
    public GameObject BlockPrefab;
    /// <summary>
    /// Where the blocks are placed; this object when not set.
    /// </summary>
    public Transform BlockParent;

    /// <summary>
    /// Adds a block. A default block keeps its header (the program's own field names); the
    /// content stays editable.
    /// </summary>
    public void ImportBlock(string title, string value, bool isDefault)
    {
        if (BlockPrefab == null)
        {
            Debug.LogWarning("[TitleBlockScript] No block prefab set.");
            return;
        }

        Transform parent = BlockParent != null ? BlockParent : transform;
        GameObject block = Instantiate(BlockPrefab, parent);
        block.name = title;
        block.SetActive(true);

        TMP_InputField[] fields = block.GetComponentsInChildren<TMP_InputField>(true);
        if (fields.Length > 0)
        {
            fields[0].SetTextWithoutNotify(title);
            fields[0].interactable = !isDefault;
        }
        if (fields.Length > 1)
        {
            fields[1].SetTextWithoutNotify(value);
        }

        blocks.Add(block);
    }

    /// <summary>
    /// The blocks in order, as saved with the drawing.
    /// </summary>
    public List<BlockData> GetBlockData()
    {
        List<BlockData> data = new List<BlockData>();
        foreach (GameObject block in blocks)
        {
            if (block == null) continue;
            TMP_InputField[] fields = block.GetComponentsInChildren<TMP_InputField>(true);
            string header = fields.Length > 0 ? fields[0].text : block.name;
            string content = fields.Length > 1 ? fields[1].text : "";
            data.Add(new BlockData(header, content));
        }
        return data;
    }

    /// <summary>
    /// Replaces the blocks with those of a loaded drawing. The program makes only the default
    /// blocks, so a loaded block keeps its header as one.
    /// </summary>
    public void SetBlockData(List<BlockData> data)
    {
        foreach (GameObject block in blocks)
        {
            if (block != null) Destroy(block);
        }
        blocks.Clear();

        if (data == null) return;
        foreach (BlockData block in data)
        {
            if (block == null) continue;
            ImportBlock(block.headerText, block.contentText, true);
        }
    }
}
