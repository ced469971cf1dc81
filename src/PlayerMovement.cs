/*
 * Runs the local player's movement, camera and block placement in a chunked block world, and
 * carries the networking that keeps that world the same on every peer. On a joining client, Start
 * sends CmdGetServerInfo. The server packs Chunk.differs into byte arrays and answers with
 * TargetGetServerInfo, which rebuilds the differs, initializes Chunk and EntityManager, builds
 * nearby chunks and then asks for entities through CmdGetEntityInfo. Edits go from Put to a Cmd on
 * the server, which sends them back out as a ClientRpc that every client applies. Each Call method
 * writes its arguments in the order its Invoke counterpart reads them, and the static constructor
 * binds every key to its handler.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityStandardAssets.CrossPlatformInput;

public class PlayerMovement : NetworkBehaviour {
    /// <summary>
    /// Fetched in Start and used by Update for moving and by getGrounded for the ground test.
    /// </summary>
    CharacterController cc;
    /// <summary>
    /// Accumulated yaw in degrees. Update adds to it each frame and rebuilds the rotation from it,
    /// so turning never drifts in pitch or roll.
    /// </summary>
    float rot;
	float jumpA;
	/// <summary>
	/// Vertical speed in units per second. Gravity lowers it each frame, it is reset to zero on
	/// landing, and a jump sets it to 18.
	/// </summary>
	float vy;
    bool grounded;
    Vector3 move; 
    /// <summary>
    /// Index into items for the selected slot. It is stored by SetInventory and read by Put.
    /// </summary>
    public int inv;
    /// <summary>
    /// Holds the slot contents. Values below 10 are block types, 10 and above are free blocks with
    /// id value minus 10, and 0 on a "Block" hit removes that entity.
    /// </summary>
    public byte[] items;
    public int[] amount;
    /// <summary>
    /// Camera mode in the range 0 to 2, cycled by ChangeView and applied at the end of Update.
    /// </summary>
    int view = 0;
    
    /// <summary>
    /// Seconds left until the next chunk check. generate resets it to 0.5, and Update counts it
    /// down.
    /// </summary>
    float generationTimer;
    /// <summary>
    /// Chunk prefab that generate instantiates; Start also hands it to Chunk.
    /// </summary>
    public GameObject one_chunk;
    /// <summary>
    /// Becomes true once Chunk.isInited reports ready; until then Update returns before any input
    /// or movement.
    /// </summary>
    bool finished;
    public GameObject canv, cam;
    static bool loaded = false;
   
    [Command ]
    public void CmdGetEntityInfo(){
      
        
        // Server side: answers the requesting client with a snapshot of every entity in
        // EntityManager.entities.
        Debug.Log("get2");
        
        List<int> xs = new List<int>();
        List<int> ys = new List<int>();
        List<int> zs = new List<int>();
        List<int> rxs = new List<int>();
        List<int> rys = new List<int>();
        List<int> rzs = new List<int>();
        byte[] ts = new byte[EntityManager.entities.Count];
        byte[] ids = new byte[EntityManager.entities.Count];
        for (int i = 0; i < EntityManager.entities.Count; i++) {
            ts[i] = (byte)EntityManager.entities[i].type;
            ids[i] = (byte)EntityManager.entities[i].id;
            // Positions are sent as fixed point in thousandths. For example, x = 3.2567 becomes
            // 3256 here and 3.256 after the client multiplies by 0.001.
            xs.Add((int)(EntityManager.entities[i].transform.position.x*1000));
            ys.Add((int)(EntityManager.entities[i].transform.position.y * 1000));
            zs.Add((int)(EntityManager.entities[i].transform.position.z * 1000));
            // Euler angles are cut to whole degrees, so 45.7 arrives as 45.
            rxs.Add((int)(EntityManager.entities[i].transform.eulerAngles.x));
            rys.Add((int)(EntityManager.entities[i].transform.eulerAngles.y));
            rzs.Add((int)(EntityManager.entities[i].transform.eulerAngles.z));
        }
        // connectionToClient sends the reply only to the client that owns this player object, not
        // to everyone.
        CallTargetGetEntityInfo(this.connectionToClient, GetByteArrayFromIntArray(xs.ToArray()), GetByteArrayFromIntArray(ys.ToArray()), GetByteArrayFromIntArray(zs.ToArray()), GetByteArrayFromIntArray(rxs.ToArray()), GetByteArrayFromIntArray(rys.ToArray()), GetByteArrayFromIntArray(rzs.ToArray()), ts, ids);
    }


    

    [TargetRpc]
    public void TargetGetEntityInfo(NetworkConnection target, byte[] xs1, byte[] ys1, byte[] zs1, byte[] rxs1, byte[] rys1, byte[] rzs1, byte[] ts,byte[] ids)
    {
        // Client side: decodes the parallel arrays and spawns one entity per index. ts and ids are
        // indexed with the same i, so all eight arrays must hold the same count.
        Debug.Log(xs1.Length+" enetity");
        int[] xs = GetIntArrayFromByteArray(xs1);
        int[] ys = GetIntArrayFromByteArray(ys1);
        int[] zs = GetIntArrayFromByteArray(zs1);
        int[] rxs = GetIntArrayFromByteArray(rxs1);
        int[] rys = GetIntArrayFromByteArray(rys1);
        int[] rzs = GetIntArrayFromByteArray(rzs1);
        for(int i=0;i<xs.Length;i++){
            // Scaling by 0.001 undoes the thousandths encoding used in CmdGetEntityInfo.
            EntityManager.Spawn(ts[i],ids[i],new Vector3(xs[i], ys[i], zs[i])*0.001f,Quaternion.Euler(new Vector3(rxs[i], rys[i], rzs[i])));
        }
    }

	[Command ]
	public void CmdGetServerInfo(){
		
		// Server side: sends the requesting client the list of Chunk.differs, each as x, y, z and
		// a type.
		Debug.Log ("get");
		
		List<int> xs = new List<int> ();
		List<int> ys = new List<int> ();
		List<int> zs = new List<int> ();
		byte[] ts = new byte[Chunk.differs.Count];
		for (int i = 0; i < Chunk.differs.Count; i++) {
			// The type is cut to one byte, so only values 0 to 255 come through unchanged.
			ts [i] = (byte)Chunk.differs [i].type;
			xs.Add (Chunk.differs [i].x);
			ys.Add (Chunk.differs [i].y);
			zs.Add (Chunk.differs [i].z);
		}
		CallTargetGetServerInfo (this.connectionToClient, GetByteArrayFromIntArray(xs.ToArray()), GetByteArrayFromIntArray(ys.ToArray()), GetByteArrayFromIntArray(zs.ToArray()), ts);
	}

    bool sending;
    float sentTime;
    int sendindex;
    NetworkConnection sendingConnection;
    bool sent;
    void sendperframe() {
        if (sending) {
            Debug.Log("sending");
            sentTime += Time.deltaTime;
            if (sentTime > 1.0f) {
                Debug.Log("sent");
                sentTime = 0;
                sendindex++;
                if (sendindex >= Chunk.updatedchunks.Count) {
                    sending = false;
                    sent = true;
                }
            }
        }
    }
    void startsending(NetworkConnection nc) {
        sendingConnection = nc;
        sending = true;
        sendindex = 0;
    }
    int indexOfBuffer;

    
    //send method
    public static byte[] GetByteArrayFromIntArray(int[] intArray)
    {
        // Four bytes per int, in the machine's byte order from BitConverter. For example, [1, 2]
        // gives 8 bytes.
        byte[] byteArray = new byte[intArray.Length * 4]; 

        for (int i = 0; i < intArray.Length; i++)
        {
            System.Array.Copy(System.BitConverter.GetBytes(intArray[i]), 0, byteArray, i * 4, 4);
        }
        return byteArray;
    }

    //recieve method
    public static int[] GetIntArrayFromByteArray(byte[] byteArray)
    {
        // Reverses GetByteArrayFromIntArray. The length is expected to be a multiple of four: with
        // 6 bytes, data has one slot and reading at offset 4 throws an exception.
        int[] data = new int[byteArray.Length / 4]; 

        for (int i = 0; i < byteArray.Length; i += 4)
        {
            data[i / 4] = System.BitConverter.ToInt32(byteArray, i);
        }
        return data;
    }

	[TargetRpc]
    public void TargetGetServerInfo (NetworkConnection target, byte[] xs1, byte[] ys1, byte[] zs1, byte[] ts){
        // Client side: replaces the local differs with the server's list, then starts the world.
        // Init must run after differs is replaced so that Chunk sees the server's list.
        Debug.Log(xs1.Length);
        int[] xs = GetIntArrayFromByteArray ( xs1);
        int[] ys = GetIntArrayFromByteArray (ys1);
        int[] zs = GetIntArrayFromByteArray (zs1);
		Chunk.differs = new List<Differ> ();
		for (int i = 0; i < xs.Length; i++) {
			Chunk.differs.Add(new Differ( xs[i],ys[i],zs[i],ts[i]));
		}
		// On a host this RPC would run with isServer true, so the flags record whether this peer
		// is a pure client.
		Chunk.isClient = !isServer;
		Chunk.Init ();
        EntityManager.isClient = !isServer;
        EntityManager.Init();
        Chunk.UpdateFromServer();
        // Setting sent lets Update move past its first guard.
        sent = true;
        loaded = true;
        // Android builds a 13x13 grid of chunk positions at range 6; other platforms build a 21x21
        // grid (441 positions) at range 10.
        if (Application.platform == RuntimePlatform.Android)
        {
            generate(6);
        }
        else
        {
            generate(10);
        }
        // Entities are requested only after EntityManager.Init has run above, so the spawns in
        // TargetGetEntityInfo land in a manager that is already set up.
        CallCmdGetEntityInfo();
	}

    [Command]
    public void CmdPutblockAt(Vector3 p, byte type, uint a)
    {
        // Server side: sends the edit out to all clients. On a host the server's own client
        // applies it through the RPC as well.
        Debug.Log("someone put the block at" + p);
        CallRpcPutblockAt(p,type, a);
    }

    [ClientRpc]
    public void RpcPutblockAt(Vector3 p, byte type, uint a)
    {
        // Applies a block edit on each client by writing straight into Chunk.
        Debug.Log("someone put the block at" + p);
        Chunk.setBlockAt(p, type);
    }
    [Command]
    public void CmdPutfreeblockAt(int type,int id, Vector3 p, Quaternion rot, uint a)
    {
        // Server relay for a free-block spawn. It forwards type, id, position and rotation
        // unchanged.
        Debug.Log("someone put the free block at" + p);
        CallRpcPutfreeblockAt(type,id, p,rot, a);
    }

    [ClientRpc]
    public void RpcPutfreeblockAt(int type,int id, Vector3 p, Quaternion rot, uint a)
    {
        Debug.Log("someone put the free block at" + p);
        EntityManager.Spawn(type,id,p, rot);
    }

    [Command]
    public void CmdRemovefreeblockAt(int id, uint a)
    {
        CallRpcRemovefreeblockAt(id,a);
    }

    [ClientRpc]
    public void RpcRemovefreeblockAt(int id, uint a)
    {
        EntityManager.Despawn(id);
    }
    

    [ClientCallback]
    public void ChangeView()
    {
        // Cycles 0 → 1 → 2 → 0. Update reads the value to place the camera.
        if (!NetworkClient.active)
            return;
        view++;
        if (view > 2)
        {
            view = 0;
        }
    }
    public void ReloadForDebug()
    {
        // Each save is wrapped on its own, so a failure in one save does not stop the other save
        // or the scene reload.
        try
        {
            Chunk.SaveData();
        }
        catch
        {
        }
        try
        {
            EntityManager.SaveData();
        }
        catch
        {
        }
        Debug.Log(Application.dataPath);
        UnityEngine.SceneManagement.SceneManager.LoadScene("main");
    }
	void OnConnectedToServer(){
        Debug.Log ("Connected to server");
	}
    [ClientCallback]
    void Start()
    {
        // Runs on every client copy of this object; only the local player keeps its canvas and
        // camera.
        if (!NetworkClient.active)
            return;
        // Set before the isLocalPlayer check, so every copy passes the prefab to Chunk.
        Chunk.one_chunk = one_chunk;
        cc = GetComponent<CharacterController>();

        if (!isLocalPlayer)
        {
            canv.SetActive(false);
            cam.SetActive(false);
            return;
        }
        // Detaching the canvas keeps the UI from following the player's transform.
        canv.transform.SetParent(null);
        if(!isServer){
            // A pure client asks the server for world data; its world starts later in
            // TargetGetServerInfo.
            CallCmdGetServerInfo ();
            Debug.Log ("get");
        }
        // There are five slots: 0, 1, 2, then 10 (the free block with id 0), and slot 4 left at 0.
        items = new byte[5];
        amount = new int[5];
        items[0]=byte.Parse( "0");
        items[1] = byte.Parse("1");
        items[2] = byte.Parse("2");
        items[3]=10;
        // A host owns the world data already, so it starts Chunk and EntityManager here without a
        // round trip.
        if (isServer) {
            Chunk.isClient = !isServer;
            Chunk.Init ();
            EntityManager.isClient = !isServer;
            EntityManager.Init();
            sent = true;
            loaded = true;
            if (Application.platform == RuntimePlatform.Android)
            {
                generate(6);
            }
            else
            {
                generate(10);
            }
        }

    }
    [ClientCallback]
    void Update()
    {
        // Only the local player's copy, after world data arrived and chunks are ready, reads input
        // and moves.
        if (!NetworkClient.active)
            return;
        if (!isLocalPlayer)
        {
            return;
        }
        if (!sent)
        {
            return;
        }
        if (!finished)
        {
            if (Chunk.isInited())
            {
                finished = true;
            }
            return;
        }
        
        grounded = getGrounded();
        if (Application.platform == RuntimePlatform.Android)
        {
            // Only touches that ended count. A touch places something if it is above y = 450 and
            // more than 100 pixels from each side, or if it is right of x = 300 and more than 100
            // pixels from the top and bottom. The first touch that matches is used and the rest
            // are skipped.
            for (int i = 0; i < Input.touchCount; i++)
            {
                if (Input.touches[i].phase == TouchPhase.Ended)
                {
                    Vector2 sp = Input.touches[i].position;
                    if ((sp.y > 450 && 100 < sp.x && sp.x< Screen.width-100) || (300 < sp.x && Screen.height - 100 > sp.y && sp.y > 100))
                    {
                        Put(sp);
                        break;
                    }
                }
            }
        }
        else
        {
            Vector2 sp = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                
                // The mouse test has the same band as the touch test, but the upper area has no
                // side margin.
                if (sp.y > 450 || (300 < sp.x && Screen.height - 100 > sp.y && sp.y > 100))
                {
                    Put(Input.mousePosition);
                }
                
            }
        }

        // The axis is rounded to half steps and turns at 90 degrees per second at full. For
        // example, an axis of 0.7 gives round(1.4)/2 = 0.5, so 45 degrees per second.
        rot += (Mathf.Round(CrossPlatformInputManager.GetAxis("Horizontal") * 2.0f) / 2.0f) * 90 * Time.deltaTime;

        transform.rotation = Quaternion.Euler(0, rot, 0);
        // The forward axis is rounded to -1, 0 or 1, giving 15 units per second along the current
        // facing.
        Vector3 move = new Vector3(0, 0, Mathf.Round(CrossPlatformInputManager.GetAxis("Vertical"))) * Time.deltaTime;
        move *= 15;
        move = transform.rotation * move;
        // Gravity is 36 units per second squared. With a jump speed of 18, the jump peaks at
        // 18²/(2·36) = 4.5 units.
        vy -= 36f * Time.deltaTime;
        // Resetting only while falling keeps speed from building up on the ground but lets a jump
        // started this frame go up.
        if (grounded&&vy < 0)
        {
            vy = 0;
        }
        if (CrossPlatformInputManager.GetButtonDown("Jump") && grounded)
        {
            vy = 18;
        }
        Vector3 cmove = move;
        // Horizontal motion is already scaled by deltaTime; vertical speed is scaled here so that
        // both pass through a single Move call.
        cmove.y = vy*Time.deltaTime;
        cc.Move(cmove);

        if (view == 0)
        {
            // localPosition is relative to the camera's parent. Views 0 and 1 are offsets behind
            // the player that look at it, and view 2 sits at eye height with the player's facing.
            Camera.main.transform.localPosition = new Vector3(0, 5, -5);
            Camera.main.transform.LookAt(transform);
        }
        if (view == 1)
        {
            Camera.main.transform.localPosition = new Vector3(0, 3, -6);
            Camera.main.transform.LookAt(transform);
        }
        if (view == 2)
        {
            Camera.main.transform.localPosition = new Vector3(0, 0.7f, 0);
            Camera.main.transform.rotation = transform.rotation;
        }
        // After each generate the timer is 0.5, so chunks around the player are checked about
        // twice a second.
        generationTimer -= Time.deltaTime;
		if (generationTimer < 0) {
			checkandgenerate ();
		} 
	}
    void Put(Vector2 sp)
    {
        // Casts up to 100 units from the camera through the screen point. What is placed depends
        // on the hit object's tag and on the selected item.
        Ray ray = Camera.main.ScreenPointToRay(sp);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100))
        {
            if (hit.transform.tag == "Terrain")
            {
                // For a block, Chunk.putBlock works out the position from the hit point, normal
                // and ray, and that position is what goes to the server.
                if (items[inv] < 10)//block
                {
                    CallCmdPutblockAt(hit.transform.gameObject.GetComponent<Chunk>().putBlock(hit.point, hit.normal, items[inv], ray.direction.normalized), items[inv], netId.Value);
                }
                else//freeblock
                {
                    // A temporary object builds the rotation: it faces along the surface normal,
                    // then turns around that normal by the player's yaw. It is destroyed right
                    // after.
                    Quaternion q = Quaternion.LookRotation(hit.normal);
                    GameObject g = new GameObject("dummy");
                    g.transform.rotation = q;
                    g.transform.RotateAround(new Vector3(0, 0, 0), hit.normal, transform.eulerAngles.y);
                    // The free block is placed half a unit out from the surface. Its id is the
                    // item value minus 10, so item 10 gives id 0.
                    CallCmdPutfreeblockAt(0, items[inv] - 10, hit.point + hit.normal * 0.5f, g.transform.rotation, netId.Value);

                    Destroy(g);
                }

            }
            // On an existing free block, item 0 removes it, block items go to the hit point, and
            // free blocks go one unit out along the normal with the hit block's rotation.
            if (hit.transform.tag == "Block")
            {
                if (items[inv] == 0)//remove
                {
                    CallCmdRemovefreeblockAt(EntityManager.GetID(hit.transform.GetComponent<Entity>()),netId.Value);
                }
                else if (items[inv] < 10)
                {//block
                    CallCmdPutblockAt(hit.point, items[inv], netId.Value);
                }
                else
                {//freeblock
                    CallCmdPutfreeblockAt(0,items[inv] - 10,hit.transform.position + hit.normal * 1.0f, hit.transform.rotation, netId.Value);
                }

            }
        }
    }
    
    void checkandgenerate () {
		
		// The regular refresh covers a 9x9 grid of positions, smaller than the first load.
		generate (4);
        
	}

    [ClientCallback]
    void generate(int range) {
        if (!NetworkClient.active)
            return;
        int c = 0;
		for (int i = -range; i <= range; i++) {
			for (int j = -range; j <= range; j++) {
				Vector3 p = Chunk.getChunkId (transform.position + new Vector3 (i * 8, 0, j * 8));
				if (!Chunk.chunks.ContainsKey (p)) {
                        c++;
					Instantiate (one_chunk, p * 8, Quaternion.identity);
					}
			}
		}
        generationTimer = 0.5f;
    }
    [ClientCallback]
    bool getGrounded() {
        if (!NetworkClient.active)
            return false;
        if (cc.isGrounded) {
            return true;
        }
        Ray ray = new Ray(transform.position, Vector3.down);
        return Physics.SphereCast(ray,0.5f,0.6f);
	}
    [ClientCallback]
    public void SetInventory(int i)
    {
        if (!NetworkClient.active)
            return;
        // The index is stored as given and used directly to index items in Put.
        inv = i;
    }

    private void UNetVersion()
    {
    }

    
    /// <summary>
    /// Server side entry point for a received command. It runs the command only while the server is
    /// active.
    /// </summary>
    protected static void InvokeCmdCmdGetEntityInfo(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdGetEntityInfo called on client.");
            return;
        }
        ((PlayerMovement)obj).CmdGetEntityInfo();
    }

	
	protected static void InvokeCmdCmdGetServerInfo(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdGetServerInfo called on client.");
			return;
		}
		((PlayerMovement)obj).CmdGetServerInfo();
	}

    
    /// <summary>
    /// Reads the arguments in the same order CallCmdPutblockAt writes them. The byte type travels
    /// as a packed uint and is cut back to a byte.
    /// </summary>
    protected static void InvokeCmdCmdPutblockAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdPutblockAt called on client.");
            return;
        }
        ((PlayerMovement)obj).CmdPutblockAt(reader.ReadVector3(), (byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    
    /// <summary>
    /// Reads type, id, position, rotation and sender value in the same order CallCmdPutfreeblockAt
    /// writes them.
    /// </summary>
    protected static void InvokeCmdCmdPutfreeblockAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdPutfreeblockAt called on client.");
            return;
        }
        ((PlayerMovement)obj).CmdPutfreeblockAt((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), reader.ReadPackedUInt32());
    }

    
    protected static void InvokeCmdCmdRemovefreeblockAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRemovefreeblockAt called on client.");
            return;
        }
        ((PlayerMovement)obj).CmdRemovefreeblockAt((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Each Call method follows one pattern. It refuses when no client is active, runs the command
    /// directly on a host, and otherwise writes a header, key and netId before sending.
    /// </summary>
    public void CallCmdGetEntityInfo()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdGetEntityInfo called on server.");
            return;
        }

        if (isServer)
        {
            CmdGetEntityInfo();
            return;
        }
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        // The key must match the one registered in the static constructor, or the server will not
        // find the handler.
        writer.WritePackedUInt32((uint)kCmdCmdGetEntityInfo);
        writer.Write(GetComponent<NetworkIdentity>().netId);

        this.SendCommandInternal(writer, 0, "CmdGetEntityInfo");
    }

	
	public void CallCmdGetServerInfo()
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdGetServerInfo called on server.");
			return;
		}

		if (isServer)
		{
			CmdGetServerInfo();
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write((short)5);
		writer.WritePackedUInt32((uint)kCmdCmdGetServerInfo);
		writer.Write(GetComponent<NetworkIdentity>().netId);

		this.SendCommandInternal(writer, 0, "CmdGetServerInfo");
	}

    
    public void CallCmdPutblockAt(Vector3 p, byte type, uint a)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdPutblockAt called on server.");
            return;
        }

        if (isServer)
        {
            CmdPutblockAt(p,type, a);
            return;
        }
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)kCmdCmdPutblockAt);
        writer.Write(GetComponent<NetworkIdentity>().netId);

        // The field order here is the contract with InvokeCmdCmdPutblockAt.
        writer.Write(p);
        writer.WritePackedUInt32((uint)type);
        writer.WritePackedUInt32(a);
        this.SendCommandInternal(writer, 0, "CmdPutblockAt");
    }

    
    public void CallCmdPutfreeblockAt(int type,int id, Vector3 p, Quaternion rot, uint a)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdPutfreeblockAt called on server.");
            return;
        }

        if (isServer)
        {
            CmdPutfreeblockAt(type,id,p,rot, a);
            return;
        }
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)kCmdCmdPutfreeblockAt);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        // The ints are sent as packed uints and cast back on reading, so negative values come
        // through. For example, -1 is sent as 4294967295 and read back as -1.
        writer.WritePackedUInt32((uint)type);
        writer.WritePackedUInt32((uint)id);
        writer.Write(p);
        writer.Write(rot);
        writer.WritePackedUInt32(a);
        this.SendCommandInternal(writer, 0, "CmdPutfreeblockAt");
    }

    
    public void CallCmdRemovefreeblockAt(int id, uint a)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdRemovefreeblockAt called on server.");
            return;
        }

        if (isServer)
        {
            CmdRemovefreeblockAt(id, a);
            return;
        }
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)kCmdCmdRemovefreeblockAt);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)id);
        writer.WritePackedUInt32(a);
        this.SendCommandInternal(writer, 0, "CmdRemovefreeblockAt");
    }

    
    /// <summary>
    /// Client side entry point for a broadcast. It runs only while a client is active.
    /// </summary>
    protected static void InvokeRpcRpcPutblockAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcPutblockAt called on server.");
            return;
        }
        ((PlayerMovement)obj).RpcPutblockAt(reader.ReadVector3(), (byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    
    protected static void InvokeRpcRpcPutfreeblockAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcPutfreeblockAt called on server.");
            return;
        }
        ((PlayerMovement)obj).RpcPutfreeblockAt((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), reader.ReadPackedUInt32());
    }

    
    protected static void InvokeRpcRpcRemovefreeblockAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcRemovefreeblockAt called on server.");
            return;
        }
        ((PlayerMovement)obj).RpcRemovefreeblockAt((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    
    /// <summary>
    /// The target argument is filled with the local ready connection, since the receiving client
    /// has no copy of the server's connection. The eight byte arrays are read in the order
    /// CallTargetGetEntityInfo writes them.
    /// </summary>
    protected static void InvokeRpcTargetGetEntityInfo(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("TargetRPC TargetGetEntityInfo called on server.");
            return;
        }
        ((PlayerMovement)obj).TargetGetEntityInfo(ClientScene.readyConnection, reader.ReadBytesAndSize(), reader.ReadBytesAndSize(), reader.ReadBytesAndSize(), reader.ReadBytesAndSize(), reader.ReadBytesAndSize(), reader.ReadBytesAndSize(), reader.ReadBytesAndSize(), reader.ReadBytesAndSize());
    }

	
	protected static void InvokeRpcTargetGetServerInfo(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("TargetRPC TargetGetServerInfo called on server.");
			return;
		}
		((PlayerMovement)obj).TargetGetServerInfo(ClientScene.readyConnection, reader.ReadBytesAndSize(), reader.ReadBytesAndSize(), reader.ReadBytesAndSize(), reader.ReadBytesAndSize());
	}

    
    /// <summary>
    /// Server side sender for the broadcasts. RPC messages use a different second header value than
    /// commands and go through SendRPCInternal to all clients.
    /// </summary>
    public void CallRpcPutblockAt(Vector3 p, byte type, uint a)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcPutblockAt called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kRpcRpcPutblockAt);
        writer.Write(GetComponent<NetworkIdentity>().netId);

        writer.Write(p);
        writer.WritePackedUInt32((uint)type);
        writer.WritePackedUInt32(a);
        this.SendRPCInternal(writer, 0, "RpcPutblockAt");
    }

    
    public void CallRpcPutfreeblockAt(int type, int id, Vector3 p, Quaternion rot, uint a)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcPutfreeblockAt called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kRpcRpcPutfreeblockAt);
        writer.Write(GetComponent<NetworkIdentity>().netId);

        writer.WritePackedUInt32((uint)type);
        writer.WritePackedUInt32((uint)id);
        writer.Write(p);
        writer.Write(rot);
        writer.WritePackedUInt32(a);
        this.SendRPCInternal(writer, 0, "RpcPutfreeblockAt");
    }

    
    public void CallRpcRemovefreeblockAt(int id, uint a)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcRemovefreeblockAt called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kRpcRpcRemovefreeblockAt);
        writer.Write(GetComponent<NetworkIdentity>().netId);

        writer.WritePackedUInt32((uint)id);
        writer.WritePackedUInt32(a);
        this.SendRPCInternal(writer, 0, "RpcRemovefreeblockAt");
    }

    
    /// <summary>
    /// WriteBytesFull writes each array with its length, which ReadBytesAndSize on the receiving
    /// side expects.
    /// </summary>
    public void CallTargetGetEntityInfo(NetworkConnection target, byte[] xs1, byte[] ys1, byte[] zs1, byte[] rxs1, byte[] rys1, byte[] rzs1, byte[] ts, byte[] ids)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("TargetRPC Function TargetGetEntityInfo called on client.");
            return;
        }
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kTargetRpcTargetGetEntityInfo);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.WriteBytesFull(xs1);
        writer.WriteBytesFull(ys1);
        writer.WriteBytesFull(zs1);
        writer.WriteBytesFull(rxs1);
        writer.WriteBytesFull(rys1);
        writer.WriteBytesFull(rzs1);
        writer.WriteBytesFull(ts);
        writer.WriteBytesFull(ids);
        this.SendTargetRPCInternal(target, writer, 0, "TargetGetEntityInfo");
    }

	
	/// <summary>
	/// Sends four length-prefixed arrays to a single connection; the receiver reads them in the
	/// same order.
	/// </summary>
	public void CallTargetGetServerInfo(NetworkConnection target, byte[] xs1, byte[] ys1, byte[] zs1, byte[] ts)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("TargetRPC Function TargetGetServerInfo called on client.");
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write((short)2);
		writer.WritePackedUInt32((uint)kTargetRpcTargetGetServerInfo);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.WriteBytesFull( xs1);
		writer.WriteBytesFull( ys1);
		writer.WriteBytesFull( zs1);
		writer.WriteBytesFull( ts);
		this.SendTargetRPCInternal(target, writer, 0, "TargetGetServerInfo");
	}

    /// <summary>
    /// Keys that tie each message to its handler. Both peers must use the same values for a message
    /// to be dispatched.
    /// </summary>
    static int kCmdCmdGetEntityInfo = 1996459255;
    static int kTargetRpcTargetGetEntityInfo = 637378502;

	static int kCmdCmdGetServerInfo = 1653549143;
	static int kTargetRpcTargetGetServerInfo = 294468390;
    static int kCmdCmdPutblockAt = -176391199;

    static int kRpcRpcPutblockAt = 1982352439;
    static int kCmdCmdPutfreeblockAt = 683379573;

    static int kRpcRpcPutfreeblockAt = -742702901;
    static int kCmdCmdRemovefreeblockAt = 1660525696;

    static int kRpcRpcRemovefreeblockAt = -1240932502;

    /// <summary>
    /// Runs once per type before first use and registers every command and RPC handler under its
    /// key.
    /// </summary>
    static PlayerMovement()
    {
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerMovement), kCmdCmdGetEntityInfo, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeCmdCmdGetEntityInfo));
		NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerMovement), kCmdCmdGetServerInfo, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeCmdCmdGetServerInfo));
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerMovement), kCmdCmdPutblockAt, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeCmdCmdPutblockAt));
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerMovement), kCmdCmdPutfreeblockAt, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeCmdCmdPutfreeblockAt));
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerMovement), kCmdCmdRemovefreeblockAt, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeCmdCmdRemovefreeblockAt));
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerMovement), kRpcRpcPutblockAt, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeRpcRpcPutblockAt));
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerMovement), kRpcRpcPutfreeblockAt, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeRpcRpcPutfreeblockAt));
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerMovement), kRpcRpcRemovefreeblockAt, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeRpcRpcRemovefreeblockAt));
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerMovement), kTargetRpcTargetGetEntityInfo, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeRpcTargetGetEntityInfo));
		NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerMovement), kTargetRpcTargetGetServerInfo, new NetworkBehaviour.CmdDelegate(PlayerMovement.InvokeRpcTargetGetServerInfo));
        NetworkCRC.RegisterBehaviour("PlayerMovement", 0);
    }
    
    /// <summary>
    /// No state is synced through serialization. Returning false reports nothing to send, and
    /// OnDeserialize reads nothing to match.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
}
