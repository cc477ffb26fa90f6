/*
 * Holds three pairs of public, mutable static vectors: a camera position and Euler rotation, plus
 * pairs named for horses and vehicles. Any assignment changes them for every reader.
 */
using UnityEngine;

public static class IconGenerator
{
	public static Vector3 cameraPosition = new Vector3(2.889996f, 3.85488f, -4.182163f);

	public static Vector3 cameraRotation = new Vector3(18.908f, -35.168f, 0f);

	public static Vector3 horsePos = new Vector3(3.947892f, 5.36241f, -5.683616f);

	public static Vector3 horseRot = new Vector3(18.908f, -35.168f, 0f);

	public static Vector3 vehiclePos = new Vector3(12.31995f, 6.916099f, -12.649696f);

	public static Vector3 vehicleRot = new Vector3(16.502f, -46.686f, 0f);
}
