/*
 * Runs a computer-controlled player as a set of coroutines that all act through the same
 * PlayerController. Sensor loops (BallCheck, PowerupCheck, ChestCheck, FindEntityTarget,
 * DefensePointSearch) keep refreshing shared fields: closestBall, spottedItem, spottedChest,
 * targetEntity and defensePoint. Action loops read those fields to move, catch, smack eggs, hex,
 * deflect and cast ultimates. The State field is the handoff between the action loops: the catch,
 * egg, hex and deflect loops start only when it is Idle, set their own state while they wait or
 * hold, and reset it to Idle afterwards. MoveAround writes the node danger values each frame that
 * the other loops read, and Run has to finish its setup before it starts any loop.
 */
namespace WandWars {
    using System.Collections;
    using System.Linq;
    using Staple;
    using UnityEngine;

    public class CharacterAI : MonoBehaviour {
        /// <summary>
        /// Range under which BallCatching and EggSmacking start a catch cast. Both loops test it
        /// before the reaction delay and again after it, so a target that moves out of range while
        /// the AI reacts normally cancels the cast.
        /// </summary>
        private const float estimatedDashDistance = 4f;

        /// <summary>
        /// Blend factor for most tuning ranges. Some ranges are read at Difficulty and others at 1
        /// - Difficulty, so raising it moves each value toward opposite ends of different ranges.
        /// It is also used directly as a probability (avoidDangerWhenHolding), as a multiplier on
        /// BallInstantDeflectChance, and as the Lerp weight toward a target's predicted position.
        /// </summary>
        public float Difficulty = 0.5f;
        /// <summary>
        /// Read only once inside Run: it gates both BallCatching and ArcaneShotDeflecting, so
        /// changing it later does not start or stop loops that are already running.
        /// </summary>
        public bool EnableCatching = true;
        /// <summary>
        /// Read only once inside Run to decide whether CastingArcaneShot is started at all.
        /// </summary>
        public bool EnableHexing = true;
        
        [HeaderAttribute("Abilities")]
        //Time range according to difficulty, the higher the value the faster the reaction time
        public FloatRange Reaction = new FloatRange(0, 0.28f);
        //Time range according to difficulty, the higher the value the more the reaction time varies
        public FloatRange ReactionVariance = new FloatRange(-0.02f, 0.05f);
        //Chance to have perfect reaction time (depends on difficulty)
        public float PerfectReactionChance = 0.05f;

        //Angle range according to difficulty, the higher the value the less accurate the shot is
        public FloatRange AccuracyErrorAngle = new FloatRange(0, 40f);

        //Time range to recatch own ball when holding and releasing own ball
        public FloatRange RecatchOwnBallTime = new FloatRange(0.3f, 4f);

        //Range at which the AI will catch balls when not carrying own ball
        public float BallSensorRadius = 10f;

        //Interval at which the AI will check for balls (lower the interval = less performance)
        public float BallCheckInterval = 0.04f;

        //Chance to deflect a ball instantly without giving them a chance to counter with a hex
        public float BallInstantDeflectChance = 0.1f;

        //Chance to cast anyway when the target moved out of range during the reaction delay
        public FloatRange ChanceToIgnoreSecondBallDistanceCheck = new FloatRange(0, 0.7f);

        //Time to hold ultimate and release (useful to make AI hold ultimate for a while and get behind before releasing)
        public FloatRange UltimateCastDelay = new FloatRange(0.1f, 5);

        //Time range between arcane shot casts
        public FloatRange ArcaneShotFrequency = new FloatRange(4.5f, 6);
        /// <summary>
        /// Added to every wait between arcane shots, and also to the optional pause duration, so
        /// one random pick can lengthen or shorten a wait by up to its range bounds.
        /// </summary>
        public FloatRange ArcaneShotFrequencyVariance = new FloatRange(-1f, 1f);

        //Chance to delay casting arcane shot
        public FloatRange ArcaneShotPauseChance = new FloatRange(0, 0);
        //Duration of the pause delay
        public FloatRange ArcaneShotPauseDuration = new FloatRange(0, 0);

        //Hold time that the AI will hold arcane shot before releasing(range selected by difficulty)
        public FloatRange ArcaneShotHoldTimeFudge = new FloatRange(-0.15f, 0.4f);

        //Time interval to check for ball arcane shot near to deflect
        public FloatRange ArcaneShotDeflectCheckFrequency = new FloatRange(0.1f, 4f);

        //Range at which the AI will deflect enemy arcane shot
        public float ArcaneShotDeflectRadius = 2.5f;

        /// <summary>
        /// Read at Difficulty through DangerThreshold, which IsNodeSafe, IsCharacterSafe,
        /// FindSafeNode and the early release while holding a ball all compare node danger against.
        /// </summary>
        [HeaderAttribute("Danger")]
        //As AI gets more advanced, they will start casting arcane shot regardless of danger at node and possibly entity target
        public FloatRange DangerThresholdRange = new FloatRange(0.1f, 0.4f);

        //Threshold for not taking arcane shot e.g. (0.4f) = 40% safe
        public float ArcaneShotDangerThreshold = 0.4f;

        /// <summary>
        /// The powerup interval is read at 1 - Difficulty and the sensor radius at Difficulty;
        /// ChestCheck reuses both of these ranges for treasure chests.
        /// </summary>
        [HeaderAttribute("Powerups")]
        //How frequently the AI checks for powerups
        public FloatRange PowerupCheckInterval = new FloatRange(0.5f, 4f);

        //Sensor range for powerups
        public FloatRange PowerupSensorRadius = new FloatRange(3f, 25);

        /// <summary>
        /// Counted down only on frames spent in Wandering, so time spent fleeing or chasing items
        /// does not bring the next far-node hunt closer.
        /// </summary>
        [HeaderAttribute("Wandering")]
        //How frequent will do a far away random node target (hunting purposes)
        public FloatRange FarRandomNodeInterval = new FloatRange(1f, 2.2f);

        //Chance to change node target while wandering
        public float WanderNodeChangeRate = 0.5f;

        //Pause delay between reaching wander node and finding new one
        public FloatRange MinWanderPauseDuration = new FloatRange(0.1f, 0.5f);
        /// <summary>
        /// Run reads MinWanderPauseDuration and MaxWanderPauseDuration at 1 - Difficulty and uses
        /// them as the lower and upper bound of the pathing agent's WanderPauseDuration.
        /// </summary>
        public FloatRange MaxWanderPauseDuration = new FloatRange(0.5f, 1f);

        /// <summary>
        /// Only used when Run found merlin ball targets; otherwise merlinBallTarget stays null and
        /// these ranges have no effect.
        /// </summary>
        [HeaderAttribute("Merlin Ball")]
        //Chance to aim a caught ball at the merlin goal target
        public FloatRange MerlinBallAimAtTargetChance = new FloatRange(0.7f, 1f);

        //Frequency in which AI constantly sticks to goal assigned to them
        public FloatRange MerlinBallDefenseFrequency = new FloatRange(0.8f, 2.2f);

        //Duration in which AI constantly sticks to goal assigned to them
        public FloatRange MerlinBallDefenseDuration = new FloatRange(1f, 4f);

        /// <summary>
        /// Doubles as a lock between the action coroutines: each loop that checks for Idle leaves
        /// the character alone while another loop holds a different value.
        /// </summary>
        public enum AIState {
            Idle,
            CastingUltimate,
            CastingCatch,
            HoldingBall,
            CastingArcaneShot,
            DeflectingArcaneShot,
        }

        /// <summary>
        /// Chosen by MoveAround on every Idle frame in a fixed priority order. Wandering is the
        /// only value for which MoveAround does not call MoveOnPath itself.
        /// </summary>
        public enum AIMovingState {
            Wandering,
            GoingToRandomNode,
            FindingSafety,
            GettingPowerup,
            GettingChest,
            Gatekeeping,
            ChasingEgg
        }

        /// <summary>
        /// Written by several coroutines; they all run on the main thread, so a write takes effect
        /// for the next loop that checks it in the same or a later frame.
        /// </summary>
        public AIMovingState MovingState = AIMovingState.Wandering;
        public AIState State = AIState.Idle;

        //used to wait a few frames at the start of the game to get things setup
        public bool WaitToStart;

        /// <summary>
        /// Taken from the same GameObject in Awake; every movement and cast goes through it.
        /// </summary>
        protected PlayerController playerController;
        /// <summary>
        /// Stays null until Run creates it. TargetNode and CurrentNode read through it, so they
        /// throw a NullReferenceException if used before Run's setup step.
        /// </summary>
        protected AIPathingAgent pathingAgent;
        /// <summary>
        /// Replaced by BallCheck every BallCheckInterval and may turn null at any yield, which is
        /// why the catch and hex code checks it again after each wait.
        /// </summary>
        protected Ball closestBall;
        /// <summary>
        /// Set by PowerupCheck to the nearest pickable item in range, or null.
        /// </summary>
        protected PowerupItem spottedItem;
        /// <summary>
        /// Set by ChestCheck only while the inventory's Other powerup is a TreasureKey.
        /// </summary>
        protected ItemBubble spottedChest;
        /// <summary>
        /// FindEntityTarget assigns this only while it is null, so once chosen an opponent stays
        /// the target until the reference compares equal to null.
        /// </summary>
        protected GameEntity targetEntity;

        /// <summary>
        /// The first merlin target owned by another team; the caught-ball aiming code uses it.
        /// </summary>
        protected MerlinBallTarget merlinBallTarget;
        /// <summary>
        /// The first merlin target owned by this player's team; DefensePointSearch picks defense
        /// points from it.
        /// </summary>
        protected MerlinBallTarget merlinBallOwnTarget;
        /// <summary>
        /// Written by DefensePointSearch and cleared by MoveAround once the AI reaches its node;
        /// while it is non-null and reachable, MoveAround may gatekeep.
        /// </summary>
        protected Transform defensePoint;

        /// <summary>
        /// Cleared and reassigned by EggSmacking every frame, so MoveAround only chases an egg
        /// while at least one egg exists.
        /// </summary>
        protected Egg currentEgg;
        private Coroutine currentStateCoroutine;
        protected bool pendingUltimateCast;
        /// <summary>
        /// Refreshed by MoveAround on every frame, even when State is not Idle, so the hex and
        /// catch loops see current danger.
        /// </summary>
        protected float currentNodeDanger, targetNodeDanger;
        public Node TargetNode => pathingAgent.TargetNode;
        public Node CurrentNode => pathingAgent.CurrentNode;

        /// <summary>
        /// Every read rolls new random values. At Difficulty 1 both branches collapse: the perfect
        /// branch returns Random.Range(0, 0) = 0, and the normal branch becomes Reaction.Lerp(0)
        /// because the variance is multiplied by 0. Mathf.Max keeps a negative variance pick from
        /// producing a negative wait.
        /// </summary>
        public float ReactionTime =>
            Random.value < PerfectReactionChance
                ? Mathf.Max(0, Random.Range(0f, (1f - Difficulty) * ReactionVariance.PickRandom()))
                : Mathf.Max(0, Reaction.Lerp(1 - Difficulty) + ReactionVariance.PickRandom() * (1 - Difficulty));

        //danger threshold for AI to avoid taking hex (lower = avoid hex more often)
        public float DangerThreshold => DangerThresholdRange.Lerp(Difficulty);


        #region Lifecycle (Awake, OnEnable)

        /// <summary>
        /// Run and every loop assume a PlayerController exists on the same GameObject.
        /// </summary>
        protected virtual void Awake() {
            playerController = GetComponent<PlayerController>();
        }

        /// <summary>
        /// Each enable starts a fresh Run, and that Run starts a fresh set of loops.
        /// </summary>
        protected virtual void OnEnable() {
            StartCoroutine(Run());
        }

        /// <summary>
        /// Every loop was started on this component through StartCoroutine, so this ends all of
        /// them together. State and MovingState keep whatever values they had.
        /// </summary>
        public void StopAi() {
            StopAllCoroutines();
        }
        #endregion


        /// <summary>
        /// Waits for the game, applies mode overrides, resolves merlin targets and builds the
        /// pathing agent, and only then starts the loops. MoveAround reads CurrentNode on its first
        /// frame, so the agent must exist before it starts.
        /// </summary>
        private IEnumerator Run() {
            State = AIState.Idle;

            //wait for the game to start and a few frames to get things setup
            while (PlayerInput.Enabled == false || WaitToStart) {
                // Polls once per frame until input is enabled and nothing is holding the start.
                yield return null;
            }

            yield return new WaitForSeconds(0.05f);

            // Applied before any loop starts, so even the first waits and radii use the hexout
            // values.
            if (playerController.ArcaneShotDamageMode == ArcaneShot.DamageMode.Out) {
                ApplyHexoutSettings();
            }

            //Merlin ball targeting logic, basic ai functionality
            if (Level.MerlinBallTargets.Count > 1 && playerController.Player.Team != null) {
                // FirstOrDefault yields null when no target matches a team. With two targets, one
                // becomes the goal to score on and the other the goal to defend.
                merlinBallTarget =
                    Level.MerlinBallTargets.FirstOrDefault(x => x.TeamIndex != playerController.Player.Team.Index);
                merlinBallOwnTarget =
                    Level.MerlinBallTargets.FirstOrDefault(x => x.TeamIndex == playerController.Player.Team.Index);
                StartCoroutine(DefensePointSearch());
            }

            // The agent is fetched or added after the start wait, so it is configured against a
            // player that is already set up.
            pathingAgent = this.GetOrAddComponent<AIPathingAgent>();
            // Handing over GetPlayerPosition lets the agent measure from the collider center, the
            // same origin this class aims from.
            pathingAgent.Configure(playerController, GetPlayerPosition);
            // Both bounds are read at 1 - Difficulty, so a change in Difficulty shifts the
            // shortest and the longest wander pause together.
            pathingAgent.WanderPauseDuration =
                new FloatRange(MinWanderPauseDuration.Lerp(1 - Difficulty), MaxWanderPauseDuration.Lerp((1 - Difficulty)));


            // Core AI loops that will always run
            StartCoroutine(BallCheck());
            // Started after the pathing agent exists, together with the other sensor loops, so
            // MoveAround finds its first targets already being searched for.
            StartCoroutine(PowerupCheck());
            StartCoroutine(ChestCheck());
            StartCoroutine(MoveAround());

            // The catch loop exists only when catching is enabled; without it closestBall is still
            // tracked for aiming.
            if (EnableCatching) {
                StartCoroutine(BallCatching());
            }

            // Optional/Advanced AI
            StartCoroutine(FindEntityTarget());
            // Started without a flag, so any AI with an ultimate in inventory and a target will
            // cast it.
            StartCoroutine(CastingUltimate());
            StartCoroutine(EggSmacking());
            // Hexing can be turned off on its own; deflecting below depends on EnableCatching
            // instead.
            if (EnableHexing) {
                StartCoroutine(CastingArcaneShot());
            }

            if (EnableCatching) {
                StartCoroutine(ArcaneShotDeflecting());
            }
        }

        // Goes to a random safe location until danger levels pass a certain threshold
        private IEnumerator MoveAround() {
            // Each goal keeps its cached destination node and last seen position so a new path is
            // requested only when something changed. Each retry timer keeps a goal blocked for 1
            // second after FindPath fails for it.
            Node targetSafeNode = null;
            Node nextFarRandomNode = null; //Occasional far away random node used for AI hunting purposes
            Node powerupNode = null;
            Node chestNode = null;
            Node defenseNode = null;
            Node eggNode = null;
            // Zero positions are only placeholders: the cached nodes start null, so the first
            // visit to each goal requests a path anyway.
            Vector3 lastPowerupPosition = Vector3.zero;
            Vector3 lastChestPosition = Vector3.zero;
            Vector3 lastDefensePointPosition = Vector3.zero;
            // Starting at 0 lets the first wandering frame already try to pick a far node.
            float timeUntilFarRandomNode = 0f;
            float unreachablePowerupRetryTime = 0f;
            float unreachableChestRetryTime = 0f;
            float unreachableDefensePointRetryTime = 0f;
            float unreachableEggRetryTime = 0f;

            // One pass per frame; the only pass that takes longer is the reaction wait after
            // picking a safe node.
            while (true) {
                // Computed before the State check so danger stays current while another loop is
                // casting or holding a ball.
                currentNodeDanger = CurrentNode.DangerValue(spellTag);
                targetNodeDanger = TargetNode.DangerValue(spellTag);

                // Each timer loses deltaTime per frame and stops at 0. A value of 1 set after a
                // failed path blocks that goal for about one second of frames.
                unreachablePowerupRetryTime = Mathf.Max(0, unreachablePowerupRetryTime - Time.deltaTime);
                unreachableChestRetryTime = Mathf.Max(0, unreachableChestRetryTime - Time.deltaTime);
                unreachableDefensePointRetryTime = Mathf.Max(0, unreachableDefensePointRetryTime - Time.deltaTime);
                unreachableEggRetryTime = Mathf.Max(0, unreachableEggRetryTime - Time.deltaTime);

                // Movement decisions only happen while no cast is in progress; otherwise the loop
                // only refreshes danger and timers.
                if (State == AIState.Idle) {
                    // Decide what to do based on safety
                    if (IsCharacterSafe() && targetSafeNode == null) {
                        // Reached only when both nodes are safe and no safe node is still being
                        // approached, so a flight to safety finishes before any errand resumes.
                        // Priority: powerup, chest, defense point, egg, far random node, then
                        // wandering.
                        if (spottedItem != null && unreachablePowerupRetryTime <= 0f) {
                            MovingState = AIMovingState.GettingPowerup;
                        }
                        else if (spottedChest != null && unreachableChestRetryTime <= 0f) {
                            MovingState = AIMovingState.GettingChest;
                        }
                        else if (defensePoint != null && unreachableDefensePointRetryTime <= 0f) {
                            MovingState = AIMovingState.Gatekeeping;
                        }
                        else if (currentEgg != null && unreachableEggRetryTime <= 0f) {
                            MovingState = AIMovingState.ChasingEgg;
                        }
                        else if (nextFarRandomNode != null) {
                            MovingState = AIMovingState.GoingToRandomNode;
                        }
                        else {
                            MovingState = AIMovingState.Wandering;
                        }
                    }
                    else {
                        // Unsafe, or still heading to a chosen safe node: keep fleeing.
                        MovingState = AIMovingState.FindingSafety;
                    }

                    // --------------------
                    // Handle movement state
                    // --------------------
                    if (MovingState == AIMovingState.Wandering) {
                        // Wander moves the agent on its own, which is why Execute move below skips
                        // this state.
                        pathingAgent.Wander(WanderNodeChangeRate);
                        timeUntilFarRandomNode -= Time.deltaTime;
                        // The timer is reset only when a wanderable node is actually found, so a
                        // failed search is tried again on the next wandering frame.
                        if (timeUntilFarRandomNode < 0 &&
                            pathingAgent.FindRandomWanderableNode()) // only when we actually find shared assigned node we trigger post delay for finding next random node
                        {
                            // FindRandomWanderableNode leaves its choice as the agent's target,
                            // which is read back here as the hunt destination.
                            nextFarRandomNode = TargetNode;
                            timeUntilFarRandomNode = FarRandomNodeInterval.PickRandom();
                        }
                    }
                    else if (MovingState == AIMovingState.GoingToRandomNode) {
                        // Arrival ends the hunt, and the next frame falls back to Wandering.
                        if (CurrentNode == nextFarRandomNode) {
                            nextFarRandomNode = null;
                        }

                        // If another state has retargeted the agent, path back to the far node. If
                        // that fails, the closest wanderable node becomes the new far node so the
                        // hunt still ends somewhere reachable.
                        if (nextFarRandomNode != null && TargetNode != nextFarRandomNode) {
                            if (pathingAgent.FindPath(nextFarRandomNode.WorldPosition)) {
                                // Stores the node the agent actually targets, so the inequality
                                // check matches on later frames and does not repath every frame.
                                nextFarRandomNode = TargetNode;
                            }
                            else {
                                pathingAgent.FindClosestWanderableNode();
                                nextFarRandomNode = TargetNode;
                            }
                        }
                    }
                    else if (MovingState == AIMovingState.FindingSafety) {
                        // The first frame of a danger episode picks a safe node and then pauses
                        // for a reaction delay. MoveAround is suspended during that pause, so the
                        // danger values and timers are not updated.
                        if (targetSafeNode == null) {
                            pathingAgent.FindSafeNode(DangerThreshold);
                            targetSafeNode = TargetNode;
                            yield return new WaitForSeconds(ReactionTime);
                        }
                        else {
                            // If safe already or if close enough, reset the safenode
                            if (CurrentNode == targetSafeNode ||
                                Vector2.Distance(targetSafeNode.WorldPosition, GetPlayerPosition()) < 0.3f ||
                                !IsNodeSafe(targetSafeNode)) {
                                // Cleared on arrival, within 0.3 units of the node, or once the
                                // node itself becomes dangerous. The next frame then re-checks
                                // safety and either picks a new safe node or returns to other
                                // goals.
                                targetSafeNode = null;
                            }
                        }
                    }
                    else if (MovingState == AIMovingState.GettingPowerup) {
                        // Repaths when no node is cached, when the item has moved more than 0.5
                        // units (for example, pushed from (0,0) to (0.6,0) is 0.6), or when the
                        // agent is aiming at some other node.
                        if (powerupNode == null ||
                            Vector2.Distance(spottedItem.ColliderPosition, lastPowerupPosition) > 0.5f ||
                            (TargetNode != null && TargetNode != powerupNode)) {
                            Vector3 itemPos = spottedItem.ColliderPosition;
                            if (!pathingAgent.FindPath(itemPos)) {
                                // The node is still cached after a failure. The 1-second block
                                // moves the priority on to other goals, and the next powerup
                                // attempt repaths because the agent's target differs.
                                unreachablePowerupRetryTime = 1f;
                            }

                            // Arrival is judged against the graph node that contains the item, not
                            // against the item's exact position.
                            powerupNode = SingletonBehaviour<Pathfinding>.Instance.NodeGraph.GetNode(itemPos);
                            lastPowerupPosition = itemPos;
                        }

                        // Clearing on arrival forces a fresh path on the next frame if the item is
                        // still spotted but has not been picked up.
                        if (CurrentNode == powerupNode) {
                            powerupNode = null;
                        }
                    }
                    else if (MovingState == AIMovingState.GettingChest) {
                        // Same repath rules as for powerups, using the chest's transform position
                        // instead of a collider position.
                        if (chestNode == null ||
                            Vector2.Distance(spottedChest.transform.position, lastChestPosition) > 0.5f ||
                            (TargetNode != null && TargetNode != chestNode)) {
                            Vector3 itemPos = spottedChest.transform.position;

                            if (!pathingAgent.FindPath(itemPos)) {
                                unreachableChestRetryTime = 1f;
                            }

                            chestNode = SingletonBehaviour<Pathfinding>.Instance.NodeGraph.GetNode(itemPos);
                            lastChestPosition = itemPos;
                        }

                        if (CurrentNode == chestNode) {
                            chestNode = null;
                        }
                    }
                    else if (MovingState == AIMovingState.ChasingEgg) {
                        // Unlike the other goals there is no moved-distance check, so a rolling
                        // egg is only re-targeted after its old node is reached or the agent's
                        // target changes.
                        if (eggNode == null ||
                            (TargetNode != null && TargetNode != eggNode)) {
                            Vector3 eggPos = currentEgg.CenterLocation.position;

                            if (!pathingAgent.FindPath(eggPos)) {
                                unreachableEggRetryTime = 1f;
                            }

                            // The node under the egg when the path was requested; the egg may have
                            // left it by the time the AI arrives.
                            eggNode = SingletonBehaviour<Pathfinding>.Instance.NodeGraph.GetNode(eggPos);
                        }

                        if (CurrentNode == eggNode) {
                            eggNode = null;
                        }
                    }
                    else if (MovingState == AIMovingState.Gatekeeping) {
                        // Same repath rules as the other goals, measured against the defense
                        // point's transform.
                        if (defenseNode == null ||
                            Vector2.Distance(defensePoint.position, lastDefensePointPosition) > 0.5f ||
                            (TargetNode != null && TargetNode != defenseNode)) {
                            if (!pathingAgent.FindPath(defensePoint.position)) {
                                unreachableDefensePointRetryTime = 1f;
                            }

                            defenseNode =
                                SingletonBehaviour<Pathfinding>.Instance.NodeGraph.GetNode(defensePoint.position);
                            lastDefensePointPosition = defensePoint.position;
                        }

                        // Clearing defensePoint as well makes DefensePointSearch pick another
                        // random point while its defense window lasts, so the AI moves between
                        // defense points.
                        if (CurrentNode == defenseNode) {
                            defenseNode = null;
                            defensePoint = null;
                        }
                    }

                    // Execute move
                    if (MovingState != AIMovingState.Wandering) {
                        // A false return from MoveOnPath means the agent made no progress. If it
                        // stands on its own target and that node is not wanderable, it escapes to
                        // the closest wanderable node; otherwise it re-requests a path to the same
                        // target.
                        if (!pathingAgent.MoveOnPath())
                            if (TargetNode == CurrentNode && !TargetNode.Wanderable) {
                                pathingAgent.FindClosestWanderableNode();
                            }
                            else {
                                pathingAgent.FindPath(TargetNode.WorldPosition);
                            }
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Charges the AbilityThree hex toward the target, holds it for a time based on distance,
        /// and releases early when danger rises.
        /// </summary>
        private IEnumerator CastingArcaneShot() {
            // Offsets the first cast by a random share of one interval, so the first hex does not
            // fire at a fixed time after start.
            yield return new WaitForSeconds(Random.Range(0f, ArcaneShotFrequency.Lerp(1 - Difficulty)));

            while (true) {
                // The interval is read at 1 - Difficulty plus a fresh variance pick on every
                // cycle, and the values are re-read each time, so hexout overrides take effect.
                yield return new WaitForSeconds(ArcaneShotFrequency.Lerp(1 - Difficulty) +
                                                ArcaneShotFrequencyVariance.PickRandom());

                // Delay cast for a while
                if (Random.value < ArcaneShotPauseChance.Lerp(Difficulty)) {
                    // The pause chance is read at Difficulty and the pause length at 1 -
                    // Difficulty, plus the same variance range used for intervals.
                    yield return new WaitForSeconds(ArcaneShotPauseDuration.Lerp(1 - Difficulty) +
                                                    ArcaneShotFrequencyVariance.PickRandom());
                }

                // Needs an opponent and a node safer than ArcaneShotDangerThreshold; if any
                // condition fails, this cycle is skipped and the full interval is waited again.
                if (State == AIState.Idle && playerController.CanCast &&
                    targetEntity != null && currentNodeDanger < ArcaneShotDangerThreshold) {
                    State = AIState.CastingArcaneShot;
                    // Aiming before AbilityThree makes the charge start already facing the target.
                    AimAtTargetOrBall();
                    playerController.AbilityThree();

                    // Variable release time based on firedelay of shot
                    float arcaneShotReleaseTime = 0f;
                    // The hold time is the shot's own estimate for the current distance plus a
                    // fudge read at Difficulty. If there is no current shot the time stays 0, the
                    // hold loop is skipped and the release follows at once.
                    if (playerController.CurrentArcaneShot != null) {
                        if (targetEntity != null) {
                            var roughHoldTime =
                                playerController.CurrentArcaneShot.RoughlyEstimatedHoldTime(
                                    Vector2.Distance(targetEntity.transform.position, transform.position));
                            arcaneShotReleaseTime = roughHoldTime + ArcaneShotHoldTimeFudge.Lerp(Difficulty);
                        }
                        else {
                            arcaneShotReleaseTime = Random.Range(playerController.CurrentArcaneShot.MinChargeTime,
                                playerController.CurrentArcaneShot.MaxChargeTime);
                        }
                    }

                    // Counts the timer down per frame and re-aims each frame, so a moving target
                    // keeps being tracked while the shot charges.
                    while (playerController.CurrentArcaneShot != null && arcaneShotReleaseTime > 0) {
                        arcaneShotReleaseTime -= Time.deltaTime;
                        AimAtTargetOrBall();
                        // In danger - release early
                        if (currentNodeDanger > ArcaneShotDangerThreshold) {
                            // Danger forces an early release: after a reaction delay the AI turns
                            // toward the closest ball, if there is one, and breaks out to release.
                            yield return new WaitForSeconds(ReactionTime);
                            if (closestBall != null) {
                                playerController.Move(ApplyAccuracyError(closestBallDirection));
                            }

                            break;
                        }

                        yield return null;
                    }

                    // Reached on every exit path from the hold loop, so each AbilityThree press is
                    // paired with a release.
                    playerController.AbilityThreeRelease();
                    State = AIState.Idle;
                }
            }
        }

        /// <summary>
        /// Uses AbilityOne on the first egg in play when it is close or the player is frozen, and
        /// waits a cooldown after each cast.
        /// </summary>
        private IEnumerator EggSmacking() {
            // Seconds between casts; currentEggSmackingCooldown only restarts when a cast actually
            // goes out.
            float eggSmackingCooldown = 1.3f;
            float currentEggSmackingCooldown = 0f;

           
            while (true) {
                // Reset every frame so MoveAround stops chasing once Egg.All is empty.
                currentEgg = null;
                if (Egg.All.Count > 0) {
                    currentEgg = Egg.All[0];
                    // Skips the egg while this player is the one holding it, or while another loop
                    // owns State.
                    if (currentEggSmackingCooldown <= 0 && State == AIState.Idle && currentEgg != null &&
                        playerController.Player != null && currentEgg.CurrentlyHeldByPlayerNumber !=
                        playerController.Player.PlayerNumber) {
            
                        float distanceFromEgg = transform.Distance2D(currentEgg.CenterLocation.position);
                        // Being frozen bypasses the distance test: the cast fires at any range.
                        if (estimatedDashDistance > distanceFromEgg || playerController.Frozen) {
                            // Intentionally delay cast from time ball is caught so the player isn't instantly reacting
                            State = AIState.CastingCatch;
                            // While waiting, State blocks the other action loops; currentEgg keeps
                            // the egg chosen before the wait.
                            yield return new WaitForSeconds(ReactionTime);
                            bool canStillCatch = playerController.CanCast && currentEgg != null &&
                                                 (transform.Distance2D(currentEgg.CenterLocation) <
                                                  estimatedDashDistance || playerController.Frozen);
                          
                            // A failed recheck can still cast with a chance read at Difficulty.
                            if (canStillCatch || Random.value < ChanceToIgnoreSecondBallDistanceCheck.Lerp(Difficulty)) {
                                if (currentEgg != null) {
                                    // Faces the egg's center just before casting, without accuracy
                                    // error.
                                    playerController.Move(transform.GetDirection2D(currentEgg.CenterLocation));
                                }

                                playerController.AbilityOne();
                                // The cooldown is set only on a cast, so a cancelled attempt can
                                // retry on the next Idle frame.
                                currentEggSmackingCooldown = eggSmackingCooldown;
                            }

                            State = AIState.Idle;
                        }
                    }
                }

                // Keeps decreasing below zero; the check uses <= 0, so any negative value counts
                // as ready.
                currentEggSmackingCooldown -= Time.deltaTime;
                yield return null;
             
            }
        }

        /// <summary>
        /// Catches a nearby ball, holds it while aiming, and throws it by releasing AbilityOne.
        /// </summary>
        private IEnumerator BallCatching() {
            float distanceFromBall = 0f;
            // After any catch, this player's own ball is ignored until the timer runs out; balls
            // owned by others are caught at once. It starts at 0, so the first own ball can be
            // caught immediately.
            float catchOwnBallTimer = 0f;

            while (true) {
                // Skips balls already held by a catch spell, so the AI does not try to take a ball
                // another catch is holding.
                if (State == AIState.Idle && closestBall != null && closestBall.CurrentCatchSpell == null) {
                    if (closestBall.Owner != playerController.SpellOwner ||
                        catchOwnBallTimer <= 0) //If the ball does not belong to this player/timer for held ball ends
                    {
                        // Close enough?
                        distanceFromBall = transform.Distance2D(closestBall.transform.position);
                        // Only balls within dash distance start a catch, even though BallCheck
                        // senses up to BallSensorRadius.
                        if (estimatedDashDistance > distanceFromBall) {
                            // Intentionally delay cast from time ball is caught so the player isn't instantly reacting
                            State = AIState.CastingCatch;
                            yield return new WaitForSeconds(ReactionTime);
                            // Re-checks everything after the reaction delay, because closestBall
                            // may have changed or been caught in the meantime.
                            bool canStillCatch = playerController.CanCast && closestBall != null &&
                                                 closestBall.CurrentCatchSpell == null &&
                                                 transform.Distance2D(closestBall.transform.position) <
                                                 estimatedDashDistance;
                            if (canStillCatch || Random.value < ChanceToIgnoreSecondBallDistanceCheck.Lerp(Difficulty)) {
                                // The own-ball lockout restarts with every catch attempt, whether
                                // or not the catch lands.
                                catchOwnBallTimer = RecatchOwnBallTime.PickRandom();
                                // Uniform hold time between 0 and 3 seconds; it is used only if
                                // the ball is actually held.
                                float holdTime = Random.Range(0f, 3f);
                                if (closestBall != null) {
                                    // Turns toward the ball before casting, without accuracy
                                    // error, so the catch is aimed straight.
                                    playerController.Move(closestBallDirection);
                                }

                                playerController.AbilityOne();
                                // Gives the catch 0.25 seconds to take hold before Holding is
                                // checked.
                                yield return new WaitForSeconds(0.25f);

                                State = AIState.HoldingBall;
                                // Keep updating look direction while holding
                                float t = 0f;
                                CatchSpell.BallInfo ballInfo = null;
                                // Only the first held ball is tracked. If nothing was caught,
                                // ballInfo stays null, the hold loop is skipped and State returns
                                // to Idle.
                                if (playerController.CatchSpell.Holding) {
                                    ballInfo = playerController.CatchSpell.HeldBalls[0];
                                }

                                // Example: with the default 0.1 and Difficulty 0.5, the chance is
                                // 0.05.
                                bool instantDeflect = Random.value < BallInstantDeflectChance * Difficulty;
                                // The aim chance comes from a fresh random pick of its range, then
                                // the roll is compared against it.
                                bool aimAtTarget = merlinBallTarget != null &&
                                                   Random.value < MerlinBallAimAtTargetChance.PickRandom();
                                // The chance to drop the ball when the node becomes dangerous
                                // equals Difficulty.
                                bool avoidDangerWhenHolding = Random.value < Difficulty;
                                while (playerController.CatchSpell.Holding && ballInfo != null) {
                                    // Aims from the ball's rigidbody position, not from the
                                    // player. Priority is the merlin goal, then the opponent, then
                                    // a random unit direction.
                                    if (aimAtTarget && ballInfo.Ball != null) {
                                        playerController.Move(ApplyAccuracyError(ballInfo.Rigidbody2D.position
                                            .GetDirection2D(merlinBallTarget.transform.position)));
                                    }
                                    else if (targetEntity != null && ballInfo.Ball != null) {
                                        playerController.Move(ApplyAccuracyError(ballInfo.Rigidbody2D.position
                                            .GetDirection2D(targetEntity.transform.position)));
                                    }
                                    else {
                                        // A new random direction is chosen every frame, so the aim
                                        // jitters while the ball is held without a target.
                                        playerController.Move(Random.insideUnitCircle.normalized);
                                    }

                                    t += Time.deltaTime;

                                    // Hold time end or currently in unsafe node
                                    if (t >= holdTime ||
                                        (avoidDangerWhenHolding && currentNodeDanger > DangerThreshold)) {
                                        // Can be called on several frames in a row until the catch
                                        // spell stops reporting Holding.
                                        playerController.AbilityOneRelease();
                                    }

                                    // instantly release without a care
                                    if (instantDeflect) {
                                        // Waits one frame after the catch settles, then throws
                                        // immediately.
                                        yield return null;
                                        playerController.AbilityOneRelease();
                                        break;
                                    }

                                    yield return null;
                                }
                            }

                            // Reset on every outcome, including a cancelled second check.
                            State = AIState.Idle;
                        }
                    }
                }

                // Decreases every frame, including while other balls are handled, so it can go
                // negative and allow an own-ball catch at once.
                catchOwnBallTimer -= Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Chooses a random opponent twice a second whenever there is no current target.
        /// </summary>
        private IEnumerator FindEntityTarget() {
            // One WaitForSeconds is built once and reused for every wait.
            var waitFor = new WaitForSeconds(0.5f);
            var entities = new System.Collections.Generic.List<GameEntity>();
            while (true) {
                // Searches only while there is no target and the tracker holds more than one
                // entity.
                if (targetEntity == null && SingletonBehaviour<EntityTracker>.Instance.Entities.Count > 1) {
                    for (int i = 0; i < SingletonBehaviour<EntityTracker>.Instance.Entities.Count; i++) {
                        GameEntity entity = SingletonBehaviour<EntityTracker>.Instance.Entities[i];
                        // An opponent is any entity whose SpellTag differs from this player's.
                        if (entity.SpellOwner.SpellTag != playerController.SpellOwner.SpellTag) {
                            entities.Add(entity);
                        }
                    }

                    if (entities.Count > 0) {
                        // A uniform random pick, not the nearest opponent.
                        targetEntity = entities.PickRandom();
                    }
                }

                // Cleared after every pass so the next search starts from an empty list.
                entities.Clear();
                yield return waitFor;
            }
        }

        /// <summary>
        /// Casts the ultimate (AbilityTwo) after a random delay whenever a target exists and the
        /// inventory holds one; subclasses can override it.
        /// </summary>
        protected virtual IEnumerator CastingUltimate() {
            while (true) {
                if (targetEntity != null) {
                    // Looked up every frame; the loop does nothing until an ultimate is in
                    // inventory.
                    var powerup = playerController.Inventory.GetPowerup(PowerupType.Ultimate);
                    if (powerup != null) {
                        // The powerup and the target were checked before this wait; only the
                        // target is checked again afterwards.
                        yield return new WaitForSeconds(UltimateCastDelay.PickRandom());
                        State = AIState.CastingUltimate;
                        // One frame passes with State set before aiming and casting.
                        yield return null;
                        // Only player-aimed ultimates are turned toward the target; other kinds
                        // cast in the current facing.
                        if (powerup.PowerupUseType == PowerupUseType.PlayerAimed && targetEntity != null) {
                            playerController.Move(ApplyAccuracyError(targetEntityDirection));
                        }

                        playerController.AbilityTwo();
                        State = AIState.Idle;
                    }
                }

                // Yields each frame so the inventory check runs once per frame.
                yield return null;
            }
        }

        /// <summary>
        /// Keeps closestBall pointing at the nearest ball within BallSensorRadius.
        /// </summary>
        private IEnumerator BallCheck() {
            // The interval is read once, so later changes to BallCheckInterval do not affect a
            // running loop.
            var waitFor = new WaitForSeconds(BallCheckInterval);
            while (true) {
                closestBall = null;
                // Starting at the sensor radius excludes farther balls without a separate check.
                // With <=, a tie goes to the ball enumerated later.
                float closestBallDistance = BallSensorRadius;
                foreach (var ball in Ball.Balls) {
                    // Skips entries whose GameObject compares equal to null.
                    if (ball.gameObject == null) {
                        continue;
                    }

                    var distance = Vector2.Distance(ball.transform.position, transform.position);
                    if (distance <= closestBallDistance) {
                        closestBall = ball;
                        closestBallDistance = distance;
                    }
                }
                yield return waitFor;
            }
        }

        /// <summary>
        /// Finds the nearest free powerup the inventory can accept within the sensor radius.
        /// </summary>
        private IEnumerator PowerupCheck() {
            while (true) {
                spottedItem = null;
                // A disabled inventory leaves spottedItem null, so MoveAround never goes after
                // powerups.
                if (!playerController.Inventory.Disabled) {
                    float closestPowerupDistance = Mathf.Infinity;
                    for (int i = 0; i < PowerupItem.Items.Count; i++) {
                        var item = PowerupItem.Items[i];
                        // Items in an inventory, crystal or bubble are not free to collect.
                        if (item.IsInInventory || item.IsInCrystal || item.IsInBubble) {
                            continue;
                        }

                        var distance = Vector2.Distance(item.transform.position, transform.position);
                        // The radius is read at Difficulty on every item, so changes take effect
                        // within one pass.
                        if (distance > PowerupSensorRadius.Lerp(Difficulty)) {
                            continue;
                        }

                        // Only items the inventory accepts count; a closer item that cannot be
                        // picked up does not block a farther one that can.
                        if (playerController.Inventory.CanPickupItem(item)) {
                            if (distance < closestPowerupDistance) {
                                spottedItem = item;
                                closestPowerupDistance = distance;
                            }
                        }
                    }
                }

                // The wait is read at 1 - Difficulty and re-read on every pass.
                yield return new WaitForSeconds(PowerupCheckInterval.Lerp(1 - Difficulty));
            }
        }

        /// <summary>
        /// Looks for item bubbles to open while the AI carries a key.
        /// </summary>
        private IEnumerator ChestCheck() {
            while (true) {
                spottedChest = null;
                // The is-test is false when there is no Other powerup, which leaves spottedChest
                // null.
                if (playerController.Inventory.GetPowerup(PowerupType.Other) is TreasureKey) {
                    float closestChestDistance = Mathf.Infinity;
                    for (int i = 0; i < ItemBubble.ItemBubbles.Count; i++) {
                        var itemBubble = ItemBubble.ItemBubbles[i];
                        // Only bubbles with HideItem set are treated as chests.
                        if (!itemBubble.HideItem) {
                            continue;
                        }

                        var distance = Vector2.Distance(itemBubble.transform.position, transform.position);
                        if (distance > PowerupSensorRadius.Lerp(Difficulty)) {
                            continue;
                        }

                        if (distance < closestChestDistance) {
                            spottedChest = itemBubble;
                            closestChestDistance = distance;
                        }
                    }
                }

                // Uses the same interval as the powerup search.
                yield return new WaitForSeconds(PowerupCheckInterval.Lerp(1 - Difficulty));
            }
        }

        /// <summary>
        /// Deflects a released enemy hex that comes within ArcaneShotDeflectRadius, then waits
        /// before scanning again.
        /// </summary>
        private IEnumerator ArcaneShotDeflecting() {
            while (true) {
                // Scans the tracker's list once per pass.
                for (int i = 0; i < SingletonBehaviour<EntityTracker>.Instance.ArcaneShots.Count; i++) {
                    var arcaneShot = SingletonBehaviour<EntityTracker>.Instance.ArcaneShots[i];
                    // In range, released and from other player
                    if (arcaneShot.State == ArcaneShot.ArcaneShotState.Released &&
                        arcaneShot.Owner != playerController.SpellOwner &&
                        Vector2.Distance(arcaneShot.transform.position, GetPlayerPosition()) <
                        ArcaneShotDeflectRadius) {
                        // If the AI is busy, the shot is not handled, but the break below still
                        // ends this pass.
                        if (State == AIState.Idle && playerController.CanCast && arcaneShot != null) {
                            // Intentionally delay cast from time ball is caught so the player isn't instantly reacting
                            State = AIState.DeflectingArcaneShot;
                            // The shot keeps flying during the reaction delay and may have passed
                            // by the time the AI acts.
                            yield return new WaitForSeconds(ReactionTime);
                            if (arcaneShot != null) {
                                // Aims from the collider center straight at the shot, without
                                // accuracy error.
                                playerController.Move(GetPlayerPosition()
                                    .GetDirection2D(arcaneShot.transform.position));
                            }

                            // Press and release one frame apart make a short tap of AbilityOne.
                            playerController.AbilityOne();
                            yield return null;
                            playerController.AbilityOneRelease();
                            State = AIState.Idle;
                        }

                        // At most one shot is handled per pass.
                        break;
                    }
                }

                // Don't check for shots too often
                float t = ArcaneShotDeflectCheckFrequency.Lerp(1 - Difficulty);
                // Waits frame by frame; the pause is read at 1 - Difficulty.
                while (t > 0) {
                    t -= Time.deltaTime;
                    yield return null;
                }
            }
        }
        
        /// <summary>
        /// Alternates between an off phase, with no defense point, and a defense phase that keeps a
        /// point set.
        /// </summary>
        private IEnumerator DefensePointSearch() {
            while (true) {
                // During the off phase MoveAround cannot choose Gatekeeping.
                defensePoint = null;
                // Length of the off phase, read at 1 - Difficulty.
                float changeToDefenseIn = MerlinBallDefenseFrequency.Lerp(1 - Difficulty);
                while (changeToDefenseIn > 0) {
                    changeToDefenseIn -= Time.deltaTime;
                    yield return null;
                }

                // Lock AI into defense point for a while
                float defenseTime = MerlinBallDefenseDuration.Lerp(Difficulty);
                // Defense phase length read at Difficulty; each time MoveAround clears the point
                // on arrival, a new random point is picked here.
                while (defenseTime > 0) {
                    defenseTime -= Time.deltaTime;
                    if (defensePoint == null) {
                        defensePoint = merlinBallOwnTarget.DefensePoints.PickRandom();
                    }

                    yield return null;
                }
            }
        }

        #region Abilities

        /// <summary>
        /// The per-player tag that node danger is evaluated for.
        /// </summary>
        protected int spellTag => playerController.SpellOwner.SpellTag;

        protected bool notAllowedToMove => !PlayerInput.Enabled;

        /// <summary>
        /// Aims partway toward the predicted position. Example: at Difficulty 0.5, with the target
        /// at (0,0) and predicted at (2,0), it aims at (1,0). Without a prediction it aims at the
        /// current collider center. targetEntity must be non-null.
        /// </summary>
        protected Vector2 targetEntityDirection {
            get {
                var predictedPos = SingletonBehaviour<EntityTracker>.Instance.GetPredictedPosition(targetEntity);

                return predictedPos == null
                    ? GetPlayerPosition().GetDirection2D(targetEntity.ColliderCenter)
                    : GetPlayerPosition().GetDirection2D(Vector3.Lerp(targetEntity.ColliderCenter, predictedPos.Value,
                        Difficulty));
            }
        }

        /// <summary>
        /// closestBall must be non-null; each caller checks it first.
        /// </summary>
        protected Vector2 closestBallDirection => GetPlayerPosition().GetDirection2D(closestBall.transform.position);

        /// <summary>
        /// The collider center is the origin for all aiming here and is handed to the pathing
        /// agent.
        /// </summary>
        protected Vector3 GetPlayerPosition() {
            return playerController.ColliderCenter;
        } 

        /// <summary>
        /// When there is neither a target nor a ball, Move is not called and the current facing is
        /// kept.
        /// </summary>
        protected void AimAtTargetOrBall() {
            if (targetEntity != null) {
                playerController.Move(ApplyAccuracyError(targetEntityDirection));
            }
            else if (closestBall != null) {
                playerController.Move(ApplyAccuracyError(closestBallDirection));
            }
        }

        /// <summary>
        /// The error bound is read at 1 - Difficulty, and the rotation comes from Auto.Wave between
        /// -err and err, so the aim drifts over time.
        /// </summary>
        protected Vector2 ApplyAccuracyError(Vector2 direction) {
            float err = AccuracyErrorAngle.Lerp(1 - Difficulty);
            return direction.Rotate(Auto.Wave(4 /* hz */, -err, err));
        }
        #endregion

        #region Helpers

        /// <summary>
        /// A null node counts as unsafe; a danger equal to the threshold also fails.
        /// </summary>
        protected bool IsNodeSafe(Node node) {
            if (node == null) {
                return false;
            }

            return node.DangerValue(spellTag) < DangerThreshold;
        }

        /// <summary>
        /// Uses the cached danger values, so the answer is only as fresh as MoveAround's last
        /// frame.
        /// </summary>
        protected bool IsCharacterSafe() {
            return currentNodeDanger < DangerThreshold && targetNodeDanger < DangerThreshold;
        }
        #endregion

        /*
         * Hexout heavily relies upon slowing down the opponent and getting hexes out before they are able to.
         * We frequently target players with Hexout setting these variables higher to counteract that influence.
         */
        private void ApplyHexoutSettings() {
            // Overwrites the field values on this instance, and they stay changed until the fields
            // are set again.
            ArcaneShotFrequency = new FloatRange(0.1f, 1.4f);
            ArcaneShotFrequencyVariance = new FloatRange(-0.1f, 0.3f);
            ArcaneShotHoldTimeFudge = new FloatRange(-0.05f, 0.05f);
            ArcaneShotDeflectCheckFrequency = new FloatRange(0.05f, 0.7f);
            // Widens the deflect trigger from the default 2.5 units to 4.
            ArcaneShotDeflectRadius = 4;
            ArcaneShotPauseChance = new FloatRange(0.05f, 0.5f);
            ArcaneShotPauseDuration = new FloatRange(0.3f, 1.2f);
            FarRandomNodeInterval = new FloatRange(1f, 2f);
            // Raises the chance to change wander targets above the default 0.5.
            WanderNodeChangeRate = 0.6f;
        }
    }
}
