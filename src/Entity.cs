using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Component on every spawned or loaded world object; its fields are exactly what the save file
/// stores per entry.
/// </summary>
public class Entity : MonoBehaviour
{

    public int type = 0; //this object's type
    public int id = 0; //the resource type's id
    public int hp = 10; //hit points of this entity

    //misc values
    public int age = 0;
    /// <summary>
    /// Spare values, saved and restored as plain ints without interpretation here.
    /// </summary>
    public int v1 = 0;
    public int v2 = 0;
    public int v3 = 0;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
