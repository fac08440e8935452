/*
 * Keeps a server-side map of loaded scenes by scene handle and spawns prefab instances directly
 * into a chosen stacked scene. Load-end events fill the map. SpawnObjectToScene forwards to a
 * server RPC that looks up the handle and spawns there, or logs that the handle is unknown.
 */
using System.Collections.Generic;
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Scened;
using FishNet.Object;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ObjectSpawner : NetworkBehaviour
{
    public static ObjectSpawner instance;
    public Dictionary<int, Scene> SceneDictionary = new Dictionary<int, Scene>();

    public override void OnStartServer()
    {
        base.OnStartServer();
        InstanceFinder.SceneManager.OnLoadEnd += RegisterScenes;
    }

    public override void Awake()
    {
        base.Awake();
        // The first instance to wake keeps the static reference; any later ones leave it
        // unchanged.
        if(instance == null){
            instance = this;
        }
    }

    public void SpawnObjectToScene(GameObject g, NetworkConnection conn, int handle){
        SpawnObject(g, conn, handle);
    }

    void Test(GameObject g, NetworkConnection conn, int handle){
        SpawnObject(g, conn, handle);
    }

    [ServerRpc(RequireOwnership = false)]
    void SpawnObject(GameObject g, NetworkConnection conn, int handle){
        if(SceneDictionary.ContainsKey(handle)){
            Scene s = SceneDictionary[handle];
            GameObject wo = Instantiate(g);
            // A null conn spawns the object with no owner, as RoomManager does.
            InstanceFinder.ServerManager.Spawn(wo,conn,s);
        }else{
            Debug.Log(string.Format("SceneDictionary Doesnt Contain the handle: {0}",handle));
        }
    }

    void RegisterScenes(SceneLoadEndEventArgs args){
        foreach(Scene s in args.LoadedScenes){
            // Menu is skipped because objects are only spawned into room scenes. Dictionary.Add
            // throws if a handle is already a key.
            if(s.name != "Menu"){
                SceneDictionary.Add(s.handle,s);
            }
        }
        foreach(KeyValuePair<int, Scene> s in SceneDictionary){
            Debug.Log(string.Format("Key = {0}, Value = {1}", s.Key, s.Value.handle));
        }
    }
}
