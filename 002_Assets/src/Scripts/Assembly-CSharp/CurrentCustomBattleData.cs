/*
 * Static, shared state: the current custom battle, its campaign and save, an editor flag, and a
 * tutorial index that starts at -1.
 */
using UnityEngine;

public static class CurrentCustomBattleData
{
    public static CustomBattleData data;

    public static Campaign currentCampaign;

    public static CampaignSave currentCampaignSave;

    public static bool EDITOR_LOAD_AT_START = false;

    public static int tutorialIndex = -1;
}
