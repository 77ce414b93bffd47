/*
 * Holds a GamePlayer as a Base64 string in _data, which the Player property decodes on every read.
 */
using JsonFx.Json;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using TC.Serialization;

public class MatchAccountData
{
    [JsonConstructor]
    public MatchAccountData(string data)
    {
        if (!string.IsNullOrEmpty(data))
        {
            // A null or empty string, or text that deserializes to null, leaves _data unset.
            var md = Registry.Find<ISerializer>("JsonDotNet").DeserializeFromText<MatchAccountData>(data);
            if (md != null)
            {

                this._data = md._data;

            }
        }
    }

    public MatchAccountData()
    {
    }

    public MatchAccountData(GamePlayer player)
    {
        // Uses the same serializer and flags that Player uses to decode.
        this._data = Registry.Find<ISerializer>("JsonDotNet").SerializeToBase64(player, false, true);
    }

    public string _data { get; set; }

    public GamePlayer Player
    {
        get
        {
            return Registry.Find<ISerializer>("JsonDotNet").DeserializeFromBase64<GamePlayer>(this._data, false, true);
        }
    }
}
