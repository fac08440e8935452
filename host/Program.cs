// The start: plays the editor's and engine's part for src/, on the stand-ins in stubs/; see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Scened;
using FishNet.Object;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Start, Run and Connect share the static fields below, so each call to Start rebuilds everything
/// from scratch.
/// </summary>
public static class Program
{
    /// <summary>
    /// The Menu scene's LobbyManager; Run, Panel and Field all act on it.
    /// </summary>
    static LobbyManager lobby;
    /// <summary>
    /// A Player template that is never put in the world, so finds skip it; Connect spawns a copy of
    /// it for each connection.
    /// </summary>
    static GameObject player;
    /// <summary>
    /// Behaviours that have already been sent Start, so each gets Start once, in the same frame and
    /// just before its first Update.
    /// </summary>
    static HashSet<MonoBehaviour> started;

    /// <summary>
    /// A line that throws is logged and the loop goes on. After each line it prints both panels,
    /// the labels the console can see, and the network objects in its player's scene.
    /// </summary>
    public static void Main() {
        Start();
        // The loop starts with the empty line, so the state is printed once before any input.
        for (string line = ""; line != null && line != "quit"; line = Console.ReadLine()) {
            try {
                if (line != "")
                    Run(line);
            } catch (Exception e) {
                Debug.Log(e.GetType().Name + ": " + e.Message);
            }
            Console.WriteLine("-- join panel: " + Panel("join").activeSelf + ", create panel: " + Panel("create").activeSelf);
            foreach (TMP_Text text in Object.FindObjectsOfType<TMP_Text>().Where(Holds))
                Console.WriteLine("-- " + text.name + ": " + text.text);
            Scene scene = InstanceFinder.ClientManager.Connection.FirstObject.gameObject.scene;
            Console.WriteLine("-- in " + scene.name + " " + scene.handle + ": " + string.Join(", ",
                Object.FindObjectsOfType<NetworkObject>().Where(n => n.gameObject.scene.Equals(scene)).Select(n => n.name)));
        }
    }

    /// <summary>
    /// Clears the world and the singletons first, so a repeated call, as each test makes, finds
    /// nothing left from the last run.
    /// </summary>
    public static void Start() {
        GameObject.world.Clear();
        InstanceFinder.NetworkManager = new();
        ObjectSpawner.instance = null;
        UIEnabler.instance = null;
        started = new();
        SceneManager scenes = InstanceFinder.SceneManager;

        player = Make<Player>("Player").gameObject;
        player.AddComponent<PlayerController>().enabled = false;
        RoomListEntry entry = Make<RoomListEntry>("RoomListEntry");
        Wire(entry, Make<TMP_Text>("LobbyName", entry), Make<TMP_Text>("PlayerCount", entry));
        RoomManager room = Make<RoomManager>("RoomManager");
        Wire(room, Make<TMP_Text>("RoomCode", room));
        room.testPrefab = Make<NetworkObject>("TestObject").gameObject;
        scenes.Content["Room"] = room.gameObject;

        Transform menu = Make<Transform>("Menu");
        LobbyManager lobbyManager = Make<LobbyManager>("LobbyManager", menu);
        Transform join = Make<Transform>("JoinPanel", menu), create = Make<Transform>("CreatePanel", menu);
        join.gameObject.SetActive(false);
        // Wire assigns by position, so these values follow the order of LobbyManager's
        // [SerializeField] fields; RoomInfo and entry stay outside the world as prefabs.
        Wire(lobbyManager, join.gameObject, Make<Transform>("List", join), Make<TMP_InputField>("RoomCodeInput", join),
            create.gameObject, Make<TMP_InputField>("RoomNameInput", create), Make<RoomInfo>("RoomInfo"), entry);
        Make<ScriptSpawner>("ScriptSpawner", menu).scriptsToSpawn = new[] {
            Make<ObjectSpawner>("ObjectSpawner").gameObject, Make<UIEnabler>("UIEnabler").gameObject };
        scenes.Content["Menu"] = menu.gameObject;

        // Loading with no connection makes the Menu copy before any client exists; Awake runs on
        // each copied component.
        scenes.LoadConnectionScenes(null, new SceneLoadData(new SceneLookupData("Menu")));
        lobby = Object.FindObjectOfType<LobbyManager>();
        foreach (NetworkObject nob in Object.FindObjectsOfType<NetworkObject>())
            InstanceFinder.ServerManager.Spawn(nob.gameObject);
        Connect();
    }

    // One typed line: what the UI does for it, then a frame.
    public static void Run(string line) {
        // The text after the first space. With no space, IndexOf gives -1, so "list" gives "list"
        // itself, while "join 1234" gives "1234".
        string arg = line.Substring(line.IndexOf(' ') + 1);
        switch (line.Split(' ')[0]) {
            case "host": Field<TMP_InputField>("roomNameInput").text = arg; lobby.HostBtn(); break;
            case "list": lobby.OpenLobbyList(); break;
            case "join": Field<TMP_InputField>("roomCodeInput").text = arg; lobby.JoinByButton(); break;
            // One-based index into the entries found in world order, oldest first; a bad number
            // throws and Main logs it.
            case "pick": Object.FindObjectsOfType<RoomListEntry>()[int.Parse(arg) - 1].JoinBtn(); break;
            case "show": lobby.EnableUI(Panel(arg)); break;
            case "hide": lobby.DisableUI(Panel(arg)); break;
            // The key counts as held for this frame only; the last line of Run clears it.
            case "p": Input.key = KeyCode.P; break;
            case "connect": Connect(); break;
            default: Debug.Log("Unknown line: " + line); break;
        }
        // One frame over the enabled behaviours in a held scene or in none, in world order;
        // objects made during the frame wait for the next line.
        foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && Holds(b))) {
            if (started.Add(b))
                b.Run("Start");
            b.Run("Update");
        }
        Input.key = KeyCode.None;
    }

    public static GameObject Panel(string name) => Field<GameObject>(name + "LobbyUI");

    // A new connection in the Menu with its own Player; the console acts for it from now on.
    static void Connect() {
        NetworkConnection conn = new();
        Scene menu = lobby.gameObject.scene;
        // Set before the spawn, so the new Player's IsOwner is already true when OnStartServer and
        // OnStartClient run.
        InstanceFinder.ClientManager.Connection = conn;
        // The handle picks the existing Menu; a lookup by name alone has handle 0 and would make a
        // fresh Menu copy.
        InstanceFinder.SceneManager.LoadConnectionScenes(conn, new SceneLoadData(new SceneLookupData(menu.handle, "Menu")));
        InstanceFinder.ServerManager.Spawn(Object.Instantiate(player), conn, menu);
    }

    // In a scene that the local client's connection holds, or in none.
    static bool Holds(Component c) => c.gameObject.scene.handle == 0
        || InstanceFinder.SceneManager.Scenes[c.gameObject.scene].Contains(InstanceFinder.ClientManager.Connection);

    // An object out of the world with the given component, and a NetworkObject for a NetworkBehaviour.
    static T Make<T>(string name, Component parent = null) where T : Component, new() {
        // A new GameObject is not added to the world, so whatever Make builds serves as a
        // template.
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent?.transform);
        if (typeof(NetworkBehaviour).IsAssignableFrom(typeof(T)))
            g.AddComponent<NetworkObject>();
        return g.GetComponent<T>() ?? g.AddComponent<T>();
    }

    // What the editor sets on the [SerializeField] fields, in the order they are declared.
    static void Wire(object target, params object[] values) {
        // Only fields of the runtime type are listed. With more values than fields the index
        // throws; with fewer, the remaining fields stay unset.
        FieldInfo[] fields = target.GetType().GetFields(Object.All).Where(f => f.IsDefined(typeof(SerializeField))).ToArray();
        for (int i = 0; i < values.Length; i++)
            fields[i].SetValue(target, values[i]);
    }

    static T Field<T>(string field) =>
        (T)typeof(LobbyManager).GetField(field, Object.All).GetValue(lobby);
}
