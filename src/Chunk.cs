/*
 * Keeps a world of 8-by-MAX_HEIGHT-by-8 voxel chunks, each a MonoBehaviour that registers itself
 * in the static chunks dictionary by chunk id when it wakes. It fills its cells from a stored map
 * or from Perlin-noise terrain, then turns them into a mesh with cube faces and sloped ramps.
 * Edits from putBlock or setBlockAt write into the owning chunk and mark it and its bordering
 * neighbours for a rebuild. Update limits how many rebuilds run per time window through static
 * counters shared by all chunks. Init must run before any chunk wakes, and SaveData and LoadData
 * keep edited chunks and the edit log in terrain.bin.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;
using System.IO;

public class Chunk : MonoBehaviour {
    static public int MAX_HEIGHT=128;//This describes where the chunks end

	/// <summary>
	/// Every live chunk keyed by its chunk id, as getChunkId gives it. Awake adds entries, and
	/// getBlock, setBlockAt and putBlock look neighbours up here, so Init must create it before any
	/// chunk is instantiated.
	/// </summary>
	public static Dictionary<Vector3,Chunk> chunks;

	/// <summary>
	/// Cells indexed [local x, height, local z], with 0 meaning empty. Generate writes type 1 on
	/// the top cell of a column and type 2 below it.
	/// </summary>
	public byte[,,] blocks;
	public MeshFilter mf;
	public MeshCollider mc;
	public bool inited;
	/// <summary>
	/// False while the mesh is stale. Update rebuilds when it is false, ChangeMesh sets it to true,
	/// and any edit touching this chunk sets it back to false.
	/// </summary>
	bool updated=false;
	public int cx;
	public int cy;
	public int cz;

    /// <summary>
    /// This chunk's key in chunks, taken from its own position when it wakes.
    /// </summary>
    Vector3 myId;

	public static int terrainGenerationType = GenerationType.MOUNTAIN;



	/// <summary>
	/// Rebuild attempts counted in the current throttling window. It is shared by every chunk, so
	/// together with maximum it caps the number of rebuilds across the whole world, not per chunk.
	/// </summary>
	static int count=0;
	/// <summary>
	/// The Time.time when the current throttling window opened.
	/// </summary>
	static float updateTime=0;
	/// <summary>
	/// Highest value of count at which a rebuild may still run in a window, so maximum 33 allows 34
	/// rebuilds. Init lowers it to 10 on Android.
	/// </summary>
	static int maximum=33;

    /// <summary>
    /// Minimum length of a throttling window in seconds. At 0, a new window opens every frame;
    /// isInited raises it to 0.1.
    /// </summary>
    static float waittime = 0;

    /// <summary>
    /// Log of block edits in world cell coordinates with their type. It is saved by SaveData and
    /// replayed through setBlockAt by UpdateFromServer.
    /// </summary>
    public static List<Differ> differs=null;
    /// <summary>
    /// Chunks whose cells SaveData writes out. It holds both chunks built from stored maps and
    /// chunks edited through putBlock.
    /// </summary>
    public static List<Chunk> updatedchunks=null;

    public bool done=false;

    /// <summary>
    /// When true, LoadData does nothing, so stored maps come only from SetUpdatedChunksDictinary.
    /// </summary>
    public static bool isClient=false;
    /// <summary>
    /// Stored cell arrays keyed by chunk id. Generate uses one in place of terrain whenever a
    /// waking chunk finds its id here.
    /// </summary>
    public static Dictionary<Vector3,byte[,,]> updatedChunksDictionary=null;

    /// <summary>
    /// Prefab instantiated at chunk id times 8 whenever an edit targets a chunk that does not exist
    /// yet. Its Chunk component registers itself during Instantiate.
    /// </summary>
    public static GameObject one_chunk = null;

    int giveup=0;

    /// <summary>
    /// Installs maps received from elsewhere for Generate to use, and starts a new save list. Only
    /// chunks that wake after this call pick the maps up.
    /// </summary>
    public static void SetUpdatedChunksDictinary(Dictionary<Vector3,byte[,,]> c)
    {
        updatedChunksDictionary = c;
        updatedchunks = new List<Chunk>();
    }

    /// <summary>
    /// Resets all shared state before a world is built. An existing differs list is kept, but
    /// LoadData replaces it whenever terrain.bin is read.
    /// </summary>
    public static void Init()
    {
        if(differs==null)differs = new List<Differ>();
        updatedchunks=new List<Chunk>();
        updatedChunksDictionary=new Dictionary<Vector3, byte[,,]>();
        count = 0;
        updateTime=0;
        waittime=0;
        maximum=33;
        if(Application.platform == RuntimePlatform.Android)
        {
            maximum=10;
        }
        chunks = new Dictionary<Vector3, Chunk>();
        LoadData();
    }

    /// <summary>
    /// Maps a world position to its chunk id by floor-dividing x and z by 8, with y always 0. For
    /// example (-1, 5, 17) gives (-1, 0, 2), and that chunk's origin is (-8, 0, 16).
    /// </summary>
    public static Vector3 getChunkId(Vector3 p)
    {
        return new Vector3((int)Mathf.Floor(p.x / 8), 0, (int)Mathf.Floor(p.z / 8));
    }

    /// <summary>
    /// Replays every logged edit in order. Any chunk it needs is instantiated first, so the edit
    /// has somewhere to land.
    /// </summary>
    public static void UpdateFromServer()
    {
        for(int i=0; i < differs.Count; i++)
        {
            Vector3 p = new Vector3(differs[i].x, differs[i].y, differs[i].z);
            if(!chunks.ContainsKey(getChunkId(p)))
            {
                Instantiate(one_chunk, getChunkId(p) * 8, Quaternion.identity);
            }
            setBlockAt(p, (byte)differs[i].type);
        }
    }

    /// <summary>
    /// Reads terrain.bin. The file holds an Int32 chunk count; then for each chunk two Int32
    /// chunk-id values for x and z and 8*MAX_HEIGHT*8 Int32 cells; then an Int32 edit count and
    /// four Int32 values per edit. With MAX_HEIGHT 128, each chunk takes 8 + 8192*4 = 32776 bytes.
    /// </summary>
    public static void LoadData()
    {
        if(isClient)return;

        Debug.Log(isClient);
        updatedChunksDictionary = new Dictionary<Vector3, byte[,,]>();

        Debug.Log(Application.persistentDataPath);
        // A missing file leaves an empty stored-map dictionary and keeps the current differs.
        if (!File.Exists(Application.persistentDataPath+"/"+"terrain.bin"))
        {
            return;
        }

        using FileStream fs = new FileStream(Application.persistentDataPath+"/"+"terrain.bin", FileMode.Open);
        BinaryReader br = new BinaryReader(fs);
        int cs = br.ReadInt32();
        Debug.Log("c:"+cs);
        for(int n = 0; n < cs; n++)
        {
            int it = br.ReadInt32();
            int jt = br.ReadInt32();
            Debug.Log(it+","+jt);
            byte[,,] m = new byte[8,MAX_HEIGHT,8];

            // The nesting order i, j, k, with k innermost, must match SaveData exactly, or cells
            // land in the wrong places.
            for(int i = 0; i < 8; i++)
            {
                for(int j = 0; j < MAX_HEIGHT; j++)
                {
                    for(int k = 0; k < 8; k++)
                    {
                        m[i,j,k] = (byte)br.ReadInt32();
                    }
                }
            }
            updatedChunksDictionary.Add(new Vector3(it, 0, jt), m);
        }

        differs = new List<Differ>();
        int l = br.ReadInt32();
        for(int i = 0; i < l; i++)
        {
            // C# evaluates arguments left to right, so the four reads fill x, y, z and type in the
            // order SaveData wrote them.
            differs.Add(new Differ(br.ReadInt32(),br.ReadInt32(),br.ReadInt32(),br.ReadInt32()));
        }
        fs.Close();
    }

    /// <summary>
    /// Writes the layout that LoadData reads, replacing any existing file. Each cell is widened to
    /// Int32, and each edit becomes four Int32 values.
    /// </summary>
    public static void SaveData()
    {
        FileStream fs = new FileStream(Application.persistentDataPath+"/"+"terrain.bin", FileMode.Create);
        BinaryWriter bw = new BinaryWriter(fs);

        bw.Write(updatedchunks.Count);
        for(int n = 0; n < updatedchunks.Count; n++)
        {
            // The chunk id is recovered from the position. Chunks instantiated here sit at id
            // times 8, so the division gives the id exactly.
            bw.Write((int)(updatedchunks[n].transform.position.x/8));
            bw.Write((int)(updatedchunks[n].transform.position.z/8));
            for(int i = 0;i < 8; i++)
            {
                for(int j = 0; j < MAX_HEIGHT; j++)
                {
                    for(int k = 0; k < 8; k++)
                    {
                        bw.Write((int)updatedchunks[n].blocks[i, j, k]);
                    }
                }
            }
        }

        bw.Write(differs.Count);
        for(int n = 0; n < differs.Count; n++)
        {
            bw.Write(differs[n].x);
            bw.Write(differs[n].y);
            bw.Write(differs[n].z);
            bw.Write(differs[n].type);
        }
        fs.Close();
    }

    /// <summary>
    /// Unpacks a flat array made by getmap. The index is i + j*8 + k*8*MAX_HEIGHT, so i varies
    /// fastest, and b must hold at least 8*MAX_HEIGHT*8 bytes.
    /// </summary>
    public static byte[,,] tomap(byte[] b)
    {
        byte[,,] map = new byte[8, MAX_HEIGHT, 8];

        for(int i = 0; i < 8; i++)
        {
            for(int j = 0; j < MAX_HEIGHT; j++)
            {
                for(int k = 0; k < 8; k++)
                {
                    // For example, i=1, j=2, k=3 reads b[1 + 16 + 3072] = b[3089] when MAX_HEIGHT
                    // is 128.
                    map[i, j, k] = b[i + j * 8 + k * 8 * MAX_HEIGHT];
                }
            }
        }
        return map;
    }

    /// <summary>
    /// Packs blocks into a flat array with the same index formula as tomap, so tomap(getmap())
    /// reproduces the cells.
    /// </summary>
    public byte[] getmap()
    {
        byte[] b = new byte[8 * MAX_HEIGHT * 8];

        for(int i = 0; i < 8; i++)
        {
            for(int j = 0; j < MAX_HEIGHT; j++)
            {
                for(int k = 0; k < 8; k++)
                {
                    b[i + j * 8 + k * 8 * MAX_HEIGHT] = blocks[i, j, k];
                }
            }
        }
        return b;
    }


	// Use this for initialization
	void Awake () {
        // Registration comes before Generate because Generate looks up myId in the stored maps. A
        // second chunk with the same id replaces the first in chunks.
        myId = getChunkId(transform.position);
		chunks[myId]=this;

		blocks=new byte[8,MAX_HEIGHT,8];

		Generate ();

		inited = true;
	}

	/// <summary>
	/// Builds the cells from a stored map when one exists for this id, and otherwise from noise,
	/// then spawns entities. The Random seed comes from the position, for example (16, 0, 24) gives
	/// 16 + 24*10000 = 240016, so the same chunk always picks the same spawn spots.
	/// </summary>
	void Generate(){
		System.Random mr = new System.Random ((int)(transform.position.x + transform.position.z * 10000));
		int[,] height = new int[8, 8];

        if (updatedChunksDictionary != null)
        {
            if(updatedChunksDictionary.ContainsKey(myId))
            {
                // The stored array itself becomes blocks, so later edits to this chunk also change
                // the dictionary entry. This path returns before terrain generation and entity
                // spawning.
                blocks = updatedChunksDictionary[myId];
                // Loaded chunks join the save list so that SaveData writes them back out.
                updatedchunks.Add(this);
                return;
            }
        }

		for (int i = 0; i < 8; i++) {
			float x = i + transform.position.x;
			for (int j = 0; j < 8; j++) {

                //create terrain 
                if (terrainGenerationType == GenerationType.MOUNTAIN)
                {
                    // Three noise layers are sampled at different scales: broad base terrain, very
                    // broad mountain regions, and fine detail.
                    float base_v = Mathf.PerlinNoise(x * 0.01f, (j + transform.position.z) * 0.01f);
                    float mountain = Mathf.PerlinNoise((i + transform.position.x) * 0.001f, (j + transform.position.z) * 0.001f);
                    float landSize = Mathf.PerlinNoise((i + transform.position.x) * 0.1f, (j + transform.position.z) * 0.1f);
                    // Only the part of mountain above 0.5 drives the large terms, so where
                    // mountain is 0.5 or less the height stays within about 10 to 22.
                    float d = mountain - 0.5f;
                    if (d < 0) d = 0;

                    // For example, base_v 0.5, mountain 0.6 (so d 0.1) and landSize 0.4 give 20 +
                    // 1 + 4.2 + 2.5 = 27.7, which is truncated to 27, plus 10, for a height of 37.
                    height[i, j] = (int)(base_v * d * 400 + landSize * d * 25 + mountain * 7 + base_v * 5) + 10;
                }
				for (int k = 0; k < MAX_HEIGHT; k++) {

                    if (terrainGenerationType == GenerationType.FLAT)
                    {
                        // A flat world fills cells 0 to 19 with type 2 and cell 20 with type 1,
                        // and sets the height to 21.
                        if (k < 21)
                        {
                            blocks[i, k, j] = 1;
                            height[i, j] = k + 1;
                        }
                        if (k < 20)
                        {
                            blocks[i, k, j] = 2;
                        }
                    }
                    if (terrainGenerationType == GenerationType.MOUNTAIN)
                    {
                        // The top filled cell of a column gets type 1, and every cell below it is
                        // then overwritten with type 2.
                        if (k < height[i, j])
                        {
                            blocks[i, k, j] = 1;
                        }
                        if (k < height[i, j] - 1)
                        {
                            blocks[i, k, j] = 2;
                        }
                        // A column taller than MAX_HEIGHT - 1 is cleared on every k, so it stays
                        // empty rather than being cut off.
                        if (height[i, j] > MAX_HEIGHT - 1)
                        {
                            blocks[i, k, j] = 0;
                        }
                    }
				}
			}
		}

        //spawn entities!;
        float spawnNoise=Mathf.PerlinNoise((transform.position.x+300)*0.0183f,(transform.position.z+300)*0.0183f);
        // spawnNoise is the same on both passes, so a chunk spawns either two entities or none.
        // Each spawn spot is a column from the seeded Random, with a random rotation in whole
        // degrees.
        for(int count=0; count < 2; count++)
        {
            if (spawnNoise < 0.3f)
            {
                if(UnityEngine.Random.Range(0, 100) < 10)Debug.Log(spawnNoise);
                int a = mr.Next() % 8;
                int b = mr.Next() % 8;
                // Uses height[a, b], the number of filled cells in that column, as the spawn height.
                EntityManager.Spawn(0, 1, new Vector3(a, height[a, b], b) + transform.position, Quaternion.Euler(0, mr.Next() % 360, 0));
            }


        }
        // Marks the fresh cells as needing a mesh, so Update builds one.
        updated = false;
	}

	/// <summary>
	/// Returns true when no loaded chunk owns the point. Otherwise it tests the cell found by
	/// subtracting the chunk origin, adding one on each axis and flooring.
	/// </summary>
	bool isEmpty(int x,int y,int z){
		Chunk c;
		if (chunks.TryGetValue (getChunkId( new Vector3(x,y,z)),out c)) {
			Vector3 p = new Vector3(x,y,z) - c.transform.position;

			p += Vector3.one;

			p = new Vector3 (Mathf.Floor (p.x), Mathf.Floor (p.y), Mathf.Floor (p.z));

			Debug.Log (p);

			if (c.blocks [(int)p.x, (int)p.y, (int)p.z] == 0)
				return true;
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Rebuilds the mesh from blocks. For every empty cell resting on a type-1 cell, it adds ramp
	/// faces toward solid type-1 neighbours. For every solid cell, it adds a square face on each
	/// side whose neighbour is 0. The result goes to both the renderer and the collider.
	/// </summary>
	void ChangeMesh(){
		Mesh m = new Mesh ();


		List<int> ids = new List<int> ();
		List<Vector3> vertices = new List<Vector3> ();
		List<Vector2> uvs = new List<Vector2> ();

		for(int i=0;i<8;i++){
			for (int j = 0; j < MAX_HEIGHT; j++) {
				for (int k = 0; k < 8; k++) {
					int block = blocks[i,j,k];
					int blockU=0;
					int blockD=0;
					int blockL=0;
					int blockR=0;
					int blockF=0;
					int blockB=0;
					
					if(j<63)blockU = blocks[i,j+1,k];
					
					if(0<j)blockD = blocks[i,j-1,k];
					
					// Interior columns read their neighbours from this array. At k 0 or 7 the
					// lookup goes through getBlock, which reads the adjacent chunk or returns 0
					// when it is not loaded, so faces toward a missing chunk are drawn.
					if (0< k && k < 7) {
						blockF = blocks [i, j, k + 1];
						blockB = blocks [i, j, k - 1];
					} else {
						
						blockF = getBlock (new Vector3 (i, j, k + 1) + transform.position);
						
						blockB = getBlock (new Vector3 (i, j, k - 1) + transform.position);
					}
					
					if (0 < i && i < 7) {

						blockL = blocks [i - 1, j, k];
						
						blockR = blocks [i + 1, j, k];
					} else {
						
                        blockL = getBlock (new Vector3 (i-1, j, k) + transform.position);
                        
                        blockR = getBlock (new Vector3 (i+1, j, k) + transform.position);
					}

					// An empty cell only grows ramps when the cell below it is type 1. blockD
					// stays 0 at j 0, so every j-1 lookup inside this branch is in range.
					if (block == 0) {
						
						if (blockD == 1) {
							
							// With a type-1 block on the left, a ramp runs from the top of the
							// left side, at x-0.5 and y+0.5, down to the floor on the right, at
							// x+0.5 and y-0.5. Two triangles close the ends at k-0.5 and k+0.5.
							if (blockL == 1) {

								int p1 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k - 0.5f));
								// Texture coordinates stay between 0.04 and 0.121 inside a
								// 0.125-wide atlas tile, offset by UvPos. The slopes always use
								// tile 1.
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p2 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p3 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								int p4 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (1));
								
								// The order of the three indices sets which side of each triangle
								// faces outward. Reversing a triple would hide the face from the
								// visible side.
								ids.Add (p1);ids.Add (p4);ids.Add (p3);
								ids.Add (p3);ids.Add (p2);ids.Add (p1);
								
								int pl1 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int pl2 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int pl3 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								
								ids.Add (pl1);ids.Add (pl2);ids.Add (pl3);
								
								int pld1 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int pld2 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int pld3 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								
								ids.Add (pld3);ids.Add (pld2);ids.Add (pld1);
							}
							// This mirrors the left ramp: a type-1 block on the right gives a ramp
							// rising toward +x, with end triangles at both z sides.
							if(blockR==1 ){
								
								int p1 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								int p2 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k - 0.5f));
								int p3 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k + 0.5f));
								int p4 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (1));
								
								ids.Add (p1);ids.Add (p4);ids.Add (p3);
								ids.Add (p3);ids.Add (p2);ids.Add (p1);
								
								int p11 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p12 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p21 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								
								ids.Add (p21);ids.Add (p12);ids.Add (p11);
								
								int p211 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p212 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p221 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								
								ids.Add (p211);ids.Add (p212);ids.Add (p221);
							}
							// A type-1 block behind, at -z, gives a ramp rising toward k-0.5, with
							// end triangles at both x sides.
							if(blockB==1 ){
								
								int p1 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k - 0.5f));
								int p2 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k - 0.5f));
								int p3 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								int p4 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (1));
								
								ids.Add (p1);ids.Add (p4);ids.Add (p3);
								ids.Add (p3);ids.Add (p2);ids.Add (p1);
								
								int p11 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p12 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p21 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								
								ids.Add (p21);ids.Add (p12);ids.Add (p11);
								
								int p211 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p212 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p221 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								
								ids.Add (p211);ids.Add (p212);ids.Add (p221);
							}
							// A type-1 block in front, at +z, gives a ramp rising toward k+0.5,
							// with end triangles at both x sides.
							if(blockF==1 ){
								
								int p1 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								int p2 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								int p3 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k + 0.5f));
								int p4 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (1));
								
								ids.Add (p1);ids.Add (p4);ids.Add (p3);
								ids.Add (p3);ids.Add (p2);ids.Add (p1);
								
								int p11 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p12 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p21 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								
								ids.Add (p11);ids.Add (p12);ids.Add (p21);
								
								int p211 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p212 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p221 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								
								ids.Add (p221);ids.Add (p212);ids.Add (p211);
							}



							
							// This corner patch covers the case where only the diagonal block at
							// (-x, -z) is type 1. Neither straight neighbour may be type 1, but
							// the cells under both must be non-zero, so the patch fills the gap
							// between two neighbouring ramps. Each diagonal has its own patch.
							if(getBlock(new Vector3 (i-1, j, k-1) + transform.position)==1 && blockL!=1 && blockB!=1 && getBlock(new Vector3 (i-1, j-1, k) + transform.position)!=0 && getBlock(new Vector3 (i, j-1, k-1) + transform.position)!=0){
								
								int p13 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p14 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p21 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								int p23 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (1));
								
								ids.Add (p13);ids.Add (p23);ids.Add (p21);
								ids.Add (p21);ids.Add (p14);ids.Add (p13);
							}
							// The same corner patch for the diagonal at (+x, -z), with the raised
							// vertex moved to that corner.
							if(getBlock(new Vector3 (i+1, j, k-1) + transform.position)==1 && blockR!=1 && blockB!=1 && getBlock(new Vector3 (i+1, j-1, k) + transform.position)!=0 && getBlock(new Vector3 (i, j-1, k-1) + transform.position)!=0 ){
								
								int p13 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p14 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p21 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								int p23 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (1));
								
								ids.Add (p13);ids.Add (p23);ids.Add (p14);
								ids.Add (p23);ids.Add (p21);ids.Add (p14);
							}
							// The same corner patch for the diagonal at (-x, +z).
							if(getBlock(new Vector3 (i-1, j, k+1) + transform.position)==1 && blockL!=1 && blockF!=1 && getBlock(new Vector3 (i-1, j-1, k) + transform.position)!=0 && getBlock(new Vector3 (i, j-1, k+1) + transform.position)!=0 ){
								
								int p13 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p14 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p21 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								int p23 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (1));
								
								ids.Add (p13);ids.Add (p23);ids.Add (p14);
								ids.Add (p23);ids.Add (p21);ids.Add (p14);
							}
							// The same corner patch for the diagonal at (+x, +z).
							if(getBlock(new Vector3 (i+1, j, k+1) + transform.position)==1 && blockR!=1 && blockF!=1 && getBlock(new Vector3 (i+1, j-1, k) + transform.position)!=0 && getBlock(new Vector3 (i, j-1, k+1) + transform.position)!=0 ){
								
								int p13 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (1));
								int p14 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (1));
								int p21 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (1));
								int p23 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (1));
								
								ids.Add (p13);ids.Add (p23);ids.Add (p21);
								ids.Add (p21);ids.Add (p14);ids.Add (p13);
							}
							
						}
					} else {
						
						// ブロック left pattern
						if (blockL == 0) {
							
							// Solid cells show a face only toward a neighbour that is exactly 0,
							// so any non-zero type hides the face between two cells. Here UvPos
							// uses the block's own type.
							int p1 = vertices.Count;
							vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
							int p2 = vertices.Count;
							vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k - 0.5f));
							int p3 = vertices.Count;
							vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k + 0.5f));
							int p4 = vertices.Count;
							vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
							uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (block));
							uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (block));
							uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (block));
							uvs.Add (new Vector2 (0, 0.121f) + UvPos (block));
							
							ids.Add (p1);ids.Add (p4);ids.Add (p3);
							ids.Add (p3);ids.Add (p2);ids.Add (p1);
						}
						// In front of right
						if (blockR == 0) {
							
							int p1 = vertices.Count;
							vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
							int p2 = vertices.Count;
							vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k - 0.5f));
							int p3 = vertices.Count;
							vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k + 0.5f));
							int p4 = vertices.Count;
							vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
							uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (block));
							uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (block));
							uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (block));
							uvs.Add (new Vector2 (0, 0.121f) + UvPos (block));
							
							ids.Add (p3);ids.Add (p4);ids.Add (p1);
							ids.Add (p1);ids.Add (p2);ids.Add (p3);
						}
						// Bottom block
						if (j != 0) {
							// Bottom and top faces check this chunk's array only, because chunks
							// span the full height. No bottom face is made at j 0 and no top face
							// at the last level.
							if (blocks [i, j - 1, k] == 0) {
								
								int p1 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
								int p2 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
								int p3 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
								int p4 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (block));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (block));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (block));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (block));
								
								ids.Add (p3);ids.Add (p4);ids.Add (p1);
								ids.Add (p1);ids.Add (p2);ids.Add (p3);
							}
						}
						// Upper block
						if (j != MAX_HEIGHT-1) {
							if (blocks [i, j + 1, k] == 0) {
								int p1 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k - 0.5f));
								int p2 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k - 0.5f));
								int p3 = vertices.Count;
								vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k + 0.5f));
								int p4 = vertices.Count;
								vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k + 0.5f));
								uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (block));
								uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (block));
								uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (block));
								uvs.Add (new Vector2 (0, 0.121f) + UvPos (block));
								
								ids.Add (p1);ids.Add (p4);ids.Add (p3);
								ids.Add (p3);ids.Add (p2);ids.Add (p1);
							}
						}
						// Behind the block
						if (blockB == 0) {
							
							int p1 = vertices.Count;
							vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k - 0.5f));
							uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (block));
							int p2 = vertices.Count;
							vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k - 0.5f));
							uvs.Add (new Vector2 (0, 0.121f) + UvPos (block));
							int p3 = vertices.Count;
							vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k - 0.5f));
							uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (block));
							int p4 = vertices.Count;
							vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k - 0.5f));
							uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (block));
							
							ids.Add (p3);ids.Add (p4);ids.Add (p1);
							ids.Add (p1);ids.Add (p2);ids.Add (p3);
						}
						// In front of the block
						if (blockF == 0) {
							
							int p1 = vertices.Count;
							vertices.Add (new Vector3 (i - 0.5f, j - 0.5f, k + 0.5f));
							uvs.Add (new Vector2 (0.04f, 0.04f) + UvPos (block));
							int p2 = vertices.Count;
							vertices.Add (new Vector3 (i - 0.5f, j + 0.5f, k + 0.5f));
							uvs.Add (new Vector2 (0, 0.121f) + UvPos (block));
							int p3 = vertices.Count;
							vertices.Add (new Vector3 (i + 0.5f, j + 0.5f, k + 0.5f));
							uvs.Add (new Vector2 (0.121f, 0.121f) + UvPos (block));
							int p4 = vertices.Count;
							vertices.Add (new Vector3 (i + 0.5f, j - 0.5f, k + 0.5f));
							uvs.Add (new Vector2 (0.121f, 0.04f) + UvPos (block));
							
							ids.Add (p1);ids.Add (p4);ids.Add (p3);
							ids.Add (p3);ids.Add (p2);ids.Add (p1);
						}
					}
				}
			}
		}

		// Vertices are assigned before triangles because Unity rejects triangle indices past the
		// current vertex count. Normals can only be computed once the triangles exist.
		m.vertices = vertices.ToArray();
		m.uv=uvs.ToArray ();
		m.triangles = ids.ToArray();
		m.RecalculateNormals ();
		// The previous generated mesh is destroyed so that each rebuild does not leave an orphaned
		// Mesh behind.
		Destroy(mf.sharedMesh);
		mf.sharedMesh = m;
		mc.sharedMesh = m;

		updated=true;


	}

	/// <summary>
	/// Gives the lower-left corner of an atlas tile in 0.125 steps. The column is id%8 and the row
	/// is id/8 - 1, so id 1 gives (0.125, -0.125) and id 10 gives (0.25, 0).
	/// </summary>
	Vector2 UvPos(int id){
		return new Vector2(id%8,id/8-1)*0.125f;
	}

	/// <summary>
	/// Reads a cell at an integer world position from whichever chunk owns it, returning 0 when
	/// that chunk is not loaded. For example, (-1, 5, 3) is in chunk (-1, 0, 0) at local (7, 5, 3).
	/// Its y is used directly as the height index.
	/// </summary>
	int getBlock(Vector3 pos){
		Vector3 chunkPos = getChunkId (pos);

		Chunk c;
		if (chunks.TryGetValue (chunkPos, out c)) {

			return c.blocks [(int)(pos.x - chunkPos.x * 8), (int)(pos.y), (int)(pos.z - chunkPos.z * 8)];

		} else {
			return 0;
		}
	}

    /// <summary>
    /// Applies an edit given in world cells, instantiating the owning chunk if needed. Unlike
    /// putBlock, it adds nothing to differs or updatedchunks, so replaying the log does not grow
    /// it.
    /// </summary>
    public static void setBlockAt(Vector3 pos, byte type)
    {
        Vector3 chunkPos = getChunkId(pos);
        if (!chunks.ContainsKey(chunkPos))
        {
            // Instantiate runs the new chunk's Awake, which adds it to chunks, so the next check
            // finds it.
            Instantiate(one_chunk, chunkPos * 8, Quaternion.identity);
        }
        if (chunks.ContainsKey(chunkPos))
        {
            Vector3 p = pos - chunks[chunkPos].transform.position;
            chunks[chunkPos].blocks[(int)p.x % 8, (int)p.y, (int)p.z % 8] = type;
            // A cell on an x or z edge shows in the neighbour's mesh through its face and ramp
            // checks. Each chunk touching that edge or corner is therefore marked for a rebuild as
            // well.
            chunks[chunkPos].updated = false;

            Chunk c2;
            if ((int)p.x == 7 && chunks.TryGetValue(chunkPos + new Vector3(1, 0, 0), out c2))
            {
                c2.updated = false;
            }
            if ((int)p.z == 7 && chunks.TryGetValue(chunkPos + new Vector3(0, 0, 1), out c2))
            {
                c2.updated = false;
            }
            if ((int)p.x == 7 && (int)p.z == 7 && chunks.TryGetValue(chunkPos + new Vector3(1, 0, 1), out c2))
            {
                c2.updated = false;
            }
            if ((int)p.x == 7 && (int)p.z == 0 && chunks.TryGetValue(chunkPos + new Vector3(1, 0, -1), out c2))
            {
                c2.updated = false;
            }
            if ((int)p.x == 0 && (int)p.z == 7 && chunks.TryGetValue(chunkPos + new Vector3(-1, 0, 1), out c2))
            {
                c2.updated = false;
            }
            if ((int)p.x == 0 && (int)p.z == 0 && chunks.TryGetValue(chunkPos + new Vector3(-1, 0, -1), out c2))
            {
                c2.updated = false;
            }
            if ((int)p.x == 0 && chunks.TryGetValue(chunkPos + new Vector3(-1, 0, 0), out c2))
            {
                c2.updated = false;
            }
            if ((int)p.z == 0 && chunks.TryGetValue(chunkPos + new Vector3(0, 0, -1), out c2))
            {
                c2.updated = false;
            }
        }
        else
        {
            Debug.Log("no keys");
        }
    }

	/// <summary>
	/// Turns a raycast hit into a cell edit and returns the edited world cell. Removal (type 0)
	/// targets the cell behind the hit surface and placement the cell in front of it. The edit is
	/// logged in differs, and the chunk joins the save list.
	/// </summary>
	public Vector3 putBlock(Vector3 pos, Vector3 normal, byte type,Vector3 dir){
        Debug.Log(updatedchunks.Count);
        bool faceHit=false;

        // A hit counts as a face hit when the normal is within 0.2 of one of the six axis
        // directions. Normals from ramp surfaces fail this test.
        Vector3 dif = (normal - Vector3.up);
        if (dif.magnitude < 0.2f)
            faceHit = true;

        dif = (normal - Vector3.down);
        if (dif.magnitude < 0.2f)
            faceHit = true;

        dif = (normal - Vector3.left);
        if (dif.magnitude < 0.2f)
            faceHit = true;

        dif = (normal - Vector3.right);
        if (dif.magnitude < 0.2f)
            faceHit = true;

        dif = normal - Vector3.forward;
        if (dif.magnitude < 0.2f)
            faceHit = true;

        dif = (normal - Vector3.back);
        if (dif.magnitude < 0.2f)
            faceHit = true;

        // Returns the fixed vector (8, 0, 8) instead of editing when giveup exceeds 3, and resets
        // the counter.
        if (giveup > 3)
        {
            giveup = 0;
            return new Vector3(8, 0, 8);
        }

		Vector3 p = pos;
		// On a face the point moves half a unit along the normal: inward to reach the solid cell
		// for removal, outward to reach the empty cell for placement.
		if (faceHit) {
			if (type == 0) {
			p -= normal*0.5f;
			}
			else {
				p += normal*0.5f;
			}
		} else if (type == 0) {
            giveup += 1;
            p += dir;
        }
		// Cells are centred on integer coordinates, so adding 0.5 and flooring rounds to the
		// nearest cell. For example, 3.4 gives 3 and 3.5 gives 4.
		p.x = (int)Mathf.Floor(p.x + 0.5f);
		p.y = (int)Mathf.Floor(p.y + 0.5f);
		p.z = (int)Mathf.Floor(p.z + 0.5f);
		Vector3 cell = p;


        // If no chunk owns the target cell, nothing changes, but the cell is still returned.
        Vector3 chunkPos = getChunkId(p);
		if (chunks.ContainsKey (chunkPos)) {
			{

                p -= chunks[chunkPos].transform.position;

                chunks[chunkPos].blocks[(int)p.x, (int)p.y, (int)p.z] = type;
                // The Contains check keeps each chunk in the save list only once.
                if(!updatedchunks.Contains(chunks[chunkPos]))updatedchunks.Add(chunks[chunkPos]);

                // The edit is logged with the edited cell, as setBlockAt replays it.
                differs.Add(new Differ((int)cell.x,(int)cell.y,(int)cell.z,type));



                // Marks this chunk, and any neighbour sharing the edited edge or corner, for a
                // rebuild, as setBlockAt does.
                chunks[chunkPos].updated=false;
				Chunk c2;
				if((int)p.x==7){
					
					if(chunks.TryGetValue(chunkPos+new Vector3(1,0,0),out c2)){
						c2.updated=false;
					}
				}
				
				if((int)p.z==7){
					
					if(chunks.TryGetValue(chunkPos+new Vector3(0,0,1),out c2)){
						c2.updated=false;
					}
				}
				
				if((int)p.x==7 && (int)p.z==7){
					
					if(chunks.TryGetValue(chunkPos+new Vector3(1,0,1),out c2)){
						c2.updated=false;
					}
				}
				
				if((int)p.x==7 && (int)p.z==0){
					
					if(chunks.TryGetValue(chunkPos+new Vector3(1,0,-1),out c2)){
						c2.updated=false;
					}
				}
				
				if((int)p.x==0 && (int)p.z==7){
					
					if(chunks.TryGetValue(chunkPos+new Vector3(-1,0,1),out c2)){
						c2.updated=false;
					}
				}
				if((int)p.x==0 && (int)p.z==0){
					
					if(chunks.TryGetValue(chunkPos+new Vector3(-1,0,-1),out c2)){
						c2.updated=false;
					}
				}
				if((int)p.x==0){
					
					if(chunks.TryGetValue(chunkPos+new Vector3(-1,0,0),out c2)){
						c2.updated=false;
					}
				}
				
				if((int)p.z==0){
					
					if(chunks.TryGetValue(chunkPos+new Vector3(0,0,-1),out c2)){
						c2.updated=false;
					}
				}
				
			}
		}
        giveup = 0;
		return cell;

	}

	// Update is called once per frame
	void Update () {
		// Opens a new throttling window once more than waittime seconds have passed since the last
		// one. The first chunk to update in that window resets the shared counter for everyone.
		if (Time.time - waittime > updateTime) {

			updateTime=Time.time;
			// This only applies after isInited has lowered maximum below 4. A busy window, with
			// more than 6 attempts, allows the next window maximum 3, and a quiet one allows 0,
			// which still permits one rebuild.
			if(count>6){
				if(maximum<4)maximum = 3;
			}
			else{
				if(maximum<4)maximum = 0;
			}
			count = 0;

		}
		
		// Every stale chunk adds to count. Once count passes maximum, the rest stay stale and try
		// again in a later frame.
		if (!updated) {
			if(count<=maximum){
				ChangeMesh();
				// done stays true after the first mesh, which is what isInited waits for.
				done = true;
			}
			count++;
		}
	}

    /// <summary>
    /// Returns false while any chunk has yet to build its first mesh, and true for an empty world.
    /// Each true result also switches to slow loading: one or two rebuilds per window of at least
    /// 0.1 s.
    /// </summary>
    public static bool isInited()
    {
        foreach (Vector3 c in chunks.Keys)
        {
            if (!chunks[c].done)
                return false;
        }
        maximum=1;
        waittime = 0.1f;
        return true;
    }
}
