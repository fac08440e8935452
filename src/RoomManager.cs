/*
 * Defines the plain copy of room data sent to clients. It also defines a room-scene script that
 * shows the room code and, when P is pressed, spawns a test prefab into this room's scene.
 */
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;
using TMPro;

[System.Serializable]
public class RoomInfoContainer{
    public NetworkObject host;
    public int roomId;
    public int roomHandle;
    public string roomName;

    public List<NetworkObject> player = new List<NetworkObject>();
}

public class RoomManager : MonoBehaviour
{
    [SerializeField]
    private TMP_Text roomCode;
    [Header("Debug")]
    public RoomInfo roomInfo;

    public GameObject testPrefab;
    // Start is called before the first frame update
    void Start()
    {
        // Takes a RoomInfo from any loaded scene. When none is found, the code label is left
        // unchanged.
        roomInfo = FindObjectOfType<RoomInfo>();
        if(roomInfo != null){
            roomCode.text = "Room Code: " + roomInfo.roomId.Value.ToString();
        }else{
            Debug.Log("Null");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.P) && roomInfo != null){
            // Passes a null connection, so the spawned object has no owner; the handle selects
            // this room's scene instance.
            ObjectSpawner.instance.SpawnObjectToScene(testPrefab, null, roomInfo.roomHandle.Value);
        }
    }
}
