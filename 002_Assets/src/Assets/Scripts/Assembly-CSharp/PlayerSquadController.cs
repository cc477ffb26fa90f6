/*
 * Empty MonoBehaviour; it holds no data and runs no code.
 */
using UnityEngine;

public class PlayerSquadController : MonoBehaviour
{
	
}
