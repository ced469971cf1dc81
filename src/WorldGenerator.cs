using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Holds a chunk prefab reference; no generation happens here yet.
/// </summary>
public class WorldGenerator : MonoBehaviour {
    
    public GameObject one_chunk;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
