using FishNet.Object;

public class PlayerController : NetworkBehaviour
{
    // Off while the player is in the menu; on once the player has arrived in a room.
    public void InitPlayer(){
        base.enabled = true;
    }
}
