using UnityEngine;
using UnityEngine.Networking;
public class WorldSender : NetworkBehaviour {

	// Use this for initialization
	void Start () {
		
	}

    private int index = 0;

    private float c = 10.0f;

    [RPC]
    public void RpcGetMap(byte[] maps,Vector3 p)
    {
        Debug.Log(p);
    }
    void send()
    {
        // Stops once index reaches the count of updated chunks, so each call sends at most one.
        if (index >= Chunk.updatedchunks.Count)
        {
            return;
        }
        
        RpcGetMap(new byte[] { (byte)(0xb7),(byte)(0xde),(byte)(0x19) }, new Vector3(1,8,3));
        index++;
    }
	
	// Update is called once per frame
	void Update () {

        c += Time.deltaTime;
        // Runs only on the server for remote players' objects, since connectionToClient exists
        // only there.
        if (!isLocalPlayer && isServer)
        {
            // c restarts at zero after a send, so it is compared with lastMessageTime plus one
            // second.
            if (c > connectionToClient.lastMessageTime + 1.0f)
            {
                send();
                c = 0.0f;
            }
        }	
	}

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        
    }

    private void UNetVersion()
    {
    }
}
