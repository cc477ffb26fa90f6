using UnityEngine.UI;

// A command suggestion of the debug console.
public class ConsoleSuggestionItem : UI_ListViewItem
{
    public Text text;
}
