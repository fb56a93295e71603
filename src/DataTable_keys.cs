/// <summary>
/// Collects string names in nested static classes grouped by table: most groups carry a TableName
/// or EntryName plus field names prefixed with an underscore. Most fields named _X hold the string
/// X, and the exceptions are noted at their lines. The fields are static strings rather than const,
/// so they cannot serve as switch case labels or attribute arguments. The same value, such as
/// Locked or Unlocked, can appear in several groups, so only the enclosing class tells them apart.
/// </summary>
public static class DataTable_KEYS
{
    #region SettingsTable
    /// <summary>
    /// Graphics, Audio, Langauge, Version and Streaming each pair an EntryName with their field
    /// names under one TableName.
    /// </summary>
    public static class Settings
    {
        public static string TableName = "Settings";
        #region Settings_Groups
        public static class Graphics
        {
            public static string EntryName = "Graphics";

            public static string _IsFullscreen = "IsFullscreen";

            /// <summary>
            /// The resolution has three keys: an index and a separate width and height.
            /// </summary>
            public static string _ResolutionIndex = "ResolutionIndex";
            public static string _ResolutionWidth = "ResolutionWidth";
            public static string _ResolutionHeight = "ResolutionHeight";
        }

        /// <summary>
        /// Audio has three separate volume keys: master, sound and music.
        /// </summary>
        public static class Audio
        {
            public static string EntryName = "Audio";

            public static string _MasterVolume = "MasterVolume";
            public static string _SoundVolume = "SoundVolume";
            public static string _MusicVolume = "MusicVolume";
        }

        public static class Langauge
        {
            public static string EntryName = "Language";
            public static string _LanguageID = "LanguageID";
        }

        /// <summary>
        /// Here the entry name and its single field both hold the string Version.
        /// </summary>
        public static class Version
        {
            public static string EntryName = "Version";
            public static string _Version = "Version";
        }

        public static class Streaming
        {
            public static string EntryName = "Streaming";
            /// <summary>
            /// Unlike the field name, this value starts in lower case: channel.
            /// </summary>
            public static string _Channel = "channel";
        }
        #endregion
    }
    #endregion

    #region CharacterTable
    /// <summary>
    /// Character has an EntryName but no TableName, unlike the surrounding table groups.
    /// </summary>
    public static class Character
    {
        /// <summary>
        /// Keys fall into four commented groups; health and energy each have separate Max and
        /// Current keys.
        /// </summary>
        public static string EntryName = "Character";
        //General Data
        public static string _Name = "Name";
        public static string _Description = "Description";

        //Appearance
        public static string _Sprite = "Sprite";
        public static string _Prefab = "Prefab";

        //Player Status
        public static string _MaxHealth = "MaxHealth";
        public static string _CurrentHealth = "CurrentHealth";
        public static string _MaxEnergy = "MaxEnergy";
        public static string _CurrentEnergy = "CurrentEnergy";
        public static string _MaxJumps = "MaxJumps";
        public static string _Chips = "Chips";
        public static string _Balls = "Balls";

        // Ingame status
        public static string _KickStrength = "KickStrength";
        public static string _PowerLoadingSpeed = "PowerLoadingSpeed";
        /// <summary>
        /// This value contains a space, Crit Chance, unlike the field name.
        /// </summary>
        public static string _Crit_Chance = "Crit Chance";
        public static string _Dodge = "Dodge";
        public static string _Luck = "Luck";
        /// <summary>
        /// _MaxChipCount also appears in Balls.Ball with the same value.
        /// </summary>
        public static string _MaxChipCount = "MaxChipCount";
        public static string _MaxBallCount = "MaxBallCount";
        public static string _MaxInventoryCount = "MaxInventoryCount";
        public static string _Variant = "Variant";
    }
    #endregion

    #region ChipTable
    public static class Chips
    {
        /// <summary>
        /// Chips groups a single entry, Chip, under its own TableName.
        /// </summary>
        public static string TableName = "Chips";
        #region Chip_Groups
        public static class Chip
        {
            public static string EntryName = "Chip";

            public static string _Prefab = "Prefab";
            public static string _Name = "Name";
            public static string _Description = "Description";
            public static string _Rarity = "Rarity";
            public static string _Sprite = "Sprite";

            /// <summary>
            /// These stat keys, like _Prefab, _Cost and _IsMergable above, repeat with identical
            /// values in BallChip and Ball.
            /// </summary>
            public static string _StatNames = "StatNames";
            public static string _StatUpgradeValue = "StatUpgradeValue";
            public static string _UpgradeValueByLevelUpRarity = "UpgradeValueByLevelUpRarity";
            public static string _Cost = "Cost";
            public static string _IsMergable = "IsMergable";

            // Fields to pass through to character stats
            public static string _CharacterStat = "CharacterStat";
            public static string _StatTypes = "StatTypes";

        }
        #endregion

    }
    #endregion

    #region BallChipTable
    public static class BallChips
    {
        public static string TableName = "BallChips";
        #region Chip_Groups
        /// <summary>
        /// BallChip, unlike Chip, has no EntryName and omits _CharacterStat and _StatTypes.
        /// </summary>
        public static class BallChip
        {
            public static string _Prefab = "Prefab";
            public static string _Name = "Name";
            public static string _Description = "Description";
            public static string _Rarity = "Rarity";
            public static string _Sprite = "Sprite";

            public static string _StatNames = "StatNames";
            public static string _StatUpgradeValue = "StatUpgradeValue";
            public static string _UpgradeValueByLevelUpRarity = "UpgradeValueByLevelUpRarity";
            public static string _Cost = "Cost";
            public static string _IsMergable = "IsMergable";
        }
        #endregion

    }
    #endregion

    #region GameTable
    public static class Game
    {
        public static string TableName = "Game";
        #region Game_Groups
        /// <summary>
        /// GameRunState is the largest Game group, with eleven keys besides EntryName.
        /// </summary>
        public static class GameRunState
        {
            public static string EntryName = "GameRunState";
            public static string _Biotop = "Biotop";
            public static string _PlayTime = "PlayTime";
            public static string _Ongoing = "Ongoing";
            /// <summary>
            /// This value contains a space: Stage Finished.
            /// </summary>
            public static string _StageFinished = "Stage Finished";
            /// <summary>
            /// Current and last stage positions are each split into separate X and Y keys, four
            /// keys in all.
            /// </summary>
            public static string _CurrentStageX = "CurrentStageX";
            public static string _CurrentStageY = "CurrentStageY";
            public static string _LastStageX = "LastStageX";
            public static string _LastStageY = "LastStageY";
            public static string _NextStage = "NextStage";
            public static string _NextStageCreated = "NextStageCreated";
            public static string _ClearedBiotopes = "ClearedBiotopes";
        }

        /// <summary>
        /// Map defines only an EntryName, with no field names.
        /// </summary>
        public static class Map
        {
            public static string EntryName = "Map";
        }

        /// <summary>
        /// Storage, new items, their count and money each get their own key.
        /// </summary>
        public static class Inventory
        {
            public static string EntryName = "Inventory";
            public static string _Storage = "Storage";
            public static string _NewItems = "NewItems";

            public static string _Money = "Money";
            public static string _NewItemsCount = "NewItemsCount";

        }

        /// <summary>
        /// Four scaling keys: hit points, rage mode timer, damage and attack cooldown.
        /// </summary>
        public static class Difficulty
        {
            public static string EntryName = "Difficulty";
            public static string _HpScaling = "HpScaling";
            public static string _RageModeTimerScaling = "RageModeTimerScaling";
            public static string _DmgScaling = "DmgScaling";
            public static string _AttackCooldownScaling = "AttackCooldownScaling";
        }
        #endregion
    }
    #endregion

    #region GameProgressionTable
    /// <summary>
    /// Five groups here pair a Locked and an Unlocked key: Balls, CharChips, BallChips, Characters
    /// and Achievements.
    /// </summary>
    public static class GameProgression
    {
        public static string TableName = "GameProgression";
        #region GameProgression_Groups
        public static class World
        {
            public static string EntryName = "World";
            public static string _BossDefeatedList = "BossDefeatedList";
        }

        /// <summary>
        /// Balls, BallChips and Achievements here are nested classes distinct from the top-level
        /// ones of the same name; inside GameProgression the bare name resolves to the nested
        /// class.
        /// </summary>
        public static class Balls
        {
            public static string EntryName = "Balls";
            public static string _Locked = "Locked";
            public static string _Unlocked = "Unlocked";
        }

        public static class LastGame
        {
            public static string EntryName = "LastGame";
            public static string _LastCharacterID = "LastCharacterID";
        }

        public static class CharChips
        {
            public static string EntryName = "CharChips";
            public static string _Locked = "Locked";
            public static string _Unlocked = "Unlocked";
        }

        public static class BallChips
        {
            public static string EntryName = "BallChips";
            public static string _Locked = "Locked";
            public static string _Unlocked = "Unlocked";
        }

        public static class Characters
        {
            public static string EntryName = "Characters";
            public static string _Locked = "Locked";
            public static string _Unlocked = "Unlocked";
        }

        public static class Tutorial
        {
            public static string EntryName = "Tutorial";
            /// <summary>
            /// PlayTutorial and MergeTutorial are separate keys within the one Tutorial entry.
            /// </summary>
            public static string _PlayTutorial = "PlayTutorial";
            public static string _MergeTutorial = "MergeTutorial";
        }

        public static class Achievements
        {
            public static string EntryName = "Achievements";
            public static string _Locked = "Locked";
            public static string _Unlocked = "Unlocked";
        }

        public static class Consumables
        {
            public static string EntryName = "Consumables";
            /// <summary>
            /// GumCoins appears here and, in lower camel case as gumCoins, among the Achievement
            /// keys.
            /// </summary>
            public static string _GumCoins = "GumCoins";
        }

        public static class ReedemCodes
        {
            public static string EntryName = "ReedemCodes";
            /// <summary>
            /// Its one value, Characters, equals the Characters entry name in this table.
            /// </summary>
            public static string _Characters = "Characters";
        }
        #endregion
    }
    #endregion

    #region GameStatisticsTable
    /// <summary>
    /// GameStatistics defines only its TableName.
    /// </summary>
    public static class GameStatistics
    {
        public static string TableName = "GameStatistics";
    }
    #endregion

    #region BallTable
    public static class Balls
    {
        public static string TableName = "Balls";
        #region Ball_Groups
        /// <summary>
        /// Ball has no EntryName; besides the shared item keys it adds _BallChip,
        /// _DmgActivationSpeed, _Weight and _MaxChipCount.
        /// </summary>
        public static class Ball
        {


            public static string _Prefab = "Prefab";

            public static string _BallChip = "BallChip";

            public static string _DmgActivationSpeed = "DmgActivationSpeed";
            public static string _Weight = "Weight";

            public static string _Description = "Description";

            public static string _Name = "Name";
            public static string _Sprite = "Sprite";
            public static string _MaxChipCount = "MaxChipCount";

            public static string _Cost = "Cost";
            public static string _Rarity = "Rarity";
            public static string _IsMergable = "IsMergable";

            public static string _StatNames = "StatNames";
            public static string _StatUpgradeValue = "StatUpgradeValue";
            public static string _UpgradeValueByLevelUpRarity = "UpgradeValueByLevelUpRarity";
        }
        #endregion
    }
    #endregion

    #region LevelTable
    /// <summary>
    /// Levels holds five table names instead of one TableName, plus a Stage group of field names.
    /// </summary>
    public static class Levels
    {
        public static string NormalTable = "Normal";
        public static string BossTable = "Boss";
        public static string MiniBossTable = "MiniBoss";
        public static string ShopTable = "Shop";
        public static string SpecialTable = "Special";

        /// <summary>
        /// Stage has no EntryName. Two of its values differ from their field names: _Stage holds
        /// StagePrefab and _Biotop holds BiotopID.
        /// </summary>
        public static class Stage
        {
            public static string _Name = "Name";
            public static string _Difficulty = "Difficulty";
            public static string _Stage = "StagePrefab";
            public static string _Biotop = "BiotopID";
        }
    }
    #endregion

    #region AchievementsTable
    public static class Achievements
    {
        /// <summary>
        /// Achievements has a TableName, but its Achievement group has no EntryName.
        /// </summary>
        public static string TableName = "Achievements";
        #region Ball_Groups

        /// <summary>
        /// Achievement values are camelCase, e.g. title and iconSprite, unlike most values
        /// elsewhere.
        /// </summary>
        public static class Achievement
        {
            public static string _Title = "title";
            public static string _Description = "description";
            public static string _IconSprite = "iconSprite";
            public static string _ObserverPrefab = "observerPrefab";
            public static string _IsSteam = "isSteam";
            public static string _ItemType = "itemType";
            public static string _ItemKey = "itemKey";
            public static string _GumCoins = "gumCoins";
            public static string _CurrentProgress = "currentProgress";
            public static string _GoalProgress = "goalProgress";
            public static string _AchievementType = "achievementType";
        }
        #endregion
    }
    #endregion
}
