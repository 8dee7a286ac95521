/*
 * Plain data holders for a license: its identifier, key, enabled features and optional expiration
 * dates for the base game and DLC, plus flags that record whether each expiry message has already
 * been shown.
 */
using System;

namespace Cyrolia {
    public class LicenseData {
        public string ID;
        public string Key;
        public LicenseFeatures Features;
        public DateTime? ExpirationDate;
        public DateTime? DlcExpirationDate;

        public LicenseData () {
        }

        public LicenseData (string id, string key, LicenseFeatures features, DateTime? expirationDate, DateTime? dlcExpirationDate) {
            ID = id;
            Key = key;
            Features = features;
            ExpirationDate = expirationDate;
            DlcExpirationDate = dlcExpirationDate;
        }
    }

    public class LicenseDynamicData {
        [NonSerialized]
        public bool HasShownLicenseExpiredMessage;
        public bool HasShownDlcExpiredMessage;
    }
}
