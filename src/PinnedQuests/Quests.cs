using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace PinnedQuests
{
    /// <summary>
    /// Quest info taken from the game itself: configurations (name, target), the player's live
    /// progress, and the translated text. The game's own cards show the same text, so new quests
    /// and wording changes show up without the mod being updated, and in any language.
    /// </summary>
    internal static class Quests
    {
        /// <summary>
        /// Filled by the first call that finds any configuration, then kept for the session.
        /// </summary>
        private static Dictionary<ChallengeId, ChallengeConfiguration> _configs;

        /// <summary>Placeholders in a string-table text, like "{0}".</summary>
        private static readonly Regex Placeholder =
            new Regex(@"\{[^{}]*\}", RegexOptions.Compiled);

        private static readonly Dictionary<ChallengeId, string> FromTable =
            new Dictionary<ChallengeId, string>();

        public static ChallengeConfiguration Config(ChallengeId id)
        {
            if (_configs == null)
            {
                Dictionary<ChallengeId, ChallengeConfiguration> found =
                    new Dictionary<ChallengeId, ChallengeConfiguration>();
                try
                {
                    var all = ChallengeConfigurationRepository.Get();
                    for (int i = 0; all != null && i < all.Count; i++)
                    {
                        ChallengeConfiguration config = all[i];
                        // The first configuration seen for an id is kept, and later duplicates are
                        // ignored.
                        if (config != null && !found.ContainsKey(config.Id))
                        {
                            found[config.Id] = config;
                        }
                    }
                }
                catch (Exception ex) { PinnedQuestsMod.Log.Warning("quest list: " + ex.Message); }

                // An empty result is not cached, so each later call tries the repository again.
                if (found.Count == 0)
                {
                    return null; // the repository's not ready yet: ask again on a later frame
                }

                _configs = found;
            }

            // A configuration whose native object was collected comes back as null.
            return _configs.TryGetValue(id, out ChallengeConfiguration result)
                && result != null && !result.WasCollected ? result : null;
        }

        public static (int current, int target, bool done) Progress(ChallengeId id)
        {
            ChallengeConfiguration config = Config(id);
            // Rounded to the nearest whole number, and 0 when the configuration isn't known.
            int target = config != null ? Mathf.RoundToInt(config.GetTargetValue()) : 0;
            int current = 0;
            bool done = false;
            // Any exception is swallowed, leaving 0 and not done for whatever wasn't read.
            try
            {
                ChallengeManager tracker = SingletonPersistent<LocalPlayer>.Instance?.GetChallengeManager();
                if (tracker != null)
                {
                    var all = tracker.ProgressForChallenges;
                    if (all != null && all.ContainsKey(id))
                    {
                        ChallengeProgress progress = all[id];
                        if (progress != null)
                        {
                            current = progress.Value;
                            done = progress.IsCompleted;
                        }
                    }

                    // Either check marking the quest complete counts, even with no progress entry
                    // for the id.
                    done |= tracker.IsCompleted(id);
                }
            }
            catch { }

            return (current, target, done);
        }

        /// <summary>
        /// The quest's text: whatever the Quests menu showed (remembered by the mod), otherwise
        /// whatever the game's string table says, otherwise the name made readable. The table text
        /// is fixed per session once the quest's target is known.
        /// </summary>
        public static string Text(ChallengeId id)
        {
            if (PinnedQuestsMod.Texts.TryGetValue(id, out string copied))
            {
                return copied;
            }

            if (FromTable.TryGetValue(id, out string read))
            {
                return read;
            }

            string template = null;
            try
            {
                StringTable table = LocalizationSettings.StringDatabase.GetTable("Localization_Strings", null);
                template = table?.GetEntry($"Challenge_{id}")?.Value;
            }
            catch { }

            string text;
            if (string.IsNullOrEmpty(template))
            {
                text = Readable(id.ToString());
            }
            else
            {
                int target = Progress(id).target;
                // Every placeholder gets the target in the current culture's N0 form: with target
                // 1500, "Kill {0}" reads "Kill 1,500" in English.
                text = Placeholder.Replace(template, target.ToString("N0"));
            }

            // Whatever is worked out first, table text or readable name, is kept for the session,
            // but table text only once the target is known. Remembered menu text still takes precedence.
            if (string.IsNullOrEmpty(template) || Config(id) != null)
            {
                FromTable[id] = text;
            }
            return text;
        }

        /// <summary>Spaces in front of capitals, so "KillGuardiansWithValarian" reads as plain text.</summary>
        private static string Readable(string name)
            => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
    }
}
