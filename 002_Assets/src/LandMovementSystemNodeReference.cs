// The nodes that lie in one cell (one metre) of the world lookup grid of LandMovementSystemData.
// A struct, so that the cells of the array are filled in place.
public struct LandMovementSystemNodeReference
{
	public FastList<LandMovementSystemNode> nodes;

	public void AddReference(LandMovementSystemNode node)
	{
		if (nodes == null)
		{
			nodes = new FastList<LandMovementSystemNode>(2);
		}
		nodes.Add(node);
	}
}
