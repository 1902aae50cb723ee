/*
 * Starts a network role on startup and again whenever the Game scene loads: host in the tutorial,
 * server when dedicatedServer is set, otherwise a client behind a "Connecting..." window. Loading
 * MainMenu stops both host and client. Client errors and disconnects start a reconnect coroutine,
 * guarded by reconnectTry so only one runs, which retries for a while and then returns to the
 * menu. The window and label come from the scene's Board object, so they are looked up again on
 * each Game load.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.Networking;
using UnityEngine.Networking.Types;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Networking.Match;

public class MyNetworkManager : NetworkManager
{
    public bool allowHosting;
    public bool dedicatedServer;
    /// <summary>
    /// True while AttemptReconnect runs; cleared by a successful connect or a new Game scene.
    /// </summary>
    private bool reconnectTry;
   

    private Board board;
    private GameObject connectionWindow;
    private Text connectionLabel;

	
    private void Start()
    {
        // This subscription lets later scene loads restart networking on the same manager.
        SceneManager.sceneLoaded += OnSceneLoaded;
        GameObject boardObject = GameObject.Find("Board");
        // Without a Board the window fields keep their earlier values, and a null window is not
        // shown.
        if (boardObject != null)
        {
            board = boardObject.GetComponent<Board>();
            connectionWindow = board.connectionWindow;
            connectionLabel = board.connectionLabel;
        }
        if (Board.isTutorial)
        {
            StartHost();
        }
        else if (dedicatedServer)
        {
            StartServer();
        }
        else
        {
            if (connectionWindow != null)
            {
                connectionWindow.SetActive(true);
                connectionLabel.text = "Connecting...";
            }
            StartClient();

        }
    }


    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
		if (scene.name == "MainMenu")
		{
			StopHost ();
			StopClient ();
		}

        else if (scene.name == "Game")
        {
            reconnectTry = false;
            GameObject boardObject = GameObject.Find("Board");
            if (boardObject != null)
            {
                board = boardObject.GetComponent<Board>();
                connectionWindow = board.connectionWindow;
                connectionLabel = board.connectionLabel;
            }
            Debug.Log("A new scene was loaded");
            if (Board.isTutorial)
            {
                StartHost();
            }
            else if (dedicatedServer)
            {
                StartServer();
            }
            else
            {

                // Stops any client left from the previous game before a new one starts.
                StopClient();
                if (connectionWindow != null)
                {
                    connectionWindow.SetActive(true);
                    connectionLabel.text = "Connecting...";
                }
                Debug.Log("Starting Client...");

                this.networkAddress = "game-server.example";
                    StartClient();


            }
        }
    }

    public override void OnStartServer()
    {
        Debug.Log("Server Started!");
    }
    public override void OnStopServer()
    {
        Debug.Log("Server Stopped!");
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        base.OnClientError(conn, errorCode);
        Debug.Log("Error connecting to server");
        if (!reconnectTry)
        {
            StartCoroutine(AttemptReconnect());
        }
    }

    public override void OnClientConnect(NetworkConnection connection)
    {
        base.OnClientConnect(connection);
        reconnectTry = false;
        // On the first join the window stays open; only later connections hide it.
        if (connectionWindow != null && !board.firstJoin)
        {
            connectionWindow.SetActive(false);
        }
        Debug.Log("Connected to Server!");
    }

    public override void OnClientDisconnect(NetworkConnection connection)
    {
        base.OnClientDisconnect(connection);
	// The old client is stopped and shut down so a retry starts a fresh one.
	base.StopClient();
	if (client != null) {
		client.Shutdown ();
	}
        if (connectionWindow != null)
        {
            connectionWindow.SetActive(true);
        }
        connectionLabel.text = "Connection lost!";
        Debug.Log("Connection Lost!");
        // Like an error, a disconnect while a reconnect loop runs starts no other loop.
        if (!reconnectTry)
        {
            StartCoroutine(AttemptReconnect());
        }
    }


    IEnumerator AttemptReconnect()
    {
        reconnectTry = true;
        // Eleven tries, i from 0 to 10, spaced 1.5 s apart: about 16.5 s before giving up.
        for (int i = 0; i <= 10; i++)
        {
            yield return new WaitForSeconds(1.5f);
            // A try restarts the client only while it is still not connected; once connected, the
            // remaining passes just wait.
            if (client == null || !client.isConnected)
            {
		    if (client != null) {
                	client.Shutdown();
		    }
                Debug.Log("Attempting Reconnect");
                connectionLabel.text = "Connecting...";
                   
                        StartClient();
                    
                }
            }
        if (client == null || !client.isConnected)
        {
            // The failure message stays up for 2 s before the main menu loads.
            connectionLabel.text = "Connection failed. \n\nCheck your internet connection and try again later.";
            Debug.Log("Reconnect failed, giving up");
            yield return new WaitForSeconds(2f);
            SceneManager.LoadScene("MainMenu");
        }
    }
}
