/*
 * Ends the arena game showing kills and round once a team count is empty and the panel's player
 * reference is null.
 */
using UnityEngine;

public class GladiatorArenaEndGamePanel : EndGamePanel
{
    private void Update()
    {
        if(UnitManagerV2.Instance.BlueAmount <= 0 || UnitManagerV2.Instance.RedAmount <= 0)
        {
            if(player == null)
            {
                GladiatorArena arena = FindObjectOfType<GladiatorArena>();
                EndGame("Kills: " + arena.Kills + ", Round:" + arena.Round, redMaterial);
            }
        }
    }
}
