using System.Collections.Generic;

// One castle building part in a LinkedList, with the part it was reached from and the parts reached from it.
public class LinkedListItem
{
	public CastleBuildingPart part;
	/// <summary>
	/// Null for the root, which was reached from no part.
	/// </summary>
	public LinkedListItem parent;
	public List<LinkedListItem> connectedParts = new List<LinkedListItem>();

	public LinkedListItem()
	{
	}

	public LinkedListItem(CastleBuildingPart part)
	{
		this.part = part;
	}
}
