using UnityEngine;

public partial class LandMovementDynamicObstacle
{
    // Blocks the nodes within radius of the upright axis through center (its middle), in the one-metre cells the height spans;
    // as with the cuboid, unit nodes get the penalty when applyPenalty is set
    private void BlockNodesCylinder(ref LandMovementSystemData data, FastList<LandMovementSystemNode> nodeList)
    {
        bool addPenalty = applyPenalty && data == LandMovementSystemManager.Instance.GetData(LandMovementSystemLayer.Unit);
        Vector3 middle = thisTransform.position + thisTransform.rotation * center;
        float sqrRadius = radius * radius;

        for (int x = Mathp.FloorToInt(middle.x - radius); x <= Mathp.CeilToInt(middle.x + radius); x++)
        {
            for (int z = Mathp.FloorToInt(middle.z - radius); z <= Mathp.CeilToInt(middle.z + radius); z++)
            {
                for (int y = Mathp.FloorToInt(middle.y - height * .5f); y <= Mathp.CeilToInt(middle.y + height * .5f); y++)
                {
                    var nodes = data.GetNodesFromWorldPos(new Vector3(x, y, z));
                    for (int n = 0; nodes != null && n < nodes.Count; n++)
                    {
                        float dx = nodes[n].worldPos.x - middle.x;
                        float dz = nodes[n].worldPos.z - middle.z;
                        if (dx * dx + dz * dz > sqrRadius)
                            continue;

                        nodes[n].blockedDynamicObstacleAmount++;
                        nodeList.Add(nodes[n]);
                        if (addPenalty)
                            nodes[n].dynamicPenalty += penaltyAmount;
                    }
                }
            }
        }
    }
}
