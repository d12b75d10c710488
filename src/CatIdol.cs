/*
 * Selecting an idol switches its target on and every other idol's target off. Selecting the idol
 * that is already selected does nothing.
 */
using UnityEngine;

public class CatIdol : VALVAVELBehaviour
{
    public Switchable ThingToToggle;
	bool _selected = false;

	public void SelectIdol()
	{
		if(_selected)
			return;

		doSwitch(true);

        // re-setting all other idols to False
		foreach (CatIdol idol in FindObjectsOfType(typeof(CatIdol)) as CatIdol[])
		{
			if (idol != this)
				idol.doSwitch(false);
		}
	}

	private void doSwitch(bool on)
	{
		ThingToToggle.Switch(gameObject, on);  
		_selected = on;
	}
}
