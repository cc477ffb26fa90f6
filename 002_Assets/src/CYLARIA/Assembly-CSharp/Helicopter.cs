/*
 * Spins every configured rotor around its own local axis each update, by speed degrees per second.
 */
using System;
using UnityEngine;

public class Helicopter : AirVehicle {
	[Serializable]
	public class RotorData {
		public Transform t;

		public Vector3 axis;

		public float speed;
	}

	[Header("Rotor Data")]
	public RotorData[] rotorData;

	protected override void OnUpdate() {
		if (rotorData != null) {
			int i = 0;
			int num = rotorData.Length;
			for (; i < num; i++) {
				// A speed of 720 turns a rotor twice per second regardless of frame rate.
				rotorData[i].t.Rotate(rotorData[i].axis, Time.deltaTime * rotorData[i].speed, Space.Self);
			}
		}
	}
}
