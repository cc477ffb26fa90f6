/*
 * Round-trips each network message kind through its byte form and runs a two-member multiplayer
 * session through the static MP, with host and client in one process. Each side acts only after
 * SteamClient's local user is switched to it, so calls must go in order: the session is opened by
 * the owner, the client joins, and then the host connects to its own socket. Workshop tests
 * publish, find, subscribe to and update items in TSteamWorkshopV2 instances backed by a fresh
 * temporary data folder. The icon download queue is polled from a worker it starts. EndSession and
 * the restored local user put the shared static state back for the next test.
 */
using System;
using AncientWarfare3.Host;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Steamworks;
using Steamworks.Ugc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static AncientWarfare3.Tests.BattleEditorTests;

namespace AncientWarfare3.Tests
{
	// Network messages, the multiplayer session over the in-process relay, and the Steam workshop, through the game's classes.
	public class NetworkAndWorkshopTests
	{
		/// <summary>
		/// A GUID in the name gives every caller its own folder, so tests never see each other's
		/// files.
		/// </summary>
		static string TempFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "aw3-tnet-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void MessagesAreReadBackWithTheirTypeAndPayload()
		{
			EngineLoop.Reset();
			// The cases cover a negative int, non-ASCII text, a full 64-bit id, a long and a
			// payload with no fields, so each field kind must survive the byte round trip.
			var sent = new (NetMessageType, IMessagePayload)[]
			{
				(NetMessageType.StartGame, new StartGameNetMessage(3, -4242)),
				(NetMessageType.String, new StringNetMessage("Legion ÄÖ")),
				(NetMessageType.NetPlayerCamera, new NetPlayerCameraNetMessage(76561198000000002UL, new Vector3(1.5f, -2, 300), new Quaternion(0.1f, 0.2f, 0.3f, 0.9f))),
				(NetMessageType.Ping, new PingNetMessage(1234567890123L)),
				(NetMessageType.Vector3, new Vector3NetMessage(-1, 0.25f, 7)),
				(NetMessageType.Empty, new EmptyNetMessage()),
			};
			// ParseType reads the kind from the bytes alone, while Parse rebuilds the whole
			// message; payloads are compared with Assert.Equal, that is, by value.
			foreach ((NetMessageType type, IMessagePayload payload) in sent)
			{
				byte[] bytes = new NetworkMessage(type, payload).Bytes;
				Assert.Equal(type, NetworkMessage.ParseType(bytes));
				NetworkMessage read = NetworkMessage.Parse(bytes);
				Assert.Equal(type, read.Type);
				Assert.Equal(payload, read.Data);
			}

			// ParseType needs only the leading bytes, so it accepts a buffer too short to hold any
			// payload.
			Assert.Equal(NetMessageType.Empty, NetworkMessage.ParseType(new byte[] { 4, 0, 0 }));
			// A kind the reader does not know is read as an empty message.
			Assert.IsType<EmptyNetMessage>(NetworkMessage.Parse(new byte[] { 99, 0, 0, 0, 1, 2 }).Data);
		}

		// A networked object of the scene: keeps what MP hands to the scene's networked objects.
		class MessageLog : NetworkingBehaviour
		{
			/// <summary>
			/// Messages are kept in the order they arrive, so the tests can check both their count
			/// and their order.
			/// </summary>
			public readonly List<NetworkMessage> received = new List<NetworkMessage>();

			/// <summary>
			/// Every message MP hands to networked objects in the scene is recorded here.
			/// </summary>
			public override void ReceiveMessage(ref NetworkMessage message) => received.Add(message);
		}

		const ulong Host = 76561198000000101UL, Client = 76561198000000102UL;

		/// <summary>
		/// Both sides pass this same list to InitSession, and the host is part of it.
		/// </summary>
		static readonly ulong[] Members = { Host, Client };

		// The lobby owner opens the session (MultiplayerPanel when the countdown ends).
		static void OpenSession()
		{
			// The local user has to be the host before InitSession is called with the host as
			// owner, so MP treats this process as the owner.
			SteamClient.SetLocalUserForTest(Host, "Host");
			Assert.True(MP.InitSession(Host, Members));
		}

		// A member joins on the start command, as the local user: the client through InitSession, the owner through
		// ConnectToHost (MultiplayerPanel); returns the member's connection.
		static P2PConnection Join(ulong user)
		{
			// Switching the local user makes the MP calls that follow act for this member. The
			// connection is read straight away, so a test can hold one per member even though a
			// single MP serves both.
			SteamClient.SetLocalUserForTest(user, user == Host ? "Host" : "Client");
			if (user == Host) MP.ConnectToHost();
			else Assert.True(MP.InitSession(Host, Members));
			return MP.CurrentConnection;
		}

		/// <summary>
		/// Tears down in order: the other member's connection, then MP's own connection and socket.
		/// It then clears ownSteamId and restores the default local user, so the next test starts
		/// signed out of the session.
		/// </summary>
		static void EndSession(P2PConnection other)
		{
			other.Close();
			MP.CloseConnection();
			MP.CloseSocket();
			MP.ownSteamId = default;
			SteamClient.SetLocalUserForTest(76561198000000001UL, "LocalPlayer");
		}

		[Fact]
		public void HostStartsTheGameOnceEveryMemberIsConnected()
		{
			EngineLoop.Reset();
			Program.Register();
			bool editorLoaded = false;
			// This overrides the registered editor scene with a flag, so the test can see the
			// scene load without the editor being built.
			SceneManager.RegisterScene("CustomBattleEditor", () => editorLoaded = true);
			OpenSession();
			P2PConnection client = Join(Client);
			try
			{
				MessageLog log = new GameObject("NetworkedObject").AddComponent<MessageLog>();
				// The client is in but the host is not; five updates prove that nothing starts
				// yet.
				for (int i = 0; i < 5; i++) MP.Update();
				// The host has not joined its own socket yet: nothing starts.
				Assert.Empty(log.received);

				P2PConnection host = Join(Host);
				// Once the host connects, each connection receives exactly one message. The log
				// gets two StartGame messages with equal data, one per member, because both are
				// delivered to this one scene.
				for (int i = 0; i < 5; i++) { MP.Update(); client.Receive(); }
				Assert.Equal(1, client.MessagesReceived);
				Assert.Equal(1, host.MessagesReceived);
				Assert.Equal(2, log.received.Count);
				Assert.All(log.received, m => Assert.Equal(NetMessageType.StartGame, m.Type));
				Assert.Equal(log.received[0].Data, log.received[1].Data);
				Assert.Equal(0, ((StartGameNetMessage)log.received[0].Data).GameMode);
				Assert.NotNull(UnityEngine.Object.FindObjectOfType<MultiplayerStatsPanel>());

				// The editor scene loads on the next frame (its CustomBattleEditor, which MP seeds then, is not built here).
				EngineLoop.RunFrame();
				Assert.True(editorLoaded);
				Assert.Equal("CustomBattleEditor", SceneManager.GetActiveScene().name);
			}
			finally
			{
				EndSession(client);
			}
		}

		[Fact]
		public void CameraMovesAreRelayedToTheOtherMembersOnly()
		{
			EngineLoop.Reset();
			Program.Register();
			OpenSession();
			P2PConnection host = Join(Host);
			P2PConnection client = Join(Client);
			try
			{
				// After three updates the client holds its single start message, and the camera
				// counts below build on it.
				for (int i = 0; i < 3; i++) { MP.Update(); host.Receive(); }
				Assert.Equal(1, client.MessagesReceived);

				// The client's camera (MP.ownSteamId is the signed-in user) sends where it is when it moves.
				MP.ownSteamId = Client;
				NetworkPlayerCamera own = new GameObject("MainCamera").AddComponent<NetworkPlayerCamera>();
				own.SetUserData(Client);
				EngineLoop.RunFrame();
				own.transform.position = new Vector3(40, 12, -8);
				EngineLoop.RunFrame();
				EngineLoop.RunFrame();
				// Two frames after the move, the client's connection has counted two sent
				// messages.
				Assert.Equal(2, client.MessagesSend);

				// The host's copy of the client's camera follows it.
				MP.ownSteamId = Host;
				NetworkPlayerCamera copy = new GameObject("NetworkPlayerCamera").AddComponent<NetworkPlayerCamera>();
				// The copy needs nameText, because it shows its user's name there.
				copy.nameText = new GameObject("Name").AddComponent<TextMeshPro>();
				copy.SetUserData(Client);
				for (int i = 0; i < 3; i++) { MP.Update(); host.Receive(); }
				Assert.Equal(1, client.MessagesReceived);
				// The host's count is 1 start message plus 2 camera messages, which makes 3. The
				// client's count stays at 1, so its own camera messages never came back to it.
				Assert.Equal(3, host.MessagesReceived);
				// The 120 frames give the copy time to settle within 0.1 of the position the
				// client sent.
				EngineLoop.Run(120);
				Assert.Equal("Client", copy.nameText.text);
				Assert.True(Vector3.Distance(new Vector3(40, 12, -8), copy.transform.position) < 0.1f);
			}
			finally
			{
				EndSession(host);
			}
		}

		// The workshop panels' icon queue (SteamWorkshopPanel): a preview image that cannot be read is skipped, and the
		// icons queued after it still arrive through Dispatch.
		[Fact]
		public void IconQueueSkipsAnUnreadablePreviewAndDeliversTheNextIcon()
		{
			string dir = TempFolder();
			string icon = Path.Combine(dir, "preview.png");
			File.WriteAllBytes(icon, new Texture2D(16, 9).EncodeToPNG());
			var queue = new SteamImageDownloadQueue();
			queue.Start();
			try
			{
				// Job 0 points at a file that does not exist, and job 1 at a real 16×9 PNG.
				queue.AddJob(new SteamImageDownloadQueue.DownloadJob(0, new Uri(Path.Combine(dir, "missing.png")).AbsoluteUri));
				queue.AddJob(new SteamImageDownloadQueue.DownloadJob(1, new Uri(icon).AbsoluteUri));
				SteamImageDownloadQueue.DownloadJobEx job = null;
				// The queue works on its own after Start, so the test polls Dispatch up to 500
				// times with 10 ms waits, about 5 s in all.
				for (int i = 0; i < 500 && job == null; i++) { Thread.Sleep(10); job = queue.Dispatch(); }

				Assert.NotNull(job);
				// The first job handed out is id 1, so the unreadable job 0 yielded nothing and
				// did not block the queue.
				Assert.Equal(1, job.id);
				Texture2D t = new Texture2D(2, 2);
				Assert.True(t.LoadImage(job.downloadedData));
				Assert.Equal(16, t.width);
			}
			finally
			{
				// Stopping in finally ends the queue's worker even when an assertion fails.
				queue.Stop();
			}
		}

		/// <summary>
		/// This is a prefab of two objects with id 12 at x 3 and 5. A loader that keeps their order
		/// gives 5 for the second object.
		/// </summary>
		static CustomPrefabData Wall() => new CustomPrefabData(new SerializableVector3(1, 0, 2), new[]
		{
			new CustomBattleData.CustomBattleObject { id = 12, isObject = true, pos = new SerializableVector3(3, 0, 4) },
			new CustomBattleData.CustomBattleObject { id = 12, isObject = true, pos = new SerializableVector3(5, 0, 4) },
		}) { name = "Stone wall" };

		// The prefab and battle workshops as SteamWorkshopPanel opens them, Steam signed in by the game's SteamManager.
		static TSteamWorkshopV2<CustomPrefabData> PrefabWorkshop(out TSteamWorkshopV2<CustomBattleData> battles)
		{
			// Redirecting persistentDataPath and the Steam data folder into a new folder means
			// each test starts with an empty workshop. SteamManager.Init then signs in.
			EngineLoop.Reset();
			string dir = TempFolder();
			Application.persistentDataPath = dir;
			SteamClient.DataFolder = Path.Combine(dir, "steam");
			new GameObject("SteamManager").AddComponent<SteamManager>().Init();
			// Prefab is in the prefab workshop's second array and in the battle workshop's third.
			// A later battle query that finds none of the published prefabs shows this keeps the
			// kinds apart.
			battles = new TSteamWorkshopV2<CustomBattleData>("/SteamWorkshop/", new string[0], new[] { "Customunit", "Campaign", "Prefab" });
			return new TSteamWorkshopV2<CustomPrefabData>("/Prefab_Workshop/", new[] { "Prefab" }, new[] { "Customunit", "Campaign" });
		}

		static async Task<Item[]> Find(TSteamWorkshopV2<CustomPrefabData> workshop, string text, SteamWorkshopUserQueryType type = SteamWorkshopUserQueryType.Published, bool ownItems = false)
		{
			// Page 1 is requested, newest first. Reading Value throws if the request yields no
			// page.
			ResultPage? page = await workshop.RequestItems(1, SteamWorkshopOrder.RankedByPublicationDate, text, type, ownItems);
			return page.Value.Entries.ToArray();
		}

		[Fact]
		public async Task PublishedPrefabIsFoundSubscribedAndLoadedIntoThePrefabDatabase()
		{
			TSteamWorkshopV2<CustomPrefabData> prefabs = PrefabWorkshop(out _);
			TWorkshopItemData itemData = new TWorkshopItemData("Stone wall", "Two blocks of stone", TWorkshopItemData.WorkshopVisibility.Public, null);
			itemData.icon = new Texture2D(16, 9);
			PublishResult published = await prefabs.CreateItem(itemData, Wall());
			Assert.Equal(Result.OK, published.Result);

			// The text finds the item even though "blocks" appears only in its description.
			Item item = Assert.Single(await Find(prefabs, "stone blocks"));
			Assert.Equal(published.FileId.Value, item.Id.Value);
			Assert.Equal("Stone wall", item.Title);
			Assert.NotEqual("", item.PreviewImageUrl);
			// Before subscribing, the subscribed query for own items is empty. After SubscribeItem
			// it lists the item even with empty search text.
			Assert.Empty(await Find(prefabs, "stone", SteamWorkshopUserQueryType.Subscribed, true));
			Assert.True(await prefabs.SubscribeItem(item));
			Assert.Single(await Find(prefabs, "", SteamWorkshopUserQueryType.Subscribed, true));

			// What the game's start does before its workshop loaders run: the subscribed ids, the prefab database, and
			// the icon SteamWorkshopPanel caches when subscribing.
			CustomUnitWorkshopLoader.subscribedIds = prefabs.GetSubscribedItemIds();
			GameManager.customPrefabDatabase = new CustomPrefabDatabase { objects = new CustomPrefabDatabase.CP_Object[0] };
			new SteamWorkshopIconCache().StoreIcon(item.Id, new Texture2D(228, 128));
			GameObject loaderObject = new GameObject("CustomPrefabWorkshopLoader");
			CustomPrefabWorkshopLoader loader = loaderObject.AddComponent<CustomPrefabWorkshopLoader>();
			loader.leftPrefabAmount = new GameObject("Amount").AddComponent<Text>();
			CustomPrefabWorkshopLoader.requiredPrefabReload = true;
			loader.Init();
			// Loading finishes over frames, so the test runs up to 500 frames with 5 ms sleeps in
			// between.
			for (int i = 0; i < 500 && !loader.LoadedAll; i++) { Thread.Sleep(5); EngineLoop.RunFrame(); }

			Assert.True(loader.LoadedAll);
			CustomPrefabDatabase.CP_Object loaded = Assert.Single(GameManager.customPrefabDatabase.objects);
			Assert.True(loaded.isWorkshopItem);
			Assert.Equal(item.Id.Value, loaded.workshopId);
			Assert.Equal("Stone wall", loaded.name);
			Assert.Equal(2, loaded.data.objects.Length);
			// An x of 5 on the second object shows that the loaded data kept Wall's object order.
			Assert.Equal(5, loaded.data.objects[1].pos.x);
			Assert.NotNull(loaded.rectIcon);
		}

		[Fact]
		public async Task WorkshopKeepsKindsApartHidesPrivateItemsAndLetsOnlyTheOwnerUpdate()
		{
			TSteamWorkshopV2<CustomPrefabData> prefabs = PrefabWorkshop(out TSteamWorkshopV2<CustomBattleData> battles);
			TWorkshopItemData wall = new TWorkshopItemData("Stone wall", "Two blocks", TWorkshopItemData.WorkshopVisibility.Public);
			wall.id = (await prefabs.CreateItem(wall, Wall())).FileId;
			TWorkshopItemData tower = new TWorkshopItemData("Stone tower", "Not yet", TWorkshopItemData.WorkshopVisibility.Private);
			Assert.Equal(Result.OK, (await prefabs.CreateItem(tower, Wall())).Result);
			// The owner's search finds both items, the private tower as well as the public wall.
			Assert.Equal(2, (await Find(prefabs, "stone")).Length);
			// the unit workshop's update panel opens with the item's own visibility
			Item own = (await Find(prefabs, "stone")).Single(i => i.Title == "Stone tower");
			// The panel's item data takes its visibility from the workshop item, which here is
			// Private.
			Assert.Equal(TWorkshopItemData.WorkshopVisibility.Private, new CustomUnitCreatorWorkshopPanel.SteamWorkshopUnitItemData(own).visibility);
			Assert.Empty((await battles.RequestItems(1, SteamWorkshopOrder.RankedByVote, "")).Value.Entries);

			// From here on, another user acts: only the public wall is visible to them, and they
			// own no published items.
			SteamClient.SetLocalUserForTest(76561198000000003UL, "Other");
			try
			{
				Assert.Equal("Stone wall", Assert.Single(await Find(prefabs, "stone")).Title);
				Assert.Empty(await Find(prefabs, "", SteamWorkshopUserQueryType.Published, true));
				wall.title = "Broken wall";
				// Updating an item someone else owns is refused with AccessDenied, and an item
				// with no id fails outright.
				Assert.Equal(Result.AccessDenied, (await prefabs.UpdateItem(wall, Wall(), false)).Result);
				Assert.Equal(Result.Fail, (await prefabs.UpdateItem(new TWorkshopItemData("New", "No id", TWorkshopItemData.WorkshopVisibility.Public), Wall())).Result);
			}
			finally
			{
				// Restoring the default user in finally keeps later tests from running as "Other".
				SteamClient.SetLocalUserForTest(76561198000000001UL, "LocalPlayer");
			}
			Assert.Equal(Result.OK, (await prefabs.UpdateItem(wall, Wall(), false)).Result);
			// Lowercase "broken" matches the new title "Broken wall", so the owner's update took
			// effect and the search ignores case.
			Assert.Single(await Find(prefabs, "broken", SteamWorkshopUserQueryType.Published, true));
		}

		[Fact]
		public async Task OwnPublishedUnitsAreListedWithTheirIdsAndAnUpdateReplacesTheUnit()
		{
			// This is called only for the fresh data folder and the Steam sign-in; the workshops
			// it builds are discarded.
			PrefabWorkshop(out _);
			var units = new TSteamWorkshopV2<CustomUnitCreator.CustomUnitData>("/CustomUnit_SteamWorkshop/", new[] { "Customunit" }, new[] { "Prefab", "Campaign" });
			var published = new List<ulong>();
			foreach (string name in new[] { "Axeman", "Archer" })
			{
				var item = new TWorkshopItemData(name, "A unit", TWorkshopItemData.WorkshopVisibility.Public, new Texture2D(8, 8));
				published.Add((await units.CreateItem(item, new CustomUnitCreator.CustomUnitData { name = name })).FileId);
			}

			TWorkshopItemData[] own = units.GetOwnItems();
			// Both ids are compared after sorting, so the order GetOwnItems returns is not relied
			// on.
			Assert.Equal(published.OrderBy(id => id), own.Select(o => o.id).OrderBy(id => id));
			TWorkshopItemData axeman = own.Single(o => o.title == "Axeman");
			Assert.True(File.Exists(axeman.iconPath));
			axeman.description = "Now with a shield";
			Assert.Equal(Result.OK, (await units.UpdateItem(axeman, new CustomUnitCreator.CustomUnitData { name = "Axeman", description = "Shield" }, false)).Result);
			Assert.Equal("Now with a shield", (await Item.GetAsync(axeman.id)).Value.Description);
			// After the update there are still two own items, so UpdateItem replaced the unit
			// rather than adding a third.
			Assert.Equal(2, units.GetOwnItems().Length);
		}
	}
}
