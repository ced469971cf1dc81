/*
 * Sends map data from the server to the client that owns this object and logs the position it
 * carries on that client. Update times the sends, send() stops once index reaches
 * Chunk.updatedchunks.Count, and CallRpcGetMap packs the bytes and vector behind the RPC hash and
 * netId. On the client, the static constructor's registration routes that hash to
 * InvokeRpcRpcGetMap, which reads the fields back in the same order.
 */
using UnityEngine;
using UnityEngine.Networking;
public class WorldSender : NetworkBehaviour {

	// Use this for initialization
	void Start () {
		
	}

    /// <summary>
    /// Advances by one per send and is not reset here, so sends stop for good after
    /// updatedchunks.Count of them.
    /// </summary>
    private int index = 0;

    /// <summary>
    /// Starting at 10 lets the first eligible frame pass the one-second wait at once.
    /// </summary>
    private float c = 10.0f;

    [ClientRpc]
    public void RpcGetMap(byte[] maps,Vector3 p)
    {
        Debug.Log(p);
    }
    void send()
    {
        if (index >= Chunk.updatedchunks.Count)
        {
            return;
        }
        
        CallRpcGetMap(new byte[] { 0xb7, 0xde, 0x19 }, new Vector3(1,8,3));
        index++;
    }
	
	// Update is called once per frame
	void Update () {

        c += Time.deltaTime;
        if (!isLocalPlayer && isServer)
        {
            // c counts the seconds since the last send and lastMessageTime is when the client last
            // spoke, so a send waits one second after each.
            if (c > 1.0f && Time.time > connectionToClient.lastMessageTime + 1.0f)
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

    protected static void InvokeRpcRpcGetMap(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcGetMap called on server.");
            return;
        }
        ((WorldSender)obj).RpcGetMap(reader.ReadBytesAndSize(), reader.ReadVector3());
    }

    public void CallRpcGetMap(byte[] maps, Vector3 p)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcGetMap called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        // Must equal the key registered at 169, or clients can't route the call.
        writer.WritePackedUInt32((uint)kRpcRpcGetMap);
        writer.Write(GetComponent<NetworkIdentity>().netId);

        // Bytes then vector, matching the read order at 143.
        writer.WriteBytesFull(maps);
        writer.Write(p);
        this.SendRPCInternal(writer, 0, "RpcGetMap");
    }

    static int kRpcRpcGetMap = -687962604;

    static WorldSender()
    {
        NetworkBehaviour.RegisterRpcDelegate(typeof(WorldSender), kRpcRpcGetMap, new NetworkBehaviour.CmdDelegate(WorldSender.InvokeRpcRpcGetMap));
        NetworkCRC.RegisterBehaviour("WorldSender", 0);
    }
}
