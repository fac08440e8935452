/*
 * After each scene load ends, the owning client asks the server to unload Menu for its connection
 * and then initialises its PlayerController. On other clients the component disables itself.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Scened;
using FishNet.Object;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Player : NetworkBehaviour
{
    public override void OnStartClient(){
        base.OnStartClient();
        if(base.IsOwner){
            InstanceFinder.SceneManager.OnLoadEnd += UnloadScene;
        }else{
            base.enabled = false;
        }
    }

    public void UnloadScene(SceneLoadEndEventArgs args){
        UnloadScene();

        GetComponent<PlayerController>().InitPlayer();
    }

    [ServerRpc]
    public void UnloadScene(){
        SceneUnloadData sd = new SceneUnloadData("Menu");
        // KeepUnused leaves Menu loaded on the server even when no connection still uses it.
        sd.Options.Mode = UnloadOptions.ServerUnloadMode.KeepUnused;
        NetworkConnection conn = base.Owner; 
        base.NetworkManager.SceneManager.UnloadConnectionScenes(conn, sd);
    }
}
