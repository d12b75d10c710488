/*
 * Swaps every child renderer between its own shared material and a darkened copy. Awake caches
 * each original under its material name and builds one copy per name from the TheDark resource,
 * keeping the main texture. The caches are static, so all instances share them until
 * SceneLevelRootUnload clears them. Setting isDark applies or restores the swap, and Awake applies
 * it when dark starts true.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TheDark : VALVAVELBehaviour
{
	public bool isDark
	{
		get { return dark; }
		set 
		{ 
			dark = value;
			if(value)
			{
				StartDarken();
			}
			else
			{
				EndDarken();
			}
		}
	}

	Renderer[] origRenderers = null;
	string[] origSharedMaterialNames = null;
	static Material darkMaterial = null;

	static Dictionary<string,Material> lightMaterials = new Dictionary<string, Material>();
	static Dictionary<string,Material> darkMaterials = new Dictionary<string, Material>();

	[SerializeField]
	bool dark = true;

    void SceneLevelRootUnload()
    {
        lightMaterials.Clear();
        darkMaterials.Clear();
    }

	void Awake()
	{
		if(null == darkMaterial)
		{
			darkMaterial = Resources.Load("TheDark") as Material;
		}
		origRenderers = GetComponentsInChildren<Renderer>();
		origSharedMaterialNames = new string[origRenderers.Length];
		for(int i = 0; i < origRenderers.Length; ++i)
		{
			String oriMatName = origRenderers[i].sharedMaterial.name; 

			origSharedMaterialNames[i] = oriMatName;

			// Materials are keyed by name, so different materials with the same name map to
			// whichever was cached first.
			if( !lightMaterials.ContainsKey(oriMatName) )
			{
				lightMaterials[oriMatName] = origRenderers[i].sharedMaterial;
			}
			if( !darkMaterials.ContainsKey(oriMatName) )
			{
				Material newMat = new Material(darkMaterial);
				newMat.mainTexture = origRenderers[i].sharedMaterial.mainTexture;
				newMat.name = "Dark "+oriMatName;

				darkMaterials[ oriMatName ] = newMat;
			}
		}
		if(isDark)
		{
			StartDarken();
		}
	}

	protected void StartDarken()
	{
		for(int i = 0; i < origRenderers.Length; ++i)
		{
			Renderer r = origRenderers[i];
			r.sharedMaterial = darkMaterials[ origSharedMaterialNames[i] ];
		}
	}

	protected void EndDarken()
	{
		for(int i = 0; i < origRenderers.Length && i < origSharedMaterialNames.Length; ++i)
		{
			Renderer r = origRenderers[i];
			string name = origSharedMaterialNames[i];
			// If the caches were cleared, the name is missing and the renderer keeps its current
			// material.
			if(lightMaterials.ContainsKey( name ))
			{
				r.sharedMaterial = lightMaterials[name];
			}
		}
	}
}
