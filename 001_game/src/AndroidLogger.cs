/*
 * Copies every Unity log message into a file under the persistent data path and keeps the previous
 * run's file as a backup. OnEnable rotates the two files and opens a fresh writer, then
 * logCallback appends the condition and stack trace of each message and flushes it at once.
 */
using System.IO;
using UnityEngine;

public class AndroidLogger : MonoBehaviour
{
    private StreamWriter logStreamWriter;

    void OnEnable()
    {
        DontDestroyOnLoad(gameObject);
        // The previous enable's file is closed before it is rotated.
        logStreamWriter?.Close();

        string logFileName = Path.Combine(Application.persistentDataPath, "Log.txt");
        string oldlogFileName = Path.Combine(Application.persistentDataPath, "oldLog.txt");
        // The old backup is deleted first because File.Move throws when its target already exists.
        if (File.Exists(oldlogFileName))
        {
            File.Delete(oldlogFileName);
        }
        if (File.Exists(logFileName))
        {
            File.Move(logFileName, oldlogFileName);
        }
        logStreamWriter = new StreamWriter(new FileStream(logFileName, FileMode.Create));

        // Subscribed once, however often the component is enabled.
        Application.logMessageReceived -= logCallback;
        Application.logMessageReceived += logCallback;
    }

    void logCallback(string condition, string stackTrace, LogType type)
    {
        logStreamWriter.WriteLine(condition);
        logStreamWriter.WriteLine(stackTrace);
        logStreamWriter.Flush();
    }
}
