/*
 * Keeps one process-wide ScsClient. The first Connect call creates and connects it, using a random
 * user name against a local address, and this component's Update then drives it every frame
 * through MainLoopFrame.
 */
using System;
using System.Diagnostics;
using ScsService.Client;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ScsServiceInstant : MonoBehaviour
{
    private static ScsClient _client;

    public static ScsClient Client
    {
        get { return _client; }
    }
    
	public static void Connect()
	{
        Connect("UnityUser_" + UnityEngine.Random.Range(0, 10000), "127.0.0.1", 5500);
    }

    static void Connect(string userName, string serverIp, int serverPort)
    {
        // Once a client exists, later Connect calls do nothing, so the arguments of a second call
        // are never used.
        if (_client == null)
        {
            _client = new ScsClient(userName, serverIp, serverPort);
            _client.Connect();
        }
    }
    // Update is called once per frame
    void Update()
	{
        if (_client != null)
	    {
            _client.MainLoopFrame();
	    }

	}
	
}
