/*
 * A confirm/cancel dialog that fills its three labels at Start, using default text for any unset
 * string, and forwards the choice to optional callbacks.
 */
using UnityEngine;

public class UIMessageBox : VALVAVELBehaviour {
	
	
	/// <summary>
	/// Callbacks get true for confirm and false for cancel; the value they return is ignored.
	/// </summary>
	public delegate bool Callback(bool result);

	// Public Fields =====================
	public string message;
	public string confirm;
	public string cancel;
	public UILabel labelMessage;
	public UILabel labelConfirm;
	public UILabel labelCancel;
	public UIButton buttonConfirm;
	public UIButton buttonCancel;
	public Callback onConfirm;
	public Callback onCancel;

	// Use this for initialization
	void Start() {
		// Only null triggers the default text, so any other assigned string is shown unchanged.
		if (this.message == null) {
			this.message = "Are you sure?";
		}
		this.labelMessage.text = this.message;
		
		if (this.confirm == null) {
			this.confirm = "Yes";
		}
		this.labelConfirm.text = this.confirm;
		
		if (this.cancel == null) {
			this.cancel = "No";
		}
		this.labelCancel.text = this.cancel;
	}

	// Update is called once per frame
	void Update() {
	}
	
	/// <summary>
	/// Returns true whatever the callback does; ClickCancel mirrors this by returning false.
	/// </summary>
	private bool ClickConfirm() {
		if (this.onConfirm != null) {
			this.onConfirm(true);
		}
		return true;
	}
	
	private bool ClickCancel() {
		if (this.onCancel != null) {
			this.onCancel(false);
		}
		return false;
	}
}
