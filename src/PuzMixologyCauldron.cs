/*
 * Tracks which named ingredients reach the cauldron, splashing on each, and runs two one-shot
 * events: the first four bring the Sphynx to a warp point and reveal the hairball, then adding the
 * hairball switches the shard mover.
 */
using UnityEngine;

public class PuzMixologyCauldron : DoorTarget {
public bool CrushedScarab,MummyPrincessHead,OunceOfOoze,DrownedRat,Hairball,EventHairball,EventShardDrop;
public TriggerBanter BanterHairball;
public GameObject goHairball,goSphynxWarp;
public ParticleSystem vfxSplash;
public SwitchableMover goShard;
 
	[SoundNameAttribute] public string SplashSound;

/// <summary>
/// Names must match exactly; other names still splash and return true.
/// </summary>
public bool AcceptIngredient(PuzMixologyItem item){
		if(item.gameObject.name.Equals("Crushed Scarab Juice")){
			CrushedScarab = true;
		}
		if(item.gameObject.name.Equals("Mummified Princess Head")){
			MummyPrincessHead = true;
		}
		if(item.gameObject.name.Equals("Ounce of Slime")){
			OunceOfOoze = true;
		}
		if(item.gameObject.name.Equals("Drowned Rat")){
			DrownedRat = true;
		}	
		if(item.gameObject.name.Equals("Hairball")){
			Hairball = true;
		}	
	
		Singleton<SoundSystem>.GetInstance.Play(SplashSound);
	
	  	vfxSplash.Play();
	 
		CheckMixEvents();
		
		return true;
}

protected void CheckMixEvents(){
	if(CrushedScarab&&MummyPrincessHead&&OunceOfOoze&&DrownedRat&&!EventHairball){
		GameObject.Find("Sphynx").transform.position = goSphynxWarp.transform.position;
		BanterHairball.BeginTalk();
		goHairball.SetActive(true);
		EventHairball = true;
	}else if(CrushedScarab&&MummyPrincessHead&&OunceOfOoze&&DrownedRat&&Hairball&&EventHairball&&!EventShardDrop){
			goShard.Switch(gameObject,true);
			EventShardDrop = true;
	}
}

}
