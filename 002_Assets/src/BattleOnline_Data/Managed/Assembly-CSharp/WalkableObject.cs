using UnityEngine;

// Token: 0x020005C9 RID: 1481
public class WalkableObject : MonoBehaviour
{
	// Token: 0x040027A6 RID: 10150
	public bool walkable = true;

	// Token: 0x040027A7 RID: 10151
	public bool destroyAfterCalculation;
}
