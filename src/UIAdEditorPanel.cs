/*
 * Panel that hides itself on Awake and, when clicked, tells AdManager the ad succeeded, then hides
 * again.
 */
using UnityEngine; using System.Collections;
public class UIAdEditorPanel : Singleton<UIAdEditorPanel> {
private void Awake () { if (SingletonFailure ()) { return; } NGUITools.SetActive (gameObject, false); }
public void Open () { NGUITools.SetActive (gameObject, true); }
public void Close () { NGUITools.SetActive (gameObject, false); }
/// <summary>
/// No error is raised if nothing handles the message.
/// </summary>
private void OnClick () { Singleton<AdManager>.GetInstance.BroadcastMessage ("ReceiveEditorAdProviderResponse", "successful", SendMessageOptions.DontRequireReceiver); Close (); } }
