/*
 * Empty component marked obsolete in favor of TSteamWorkshop<T>.
 */
using System;
using UnityEngine;
using Steamworks;


[System.Obsolete("Use TSteamWorkshop<T> instead")]
public class SteamWorkshop : MonoBehaviour
{

}
