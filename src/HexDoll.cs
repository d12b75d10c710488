/*
 * A spawner that accepts only ghosts as spawns and can be smashed by three attack kinds. Start
 * subscribes to the object's Attackable. A qualifying hit adds one smashed-smashable progress
 * point and one KillHexDolls achievement step, then destroys the doll. Any other death type leaves
 * the doll standing and still listening.
 */
using UnityEngine;

public class HexDoll : Spawner {
	// Use this for initialization
	void Start () {
        GetComponent<Attackable>().OnAttack += Attackable_OnAttack;
	}

    void Attackable_OnAttack(Attackable.AttackInfo attackInfo)
    {
        if (attackInfo.DeathTypeFromAttack == DeathType.CaseyBaton ||
            attackInfo.DeathTypeFromAttack == DeathType.CaseyUpgradedBaton ||
            attackInfo.DeathTypeFromAttack == DeathType.SphynxClaws)
        {
            // Destroy takes effect at frame end, so the doll stops listening first: a second hit in
            // the same frame counts nothing.
            GetComponent<Attackable>().OnAttack -= Attackable_OnAttack;
            Singleton<ProgressManager>.GetInstance.AddProgressValue(ProgressCode.SmashedSmashables, 1);
            Singleton<AchievementsManager>.GetInstance.AddProgress(new AchievementCategory
            {
                Name = "MonsterDeath",
                Details = new System.Collections.Generic.List<AchievementDetail> { 
                new AchievementDetail
                { 
                    FieldName = "KillHexDolls", 
                    Value = 1 
                } }
            });

            Destroy(gameObject);
        }
    }

    protected override void OnSpawn(GameObject spawn)
    {
        base.OnSpawn(spawn);
        // Each spawn must carry an IGhost so it can be bound back to this doll; anything else is
        // reported through UnityTool.Fail after the base spawn handling has already run.
        var ghost = spawn.GetComponentI<IGhost>();
        if (ghost != null)
        {
            ghost.BindToHexDoll(this);
        }
        else
        {
            UnityTool.Fail("Hexdoll '" + name + "' tried to spawn something that wasn't a ghost :/");
        }
    }
}
