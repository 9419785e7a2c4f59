// Stand-in for Steamworks.NET's SteamUserStats: the Steam user's achievements and stats. Set* change the local copy,
// StoreStats uploads it; the uploaded record (Steam's, kept across starts) is a file in the data folder.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> _achievements = new HashSet<string>();
        private static readonly Dictionary<string, int> _stats = new Dictionary<string, int>();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "steam_user_stats.txt");

        /// <summary>Fetches the user's stored record; local changes not stored are dropped.</summary>
        public static bool RequestCurrentStats()
        {
            _achievements.Clear();
            _stats.Clear();
            if (!File.Exists(FilePath)) return true;
            foreach (string[] line in File.ReadAllLines(FilePath).Select(l => l.Split(' ')))
            {
                if (line[0] == "achievement") _achievements.Add(line[1]);
                else if (line[0] == "stat") _stats[line[1]] = int.Parse(line[2], CultureInfo.InvariantCulture);
            }
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = _achievements.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            _achievements.Add(pchName);
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            _stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            _stats[pchName] = nData;
            return true;
        }

        public static bool StoreStats()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, _achievements.Select(a => "achievement " + a)
                .Concat(_stats.Select(s => "stat " + s.Key + " " + s.Value.ToString(CultureInfo.InvariantCulture))));
            return true;
        }
    }
}
