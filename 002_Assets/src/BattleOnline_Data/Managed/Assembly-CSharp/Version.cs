using System;
using UnityEngine;

// Token: 0x020005C1 RID: 1473
public class Version : MonoBehaviour
{
	// Token: 0x0400277E RID: 10110
	public static readonly bool isDemo = false;

	// Token: 0x0400277F RID: 10111
	public static readonly VersionNum version = new VersionNum(0, 33, 14, 0);

	// Token: 0x04002780 RID: 10112
	public static readonly string prefix = "Alpha";

	// Token: 0x04002781 RID: 10113
	public static readonly bool isDevVersion = false;

	// Token: 0x04002782 RID: 10114
	public static readonly bool allowWorkshop = true;

	// Token: 0x04002783 RID: 10115
	public static readonly bool allowSaving = true;

	// Token: 0x04002784 RID: 10116
	public static readonly bool allowLoading = true;
}
