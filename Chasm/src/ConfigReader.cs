/*
 * Holds game settings as string key/value pairs in one static dictionary. LoadConfig fills it
 * first from the default settings file, and LoadUserConfig then overlays the user's file. Both go
 * through LoadSettings, which also collects cmd lines into Commands. The typed Read methods parse
 * the stored strings with fallbacks, the Write methods store strings, and Save writes back only
 * the keys named in UserConfigSettings through the platform save API. LoadConfig must run first,
 * because it creates the dictionary that every other method uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Chasm
{
    public static class ConfigReader
    {
        /// <summary>
        /// Sets which keys Save writes and in what order; keys missing from this list stay in
        /// memory but are never written to the user file.
        /// </summary>
        static List<String> UserConfigSettings = new List<string>()
        {
            "Fullscreen",
            "MusicVolume",
            "SoundVolume",
            "Seed",
            "Scaling",
            "ButtonStyle",
            "DisplayStyle",
            "UseStrobes",
            "GamepadDetectEnabled",
            "MouseEnabled",
            "RumbleEnabled",
            "ShowFPS",
            "ShowHUD",
            "Log",
            "ShowPerformanceMetric",
            "UseLoadingThread",
            "ShowTimer",
            "Console",
            "SendErrors",
            "Mapping_MoveLeft",
            "Mapping_MoveRight",
            "Mapping_MoveUp",
            "Mapping_MoveDown",
            "Mapping_Jump",
            "Mapping_LeftHand",
            "Mapping_RightHand",
            "Mapping_Backdash",
            "Mapping_BumperLeft",
            "Mapping_BumperRight",
            "Mapping_CharacterMenu",
            "Mapping_Map",
            "GamePadDisabled",
            "ServiceURL",
            "Benchmarking",
            "username",
            "Language",
            "res_x",
            "res_y"
        };

        /// <summary>
        /// Once a value exists, a later file never replaces keys in this list; LoadSettings only
        /// logs the attempt.
        /// </summary>
        static List<String> WelsalorRegulatedSettings = new List<string>()
        {
            "ServiceURL",
        };

        /// <summary>
        /// Holds the value of every cmd= line in file order, with duplicates kept; LoadConfig
        /// resets it.
        /// </summary>
        public static List<String> Commands;
        static Dictionary<String, String> values;
       
        /// <summary>
        /// Clears any earlier state, so calling it again also drops user settings and commands.
        /// </summary>
        public static void LoadConfig()
        {
            Console.WriteLine("Initialize Config");
            values = new Dictionary<string, string>();
            Commands = new List<string>();
            LoadSettings(ChasmGame.Platform.ChasmDefaultSettingsPath);
            Console.WriteLine("Initialize Config:done");
        }

        /// <summary>
        /// Returns false only when the save mount cannot be opened; otherwise it returns true,
        /// including under a debugger, where the defaults stay unchanged.
        /// </summary>
        public static bool LoadUserConfig()
        {
            //never load user config when debugging
            if (Debugger.IsAttached)
                return true;

            string configDir = ChasmGame.Platform.OpenSaveMount(false);
            if (configDir == null)
            {
                Console.WriteLine("Invalid Mount Point");
                return false;
            }

            //If we wind up needing to save config data (first time run), do it after the method closes the mount point.
            bool needSaving = false;
            // configPath is the full path inside the mount, and the same path is later passed to
            // Save.
            string configPath = Path.Combine(configDir, ChasmGame.Platform.ChasmUserSettingsPath);
            if (File.Exists(configPath))
            {
                // User values overwrite the defaults here, except for regulated keys.
                LoadSettings(configPath);
                ChasmGame.Platform.CloseSaveMount();
            }
            else
            {
                ChasmGame.Platform.CloseSaveMount();
                Console.WriteLine("File does not exist, so will be saved to '{0}'.", configPath);
                needSaving = true;
            }


            // Language is forced to English on every run; a missing key reads as empty and counts
            // as different, so a first run stores it too.
            if (ReadString("Language") != "English")
            {
                WriteString("Language", "English");
                needSaving = true;
            }

            if (needSaving)
                Save(configPath);

            return true;
        }
        
        /// <summary>
        /// Each entry is key:value, in the dictionary's enumeration order.
        /// </summary>
        public static List<String> GetConfigValues()
        {
            List<String> vals = new List<string>();
            foreach (KeyValuePair<String, String> kvp in values)
                vals.Add(string.Format("{0}:{1}",kvp.Key, kvp.Value));
            return vals;
        }

        #region public methods

        public static bool ReadBoolean(String key)
        {
            String val = Read(key);

            //Convert.ToBoolean will not convert an empty string.
            if (String.IsNullOrEmpty(val))
                return false;

            //Allow 0 and 1 as True and False settings in the config file,
            //as well as True and False.
            if (val == "0")
                val = "False";

            if (val == "1")
                val = "True";

            // Convert.ToBoolean accepts True or False in any letter case and throws
            // FormatException for anything else, such as yes.
            return Convert.ToBoolean(val);
        }

        public static float ReadFloat(String key)
        {
            String val = Read(key);

            //Return a float value of -1 if the setting isn't specified
            //at all in the config file.
            if (String.IsNullOrEmpty(val))
                return -1;

            float f;
            int i;

            //Convert to a float first.  If that fails, try to convert to an 
            //integer and return the float.  If both fail, throw an exception.
            if (float.TryParse(val, NumberStyles.Any,
                CultureInfo.InvariantCulture, out f))
                return f;

            if (int.TryParse(val, NumberStyles.Any,
                CultureInfo.InvariantCulture, out i))
            {
                f = i;
                return f;
            }

            // An unparseable value throws rather than returning the -1 used for a missing key.
            throw new Exception(
                string.Format(
                    "Unable to parse the value '{0}' in key '{1}' has an int or float.", val, key));
        }

        public static int ReadInt(String key)
        {
            //Return zero if setting is not found.
            if (!values.ContainsKey(key))
                return 0;

            // A key that is present with an empty value passes the check above, fails both parses
            // and throws.
            String val = Read(key);
            int i;
            float f;

            //Convert to integer first.  If that fails, convert to 
            //float and return an integer of that value.  If 
            //all fails, throw an exception.
            if (int.TryParse(val, NumberStyles.Any,
                CultureInfo.InvariantCulture, out i))
                return i;

            if (float.TryParse(val, NumberStyles.Any,
                CultureInfo.InvariantCulture, out f))
            {
                // The cast truncates toward zero: "2.7" becomes 2 and "-2.7" becomes -2, each with
                // a warning. "2.0" is already taken by the integer parse, since NumberStyles.Any
                // allows a decimal point with a zero fraction.
                i = (int)f;

                //Warn about precision loss.
                if (i != f)
                    Console.WriteLine("Warning: key '{0}' contains float '{1}' but has been read as an integer '{2}'. Some precision has been lost.", key, f, i);
                
                return i;
            }

            throw new Exception(
                string.Format(
                    "Unable to parse the value '{0}' in key '{1}' has an int or float.", val, key));
        }

        public static String ReadString(String key)
        {
            return Read(key);
        }

        public static void Save(String path)
        {
            using (MemoryStream memstream = new MemoryStream())
            {
                // Lines are written as key=value, the format LoadSettings reads back.
                using (StreamWriter writer = new StreamWriter(memstream))
                {
                    //only include UserConfigSettings;
                    //the ConfigReader will load missing settings
                    //from a default when it loads.
                    foreach (String key in UserConfigSettings)
                    {
                        if (values.ContainsKey(key))
                            writer.WriteLine("{0}={1}", key, values[key]);
                        else
                            Console.WriteLine("Notice: UserConfigSetting '{0}' was not specified.", key);
                    }
                }

                // The writer's using block ends first, so everything it buffered has reached
                // memstream before the platform writes it to path.
                ChasmGame.Platform.WriteSave(path, memstream);
            }
        }
        #endregion

        #region write methods
        /// <summary>
        /// Adds or replaces with no restriction on the key, but only UserConfigSettings keys
        /// survive Save.
        /// </summary>
        public static void WriteString(String key, String value)
        {
            if (!values.ContainsKey(key))
            {
                values.Add(key, value);
                return;
            }

            values[key] = value;
        }

        public static void WriteBool(String key, Boolean value)
        {
            // Stores 1 or 0, which ReadBoolean maps back to true or false.
            string bval = value ? "1" : "0";
            if (!values.ContainsKey(key))
            {
                values.Add(key, bval);
                return;
            }

            values[key] = bval;
        }

        public static void WriteFloat(String key, float value)
        {
            // Invariant culture keeps a dot as the decimal separator, matching the invariant
            // parsing in ReadFloat and ReadInt.
            string val = value.ToString(CultureInfo.InvariantCulture);
            if (!values.ContainsKey(key))
            {
                values.Add(key, val);
                return;
            }

            values[key] = val;
        }

        public static void WriteInt(String key, int value)
        {
            string val = value.ToString();
            if (!values.ContainsKey(key))
            {
                values.Add(key, val);
                return;
            }

            values[key] = val;
        }
        #endregion

        #region file methods
        public static int LoadSettings(String path)
        {
            // Counts how many keys already present met a different value; a missing file returns
            // 0.
            int overriedSettings = 0;
            if (!File.Exists(path))
            {
                Console.WriteLine("ConfigReader.LoadSettings() path={0}; does not exist", path);
            }
            else
            {
                Console.WriteLine("ConfigReader.LoadSettings() path={0}", path);
                FileStream read = File.OpenRead(path);
                StreamReader reader = new StreamReader(read);

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only lines starting with // in the first column are skipped; indented
                    // comments are treated as ordinary lines.
                    if (line.StartsWith("//"))
                        continue;

                    // Splits at the first =, so "a=b=c" gives key a and value b=c, while a line
                    // without = gives index 0 and is ignored. For example, a default of Scaling=2
                    // followed by a user line "Scaling = 3" trims to key Scaling and value 3,
                    // replaces the default and adds one to the count.
                    int index = line.IndexOf('=') + 1;
                    if (index > 0)
                    {
                        string key = line.Substring(0, index - 1).Trim();
                        string val = line.Substring(index, line.Length - index).Trim();

                        // cmd lines are never stored as settings; each one is appended to
                        // Commands.
                        if (key == "cmd")
                            Commands.Add(val);
                        else if (!values.ContainsKey(key))
                            values.Add(key, val);
                        else if (values[key] != val)
                        {
                            //new.  when we overwrite a key, it should generally be a debugger
                            //or local config file
                            if (!WelsalorRegulatedSettings.Contains(key))
                                values[key] = val;
                            else
                            {
                                Console.WriteLine("test");
                            }
                            // The count also includes regulated keys that were only logged and not
                            // changed.
                            overriedSettings++;
                        }
                    }
                }


                read.Dispose();
                reader.Dispose();
            }

            return overriedSettings;
        }
        #endregion

        #region private
        /// <summary>
        /// Missing keys give String.Empty rather than throwing, which ReadBoolean and ReadFloat
        /// turn into false and -1.
        /// </summary>
        private static String Read(String key)
        {
            String value = String.Empty;
            if (values.ContainsKey(key))
                value = values[key];

            return value;
        }
        #endregion
    }
}
