/*
 * Keeps the bookmarked placement items as a set of (id, type) pairs, read from the player prefs on
 * construction and written back only by Save.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The placement items the user bookmarked in the editor, kept in the player prefs.
public class Bookmarks
{
    private const string key = "CustomBattleEditorBookmarks";
    private readonly HashSet<(int, CustomBattleEditor.PlacementItemType)> entries = new HashSet<(int, CustomBattleEditor.PlacementItemType)>();

    public Bookmarks()
    {
        // Entries are stored as "type:id" joined by ';'. Empty or malformed parts, such as the one
        // from an empty setting, are skipped, and duplicates collapse in the set.
        foreach (string s in PlayerPrefs.GetString(key, "").Split(';'))
        {
            string[] p = s.Split(':');
            if (p.Length == 2 && int.TryParse(p[0], out int type) && int.TryParse(p[1], out int id))
                entries.Add((id, (CustomBattleEditor.PlacementItemType)type));
        }
    }

    public bool ContainsBookmark(int id, CustomBattleEditor.PlacementItemType type)
    {
        return entries.Contains((id, type));
    }

    // Returns whether the item is bookmarked afterwards.
    public bool ToggleBookmark(int id, CustomBattleEditor.PlacementItemType type)
    {
        // Whether the removal succeeds decides the toggle; the change stays in memory until Save
        // is called.
        if (entries.Remove((id, type)))
            return false;
        entries.Add((id, type));
        return true;
    }

    public void Save()
    {
        PlayerPrefs.SetString(key, string.Join(";", entries.Select(n => (int)n.Item2 + ":" + n.Item1)));
    }
}
