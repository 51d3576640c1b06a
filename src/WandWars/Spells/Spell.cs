/*
 * Base behaviour for spells. Each enabled spell joins a static registry and gets a numeric ID from
 * SpellIDs. Subclasses override Cast, CleanUp and CanBeCastBy. PlayCastEffect spawns the
 * configured cast effect at the caster's shoot point, can make it follow that point, and passes
 * its lifetime and caster to the SpellEffect. CleanUpAllSpells calls CleanUp on every spell
 * currently in the registry.
 */
namespace WandWars {
  using Staple;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;

  public enum SpellCastType {
    None,
    OnCast,
    ManualTrigger,
    Ultimate
  }

  public interface ISpell {
    SpellOwner Owner { get; set; }
    Vector2 Direction { get; set; }
    Color SpellColor { get; }
  }

  public abstract class Spell : MonoBehaviour, ISpell {
    public SpellCastType SpellCastType;
    public float CastDuration;
    public float CastWarningDuration;
    public float CastDistance;
    public AudioClip CastClip;

    [Header("Casting FX")]
    public GameObject CastEffectPrefab;
    public float EffectDuration;
    public bool TriggersOwnCastEffect;
    public bool EffectIgnoresEntityDeath;
    [System.NonSerialized]
    public SpellEffect CastEffect;
    public bool EffectFollows = true;

    /// <summary>
    /// -1 means no ID has been given yet. OnEnable assigns one only the first time, so disabling
    /// and re-enabling a spell keeps its ID.
    /// </summary>
    private int _id = -1;
    public int ID { get { return _id; } }

    /// <summary>
    /// Holds the spells that are currently enabled: OnEnable adds each one and OnDisable removes
    /// it.
    /// </summary>
    private static List<Spell> spells = new List<Spell>();

    /*
     * 
     *  Properties
     * 
     */

    public virtual SpellOwner Owner { get; set; }
    public virtual Vector2 Direction { get; set; }
    public virtual GameEntity Caster { get; set; }
    /// <summary>
    /// Falls back to white when no owner is assigned.
    /// </summary>
    public virtual Color SpellColor { get { return Owner == null ? Color.white : Owner.Color; } }


    /*
     * 
     *  Unity Functions
     * 
     */
    protected virtual void OnEnable() {
      spells.Add(this);
      if (_id < 0) {
        _id = SpellIDs.GetNewID();
      }
    }

    protected virtual void OnDisable() {
      spells.Remove(this);
    }


    /*
     * 
     *  Public Methods
     * 
     */

    public static void CleanUpAllSpells() {
      var spellsClone = spells.ToArray(); // in case a spell modifies the spells list when clean up is called
      for (int i = 0; i < spellsClone.Length; i++) {
        spellsClone[i].CleanUp();
      }
    }

    public virtual void Cast() {

    }

    public virtual void PlayCastEffect() {
      if (CastEffectPrefab != null && Caster != null) {
        // Offset from the shoot point along the cast direction. For example, Direction (0,1) with
        // CastDistance 1.5 places the effect 1.5 units above ShootPosition, and the follower keeps
        // that same offset.
        Vector3 effectOffset = Direction.ToVector3() * CastDistance;
        var obj = Scene.InstantiateInScene(CastEffectPrefab, Caster.ShootPosition.position + effectOffset, Quaternion.identity) as GameObject;
        if (EffectFollows) {
          var follower = obj.GetOrAddComponent<TransformFollower>();
          follower.Target = Caster.ShootPosition;
          follower.Offset = effectOffset;
        }
        SpellEffect effect = obj.GetComponent<SpellEffect>();
        if (effect != null) {
          effect.TimeUntilDestruction = EffectDuration;
          CastEffect = effect;
          // Linking the caster lets the effect end early once the caster is destroyed; this is
          // skipped when the effect must outlive the caster.
          if (!EffectIgnoresEntityDeath) {
            effect.SetEntity(Caster);
          }
        }
      }
    }

    public virtual void CleanUp() {

    }

    public virtual bool CanBeCastBy(GameEntity entity) {
      return true;
    }
  }
}
