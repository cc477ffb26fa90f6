/*
 * Empty PropertyAttribute that only marks fields and carries no data.
 */
using UnityEngine;

public class LeftToggleAttribute : PropertyAttribute
{
}
