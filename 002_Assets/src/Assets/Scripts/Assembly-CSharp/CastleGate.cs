/*
 * In custom battle runtime mode, detaches the assigned gate Tower into world space at Start.
 */
using UnityEngine;

public class CastleGate : MonoBehaviour
{
    public Tower gate;
    private void Start()
    {
        if (GameManager.IsCustomBattleRuntime && gate != null)
        {
            gate.transform.SetParent(null);
        }
    }
}
