using System;
using UnityEngine;

// The weekly map competition in progress, shown by SteamWorkshopPanel. Null while no competition is known.
public class WeeklyMapCompetitionInfoPanel : MonoBehaviour
{
    public class Competition
    {
        public int number;
        public string topic;
        public DateTime endTime;
    }

    public static Competition CurrentCompetition;
}
