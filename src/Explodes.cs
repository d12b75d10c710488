using UnityEngine;

/// <summary>
/// Represents a prop that causes an explosion.
/// </summary>
public class Explodes : VALVAVELBehaviour
{
	public GameObject ExplosionPrefab;
	public ParticleSystem vfxExplosion;
	public bool ExplosionIsNapalm;

	public float ExplosionForce = 500f;
	public float ExplosionForceUp = 700f;
	public float ExplosionRadius = 6f;
	public uint MaxExtraCorpseThrown = 1;
	public bool KillActorsInRange;
	public float KillRadius = 2;
	public bool KillSphynx;

	/// <summary>
	/// Attach to an attack event handler to have the explosion trigger from attacks.
	/// </summary>
	public void Start()
	{
		this.gameObject.IfComponent<Attackable>(x => x.OnAttack += OnAttack);
		this.gameObject.IfComponent<Combustable>(x => x.onIgnite += OnIgnite);
	}

	public void Explode(bool destroyThis = true)
	{
		// Destroy is deferred to end of frame, so the force and kill steps below still read this
		// transform.
		if (destroyThis)
			Destroy(this.gameObject);

		// Either value near zero skips the force pass entirely.
		if (ExplosionRadius > 1e-05f && ExplosionForce > 1e-05f)
			applyExplosionToRBs();
		if (KillActorsInRange && KillRadius > 1e-05f)
			killActorsInRange();

		if (ExplosionPrefab)
			this.InstantiateUnderComponent<SceneLevelRoot>(ExplosionPrefab, this.transform.position, Quaternion.identity);
	}

	private void applyExplosionToRBs()
	{
		int corpseCount = 0;

		// At most MaxExtraCorpseThrown corpses are pushed, in whatever order
		// FindGameObjectsWithTag returns them; zero skips the search.
		if (MaxExtraCorpseThrown > 0)
		{
			GameObject[] corpses = GameObject.FindGameObjectsWithTag("Enemy");
			foreach (GameObject h in corpses)
			{
				if (corpseCount >= MaxExtraCorpseThrown)
					break;

				// Matched by exact instance name, so a renamed or non-clone corpse is ignored.
				if (h.name.Equals("CaseyCorpse(Clone)") || h.name.Equals("MummyCorpse(Clone)"))
				{
					// apply explosion to rigid body by script singleton things. only surbibles!
					h.GetComponentInChildren<Rigidbody>().AddExplosionForce(
						ExplosionForce*30, transform.position, ExplosionRadius, ExplosionForceUp*30);

					++corpseCount;
				}
			}
		}

		// apply explosion to rigid body by script singleton things. only surbibles!
		GameObject[] targets = GameObject.FindGameObjectsWithTag("Explodable");
		// Every Explodable in the scene gets the call; AddExplosionForce itself fades to nothing
		// beyond ExplosionRadius.
		foreach (GameObject h in targets)
			h.GetComponentInChildren<Rigidbody>().AddExplosionForce(
				ExplosionForce*200, transform.position, ExplosionRadius, ExplosionForceUp*200);
	}

	private void killActorsInRange()
	{
		// Uses KillRadius, not ExplosionRadius, so the kill zone and push zone can differ.
		Collider[] colliders = Physics.OverlapSphere(transform.position, KillRadius);
		foreach (Collider hit in colliders)
			hit.gameObject.IfComponent<Actor>(x =>
			{
				// An actor named exactly "Sphynx" is killed here only when KillSphynx is set.
				if (!KillSphynx && x.gameObject.name.Equals("Sphynx"))
					return;

				GameObject corpse = x.DieAndGetCorpse(DeathType.Explosion);
				// The corpse is thrown with the same 30x multiplier as the corpse pass above.
				if (corpse != null)
					corpse.GetComponentInChildren<Rigidbody>().AddExplosionForce(
						ExplosionForce*30, transform.position, ExplosionRadius, ExplosionForceUp*30);
				});
	}

	private void blowhimup(Actor x)
	{
	}

	protected override void OnDrawGizmos()
	{
		UnityEngine.Gizmos.color = Color.yellow;
		UnityEngine.Gizmos.DrawWireSphere(transform.position, ExplosionRadius);

		UnityEngine.Gizmos.color = Color.red;
		UnityEngine.Gizmos.DrawWireSphere(transform.position, KillRadius);
	}

	public void OnAttack(Attackable.AttackInfo attackInfo)
	{
		// Destroy is deferred, so the prop stops listening first: a second hit in the same frame
		// does not explode it again.
		GetComponent<Attackable>().OnAttack -= OnAttack;
		Explode();
	}

	public void OnIgnite()
	{
		Explode();
	}
}
