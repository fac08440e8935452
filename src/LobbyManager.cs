/*
 * Runs the lobby flow: a client fetches the room list, hosts a new room, or joins one by its code,
 * and the server moves that player into a stacked instance of the Room scene. Button handlers run
 * on the client and call server RPCs, passing the local player object and the client's own
 * connection. The server keeps the rooms in roomInfoList. The list goes back only to the client
 * that asked, as plain RoomInfoContainer copies.
 */
using System.Collections.Generic;
using UnityEngine;
using FishNet;
using FishNet.Object;
using UnityEngine.SceneManagement;
using TMPro;
using FishNet.Managing.Scened;
using FishNet.Connection;

public class LobbyManager : NetworkBehaviour
{
    [Header("Join Lobby")]
    [SerializeField]
    private GameObject joinLobbyUI;
    [SerializeField]
    private Transform listContainer;
    [SerializeField]
    private TMP_InputField roomCodeInput;

    [Space]
    [Header("Create Lobby")]
    [SerializeField]
    private GameObject createLobbyUI;
    [SerializeField]
    private TMP_InputField roomNameInput;

    [Header("Prefabs")]
    [SerializeField]
    private RoomInfo roomInfo;
    [SerializeField]
    private RoomListEntry roomListEntry;

    /// <summary>
    /// Server-side registry of rooms. CreateRoomInfo appends to it and RetrieveList and JoinScene
    /// read it; nothing in this class removes entries.
    /// </summary>
    public List<RoomInfo> roomInfoList = new List<RoomInfo>();
    public List<RoomInfoContainer> roomInfoContainerList = new List<RoomInfoContainer>();
    
    
    NetworkConnection playerConn;
    string roomName;

    public override void OnStartServer()
    {
        base.OnStartServer();
    }

    public void EnableUI(GameObject g){
        UIEnabler.instance.Enable(g);
    }

    public void DisableUI(GameObject g){
        UIEnabler.instance.Disable(g);
    }
    
    /// <summary>
    /// Shows the list panel, then asks the server for the list with this client's own connection,
    /// so the reply goes back to this client alone.
    /// </summary>
    public void OpenLobbyList(){
        EnableUI(joinLobbyUI);
        RetrieveList(base.LocalConnection);
    }

    /// <summary>
    /// Copies each room's synced values into a plain container so the list can be sent as RPC
    /// arguments. Player references are copied one entry at a time.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void RetrieveList(NetworkConnection conn){
        List<RoomInfoContainer> containers = new List<RoomInfoContainer>();
        foreach(RoomInfo t in roomInfoList){
            RoomInfoContainer r = new RoomInfoContainer();
            foreach(NetworkObject no in t.player){
                r.player.Add(no);
            }
            r.host = t.host.Value;
            r.roomId = t.roomId.Value;
            r.roomHandle = t.roomHandle.Value;
            r.roomName = t.roomName.Value;
            containers.Add(r);
        }
        SendListToTarget(conn, containers);
    }
    /// <summary>
    /// Runs on the client that owns conn. Existing rows are destroyed first, so opening the list
    /// again doesn't add duplicate rows. localScale is reset to one after reparenting the new row
    /// under the list container.
    /// </summary>
    [TargetRpc]
    public void SendListToTarget(NetworkConnection conn, List<RoomInfoContainer> t){
        foreach(Transform child in listContainer){
            Destroy(child.gameObject);
        }
        for(int i = 0; i<t.Count; i++){
            GameObject g = Instantiate(roomListEntry).gameObject;
            g.transform.SetParent(listContainer);
            g.transform.localScale = Vector3.one;
            g.GetComponent<RoomListEntry>().InitializeEntry(t[i],this);
        }
    }
    /// <summary>
    /// Returns the first network object this client owns, expected to be its player. It is null
    /// when the client owns none, and Join and HostBtn then do nothing.
    /// </summary>
    public NetworkObject GetLocalPlayer(){
        return InstanceFinder.ClientManager.Connection.FirstObject;
    }


    

    public void JoinByButton(){
        // Non-numeric input is ignored; for example "12a4" fails TryParse and nothing is sent.
        if(!int.TryParse(roomCodeInput.text, out int roomCode)) return;
        Join(roomCode);
    }

    public void Join(int roomCode){
        NetworkObject nob = GetLocalPlayer();
        if(nob == null) return;
        JoinScene(nob,roomCode,base.LocalConnection);
        
    }

    [ServerRpc(RequireOwnership = false)]
    public void JoinScene(NetworkObject nob, int roomCode, NetworkConnection conn){
        // The loop scans every room without breaking, so if two rooms share a code, the last one
        // in the list wins. id stays -1 when no room matches.
        int id = -1;
        RoomInfo room = null;
        foreach(RoomInfo t in roomInfoList){
            if(t.roomId.Value == roomCode){
                id = t.roomHandle.Value;
                room = t;
            }
        }
        if(id == -1){
            Debug.Log("Room not found");
            return;
        }

        // The player object must be owned by the given connection before it is recorded in the
        // room and moved.
        if(nob == null || nob.Owner != conn) return;
        room.AddPlayer(nob);
        LoadScene(nob, id, false);
        
    }   

    public void HostBtn(){
        NetworkObject nob = GetLocalPlayer();
        if(nob == null) return;
        HostScene(nob, roomNameInput.text, base.LocalConnection);
    }

    [ServerRpc(RequireOwnership = false)]
    public void HostScene(NetworkObject nob, string _roomName, NetworkConnection conn){
        if(nob.Owner != conn) return;
        InstanceFinder.SceneManager.OnLoadEnd += RegisterScenes;
        // Stored in a shared field, which CreateRoomInfo reads during the LoadScene call that
        // follows.
        roomName = _roomName;
        LoadScene(nob, 0, true);
        
    }
    /// <summary>
    /// Builds one load request for the player's connection only. Hosting passes handle 0, so the
    /// lookup goes by the Room scene name and stacking lets a new instance load. Joining passes an
    /// existing room's handle, so the player lands in that instance.
    /// </summary>
    public void LoadScene(NetworkObject nob, int handle, bool hosting){
        if(!nob.Owner.IsActive){
            return;
        }
        playerConn = nob.Owner;
        SceneLoadData sld = new SceneLoadData(new SceneLookupData(handle, "Room"));
        sld.Options.AllowStacking = true;       
        sld.PreferredActiveScene = new PreferredScene(new SceneLookupData(handle, "Room"), new SceneLookupData("Menu"));
        

        // When hosting, the new RoomInfo object moves into the room scene together with the
        // player. RoomInfo then picks up its scene handle from the load-end event.
        if(hosting){
            Debug.Log("Loading By Hosting");
            NetworkObject roomInfoNob = CreateRoomInfo(nob);

            sld.MovedNetworkObjects = new NetworkObject[]{nob, roomInfoNob};
            
            
        }else{
            Debug.Log("Loading By Joining");
            sld.MovedNetworkObjects = new NetworkObject[]{nob};
        }
        // Menu stays loaded here; Player unloads it for its owner once the load ends.
        sld.ReplaceScenes = FishNet.Managing.Scened.ReplaceOption.None;
        InstanceFinder.SceneManager.LoadConnectionScenes(nob.Owner, sld);
    }
    NetworkObject CreateRoomInfo(NetworkObject nob){

        GameObject roomInfoObj = Instantiate(roomInfo.gameObject);

        InstanceFinder.ServerManager.Spawn(roomInfoObj);

        NetworkObject nobOfCurrentRoom = roomInfoObj.GetComponent<NetworkObject>();

        RoomInfo currentRoomInfo = nobOfCurrentRoom.GetComponent<RoomInfo>();
        
        // Range with int bounds excludes the upper bound, so codes run from 1000 to 9998.
        int t = UnityEngine.Random.Range(1000,9999);
        
        // If the prefab lacks RoomInfo, the spawned object is still returned and moved but never
        // listed. Otherwise the host is also recorded as the room's first player.
        if(currentRoomInfo != null){
            currentRoomInfo.InitializeRoomInfo(nob, t);
            currentRoomInfo.AddPlayer(nob);
            currentRoomInfo.AddRoomName(roomName);
            roomInfoList.Add(currentRoomInfo);
        }

        return nobOfCurrentRoom;
    }

    public void RegisterScenes(SceneLoadEndEventArgs args){
    }
}
