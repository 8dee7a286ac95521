/*
 * Supplies the shared license-check logic with this app's endpoints, language zone and version
 * values. After a successful check it saves the license to user data.
 */
using Cyrolia;

public class LicenseChecker : LicenseCheckerBase
{
    public override string WebserverCheckURL => ProtectedData.GetWebserverCheckURL();
    public override string WebserverConfirmURL => ProtectedData.GetWebserverConfirmURL();
    public override string LanguageZone => Language.CurrentZone.ToZoneName();
    public override int VersionAsInt => 13001;
    public override string VersionAsString => Version.AsString;
    public override string GetVersionAsString(int version) => Version.GetVersionAsString(version);

    protected override bool UpdateUserData(string id, string key, LicenseCheckResponse response)
    {
        // Replaces any stored license with the key and the features and expiry dates from the
        // server.
        Userdata.License = new LicenseData(id, key, response.Features, response.ExpirationDate, response.DlcExpirationDate);
        // Returns whether saving worked, so the caller knows if the license was stored.
        return Userdata.Save();
    }
}
