/*
 * One row of the room list. It shows a room's name and player count from the copied container, and
 * clicking it joins that room by its code through the LobbyManager that built it.
 */
using UnityEngine;
using TMPro;

public class RoomListEntry : MonoBehaviour {
    [SerializeField]
    private TMP_Text lobbyName;
    [SerializeField]
    private TMP_Text playerCount;

    public RoomInfoContainer roomInfo;
    private LobbyManager lobbyManager;

    public void InitializeEntry(RoomInfoContainer rInfo, LobbyManager lobby){
        roomInfo = rInfo;
        lobbyManager = lobby;
        lobbyName.text = roomInfo.roomName;
        playerCount.text = roomInfo.player.Count.ToString();
    }

    public void JoinBtn(){
        lobbyManager.Join(roomInfo.roomId);
    }
}
