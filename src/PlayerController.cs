/*
 * A network behaviour that does nothing until InitPlayer enables it.
 */
using FishNet.Object;

public class PlayerController : NetworkBehaviour
{
    public void InitPlayer(){
        base.enabled = true;
    }
}
