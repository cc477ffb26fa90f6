using UnityEngine;

// Token: 0x020005C2 RID: 1474
public class VersionRotationCorrection : MonoBehaviour
{
	// Token: 0x04002785 RID: 10117
	public string version;

	// Token: 0x04002786 RID: 10118
	public Vector3 rotationCorrection;
}
