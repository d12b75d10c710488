/*
 * Keeps each save slot's game progress in memory and writes it to VALVAVELStore under keys tagged
 * with the slot number. Awake builds one SlotSerializer per slot: three play slots plus a debug
 * slot. Most calls go through the serializer picked by gameSlot, and when gameSlot is out of range
 * they log a warning and return a default. Collected values live in two layers: a level layer that
 * changes during play, and a permanent layer that each save folds the level layer into. Between
 * SetLevel and FinishLevel, StartPuzzle and FinishPuzzle fill puzzleScores; FinishLevel sums those
 * scores and updates the best records, which reach storage only on the next save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is used to save and retrieve the player's progress at runtime.
/// In order to abstract actual saving of the state, the ProgressManager is responsible
/// for managing what data is saved from the actual place store that deals with reading and writing to disk
/// </summary>
public class ProgressManager : Singleton<ProgressManager>
{
	/// <summary>
	/// Raised by SetProgressValue with the code and its new level-layer value, not the sum with the
	/// permanent layer.
	/// </summary>
	public delegate void CollectedDelegate(ProgressCode progressCode, int numCollected);
	public CollectedDelegate OnCollected;

    /// <summary>
    /// Indexes SlotSerializers, so valid values run from 0 up to NUM_GAME_SLOTS, the last index.
    /// </summary>
    public int gameSlot = 0; //The game slot is what we want to save in.
    public const int NUM_GAME_SLOTS = 3; //The number of game save slots we have.
    /// <summary>
    /// With play slots at indexes 0 to 2, this is index 3, the extra entry allocated in
    /// SlotSerializers.
    /// </summary>
    public const int DEBUG_SLOT = NUM_GAME_SLOTS; //This is the game slot that has all content unlocked.

    /*Keys*/
    private const string GAME_SLOT_KEY = "ProgressManager.GAME_SLOT_KEY"; //This key is used to save which of the NUM_SLOTS will be current.

    /*Defaults*/
    public const LevelName DEFAULT_LEVEL = LevelName.Level1;
    public const PuzzleIdentifier DEFAULT_PUZZLE = 0;
    public const int DEFAULT_LIVES = 9;
    public const int DEFAULT_BEST_SCORE = 0;
    public const long DEFAULT_BEST_PLAYTIME = 0;

    //Start timestamp is the timestamp of the current level,
    //it is set when the level is set and used to calculate the time played on the level
    public long startTimestamp;

	/// <summary>
	/// Best results for one level; FinishLevel reads a Time of 0 as no recorded time.
	/// </summary>
	[Serializable]
	public class LevelData
	{
		public bool Unlocked;
		public int Score;
		public long Time;
    }

	/// <summary>
	/// Serves both as the result of one puzzle run passed to FinishPuzzle and as the stored best
	/// record, though SlotSerializer writes only livesUsed, score and time, not medals.
	/// </summary>
	[Serializable]
	public class PuzzleData
	{
		public int medals;
		public int score;
		public long time;
		public int livesUsed;
	}

    /// <summary>
    /// FinishLevel overwrites Score and Time here, and FinishPuzzle replaces the puzzle record; the
    /// GetCurr getters read these.
    /// </summary>
    LevelData TransientLevelData = new LevelData() { Score = 1 }; //used to store level data in memory briefly befor saving and loading
    PuzzleData TransientPuzzleData = new PuzzleData() { score = 1 }; //used to store data in memory briefly befor saving and loading

    /// <summary>
    /// Scores of puzzles started or finished since the last SetLevel; FinishLevel adds up the
    /// values to get the level score.
    /// </summary>
    Dictionary<PuzzleIdentifier, int> puzzleScores = new Dictionary<PuzzleIdentifier, int>();

    SlotSerializer[] SlotSerializers = new SlotSerializer[NUM_GAME_SLOTS + 1]; //the extra slot is the debug slot


    /// <summary>
    /// One slot's state, loaded from VALVAVELStore when constructed and written back by
    /// SaveProgress; the slot number in every key keeps slots from overwriting each other.
    /// </summary>
    [Serializable]
    public class SlotSerializer
    {
        /* Keys - prefs keys constants... */
        const string TIMESTAMP_KEY = "TIMESTAMP_KEY";
        const string LEVEL_KEY = "LEVEL_KEY";
        const string PUZZLE_KEY = "PUZZLE_KEY";
        const string CHECKPOINT_KEY = "CHECKPOINT_KEY";
        const string PLAYTIME_KEY = "PLAYTIME_KEY";
        const string LIVES_KEY = "LIVES_KEY";

        const string UNLOCKED_KEY = "UNLOCKED_KEY";
        const string BESTLiVES_KEY = "BESTLiVES_KEY";
        const string BESTSCORE_KEY = "BESTRANK_KEY";
        const string BESTTIME_KEY = "BESTTIME_KEY";

        private int slotNumber;

        /// <summary>
        /// Both arrays are indexed by casting ProgressCode to int, so that enum's values must run
        /// from 0 up to its count minus one. The constructor loads only collectedPerm, so
        /// collectedLevel starts at zero.
        /// </summary>
        public int[] collectedLevel = new int[Enum.GetValues(typeof(ProgressCode)).Length];
        public int[] collectedPerm = new int[Enum.GetValues(typeof(ProgressCode)).Length];

        /// <summary>
        /// Set in memory by ProgressManager.SaveProgress and never written to storage, so it is
        /// false for every slot after a restart.
        /// </summary>
        public bool IsLastActiveSlot; //denotes the last slot to be loaded(is used to check if the player has started a game)
        public LevelData[] bestlevelData = new LevelData[Enum.GetNames(typeof(LevelName)).Length];
        public PuzzleData[] bestPuzzleData = new PuzzleData[Enum.GetNames(typeof(PuzzleIdentifier)).Length];
        public long timestamp;
        public LevelName level;
        public PuzzleIdentifier puzzle;
        public long playTime;
        public int checkpointID;
        public int lives;

        /// <summary>
        /// These follow the current level and puzzle, so changing level or puzzle changes which
        /// record they return.
        /// </summary>
        public LevelData BestLevelData { get { return bestlevelData[(int)level]; } }
        public PuzzleData BestPuzzleData { get { return bestPuzzleData[(int)puzzle]; } }

        /// <summary>
        /// Each field falls back to its default when its key is absent; for slot 1, level reads
        /// "SlotSerializer.PermaLEVEL_KEY.1" and gets Level1 if nothing is stored.
        /// </summary>
        public SlotSerializer(int slotNumber)
        {
            //Load from storage if on the device
            this.slotNumber = slotNumber;
            timestamp = VALVAVELStore.GetLong(PrefPermaKey(TIMESTAMP_KEY), 0); //0 is a flag for unused slot...
            level = (LevelName)VALVAVELStore.GetInt(PrefPermaKey(LEVEL_KEY), (int)LevelName.Level1); //level defaults to the first level
            puzzle = (PuzzleIdentifier)VALVAVELStore.GetInt(PrefPermaKey(PUZZLE_KEY), (int)PuzzleIdentifier.None); //puzzle defaults to 0
            playTime = VALVAVELStore.GetLong(PrefPermaKey(PLAYTIME_KEY), 0);
            // Checkpoint and lives use the level-key prefix; every other field here uses the
            // permanent prefix.
            checkpointID = VALVAVELStore.GetInt(PrefLevelKey(CHECKPOINT_KEY), 0);
            lives = VALVAVELStore.GetInt(PrefLevelKey(LIVES_KEY), DEFAULT_LIVES);

            //Permanent progress values
            foreach(ProgressCode code in Enum.GetValues(typeof(ProgressCode)))
            {
                collectedPerm[(int)code] = VALVAVELStore.GetInt(PrefPermaKey(code.ToString()), 0);
            }

            // Per-level keys append the enum name, so UNLOCKED_KEY for Level1 becomes
            // "UNLOCKED_KEYLevel1" before the prefix and slot number are added.
            foreach (LevelName mode in Enum.GetValues(typeof(LevelName)))
            {
                LevelData levelData = new LevelData();
                levelData.Unlocked = VALVAVELStore.GetBool(PrefPermaKey(UNLOCKED_KEY + mode), false); //false is a flag for unused slot...
                levelData.Score = VALVAVELStore.GetInt(PrefPermaKey(BESTSCORE_KEY + mode), DEFAULT_BEST_SCORE);
                levelData.Time = VALVAVELStore.GetLong(PrefPermaKey(BESTTIME_KEY + mode), DEFAULT_BEST_PLAYTIME);
                bestlevelData[(int)mode] = levelData;
            }
            foreach (PuzzleIdentifier identifier in Enum.GetValues(typeof(PuzzleIdentifier)))
            {
                PuzzleData puzzleData = new PuzzleData();
                puzzleData.livesUsed = VALVAVELStore.GetInt(PrefPermaKey(BESTLiVES_KEY + identifier), 0);
                puzzleData.score = VALVAVELStore.GetInt(PrefPermaKey(BESTSCORE_KEY + identifier), DEFAULT_BEST_SCORE);
                puzzleData.time = VALVAVELStore.GetLong(PrefPermaKey(BESTTIME_KEY + identifier), DEFAULT_BEST_PLAYTIME);
                bestPuzzleData[(int)identifier] = puzzleData;
            }
        }

        /// <summary>
        /// Sets every field to its default and swaps the best records for fresh ones (unlocked
        /// false, scores and times 0), then saves at once so storage matches memory.
        /// </summary>
        public void ClearProgress()
        {
            timestamp = 0;
            level = LevelName.Level1;
            puzzle = PuzzleIdentifier.None;
            playTime = 0;
            checkpointID = 0;
            lives = DEFAULT_LIVES;

            foreach (ProgressCode code in Enum.GetValues(typeof(ProgressCode)))
            {
                collectedPerm[(int)code] = 0;
                collectedLevel[(int)code] = 0;
            }

            foreach (LevelName mode in Enum.GetValues(typeof(LevelName)))
            {
                bestlevelData[(int)mode] = new LevelData();
            }
            foreach (PuzzleIdentifier identifier in Enum.GetValues(typeof(PuzzleIdentifier)))
            {
                bestPuzzleData[(int)identifier] = new PuzzleData();
            }
            SaveProgress();
        }

        public void SaveProgress()
        {
            VALVAVELStore.SetLong(PrefPermaKey(TIMESTAMP_KEY), timestamp);
            VALVAVELStore.SetInt(PrefPermaKey(LEVEL_KEY), (int)level);
            VALVAVELStore.SetInt(PrefPermaKey(PUZZLE_KEY), (int)puzzle);
            VALVAVELStore.SetLong(PrefPermaKey(PLAYTIME_KEY), playTime);
            VALVAVELStore.SetInt(PrefLevelKey(CHECKPOINT_KEY), checkpointID);
            VALVAVELStore.SetInt(PrefLevelKey(LIVES_KEY), lives);

           // Folds the level layer into the permanent one: permanent 5 plus level 2 stores 7 and
           // zeroes the level value, so a second save adds nothing and nothing is counted twice.
           foreach (ProgressCode code in Enum.GetValues(typeof(ProgressCode)))
            {
                SetPermanentProgressValue(code, GetAggregateValue(code));
            }

            foreach (LevelName mode in Enum.GetValues(typeof(LevelName)))
            {
                VALVAVELStore.SetBool(PrefPermaKey(UNLOCKED_KEY + mode), bestlevelData[(int)mode].Unlocked);
                VALVAVELStore.SetInt(PrefPermaKey(BESTSCORE_KEY + mode), bestlevelData[(int)mode].Score);
                VALVAVELStore.SetLong(PrefPermaKey(BESTTIME_KEY + mode), bestlevelData[(int)mode].Time);
            }

            foreach (PuzzleIdentifier identifier in Enum.GetValues(typeof(PuzzleIdentifier)))
            {
                VALVAVELStore.SetInt(PrefPermaKey(BESTLiVES_KEY + identifier), bestPuzzleData[(int)identifier].livesUsed);
                VALVAVELStore.SetInt(PrefPermaKey(BESTSCORE_KEY + identifier), bestPuzzleData[(int)identifier].score);
                VALVAVELStore.SetLong(PrefPermaKey(BESTTIME_KEY + identifier), bestPuzzleData[(int)identifier].time);
            }

            VALVAVELStore.Save();
        }

		/// <summary>
		/// Changes memory only; the value reaches storage when SaveProgress folds it into the
		/// permanent layer.
		/// </summary>
		public void SetLevelValue(ProgressCode progressCode, int value)
		{
			collectedLevel[(int)progressCode] = value;
		}

		/// <summary>
		/// Replaces the permanent value outright and zeroes the level value, both in memory and
		/// under the level-prefixed key in the store.
		/// </summary>
		public void SetPermanentProgressValue(ProgressCode progressCode, int value)
		{
			VALVAVELStore.SetInt(PrefPermaKey(progressCode.ToString()), value);
			collectedPerm[(int)progressCode] = value;
            VALVAVELStore.SetInt(PrefLevelKey(progressCode.ToString()), 0);
            collectedLevel[(int)progressCode] = 0;
        }

		/// <summary>
		/// For example, level 2 plus permanent 5 gives 7.
		/// </summary>
		public int GetAggregateValue(ProgressCode progressCode)
		{
			return collectedLevel[(int)progressCode] + collectedPerm[(int)progressCode];
		}

		public int GetLevelValue(ProgressCode progressCode)
		{
			return collectedLevel[(int)progressCode];
		}

		public int GetPermanentValue(ProgressCode progressCode)
		{
			return collectedPerm[(int)progressCode];
		}

        /// <summary>
        /// For example, CHECKPOINT_KEY in slot 0 gives "SlotSerializer.LevelCHECKPOINT_KEY.0".
        /// </summary>
        private string PrefLevelKey(string rawKey)
        {
            return "SlotSerializer.Level" + rawKey + "." + slotNumber;
        }
        private string PrefPermaKey(string rawKey)
        {
            return "SlotSerializer.Perma" + rawKey + "." + slotNumber;
        }
    }

    /// <summary>
    /// Returns early when SingletonFailure() is true, leaving the serializers unbuilt. Otherwise it
    /// restores the last used slot, or 0 if none was stored, and builds all four serializers from
    /// storage.
    /// </summary>
    void Awake()
    {
        if (SingletonFailure())
        { return; }
        gameSlot = VALVAVELStore.GetInt(GAME_SLOT_KEY, 0);
        for (int slot = 0; slot < SlotSerializers.Length; slot++)
        {
            SlotSerializers[slot] = new SlotSerializer(slot);
        }
    }

    /// <summary>
    /// With four serializers, slots 0 to 3 are valid, so -1 or 4 returns true.
    /// </summary>
    public bool InvalidGameSlot()
    {
        return gameSlot >= SlotSerializers.Length || gameSlot < 0;
    }

    #region API
    #region Load and Save Play Progress
    /// <summary>
    /// This methods save all progress to persistant data...
    /// call when app is backgrounded... when making changes to slot serializer...
    /// </summary>
    public void SaveProgress(bool saveTimeSlot = true)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("SaveProgress() called for invalid game slot:" + gameSlot); return; }
        VALVAVELStore.SetInt(GAME_SLOT_KEY, gameSlot);

        if (saveTimeSlot)
        { (SlotSerializers[gameSlot].timestamp) = VALVAVELTime.CurrentJavaTime(); }
        SlotSerializers[gameSlot].SaveProgress();
        foreach (SlotSerializer ss in SlotSerializers)
        {
            // Compares by reference, so the flag is true for the current slot only.
            if (ss == SlotSerializers[gameSlot])
                ss.IsLastActiveSlot = true;
            else
                ss.IsLastActiveSlot = false;
        }
        VALVAVELStore.Save();
    }
    #endregion

	#region Progress and minigame Helpers
	/// <summary>
	/// Makes the puzzle current, so BestPuzzleData and FinishPuzzle refer to it. The 0 entry makes
	/// a puzzle that is never finished count as zero in the level total.
	/// </summary>
	public void StartPuzzle(PuzzleIdentifier puzzle)
	{
        if (InvalidGameSlot())
        { Debug.LogWarning("StartPuzzle() called for invalid game slot:" + gameSlot); return; }
        SlotSerializers[gameSlot].puzzle = puzzle;
        puzzleScores[puzzle] = 0;
	}

    /// <summary>
    /// Starts a level run: empties puzzleScores, restarts the MsPlayedOnLevel timer, marks the
    /// level unlocked and saves the slot, which also folds any level-layer progress into the
    /// permanent layer.
    /// </summary>
    public void SetLevel(LevelName level)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("SetLevel() called for invalid game slot:" + gameSlot); return; }
        puzzleScores = new Dictionary<PuzzleIdentifier, int>();
        startTimestamp = VALVAVELTime.CurrentJavaTime();
        VALVAVELStore.SetInt(GAME_SLOT_KEY, gameSlot); //save last used gameslot
        // Must come before BestLevelData is used, since that property indexes by the current
        // level.
        SlotSerializers[gameSlot].level = level;
        SlotSerializers[gameSlot].BestLevelData.Unlocked = true;
        SlotSerializers[gameSlot].SaveProgress();
    }

    public LevelName GetLevel()
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetLevel() called for invalid game slot:" + gameSlot); return LevelName.MainMenu; }
        return SlotSerializers[gameSlot].level;
    }

    /// <summary>
    /// If SetLevel has not run, startTimestamp is 0 and the result is the whole CurrentJavaTime
    /// value.
    /// </summary>
    public long MsPlayedOnLevel()
    {
        return VALVAVELTime.CurrentJavaTime() - startTimestamp;
    }

    /// <summary>
    /// Changes memory only until the next save.
    /// </summary>
    public void SetLives(int lives)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("SetLives() called for invalid game slot:" + gameSlot); return; }
        SlotSerializers[gameSlot].lives = lives;
    }

    public int GetLives()
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetLives() called for invalid game slot:" + gameSlot); return DEFAULT_LIVES; }
        return SlotSerializers[gameSlot].lives;
    }
    #endregion

    #region ProgressValue Management
    /// <summary>
    /// This method checks the aggregate progress value(level + perm) for the given code
    /// 0 indicates no progres
    /// </summary>
    /// <returns>Whether there is any progress.</returns>
    /// <param name="code">Code.</param>
    public bool HasCollected(ProgressCode code)
    {
        return GetAggregateProgressValue(code) != 0;
    }

    /// <summary>
    /// Sets the progress value for the passed code to passed value.
    /// </summary>
    /// <param name="code">Code.</param>
    /// <param name="value">Value.</param>
    public void SetProgressValue(ProgressCode code, int value)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("SetProgressValue( " + code + ", " + value + " ) called for invalid game slot:" + gameSlot); return; }
        SlotSerializers[gameSlot].SetLevelValue(code, value);

		if(OnCollected != null)
		{
			OnCollected((ProgressCode)code, value);
		}
    }

    public void SetPermanentProgressValue(ProgressCode code, int value)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("SetPermanentProgressValue( " + code + ", " + value + " ) called for invalid game slot:" + gameSlot); return; }
        SlotSerializers[gameSlot].SetPermanentProgressValue(code, value);
    }

    /// <summary>
    /// Adds to the level layer only: level 2 plus 3 gives 5, and the permanent value stays the
    /// same.
    /// </summary>
    public void AddProgressValue(ProgressCode code, int value)
    {
        SetProgressValue(code, SlotSerializers[gameSlot].GetLevelValue(code) + value);
    }

    public int GetLevelProgressValue(ProgressCode code)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetLevelProgressValue( " + code + " ) called for invalid game slot:" + gameSlot); return 0; }
        return SlotSerializers[gameSlot].GetLevelValue(code);
    }

    /// <summary>
    /// Both parts return 0 for an invalid slot, so the sum is 0 too.
    /// </summary>
    public int GetAggregateProgressValue(ProgressCode code)
    {
        return GetLevelProgressValue(code) + GetPermanentProgressValue(code);
    }

    public int GetPermanentProgressValue(ProgressCode code)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetPermanentProgressValue( " + code + " ) called for invalid game slot:" + gameSlot); return 0; }
        return SlotSerializers[gameSlot].GetPermanentValue(code);
    }


    #endregion

    #region Checcpoint
    /// <summary>
    /// Changes memory only until the next save.
    /// </summary>
    public void SetCheckpointID(int checkpointID)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("SetCheckpointID() called for invalid game slot:" + gameSlot); return;}

        SlotSerializers[gameSlot].checkpointID = checkpointID;
    }

    public int GetCheckpointID()
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetCheckpointID() called for invalid game slot:" + gameSlot); return 0; }

        return SlotSerializers[gameSlot].checkpointID;
    }
        #endregion

    /// <summary>
    /// 0 means the slot has not been saved with a timestamp, as the constructor and ClearProgress
    /// both default to 0.
    /// </summary>
    public long GetLastSavedTimestamp()
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetTimestamp() called for invalid game slot:" + gameSlot); return 0; }
        return SlotSerializers[gameSlot].timestamp;
    }

    public long GetTimePlayed()
    {
        return SlotSerializers[gameSlot].playTime;
    }



    #region Post Game Statistics
    /// <summary>
    /// Keeps only a higher score: best 40 and new 55 gives 55, but a new 30 leaves 40. The best
    /// record's time and livesUsed are not changed here. The current puzzle picks both the best
    /// record and the puzzleScores entry, so it is reset to None only at the end.
    /// </summary>
    public void FinishPuzzle(PuzzleData puzzleData)
    {
        if (SlotSerializers[gameSlot].BestPuzzleData.score < puzzleData.score)
        {
            SlotSerializers[gameSlot].BestPuzzleData.score = puzzleData.score;
        }
        TransientPuzzleData = puzzleData;

        puzzleScores[SlotSerializers[gameSlot].puzzle] = puzzleData.score;

        SlotSerializers[gameSlot].puzzle = PuzzleIdentifier.None;
    }

    public long GetCurrLevelTime()
    {
        return TransientLevelData.Time;
    }

    public int GetCurrLevelScore()
    {
        return TransientLevelData.Score;
    }

    public bool GetLevelUnlocked(LevelName levelName)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetLevelUnlocked( " + levelName + " ) called for invalid game slot:" + gameSlot); return false; }
        return SlotSerializers[gameSlot].bestlevelData[(int)levelName].Unlocked;
    }

    public int GetCurrPuzzleScore()
    {
        return TransientPuzzleData.score;
    }

    public long GetCurrPuzzleTime()
    {
        return TransientPuzzleData.time;
    }

    public int GetCurrPuzzleMedals()
    {
        return TransientPuzzleData.medals;
    }

    public int GetBestLevelScore(LevelName levelName)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetLevelBestScore( " + levelName + " ) called for invalid game slot:" + gameSlot); return 0; }
        return SlotSerializers[gameSlot].bestlevelData[(int)levelName].Score;
    }

    public long GetBestLevelTime(LevelName levelName)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetLevelBestTime( " + levelName + " ) called for invalid game slot:" + gameSlot); return 0; }
        return SlotSerializers[gameSlot].bestlevelData[(int)levelName].Time;
    }

    public int GetBestPuzzleScore(PuzzleIdentifier puzzleIdentifier)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetBestPuzzleScore( " + puzzleIdentifier + " ) called for invalid game slot:" + gameSlot); return 0; }
        return SlotSerializers[gameSlot].bestPuzzleData[(int)puzzleIdentifier].score;
    }

    public long GetBestPuzzleTime(PuzzleIdentifier puzzleIdentifier)
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("GetBestPuzzleTime( " + puzzleIdentifier + " ) called for invalid game slot:" + gameSlot); return 0; }
        return SlotSerializers[gameSlot].bestPuzzleData[(int)puzzleIdentifier].time;
    }
    #endregion

    /// <summary>
    /// Checks its own argument rather than gameSlot. Clearing the current slot switches gameSlot to
    /// 0 in memory; GAME_SLOT_KEY is rewritten at the next SaveProgress or SetLevel.
    /// </summary>
    public void ClearProgress(int forGameSlot)
    {
        if (forGameSlot >= SlotSerializers.Length || forGameSlot < 0)
        { Debug.LogWarning("ClearProgress() called for invalid game slot:" + forGameSlot); return; }

        SlotSerializers[forGameSlot].ClearProgress();
        if (forGameSlot == gameSlot)
        { gameSlot = 0; }
    }

     /// <summary>
     /// Rebuilds the slot from stored values, dropping unsaved changes; level-layer values return
     /// to zero because the constructor doesn't load them, and the checkpoint is set to 0 in
     /// memory.
     /// </summary>
     public void ResetLevel()
    {
        if (InvalidGameSlot())
        { Debug.LogWarning("RevertLevel() called for invalid game slot:" + gameSlot); return; }

        SlotSerializers[gameSlot] = new SlotSerializer(gameSlot);
        SlotSerializers[gameSlot].checkpointID = 0;
    }

    /// <summary>
    /// Puzzle scores of 100 and 50 give a level score of 150, which replaces the best only if
    /// higher. For time, lower is better and 0 means no record: with best 0, a 90000 run is kept; a
    /// later 80000 replaces it, but 95000 does not. The run time is added to playTime; nothing is
    /// stored until the next save.
    /// </summary>
    public void FinishLevel()
    {
        TransientLevelData.Score = 0;
        foreach (int puzzlePoints in puzzleScores.Values)
        {
            TransientLevelData.Score += puzzlePoints;
        }
       if(SlotSerializers[gameSlot].BestLevelData.Score < TransientLevelData.Score)
        {
            SlotSerializers[gameSlot].BestLevelData.Score = TransientLevelData.Score;
        }
        TransientLevelData.Time = MsPlayedOnLevel();
        if (SlotSerializers[gameSlot].BestLevelData.Time > TransientLevelData.Time || SlotSerializers[gameSlot].BestLevelData.Time == 0)
        {
            SlotSerializers[gameSlot].BestLevelData.Time = TransientLevelData.Time;
        }
        SlotSerializers[gameSlot].playTime += TransientLevelData.Time;
    }
    #endregion//API
}
