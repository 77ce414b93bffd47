/*
 * Keeps one GamePlayer in memory, created fresh or deserialized from JSON in PlayerPrefs on first
 * read. Save writes it back as JSON and flushes PlayerPrefs, and Reset replaces it with a new
 * player and saves at once.
 */
using UnityEngine;

namespace OBDALIA.NBAEngine.Models
{
    /// <summary>
    /// A debug player kept on the device (admin setting use_local_gameplayer) in place of the
    /// account's decks.
    /// </summary>
    public static class TestGamePlayerUtils
    {
        const string PREFS_KEY = "test_game_player";
        static GamePlayer _player;

        public static GamePlayer Player
        {
            get
            {
                // Loaded once per run; later reads return the same cached object, so edits to it
                // reach PlayerPrefs only through Save.
                if (_player == null)
                {
                    var json = PlayerPrefs.GetString(PREFS_KEY);
                    _player = string.IsNullOrEmpty(json) ? new GamePlayer("test_player", "Test Player") : JsonDotNetSerializer.Instance.DeserializeFromText<GamePlayer>(json);
                }
                return _player;
            }
        }

        public static void Reset()
        {
            _player = new GamePlayer("test_player", "Test Player");
            Save();
        }

        public static void Save()
        {
            PlayerPrefs.SetString(PREFS_KEY, JsonDotNetSerializer.Instance.SerializeToText(Player));
            PlayerPrefs.Save();
        }
    }
}
