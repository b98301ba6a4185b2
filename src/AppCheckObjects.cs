/// <summary>
/// Body of an app event: what happened, a note, the install's serial and the app's version (one of
/// the two, by platform).
/// </summary>
public class AppActivityObject
{
    public string activity_type { get; set; }
    public string note { get; set; }
    public string app_serial { get; set; }
    public string android_app_version { get; set; }
    public string ios_app_version { get; set; }
}

/// <summary>
/// Body of the version check: the running app's version, one of the two by platform.
/// </summary>
public class VersionObject
{
    public string android_app_version { get; set; }
    public string ios_app_version { get; set; }
}

/// <summary>
/// Reply of the version check: update_required is set when the sent version is older than the
/// server's minimum.
/// </summary>
public class VersionCheckObject
{
    public bool update_required { get; set; }
}
