/*
 * Drives a player character: it takes movement and ability input, applies it to the Rigidbody2D,
 * and runs the catch, ultimate, hex and permanent spells as coroutines that lock movement and
 * casting through shared flags. Awake builds the child catch spell, dust particles, inventory
 * display, optional speech bubble and a court return tracker, and Start then wires the catch
 * spell's events back into this controller. Move must be called every frame because FixedUpdate
 * applies the stored direction once and then clears it. The canCast and cannotControlMovement
 * properties combine the cooldown, catch-state, ultimate and taunt flags, so any new ability must
 * set and clear those flags in the same way.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Staple;
using Random = UnityEngine.Random;
using Staple.Effects;
 
namespace WandWars
{
    /// <summary>
    /// Player-controlled entity whose abilities are gated by canCast and whose movement is gated by
    /// cannotControlMovement, both computed from the flags below.
    /// </summary>
    public class PlayerController : GameEntity, ICharacterActor
    {
        /// <summary>
        /// Passed to CatchSpell.Cast as the duration by AbilityOneAsync.
        /// </summary>
        public const float catchDuration = 0.25f;
        /// <summary>
        /// Passed to CatchSpell.Cast as the recovery time, and also reused as the delay before the
        /// ultimate animation when spell cinematics are on.
        /// </summary>
        public const float catchRecovery = 0.2f;
        /// <summary>
        /// Impulse applied along the aim direction when the catch starts.
        /// </summary>
        public const float catchForceMagnitude = 30f;
        public const float catchAimerSpeed = 20f;
        
        /// <summary>
        /// Lower bound in seconds for both the ultimate cast time and the post-cast wait in
        /// CastUltimateSpell.
        /// </summary>
        public const float minUltimateCastTime = 0.3f;
        public const float ultimateRecovery = 0.15f;

        /// <summary>
        /// Seconds before movement unlocks after a hex is fired, and also the base cast cooldown,
        /// which is doubled in Out damage mode.
        /// </summary>
        public const float abilityThreeRecovery = 0.25f;
        
        public const float hexCooldown = 0.25f;
        
        /// <summary>
        /// Extra immunity seconds added on top of the ultimate cast length; zero or less grants no
        /// immunity.
        /// </summary>
        public float UltimateCastImmunityTime;
        /// <summary>
        /// Seconds the ultimate waits before activating when cinematics are disabled; it is also
        /// floored at minUltimateCastTime for the immunity length.
        /// </summary>
        public float UltimateCastTime;
        public bool DisableSpellCinematic;
        public CinematicEventType SpellCinematicType;
        /// <summary>
        /// One-shot spell for AbilityFour; it is cleared after each cast and refilled from a ready
        /// SpellCard.
        /// </summary>
        public Spell PermanentSpell;

        public SpellCard SpellCard;
        
        /// <summary>
        /// Raised from OnCaughtBall after the catch direction and aim smoothing have been reset.
        /// </summary>
        public event Action<CatchSpell.BallInfo> BallCaught;
        public event Action BallLaunched;
        
        [Header("Misc")] public bool DisableSpeechBubble;

        [Header("Hexing")]
        public int NumberOfArcaneShots = 1;
        public const float multipleArcaneShotsAngle = 9f;
        /// <summary>
        /// The three modifiers multiply the hex's speed, both charge times and chicken duration
        /// each time a hex is created.
        /// </summary>
        public float ArcaneShotSpeedModifier = 1f;
        public float ArcaneShotCastTimeModifier = 1f;
        public float ArcaneShotDurationModifier = 1f;

        [Header("Spell Casting")]
        public List<SpellProc> SpellProcs = new List<SpellProc>();
        /// <summary>
        /// Rolled independently in OnDamageTaken each time damage is taken.
        /// </summary>
        public List<SpellProc> OnDamageSpellProcs = new List<SpellProc>();
        public List<OnHexHitProc> OnHexHitProcs = new List<OnHexHitProc>();
        
        protected EntityInventoryDisplay inventoryDisplay;
        private ParticleSystem dustParticles;
        /// <summary>
        /// Angular velocity that Mathf.SmoothDampAngle keeps between frames while aiming; it is
        /// reset to zero when the aim already matches the input and after a catch.
        /// </summary>
        private float aimerVelocity;
        private bool abilityOneReleased;
        /// <summary>
        /// Blocks casting from the start of a hex until its recovery ends.
        /// </summary>
        private bool onAbilityThreeCooldown;
        /// <summary>
        /// Blocks movement from the start of a hex until the first recovery wait ends.
        /// </summary>
        private bool onAbilityThreeMovementCooldown;
        private bool abilityThreeReleased;
        /// <summary>
        /// Input for the current frame only; FixedUpdate consumes it and resets it to zero.
        /// </summary>
        private Vector2 moveDirection;
        
        //properties
        public bool CanCast => canCast;
        public CatchSpell CatchSpell { get; private set; }
        public Spell CurrentUltimate { get; protected set; }
        /// <summary>
        /// Non-null only while a hex is charging; UpdateDirectionalSpells steers it, and
        /// AbilityThreeRelease releases it.
        /// </summary>
        public ArcaneShot CurrentArcaneShot { get; private set; }
        /// <summary>
        /// Set by both ultimate and permanent-spell casts; while true, casting and movement are
        /// blocked.
        /// </summary>
        public bool CastingUltimate { get; protected set; }
        public bool InDash { get; private set; }
        public bool Taunting { get; private set; }
        public ArcaneShot.DamageMode ArcaneShotDamageMode { get; set; }
        public PowerupStatus PowerupStatus => Inventory.PowerupStatus;
        public CharacterSpeechBubble SpeechBubble { get; private set; }

        protected override void Awake()
		{
			base.Awake();
            // Creates the catch spell once per entity, and Start later subscribes to the events on
            // this same instance.
            CatchSpell = this.InstantiateAndParent<CatchSpell>(Game.GlobalResources.CatchSpellPrefab);
            //particles
            dustParticles = this.InstantiateAndParent<ParticleSystem>(Game.GlobalResources.PlayerDustPrefab, Feet.localPosition);
            //inventory
            inventoryDisplay = this.InstantiateAndParent<EntityInventoryDisplay>(GetInventoryDisplayPrefab());
            inventoryDisplay.Setup(Inventory);

            if (!DisableSpeechBubble)
            {
                //speech bubble
                this.SpeechBubble = Scene.InstantiateInScene<CharacterSpeechBubble>(Game.GlobalResources.SpeechBubble, Vector3.zero, Quaternion.identity);
                SpeechBubble.SetEntity(this);
            }

            //court return tracker
            var courtReturnTracker = Scene.InstantiateInScene<CourtReturnTracker>(Game.GlobalResources.CourtReturnTrackerPrefab, transform.position, Quaternion.identity);
            courtReturnTracker.PlayerController = this;
        }

        protected override void Start()
        {
            base.Start();
            CatchSpell.CaughtBall += OnCaughtBall;
            CatchSpell.Launched += OnBallLaunched;
            CatchSpell.SmackedObject += OnSmackedObject;
            // Owner is assigned in Start rather than Awake, after base.Start has run.
            CatchSpell.Owner = SpellOwner;
        }
        
		protected override void Update()
		{
            base.Update();
            float magnitude = Rigidbody2D.velocity.magnitude;
            // Dust emits only on the ground and when moving faster than 1 unit per second.
            Utils.EnableEmission(dustParticles, ground && magnitude > 1f);
            VelocityStretch(10f, magnitude, Inventory.transform);

            // While a ball is held, the catch direction jitters by up to 100 degrees per second in
            // a random sign each frame, and player aim input competes with it through
            // UpdateDirectionalSpells.
            if (CatchSpell.Holding)
            {
                CatchSpell.Direction = MathUtils.DegToVector2(CatchSpell.Direction.ToAngle() + RandomUtility.Sign() * 100f * Time.deltaTime);
            }
		}

        /// <summary>
        /// Squashes and stretches t by speed while keeping the sign of each axis, so a flipped
        /// sprite stays flipped. Below threshold, the scale snaps straight back to ±1. Above it,
        /// with threshold 10 and magnitude 20, factor is 2: x moves toward Clamp(1.4, 1, 1.2) = 1.2
        /// and y toward Max(0.5, 0.9) = 0.9, by at most 0.12 per call.
        /// </summary>
        protected void VelocityStretch(float threshold, float magnitude, Transform t)
        {
            float x = Mathf.Abs(t.localScale.x);
            float y = Mathf.Abs(t.localScale.y);
            if (magnitude < threshold)
            {
                x = Mathf.Sign(t.localScale.x);
                y = Mathf.Sign(t.localScale.y);
            }
            else
            {
                float factor = magnitude / threshold;
                x = Mathf.MoveTowards(x, Mathf.Clamp(factor * 0.7f, 1, 1.2f), 0.12f) * Mathf.Sign(t.localScale.x);
                y = Mathf.MoveTowards(y, Mathf.Max(0.5f, 1f - (factor - 1f) * 0.1f), 0.12f) * Mathf.Sign(t.localScale.y);
            }

            t.localScale = new Vector3(x, y, t.localScale.z);
        }

        protected override void FixedUpdate()
		{
            base.FixedUpdate();
            // Input adds acceleration to the existing velocity instead of replacing it, so
            // momentum from impulses such as the catch jump carries over.
            Rigidbody2D.velocity += moveDirection * Speed * Time.fixedDeltaTime;
            moveDirection = Vector2.zero;
            
            // Holding a ball pins the player in place every physics step, overriding the
            // acceleration just added.
            if (mustBeStationary)
            {
                Rigidbody2D.velocity = Vector2.zero;
            }
		}

		public virtual void Move(Vector2 direction)
		{
            // Aiming runs before the movement lock check, so the held ball or the charging hex can
            // still be steered while movement is blocked.
            UpdateDirectionalSpells(direction);
            
            if (cannotControlMovement)
            {
	            return;
            }
                        
            moveDirection = direction;
            // A zero input keeps the previous facing, and that facing is later used as the catch
            // and ultimate direction.
            if (direction != Vector2.zero)
            {
	            lastMoveDirection = direction;
            }
        }

        private void UpdateDirectionalSpells(Vector2 direction)
        {
            if (Time.timeScale == 0f) { return; } //HACK: hotswapping scripts causes InControl to crash while checking input during this update

            // The held catch spell takes priority over a charging hex; with neither active, the
            // input only affects movement.
            ISpell directionalSpell = null;
            if (CatchSpell.Holding)
            {
                directionalSpell = CatchSpell;
            }
            else if (CurrentArcaneShot != null)
            {
                directionalSpell = CurrentArcaneShot;
                // During a hex charge, the facing follows raw input, including zero vectors.
                lastMoveDirection = direction;
            }

            if (directionalSpell != null)
            {
                if (directionalSpell.Direction == direction)
                {
                    aimerVelocity = 0f;
                }
                
                float targetAngle = direction.ToAngle();
                float currentAngle = directionalSpell.Direction.ToAngle();
                // Eases toward the input angle with a smoothing time of 0.1 seconds; if the result
                // is NaN, no write is made and the spell keeps its direction.
                float angle = Mathf.SmoothDampAngle(currentAngle, targetAngle, ref aimerVelocity, 0.1f);

                if (!float.IsNaN(angle))
                {
                    directionalSpell.Direction = MathUtils.DegToVector2(angle);
                }
            }
        }

        public virtual void AbilityOne()
        {
            StartCoroutine(AbilityOneAsync());
        }

        private IEnumerator AbilityOneAsync()
        {
            //catch
            if (canCast && CatchSpell.Cast(lastMoveDirection, catchDuration, catchRecovery))
            {
                Avatar.AbilityOne();

                //jump
                Vector2 lastCastDirection = lastMoveDirection;
                // The impulse uses the facing captured at cast time, so later input during the
                // catch does not change the jump.
                Rigidbody2D.AddForce(lastCastDirection * catchForceMagnitude, ForceMode2D.Impulse);
                CatchSpell.transform.rotation = lastCastDirection.NormalizedDirection().ToZQuaternion();

                // The recovery animation waits until the catch has finished both casting and
                // holding.
                while (CatchSpell.State == CatchSpell.CatchSpellState.Casting || CatchSpell.State == CatchSpell.CatchSpellState.Holding)
                {
                    yield return null;
                }
                
                Avatar.AbilityOneRecovery();
            }
        }

        public virtual void AbilityOneRelease()
        {
            // Forwards the button release to the catch spell, which decides what an early release
            // does.
            CatchSpell.EarlyRelease();
        }

        public virtual void AbilityTwo()
        {
            StartCoroutine(AbilityTwoAsync());
        }

        private IEnumerator AbilityTwoAsync()
        {
            if (!canCast)
            {
                yield break;
            }

            // Ultimates come only from an Ultimate powerup in the inventory; without one, nothing
            // happens and no state changes.
            UltimatePowerup ultimateItem = Inventory.GetPowerup(PowerupType.Ultimate) as UltimatePowerup;
            if (ultimateItem == null)
            {
                yield break;
            }
            
            CastingUltimate = true;
            Rigidbody2D.velocity = Vector2.zero;

            // The spell is created inactive and only activated in CastUltimateSpell, after the
            // cinematic delay.
            CurrentUltimate = InstantiateSpell(ultimateItem.SpellPrefab);
            CurrentUltimate.gameObject.SetActive(false);
            
            if (ultimateItem.PowerupUseType == PowerupUseType.PlayerAimed)
            {
                var color = ultimateItem.SpellColor;
                // A fully transparent powerup colour means none was set, so the entity's
                // DefaultColor is used instead.
                Color eventColor = color.a == 0 ? DefaultColor : ultimateItem.SpellColor;

                // With cinematics disabled here or on the level, only the sound plays; the
                // director queue and the spoken name are skipped.
                if (!DisableSpellCinematic && !Level.Instance.DisableSpellCinematics)
                {
                    if (SpellCinematicType == CinematicEventType.Cutscene)
                    {
                        Singleton<SpellDirector>.Instance.QueueCinematicEvent(
                           new CinematicEvent
                            {
                                EventType = CinematicEventType.Cutscene,
                                SpellName = ultimateItem.SpellCinematicName,
                                Location = transform.position,
                                LookAtDuration = 0.4f,
                                Duration = 1.7f,
                                ZoomAmount = 1f,
                                ZoomInDuration = 0.3f,
                                ZoomOutDuration = 0.1f,
                                ClockIDsToPause = new[] {0, 2},
                                PrimaryColor = eventColor,
                                SecondaryColor = OutlineColor,
                                Direction = ultimateItem.Directional ? LastMoveDirection.NormalizedDirection() : Vector2.zero,
                                Callback = () =>
                                {
                                    AudioSourcePool.Instance.PlayAtPoint(ultimateItem.CinematicSound, transform.position);
                                    StartCoroutine(SaySpellName(ultimateItem.SpellCinematicName));
                                }
                            });
                    }
                    else
                    {
                        Singleton<SpellDirector>.Instance.QueueCinematicEvent(
                            new CinematicEvent
                            {
                                EventType = CinematicEventType.NonCinematicSpell,
                                SpellName = ultimateItem.SpellCinematicName,
                                Duration = 0.7f,
                                ClockIDsToPause = new[] {0, 2},
                                Callback = () =>
                                {
                                    AudioSourcePool.Instance.PlayAtPoint(ultimateItem.CinematicSound, transform.position);
                                    StartCoroutine(SaySpellName(ultimateItem.SpellCinematicName));
                                    CameraController.AddToAberrationAndIntensity(13f, 0.6f);
                                    CameraController.Camera.Shake(0.25f, 0.7f);
                                }
                            });
                    }
                }
                else
                {
                    AudioSourcePool.Instance.PlayAtPoint(ultimateItem.CinematicSound, transform.position);
                }
            }
            
            // The powerup is consumed before the cast starts, so an interrupted cast does not
            // refund it.
            ultimateItem.Use();
            
            yield return StartCoroutine(CastUltimateSpell());
        }

        protected virtual IEnumerator CastUltimateSpell()
        {
            if (CurrentUltimate.SpellCastType == SpellCastType.Ultimate)
            {
                if (DisableSpellCinematic)
                {
                    Avatar.AbilityTwo();
                }
                else
                {
                    // With cinematics on, the cast animation is delayed by catchRecovery (0.2 s).
                    this.ExecuteAfter(catchRecovery, 1, () => Avatar.AbilityTwo());
                }
                
            }
            else
            {
                Avatar.AbilityOne();
            }
            
            //limit minCastTime since gameplay doesn't feel good for quick ultimates
            float castTime = Mathf.Max(minUltimateCastTime, UltimateCastTime);
            if (UltimateCastImmunityTime > 0f)
            {
                ActivateImmunity(UltimateCastImmunityTime + Mathf.Max(castTime, CurrentUltimate.CastDuration + CurrentUltimate.CastWarningDuration));
            }

            if (!CurrentUltimate.TriggersOwnCastEffect)
            {
                CurrentUltimate.PlayCastEffect();
            }
            
            if (DisableSpellCinematic)
            {
                if (CurrentUltimate.CastEffect != null)
                {
                    // Extends the cast effect's lifetime by the wait below so it does not
                    // disappear before the spell appears.
                    CurrentUltimate.CastEffect.TimeUntilDestruction += UltimateCastTime;
                }
                yield return new WaitForSeconds(UltimateCastTime);
                CurrentUltimate.gameObject.SetActive(true);
                CurrentUltimate.Cast();
            }
            else
            {
                CurrentUltimate.gameObject.SetActive(true);
                CurrentUltimate.Cast();
            }

            // Holds the player for the spell's cast and warning time, but at least 0.3 s, before
            // the recovery animation.
            yield return new WaitForSeconds(Mathf.Max(minUltimateCastTime, CurrentUltimate.CastDuration + CurrentUltimate.CastWarningDuration));

            Avatar.AbilityOneRecovery();
            
            yield return new WaitForSeconds(ultimateRecovery);
            // These fields are cleared only after the recovery wait, which keeps casting and
            // movement locked until then.
            CurrentUltimate = null;
            CastingUltimate = false;
        }

        /// <summary>
        /// Waits one second on game clock 1, then plays one voice clip per CharactersPerClip
        /// characters of the name. Example: a 10-character name with 3 characters per clip plays
        /// clips at counts 10, 7, 4 and 1, four in total, each followed by PrintInterval × 3
        /// seconds.
        /// </summary>
        private IEnumerator SaySpellName(string spellName)
        {
            float wait = 1f;
            while (wait > 0f)
            {
                wait -= SingletonBehaviour<GameTime>.Instance.DeltaTime(1);
                yield return null;
            }
            
            int count = spellName.Length;
            while (count > 0)
            {
                Avatar.Audio.PlayRandomVoiceClip(1.3f);
                wait = SpeechBubble.Speech.PrintInterval * Avatar.Audio.CharactersPerClip;
                while (wait > 0f)
                {
                    wait -= SingletonBehaviour<GameTime>.Instance.DeltaTime(1);
                    yield return null;
                }
                count -= Avatar.Audio.CharactersPerClip;
            }
        }
        
		public virtual void AbilityThree()
		{
            StartCoroutine(AbilityThreeAsync());
		}

		private IEnumerator AbilityThreeAsync()
		{
            //shoot arcaneshot
			if (canCast)
			{
                if (Player != null)
                {
                    // Counts the hex even if it is later cancelled or split into several copies.
                    Player.HexesCast += 1;
                }
                
                Avatar.AbilityThree();
                onAbilityThreeCooldown = true;
                onAbilityThreeMovementCooldown = true;
                
                if (ArcaneShotDamageMode == ArcaneShot.DamageMode.Hex)
                {
	                // The damage mode selects the prefab: Hex uses ArcaneShot, and any other mode
	                // uses ArcaneShotHexout.
	                CurrentArcaneShot = InstantiateSpell(Game.GlobalResources.ArcaneShot) as ArcaneShot;
                }
                else
                {
	                CurrentArcaneShot = InstantiateSpell(Game.GlobalResources.ArcaneShotHexout) as ArcaneShot;
                }

                // The modifiers are applied to the new instance, so they do not accumulate across
                // casts.
                CurrentArcaneShot.MinChargeTime *= ArcaneShotCastTimeModifier;
                CurrentArcaneShot.MaxChargeTime *= ArcaneShotCastTimeModifier;
                CurrentArcaneShot.Speed *= ArcaneShotSpeedModifier;
                CurrentArcaneShot.ChickenDuration *= ArcaneShotDurationModifier;
                CurrentArcaneShot.OnHexHitProcs = OnHexHitProcs;
                
                CurrentArcaneShot.SetState(ArcaneShot.ArcaneShotState.Charging);
                // Keeps the last direction seen while charging, which is used by procs when the
                // hex was not split.
                var unchargedDirection = CurrentArcaneShot.Direction;

                // Ends when AbilityThreeReleaseAsync releases the shot or when CancelAbilityThree
                // clears it.
                while (CurrentArcaneShot != null && CurrentArcaneShot.State == ArcaneShot.ArcaneShotState.Charging)
                {
	                unchargedDirection = CurrentArcaneShot.Direction;
                    yield return null;
                }
                
                //spawn hexes
                List<ArcaneShot> hexes = new List<ArcaneShot>();
                // A cancelled hex skips spawning, but the procs below still roll.
                if (CurrentArcaneShot != null)
                {
                    //side hexes
                    if (NumberOfArcaneShots > 1)
                    {
                        // Example: 3 shots give totalRotation 18, so the copies point at -9, 0 and
                        // +9 degrees around the charged direction.
                        float totalRotation = (NumberOfArcaneShots - 1) * multipleArcaneShotsAngle;
                        var chargedDirection = CurrentArcaneShot.Direction;
                        for (int i = 0; i < NumberOfArcaneShots; i++)
                        {
                            ArcaneShot sideShot = InstantiateSpell(CurrentArcaneShot) as ArcaneShot;
                            float angle = -totalRotation * 0.5f + multipleArcaneShotsAngle * i;
                            sideShot.Direction = chargedDirection.Rotate(angle);
                            sideShot.CurrentChargeTime = CurrentArcaneShot.CurrentChargeTime;
                            sideShot.SetState(ArcaneShot.ArcaneShotState.Released);
                            hexes.Add(sideShot);
                        }

                        // The charged original is replaced by the fanned copies; with one shot,
                        // the original flies on its own and hexes stays empty.
                        Destroy(CurrentArcaneShot.gameObject);

                        //ignore collision
                        for (int i = 0; i < hexes.Count; i++)
                        {
                            // Starting j at i and skipping j == i visits each pair once, so copies
                            // do not collide with each other.
                            for (int j = i; j < hexes.Count; j++)
                            {
                                if (j == i) { continue; }
                                Physics2D.IgnoreCollision(hexes[i].GetComponent<Collider2D>(), hexes[j].GetComponent<Collider2D>());
                            }
                        }
                    }
                }
                
                //spell procs
                for (int i = 0; i < SpellProcs.Count; i++)
                {
                    SpellProc proc = SpellProcs[i];
                    if (Random.value < proc.Chance)
                    {
                        // Per-spell procs fire once per copy only when the hex was split;
                        // otherwise they fire a single spell along unchargedDirection.
                        if (proc.PerSpellProc && hexes.Count > 0)
                        {
                            foreach (ArcaneShot hex in hexes)
                            {
                                Spell spell = InstantiateSpell(proc.Prefab);
                                spell.Direction = hex.Direction;
                                spell.Cast();
                            }
                        }
                        else
                        {
                            Spell spell = InstantiateSpell(proc.Prefab);
                            spell.Direction = unchargedDirection;
                            spell.Cast();
                        }
                        AudioSourcePool.Instance.PlayAtPoint(proc.Sound, transform.position);
                    }
                }

                abilityThreeReleased = false;
                // Clearing the reference stops UpdateDirectionalSpells from steering the released
                // hex.
                CurrentArcaneShot = null;
                Avatar.AbilityThreeRecovery();
                
                yield return new WaitForSeconds(abilityThreeRecovery);
                onAbilityThreeMovementCooldown = false;
                
                // Out mode waits a second 0.25 s, so its cast cooldown totals 0.5 s against 0.25 s
                // for Hex.
                if (ArcaneShotDamageMode == ArcaneShot.DamageMode.Out)
                {
	                yield return new WaitForSeconds(abilityThreeRecovery);
                }
                onAbilityThreeCooldown = false;
            }
        }

		public virtual void AbilityThreeRelease()
		{
            StartCoroutine(AbilityThreeReleaseAsync());
        }

        private IEnumerator AbilityThreeReleaseAsync()
        {
            // The flag ignores repeated releases until AbilityThreeAsync resets it after the hex
            // finishes.
            if (CurrentArcaneShot != null && !abilityThreeReleased)
            {
                abilityThreeReleased =  true;
                if (CurrentArcaneShot.CurrentChargeTime < CurrentArcaneShot.MinChargeTime)
                {
                    // A short tap still charges for MinChargeTime; for example, a Min of 0.3 with
                    // 0.1 charged waits 0.2 s.
                    yield return new WaitForSeconds(CurrentArcaneShot.MinChargeTime - CurrentArcaneShot.CurrentChargeTime);
                }

                // Checked again because the hex may have been cancelled during the wait.
                if (CurrentArcaneShot != null)
                {
                    CurrentArcaneShot.SetState(ArcaneShot.ArcaneShotState.Released);
                }
            }
        }
        
        public virtual void AbilityFour()
        {
	        // A ready spell card overrides any stored permanent spell.
	        if (SpellCard != null && SpellCard.IsReady)
	        {
		        PermanentSpell = SpellCard.SpellCardData.SpellPrefab;
	        }
	        if (PermanentSpell != null && canCast && PermanentSpell.CanBeCastBy(this))
	        {
                // Reuses the ultimate state and CastUltimateSpell, so the same locks, immunity and
                // recovery apply.
                CastingUltimate = true;
                Rigidbody2D.velocity = Vector2.zero;
                AudioSourcePool.Instance.PlayAtPoint(PermanentSpell.CastClip, transform.position, 1f, 1f, true, null, 0.3f);
                
                CurrentUltimate = InstantiateSpell(PermanentSpell);
                CurrentUltimate.gameObject.SetActive(false);
                
                // Cleared before casting, so each permanent spell or card is cast once.
                PermanentSpell = null;
                if (SpellCard != null)
                {
	                SpellCard.Use();
                }
                StartCoroutine(CastUltimateSpell());
            }
        }

        /// <summary>
        /// Returns the coroutine so a caller can yield on the whole taunt.
        /// </summary>
        public virtual Coroutine Taunt()
        {
	        return StartCoroutine(TauntAsync());
        }

        private IEnumerator TauntAsync()
        {
	        if (Player != null && Player.Character != null)
	        {
		        string[] taunts = null;
		        if (SingletonBehaviour<Game>.Instance.IsChristmas())
		        {
			        taunts = Player.Character.ChristmasTaunts;
		        }
		        else
		        {
			        taunts = Player.Character.Taunts;
		        }

		        // With an empty taunt list, nothing is locked and the coroutine ends at once.
		        if (taunts.Length > 0)
		        {
			        AbilitiesDisabled = true;
			        Taunting = true;
			        // The bubble is shrunk and kept on screen for the duration of the taunt.
			        SpeechBubble.transform.localScale = Vector3.one * 0.05f;
			        SpeechBubble.ClampToViewport = true;
			        // Abilities and movement stay locked until the speech finishes.
			        yield return SpeechBubble.Speech.SayAndWait(taunts.PickRandom());
			        AbilitiesDisabled = false;
			        Taunting = false;
		        }
	        }
            
	        yield break;
        }
        
        private void OnSmackedObject(ISmackable smackable)
        {
            Rigidbody2D.velocity = Vector2.zero;
        }
        
        private void OnCaughtBall(CatchSpell.BallInfo ballInfo)
        {
            Rigidbody2D.velocity = Vector2.zero;
            // Both branches aim the held ball along the last facing.
            if (ballInfo.PreCatchVelocity == Vector2.zero)
            {
                CatchSpell.Direction = lastMoveDirection;
            }
            else
            {
                CatchSpell.Direction = lastMoveDirection;
            }

            // Reset so aim smoothing starts from rest for the new ball.
            aimerVelocity = 0f;
            BallCaught?.Invoke(ballInfo);
        }

        private void OnBallLaunched(CatchSpell.BallInfo ballInfo)
        {
            BallLaunched?.Invoke();
        }
        
        public void KillByLightning()
        {
	        StartCoroutine(DeathByOutOfPlatform());
        }
        
        private IEnumerator DeathByOutOfPlatform()
        {
	        // Blinks the sprites for 0.42 s before the lightning kill.
	        yield return StartCoroutine(RendererRoutines.BlinkColorRoutine(() => Avatar.Sprites, 0.07f, Color.white.Clear(), Color.white, 0.42f));
            
	        float deathDelay = ultimateRecovery;
	        // Spawns the effect ahead of the player by half the distance they travel during the
	        // delay; at a velocity of (10, 0) it appears 0.75 units ahead.
	        Scene.InstantiateInScene(Game.GlobalResources.DeathByLightningPrefab, transform.position + (Rigidbody2D.velocity.ToVector3() * deathDelay * 0.5f), Quaternion.identity);
	        yield return new WaitForSeconds(deathDelay);
	        Die(null);
        }
        
		public override void TeleportOut(bool destroyInstantly = false)
        {
            if (CatchSpell != null)
            {
                CatchSpell.ReleaseAllBalls();
            }
            base.TeleportOut(destroyInstantly);    
        }
        
		public override void Die(GameObject killSource, bool showDeathEffect = true)
		{
            Vector2 direction = Random.insideUnitCircle.normalized;
            
            // Only kills by an object tagged "Ball" produce soul particles, pointed along that
            // ball's velocity and tinted with the player's colour.
            if (killSource != null && killSource.tag == "Ball")
            {
                direction = killSource.GetComponent<Ball>().Rigidbody2D.velocity.normalized;
                ParticleSystem deathSouls = Scene.InstantiateInScene<ParticleSystem>(Game.GlobalResources.DeathSoulParticles, transform.position, direction.ToZQuaternion());
                deathSouls.DestroyAfter(deathSouls.startLifetime);
                deathSouls.startColor = DefaultColor;
            }

            // The catch handler is detached before the held balls are released and base death
            // runs.
            CatchSpell.CaughtBall -= OnCaughtBall;
            CatchSpell.ReleaseAllBalls();
			base.Die(killSource, showDeathEffect);
        }
        
        private void OnTriggerStay2D(Collider2D col)
        {
            if (col.gameObject.layer == UnitySettings.Layers.Player && col.attachedRigidbody != null)
            {
                // Pushes an overlapping player away from this one with a force of 1.2 × this
                // player's speed each physics step; at a speed of 5, that is a force of 6.
                col.attachedRigidbody.AddForce(transform.GetDirection2D(col.transform) * Rigidbody2D.velocity.magnitude * 1.2f);
            }
        }

        protected override void OnDamageTaken(GameObject damageSource)
        {
            for (int i = 0; i < OnDamageSpellProcs.Count; i++)
            {
                // Each proc rolls independently, so several can fire from one hit; for example, a
                // Chance of 0.25 fires on about a quarter of hits.
                if (Random.value < OnDamageSpellProcs[i].Chance)
                {
                    Spell spell = InstantiateSpell(OnDamageSpellProcs[i].Prefab);
                    // Damage procs are cast without setting a direction.
                    spell.Cast();
                    AudioSourcePool.Instance.PlayAtPoint(OnDamageSpellProcs[i].Sound, transform.position);
                }            
            }
        }

        public override void OnHexed()
        {
            base.OnHexed();
            CatchSpell.ReleaseAllAndResetState();
            CancelAbilityThree();
        }

        /// <summary>
        /// Besides resetting catch and hex, clears CastingUltimate so casting is not left locked
        /// after the transform; CurrentUltimate is left as is.
        /// </summary>
        public override void OnTransformed()
        {
            base.OnTransformed();
            CancelAbilityThree();
            CatchSpell.ReleaseAllAndResetState();
            CastingUltimate = false;
        }

        protected virtual EntityInventoryDisplay GetInventoryDisplayPrefab()
        {
            return Game.GlobalResources.InventoryDisplayPrefab;
        }

        /// <summary>
        /// Releases any charging hex and clears every hex flag, which makes casting and movement
        /// available at once.
        /// </summary>
        private void CancelAbilityThree()
        {
            if (CurrentArcaneShot != null)
            {
                CurrentArcaneShot.SetState(ArcaneShot.ArcaneShotState.Released);
            }
            abilityThreeReleased = false;
            CurrentArcaneShot = null; 
            onAbilityThreeMovementCooldown = false;
            onAbilityThreeCooldown = false;
        }

        protected override void OnAvatarChanged(EntityAvatar newAvatar)
        {
            if (CatchSpell != null)
            {
                CatchSpell.ReleaseAllBalls();
            }
            
            // The broom is reset on OriginalAvatar, not on the new avatar passed in.
            var playerAvatar = OriginalAvatar as PlayerAvatar;
            if (playerAvatar != null && playerAvatar.Broom != null)
            {
                playerAvatar.Broom.SetNormalSprite();
            }
        }
        
        /// <summary>
        /// Movement is locked during the hex's movement cooldown, while the catch is casting or
        /// holding, and during ultimates and taunts.
        /// </summary>
        protected bool cannotControlMovement => onAbilityThreeMovementCooldown || CatchSpell.State == CatchSpell.CatchSpellState.Casting || CatchSpell.Holding || CastingUltimate || Taunting;
        protected virtual bool mustBeStationary => CatchSpell.Holding;
        /// <summary>
        /// Casting needs the catch spell in Ready and no hex cooldown, disabled abilities, ultimate
        /// or taunt.
        /// </summary>
        protected bool canCast => !onAbilityThreeCooldown && !AbilitiesDisabled && !CastingUltimate && CatchSpell.State == CatchSpell.CatchSpellState.Ready && !Taunting;

    }
}
