/*
 * Generic disposable type whose constructor and Dispose both do no work.
 */
using UnityEngine;

using Steamworks;
using System;

public class TSteamWorkshop<T> : IDisposable
{
    public TSteamWorkshop()
    {
    }

    public void Dispose()
    {
    }
}
