/*
 * Makes its own Combustable spread, then runs the usual barrel smash and spawn.
 */
using UnityEngine;

[RequireComponent(typeof(Combustable))]
public class IncendiaryBarrel : SpawningBarrel {
  public override void OnAttack(Attackable.AttackInfo attackInfo) {
    gameObject.IfComponent<Combustable>(x => x.Spread());
    base.OnAttack(attackInfo);
  }
}
