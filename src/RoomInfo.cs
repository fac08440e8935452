/*
 * Holds one room's replicated state: players, host, join code, scene handle and name. LobbyManager
 * writes these on the server, except the handle. The handle is taken from the load-end event for
 * the scene this object sits in. A change callback logs each new name.
 */
using UnityEngine;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Connection;
using FishNet.Managing.Scened;
using UnityEngine.SceneManagement;

public class RoomInfo : NetworkBehaviour
{
    public readonly SyncList<NetworkObject> player = new SyncList<NetworkObject>();
    public readonly SyncVar<NetworkObject> host = new SyncVar<NetworkObject>();

    /// <summary>
    /// roomId is the code players type to join. roomHandle identifies the Room scene instance
    /// holding this object, and is used to target that instance.
    /// </summary>
    public readonly SyncVar<int> roomId = new SyncVar<int>();
    public readonly SyncVar<int> roomHandle = new SyncVar<int>();
    public readonly SyncVar<string> roomName = new SyncVar<string>();

    public override void Awake()
    {
        base.Awake();
        roomName.OnChange += OnRoomNameChange;
    }

    private void OnRoomNameChange(string prev, string next, bool asServer)
    {
        Debug.Log("Room Name Chaged to " + next);
    }

    public override void OnStartServer()
    {
        // Every load end on the server reaches this handler, including loads for other rooms;
        // AddHandle filters them.
        InstanceFinder.SceneManager.OnLoadEnd += OnLoadEnd;
    }

    void OnPlayerAdded(SyncListOperation op, int index, NetworkObject oldItem, NetworkObject newItem, bool asServer)
    {
        Debug.Log("Some player added");
    }

    void RoomHandleChange(int prev, int next, bool asServer)
    {
        Debug.Log(string.Format("Room Handle Changed to {0}",next));
    }

    void RoomIDChange(int prev, int next, bool asServer){
        Debug.Log(string.Format("Room ID changed to {0}", next));
    }

    void HostChange(NetworkObject prev, NetworkObject next, bool asServer){
        Debug.Log("Host Changed to" + next.name);
    }

    void OnLoadEnd(SceneLoadEndEventArgs args){
        for (int i = 0; i < args.LoadedScenes.Length; i++){
            AddHandle(args.LoadedScenes[i].handle, args.LoadedScenes[i]);
        }
    }

    public void InitializeRoomInfo(NetworkObject _host, int _roomId){
        host.Value = _host;
        roomId.Value = _roomId;
    }
    public void AddPlayer(NetworkObject nob){
        Debug.Log("Function - Add");
        player.Add(nob);
    }

    public void AddRoomName(string _roomName){
        roomName.Value = _roomName;
    }

    void AddHandle(int handle,Scene _scene){
        // Only the scene holding this object counts. Once the object has moved into a new Room
        // instance, its scene handle matches that scene, so every other loaded scene is ignored.
        if(_scene.handle != base.gameObject.scene.handle) return;
        roomHandle.Value = handle;
    }
}
