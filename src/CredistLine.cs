/*
 * Sets a credits line's text, and for heading kinds h1, h2 and h3 also its scale; any other kind
 * keeps the prefab's scale.
 */
using UnityEngine;

class CredistLine : VALVAVELBehaviour {
	public UILabel label;
	public void SetText(string text,string head)
	{
		label.text = text;
		switch(head)
		{
		case "h1":
			label.transform.localScale = new Vector3(47f,47f,0f);
			break;
		case "h2":
			label.transform.localScale = new Vector3(37f,37f,0f);
			break;
		case "h3":
			label.transform.localScale = new Vector3(27f,27f,0f);
			break;
		}
	}
}
