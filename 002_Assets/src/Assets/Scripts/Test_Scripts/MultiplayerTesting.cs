/*
 * Empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using UnityEngine.Networking;
public class MultiplayerTesting : MonoBehaviour {
}
