/*
 * Reads and writes appSettings entries in named configuration files under a config folder in the
 * application base directory. It also keeps one semicolon-separated list of device IDs under the
 * DevicesIDList key. Every method maps and opens its own file and, when writing, saves before
 * returning, so no state is kept between calls. Errors are caught and thrown again, so the bool
 * methods either return true or throw.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace CyteVik.FileOperation
{
    public class CfgOperation
    {
        /// <summary>
        /// 获取数据设备ID
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public static List<string> GetDevicesIDList(string fileName)
        {
            List<string> IDList = null;
            Configuration config = null;
            try
            {
                // E.g. fileName "Devices" maps to config\Devices.config under the application base
                // directory; the name is used as given, with no checks.
                string file = AppDomain.CurrentDomain.BaseDirectory + "config\\" + fileName + ".config";
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = file };
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                // A missing file or key gets the key with an empty value and is saved, so later
                // reads and AddDevicesID find the key.
                if (!config.HasFile || config.AppSettings.Settings["DevicesIDList"] == null)
                {
                    config.AppSettings.Settings.Add("DevicesIDList", string.Empty);
                    config.Save();
                }
                string[] IDArray = config.AppSettings.Settings["DevicesIDList"].Value.Split(';');
                // Returns null rather than an empty list when no IDs are stored, because an empty
                // value splits into one empty string and Concat gives an empty string. "A;B" gives
                // [A, B], while "A;" keeps a trailing empty entry.
                if (IDArray.Length != 0 && !string.IsNullOrEmpty(string.Concat(IDArray)))
                {
                    IDList = IDArray.ToList();
                }
            }
            catch (Exception e)
            {
                // Rethrows so the caller sees the failure; no partial list is returned.
                throw e;
            }
            return IDList;
        }

        /// <summary>
        /// 添加数据设备ID
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="devicesID">设备ID</param>
        /// <returns></returns>
        public static bool AddDevicesID(string fileName, string devicesID)
        {
            bool result = false;
            Configuration config = null;
            try
            {
                string file = AppDomain.CurrentDomain.BaseDirectory + "config\\" + fileName + ".config";
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = file };
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                // On a missing file or key, the ID becomes the whole list, without the duplicate
                // check of the other branch.
                if (!config.HasFile || config.AppSettings.Settings["DevicesIDList"] == null)
                {
                    config.AppSettings.Settings.Add("DevicesIDList", devicesID);
                }
                else
                {
                    // Reads the list through a second, separate open of the same file; the joined
                    // list is then saved through this method's own config object.
                    var IDList = GetDevicesIDList(fileName) ?? new List<string>();
                    // The check is an exact, case-sensitive string match; a duplicate throws and
                    // nothing is saved.
                    if (IDList.Contains(devicesID))
                    {
                        throw new Exception("该硬件ID已存在");
                    }
                    IDList.Add(devicesID);
                    // E.g. stored "A;B" plus "C" becomes "A;B;C".
                    config.AppSettings.Settings["DevicesIDList"].Value = string.Join(";", IDList); //修改
                }
                config.Save();

                result = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// 写入键值对
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="key">文件key</param>
        /// <param name="value">文件value</param>
        /// <returns></returns>
        public static bool WriteSetting(string fileName, string key, string value)
        {
            bool result = false;
            Configuration config = null;
            try
            {
                string file = AppDomain.CurrentDomain.BaseDirectory + "config\\" + fileName + ".config";
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = file };
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                // Updates an existing key or adds a new one, then saves; the file is written even
                // when the value is unchanged.
                if (config.AppSettings.Settings.AllKeys.Contains(key))
                {
                    config.AppSettings.Settings[key].Value = value;
                }
                else
                {
                    config.AppSettings.Settings.Add(key, value);
                }
                config.Save();

                result = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// 批量写入键值对
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="settings">设置键值对</param>
        /// <returns></returns>
        public static bool WriteSettings(string fileName, Dictionary<string, string> settings)
        {
            bool result = false;
            Configuration config = null;
            try
            {
                string file = AppDomain.CurrentDomain.BaseDirectory + "config\\" + fileName + ".config";
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = file };
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                foreach (var setting in settings)
                {
                    if (config.AppSettings.Settings.AllKeys.Contains(setting.Key))
                    {
                        config.AppSettings.Settings[setting.Key].Value = setting.Value;
                    }
                    else
                    {
                        config.AppSettings.Settings.Add(setting.Key, setting.Value);
                    }
                }
                // All entries are applied first and saved once, so a failure part-way leaves the
                // file unchanged; an empty dictionary still saves.
                config.Save();

                result = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// 批量读取键值对
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public static Dictionary<string, string> ReadSettings(string fileName)
        {
            Configuration config = null;
            Dictionary<string, string> result = null;
            try
            {
                string file = AppDomain.CurrentDomain.BaseDirectory + "config\\" + fileName + ".config";
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = file };
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                // Returns null when the file does not exist and an empty dictionary when it exists
                // with no appSettings entries, so callers must check for null.
                if (config.HasFile)
                {
                    result = new Dictionary<string, string>();
                    foreach (var key in config.AppSettings.Settings.AllKeys)
                    {
                        result.Add(key, config.AppSettings.Settings[key].Value);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// 读取文件的指定键对应的值
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="key">键</param>
        /// <returns></returns>
        public static string ReadSetting(string fileName, string key)
        {
            Configuration config = null;
            string value = "";
            try
            {
                string file = AppDomain.CurrentDomain.BaseDirectory + "config\\" + fileName + ".config";
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = file };
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                // A missing file or key returns the empty string, the same result as a key stored
                // with an empty value.
                if (config.HasFile && config.AppSettings.Settings.AllKeys.Contains(key))
                {
                    value = config.AppSettings.Settings[key].Value;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return value;
        }
    }
}
