/*
 * Base class for perks. Every hook is empty, so a subclass overrides only the events it reacts to.
 */
using UnityEngine;

namespace WandWars {
  public abstract class Perk {
    /// <summary>
    /// The asset whose NumberValue, StringValue and BoolValue the subclasses read as their
    /// settings.
    /// </summary>
    public PerkMetaData MetaData;
    public int TrialCount;

    public virtual void OnPerkSelected(Player player) { }
    public virtual void OnTrialPrepared(TrialBase trial) { }
    public virtual void OnWaveSpawned(TrialBase trial) { }
    public virtual void OnPlayerSpawned(Player player, GameEntity entity) { }
    public virtual void OnEnemySpawned(WaveEntity entity) { }
    public virtual void OnBallSpawned(Ball ball) { }
    public virtual void OnTrialEnded(TrialBase trial, MatchBase match) { }
    public virtual void OnTeleportedOut(Player player, GameEntity entity) { }
  }
}
