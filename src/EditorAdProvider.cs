/*
 * Never presents an interstitial; adStatus changes only through ReceiveEditorAdProviderResponse,
 * where any text but the successful response means unsuccessful.
 */
using UnityEngine;

public class EditorAdProvider : AdProvider
{
	public override bool PresentInterstitial ()
	{
		return false;
	}
	
	public void  ReceiveEditorAdProviderResponse(string response)
	{
		if(SUCCESSFUL_RESPONSE == response)
		{
			adStatus = AdStatus.Successful;	
		}
		else
		{
			adStatus = AdStatus.Unsuccessful;	
		}
	}
}
