/*
 * Empty MonoBehaviour with no fields or code; attaching it adds nothing.
 */
using UnityEngine;

public class PlayerPositionTracker : MonoBehaviour
{
	
}
