/*
 * Declares ZombieUnit, a MonoBehaviour with no members.
 */
using UnityEngine;
using UnityEngine.Events;

public class ZombieUnit : MonoBehaviour
{
}
