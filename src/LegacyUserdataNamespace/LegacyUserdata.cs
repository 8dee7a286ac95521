/*
 * Loads a legacy user-data record from Internal/userdata into the static Instance by reading the
 * text, XOR-decoding it with a key built from Userdata.GetXorKey, and parsing the result as JSON.
 * Load reports false on any failure, leaving Instance as it was.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace LegacyUserdataNamespace
{
    public class LegacyUserdata
    {
        public int AppVersion;
        public string LicenseID;
        public string LicenseKey;
        public LicenseFeatures LicenseFeatures;
        public DateTime? LicenseExpirationDate;
        public HashSet<string> Items = new HashSet<string>();
        public static LegacyUserdata Instance;

        public static bool Load()
        {
            string data;
            try
            {
                // Read or decode errors are swallowed without logging; only JSON parse errors
                // reach Debug.LogException.
                ReadFromFile("Internal/userdata", out data);
            }
            catch
            {
                return false;
            }

            try
            {
                Instance = JsonConvert.DeserializeObject<LegacyUserdata>(data);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }
        
        private static bool ReadFromFile(string relativePath, out string data)
        {
            data = UnifiedIO.File.ReadText(relativePath);
            // The key is first passed through ImproveString with -1, and the XOR must use that
            // same key for the text to decode.
            data = Obfuscation.Xor(data, Obfuscation.ImproveString(Userdata.GetXorKey(), -1));
            return true;
        }
    }
}
