using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// The list of recently opened drawings; each entry is an RDFieldBttn below this object. The
/// paths are kept in PlayerPrefs, newest first, so the list survives a restart.
/// </summary>
public class RecentDrawingScript : MonoBehaviour
{
    public const string PrefsKey = "RecentDrawings";

    [Header("Entries")]
    public GameObject RecentFieldPrefab;
    /// <summary>
    /// Where the entries are placed; this object when not set (entries find this script among
    /// their parents).
    /// </summary>
    public Transform EntryParent;
    public int maxEntries = 10;

    [Serializable]
    class RecentList
    {
        public List<string> paths = new List<string>();
    }

    readonly List<GameObject> entries = new List<GameObject>();

    void Start()
    {
        BuildList();
    }

    /// <summary>
    /// Puts filePath at the top of the list (once), drops files that no longer exist, and keeps
    /// the newest maxEntries.
    /// </summary>
    public void UpdateList(string filePath)
    {
        List<string> paths = LoadPaths();

        if (!string.IsNullOrEmpty(filePath))
        {
            string fullPath = Path.GetFullPath(filePath);
            paths.RemoveAll(p => string.Equals(p, fullPath, StringComparison.OrdinalIgnoreCase));
            if (File.Exists(fullPath))
            {
                paths.Insert(0, fullPath);
            }
        }

        paths.RemoveAll(p => !File.Exists(p));
        if (paths.Count > maxEntries)
        {
            paths.RemoveRange(maxEntries, paths.Count - maxEntries);
        }

        PlayerPrefs.SetString(PrefsKey, JsonUtility.ToJson(new RecentList { paths = paths }));
        PlayerPrefs.Save();

        BuildList();
    }

    List<string> LoadPaths()
    {
        string json = PlayerPrefs.GetString(PrefsKey, "");
        if (string.IsNullOrEmpty(json)) return new List<string>();

        RecentList list = null;
        try
        {
            list = JsonUtility.FromJson<RecentList>(json);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[RecentDrawingScript] Recent list unreadable: " + e.Message);
        }
        return list != null && list.paths != null ? list.paths : new List<string>();
    }

    /// <summary>
    /// One entry per stored file that still exists, named and labelled after the file.
    /// </summary>
    void BuildList()
    {
        foreach (GameObject entry in entries)
        {
            if (entry != null) Destroy(entry);
        }
        entries.Clear();

        if (RecentFieldPrefab == null) return;

        Transform parent = EntryParent != null ? EntryParent : transform;
        foreach (string path in LoadPaths())
        {
            if (!File.Exists(path)) continue;

            GameObject entry = Instantiate(RecentFieldPrefab, parent);
            entry.name = Path.GetFileNameWithoutExtension(path);
            entry.SetActive(true);

            RDFieldBttn field = entry.GetComponent<RDFieldBttn>();
            if (field != null) field.filePath = path;

            TMP_Text label = entry.GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.text = entry.name;

            entries.Add(entry);
        }
    }
}
