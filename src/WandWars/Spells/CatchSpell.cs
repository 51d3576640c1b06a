/*
 * Catches balls that touch its two circle colliders during a cast, holds each one for a
 * speed-dependent delay, then fires it along Direction with a speed boost. It also destroys arcane
 * shots and knocks back smackable objects. Cast starts the CastAsync coroutine, which moves State
 * from Ready to Casting, Holding, Recovering and back to Ready, and enables the colliders only
 * during the casting window. OnTriggerEnter2D sends balls to HandleCatch, which adds them to
 * heldBalls and schedules Launch; ReleaseAllBalls fires every held ball at once when an early
 * release is requested. Owner must be set before casting, because the colors, the full-charge
 * effect and the collision ignores come from it.
 */
using Staple;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
    public class CatchSpell : MonoBehaviour, ISpell
    {
        /// <summary>
        /// Balls caught faster than this speed, as recorded in BallInfo.VelocityMagnitude, spawn
        /// the ripple effect.
        /// </summary>
        public static float RippleThreshold = 35f;
        public static BallSpeed BallSpeed = BallSpeed.Fast;

        /// <summary>
        /// A catch's launch delay starts at MinLaunchDelay and adds 2.65 times the HoldTimeCurve
        /// value, so a curve value of 1 gives 0.35 + 2.65 = 3, matching MaxLaunchDelay.
        /// </summary>
        public const float MinLaunchDelay = 0.35f;
        public const float MaxLaunchDelay = 3f;

        private SpellOwner _owner;

        public AnimationCurve HoldTimeCurve;

        public SimpleAnimation Animation;
        public SpriteRenderer SpriteRenderer;
        public Transform DeflectionEffect;
        public Transform RippleEffect;

        public ParticleSystem CatchParticles;
        public AnimationCurve ShockwaveForceCurve;

        public CurvedFloatRange ScreenShakeAmount;
        public CurvedFloatRange ScreenShakeDuration;

        public ShieldGrowthEffect ShieldGrowthEffect;
        public float AccelerationBonus;

        public bool Unstoppaball;
        public bool Unstoppaball2;

        [Header("Smack")]
        public float SmackForce = 20f;
        public GameObject SmackEffectPrefab;

        /// <summary>
        /// Balls currently held. Launch removes them one at a time and ReleaseAllBalls clears them
        /// all.
        /// </summary>
        private List<BallInfo> heldBalls = new List<BallInfo>();
        /// <summary>
        /// Filled in Awake. HandleCatch indexes the first two, so the object needs at least two
        /// CircleCollider2D components.
        /// </summary>
        private CircleCollider2D[] circleColliders;
        /// <summary>
        /// Set by EarlyRelease, read every frame by CastAsync and reset at the start of each cast.
        /// </summary>
        private bool earlyRelease;
        /// <summary>
        /// Created for each owner in the Owner setter, shown when a held ball reaches the drama
        /// speed threshold, and hidden on release.
        /// </summary>
        private ShieldGrowthEffect fullChargeEffect;
        /// <summary>
        /// Time of the last arcane shot destroyed for a human player, used to detect two kills
        /// within 0.2 s.
        /// </summary>
        private float lastArcaneShotKillTime;

        public event Action<BallInfo> CaughtBall;

        public event Action<BallInfo> Launched;

        public event Action StartedRecovery;

        public event Action<ISmackable> SmackedObject;

        /// <summary>
        /// One CastAsync run cycles Ready, Casting, Holding, Recovering and back to Ready;
        /// ReleaseAllAndResetState jumps straight to Ready.
        /// </summary>
        public enum CatchSpellState
        {
            Ready,
            Casting,
            Holding,
            Recovering
        }

        public CatchSpellState State { get; private set; }

        public SpellOwner Owner
        {
            get
            {
                return _owner;
            }
            // Assigning an owner tints the spell and creates a new full-charge effect under the
            // owner's entity. It also stops the catch colliders from colliding with the
            // inventory's item pickup trigger, which relies on Awake having already filled
            // circleColliders.
            set
            {
                _owner = value;
                if (_owner != null)
                {
                    SpriteRenderer.color = _owner.Entity.OutlineColor;
                    fullChargeEffect = _owner.Entity.InstantiateAndParent<ShieldGrowthEffect>(ShieldGrowthEffect, Vector3.zero);
                    fullChargeEffect.SpriteRenderer.color = _owner.Entity.DefaultColor;
                    EntityInventory inventory = _owner.Entity.Inventory;
                    if (inventory != null)
                    {
                        foreach (CircleCollider2D circleCollider2D in circleColliders)
                        {
                            Physics2D.IgnoreCollision(circleCollider2D, inventory.ItemPickupTrigger.GetComponent<Collider2D>());
                        }
                    }
                }
            }
        }

        public Color SpellColor
        {
            get
            {
                return _owner.Color;
            }
        }

        public Vector2 Direction { get; set; }

        public Vector2 CastDirection
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds Time.timeSinceLevelLoad at cast start and also identifies the cast: it is copied
        /// onto caught balls so a ball is caught at most once per cast.
        /// </summary>
        public float LastCastTimeStamp
        {
            get;
            private set;
        }

        public static float MinLaunchSpeed
        {
            get
            {
                return Ball.MinimumSpeed;
            }
        }

        public Vector3 CatchPosition
        {
            get;
            private set;
        }

        /// <summary>
        /// True while at least one ball is held; CastAsync stays in Holding until this turns false.
        /// </summary>
        public bool Holding
        {
            get
            {
                return heldBalls.Count > 0;
            }
        }

        public List<BallInfo> HeldBalls
        {
            get
            {
                return heldBalls;
            }
        }

        /// <summary>
        /// Counts balls caught over this spell's lifetime and is never reset here.
        /// </summary>
        public int CatchCount { get; private set; }

        private void Awake()
        {
            // Colliders start disabled, so nothing is caught until CastAsync enables them.
            circleColliders = GetComponents<CircleCollider2D>();
            Array.ForEach(circleColliders, delegate (CircleCollider2D c)
            {
                c.enabled = false;
            });
        }

        private void OnEnable()
        {
            // Re-enabling the object makes the spell castable again.
            State = CatchSpellState.Ready;
            if (fullChargeEffect != null)
            {
                fullChargeEffect.Hide();
            }
        }

        /// <summary>
        /// Returns false and does nothing unless State is Ready, so a second cast can't overlap a
        /// running one.
        /// </summary>
        public bool Cast(Vector2 castDirection, float duration, float recovery)
        {
            if (State != CatchSpellState.Ready)
            {
                return false;
            }
            StartCoroutine(CastAsync(castDirection, duration, recovery));
            return true;
        }

        private IEnumerator CastAsync(Vector2 castDirection, float duration, float recovery)
        {
            // Snaps back to the parent's origin before each cast.
            transform.localPosition = Vector3.zero;
            LastCastTimeStamp = Time.timeSinceLevelLoad;
            CastDirection = castDirection;
            earlyRelease = false;
            Animation.Stop();
            Animation.Play();
            State = CatchSpellState.Casting;
            for (int i = 0; i < circleColliders.Length; i++)
            {
                circleColliders[i].enabled = true;
            }
            // The colliders stay on for the whole duration even after an early release, so balls
            // that arrive later in the window are still caught.
            while (duration > 0f)
            {
                duration -= Time.deltaTime;
                // Once earlyRelease is set this branch runs on every remaining frame, but the
                // first ReleaseAllBalls empties the list, so the cinematic pause is queued at most
                // once per fast ball.
                if (earlyRelease)
                {
                    for (int i = 0; i < heldBalls.Count; i++)
                        if (heldBalls[i].Ball.Speed > 120)
                        {
                            SpellDirector.Instance.QueueCinematicEvent(new CinematicEvent { Duration = 0.2f, ClockIDsToPause = new int[] { TimeClock.Game, TimeClock.Intense }, EventType = CinematicEventType.Death });
                        }
                    ReleaseAllBalls();
                }
                yield return null;
            }
            for (int i = 0; i < circleColliders.Length; i++)
            {
                circleColliders[i].enabled = false;
            }
            // The full-charge effect appears only if the owner has an inventory and no shield yet,
            // the same condition under which Launch grants a shield. Its timing follows the launch
            // delay of the first ball at threshold speed.
            if (Holding && Owner.Entity.Inventory != null && !Owner.Entity.Inventory.PowerupStatus.Contains(PowerupStatus.Shield))
            {
                for (int i = 0; i < heldBalls.Count; i++)
                {
                    BallInfo ballInfo = heldBalls[i];
                    if (ballInfo.Ball.NormalizedSpeed >= DramaDirector.Instance.BallSpeedThreshold)
                    {
                        if (fullChargeEffect != null)
                        {
                            fullChargeEffect.Show(heldBalls[i].LaunchDelay);
                        }
                        break;
                    }

                }
            }
            // Holding lasts until Launch has removed every ball or an early release arrives.
            while (Holding && !earlyRelease)
            {
                State = CatchSpellState.Holding;
                yield return null;
            }
            if (earlyRelease)
            {
                ReleaseAllBalls();
            }
            State = CatchSpellState.Recovering;
            fullChargeEffect.Hide();
            if (StartedRecovery != null)
            {
                StartedRecovery();
            }
            // After recovery the spell is castable again; ReleaseAllAndResetState stops the
            // coroutine and skips this wait.
            yield return new WaitForSeconds(recovery);
            State = CatchSpellState.Ready;
        }

        public void EarlyRelease()
        {
            if (State == CatchSpellState.Casting || State == CatchSpellState.Holding)
            {
                earlyRelease = true;
            }
        }

        /// <summary>
        /// Fires every held ball immediately, with a speed bonus scaled by how much of its launch
        /// delay has passed. Balls without a Rigidbody2D are skipped but still cleared from the
        /// list.
        /// </summary>
        public void ReleaseAllBalls()
        {
            for (int i = 0; i < HeldBalls.Count; i++)
            {
                BallInfo ballInfo = HeldBalls[i];
                if (ballInfo.Rigidbody2D != null)
                {
                    // The bonus is truncated to whole steps. Releasing 1.5 s into a 3 s delay
                    // gives 0.5 * 3 = 1.5, truncated to 1; with AccelerationBonus 0.5 that becomes
                    // 1.5 and adds 1 to NormalizedSpeed. Holding for the full delay gives 3.
                    float speedBonus = (int)(ballInfo.LaunchDelayPercent * 3);
                    speedBonus += speedBonus * AccelerationBonus;
                    ballInfo.Ball.NormalizedSpeed += (int)speedBonus;
                    ballInfo.Ball.SetDirection(Direction);
                    ballInfo.Ball.UnlockOwner();
                    ballInfo.Ball.CurrentCatchSpell = null;
                    ballInfo.Ball.SetState(Ball.BallState.Normal);
                    ballInfo.Ball.Unstoppaball = Unstoppaball;
                    ballInfo.Ball.Unstoppaball2 = Unstoppaball2;
                    CameraController.Camera.Shake(GetShakeAmount(ballInfo) * 1.9f, 0.1f, Direction, false, 15f);
                    CreateDeflectionEffect(ballInfo, Direction);
                    if (Launched != null)
                    {
                        Launched(ballInfo);
                    }
                }
            }
            if (fullChargeEffect != null)
            {
                fullChargeEffect.Hide();
            }
            // Clearing the list makes Holding false, and the pending Launch calls then skip these
            // balls because Launch checks membership first.
            HeldBalls.Clear();
        }

        /// <summary>
        /// Stops CastAsync mid-cycle, so no recovery wait or StartedRecovery event follows. The
        /// colliders are disabled here because the stopped coroutine no longer does it.
        /// </summary>
        public void ReleaseAllAndResetState()
        {
            ReleaseAllBalls();
            StopAllCoroutines();
            for (int i = 0; i < circleColliders.Length; i++)
            {
                circleColliders[i].enabled = false;
            }
            State = CatchSpellState.Ready;
        }

        /// <summary>
        /// Drops a ball without launching it, leaving its speed and direction unchanged.
        /// </summary>
        public void ReleaseBall(Ball ball)
        {
            HeldBalls.RemoveAll((BallInfo x) => x.Ball == ball);
            ball.CurrentCatchSpell = null;
            ball.UnlockOwner();
        }

        /// <summary>
        /// Runs when a ball's launch delay elapses. It acts only if the ball is still held and has
        /// a Rigidbody2D, so balls already fired by ReleaseAllBalls or removed by ReleaseBall are
        /// ignored.
        /// </summary>
        private void Launch(BallInfo ballInfo)
        {
            if (ballInfo.Rigidbody2D != null && HeldBalls.Contains(ballInfo))
            {
                // Measured before the boost, so only a ball that was caught already at threshold
                // speed earns the shield.
                bool wasFullyCharged = ballInfo.Ball.NormalizedSpeed >= DramaDirector.Instance.BallSpeedThreshold;
                // Returning another owner's ball gets the bigger boost. With AccelerationBonus 0.5
                // it adds 10 + 5 = 15, versus 6 + 3 = 9 for a ball this owner sent last.
                if (ballInfo.Ball.PreviousOwner != Owner)
                {
                    ballInfo.Ball.NormalizedSpeed += 10 + Mathf.RoundToInt(AccelerationBonus * 10f);
                }
                else
                {
                    ballInfo.Ball.NormalizedSpeed += 6 + Mathf.RoundToInt(AccelerationBonus * 6f);
                }
                ballInfo.Ball.IncreaseSize(0.2f);
                ballInfo.Ball.SetDirection(Direction);
                ballInfo.Ball.UnlockOwner();
                ballInfo.Ball.CurrentCatchSpell = null;
                ballInfo.Ball.SetState(Ball.BallState.Normal);
                ballInfo.Ball.Unstoppaball = Unstoppaball;
                ballInfo.Ball.Unstoppaball2 = Unstoppaball2;
                CameraController.Camera.Shake(GetShakeAmount(ballInfo) * 1.9f, 0.1f, Direction, false, 15f);
                CreateDeflectionEffect(ballInfo, Direction);
                if (wasFullyCharged && Owner.Entity.Inventory != null && !Owner.Entity.Inventory.PowerupStatus.Contains(PowerupStatus.Shield))
                {
                    PowerupItem shield = Instantiate(Game.GlobalResources.Items["shield"].Prefab);
                    shield.transform.position = transform.position;
                    Owner.Entity.Inventory.AddPowerupToInventory(shield, true);
                    if (fullChargeEffect != null)
                    {
                        fullChargeEffect.PlaySuccessSound();
                        fullChargeEffect.Disable();
                    }
                }
                if (Launched != null)
                {
                    Launched(ballInfo);
                }
            }
            heldBalls.Remove(ballInfo);
        }

        /// <summary>
        /// Handles three kinds of contact: balls on the Spells layer are caught, other Spells-layer
        /// objects are tried as arcane shots, and anything else is checked for ISmackable.
        /// </summary>
        void OnTriggerEnter2D(Collider2D col)
        {
            if (col.gameObject.layer == UnitySettings.Layers.Spells)
            {
                Ball ball = col.gameObject.GetComponent<Ball>();
                if (ball != null)
                {
                    HandleCatch(new BallInfo(ball));
                    return;
                }

                var arcaneShot = col.GetComponent<ArcaneShot>();
               
                // TakeDamage(0, ...) is called for its result, and the kill counts toward the
                // achievement only when the owner is a human player.
                if (arcaneShot != null&& arcaneShot.TakeDamage(0,gameObject)&& Owner.Player!=null &&!Owner.Player.IsBot)
                {
                   
                    // Two arcane shots destroyed within 0.2 s of each other complete the
                    // achievement.
                    if (Time.time - lastArcaneShotKillTime <= .2f)
                    { 
                        AchievementManager.Instance.CompleteAchievement(AchievementID.FIRECRACKERS, false);
                    }
                    lastArcaneShotKillTime = Time.time;
                   
                }

                return;
            }
            // The smackable may sit on the collider itself or on the object that owns its attached
            // rigidbody.
            ISmackable smackable = col.GetComponent<ISmackable>();
            if (smackable == null && col.attachedRigidbody)
            {
                smackable = col.attachedRigidbody.GetComponent<ISmackable>();
            }
            if (smackable != null)
            {
                Vector2 direction = smackable.gameObject.transform.GetDirection2D(transform);

                // Reverses the direction from GetDirection2D. If that points against CastDirection
                // (a negative dot product), CastDirection is used instead, so the push never has a
                // component opposite the cast.
                Vector2 smackDirection = new Vector2(-direction.x, -direction.y);

                if (Vector2.Dot(smackDirection, CastDirection) < 0)
                {
                    smackDirection = CastDirection;
                }
                bool smacked = smackable.ReceiveSmack(SmackForce * smackDirection, Owner.Entity.gameObject);
                // SmackedObject fires only when the smack succeeds and a smack effect prefab is
                // set.
                if (smacked && SmackEffectPrefab != null)
                {
                    GameObject smackEffect = SmackEffectPrefab.Spawn(smackable.gameObject.transform.position, Quaternion.identity);
                    SpriteRenderer spriteRenderer = smackEffect.GetComponent<SpriteRenderer>();
                    spriteRenderer.color = Owner.Color;
                    if (SmackedObject != null)
                    {
                        SmackedObject(smackable);
                    }
                }
            }
        }

        /// <summary>
        /// Catches a ball only if it actually overlaps one of the two catch circles and was neither
        /// caught by this cast already nor owner-locked; trigger contact alone is not enough.
        /// </summary>
        private void HandleCatch(BallInfo ballInfo)
        {
            Ball ball = ballInfo.Ball;
            if (ball != null)
            {
                // Each circle's centre is taken as the spell position plus its offset.x along
                // CastDirection.
                float distanceToFirst = Vector2.Distance(ball.transform.position, transform.position + circleColliders[0].offset.x * CastDirection.ToVector3());
                float distanceToSecond = Vector2.Distance(ball.transform.position, transform.position + circleColliders[1].offset.x * CastDirection.ToVector3());
                // A ball is rejected only when it lies outside both circles. For example, a ball
                // of radius 0.2 that is 1.0 from the centre of a 0.5-radius circle is out of that
                // circle's reach, since 1.0 > 0.7.
                if (distanceToFirst > ball.Radius + circleColliders[0].radius && distanceToSecond > ball.Radius + circleColliders[1].radius)
                {
                    return;
                }
                if (ball.LastCatchTimeStamp != LastCastTimeStamp && !ball.OwnerLock)
                {
                    heldBalls.Add(ballInfo);
                    CatchCount++;
                    // Freezes the ball at the position recorded when BallInfo was built. Its owner
                    // is then locked for the launch delay, and the lock makes other catch spells
                    // skip it.
                    ballInfo.Rigidbody2D.position = ballInfo.RigidbodyCatchPosition;
                    ballInfo.Rigidbody2D.velocity = Vector2.zero;
                    // Speed / MaxSpeed maps the ball's speed to the curve's input; the result is
                    // scaled by 2.65 and added to the 0.35 s minimum.
                    ballInfo.LaunchDelay = (MinLaunchDelay + HoldTimeCurve.Evaluate(ballInfo.Ball.Speed / Ball.MaxSpeed) * 2.65f) ;
                    ball.Owner = Owner;
                    ball.LockOwner(this, ballInfo.LaunchDelay);
                    ball.LastCatchTimeStamp = LastCastTimeStamp;
                    ballInfo.CatchTimeStamp = Time.timeSinceLevelLoad;
                    // Launch is scheduled rather than polled; if the ball is released earlier,
                    // Launch finds it no longer held and does nothing.
                    this.ExecuteAfter(ballInfo.LaunchDelay, delegate
                    {
                        Launch(ballInfo);
                    });
                    if (CaughtBall != null)
                    {
                        CaughtBall(ballInfo);
                    }
                    CreateParticleEffect(ballInfo, ballInfo.LaunchDelay);
                    CreateMadRipple(ballInfo);
                    // Shake strength and length both rise with the ball's speed percent.
                    CameraController.Camera.Shake(GetShakeAmount(ballInfo), ScreenShakeDuration.Evaluate(ball.SpeedPercent), Vector2.zero, false, 50f);
                    CameraController.AddToAberrationAndIntensity(ball.Speed * 0.2f, ball.Speed * 0.02f);
                }
            }
        }

        /// <summary>
        /// Particles emit for the launch delay. Then emission stops, and the system is recycled
        /// after one more startLifetime so particles already in flight can finish.
        /// </summary>
        private void CreateParticleEffect(BallInfo ballInfo, float time)
        {
            ParticleSystem particleSystem = CatchParticles.Spawn(ballInfo.CatchPosition, Quaternion.identity);
            particleSystem.startColor = Owner.Color;
            Transform child = particleSystem.transform.GetChild(0);
            // Turns the child system to face the ball's incoming velocity.
            child.rotation = ballInfo.PreCatchVelocity.ToZQuaternion();
            child.GetComponent<ParticleSystem>().startColor = Owner.Color;
            particleSystem.transform.localScale = 0.15f * ballInfo.Ball.Size * Vector3.one;
            RoutineSequence<ParticleSystem> routineSequence = new RoutineSequence<ParticleSystem>(particleSystem);
            routineSequence.AddWait(time);
            routineSequence.Add(delegate (ParticleSystem p)
            {
                Utils.EnableEmission(p, false);
            });
            routineSequence.AddWait(particleSystem.startLifetime);
            routineSequence.Add((ParticleSystem p) => p.gameObject.Recycle());
            routineSequence.Start();
        }

        private void CreateDeflectionEffect(BallInfo ballInfo, Vector2 direction)
        {
            Vector3 localPosition = ballInfo.CatchPosition;
            Transform deflectionEffect = DeflectionEffect.Spawn(localPosition, direction.ToZQuaternion());
            // The final rotation is random; it replaces the direction-based rotation given to
            // Spawn.
            deflectionEffect.rotation = UnityEngine.Random.insideUnitCircle.normalized.ToZQuaternion();
            SpriteRenderer spriteRenderer = deflectionEffect.gameObject.GetComponent<SpriteRenderer>();
            spriteRenderer.color = Owner.Color;
        }

        private void CreateMadRipple(BallInfo ballInfo)
        {
            if (ballInfo.VelocityMagnitude > RippleThreshold)
            {
                RippleEffect.Spawn(ballInfo.CatchPosition, Quaternion.identity);
            }
        }

        private float GetShakeAmount(BallInfo ballInfo)
        {
            return ScreenShakeAmount.Evaluate(ballInfo.Ball.SpeedPercent);
        }

        /// <summary>
        /// Snapshot of a ball taken when it enters the trigger, plus timing fields set in
        /// HandleCatch. CatchPosition and PreCatchVelocity are values from before the freeze and
        /// are used by the effects.
        /// </summary>
        public class BallInfo
        {
            public Rigidbody2D Rigidbody2D;
            public Ball Ball;
            public Vector2 PreCatchVelocity;
            public float VelocityMagnitude;
            public Vector3 CatchPosition;
            public Vector2 RigidbodyCatchPosition;
            public float Radius;
            public float LaunchDelay;
            public float CatchTimeStamp;

            /// <summary>
            /// Fraction of the launch delay already held: 1 s into a 2 s delay gives 0.5. It goes
            /// past 1 if the ball is held beyond its delay.
            /// </summary>
            public float LaunchDelayPercent
            {
                get
                {
                    return TimeSinceCatch / LaunchDelay;
                }
            }

            public float TimeSinceCatch
            {
                get
                {
                    return Time.timeSinceLevelLoad - CatchTimeStamp;
                }
            }

            public float LaunchTime
            {
                get
                {
                    return CatchTimeStamp + LaunchDelay;
                }
            }

            public BallInfo(Ball ball)
            {
                Rigidbody2D = ball.Rigidbody2D;
                Ball = ball;
                PreCatchVelocity = Rigidbody2D.velocity;
                VelocityMagnitude = Ball.Speed;
                CatchPosition = Ball.transform.position;
                RigidbodyCatchPosition = Rigidbody2D.position;
                Radius = Ball.Radius;
            }
        }
    }
}
