/*
 * Keeps a static list of spawned block entities and saves it to, or rebuilds it from, a binary
 * file in the persistent data path. Spawn and LoadData both create objects from blockPrefabs by id
 * and register their Entity component, so they rely on Start having filled blockPrefabs. GetID and
 * Despawn work with positions in the same list. SaveData writes a count and then a fixed record
 * per entity, and LoadData reads records in that same order.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Networking;
using System.IO;
public class EntityManager : MonoBehaviour
{

    public static List<Entity> entities;

    public static List<Entity> animals;

    public GameObject[] blockPrefabs1;

    public static GameObject[] blockPrefabs;

    public static bool isClient = false;

    // Use this for initialization
    void Start()
    {
        // Copies the array set in the inspector into the static field so that static methods can
        // reach it.
        blockPrefabs = blockPrefabs1;

        entities = new List<Entity>();

    }

    //this function spawns an entity
    public static void Spawn(int type, int id, Vector3 p, Quaternion rot)
    {

        // Only type 0 creates an object; any other type does nothing and registers nothing.
        if(type == 0)
        {
            GameObject addObject = (GameObject)Instantiate(blockPrefabs[id], p, rot);
            entities.Add(addObject.GetComponent<Entity>());
            addObject.GetComponent<Entity>().id = id;
            addObject.GetComponent<Entity>().type = type;
        }

    }

    //this function is used to get an entity's index in the entity list
    public static int GetID(Entity e)
    {

        for (int i = 0; i < entities.Count; i++)
        {
            if (entities[i] == e)
            {
                return i;
            }
        }

        // Returns -1 when e is not in the list, including when the list is empty.
        return -1;
    }

    //main despawn function
    public static void Despawn(int i)
    {
        // Removing at i shifts every later entity down one index, so stored indices go stale.
        Entity e = entities[i];
        entities.RemoveAt(i);
        Destroy(e.gameObject);
    }

    //main save data function
    public static void SaveData()
    {
        Debug.Log("saving entities");
        
        FileStream file = new FileStream(Application.persistentDataPath + "/entities.bin", FileMode.Create);

        BinaryWriter writer = new BinaryWriter(file);

        // The layout is a count and then 13 Int32 values per entity: position x, y and z, rotation
        // x, y and z, type, id, hp, age, v1, v2 and v3.
        writer.Write(entities.Count);

        for (int i = 0; i < entities.Count; i++)
        {

            // Position is kept as floored hundredths, so x = 1.237 is saved as 123 and loads back
            // as 1.23.
            writer.Write((int)(Mathf.Floor(entities[i].transform.position.x * 100)));
            writer.Write((int)(Mathf.Floor(entities[i].transform.position.y * 100)));
            writer.Write((int)(Mathf.Floor(entities[i].transform.position.z * 100)));

            // Euler angles are kept as floored thousandths, so 90.5 degrees is saved as 90500.
            writer.Write((int)(Mathf.Floor(entities[i].transform.eulerAngles.x * 1000)));
            writer.Write((int)(Mathf.Floor(entities[i].transform.eulerAngles.y * 1000)));
            writer.Write((int)(Mathf.Floor(entities[i].transform.eulerAngles.z * 1000)));

            writer.Write(entities[i].type);
            writer.Write(entities[i].id);
            writer.Write(entities[i].hp);
            writer.Write(entities[i].age);
            writer.Write(entities[i].v1);
            writer.Write(entities[i].v2);
            writer.Write(entities[i].v3);

        }

        writer.Close();
    }

    //main load data
    public static void LoadData()
    {
        // Clients return at once and leave the existing list untouched.
        if (isClient)
            return;
        entities = new List<Entity>();
        Debug.Log("loading entities");
        // With no save file, the list stays empty.
        if (!File.Exists(Application.persistentDataPath + "/entities.bin"))
        {
            return;
        }
        using FileStream file = new FileStream(Application.persistentDataPath + "/entities.bin", FileMode.Open);

        BinaryReader reader = new BinaryReader(file);

        int num = reader.ReadInt32();

        for (int i = 0; i < num; i++)
        {
            Vector3 pos = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()) * 0.01f;

            Vector3 rot = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()) * 0.001f;

            int type = reader.ReadInt32();
            int id = reader.ReadInt32();
            int hp = reader.ReadInt32();
            int age = reader.ReadInt32();
            int v1 = reader.ReadInt32();
            int v2 = reader.ReadInt32();
            int v3 = reader.ReadInt32();
            // A record that fails to instantiate, such as one whose id is outside blockPrefabs, is
            // skipped. All its fields were already read, so the next record still lines up.
            try {
                GameObject addObject = (GameObject)Instantiate(blockPrefabs[id], pos, Quaternion.Euler(rot));
                Entity e = addObject.GetComponent<Entity>();
                e.age = age;
                e.type = type;
                e.hp = hp;
                e.id = id;
                e.v1 = v1;
                e.v2 = v2;
                e.v3 = v3;
                entities.Add(addObject.GetComponent<Entity>());
            } catch { }
        }

        reader.Close();
    }
    public static void Init() {
        LoadData();
    }
    // Update is called once per frame
    void Update()
    {

    }
}
