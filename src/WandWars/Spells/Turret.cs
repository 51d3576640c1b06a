/*
 * A level turret that cycles through Idle, Regenerating and Firing, each a coroutine started by
 * name through SetState. Idle waits the current spell's IdleDuration. Regenerating plays its
 * animation, then grows and shakes the crystal for FireDelay. Firing spawns the spell CastTimes
 * times in the set direction, then returns to Idle, or to Disabled when StopAfterNextFire is set.
 * Update fades the base and tower in during regeneration and springs the crystal back after each
 * knockback. The level start handler begins the cycle after a random delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Staple;
using Staple.Effects;

namespace WandWars
{
		public class Turret : MonoBehaviour, ILevelStartHandler
		{
				/// <summary>
				/// Holds per-spell settings; Firing and the crystal use the entry at
				/// CurrentSpellIndex.
				/// </summary>
				[Serializable]
				public class SpellData
				{
						public Spell SpellPrefab;
						public Sprite CrystalSprite;
						public float IdleDuration;
						public float TimeBetweenCasts;
						public Color Color = Color.white;
						public AudioClip FiringSound;
						public int CastTimes = 1;
						public float CrystalKnockback = 0.2f;
				}

				/// <summary>
				/// Enum order matters, because the integer value indexes BaseSprites.
				/// </summary>
				public enum TurretDirection
				{
						Top,
						TopRight,
						Right,
						RightBottom,
						Bottom,
						BottomLeft,
						Left,
						LeftTop
				}

				public enum TurretState
				{
						Disabled,
						Idle,
						Regenerating,
						Firing

				}

				public TurretState State;

				public TurretDirection FiringDirection;
				public Transform ShootTransform; //Transform from which the spell will fire
				public Sprite[] BaseSprites; //Sprite on left side will be the sprite for TurretDirection.Top

				public SpriteRenderer Base;
				public SpriteRenderer Tower;
				public SpriteRenderer Crystal;

				public SpriteAnimator Animator;
				public SpellData[] Spells;

				public int CurrentSpellIndex;

				public float FireDelay = 1f;

				public float CrystalApperanceSpeed = 3;
				public float FlashFrequency = 0.1f;

				public AudioClip WarningClip;
        
				public float CrystalFiringDamp = 0.1f;
				public bool StopAfterNextFire;

				public SpellOwner SpellOwner = new SpellOwner();

				Vector2 directionVector;

				float alpha;

				bool desync;

				float regenerationStartTime;
				float totalRegenDuration;

				Vector3 knockBackOffest;
				Vector3 velocity;

				/// <summary>
				/// The diagonal vectors are not unit length; SetDirection normalizes them, so
				/// TopRight becomes about (0.707, 0.707).
				/// </summary>
				public static Dictionary<TurretDirection, Vector2> DirectionVectors = new Dictionary<TurretDirection, Vector2>{
						{ TurretDirection.Top, Vector2.up },
						{ TurretDirection.TopRight, new Vector2(1, 1) },
						{ TurretDirection.Right, Vector2.right },
						{ TurretDirection.RightBottom, new Vector2(1, -1) },
						{ TurretDirection.Bottom, Vector2.down },
						{ TurretDirection.BottomLeft, new Vector2(-1, -1) },
						{ TurretDirection.Left, Vector2.left },
						{ TurretDirection.LeftTop, new Vector2(-1, 1) }
				};

				void Awake()
				{
						// Awake always sets the direction to Right, whatever FiringDirection
						// holds.
						SetDirection(TurretDirection.Right);
						// Awake starts the coroutine matching the serialized State.
						SetState(State);
				}
        
				void OnEnable()
				{
						Level.AddStartHandler(this);
				}
        
				void OnDisable()
				{
						Level.RemoveStartHandler(this);
				}
        
				void Update()
				{
						var dest = 0f;

						if (State == TurretState.Regenerating)
						{
								// The target alpha ramps from 0 to 0.9 over totalRegenDuration,
								// plus up to 0.1 of random flicker; halfway through, it is 0.45
								// plus the jitter.
								dest = Mathf.Lerp(0f, 0.9f, (Time.time - regenerationStartTime) / totalRegenDuration) + UnityEngine.Random.Range(0f, 0.1f);
						}
						alpha = Mathf.MoveTowards(alpha, dest, 10f * Time.deltaTime);
						// The base stays invisible until alpha exceeds 0.2; outside regeneration,
						// alpha falls back toward 0 at 10 per second.
						Base.color = Color.white.Alpha(Mathf.Max(0, alpha - 0.2f));
						Tower.color = Base.color;

						// This eases the crystal back to its origin after the knockback offset
						// applied in Firing.
						Crystal.transform.localPosition = Vector3.SmoothDamp(Crystal.transform.localPosition, Vector3.zero, ref velocity, CrystalFiringDamp);
				}
        
				public void SetState(TurretState state)
				{
						// StopCoroutine with a string stops only coroutines started with that same
						// string, so states must be started through SetState.
						StopCoroutine(State.ToString());
						State = state;
						// Coroutine method names must match the enum names exactly, or the state
						// will not start.
						StartCoroutine(state.ToString());
				}
        
				IEnumerator Disabled()
				{
						Crystal.transform.localScale = Vector3.zero;
						Animator.Play("idle");
						yield break;
				}
        
				IEnumerator Idle()
				{
						if (desync)
						{
								desync = false;
								// The desync flag set at level start adds a wait of 0 to 3 whole
								// seconds (integer Range), staggering turrets.
								yield return new WaitForSeconds(UnityEngine.Random.Range(0, 4));
						}
						Crystal.transform.localScale = Vector3.zero;
						Animator.Play("idle");
						yield return new WaitForSeconds(currentSpell.IdleDuration);
						SetState(TurretState.Regenerating);
				}

				IEnumerator Regenerating()
				{
						regenerationStartTime = Time.time;
						Animator.Play("regenerating");
						Crystal.sprite = currentSpell.CrystalSprite;
						// The total covers the animation and the shake, so the fade in Update
						// spans the whole regeneration.
						totalRegenDuration = Animator.CurrentClip.Length + FireDelay;
						yield return new WaitForSeconds(Animator.CurrentClip.Length);
						StartCoroutine(Crystal.transform.ScaleTo(Vector3.one, 0.5f, EaseType.BackOut));
						SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(WarningClip, transform.position, 1f, 0.4f);
						yield return StartCoroutine(Crystal.transform.Shake(Vector3.one * 0.05f, FireDelay));
						SetState(TurretState.Firing);
				}

				IEnumerator Firing()
				{
						Animator.Play("idle");
						var spellPrefab = currentSpell.SpellPrefab;
						SpellOwner.Color = currentSpell.Color; 
						float castDuration = 0;
						// Each cast spawns the spell, waits its CastWarningDuration, then blinks
						// the crystal, knocks it back, plays the sound, and waits
						// TimeBetweenCasts.
						for(int i = 0; i < currentSpell.CastTimes; ++i)
						{ 
								var spell = Scene.InstantiateInScene(spellPrefab, ShootTransform.position, Quaternion.identity);
								spell.Owner = SpellOwner;
								spell.Direction = directionVector;
								castDuration = spell.CastDuration;
								var castWarningDuration = spell.CastWarningDuration;
								spell.Cast();
								yield return new WaitForSeconds(castWarningDuration);
								RendererRoutines.BlinkColor(Crystal, 0.1f, Color.white.Alpha(0), Color.white, 0.15f);
								Crystal.transform.localPosition -= directionVector.ToVector3() * currentSpell.CrystalKnockback;
								SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(currentSpell.FiringSound, transform.position, 1f, 0.5f);
								yield return new WaitForSeconds(currentSpell.TimeBetweenCasts);
						}
						// castDuration holds the last spawned spell's value; the turret waits for
						// it before hiding the crystal.
						if(castDuration > 0)
								yield return new WaitForSeconds(castDuration);
						yield return StartCoroutine(Crystal.transform.ScaleTo(Vector3.zero, 0.3f, EaseType.BackIn));
						if(!StopAfterNextFire)
								SetState(TurretState.Idle);
						else
								SetState(TurretState.Disabled);
				}

				public void SetDirection(TurretDirection direction)
				{
						directionVector = DirectionVectors[direction].normalized;
						FiringDirection = direction;
						// BaseSprites needs an entry for each of the eight directions.
						Base.sprite = BaseSprites[(int)direction];
				}

				public void OnLevelStart()
				{
						desync = true;
						SetState(TurretState.Idle);
				}

				/// <summary>
				/// CurrentSpellIndex must lie within Spells, or this indexer throws.
				/// </summary>
				SpellData currentSpell
				{
						get
						{
								return Spells[CurrentSpellIndex];
						}
				}
		}
}
