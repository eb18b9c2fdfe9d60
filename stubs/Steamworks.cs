// Stand-in for Steamworks (Facepunch.Steamworks): a lobby directory read from a JSON file.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Steamworks
{
    /// <summary>
    /// Serves lobby queries from a JSON file named by STEAM_LOBBIES, or steam_lobbies.json, instead
    /// of asking Steam. Join returns nothing, unlike Steam's, which returns a task. When the lobby
    /// is not full, Join adds one member to its entry in that file.
    /// </summary>
    public static class SteamMatchmaking
    {
        public static Data.LobbyQuery LobbyList => new Data.LobbyQuery();
    }
}

namespace Steamworks.Data
{
    public struct LobbyQuery
    {
        internal static string Path => Environment.GetEnvironmentVariable("STEAM_LOBBIES") ?? "steam_lobbies.json";

        internal static JsonArray Read() => File.Exists(Path) ? JsonNode.Parse(File.ReadAllText(Path)).AsArray() : new JsonArray();

        // Like Steam's, null when there are no lobbies.
        public Task<Lobby[]> RequestAsync()
        {
            Lobby[] lobbies = Read().Select(n => new Lobby(n)).ToArray();
            return Task.FromResult(lobbies.Length == 0 ? null : lobbies);
        }
    }

    public struct Lobby
    {
        JsonNode node;

        internal Lobby(JsonNode node) => this.node = node;

        public int MemberCount => (int?)node?["members"] ?? 0;
        public int MaxMembers => (int?)node?["maxMembers"] ?? 0;

        public string GetData(string key) => (string)node?["data"]?[key] ?? "";

        public void Join()
        {
            JsonArray lobbies = LobbyQuery.Read();
            ulong id = (ulong?)node?["id"] ?? 0;
            JsonNode entry = node == null ? null : lobbies.FirstOrDefault(n => (ulong)n["id"] == id);
            if (entry == null)
            {
                UnityEngine.Debug.Log("Lobby " + id + " does not exist");
                return;
            }
            int members = (int)entry["members"];
            int max = (int)entry["maxMembers"];
            string name = (string)entry["data"]?["lobby_name"];
            if (members >= max)
            {
                UnityEngine.Debug.Log("Lobby " + name + " is full (" + members + "/" + max + ")");
                return;
            }
            entry["members"] = members + 1;
            File.WriteAllText(LobbyQuery.Path, lobbies.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            UnityEngine.Debug.Log("Joined lobby " + name + " (" + (members + 1) + "/" + max + ")");
        }
    }
}
