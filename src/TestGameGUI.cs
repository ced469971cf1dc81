using UnityEngine;

using UnityEngine.Networking;
using UnityEngine.SceneManagement;
public class TestGameGUI : MonoBehaviour {
    public NetworkManager nm;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    void OnGUI()
    {
        // Shows this machine's own address, the one that Host listens on below. Client connects
        // to the host's address set on the manager.
        GUI.Label(new Rect(0, 0, 100, 30), Network.player.ipAddress);

        if (!nm.isNetworkActive)
        {
            // The two buttons are 200 by 40 and centred, offset 50 above and below the middle so
            // they don't overlap.
            if (GUI.Button(new Rect((Screen.width/2-100), (Screen.height/2 - 20 - 50), 200, 40), "Host"))
            {
                nm.networkAddress = Network.player.ipAddress;
                nm.StartHost();
            }

            if (GUI.Button(new Rect((Screen.width/2 - 100), (Screen.height/2-20+50),200,40), "Client"))
            {
                nm.StartClient();
            }
        }
        else 
        {
            if (GUI.Button(new Rect((Screen.width/2 - 100),0,200,40),"Stop"))
            {
                // Only the host owns the world, so only it saves chunk and entity data before
                // shutting down.
                if (!Chunk.isClient)
                {
                    Chunk.SaveData();
                    EntityManager.SaveData();
                }
				
                // Both stops run so the button works in either role before the main scene is
                // reloaded.
                nm.StopHost();
                nm.StopClient();
                SceneManager.LoadScene("main");
            }
        }
    }
    public void testMsg(NetworkMessage msg)
    {
        Debug.Log(msg);
    }
    
}
