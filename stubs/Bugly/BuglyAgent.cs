// Stand-in for the Bugly crash-report SDK: each call is written to the console.
using System;

/// <summary>
/// Each call here only writes to the console; the real SDK sends crash reports.
/// </summary>
public static class BuglyAgent
{
    public static void InitWithAppId(string appId)
    {
        Console.WriteLine("BuglyAgent.InitWithAppId " + appId);
    }

    public static void EnableExceptionHandler()
    {
        Console.WriteLine("BuglyAgent.EnableExceptionHandler");
    }

    public static void ConfigAutoQuitApplication(bool autoQuit)
    {
        Console.WriteLine("BuglyAgent.ConfigAutoQuitApplication " + autoQuit);
    }

    public static void ReportException(string name, string message, string stackTrace)
    {
        Console.WriteLine("BuglyAgent.ReportException " + name + ": " + message + "\n" + stackTrace);
    }
}
