using UnityEngine;
using UnityEngine.Networking;

public class IpSetter : MonoBehaviour
{

    /// <summary>
    /// Set in the inspector; this component does nothing else with it.
    /// </summary>
    public NetworkManager nm;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
