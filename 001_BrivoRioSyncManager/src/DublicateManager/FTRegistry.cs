/*
 * Wraps the Win32 registry so keys and values can be read and written under one selected hive,
 * which is CurrentUser unless Init picks another. Each method opens the sub-key it needs, acts on
 * it and closes it, so no key handle is kept between calls. GetValue and KeyExists can read
 * CurrentUser, LocalMachine or ClassesRoot, while CreateKey, DeleteKey, DeleteValue and SetValue
 * use CurrentUser or else LocalMachine. Failures never reach the caller: most are passed to
 * FTErrorLogger.Log and swallowed, GetValue falls back to its default and KeyExists answers false.
 */
namespace BrivoRio.SyncManager.DublicateManager
{
    using System;
    using Microsoft.Win32;

    internal class FTRegistry
    {
        /// <summary>
        /// Numbering starts at 1, so the enum's default value 0 matches no location.
        /// </summary>
        public enum RegistryLocation
        {
            CurrentUser = 1,
            LocalMachine,
            ClassesRoot
        }

        /// <summary>
        /// Every call on this instance reads this field, so Init must run before the first access
        /// when a hive other than CurrentUser is wanted.
        /// </summary>
        private RegistryLocation selectedRegistryLocation = RegistryLocation.CurrentUser;

        public void CreateKey(string key)
        {
            try
            {
                if (selectedRegistryLocation == RegistryLocation.CurrentUser)
                {
                    // CreateSubKey opens the key if it already exists and creates any missing
                    // parents; the handle is closed at once because only the key's existence
                    // matters here.
                    Registry.CurrentUser.CreateSubKey(key).Close();
                }
                else
                {
                    Registry.LocalMachine.CreateSubKey(key).Close();
                }
            }
            catch (Exception e)
            {
                FTErrorLogger.Log(e);
            }
        }

        public void DeleteKey(string key)
        {
            try
            {
                if (selectedRegistryLocation == RegistryLocation.CurrentUser)
                {
                    // DeleteSubKey throws when the key is missing or still has sub-keys; either
                    // case is logged below and nothing is removed.
                    Registry.CurrentUser.DeleteSubKey(key);
                }
                else
                {
                    Registry.LocalMachine.DeleteSubKey(key);
                }
            }
            catch (Exception e)
            {
                FTErrorLogger.Log(e);
            }
        }

        public void DeleteValue(string key, string valueName)
        {
            try
            {
                RegistryKey sk = null;

                if (selectedRegistryLocation == RegistryLocation.CurrentUser)
                {
                    sk = Registry.CurrentUser.OpenSubKey(key, true);
                }
                else
                {
                    sk = Registry.LocalMachine.OpenSubKey(key, true);
                }
                if (sk == null)
                {
                    return;
                }

                using (sk)
                {
                    // Checked first because RegistryKey.DeleteValue throws on a missing value
                    // name, so a value that is already absent is simply left alone.
                    if (sk.GetValue(valueName) != null)
                    {
                        sk.DeleteValue(valueName);
                    }
                }
            }
            catch (Exception e)
            {
                FTErrorLogger.Log(e);
            }
        }

        /// <summary>
        /// Converts the stored value with ToString, so a DWORD of 5 reads back as "5"; defaultValue
        /// is returned when the key or value is absent or reading fails.
        /// </summary>
        public string GetValue(string key, string valueName, string defaultValue = "")
        {
            try
            {
                RegistryKey sk = null;
                switch (selectedRegistryLocation)
                {
                    case RegistryLocation.CurrentUser:
                        sk = Registry.CurrentUser.OpenSubKey(key);
                        break;
                    case RegistryLocation.LocalMachine:
                        sk = Registry.LocalMachine.OpenSubKey(key);
                        break;
                    case RegistryLocation.ClassesRoot:
                        sk = Registry.ClassesRoot.OpenSubKey(key);
                        break;
                    // Reached for a location outside the enum, such as 0, which leaves sk null so
                    // that defaultValue is returned.
                    default:
                        break;
                }
                if (sk == null)
                {
                    return defaultValue;
                }
                object value;
                using (sk)
                {
                    value = sk.GetValue(valueName);
                }

                if (value == null)
                {
                    return defaultValue;
                }
                return value.ToString();
            }
            catch (Exception e)
            {
                FTErrorLogger.Log(e);
                return defaultValue;
            }
        }

        public void Init(RegistryLocation location)
        {
            selectedRegistryLocation = location;
        }

        /// <summary>
        /// Opens the key read-only only to test for it: a null result means absent, otherwise the
        /// handle is closed and true returned.
        /// </summary>
        public bool KeyExists(string key)
        {
            try
            {
                if (selectedRegistryLocation == RegistryLocation.CurrentUser)
                {
                    RegistryKey sk1 = Registry.CurrentUser.OpenSubKey(key);
                    if (sk1 == null)
                    {
                        return false;
                    }
                    sk1.Close();
                    return true;
                }
                else if (selectedRegistryLocation == RegistryLocation.ClassesRoot)
                {
                    RegistryKey sk1 = Registry.ClassesRoot.OpenSubKey(key);
                    if (sk1 == null)
                    {
                        return false;
                    }
                    sk1.Close();
                    return true;
                }
                else
                {
                    RegistryKey sk1 = Registry.LocalMachine.OpenSubKey(key);
                    if (sk1 == null)
                    {
                        return false;
                    }
                    sk1.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure, such as denied access, is reported as an absent key and, unlike the
                // other methods, is not logged.
                return false;
            }
        }

        public void SetValue(string key, string valueName, Object valueObject, RegistryValueKind valueKind = RegistryValueKind.String)
        {
            try
            {
                RegistryKey sk = null;
                // A null value returns before any key is opened or created, so nothing is written
                // and no key appears.
                if (valueObject == null)
                {
                    return;
                }

                if (selectedRegistryLocation == RegistryLocation.CurrentUser)
                {
                    // Opens the key writable, creating it with any missing parents when it does
                    // not exist yet, so a value can be set on a fresh key path.
                    sk = Registry.CurrentUser.OpenSubKey(key, true);
                    if (sk == null)
                    {
                        sk = Registry.CurrentUser.CreateSubKey(key);
                    }
                }
                else
                {
                    sk = Registry.LocalMachine.OpenSubKey(key, true);
                    if (sk == null)
                    {
                        sk = Registry.LocalMachine.CreateSubKey(key);
                    }
                }

                using (sk)
                {
                    // The object must be convertible to valueKind, which defaults to String;
                    // otherwise the registry call throws and the error is logged.
                    sk.SetValue(valueName, valueObject, valueKind);
                }
            }
            catch (Exception e)
            {
                FTErrorLogger.Log(e);
            }
        }
    }
}
