using System;

/// <summary>
/// Base death quip, i.e. quips displayed after a character dies.
/// </summary>
[Serializable]
public class DeathQuip : Quip
{
    public QuipActor deathFor;
    public DeathType deathType = DeathType.Generic;
    public bool onGameOver;
    public int weighting = 50;

    /// <summary>
    /// Returns this quip's weight for the given death, or 0 when it must not show. A Generic quip
    /// matches every killer type for its actor.
    /// </summary>
    public int WeightingOnDeath(QuipActor deadActor, DeathType killedBy, bool inGame)
    {
        // game over quips only display outside of a game, the others only inside one
        if (onGameOver == inGame)
            return 0;

        // intended for this character to display
        if (deadActor != deathFor)
            return 0;
        
        // handle generic deaths + get weighting
        if (deathType == DeathType.Generic || killedBy == deathType)
            return weighting;
        else
            return 0;
    }

}
