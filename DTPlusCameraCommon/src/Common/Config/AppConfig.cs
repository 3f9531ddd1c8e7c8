/*
 * Keeps the process-wide settings in the static Values, loading them from an XML file with Init
 * and writing them back with Save. Init builds defaults when the file is missing, unreadable or
 * from a newer version, resets part of older files, and fills empty fields, saving after each
 * change. Save writes only while AppConfigDefines.IsFirstStartProcess is true, so a second
 * instance runs on in-memory values. CheckMultipleRunning detects another instance through a named
 * mutex.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace DTPlusCameraCommon.Common.Config
{
    public class AppConfig
    {
        /// <summary>
        /// Static so the Mutex object, and any ownership taken in CheckMultipleRunning, outlives
        /// that call.
        /// </summary>
        private static Mutex mutex;
        public static AppConfigValues Values;

        public static ApSettings ApSettingsValues;

        static AppConfig() { }

        /// <summary>
        /// Loads the settings once per process; later calls do nothing while Values is set. Any
        /// failure while reading leads to the file being deleted and rebuilt from defaults; a
        /// second running process, which writes nothing, uses the defaults and keeps the file.
        /// </summary>
        public static void Init(string settingsFilePath)
        {
            if (Values != null)
            {
                return;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(AppConfigValues));

            // 初回起動
            if (!File.Exists(settingsFilePath))
            {
                AppConfig.Values = AppConfigValues.CreateDefaultObj(AppConfigDefines.AppName);
                Save(settingsFilePath);
            }
            else
            {
                try
                {
                    using (StreamReader sr = new StreamReader(settingsFilePath, new UTF8Encoding(false)))
                    {
                        AppConfig.Values = (AppConfigValues)serializer.Deserialize(sr);
                    }

                    try
                    {
                        // iniにある項目で、現行のものを上書きしておく
                        if (!AppConfig.Values.IsValidVersion())
                        {
                            Values.UpdateValues();
                            Save(settingsFilePath);
                        }
                    }
                    catch (DTPlusCameraCommonException e)
                    {
                        if (e.id == DTPlusCameraCommonException.ExceptionCode.VersionError)
                        {
                            if (AppConfigDefines.IsFirstStartProcess) File.Delete(settingsFilePath);
                            AppConfig.Values = AppConfigValues.CreateDefaultObj(AppConfigDefines.AppName);
                            Save(settingsFilePath);
                        }
                        else
                        {
                            throw e;
                        }

                    }

                    // 空の項目があるか
                    if (AppConfig.Values.IsExistNullValue())
                    {
                        // ある場合はデフォルト値を入れて整合させる
                        AppConfig.Values.CorrectNullConfigValues(AppConfigDefines.AppName);
                        // Reached also after an older-version reset, since UpdateValues leaves
                        // fields such as the SSID and password untouched and they may still be
                        // empty.
                        Save(settingsFilePath);
                    }
                }
                catch (Exception)
                {
                    // xml不正で再生成時（書き込めない2つ目のプロセスは削除しない）
                    if (AppConfigDefines.IsFirstStartProcess) File.Delete(settingsFilePath);
                    // Any error reading or checking the file, such as malformed XML or an
                    // unparsable Version, ends here.
                    AppConfig.Values = AppConfigValues.CreateDefaultObj(AppConfigDefines.AppName);
                    Save(settingsFilePath);
                }
            }
        }
        public static void Save(string settingsFilePath)
        {
            // 連続起動中の場合は、設定情報を書き込まずに動作させる
            if (!AppConfigDefines.IsFirstStartProcess)
            {
                LogUtil.Info("既に別のプロセスが動作している状態で起動したため、設定ファイルへの書込みは行いません。");
                return;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(AppConfigValues));

            // 保存先のフォルダが存在しない場合は自動で生成する
            if (!Directory.Exists(Path.GetDirectoryName(settingsFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settingsFilePath));
            }

            //値をXMLに保存する
            using (StreamWriter sw = new StreamWriter(settingsFilePath, false, new UTF8Encoding(false)))
            {
                serializer.Serialize(sw, AppConfig.Values);
            }

        }
        public static bool CheckMultipleRunning(string mutexName)
        {
            mutex = new Mutex(false, mutexName);
            bool hasMutex = false;

            try
            {
                // Timeout 0 takes the mutex only if it is free right now, without waiting.
                hasMutex = mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                // The previous owner ended without releasing it; ownership still passes to this
                // thread, so it counts as taken.
                hasMutex = true;
            }

            // 引数で渡されたミューテックスを持っていない場合
            if (!hasMutex)
            {
                // True means another holder exists, that is another instance is running; false
                // means this call now owns the mutex.
                return true;
            }

            // 引数で渡されたミューテックスを持っている場合
            return false;
        }

    }
}
