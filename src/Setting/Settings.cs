/*
 * Persists the checkpoint identifier and device key in the Plugin.Settings store under fixed keys,
 * and StorageService reads and writes them through those static properties. StorageService returns
 * null when no checkpoint is stored. The first time the device key is read with none stored, it
 * creates a random key and saves it, so later reads return that same key.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace PelriRia.Setting
{
    public class Settings
    {
        static ISettings AppSettings => CrossSettings.Current;

        public static string Checkpoint
        {
            get => AppSettings.GetValueOrDefault("WeldeVia.Checkpoint", string.Empty);
            set => AppSettings.AddOrUpdateValue("WeldeVia.Checkpoint", value);
        }

        public static Guid DeviceKey
        {
            get => AppSettings.GetValueOrDefault("WeldeVia.DeviceKey", Guid.Empty);
            set => AppSettings.AddOrUpdateValue("WeldeVia.DeviceKey", value);
        }
    }

    public class StorageService
    {
        public StorageService()
        {
            
        }

        public string CheckpointUid
        {
            get
            {
                if (Setting.Settings.Checkpoint == string.Empty)
                {
                    return null;
                }

                return Setting.Settings.Checkpoint;
            }
        }

        public Guid DeviceIdentifier
        {
            get
            {
                // Guid.Empty is the default the store returns when no key is saved, so it marks a
                // device without a key yet.
                if (Setting.Settings.DeviceKey == Guid.Empty)
                {
                    return SaveNewDevice();
                }

                return Setting.Settings.DeviceKey;
            }
        }

        public void StoreCheckPoint(string checkpointUid)
        {
            Setting.Settings.Checkpoint = checkpointUid;
        }

        /// <summary>
        /// The new key is written to settings before it is returned, so the caller and later reads
        /// see the same value.
        /// </summary>
        Guid SaveNewDevice()
        {
            var deviceId = Guid.NewGuid();
            Setting.Settings.DeviceKey = deviceId;

            return deviceId;
        }
    }
}
