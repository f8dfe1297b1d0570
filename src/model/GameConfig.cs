using System;

namespace model
{
    public static class GameConfig
    {
        /// <summary>
        /// Replay step lengths in seconds.
        /// </summary>
        public const float ReplayCastTime = 0.4f;
        public const float ReplaySpellFxTime = 0.4f;
        public const float ReplayMoveTime = 0.5f;
        public const float ReplayAttackTime = 0.5f;
        public const float ReplayDeathTime = 0.5f;

        /// <summary>
        /// Granted at every buy phase. Players are level 0 until their first experience.
        /// </summary>
        public const int BaseExpPerRound = 1;

        /// <summary>
        /// Total experience needed to reach levels 2 to 10.
        /// </summary>
        public static readonly short[] ExperiencePerLevel = { 2, 5, 10, 17, 26, 37, 50, 65, 82 };

        public static string playerName = "Player";
        public static int avatarIx = 0;

        /// <summary>
        /// Most units one battlefield may hold at a level; 2 at level 0.
        /// </summary>
        public static int SlotsPerLevel(int level)
        {
            return level + 2;
        }

        /// <summary>
        /// How many slots of each lane are used at a level, from 1 to 5.
        /// </summary>
        public static int LaneSlotsPerLevel(int level)
        {
            return Math.Clamp(1 + level / 2, 1, 5);
        }
    }
}
