/*
 * Declares an empty internal class with no members.
 */
using UnityEngine;
using MELDEVEX.CastleGenerator;
using System;
using Random = System.Random;

namespace Assets.Scripts
{
    internal class IAsyncFileLoader
    {
    }
}
