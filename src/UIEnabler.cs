/*
 * Singleton that shows or hides a given UI object by setting its active state. The first instance
 * to wake becomes the static reference.
 */
using UnityEngine;
using FishNet.Object;

public class UIEnabler : NetworkBehaviour
{
    public static UIEnabler instance;

    public override void Awake()
    {
        base.Awake();
        if(instance == null){
            instance = this;
        }
    }

    public void Enable(GameObject g){
        g.SetActive(true);
    }

    public void Disable(GameObject g){
        g.SetActive(false);
    }
}
