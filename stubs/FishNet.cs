// Stand-in for FishNet in host mode: one process is the server and its clients, so an RPC runs in place.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing.Scened;
using FishNet.Object;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager = new();
        public static SceneManager SceneManager => NetworkManager.SceneManager;
        public static ServerManager ServerManager => NetworkManager.ServerManager;
        public static ClientManager ClientManager => NetworkManager.ClientManager;
    }

    public class NetworkManager
    {
        public readonly SceneManager SceneManager = new();
        public readonly ServerManager ServerManager = new();
        public readonly ClientManager ClientManager = new();
    }

    public class ClientManager { public NetworkConnection Connection; } // the local client's

    public class ServerManager
    {
        public void Spawn(GameObject go, NetworkConnection owner = null, Scene scene = default) {
            NetworkObject nob = go.GetComponent<NetworkObject>();
            nob.Owner = owner;
            if (owner != null && owner.FirstObject == null)
                owner.FirstObject = nob;
            if (scene.handle != 0)
                go.scene = scene;
            NetworkBehaviour[] behaviours = go.components.OfType<NetworkBehaviour>().ToArray();
            Array.ForEach(behaviours, b => b.OnStartServer());
            Array.ForEach(behaviours, b => b.OnStartClient());
        }
    }
}

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        /// <summary>
        /// Always true here, while a real FishNet connection turns false once it disconnects.
        /// </summary>
        public bool IsActive { get; } = true;
        public NetworkObject FirstObject { get; internal set; }
    }
}

namespace FishNet.Object
{
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }
    public class TargetRpcAttribute : Attribute { }
    public class NetworkObject : MonoBehaviour { public NetworkConnection Owner { get; internal set; } }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkConnection Owner => GetComponent<NetworkObject>().Owner;
        public bool IsOwner => Owner != null && Owner == LocalConnection;
        public NetworkConnection LocalConnection => InstanceFinder.ClientManager.Connection;
        public NetworkManager NetworkManager => InstanceFinder.NetworkManager;
        public virtual void Awake() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
    }
}

namespace FishNet.Object.Synchronizing
{
    /// <summary>
    /// A plain list here, with no change events and nothing sent, unlike FishNet's SyncList, which
    /// reports each change through its OnChange.
    /// </summary>
    public class SyncList<T> : List<T> { }
    public enum SyncListOperation { Add }

    public class SyncVar<T>
    {
        T value;
        public event Action<T, T, bool> OnChange;
        /// <summary>
        /// Fires on every set with asServer true, even for an equal value; FishNet's SyncVar raises
        /// nothing when the value does not change.
        /// </summary>
        public T Value { get => value; set { T previous = this.value; this.value = value; OnChange?.Invoke(previous, value, true); } }
    }
}

namespace FishNet.Managing.Scened
{
    public class SceneManager
    {
        public readonly Dictionary<string, GameObject> Content = new();
        public readonly Dictionary<Scene, HashSet<NetworkConnection>> Scenes = new();
        public event Action<SceneLoadEndEventArgs> OnLoadEnd;
        int lastHandle;

        public void LoadConnectionScenes(NetworkConnection conn, SceneLoadData data) {
            List<Scene> made = new();
            foreach (SceneLookupData lookup in data.SceneLookupDatas) {
                Scene scene = Scenes.Keys.FirstOrDefault(s => s.handle == lookup.Handle);
                if (scene.handle == 0) {
                    scene = new Scene { name = lookup.Name, handle = ++lastHandle };
                    Scenes[scene] = new();
                    GameObject.Instantiate(Content[lookup.Name]).scene = scene;
                    made.Add(scene);
                }
                Scenes[scene].Add(conn);
                foreach (NetworkObject nob in data.MovedNetworkObjects)
                    nob.gameObject.scene = scene;
            }
            // A client's own handler hears only its connection's loads.
            foreach (Action<SceneLoadEndEventArgs> handler in OnLoadEnd?.GetInvocationList() ?? [])
                if (!(handler.Target is NetworkBehaviour b) || b.Owner == null || b.Owner == conn)
                    handler(new SceneLoadEndEventArgs { LoadedScenes = made.ToArray() });
        }

        public void UnloadConnectionScenes(NetworkConnection conn, SceneUnloadData data) {
            foreach (Scene scene in Scenes.Keys.Where(s => s.name == data.Name).ToArray()) {
                Scenes[scene].Remove(conn);
                if (Scenes[scene].Count == 0 && data.Options.Mode != UnloadOptions.ServerUnloadMode.KeepUnused) {
                    Scenes.Remove(scene);
                    GameObject.world.RemoveAll(g => g.scene.Equals(scene));
                }
            }
        }
    }

    public class SceneLookupData
    {
        public readonly int Handle;
        public readonly string Name;
        public SceneLookupData(int handle, string name) { Handle = handle; Name = name; }
        public SceneLookupData(string name) : this(0, name) { }
    }

    // Loads here always stack and replace nothing.
    public class SceneLoadData
    {
        public readonly SceneLookupData[] SceneLookupDatas;
        public readonly LoadOptions Options = new();
        public PreferredScene PreferredActiveScene;
        public NetworkObject[] MovedNetworkObjects = [];
        public ReplaceOption ReplaceScenes;
        public SceneLoadData(SceneLookupData lookup) => SceneLookupDatas = [lookup];
    }

    public class LoadOptions { public bool AllowStacking; }
    /// <summary>
    /// Both lookups are dropped, so a preferred active scene has no effect here.
    /// </summary>
    public class PreferredScene { public PreferredScene(SceneLookupData client, SceneLookupData server) { } }
    public enum ReplaceOption { None }
    public class SceneLoadEndEventArgs { public Scene[] LoadedScenes; }

    public class SceneUnloadData
    {
        public readonly string Name;
        public readonly UnloadOptions Options = new();
        public SceneUnloadData(string name) => Name = name;
    }

    public class UnloadOptions
    {
        public enum ServerUnloadMode { UnloadUnused, KeepUnused }
        public ServerUnloadMode Mode;
    }
}
