/*
 * Maps award types to config keys and back by position in one key array, whose order must match
 * AwardType.
 */
using System;

namespace Assets.game.model.shared.award
{
    public static class AwardUtils
    {
        static readonly string[] s_keys = { "gold", "ticket", "knife", "level" };

        public static string GetAwardTypeKey(this AwardType type)
        {
            return s_keys[(int)type];
        }

        public static AwardType GetAwardType(string key)
        {
            int index = Array.IndexOf(s_keys, key);
            if(index < 0)
                throw new ArgumentException("Unknown award type " + key);
            // For example, "level" sits at index 3 and casts to AwardType.Level.
            return (AwardType)index;
        }
    }
}
