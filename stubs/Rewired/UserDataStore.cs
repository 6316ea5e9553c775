// Stand-in for Rewired's user data store (ReInput.userDataStore; the input library is not available here): keeps the
// players' keyboard bindings in a file under Application.persistentDataPath ("RewiredUserData.txt").
// Save writes every player's keyboard maps; Load puts the saved bindings back into the maps of the same player,
// category and layout that exist (a map with nothing saved is left as it is); with no file, Load does nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Rewired.Data
{
    public sealed class UserDataStore
    {
        internal UserDataStore() { }

        internal static string FilePath { get { return Path.Combine(Application.persistentDataPath, "RewiredUserData.txt"); } }

        public void Save()
        {
            StringBuilder b = new StringBuilder();
            foreach (Player p in ReInput.AllPlayerList)
            {
                foreach (ControllerMap map in p.controllers.maps.MapList)
                {
                    if (map.controllerType != ControllerType.Keyboard) continue;
                    b.Append("map\t").Append(p.id.ToString(CultureInfo.InvariantCulture)).Append('\t')
                        .Append(map.categoryName).Append('\t').Append(map.layoutName).Append('\n');
                    foreach (ActionElementMap e in map.AllMaps)
                        b.Append("key\t").Append(e.actionId.ToString(CultureInfo.InvariantCulture)).Append('\t')
                            .Append(e.keyCode.ToString()).Append('\t').Append(e.axisContribution.ToString()).Append('\n');
                }
            }
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, b.ToString());
        }

        public void Load()
        {
            string path = FilePath;
            if (!File.Exists(path)) return;

            ControllerMap map = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split('\t');
                if (f.Length == 4 && f[0] == "map")
                {
                    Player p = ReInput.FindPlayer(int.Parse(f[1], CultureInfo.InvariantCulture));
                    map = p == null ? null : p.controllers.maps.GetMap<KeyboardMap>(0, f[2], f[3]);
                    if (map != null) map.ClearElementMaps();
                }
                else if (f.Length == 4 && f[0] == "key" && map != null)
                {
                    KeyCode key;
                    Pole pole;
                    if (Enum.TryParse(f[2], out key) && Enum.TryParse(f[3], out pole))
                        map.AddElementMap(int.Parse(f[1], CultureInfo.InvariantCulture), key, pole);
                }
            }
        }
    }
}
