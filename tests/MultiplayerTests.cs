using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Two players, each a run of the host on a data folder of its own, one after the other, against the server
// stand-in started for the test on a loopback port (the game reads HEXWAR_SERVER_URL once).
public class MultiplayerTests
{
	/// <summary>
	/// Static field initializers run before the static constructor body, so the port is already
	/// chosen when the environment variable is built from it.
	/// </summary>
	static readonly int port = FreePort();

	static MultiplayerTests()
	{
		Environment.SetEnvironmentVariable("HEXWAR_SERVER_URL", "http://127.0.0.1:" + port + "/");
	}

	static int FreePort()
	{
		// Binding to port 0 makes the OS assign a free loopback port. Its number is read and the
		// listener released, so the server process can bind it.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int p = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return p;
	}

	// The server stand-in, built beside the tests, as README starts it; stopped at the end of the test.
	sealed class Server : IDisposable
	{
		readonly Process process;

		public Server()
		{
			// Going three levels up from the test output directory reaches the tests project
			// folder. The server DLL is looked for under stubs/HexWarServer at the same relative
			// output path, so it comes from the matching build.
			string tests = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", ".."));
			string dll = Path.Combine(tests, "..", "stubs", "HexWarServer", Path.GetRelativePath(tests, AppContext.BaseDirectory), "HexWarServer.dll");
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
			start.ArgumentList.Add(dll);
			start.ArgumentList.Add(port.ToString());
			process = Process.Start(start);
			// Blocks on the server's first output line until it reports it is listening, so no run
			// contacts the port before the server is ready.
			Assert.StartsWith("HexWarServer listening", process.StandardOutput.ReadLine());
		}

		public void Dispose()
		{
			// Waiting for exit after Kill ensures the process has ended before the next test
			// starts a server of its own.
			process.Kill();
			process.WaitForExit();
		}
	}

	static string Folder() { return Directory.CreateTempSubdirectory("hexwar").FullName; }

	static GameRun Player(string folder) { return new GameRun(1, folder, GameRun.TutorialsSeen()); }

	static void CreateAccount(GameRun run, string user, string password, string displayName)
	{
		// Expects the run to be on the main menu. The display name is quoted because it holds a
		// space, and the email is built from the username. On success the game list panel shows
		// the new user as logged in.
		run.Run("MainMenu Multiplayer", "HWLoginPanel Hide", "HWCreateAccountPanel Show",
			"set HWCreateAccountPanel/UsernameInput " + user, "set HWCreateAccountPanel/PasswordInput " + password,
			"set HWCreateAccountPanel/DisplayNameInput \"" + displayName + "\"", "set HWCreateAccountPanel/EmailInput " + user + "@example.org",
			"set HWCreateAccountPanel/MailinglistToggle true", "HWCreateAccountPanel CreateAccount");
	}

	static void Login(GameRun run, string user, string password)
	{
		// Expects the run to be on the main menu. The remember-me toggle is left as the panel
		// shows it.
		run.Run("MainMenu Multiplayer", "set HWLoginPanel/UsernameInput " + user, "set HWLoginPanel/PasswordInput " + password, "HWLoginPanel Login");
	}

	static void CreateGame(GameRun run, string scenario, string side)
	{
		// Expects the game list panel to be showing. Scenario and side are toggle names under
		// HWCreateGamePanel. The final Hide dismisses the modal panel that reports the created
		// game.
		run.Run("HWGameListPanel Hide", "HWCreateGamePanel Show", "set HWCreateGamePanel/" + scenario + " true",
			"set HWCreateGamePanel/" + side + " true", "HWCreateGamePanel CreateGame", "HWModalErrorPanel Hide");
	}

	/// <summary>
	/// Reads the panel's CanvasGroup flag, to check that a panel still accepts input after an
	/// error.
	/// </summary>
	static bool Interactable(string panel) { return GameRun.Find<CanvasGroup>(panel).interactable; }

	// Alice creates a game of Quebec as the British, Bob joins it; returns whether Bob has the first turn.
	static bool StartGame(string alice, string bob)
	{
		// Alice's run finishes and is disposed before Bob's starts, so the game reaches Bob only
		// through the server.
		using (GameRun run = Player(alice))
		{
			CreateAccount(run, "alice", "pw1", "Alice A");
			CreateGame(run, "ScenarioQuebec", "SideBritish");
		}
		using (GameRun run = Player(bob))
		{
			CreateAccount(run, "bob", "pw2", "Bob B");
			// Bob joins the only open game row. The PlayButton is interactable exactly when the
			// server gave Bob the first turn, as the join test below also checks.
			run.Run("HWGameListPanel Hide", "HWJoinGamePanel Show", "JoinGameRow(Clone) JoinGame", "HWModalErrorPanel Hide");
			return GameRun.Find<Button>("PlayButton").interactable;
		}
	}

	[Fact]
	public void TheLoginPanelRemembersTheUserOnlyWhenAsked()
	{
		string folder = Folder();
		using (Server server = new Server())
		{
			using (GameRun run = Player(folder))
			{
				// Four runs share one folder, so the login panel's prefill can only come from
				// prefs saved by the previous run's ExitGame.
				run.Run("MainMenu Multiplayer");
				Assert.Contains("HWLoginPanel: active, visible", run.Show("HWLoginPanel"));
				CreateAccount(run, "alice", "pw1", "Alice A");
				run.Run("MainMenu ExitGame");
			}
			using (GameRun run = Player(folder))
			{
				run.Run("MainMenu Multiplayer");
				// Creating an account does not make the login panel remember the user.
				Assert.Contains("UsernameInput: input \"\"", run.Show("HWLoginPanel"));
				run.Run("set HWLoginPanel/UsernameInput alice", "set HWLoginPanel/PasswordInput pw1", "set HWLoginPanel/RememberMeToggle true",
					"HWLoginPanel Login", "MainMenu ExitGame");
			}
			using (GameRun run = Player(folder))
			{
				run.Run("MainMenu Multiplayer");
				string login = run.Show("HWLoginPanel");
				Assert.Contains("UsernameInput: input \"alice\"", login);
				Assert.Contains("PasswordInput: input \"\"", login);
				// With remember-me on, only the username is kept: the password field stays empty
				// and the saved prefs do not contain it.
				Assert.DoesNotContain("pw1", File.ReadAllText(Path.Combine(folder, "PlayerPrefs.txt")));
				// Logging in with remember-me off clears the stored username again, as the fourth
				// run shows.
				run.Run("set HWLoginPanel/PasswordInput pw1", "set HWLoginPanel/RememberMeToggle false", "HWLoginPanel Login");
				Assert.Contains("Logged in as: alice", run.Show("HWGameListPanel"));
				run.Run("MainMenu ExitGame");
			}
			using (GameRun run = Player(folder))
			{
				run.Run("MainMenu Multiplayer");
				string login = run.Show("HWLoginPanel");
				Assert.Contains("UsernameInput: input \"\"", login);
				Assert.Contains("PasswordInput: input \"\"", login);
			}
		}
	}

	[Fact]
	public void AccountsLogInAndTheServersRefusalsShowInTheModalPanel()
	{
		using (Server server = new Server())
		using (GameRun run = Player(Folder()))
		{
			CreateAccount(run, "alice", "pw1", "Alice A");
			Assert.Contains("HWCreateAccountPanel: active, hidden", run.Show("HWCreateAccountPanel"));
			Assert.Contains("LoggedInAsText: \"Logged in as: alice\"", run.Show("HWGameListPanel"));
			Assert.Contains("HWModalErrorPanel: active, hidden", run.Show("HWModalErrorPanel"));

			// A wrong password shows the modal Error panel and keeps the game list hidden.
			run.Run("HWGameListPanel Hide", "HWLoginPanel Show", "set HWLoginPanel/UsernameInput alice", "set HWLoginPanel/PasswordInput wrong", "HWLoginPanel Login");
			string error = run.Show("HWModalErrorPanel");
			Assert.Contains("HWModalErrorPanel: active, visible", error);
			Assert.Contains("Title: \"Error\"", error);
			Assert.Contains("Info: \"Incorrect username or password.\"", error);
			Assert.Contains("HWGameListPanel: active, hidden", run.Show("HWGameListPanel"));

			// An unknown username gets the same message as a wrong password.
			run.Run("HWModalErrorPanel Hide", "set HWLoginPanel/UsernameInput nobody", "HWLoginPanel Login");
			Assert.Contains("Info: \"Incorrect username or password.\"", run.Show("HWModalErrorPanel"));

			run.Run("HWModalErrorPanel Hide", "set HWLoginPanel/UsernameInput alice", "set HWLoginPanel/PasswordInput pw1", "HWLoginPanel Login");
			Assert.Contains("HWModalErrorPanel: active, hidden", run.Show("HWModalErrorPanel"));
			Assert.Contains("LoggedInAsText: \"Logged in as: alice\"", run.Show("HWGameListPanel"));

			// Forgotten password: the server's message, then the login panel again
			run.Run("HWGameListPanel Hide", "HWForgotPasswordPanel Show", "set HWForgotPasswordPanel/UsernameInput nobody", "HWForgotPasswordPanel ForgotPassword");
			Assert.Contains("Info: \"No account with that username.\"", run.Show("HWModalErrorPanel"));
			Assert.Contains("HWForgotPasswordPanel: active, visible", run.Show("HWForgotPasswordPanel"));
			run.Run("HWModalErrorPanel Hide", "set HWForgotPasswordPanel/UsernameInput alice", "HWForgotPasswordPanel ForgotPassword");
			error = run.Show("HWModalErrorPanel");
			// A successful request reuses the modal panel with the title "Information". It hides
			// the forgot-password panel and shows the login panel again.
			Assert.Contains("Title: \"Information\"", error);
			Assert.Contains("Info: \"A password reminder has been sent to the email address of alice.\"", error);
			Assert.Contains("HWForgotPasswordPanel: active, hidden", run.Show("HWForgotPasswordPanel"));
			Assert.Contains("HWLoginPanel: active, visible", run.Show("HWLoginPanel"));
		}
	}

	[Fact]
	public void ACreatedGameWaitsForAnOpponentUntilCancelled()
	{
		using (Server server = new Server())
		using (GameRun run = Player(Folder()))
		{
			CreateAccount(run, "alice", "pw1", "Alice A");
			// Scenario1775Short and SideBritish are toggles. The modal panel is left open so its
			// success message can be read.
			run.Run("HWGameListPanel Hide", "HWCreateGamePanel Show", "set HWCreateGamePanel/Scenario1775Short true",
				"set HWCreateGamePanel/SideBritish true", "HWCreateGamePanel CreateGame");
			Assert.Contains("Info: \"Game Created Successfully!\"", run.Show("HWModalErrorPanel"));
			Assert.Contains("HWCreateGamePanel: active, hidden", run.Show("HWCreateGamePanel"));
			string list = run.Show("HWGameListPanel");
			Assert.Contains("HWGameListPanel: active, visible", list);
			// While no one has joined, the row shows "-" as opponent, a Waiting status and a
			// Cancel button instead of a PlayButton.
			Assert.Contains("ActiveGameRow(Clone)/Scenario: \"1775 (Short)\"", list);
			Assert.Contains("ActiveGameRow(Clone)/Opponent: \"-\"", list);
			Assert.Contains("ActiveGameRow(Clone)/Status: \"Waiting\"", list);
			Assert.Contains("ActiveGameRow(Clone)/ButtonContainer/CancelButton: \"Cancel\"", list);
			Assert.DoesNotContain("PlayButton", list);

			// Cancelling removes the row from the list and reports it in the modal panel.
			run.Run("HWModalErrorPanel Hide", "ButtonContainer/CancelButton Click");
			Assert.Contains("Info: \"Game Cancelled\"", run.Show("HWModalErrorPanel"));
			Assert.DoesNotContain("ActiveGameRow", run.Show("HWGameListPanel"));
		}
	}

	[Fact]
	public void TheSecondPlayerJoinsAnOpenGameAndBothListsShowWhoseTurnItIs()
	{
		string alice = Folder(), bob = Folder();
		using (Server server = new Server())
		{
			using (GameRun run = Player(alice))
			{
				CreateAccount(run, "alice", "pw1", "Alice A");
				CreateGame(run, "ScenarioQuebec", "SideBritish");
			}
			bool bobsTurn;
			using (GameRun run = Player(bob))
			{
				CreateAccount(run, "bob", "pw2", "Bob B");
				run.Run("HWGameListPanel Hide", "HWJoinGamePanel Show");
				string open = run.Show("HWJoinGamePanel");
				Assert.Contains("JoinGameRow(Clone)/Scenario: \"Siege of Quebec\"", open);
				Assert.Contains("JoinGameRow(Clone)/Opponent: \"Alice A\"", open);

				run.Run("JoinGameRow(Clone) JoinGame");
				Assert.Contains("Info: \"Game Joined Successfully!\"", run.Show("HWModalErrorPanel"));
				Assert.Contains("HWJoinGamePanel: active, hidden", run.Show("HWJoinGamePanel"));
				string list = run.Show("HWGameListPanel");
				Assert.Contains("HWGameListPanel: active, visible", list);
				Assert.Contains("ActiveGameRow(Clone)/Opponent: \"Alice A\"", list);
				Assert.Contains("ActiveGameRow(Clone)/Round: \"0\"", list);
				// Which player moves first is left to the server, so the test reads it from Bob's
				// list. It then checks that Bob's status, his PlayButton and Alice's list all
				// agree with it.
				bobsTurn = list.Contains("Status: \"Your Turn #1\"");
				Assert.Contains(bobsTurn ? "Your Turn" : "Their Turn", list);
				Assert.Equal(bobsTurn, GameRun.Find<Button>("PlayButton").interactable);

				run.Run("HWModalErrorPanel Hide", "HWGameListPanel Hide", "HWJoinGamePanel Show");
				// Once joined, the game is no longer offered in the join list.
				Assert.DoesNotContain("JoinGameRow", run.Show("HWJoinGamePanel"));
			}
			using (GameRun run = Player(alice))
			{
				Login(run, "alice", "pw1");
				string list = run.Show("HWGameListPanel");
				Assert.Contains("ActiveGameRow(Clone)/Opponent: \"Bob B\"", list);
				Assert.Contains("ActiveGameRow(Clone)/Round: \"0\"", list);
				Assert.Contains("Status: \"" + (bobsTurn ? "Their Turn" : "Your Turn") + " #1\"", list);
				Assert.Equal(!bobsTurn, GameRun.Find<Button>("PlayButton").interactable);
			}
		}
	}

	[Fact]
	public void AnUnreachableOrRefusingServerShowsAnErrorAndLeavesThePanelUsable()
	{
		// No server is running yet, so nothing listens on the chosen port and the login request
		// fails to connect. The message is this fixed prefix followed by the error text.
		using (GameRun run = Player(Folder()))
		{
			run.Run("MainMenu Multiplayer", "set HWLoginPanel/UsernameInput alice", "set HWLoginPanel/PasswordInput pw1", "HWLoginPanel Login");
			string error = run.Show("HWModalErrorPanel");
			Assert.Contains("HWModalErrorPanel: active, visible", error);
			Assert.Contains("Info: \"Could not reach the server: ", error);
			Assert.True(Interactable("HWLoginPanel"));

			// A server that answers with an error page and no JSON
			using (HttpListener page = new HttpListener())
			{
				// Listens on the same URL the game uses. Only the first request is answered, with
				// a 502 status and an HTML body, to test a reply that cannot be parsed.
				page.Prefixes.Add(NetworkController.serverUrl);
				page.Start();
				page.GetContextAsync().ContinueWith(c => { c.Result.Response.StatusCode = 502; c.Result.Response.Close(System.Text.Encoding.UTF8.GetBytes("<html>Bad Gateway</html>"), false); });
				run.Run("HWModalErrorPanel Hide", "HWLoginPanel Login");
				Assert.Contains("Info: \"The server's reply could not be read\"", run.Show("HWModalErrorPanel"));
				Assert.True(Interactable("HWLoginPanel"));
			}

			using (Server server = new Server())
			{
				// With the listener disposed, a real server takes the same port. Creating an
				// account with empty fields is refused and the panel stays usable.
				run.Run("HWModalErrorPanel Hide", "HWLoginPanel Hide", "HWCreateAccountPanel Show", "HWCreateAccountPanel CreateAccount");
				Assert.Contains("Info: \"Please enter a username and a password.\"", run.Show("HWModalErrorPanel"));
				Assert.True(Interactable("HWCreateAccountPanel"));

				// A username and password alone are enough to create an account; display name,
				// email and mailing list are left unset.
				run.Run("HWModalErrorPanel Hide", "set HWCreateAccountPanel/UsernameInput alice", "set HWCreateAccountPanel/PasswordInput pw1", "HWCreateAccountPanel CreateAccount");
				Assert.Contains("LoggedInAsText: \"Logged in as: alice\"", run.Show("HWGameListPanel"));
			}
		}
	}

	// A player's part of the game: the data folder, the account and an area that holds its side's units.
	sealed class Side
	{
		public string folder, user, password, area;
		public Side(string folder, string user, string password, string area) { this.folder = folder; this.user = user; this.password = password; this.area = area; }
	}

	/// <summary>
	/// Counts units of one type in the map area found under "Map/" plus the area name.
	/// </summary>
	static int Units(string area, Defines.UnitType type) { return GameRun.Find<MapArea>("Map/" + area).GetUnitTypeCount(type); }

	[Fact]
	public void ThePlayerWhoseTurnItIsPlaysItsSideAndTheOtherGoesOnFromTheStateSent()
	{
		Side alice = new Side(Folder(), "alice", "pw1", "Quebec"), bob = new Side(Folder(), "bob", "pw2", "Ticonderoga");
		using (Server server = new Server())
		{
			bool bobFirst = StartGame(alice.folder, bob.folder);
			Side first = bobFirst ? bob : alice, second = bobFirst ? alice : bob;
			// Alice always creates the game as the British, so Bob, who joined, plays the American
			// side. The first side's unit type follows the same choice.
			Defines.Side firstSide = bobFirst ? Defines.Side.American : Defines.Side.British;
			Defines.UnitType firstUnits = bobFirst ? Defines.UnitType.ContinentalArmy : Defines.UnitType.BritishRegulars;
			int before;
			using (GameRun run = Player(first.folder))
			{
				Login(run, first.user, first.password);
				run.Run("PlayButton Click");
				GameState gs = GameState.currentGameState;
				Assert.True(gs.isMultiplayer);
				Assert.Equal("Quebec", gs.scenarioXMLName);
				Assert.Contains("ScenarioInfoPanel: active, visible", run.Show("ScenarioInfoPanel"));
				// Counted before the first player places anything, so the second run can check
				// that exactly one more unit arrived through the server.
				before = Units(first.area, firstUnits);

				// The side's two factions place their additional units; then the other side's turn is sent.
				run.Run("ScenarioInfoPanel OnClose");
				// The current player's side stays the same after the first EndPhase, since both
				// factions of that side place units in turn. The second EndPhase sends the turn
				// and returns the run to the main menu.
				Assert.Equal(firstSide, gs.GetCurrentPlayer().side);
				run.Run("click " + first.area, "EndPhaseButton EndPhase");
				Assert.Equal(firstSide, gs.GetCurrentPlayer().side);
				run.Run("click " + first.area, "EndPhaseButton EndPhase");
				Assert.Contains("MainMenu: active, visible", run.Show("MainMenu"));
				Login(run, first.user, first.password);
				Assert.Contains("Their Turn #1", run.Show("HWGameListPanel"));
			}
			using (GameRun run = Player(second.folder))
			{
				Login(run, second.user, second.password);
				Assert.Contains("Your Turn #1", run.Show("HWGameListPanel"));
				run.Run("PlayButton Click");
				GameState gs = GameState.currentGameState;
				// Continuing a game received from the server does not show the scenario info
				// panel. The round is still 0, and the turn is now the other side's.
				Assert.Contains("ScenarioInfoPanel: active, hidden", run.Show("ScenarioInfoPanel"));
				Assert.Equal(0, gs.round);
				Assert.NotEqual(firstSide, gs.GetCurrentPlayer().side);
				// In this run the players of the side that already moved are the ones marked as
				// AI, and only those.
				Assert.All(gs.players, p => Assert.Equal(p.side == firstSide, p.isAI));
				Assert.Equal(before + 1, Units(first.area, firstUnits));

				Defines.Faction faction = gs.GetCurrentPlayer().faction;
				run.Run("click " + second.area);
				// One click in the second player's area uses up every additional unit to place;
				// the help text confirms it.
				Assert.Equal(0, ((AdditionalUnitsPhase)gs.phaseLookup[Defines.Phase.AdditionalUnits]).unitsToPlace);
				Assert.Contains("HelpText: \"All additional units placed\"", run.Show("GameController"));
				run.Run("EndPhaseButton EndPhase");
				// Ending the phase hands the turn to a different faction.
				Assert.NotEqual(faction, gs.GetCurrentPlayer().faction);
			}
		}
	}

	[Fact]
	public void TheLastTurnIsSentAsCompletingAndBothPlayersSeeTheResult()
	{
		Side alice = new Side(Folder(), "alice", "pw1", "Quebec"), bob = new Side(Folder(), "bob", "pw2", "Ticonderoga");
		using (Server server = new Server())
		{
			bool bobFirst = StartGame(alice.folder, bob.folder);
			Side first = bobFirst ? bob : alice, second = bobFirst ? alice : bob;
			using (GameRun run = Player(first.folder))
			{
				Login(run, first.user, first.password);
				run.Run("PlayButton Click", "ScenarioInfoPanel OnClose", "click " + first.area, "EndPhaseButton EndPhase", "click " + first.area, "EndPhaseButton EndPhase");
			}
			using (GameRun run = Player(second.folder))
			{
				Login(run, second.user, second.password);
				run.Run("PlayButton Click", "click " + second.area, "EndPhaseButton EndPhase", "click " + second.area);

				// The round that now ends is the scenario's last.
				GameState gs = GameState.currentGameState;
				// Setting the round to the scenario's last turn makes the EndPhase click below end
				// the game. The ending is then sent as the game's completion instead of as a
				// normal turn.
				gs.round = gs.scenario.gameMaxTurn;
				Assert.DoesNotContain("error:", run.Run("EndPhaseButton Click"));
				Assert.True(gs.mpGameEnded);
				Assert.Contains("GameOverPanel: active, visible", run.Show("GameOverPanel"));
				// After the game ends, the game-over panel stays in the game scene and the
				// multiplayer sending panel is closed. No MainMenu object exists at this point.
				Assert.Contains("ResultText: \"British Victory!\"", run.Show("GameOverPanel"));
				Assert.False(gs.gc.multiplayerSendingPanel.activeSelf);
				Assert.Null(GameObject.Find("MainMenu"));
			}
			using (GameRun run = Player(first.folder))
			{
				Login(run, first.user, first.password);
				// The finished game still appears as the first player's turn. Playing it loads the
				// ended state and shows the same result instead of a new turn.
				Assert.Contains("Your Turn #1", run.Show("HWGameListPanel"));
				run.Run("PlayButton Click");
				Assert.True(GameState.currentGameState.mpGameEnded);
				Assert.Contains("GameOverPanel: active, visible", run.Show("GameOverPanel"));
				Assert.Contains("ResultText: \"British Victory!\"", run.Show("GameOverPanel"));
				Assert.False(GameState.currentGameState.gc.multiplayerSendingPanel.activeSelf);
			}
			using (GameRun run = Player(second.folder))
			{
				Login(run, second.user, second.password);
				Assert.Contains("Their Turn #1", run.Show("HWGameListPanel"));
				Assert.False(GameRun.Find<Button>("PlayButton").interactable);
				// For the player who ended the game, the PlayButton is disabled, and clicking it
				// loads no game state.
				run.Run("PlayButton Click");
				Assert.Null(GameState.currentGameState);
			}
		}
	}
}
