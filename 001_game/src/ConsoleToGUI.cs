/*
 * Shows the newest log text in an on-screen text area, toggled by space or a touch with two or
 * more fingers. Initialize must be called to subscribe Log, and OnDisable unsubscribes it.
 */
using UnityEngine;
public class ConsoleToGUI : MonoBehaviour
{
    string myLog = "*begin log";
    bool doShow = true;
    readonly int kChars = 1500;

    internal void Initialize()
    {
        Application.logMessageReceived += Log;
        DontDestroyOnLoad(gameObject);
    }

    void OnDisable()
    {
        Application.logMessageReceived -= Log;
    }

    void Update()
    {

        if (Input.GetKeyDown(KeyCode.Space) || Input.touchCount >= 2)
        {
            doShow = !doShow;
        }
    }
    public void Log(string logString, string stackTrace, LogType type)
    {
        myLog = myLog + "\n" + logString;
        // Keeps only the last 1500 characters and drops the oldest text from the front.
        if (myLog.Length > kChars)
        {
            myLog = myLog.Substring(myLog.Length - kChars);
        }
    }

    void OnGUI()
    {
        if (!doShow)
            return;

        // Scales GUI coordinates so the text area below is laid out for a 1200 by 800 screen.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / 1200.0f, Screen.height / 800.0f, 1));

        GUI.TextArea(new Rect(10, 10, 540, 700), myLog);

    }
}
