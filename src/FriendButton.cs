/*
 * Fills one friend leaderboard row. SetFriend takes the friend's best score for a level or puzzle
 * board, chosen by the enum type T. It hides the row and returns false when that score is 0;
 * otherwise it sets the name, face and labels and shows the row. The face material and its texture
 * copy are destroyed when replaced or when the object is destroyed.
 */
using UnityEngine;
using System;

public class FriendButton : VALVAVELBehaviour
{
    public UITexture faceTexture;
    public UISprite rankSprite;
    public UILabel orderLabel;
    public UILabel nameLabel;
    public UILabel scoreLabel;

    // The face's own material, with its texture copy; released when replaced or destroyed.
    private Material faceMat1;

    public bool SetFriend<T>(FBFriend friend, T leaderboard, int order) where T : struct, IConvertible
    {
        int score = 0;
        // The enum value, converted to int, indexes the friend's score arrays; level boards hide
        // the medal sprite.
        if (typeof(T) == typeof(LevelName))
        {
            score = friend.levelBestScores[Convert.ToInt32(leaderboard)];
            NGUITools.SetActive(rankSprite.gameObject, false);
        }
        else if (typeof(T) == typeof(PuzzleIdentifier))
        {
            score = friend.puzzleBestScores[Convert.ToInt32(leaderboard)];
			int medalCount = friend.puzzleMedalCounts[Convert.ToInt32(leaderboard)];
			var medalNames = Singleton<PanelManager>.GetInstance.puzzleSummaryPanelController.medalSpriteNames;
			
            // The medal sprite index is the medal count minus one, clamped at 0, so 0 and 1 medals
            // both use the first name.
            rankSprite.spriteName = medalNames[Mathf.Max(0, medalCount - 1)];
        }
        else
        {
            // Any other type leaves score at 0, so the row is hidden below.
            Debug.LogWarning("leaderboard is a " + leaderboard.GetType());
        }

        if (score == 0)
        {
            NGUITools.SetActive(gameObject, false);
            return false;
        }

        name = order.ToString("D2") + friend.name;

        // Image
        Shader faceShader = Shader.Find("Unlit/Transparent Colored");
        if (null != friend.texture && null != faceShader) {
            OnDestroy(); // releases the previous face
            faceMat1 = new Material(faceShader);
            faceMat1.mainTexture = (Texture2D)Instantiate(friend.texture);
            this.faceTexture.material = faceMat1;
            this.faceTexture.color = Color.white;
            Vector3 tempLoc = new Vector3(-50, 0, -.1f);
            this.faceTexture.transform.localPosition = tempLoc;
        }
        // Name and Score
        orderLabel.text = order.ToString();
        // The order label shrinks by 5 per place from 52 at order 1, with a floor of 22; for
        // example, order 3 gives 42, and order 7 and later give 22.
        int labelSize = Mathf.Max(57-(5*order), 22);
        this.orderLabel.transform.localScale = new Vector3(labelSize, labelSize, 1);
        nameLabel.text = friend.name;
        scoreLabel.text = score.ToString();
        // Enable self
        NGUITools.SetActive(this.gameObject, true);
        return true;
    }

    private void OnDestroy()
    {
        if (null != faceMat1)
        {
            Destroy(faceMat1.mainTexture);
            Destroy(faceMat1);
        }
    }
}
