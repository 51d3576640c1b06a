/*
 * GameEntity is the base for physics-driven characters. Awake builds child containers and a hitbox
 * and applies the first child avatar. OnEnable registers the entity with EntityTracker, clears
 * immunity and starts PlatformCheck, which raises LeftPlayArea and ReturnToPlayArea from overlap
 * tests against play-area layers. FixedUpdate picks the drag from the current speed. Update turns
 * the body toward the last move and flashes the outline while the entity is immune. TakeDamage
 * passes a hit through the team check, then the shield, then health, and can end in Die, which
 * raises the death events in a fixed order and destroys the object. playArea, written by
 * CheckPlayArea, is the shared state that Grounded and subclasses read.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System;
using System.Collections.Generic;
using Staple;

namespace WandWars
{
    [RequireComponent(typeof(Rigidbody2D))]
	public abstract class GameEntity : MonoBehaviour, IDamagable, ISpeedBuffable
	{
		/// <summary>
		/// ForceRoutine scales knockback length with this: forceTime = magnitude / drag * 0.02, so
		/// a force of 30 at drag 20 lasts 0.03 s.
		/// </summary>
		const float forceTimeConstant = 0.02f;

        /// <summary>
        /// The empty delegate lets Die invoke this static hook without a null check.
        /// </summary>
        public static Action<GameEntity, GameObject> GameEntityDied = delegate { };

        public event Action<GameObject> Damaged;

        public event Action<GameEntity, GameObject> BeforeDeath;
        public event Action<GameEntity, GameObject> Died;
        public event Action<GameEntity> Hexed;
        public event Action<GameEntity> BeforeDespawned;

        public event Action<Collider2D> LeftPlayArea;
        public event Action ReturnToPlayArea;

        /// <summary>
        /// CheckPlayArea treats an overlap with any collider in this list as no play area at all.
        /// </summary>
        [NonSerialized] public List<Collider2D> BlackListedPlayAreas = new List<Collider2D>();

        [FormerlySerializedAs("ChickenPrefab")]
		public EntityAvatar HexPrefab;

        public float HexResistance;

		[Header("Game Entity")]
		public int Health = 1;

        public Transform Feet { get { return Avatar.Feet; } }

        public CircleCollider2D FeetTrigger { get; protected set; }
        public Transform Body { get { return Avatar.Body; } }
        public Transform ShootPosition { get { return Avatar.ShootPosition; } }

        public Vector3 ColliderCenter
        {
            get { if (Avatar != null && Avatar.Collider != null)
                    return Avatar.Collider.transform.position + Avatar.Collider.offset.ToVector3();
                    else
                    return transform.position; }
        }

        public Player Player
        {
            get { return SpellOwner.Player; }
        }

        public SpellOwner SpellOwner { get; set; }

        public EntityInventory Inventory { get; set; }

        public Transform EffectsContainer { get; private set; }
        public Transform SpellsContainer { get; private set; }

        public virtual bool AbilitiesDisabled { get; set; }

        public bool Frozen { get; set; }

        public Color DefaultColor = Color.white;
        public Color OutlineColor = Color.white;

        public bool HideImmunityEffect { get; set; }

        public bool DisableKillPause = false;

        public float OnDamagedImmunityTime = 1.0f;
        protected float defaultImmunityTime = 1.0f;

        public float HitBoxRadius { get { return Avatar.HitBoxRadius; } }

        public float Speed
        {
            // Example: Avatar.Speed 4 with SpeedBuff -0.5 gives 2. A SpeedBuff of -1.5 would give
            // -2, which is clamped to 0.
            get { return Mathf.Max(0.0f, Avatar.Speed + Avatar.Speed * SpeedBuff); }
        }

        public float DashSpeed
        {
            get { return Avatar.DashSpeed; }
        }

        public float SpeedBuff { get; set; }

        protected float drag = 20;
        protected float floatingDrag = 2; // this is the drag applied for knockback

        public Rigidbody2D Rigidbody2D
        {
            get { return rigidbody2D; }
        }

        public Vector2 Velocity
        {
            get { return rigidbody2D.velocity; }
        }

        public bool Grounded
        {
            // This reflects the play-area overlap at the entity's position, not the platform test
            // at the feet that GroundCheck does.
            get { return playArea;  }
        }

        public Vector2 LookDirection { get; protected set; }
        public Vector2 LastMoveDirection
        {
            get { return lastMoveDirection; }
        }

        public bool NeedsToFaceOtherWay
        {
            get { return needsToFaceOtherWay; }
        }

        public virtual bool ImmuneToDamage
        {
            get { return currentImmunityTime > 0.0f; }
        }

        /// <summary>
        /// Play areas are found on both the PlayerOnly and Platforms layers; GroundCheck uses the
        /// Platforms layer only.
        /// </summary>
        protected int playAreaMask = 1 << UnitySettings.Layers.PlayerOnly | 1 << UnitySettings.Layers.Platforms;
        protected int platformMask = 1 << UnitySettings.Layers.Platforms;

        public EntityAvatar OriginalAvatar { get; protected set; }

        public EntityAvatar Avatar { get; protected set; }

        #region Spawning

        public void SetAvatar(EntityAvatar avatar, bool destroyOldAvatar = false)
        {
            // Passing the current avatar returns at once, so the old avatar is neither hidden nor
            // destroyed.
            if (Avatar == avatar) return;

            var previousAvatar = Avatar;

            Avatar = avatar;

            Avatar.SetEntity(this); //pass reference to entity

            if (!Avatar.gameObject.activeSelf) Avatar.gameObject.SetActive(true);

            if (previousAvatar != null)
            {
                // OriginalAvatar is never destroyed, only deactivated, so it can be restored later
                // with SetAvatar.
                if (destroyOldAvatar && previousAvatar != OriginalAvatar)
                {
                    Destroy(previousAvatar.gameObject);
                }
                else
                {
                    previousAvatar.gameObject.SetActive(false);
                }
            }

            Avatar.transform.SetParent(transform, false);
            Avatar.transform.localPosition = Vector3.zero;
            // The hitbox is resized to each new avatar's radius and offset.
            circleCollider2D.radius = Avatar.HitBoxRadius;
            circleCollider2D.offset = Avatar.HitBoxOffset;

            // The feet trigger is created only on the first call and reused for later avatars.
            if (FeetTrigger == null)
            {
                GameObject go = new GameObject("feet_trigger");
                go.layer = UnitySettings.Layers.PlayerGround;
                go.transform.SetParent(transform);
                FeetTrigger = go.AddComponent<CircleCollider2D>();
            }

            // Feet comes from the new avatar, so the trigger follows the new avatar's feet.
            FeetTrigger.transform.localPosition = Feet.localPosition;

            FeetTrigger.isTrigger = true;
            FeetTrigger.radius = 0.1f;

            OnAvatarChanged(Avatar);
        }

        protected virtual void OnAvatarChanged(EntityAvatar newAvatar)
        {

        }

        #endregion

        protected Vector2 lastMoveDirection;
        protected bool needsToFaceOtherWay;

        protected float currentImmunityTime;

        protected Coroutine immunityEffectRoutine;

        protected bool forceStationary;

        protected Collider2D ground;

        protected Collider2D playArea;
        protected Collider2D lastPlayArea;
        protected bool outOfPlayArea;

        protected ConstantForce2D constantForce;

        protected Rigidbody2D rigidbody2D;

        protected CircleCollider2D circleCollider2D;

        protected int shieldCounter;

        protected float flashingAlpha;

        #region Lifecycle

        protected virtual void Awake()
        {
            // ForceRoutine uses this component to apply and then wind down knockback.
            constantForce = gameObject.AddComponent<ConstantForce2D>();

            rigidbody2D = GetComponent<Rigidbody2D>();

            circleCollider2D = this.GetOrAddComponent<CircleCollider2D>();
            circleCollider2D.isTrigger = true;

            //attach inventory, spell holders etc.

            Transform inventoryContainer = new GameObject("inventory").transform;
            inventoryContainer.SetParent(transform, false);
            inventoryContainer.localPosition = Vector3.zero;
            Inventory = inventoryContainer.gameObject.AddComponent<EntityInventory>();

            EffectsContainer = new GameObject("effects_container").transform;
            EffectsContainer.SetParent(transform, false);
            EffectsContainer.localPosition = Vector3.zero;

            SpellsContainer = new GameObject("spells_container").transform;
            SpellsContainer.SetParent(transform, false);
            SpellsContainer.localPosition = Vector3.zero;

            SpellOwner = new SpellOwner(this);

            // The first EntityAvatar among the children becomes the original avatar. It must be
            // set before SetStartingDirection, because Body reads from Avatar.
            OriginalAvatar = GetComponentInChildren<EntityAvatar>();
            SetAvatar(OriginalAvatar);

            SetStartingDirection(Vector2.right);
        }

        protected virtual void OnEnable()
        {
            EntityTracker.Instance.Add(this);
            // Disabling an object stops its coroutines, so an immunity countdown cut short would
            // leave currentImmunityTime positive; clearing it here stops the entity from staying
            // immune forever.
            currentImmunityTime = 0.0f;
            rigidbody2D.drag = drag;
            rigidbody2D.freezeRotation = true;
            // PlatformCheck has to be restarted on every enable for the same reason: disabling the
            // object stopped it.
            StartCoroutine(PlatformCheck());
        }

        protected virtual void OnDisable()
        {
            EntityTracker.Instance.Remove(this);
        }

        protected virtual void Start()
        {
            SpellOwner.PopulateColor();
            // flashingAlpha is still 0 at this point, so the outline starts hidden.
            Avatar.UpdateColors(OutlineColor.Alpha(flashingAlpha));
        }

        protected virtual void Update()
        {
            SetLookDirection(lastMoveDirection);

            UpdateSpriteColors();
        }

        protected virtual void FixedUpdate()
        {
            ground = GroundCheck();

            // Example with SpeedBuff 0: at speed 3 the drag is floatingDrag (2), at speed 8 it is
            // drag (20). A SpeedBuff of 0.5 halves either value.
            if (rigidbody2D.velocity.magnitude < 6) rigidbody2D.drag = floatingDrag - floatingDrag * SpeedBuff;
            else rigidbody2D.drag = drag - drag * SpeedBuff;
        }

        protected virtual void LateUpdate()
        {
            // needsToFaceOtherWay stays true only for the frame in which a flip happened, so other
            // scripts can read it during that frame's Update.
            needsToFaceOtherWay = false;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Unlike SetLookDirection, this flips the body without checking first. Mathf.Sign(0) is 1,
        /// so a zero x faces right.
        /// </summary>
        public void SetStartingDirection(Vector2 dir)
        {
            lastMoveDirection = dir;
            LookDirection = lastMoveDirection;

            //flip front body
            Vector3 localScale = new Vector3(Mathf.Abs(Body.localScale.x) * Mathf.Sign(LookDirection.x),
                                   Body.localScale.y, Body.localScale.z);
            Body.localScale = localScale;
        }

        protected virtual void SetLookDirection(Vector2 dir)
		{
			// A move with no x part keeps the last look direction, so moving straight up or down
			// does not turn the body.
			if (dir.x == 0) return;

			dir.y = 0;
			// Example: (-0.3, 0.8) becomes (-1, 0).
			dir.x = Mathf.Sign(dir.x);

            LookDirection = dir;  //don't update this if our last move direction is 0 ^

            // The facing in use is the sign of the body's x scale, and the body is flipped only
            // when it disagrees with the look direction.
            needsToFaceOtherWay = LookDirection.x != Mathf.Sign(Body.localScale.x);

            if (needsToFaceOtherWay)
            {
                //flip front body
                Vector3 localScale = new Vector3(Mathf.Abs(Body.localScale.x) * Mathf.Sign(LookDirection.x),
                                                 Body.localScale.y, Body.localScale.z);
                Body.localScale = localScale;
            }
		}

        public void ApplyForce(Vector2 force)
        {
            // While forceStationary is set, knockback is ignored entirely.
            if (forceStationary) return;

            StartCoroutine(ForceRoutine(force));
        }

        public virtual bool TakeDamage(int amount, GameObject damageSource)
        {
            // An immune entity takes no effect at all and reports false.
            if (ImmuneToDamage)
                return false;

            bool decrementHealth = true;

            bool died = false;

            bool isBall = false;

            ISpell incomingSpell = null;

            if (damageSource != null)
            {
                isBall = damageSource.CompareTag("Ball");

                incomingSpell = damageSource.GetComponent<ISpell>();
            }

            // A spell owned by the same SpellTag does nothing; a spell with no owner, or a source
            // that is not a spell, always counts.
            if (incomingSpell != null)
                decrementHealth = incomingSpell.Owner == null || incomingSpell.Owner.SpellTag != SpellOwner.SpellTag;
            else
                decrementHealth = true;

            PowerupLogic shield = null;
            if (Inventory != null)
            {
                shield = Inventory.GetPowerup(PowerupType.Shield);
            }

            //decrement the shield
            if (decrementHealth && shield != null && amount <= Health)
            {
                shield.Use();

                shieldCounter++;
                // The achievement fires when the counter reaches exactly 3, and only for a non-bot
                // player.
                if (shieldCounter == 3 && Player != null && !Player.IsBot)
                {
                    SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.SHIELDS_UP);
                }

                ActivateImmunity(OnDamagedImmunityTime);

                if (damageSource != null)
                {
                    if (isBall)
                        damageSource.GetComponent<Ball>().SetDirection(transform.GetDirection2D(damageSource.transform));

                    // Knockback is 40 when the shield absorbs the hit and 30 when health is lost.
                    ApplyForce(damageSource.transform.GetDirection2D(transform) * 40);
                }

                died = false;
            }
            else if (decrementHealth)
            {
                Health -= amount;

                if (Health <= 0)
                {
                    // decrementHealth is always true in this branch, so reaching 0 or less marks
                    // the entity as dead.
                    died = decrementHealth;
                }
                else
                {
                    SingletonBehaviour<EffectsPool>.Instance.
                        EdgeSplashPrefab.Spawn(transform.position + UnityEngine.Random.insideUnitCircle.ToVector3() * 0.6f);

                    ActivateImmunity(OnDamagedImmunityTime);

                    if (damageSource != null)
                    {
                        if (isBall)
                            damageSource.GetComponent<Ball>().SetDirection(transform.GetDirection2D(damageSource.transform));

                        ApplyForce(damageSource.transform.GetDirection2D(transform) * 30);
                    }
                }
            }

            // This runs whether the shield or health took the hit. Damaged is raised only when the
            // entity survives, and Die is called otherwise.
            if (decrementHealth)
            {
                OnDamageTaken(damageSource);

                Avatar.OnDamaged();

                if (died)
                {
                    Die(damageSource);
                }
                else
                {
                    if (Damaged != null)
                        Damaged.Invoke(damageSource);
                }

                // In trial mode, hits on the computer player get a smaller camera shake.
                if (Level.Instance != null && Level.Instance.IsInTrialMode && Player == ArcadeDirector.ComputerPlayer)
                    CameraController.Camera.Shake(0.75f, 0.2f);
                else
                    CameraController.Camera.Shake(1.0f, 0.25f);
            }

            // The return value says whether the hit counted, including one absorbed by the shield,
            // not whether health went down.
            return decrementHealth;
        }

        protected virtual void OnDamageTaken(GameObject damageSource)
        {

        }

        public void SetImmunityTime(float time)
        {
            currentImmunityTime = time;
        }

        public void ActivateImmunity(float time)
        {
            // An inactive object cannot start coroutines, so immunity is not granted.
            if (!gameObject.activeInHierarchy)
                return;

            float delta = time - currentImmunityTime;

            bool didVisualEffect = false;

            // Example: with 0.4 s left and a request for 1 s, delta is 0.6, so the time becomes
            // 1.0 and the running countdown carries on. A shorter request changes nothing.
            if (currentImmunityTime <= 0.0f) //if we are already immune, don't start anothe coroutine
            {
                StartCoroutine(ActivateImmunityAsync(time));

                didVisualEffect = true;
            }
            else if (delta > 0.0f)
            {
                currentImmunityTime += delta;

                didVisualEffect = true;
            }

            // Any effect coroutine stored in immunityEffectRoutine is stopped when immunity is
            // started or lengthened.
            if (didVisualEffect && immunityEffectRoutine != null)
            {
                StopCoroutine(immunityEffectRoutine);
            }
        }

        protected void UpdateSpriteColors()
        {
            if (currentImmunityTime > 0.0f && !HideImmunityEffect)
            {
                // While the entity is immune, the outline alpha waves between 0.16 and 1 unless
                // HideImmunityEffect is set.
                flashingAlpha = Auto.Wave(0.16f, 1.0f);
            }
            else
            {
                // Otherwise the alpha fades at 10 per second, so it goes from full to 0 in 0.1 s.
                flashingAlpha = Mathf.MoveTowards(flashingAlpha, 0.0f, Time.deltaTime * 10);
            }

            Avatar.UpdateColors(OutlineColor.Alpha(flashingAlpha));
        }

        #endregion

        #region Routines

        IEnumerator ActivateImmunityAsync(float time)
        {
            currentImmunityTime = time;
            while (currentImmunityTime > 0)
            {
                // The countdown uses frame time. Later calls to ActivateImmunity or
                // SetImmunityTime change the same field, so they lengthen or shorten this loop.
                currentImmunityTime -= Time.deltaTime;
                yield return null;
            }
            // An overshoot below zero is reset to exactly 0.
            currentImmunityTime = 0.0f;
        }

        IEnumerator ForceRoutine(Vector2 force)
        {
            // The whole force is added to the constant force and also applied once as an impulse.
            // Each fixed step then removes a growing share, and the last line removes whatever is
            // left.
            constantForce.force += force;

            Vector2 forceDir = force.normalized;

            float magnitude = force.magnitude;
            float decelIncrement = 0.0f;

            // Example at drag 20 with magnitude 30: forceTime is 30 / 20 * 0.02 = 0.03 s.
            float forceTime = (magnitude / Mathf.Clamp(rigidbody2D.drag, 0, float.PositiveInfinity)) * forceTimeConstant;

            //initial push, but deceleration was necessary in previous implementation because of the physics jitter
            Rigidbody2D.AddForce(force, ForceMode2D.Impulse);

            var waitFor = new WaitForFixedUpdate();
            float t = 0;
            float currentAmount = 0;

            while ((t < forceTime) &&
                  constantForce != null &&
                  currentAmount < magnitude - decelIncrement * Time.fixedDeltaTime &&
                  !forceStationary)
            {
                t += Time.fixedDeltaTime;
                // decelIncrement closes 10% of its gap to the magnitude each step. Example with
                // magnitude 30: step one gives 3, step two 5.7. With fixedDeltaTime at 0.02, that
                // removes 0.06 and then 0.114.
                decelIncrement += (magnitude - decelIncrement) * 0.1f;

                float delta = decelIncrement * Time.fixedDeltaTime;

                currentAmount += delta;

                constantForce.force -= (forceDir * delta);

                yield return waitFor;
            }

            // The remainder is removed here, so each routine's net change to constantForce is zero
            // and overlapping knockbacks each undo only their own part.
            constantForce.force -= (force - forceDir * currentAmount);
        }

        protected IEnumerator PlatformCheck()
        {
            var waitFor = new WaitForFixedUpdate();

            // Leaving a play area counts only after the entity has been off it for 0.2 s, which is
            // about 10 fixed steps at a 0.02 step.
            float gracePeriod = 0.2f;

            while (true)
            {
                // Once the entity is marked out, each fixed step looks for a play area again, and
                // ReturnToPlayArea is raised on the first hit.
                if (outOfPlayArea)
                {
                    //check if we are back on if there is ground under us
                    if (CheckPlayArea())
                    {
                        outOfPlayArea = false;

                        if (ReturnToPlayArea != null)
                            ReturnToPlayArea.Invoke();

                        yield return waitFor;
                    }
                    else
                    {
                        yield return waitFor;
                    }
                    continue;
                }
                else
                {
                    //check if we are off the map for the whole grace period
                    if (!CheckPlayArea())
                    {
                        yield return waitFor;

                        float t = 0;
                        while (t < gracePeriod)
                        {
                            t += Time.fixedDeltaTime;

                            // Touching a play area at any point during the grace period cancels
                            // the exit.
                            if (CheckPlayArea())
                                break;

                            yield return waitFor;
                        }

                        if (t >= gracePeriod && !CheckPlayArea()) //we have been off the map for the whole grace period
                        {
                            outOfPlayArea = true;

                            // The event carries the last play area the entity was on, not the one
                            // at the current position.
                            if (LeftPlayArea != null)
                                LeftPlayArea.Invoke(lastPlayArea);
                        }
                    }
                }

                yield return waitFor;
            }
        }

        #endregion

        #region Reusable

        protected Collider2D CheckPlayArea()
        {
            var p = Physics2D.OverlapPoint(transform.position.ToVector2(), playAreaMask);

            if (BlackListedPlayAreas.Count > 0)
            {
                // When the overlap is blacklisted, playArea becomes null; otherwise lastPlayArea
                // is updated from the new value.
                if (BlackListedPlayAreas.Contains(p))
                {
                    playArea = null;
                }
                else
                {
                    playArea = p;
                }

                if (playArea)
                    lastPlayArea = playArea;

                return playArea;
            }

            // Without a blacklist, lastPlayArea is taken from the previous playArea before it is
            // overwritten.
            if (playArea)
                lastPlayArea = playArea;

            playArea = p;

            return p;
        }

        protected Collider2D GroundCheck()
        {
            // Only platforms under the feet point count, and FixedUpdate stores the result in
            // ground.
            return Physics2D.OverlapPoint(Feet.position.ToVector2(), platformMask);
        }

        public virtual void Die(GameObject killSource, bool showDeathEffect = true)
        {
            ISpell spell = killSource != null ? killSource.GetComponent<ISpell>() : null;

            if (killSource != null && spell != null)
            {
                ArcaneShot arcaneShot = spell as ArcaneShot;

                // Kills by an ArcaneShot in Out mode skip both the kill pause and the ball
                // aberration.
                if (arcaneShot == null || arcaneShot.Mode != ArcaneShot.DamageMode.Out)
                {
                    if (!DisableKillPause)
                    {
                        // The death pause freezes the Game and Intense clocks for 0.5 s, except in
                        // trial mode for the computer player.
                        if (Level.Instance == null || !Level.Instance.IsInTrialMode || Player != ArcadeDirector.ComputerPlayer)
                            SpellDirector.Instance.QueueCinematicEvent(
                                new CinematicEvent()
                                {
                                    EventType = CinematicEventType.Death,
                                    Duration = 0.5f,
                                    ClockIDsToPause = new int[] { TimeClock.Game, TimeClock.Intense }
                                }
                            );
                    }

                    Ball ball = spell as Ball;

                    // A kill by a ball at or above the drama speed threshold also increases camera
                    // aberration and intensity.
                    if (ball != null && ball.NormalizedSpeed >= DramaDirector.Instance.BallSpeedThreshold)
                        CameraController.AddToAberrationAndIntensity(3, 1.5f);
                }
            }

            if (showDeathEffect)
            {
                // The death effect points in a random direction unless the killer has a
                // Rigidbody2D, in which case it follows the killer's velocity.
                Vector2 direction = UnityEngine.Random.insideUnitCircle.normalized;

                if (killSource != null)
                {
                    Rigidbody2D killerRigidbody = killSource.GetComponent<Rigidbody2D>();

                    if (killerRigidbody != null)
                        direction = killerRigidbody.velocity.normalized;
                }

                GameObject deathEffectGO =
                Scene.InstantiateInScene(Game.GlobalResources.DefaultDeathPrefab, transform.position, direction.ToZQuaternion()) as GameObject;

                DeathEffect deathEffect = deathEffectGO.GetComponent<DeathEffect>();

                if (deathEffect != null)
                {
                    deathEffect.Setup(SpellOwner.Color);
                }
            }

            // Death runs in this order: BeforeDespawned, BeforeDeath, Died, OnDeath, Avatar.Die,
            // the static GameEntityDied, then Destroy.
            if (BeforeDespawned != null)
                BeforeDespawned.Invoke(this);

            if (BeforeDeath != null)
                BeforeDeath.Invoke(this, killSource);

            if (Died != null)
                Died.Invoke(this, killSource);

            OnDeath(killSource);

            Avatar.Die(this, killSource);

            GameEntityDied(this, killSource);

            Destroy(gameObject);
        }

        protected virtual void OnDeath(GameObject killSource)
        {
            // Overrides that do not call this base method keep the inventory from dropping its
            // items.
            Inventory.DropAllItems();
        }

        public virtual void OnHexed()
        {
            AbilitiesDisabled = true;
            if (Hexed != null) Hexed(this);
        }

        public virtual void OnUnhexed()
        {
            AbilitiesDisabled = false;
        }

        public virtual void OnFrozen()
        {
            Frozen = true;
        }

        public virtual void OnUnfrozen()
        {
            Frozen = false;
        }

        public virtual void OnTransformed()
        {

        }

        public virtual void TeleportOut(bool destroyInstantly = false)
        {
            if (BeforeDespawned != null)
                BeforeDespawned(this);

            // An inactive object cannot run the teleport coroutine, so it is destroyed at once,
            // the same as when destroyInstantly is set.
            if (gameObject != null && gameObject.activeInHierarchy && !destroyInstantly)
                StartCoroutine(TeleportOutAsync());
            else
                Destroy(gameObject);
        }

        IEnumerator TeleportOutAsync()
        {
            float teleportDuration = 0.3f;

            // Turning off the hitbox, inventory and abilities makes the entity inert while it
            // waits to leave.
            circleCollider2D.enabled = false;
            Inventory.Disabled = true;
            AbilitiesDisabled = true;

            // A random wait of up to 0.3 s comes before the effect appears.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, 0.3f));

            GameObject effect = Game.GlobalResources.TeleportEffect.Spawn(EffectsContainer);
            effect.GetComponent<SpriteRenderer>().color = DefaultColor;

            yield return new WaitForSeconds(teleportDuration);

            // The effect is detached so that it outlives the entity and is not recycled with
            // EffectsContainer in OnDestroy.
            effect.transform.SetParent(null);

            Destroy(gameObject);
        }

        protected void RecycleEffects()
        {
            foreach (var child in EffectsContainer.GetAllChildren())
            {
                // Every child still in EffectsContainer when the entity is destroyed is recycled
                // through the pool.
                child.Recycle();
            }
        }

        protected virtual void OnDestroy()
        {
            RecycleEffects();
        }

        #endregion

        #region Spell Slinging

        public Spell InstantiateSpell(Spell spellPrefab, Vector2 offset)
        {
            // The spell spawns at ShootPosition plus the offset and aims along lastMoveDirection,
            // not LookDirection.
            var instance = Scene.InstantiateInScene<Spell>(spellPrefab, ShootPosition.position + offset.ToVector3());
            instance.Owner = SpellOwner;
            instance.Direction = lastMoveDirection;
            instance.Caster = this;
            return instance;
        }

        public Spell InstantiateSpell(Spell spellPrefab)
        {
            return InstantiateSpell(spellPrefab, Vector2.zero);
        }

        public void BecomeAMinionOf(GameEntity otherEntity)
        {
            // Copying the other entity's SpellTag makes TakeDamage ignore spells from that side.
            SpellOwner.Player = otherEntity.Player;
            DefaultColor = otherEntity.DefaultColor;
            OutlineColor = otherEntity.OutlineColor;
            Avatar.UpdateColors(OutlineColor.Alpha(flashingAlpha));
            SpellOwner.SetTag(otherEntity.SpellOwner.SpellTag);
        }

        public void BecomeAMinionOfPlayer(SpellOwner spellOwner)
        {
            SpellOwner.Player = spellOwner.Player;
            DefaultColor = spellOwner.Color;
            OutlineColor = spellOwner.OutlineColor;
            Avatar.UpdateColors(OutlineColor.Alpha(flashingAlpha));
            SpellOwner.SetTag(spellOwner.SpellTag);
        }

        public void GivePowerup(string powerupName, bool disablePickupEffect)
        {
            // The item is looked up by name in Items and placed at the feet before it is added to
            // the inventory.
            PowerupItem item = Scene.InstantiateInScene<PowerupItem>(Game.GlobalResources.Items[powerupName].Prefab);
            item.transform.position = Feet.position;
            Inventory.AddPowerupToInventory(item, disablePickupEffect);
        }
        #endregion

        /// <summary>
        /// These explicit implementations let the interfaces reach the component's gameObject and
        /// transform.
        /// </summary>
        GameObject IDamagable.gameObject
        {
            get { return gameObject; }
        }

        Transform ISpeedBuffable.transform
        {
            get { return transform; }
        }
    }
}
