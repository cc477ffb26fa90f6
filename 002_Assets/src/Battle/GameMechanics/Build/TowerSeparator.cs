/*
 * In custom battle runtime, every Tower under this object is detached so that each one becomes a
 * root object.
 */
using UnityEngine;

public class TowerSeparator : MonoBehaviour
{
	private void Start()
	{
		if (GameManager.IsCustomBattleRuntime)
		{
			Tower[] towers = this.gameObject.GetComponentsInChildren<Tower>();
			for(int i =0; i < towers.Length; i++)
			{
				towers[i].transform.SetParent(null);
			}
		}
	}
}
