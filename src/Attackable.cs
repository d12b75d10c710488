using UnityEngine;

/// <summary>
/// Receives weapon hits and passes them to whatever listens on OnAttack.
/// </summary>
public class Attackable : VALVAVELBehaviour
{
	public class AttackInfo
	{
		public int Damage;
		public Vector3 VectorFromEnemy;
		public DeathType DeathTypeFromAttack = DeathType.Impaled;
	}

	public delegate void AttackHandler(AttackInfo attackInfo);

	public event AttackHandler OnAttack;

	public void Attack(AttackInfo attackInfo)
	{
		if (OnAttack != null)
			OnAttack(attackInfo);
	}
}
