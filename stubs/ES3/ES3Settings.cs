// Stand-in for ES3Settings (Easy Save 3): where a save file lives; encryption and location are stored only.
using System.IO;
using UnityEngine;

public class ES3Settings
{
    public static ES3Settings defaultSettings = new ES3Settings();

    public string path = "SaveFile.es3";
    // Every location is kept as a file under the persistent data path; values are never encrypted.
    public ES3.Location location = ES3.Location.File;
    public ES3.EncryptionType encryptionType = ES3.EncryptionType.None;
    public string encryptionPassword = "password";

    public ES3Settings(string path = null, ES3Settings settings = null)
    {
        var from = settings ?? defaultSettings;   // null only while defaultSettings itself is made
        if (from != null)
        {
            this.path = from.path;
            location = from.location;
            encryptionType = from.encryptionType;
            encryptionPassword = from.encryptionPassword;
        }
        if (path != null) this.path = path;
    }

    public string FullPath => Path.IsPathRooted(path) ? path : Path.Combine(Application.persistentDataPath, path);
}
