/*
 * Registers three document-event post-hooks through PWWrapper at initialization and routes each
 * one to a handler method on one shared HookCallback instance. It also supplies command entry
 * points and a menu-state callback that enables its menu items only for administrators. The
 * commands read string settings by negative numeric setting IDs. ProjectCommand refreshes document
 * windows when a web service URL setting is present, and otherwise asks the user to set it. Two
 * private helpers copy named values to and from a per-user registry key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AlroLor
{
    public class AlroLor
    {
        /// <summary>
        /// One handler object whose methods back all three hook delegates.
        /// </summary>
        public static HookCallback g_hooks = new HookCallback();
        /// <summary>
        /// The delegates are held in static fields so they stay reachable while native code may
        /// still call them; a delegate kept only in a local could be collected by the garbage
        /// collector.
        /// </summary>
        public static PWWrapper.GenericHookFunction g_CreateDocumentHook = null;
        public static PWWrapper.GenericHookFunction g_UpdateLinkDataHook = null;
        public static PWWrapper.GenericHookFunction g_CheckInDocumentHook = null;

        const int IDOK = 1;
        /// <summary>
        /// Setting IDs passed to PWWrapper.GetPWStringSetting; the commands read their values by
        /// these IDs.
        /// </summary>
        const int SETTING_ID_URL = -1527;
        const int SETTING_ID_PARAMS_FILE_GUID = -1528;
        const int SETTING_ID_OWNER_KEY = -1529;
        const int SETTING_ID_DEFAULT_EMAIL = -1530;
        const int SETTING_ID_DEFAULT_SCHEME = -1531;

        public const string MESSAGE_BOX_DESCRIPTION = "Mark for Validation";
        const string REGISTRY_PATH = @"SOFTWARE\Wow6432Node\BentleyPS\AlroLor";

        /// <summary>
        /// Must run before any hook can fire. Each delegate is created and stored in its field
        /// first, then registered as a post-hook. Returns 1 unconditionally.
        /// </summary>
        public static int CustomInitialize(int ulMask, IntPtr lpReserved)
        {
            //1218 - After Update Link Data.
            g_UpdateLinkDataHook = new PWWrapper.GenericHookFunction(g_hooks.UpdateLinkDataPostHook);
            PWWrapper.aaApi_AddHook(1218, PWWrapper.HookTypes.AAPOSTHOOK, g_UpdateLinkDataHook);
            //1202 - After Create Document.
            g_CreateDocumentHook = new PWWrapper.GenericHookFunction(g_hooks.CreateDocumentPostHook);
            PWWrapper.aaApi_AddHook(1202, PWWrapper.HookTypes.AAPOSTHOOK, g_CreateDocumentHook);
            //1210 - After Check In Document.
            g_CheckInDocumentHook = new PWWrapper.GenericHookFunction(g_hooks.CheckInDocumentPostHook);
            PWWrapper.aaApi_AddHook(1210, PWWrapper.HookTypes.AAPOSTHOOK, g_CheckInDocumentHook);
            ELLERAUtilities.WriteLog("AlroLors registered.");
            return 1;
        }

        public static int ProjectCommand(int iProjectId)
        {
            string sUrl = PWWrapper.GetPWStringSetting(SETTING_ID_URL);
            // A null or empty URL only shows the prompt; the document window refresh runs only
            // when a URL exists.
            if (!string.IsNullOrEmpty(sUrl))
            {
                try
                {
                }
                catch (Exception e)
                {
                    ELLERAUtilities.WriteLog(e.Message);
                    ELLERAUtilities.WriteLog(e.StackTrace);
                }
                PWWrapper.aaApi_UpdateDocumentWindows();
            }
            else
            {
                MessageBox.Show("Set web service address first");
            }
            return 1;
        }

        public static int GenericCommand()
        {
            string sUrl = PWWrapper.GetPWStringSetting(SETTING_ID_URL);
            string sKey = PWWrapper.GetPWStringSetting(SETTING_ID_OWNER_KEY);
            string sParamsFileGUID = PWWrapper.GetPWStringSetting(SETTING_ID_PARAMS_FILE_GUID);
            string sDefaultEmail = PWWrapper.GetPWStringSetting(SETTING_ID_DEFAULT_EMAIL);
            string sDefaultScheme = PWWrapper.GetPWStringSetting(SETTING_ID_DEFAULT_SCHEME);

            return 1;
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it if missing, and each dictionary entry is
        /// written as a named value, so an existing name is overwritten. Returns true even when the
        /// key could not be opened.
        /// </summary>
        private static bool WriteValuesToRegistry(Dictionary<string, object> dictValues)
        {
            RegistryKey rk = Registry.CurrentUser;
            RegistryKey subKey = rk.CreateSubKey(REGISTRY_PATH);
            if (subKey != null)
            {
                foreach (KeyValuePair<string, object> kvp in dictValues)
                {
                    subKey.SetValue(kvp.Key, kvp.Value);
                }
                subKey.Close();
            }
            return true;
        }

        /// <summary>
        /// Returns an empty dictionary when the key does not exist; otherwise one entry per value
        /// name, keeping the first if a name repeats.
        /// </summary>
        private static Dictionary<string, object> ReadValuesFromRegistry()
        {
            RegistryKey rk = Registry.CurrentUser;
            RegistryKey subKey = rk.OpenSubKey(REGISTRY_PATH);
            Dictionary<string, object> dictValues = new Dictionary<string, object>();
            if (subKey != null)
            {
                string[] keyList = subKey.GetValueNames();

                foreach (string key in keyList)
                {
                    if (!dictValues.ContainsKey(key))
                        dictValues.Add(key, subKey.GetValue(key));
                }
                subKey.Close();
            }
            return dictValues;
        }

        /// <summary>
        /// Both arguments are ignored; the state depends only on whether the current user is an
        /// administrator.
        /// </summary>
        public static PWWrapper.MenuItemStateFlag MenuStateFunction(uint uiCmdId, uint ulState)
        {
            if (PWWrapper.aaApi_IsCurrentUserAdmin())
                return PWWrapper.MenuItemStateFlag.Show;
            else
                return PWWrapper.MenuItemStateFlag.GrayedOut;
        }
    }
}
