/*
 * xUnit tests that type lines into Program.Run as a user would, then check the rooms, scenes and
 * labels that result. Every test first calls Program.Start, because the host keeps its world in
 * static state. Helpers read the console's player and scene, capture what a call writes to the
 * console, and count TestObject copies per scene.
 */
using System;
using System.IO;
using System.Linq;
using FishNet;
using FishNet.Object;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class LobbyTests
{
    static NetworkObject Me => InstanceFinder.ClientManager.Connection.FirstObject;
    static Scene MyScene => Me.gameObject.scene;
    static string[] Texts => Object.FindObjectsOfType<TMP_Text>().Select(t => t.text).ToArray();

    static RoomInfo Host(string name) {
        Program.Run("host " + name);
        // Single throws unless exactly one RoomInfo shares the player's new scene.
        return Object.FindObjectsOfType<RoomInfo>().Single(r => r.gameObject.scene.Equals(MyScene));
    }

    static string Output(Action action) {
        // Debug.Log writes to Console, so swapping Console.Out catches what the lobby logs.
        TextWriter console = Console.Out;
        StringWriter output = new();
        Console.SetOut(output);
        action();
        Console.SetOut(console);
        return output.ToString();
    }

    static string Typed(params string[] lines) => Output(() => Array.ForEach(lines, Program.Run));

    static int TestObjectsIn(Scene scene) =>
        Object.FindObjectsOfType<NetworkObject>().Count(n => n.name == "TestObject" && n.gameObject.scene.Equals(scene));

    [Fact]
    public void HostingPutsThePlayerInANewRoomWithItsRoomInfo() {
        Program.Start();
        RoomInfo room = Host("Alpha");
        Assert.Equal(MyScene.handle, room.roomHandle.Value);
        Assert.Equal("Alpha", room.roomName.Value);
        Assert.InRange(room.roomId.Value, 1000, 9998);
        Assert.Contains("Room Code: " + room.roomId.Value, Texts);
        Assert.Same(Me, room.host.Value);
        Assert.Equal(new[] { Me }, room.player);
        // Hosting takes the host's connection out of every Menu copy.
        Assert.DoesNotContain(InstanceFinder.SceneManager.Scenes, s => s.Key.name == "Menu" && s.Value.Contains(Me.Owner));
        Assert.True(Me.GetComponent<PlayerController>().enabled);
    }

    [Fact]
    public void JoiningByCodeFindsTheRoomAmongOthersOrLogsThatItIsMissing() {
        Program.Start();
        RoomInfo alpha = Host("Alpha");
        Typed("connect");
        Host("Beta");
        // A third connection types a missing code and stays in Menu.
        Assert.Contains("Room not found", Typed("connect", "join 999"));
        Assert.Equal("Menu", MyScene.name);
        // The p line comes in the frame after the join, so the test object lands in the joined
        // room.
        Typed("join " + alpha.roomId.Value, "p");
        Assert.Equal(alpha.gameObject.scene, MyScene);
        Assert.Equal(1, TestObjectsIn(alpha.gameObject.scene));
    }

    [Fact]
    public void TheListShowsEachRoomOnceWithItsPlayerCountAndPickingAnEntryJoinsIt() {
        Program.Start();
        RoomInfo room = Host("Alpha");
        string code = "Room Code: " + room.roomId.Value;
        Typed("connect", "list");
        Assert.True(Program.Panel("join").activeSelf);
        // Texts takes every live label, whether the console can see it or not, in world order.
        Assert.Equal(new[] { code, "Alpha", "1" }, Texts);
        Typed("pick 1");
        Assert.Equal(room.gameObject.scene, MyScene);
        Typed("connect", "list");
        // The count rises to 2 once picking the entry has put a second player in the room.
        Assert.Equal(new[] { code, "Alpha", "2" }, Texts);
    }

    [Fact]
    public void PressingPSpawnsATestObjectIntoTheRoomOnlyWhereItsHandleIsKnown() {
        Program.Start();
        RoomInfo room = Host("Alpha");
        Typed("p");
        Assert.Equal(1, TestObjectsIn(room.gameObject.scene));
        GameObject testPrefab = Object.FindObjectOfType<RoomManager>().testPrefab;
        // An unknown handle is logged and spawns nothing, so only the copy from p exists.
        Assert.Contains("handle: 999", Output(() => ObjectSpawner.instance.SpawnObjectToScene(testPrefab, null, 999)));
        Assert.Single(Object.FindObjectsOfType<NetworkObject>(), n => n.name == "TestObject");
    }

    [Fact]
    public void ShowAndHideTurnAPanelOnAndOff() {
        Program.Start();
        Typed("show join", "hide create");
        Assert.True(Program.Panel("join").activeSelf && !Program.Panel("create").activeSelf);
        Typed("hide join", "show create");
        Assert.True(!Program.Panel("join").activeSelf && Program.Panel("create").activeSelf);
    }
}
