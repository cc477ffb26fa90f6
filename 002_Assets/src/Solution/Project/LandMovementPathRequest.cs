/*
 * Describes a path search for the manager in one of two forms, told apart by isTerrainNodeSearch:
 * an agent going between two positions, or a search from a start node to a building. The empty
 * constructor leaves every field at its default.
 */
using UnityEngine;

public class LandMovementPathRequest
{
    public LandMovementAgent agent;
    public Vector3 startPos;
    public Vector3 endPos;

    public bool isTerrainNodeSearch;
    public LandMovementSystemNode startNode;
    public ModularBuilding targetBuilding;

    public LandMovementPathRequest(LandMovementAgent agent, Vector3 startPos, Vector3 endPos)
    {
        isTerrainNodeSearch = false;
        this.agent = agent;
        this.startPos = startPos;
        this.endPos = endPos;
    }

    public LandMovementPathRequest(LandMovementSystemNode startNode, ModularBuilding targetBuilding)
    {
        isTerrainNodeSearch = true;
        this.startNode = startNode;
        this.targetBuilding = targetBuilding;
    }

    public LandMovementPathRequest()
    {
        
    }
}
