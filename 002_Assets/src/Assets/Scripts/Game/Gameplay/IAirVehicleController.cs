using UnityEngine;

// The flight controller of a helicopter or drop plane, steered by its AirVehicle.
public interface IAirVehicleController
{
	/// <summary>
	/// The point the AirVehicle steers the controller towards.
	/// </summary>
	Vector3 Target { get; set; }
	// the distance moved in the last frame
	Vector3 LastVelocity { get; }
	bool Enabled { get; set; }
	float OriginalDefaultHeight { get; }
}
