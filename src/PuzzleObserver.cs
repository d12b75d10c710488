/*
 * Times one attempt at a puzzle, from the entrance door trigger to either the exit door trigger or
 * the player entering an elevator region. While running it counts Casey deaths and Sphynx injuries
 * through event subscriptions made in Start and removed in OnDestroy. At the end it turns the time
 * and the combined count into a score and a one-to-three medal, then records the result with
 * progress, ranking, the summary panel and reporting, and adds perfect-puzzle achievement progress
 * for a top medal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleObserver : VALVAVELBehaviour
{
	private struct ScoreResults
	{
		public int Medal;

		public int Score;
	}

	[Serializable]
	public class PuzzleScoreRange
	{
		/// <summary>
		/// Target time in seconds; times are multiplied by 1000 to compare with milliseconds.
		/// </summary>
		public float PerfectTime;

		/// <summary>
		/// Allowed deaths plus stuns for the top medal; one more still gives the middle medal.
		/// </summary>
		public int Deaths;
	}

	private const float UPPER_TIME_MULTIPLIER = 1.5f;

	public PuzzleIdentifier puzzleIdentifier;

	public AirlockDoor Entrance;

	public AirlockDoor Exit;

	public Bounds2D ElevatorExit;

	public PuzzleObserver.PuzzleScoreRange PuzzleConfig;

	private int _sphynxStuns;

	private int _caseyDeaths;

	private long _puzzleBeginMS;

	private void Start()
	{
		// The checks form one chain, so only the first failing check is reported.
		if (this.Entrance == null)
		{
			UnityTool.Fail("PuzzleObserver '" + base.name + "' has no entrance binding!", this);
		}
		else if (this.Exit == null && this.ElevatorExit == null)
		{
			UnityTool.Fail("PuzzleObserver '" + base.name + "' has no exit binding!", this);
		}
		else if (this.PuzzleConfig.PerfectTime <= 0f)
		{
			UnityTool.Fail("Enter an appropriate value for PerfectTime.", this);
		}
		else if (this.PuzzleConfig.Deaths < 0)
		{
			UnityTool.Fail("Enter an appropriate value for Deaths.", this);
		}
		this.Entrance.OnTrigger += this.Entrance_OnTrigger;
		if (this.Exit != null)
		{
			this.Exit.OnTrigger += this.Exit_OnTrigger;
		}
		ActorCasey.currInstance.OnDie += this.ActorCasey_OnDie;
		ActorSphynx.currInstance.OnInjure += this.ActorSphynx_OnStun;
	}

	private void FixedUpdate()
	{
		// Checked every tick until the player is inside the region; the check then stops, so the
		// puzzle ends once.
		if (this.ElevatorExit != null && this.ElevatorExit.Contains(ActorCasey.currInstance.transform.position))
		{
			Singleton<GameCamera>.GetInstance.SetBaseController(null);
			base.enabled = false;
			this.endPuzzle();
		}
	}

	private void OnDestroy()
	{
		this.Entrance.OnTrigger -= this.Entrance_OnTrigger;
		if (this.Exit != null)
		{
			this.Exit.OnTrigger -= this.Exit_OnTrigger;
		}
		ActorCasey.currInstance.OnDie -= this.ActorCasey_OnDie;
		ActorSphynx.currInstance.OnInjure -= this.ActorSphynx_OnStun;
	}

	private void ActorCasey_OnDie(object sender, EventArgs e)
	{
		this._caseyDeaths++;
	}

	private void ActorSphynx_OnStun(object sender, EventArgs e)
	{
		this._sphynxStuns++;
	}

	private void Entrance_OnTrigger(object sender, EventArgs e)
	{
		this.startPuzzle();
	}

	private void startPuzzle()
	{
		this._puzzleBeginMS = VALVAVELTime.CurrentJavaTime();
		// Counters restart on each entrance trigger, so re-entering restarts the attempt.
		this._caseyDeaths = 0;
		this._sphynxStuns = 0;
		Singleton<ProgressManager>.GetInstance.StartPuzzle(this.puzzleIdentifier);
		Singleton<PanelManager>.GetInstance.puzzleSummaryPanelController.SetPuzzleObserverState(this);
	}

	private void Exit_OnTrigger(object sender, EventArgs e)
	{
		this.endPuzzle();
	}

	private void endPuzzle()
	{
		// Stuns count against the score and medal the same as deaths, but the summary panel is
		// shown Casey's deaths alone.
		int num = this._caseyDeaths + this._sphynxStuns;
		long time = VALVAVELTime.CurrentJavaTime() - this._puzzleBeginMS;
		PuzzleObserver.ScoreResults scoreResults = PuzzleObserver.computePuzzleResults(num, time, this.PuzzleConfig);
		if (scoreResults.Medal == 3)
		{
			this.AddPuzzleAchievementProgress(this.puzzleIdentifier + "Perfect");
		}
		ProgressManager.PuzzleData puzzleData = new ProgressManager.PuzzleData
		{
			medals = scoreResults.Medal,
			time = time,
			livesUsed = num,
			score = scoreResults.Score
		};
		ProgressManager instance = Singleton<ProgressManager>.GetInstance;
		instance.FinishPuzzle(puzzleData);
		Singleton<RankingManager>.GetInstance.CapturePuzzleScoreFacebook(this.puzzleIdentifier, scoreResults.Medal, instance.GetBestPuzzleScore(this.puzzleIdentifier));
		PuzzleSummaryPanelController puzzleSummaryPanelController = Singleton<PanelManager>.GetInstance.puzzleSummaryPanelController;
		puzzleSummaryPanelController.SetLabelsAndScore(this.puzzleIdentifier, time, this._caseyDeaths, scoreResults.Score, scoreResults.Medal);
		Singleton<PanelManager>.GetInstance.currentPanelController = puzzleSummaryPanelController;
		Singleton<ReportingManager>.GetInstance.ReportFinishPuzzle(this.puzzleIdentifier, this._caseyDeaths, this._sphynxStuns);
	}

	private static PuzzleObserver.ScoreResults computePuzzleResults(int deaths, long time, PuzzleObserver.PuzzleScoreRange puzzleConfig)
	{
		float num = 1000f * puzzleConfig.PerfectTime;
		float num2 = num * UPPER_TIME_MULTIPLIER;
		// Example: PerfectTime 60 gives 60000 ms and an upper bound of 90000; with 1 death and
		// 45000 ms this is 800000 + 99999 * 45000 / 90000, truncated to 849999. Past the upper
		// bound the time part turns negative.
		int num3 = (int)(100000f * (float)(9 - deaths) + 99999f * (num2 - (float)time) / num2);
		if (num3 < 0)
		{
			num3 = 0;
		}
		int medal;
		// A slow run within the death allowance still gets medal 2, since the second branch checks
		// deaths only.
		if ((float)time <= num && deaths <= puzzleConfig.Deaths)
		{
			medal = 3;
		}
		else if (deaths <= puzzleConfig.Deaths + 1)
		{
			medal = 2;
		}
		else
		{
			medal = 1;
		}
		return new PuzzleObserver.ScoreResults
		{
			Score = num3,
			Medal = medal
		};
	}

	private void AddPuzzleAchievementProgress(string detail)
	{
		AchievementsManager instance = Singleton<AchievementsManager>.GetInstance;
		AchievementCategory achievementCategory = new AchievementCategory();
		// Progress is added under the PerfectPuzzles category with a field named after the
		// identifier plus Perfect, such as ThreeAPerfect.
		achievementCategory.Name = "PerfectPuzzles";
		AchievementCategory achievementCategory2 = achievementCategory;
		List<AchievementDetail> list = new List<AchievementDetail>();
		list.Add(new AchievementDetail
		{
			FieldName = detail,
			Value = 1
		});
		achievementCategory2.Details = list;
		instance.AddProgress(achievementCategory);
	}
}
