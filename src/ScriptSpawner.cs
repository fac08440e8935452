/*
 * When the server starts, it instantiates and network-spawns one copy of each prefab in
 * scriptsToSpawn.
 */
using FishNet;
using FishNet.Object;
using UnityEngine;

public class ScriptSpawner : NetworkBehaviour
{
    public GameObject[] scriptsToSpawn;


    public override void OnStartServer()
    {
        base.OnStartServer();
        foreach (GameObject g in scriptsToSpawn){
            GameObject k = Instantiate(g);
            InstanceFinder.ServerManager.Spawn(k);
        }
    }

    public override void Awake()
    {
        base.Awake();
    }
}
