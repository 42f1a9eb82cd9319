using UnityEngine;

/// <summary>
/// Configures the Parse client from the values set on this component and deletes any
/// Parse.settings file left in the persistent data folder.
/// </summary>
public class zParseSettings : MonoBehaviour
{
    public string restApiKey;
    public string applicationID;
    public bool Logging;

    private void Awake()
    {
        ZParse.AppID = applicationID;
        ZParse.RestApiKey = restApiKey;
        ZParse.Logging = Logging;

        // Deleted on every Awake, so the client settings come only from the fields above.
        string path = System.IO.Path.Combine(Application.persistentDataPath, "Parse.settings");
        ZFileUtils.DeleteFile(path);
    }
}
