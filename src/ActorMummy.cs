/*
 * Drives a mummy enemy through a state machine of spawn, idle, chase, attack and knockback states.
 * Each state is a nested class that reads and writes this actor's fields. The fixed-rate step
 * decides movement and transitions, while the per-frame step turns the model by WalkingDirection
 * and lets the current state pick its animation. Chase and attack each add one to Casey's
 * CombatMode on entry and take it back on exit, so leaving those states must go through
 * ChangeState. Collision callbacks keep caseyInRange current, and the chase state reads it to
 * start an attack.
 */
using UnityEngine;

public class ActorMummy : Actor {
    public float WalkForce = 0.35f;
    public float MaxSpeedAngry = 1.5f;

    public float AngerDistance = 9.0f;
    /// <summary>
    /// Set true when the mummy's collider starts touching Casey and false when contact ends; the
    /// chase state switches to attack while it is true.
    /// </summary>
    private bool caseyInRange = false;


    public bool StartsActive = false;

    #region Unity callbacks

    public bool StartsFacingLeft = true;

    /// <summary>
    /// Holds 1 for right and -1 for left. actorUpdate turns the model 180 degrees for any value
    /// other than 1, and the chase state sets it from the side Casey is on.
    /// </summary>
    public int WalkingDirection { get; set; }
    public LevelDetector CliffDetect { get; private set; }
    protected override void actorStart() {
        WalkingDirection = StartsFacingLeft ? -1 : 1;
        CliffDetect = gameObject.IfGetComponentInChildren<LevelDetector>(x => {}, () => Debug.LogError("No CliffDetector component found in Mummy hierarchy"));

        // Registers the five nested state classes that every ChangeState call in this class moves
        // between.
        _stateMachine = new StateMachine<ActorMummy>(this, new[] {
            typeof(MummySpawnState), 
            typeof(MummyDefaultState), 
            typeof(MummyChaseState),
            typeof(MummyAttackState),
            typeof(MummyKnockedbackState),
        });

        // With StartsActive set, the mummy begins idle, and on its next fixed step the idle state
        // checks Casey's distance.
        if(StartsActive) {
            _stateMachine.ChangeState<MummyDefaultState>();
        }
    }

    protected override void actorFixedUpdate() {
        // State movement runs first, then HACK_keepActorOnZplane is applied to the result of this
        // step.
        _stateMachine.fixedUpdate();

        HACK_keepActorOnZplane();
    }

    protected override void actorUpdate() {
        // WalkingDirection 1 gives 0 degrees and -1 gives 180 about the up axis. The child is
        // looked up by name every frame.
        transform.FindChild("CharacterModel").localRotation = Quaternion.AngleAxis(WalkingDirection == 1 ? 0 : 180, Vector3.up);
        _stateMachine.updateAnimation();
    }

    StateMachine<ActorMummy> _stateMachine;

    /// <summary>
    /// Only contact with Casey's current object changes caseyInRange; other collisions are ignored.
    /// </summary>
    void OnCollisionEnter(Collision col) {
        if(col.gameObject == ActorCasey.currInstance.gameObject)
            caseyInRange = true;
    }
    void OnCollisionExit(Collision col) {
        if(col.gameObject == ActorCasey.currInstance.gameObject)
            caseyInRange = false;
    }

    /// <summary>
    /// Hits Casey once with this actor's Attack damage, a vector from mummy to Casey and the Eaten
    /// death type. The attack state calls it on entry.
    /// </summary>
    void AttackCasey() {
        ActorCasey.currInstance.OnAttack(new Attackable.AttackInfo {
            Damage = Attack,
            VectorFromEnemy = ActorCasey.currInstance.transform.position - transform.position,
            DeathTypeFromAttack = DeathType.Eaten
        });
    }

    #endregion

    public override GameObject DieAndGetCorpse(DeathType deathType) {
        // Counts one kill toward the KillMummies field before the base death handling runs.
        Singleton<AchievementsManager>.GetInstance.AddProgress(new AchievementCategory {
                Name = "MonsterDeath",
                Details = new System.Collections.Generic.List<AchievementDetail> {
                        new AchievementDetail {
                            FieldName = "KillMummies",
                            Value = 1
                        }
                    }
            });

        var go = base.DieAndGetCorpse(deathType);
        // Leaving the chase or attack state gives back its hold on Casey's CombatMode (a mummy
        // that never started has no state).
        if (_stateMachine != null)
            ChangeState(typeof(MummyDefaultState));
        // Removes the mummy itself; the corpse from the base call is what the caller gets back.
        Destroy(gameObject);
        return go;
    }
    public override void OnAttack(Attackable.AttackInfo attackInfo) {
        // Hits during the spawn animation are ignored completely: no damage, push or flash.
        if(_stateMachine.CurrentState is MummySpawnState)
            return;
        

        base.OnAttack(attackInfo);
        // Replaces the velocity rather than adding to it. For example, a hit vector of (3,4,0)
        // normalizes to (0.6,0.8,0) and gives (3.6,4.8,0).
        rigidbody.velocity = Vector3.Normalize(attackInfo.VectorFromEnemy) * 6;
        StartCoroutine(flashWhenHit());

        // Leaving chase or attack here runs their exitState, which gives back the CombatMode
        // count.
        ChangeState(typeof(MummyKnockedbackState));
    }

    public void ChangeState(System.Type stateType) {
        _stateMachine.ChangeState(stateType);
    }

    #region States
    /// <summary>
    /// Keeps the mummy kinematic and turned 180 degrees while the Spawn clip plays at 0.3 speed.
    /// exitState restores identity rotation and physics.
    /// </summary>
    private class MummySpawnState : State<ActorMummy> {
        const string clip = "Spawn";

        public override void enterState(ActorMummy actor, params object[] configuration) {
            actor.transform.rotation = Quaternion.AngleAxis(180, Vector3.up);
            actor.rigidbody.isKinematic = true;
        }

        public override void fixedUpdate(ActorMummy actor) {
            // ClampForever in updateAnimation stops normalizedTime from wrapping back to 0, so
            // this test passes once the clip has finished.
            if(actor.AnimationComponent[clip].normalizedTime >= 1.0f)
                actor.ChangeState(typeof(MummyDefaultState));
        }

        public override void updateAnimation(ActorMummy actor) {
            actor.SetAnimation(clip);
            actor.AnimationComponent[clip].wrapMode = WrapMode.ClampForever;
            actor.AnimationComponent[clip].speed = 0.3f;
        }

        public override void exitState(ActorMummy actor) {
            actor.transform.rotation = Quaternion.identity;
            actor.rigidbody.isKinematic = false;
        }
    }

    private class MummyDefaultState : State<ActorMummy> {
        public override void fixedUpdate(ActorMummy actor) {
            // Compares squared lengths to skip a square root. With AngerDistance 9, Casey turns
            // the mummy angry when the squared distance is under 81.
            if((ActorCasey.currInstance.transform.position - actor.transform.position).sqrMagnitude < actor.AngerDistance * actor.AngerDistance) {
                actor.ChangeState(typeof(MummyChaseState));
            }
        }

        public override void updateAnimation(ActorMummy actor) {
            var clip = "Shuffle_armsDown";
            actor.SetAnimation(clip);
            actor.AnimationComponent[clip].speed = 0.1f;
        }
    }

    private class MummyChaseState : State<ActorMummy> {
        
        public override void enterState(ActorMummy actor, params object[] configuration) {
            ActorCasey.currInstance.CombatMode += 1;
        }

        public override void fixedUpdate(ActorMummy actor) {
            var diff = ActorCasey.currInstance.transform.position - actor.transform.position;

            // Mathf.Sign returns 1 for 0, so when Casey is level on x the mummy faces right.
            actor.WalkingDirection = (int)Mathf.Sign(diff.x);

            var acceleration = actor.MaxSpeedAngry - Mathf.Abs(actor.rigidbody.velocity.x);
            // Headroom left below MaxSpeedAngry. Headroom under WalkForce (0.35) is added as is, so
            // speed stops at MaxSpeedAngry; otherwise the full 0.35 is added. Example: speed 1.0
            // becomes 1.35, speed 1.4 becomes 1.5.
            var forceAmount = acceleration - actor.WalkForce < 0 ? acceleration : actor.WalkForce;

            // Within half a unit on x the whole velocity is zeroed, the vertical part included, so
            // the mummy stops under Casey instead of sliding past.
            if(Mathf.Abs(diff.x) < 0.5f) {
                actor.rigidbody.velocity = Vector3.zero;
            } else if(acceleration > 0) {
                actor.rigidbody.AddForce(forceAmount * actor.WalkingDirection, 0, 0, ForceMode.VelocityChange);
            }


            // The range test uses the full 3D distance, while steering above uses only x. Losing
            // range takes priority over touching Casey.
            if(diff.sqrMagnitude > actor.AngerDistance * actor.AngerDistance) {
                actor.ChangeState(typeof(MummyDefaultState));
            } else if(actor.caseyInRange) {
                actor.ChangeState(typeof(MummyAttackState));
            }
        }

        public override void exitState(ActorMummy actor) {
            ActorCasey.currInstance.CombatMode -= 1;
        }

        public override void updateAnimation(ActorMummy actor) {
            var clip = "Shuffle_armsUp";
            actor.SetAnimation(clip);
        }
    }

    private class MummyAttackState : State<ActorMummy> {
        const string ANIMATION_CLIP = "SlashAttack";

        /// <summary>
        /// The attack lands once on entry; staying in this state does not hit again.
        /// </summary>
        public override void enterState(ActorMummy actor, params object[] configuration) {
            ActorCasey.currInstance.CombatMode += 1;
            actor.AttackCasey();
        }

        public override void fixedUpdate(ActorMummy actor) {
            // Returns to chase as soon as SlashAttack is not playing, which WrapMode.Once set
            // below makes happen when the clip ends.
            if(actor.AnimationComponent != null && !actor.AnimationComponent.IsPlaying(ANIMATION_CLIP)) {
                actor.ChangeState(typeof(MummyChaseState));
            }
        }

        public override void updateAnimation(ActorMummy actor) {
            if(actor.AnimationComponent != null && !actor.AnimationComponent.IsPlaying(ANIMATION_CLIP)) {
                actor.AnimationComponent.CrossFade(ANIMATION_CLIP, 0.1f);
                actor.AnimationComponent[ANIMATION_CLIP].wrapMode = WrapMode.Once;
            }
        }

        public override void exitState(ActorMummy actor) {
            ActorCasey.currInstance.CombatMode -= 1;
        }
    }

    private class MummyKnockedbackState : State<ActorMummy> {
        const string ANIMATION_CLIP = "TakeHitDamage";

        /// <summary>
        /// Both flags are reset in enterState, so repeated knockbacks each play the clip once.
        /// </summary>
        bool startedPlayingAnimation;
        bool playedFullAnimation;

        public override void enterState(ActorMummy actor, params object[] configuration) {
            Singleton<SoundSystem>.GetInstance.Play("BatonHitMummy");
            Singleton<SoundSystem>.GetInstance.Play("MummyGruntHit");
            startedPlayingAnimation = false;
            playedFullAnimation = false;
        }

        public override void fixedUpdate(ActorMummy actor) {
            if(playedFullAnimation)
                actor.ChangeState(typeof(MummyChaseState));
        }

        public override void updateAnimation(ActorMummy actor) {
            if(actor.AnimationComponent != null && !actor.AnimationComponent.IsPlaying(ANIMATION_CLIP)) {
                // The inner IsPlaying test repeats the outer one, so the branch depends only on
                // startedPlayingAnimation. The first idle frame starts the clip, and the next idle
                // frame after that marks it done.
                if(!actor.AnimationComponent.IsPlaying(ANIMATION_CLIP) && !startedPlayingAnimation ) {
                    actor.AnimationComponent.CrossFade(ANIMATION_CLIP, 0.1f);
                    actor.AnimationComponent[ANIMATION_CLIP].wrapMode = WrapMode.Once;
                    // Plays the hit clip at about two-thirds speed.
                    actor.AnimationComponent[ANIMATION_CLIP].speed = 0.667f;
                    startedPlayingAnimation = true;
                } else {
                    playedFullAnimation = true;
                }
            }
        }
    }
    #endregion
}
