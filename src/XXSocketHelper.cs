using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// This holds the game's socket.
/// </summary>
public class XXSocketHelper
{
    private static XXSocketHelper instance;

    public static XXSocketHelper SktHelp_Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new XXSocketHelper();
            }
            return instance;
        }
    }

    public Socket socket;

    /// <summary>
    /// Closes the socket, if there is one, and logs the code.
    /// </summary>
    public void XXSkt_Disconnect(int code)
    {
        Debug.Log("XXSkt_Disconnect code->" + code);
        if (socket != null)
        {
            socket.Close();
            socket = null;
        }
    }
}
