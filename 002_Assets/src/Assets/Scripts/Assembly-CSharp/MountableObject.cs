/*
 * Holds a single static, shared list of IMountableObject instances.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MountableObject
{
	public static List<IMountableObject> Instances = new List<IMountableObject>();
}
