using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace AppDataNS
{
    /// <summary>
    /// What the app keeps on the device between runs: the subscription mark and the install's
    /// serial. Kept as JSON under Application.persistentDataPath, read on first use; the serial is
    /// made once, when no file exists yet.
    /// </summary>
    public class AppData
    {
        public bool is_atom_subscriber { get; set; }
        public string app_serial { get; set; }

        private static AppData _app_data;

        public static AppData app_data
        {
            get
            {
                if (_app_data == null)
                {
                    _app_data = Load();
                }
                return _app_data;
            }
        }

        private static string FilePath()
        {
            return Path.Combine(Application.persistentDataPath, "app_data.json");
        }

        private static AppData Load()
        {
            try
            {
                if (File.Exists(FilePath()))
                {
                    return JsonConvert.DeserializeObject<AppData>(File.ReadAllText(FilePath()));
                }
            }
            catch (Exception ex)
            {
            }

            AppData new_app_data = new AppData();
            new_app_data.app_serial = Guid.NewGuid().ToString("N");
            File.WriteAllText(FilePath(), JsonConvert.SerializeObject(new_app_data));
            return new_app_data;
        }

        public static async Task Save()
        {
            await File.WriteAllTextAsync(FilePath(), JsonConvert.SerializeObject(app_data));
        }
    }
}
