/*
 * List view entry that carries an icon image and a name text.
 */
using UnityEngine.UI;

public class ArsenalItem : UI_ListViewItem
{
	public Image iconImage;

	public Text nameText;
}
