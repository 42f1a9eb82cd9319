// Where a user's value is kept: this device's save (PlayerPrefs), the server's copy (Parse), or both.
[System.Flags]
public enum UserDataStore
{
    Local = 1,
    Server = 2,
    LocalAndServer = Local | Server,
}
