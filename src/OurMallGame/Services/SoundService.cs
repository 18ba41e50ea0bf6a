using System.Collections.Generic;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The game's music and sound effects. Music plays while MusicOn (kept in PlayerPrefs); an
    /// effect plays when effects are on. Nothing is heard here: what plays is recorded.
    /// </summary>
    public class SoundService : MonoBehaviour
    {
        private const string MusicOnKey = "sound_music_on";
        private const string SoundEffectsOnKey = "sound_effects_on";

        private readonly List<string> _playedEffects = new List<string>();

        public bool MusicOn
        {
            get { return PlayerPrefs.GetInt(MusicOnKey, 1) == 1; }
            set
            {
                PlayerPrefs.SetInt(MusicOnKey, value ? 1 : 0);
                // Turning the music on starts it again from the beginning.
                MusicStarts += value ? 1 : 0;
            }
        }

        public bool SoundEffectsOn
        {
            get { return PlayerPrefs.GetInt(SoundEffectsOnKey, 1) == 1; }
        }

        /// <summary>How many times the music was (re)started.</summary>
        public int MusicStarts { get; private set; }

        /// <summary>
        /// Plays the effect; with canOverlap false, the same effect playing already is restarted
        /// rather than layered.
        /// </summary>
        public void PlaySoundEffect(string effectName, bool canOverlap = true)
        {
            if (!SoundEffectsOn)
                return;
            if (!canOverlap)
                _playedEffects.Remove(effectName);
            _playedEffects.Add(effectName);
        }
    }
}
