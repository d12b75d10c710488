/*
 * Each NGUI event handler passes the matching sound name to the SoundSystem singleton.
 * SoundSystem.Play returns at once on a null or empty name, and also while muted, so fields left
 * empty stay silent.
 */
using UnityEngine;

/// Plays the configured sounds in response to NGUI hover, press, click,
/// select and drop events on the object this script is attached to.
public class NGUISound : VALVAVELBehaviour
{
	[SoundName] public string HoverOverSound   = string.Empty;
	[SoundName] public string HoverOutSound    = string.Empty;
	[SoundName] public string PressDown        = string.Empty;
	[SoundName] public string PressUp          = string.Empty;
	[SoundName] public string Click            = string.Empty;
	[SoundName] public string DoubleClick      = string.Empty;
	[SoundName] public string Selected         = string.Empty;
	[SoundName] public string Deselected       = string.Empty;
	[SoundName] public string DragDrop         = string.Empty;
	
	/// <summary>
	/// One handler covers both edges; the flag chooses the over or out sound.
	/// </summary>
	private void OnHover(bool isOver)
    {   
		Singleton<SoundSystem>.GetInstance.Play(isOver ? HoverOverSound : HoverOutSound);
	}
	
	/// <summary>
	/// isDown chooses between the press-down and press-up sounds.
	/// </summary>
	private void OnPress(bool isDown)
	{
		Singleton<SoundSystem>.GetInstance.Play(isDown ? PressDown : PressUp);
	}
	
	private void OnClick()
	{
		Singleton<SoundSystem>.GetInstance.Play(Click);
	}
	
	private void OnDoubleClick()
	{
		Singleton<SoundSystem>.GetInstance.Play(DoubleClick);
	}
	
	private void OnSelect(bool selected)
	{
		Singleton<SoundSystem>.GetInstance.Play(selected ? Selected : Deselected);
	}
	
	/// <summary>
	/// The dragged object is ignored; every drop plays the same sound.
	/// </summary>
	private void OnDrop(GameObject drag)
	{
		Singleton<SoundSystem>.GetInstance.Play(DragDrop);
	}
}
