namespace Porter.App;

/// <summary>
/// Names of the authorization policies that Program.cs defines.
/// </summary>
public static class AppPolicy
{
    public const string CanReadData = "CanReadData";
    public const string CanWriteData = "CanWriteData";
    public const string IsAdmin = "IsAdmin";
    public const string IsDeveloper = "IsDeveloper";
    public const string CanReadValidationReports = "CanReadValidationReports";
}
