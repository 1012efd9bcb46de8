using System.IO;
using UnityEngine;

/// <summary>
/// Level files: built-in ones are read from StreamingAssets, custom ones live under
/// persistentDataPath.
/// </summary>
public static class FileHelper
{
    public static string ReadFileFromStreamingAsset(string path)
    {
        return File.ReadAllText(Path.Combine(Application.streamingAssetsPath, path));
    }

    /// <summary>
    /// A missing file is created empty, with its folders, and reads as "".
    /// </summary>
    public static string ReadFileOrCreat(string path)
    {
        CreateFileInPersistentData(path);
        return File.ReadAllText(Path.Combine(Application.persistentDataPath, path));
    }

    public static void CreateFileInPersistentData(string path)
    {
        string fullPath = Path.Combine(Application.persistentDataPath, path);
        if (!File.Exists(fullPath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, string.Empty);
        }
    }

    public static void WriteFile(string path, string text)
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, path), text);
    }
}
