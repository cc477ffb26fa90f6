/*
 * Empty MonoBehaviour component that holds no data and defines no behaviour.
 */
using UnityEngine;

public class Sun : MonoBehaviour
{
}
