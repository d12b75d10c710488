/*
 * Runs a scarab enemy with three states. In the spawn state it waits for the climb-out clip to
 * end. In the default state it walks and turns back at walls. In the chase state it steers toward
 * the Sphynx while the Sphynx is within AngerDistance. Any contact with a Sphynx, whether starting
 * or ongoing, attacks it and plays the attack sound. Death plays a sound, counts an achievement
 * and destroys the object.
 */
using UnityEngine;

public class ActorScarab : Actor {
    /// <summary>
    /// Sound names handed to the SoundSystem for this scarab's attack and death.
    /// </summary>
    [System.Serializable]
    public class ScarabSounds {
        [SoundName]
        public string Attack;
        [SoundName]
        public string Die;
        [SoundName]
        public string Move;
    }
    StateMachine<ActorScarab> _stateMachine;

    public ScarabSounds SoundBindings = new ScarabSounds();

    public float WalkForce = 1f;
    public float MaxSpeedTame = 2f;
    public float MaxSpeedAngry = 3f;

    public float AngerDistance = 5f;
    public bool StartsFacingLeft = true;

    #region Unity callbacks

    public int WalkingDirection { get; set; }
    protected override void actorStart() {
        WalkingDirection = StartsFacingLeft ? -1 : 1;
        // Registers the three states the scarab moves between; actorStart itself enters none of
        // them.
        _stateMachine = new StateMachine<ActorScarab>(this, new[] {typeof(ScarabSpawnState), typeof(ScarabDefaultState), typeof(ScarabChaseState)});
    }

    protected override void actorFixedUpdate() {
        _stateMachine.fixedUpdate();

        HACK_keepActorOnZplane();
    }

    protected override void actorUpdate() {
        transform.FindChild("CharacterModel").localRotation = Quaternion.AngleAxis(WalkingDirection == 1 ? 0 : 180, Vector3.up);
        _stateMachine.updateAnimation();
    }

    void OnCollisionEnter(Collision col) {
        ResolveCollision(col);
    }
    /// <summary>
    /// Because stay also attacks, a scarab touching the Sphynx deals damage on every physics step
    /// of contact, not once per touch.
    /// </summary>
    void OnCollisionStay(Collision col) {
        ResolveCollision(col);
    }

    void ResolveCollision(Collision col) {
        // The callback runs only when the other object has an ActorSphynx. The attack sets no
        // death type, so AttackInfo keeps its default one.
        col.gameObject.IfComponent<ActorSphynx>(x => {
            x.OnAttack(new Attackable.AttackInfo {
                    Damage = Attack,
                    VectorFromEnemy = col.gameObject.transform.position - transform.position,
                });
            Singleton<SoundSystem>.GetInstance.Play(SoundBindings.Attack);
        });
    }

    /// <summary>
    /// Plays the death sound and counts one kill toward KillScarabs before the base death handling
    /// and self-destroy.
    /// </summary>
    public override GameObject DieAndGetCorpse(DeathType deathType) {
        Singleton<SoundSystem>.GetInstance.Play(SoundBindings.Die);
        Singleton<AchievementsManager>.GetInstance.AddProgress(new AchievementCategory {
                Name = "MonsterDeath",
                Details = new System.Collections.Generic.List<AchievementDetail> {
                        new AchievementDetail {
                            FieldName = "KillScarabs",
                            Value = 1
                        }
                    }
            });

        var go = base.DieAndGetCorpse(deathType);
        Destroy(gameObject);
        return go;
    }

    #endregion
    public void ChangeState(System.Type stateType) {
        _stateMachine.ChangeState(stateType);
    }
    #region States
    class ScarabSpawnState : State<ActorScarab> {
        public override void fixedUpdate(ActorScarab actor) {
        }

        public override void updateAnimation(ActorScarab actor) {
            // ClampForever holds normalizedTime at 1 or beyond instead of wrapping, so the check
            // below fires once the climb finishes and then switches to walking.
            actor.AnimationComponent["ClimbOutOfGround"].wrapMode = WrapMode.ClampForever;
            if(actor.AnimationComponent["ClimbOutOfGround"].normalizedTime >= 1.0f) {
                actor._stateMachine.ChangeState<ScarabDefaultState>();
                actor.SetAnimation("Walk");
            }
        }
    }

    class ScarabDefaultState : State<ActorScarab> {
        public override void fixedUpdate(ActorScarab actor) {
            // Squared distances are compared; with AngerDistance 5 the Sphynx is noticed under a
            // squared distance of 25. The rest of this step still runs after the switch.
            if((ActorSphynx.currInstance.transform.position - actor.transform.position).sqrMagnitude < actor.AngerDistance * actor.AngerDistance) {
                actor.ChangeState(typeof(ScarabChaseState));
            }

            // A full WalkForce is added whenever speed is under MaxSpeedTame, so speed can
            // overshoot. With defaults, 1.5 becomes 2.5.
            if(Mathf.Abs(actor.rigidbody.velocity.x) < actor.MaxSpeedTame)
                actor.rigidbody.AddForce(actor.WalkingDirection * actor.WalkForce, 0, 0, ForceMode.VelocityChange);
            // The sign of the wall normal's x points away from the wall, so hitting a wall
            // reverses the walk.
            if(actor.Walker.WallCollision != null)
                actor.WalkingDirection = (int)Mathf.Sign(actor.Walker.WallCollision.Normal.x);
        }

        public override void updateAnimation(ActorScarab actor) {
            actor.SetAnimation("Walk");
        }
    }

    class ScarabChaseState : State<ActorScarab> {
        public override void fixedUpdate(ActorScarab actor) {
            var diff = ActorSphynx.currInstance.transform.position - actor.transform.position;

            actor.WalkingDirection = (int)Mathf.Sign(diff.x);

            var acceleration = actor.MaxSpeedAngry - Mathf.Abs(actor.rigidbody.velocity.x);
            // With defaults (3 and 1), headroom under 1 is added as is, so speed stops at 3;
            // otherwise a full 1 is added.
            var forceAmount = acceleration - actor.WalkForce < 0 ? acceleration : actor.WalkForce;

            // Within half a unit on x the scarab keeps 90% of its velocity each step, so it slows
            // gradually rather than stopping dead.
            if(Mathf.Abs(diff.x) < 0.5f) {
                actor.rigidbody.velocity *= 0.9f;
            } else if(acceleration > 0) {
                actor.rigidbody.AddForce(forceAmount * actor.WalkingDirection, 0, 0, ForceMode.VelocityChange);
            }


            // Going beyond AngerDistance in 3D drops the scarab back to plain walking in its
            // current direction.
            if(diff.sqrMagnitude > actor.AngerDistance * actor.AngerDistance) {
                actor.ChangeState(typeof(ScarabDefaultState));
            }
        }

        public override void updateAnimation(ActorScarab actor) {
            actor.SetAnimation("Walk");
        }
    }
    #endregion
}
