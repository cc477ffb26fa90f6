// The castle building parts connected to one part, as a tree that starts at root (see CastleBuildingPart.FindConnectedParts).
public class LinkedList
{
	/// <summary>
	/// The part the search started from; null until set.
	/// </summary>
	public LinkedListItem root;
}
