// A stand-in of the HexWar multiplayer server: accounts, keys, games and turns kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

public class Account
{
    public int Id;
    public string Username;
    public string Password;
    public string DisplayName;
    public string Email;
    public bool MailingList;
    public string Key;
}

public enum GameState { Waiting = 0, Active = 1, Complete = 2, Cancelled = 3 }

public class Game
{
    public int Id;
    public int Scenario;
    public int CreatorSide;
    public int JoinerSide;
    public int CreatorId;
    public int JoinerId;
    public GameState State;
    public int Round;
    public int CurrentPlayerId;
    public string TurnData = "";
}

public static class Program
{
    static readonly List<Account> accounts = new List<Account>();
    static readonly List<Game> games = new List<Game>();

    public static int Main(string[] args)
    {
        int port;
        if (args.Length < 1 || !int.TryParse(args[0], out port))
        {
            Console.Error.WriteLine("usage: HexWarServer <port>");
            return 1;
        }

        string prefix = "http://127.0.0.1:" + port + "/";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("HexWarServer listening on " + prefix);

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            JsonObject reply;
            int status = 200;
            try
            {
                Dictionary<string, string> form = ReadForm(context.Request);
                string path = context.Request.Url.AbsolutePath.Trim('/');
                reply = Handle(path, form);
                if (reply == null)
                {
                    status = 404;
                    reply = Fail("Unknown request: " + path);
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = Fail("Server error: " + e.Message);
            }

            byte[] body = Encoding.UTF8.GetBytes(reply.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    static JsonObject Handle(string path, Dictionary<string, string> form)
    {
        switch (path)
        {
            case "login": return Login(form);
            case "login/register": return Register(form);
            case "login/forgotten": return Forgotten(form);
        }

        if (!path.StartsWith("games/"))
            return null;

        Account player = Authenticate(form);
        if (player == null)
            return Fail("Not logged in, or the session has expired. Please log in again.");

        switch (path)
        {
            case "games/create": return Create(player, form);
            case "games/open": return Open(player);
            case "games/join": return Join(player, form);
            case "games/current": return Current(player);
            case "games/info": return Info(player, form);
            case "games/update": return Update(player, form);
            case "games/cancel": return Cancel(player, form);
        }
        return null;
    }

    // login: username, password -> id, key, displayname
    static JsonObject Login(Dictionary<string, string> form)
    {
        string username = Field(form, "username");
        Account account = accounts.Find(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
        if (account == null || account.Password != Field(form, "password"))
            return Fail("Incorrect username or password.");

        account.Key = NewKey();
        return LoggedIn(account);
    }

    // login/register: username, password, displayname, email, joinlist -> id, key, displayname
    static JsonObject Register(Dictionary<string, string> form)
    {
        string username = Field(form, "username").Trim();
        string password = Field(form, "password");
        string displayName = Field(form, "displayname").Trim();
        if (username.Length == 0 || password.Length == 0)
            return Fail("Please enter a username and a password.");
        if (accounts.Exists(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase)))
            return Fail("That username is already taken.");

        Account account = new Account();
        account.Id = accounts.Count + 1;
        account.Username = username;
        account.Password = password;
        account.DisplayName = displayName.Length > 0 ? displayName : username;
        account.Email = Field(form, "email");
        account.MailingList = Field(form, "joinlist") == "1";
        account.Key = NewKey();
        accounts.Add(account);
        return LoggedIn(account);
    }

    // login/forgotten: username -> msg
    static JsonObject Forgotten(Dictionary<string, string> form)
    {
        string username = Field(form, "username");
        Account account = accounts.Find(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
        if (account == null)
            return Fail("No account with that username.");

        JsonObject reply = Ok();
        reply["msg"] = "A password reminder has been sent to the email address of " + account.Username + ".";
        return reply;
    }

    // games/create: gametypeid, side -> gameid
    static JsonObject Create(Account player, Dictionary<string, string> form)
    {
        Game game = new Game();
        game.Id = games.Count + 1;
        game.Scenario = IntField(form, "gametypeid");
        game.CreatorSide = IntField(form, "side");
        game.JoinerSide = game.CreatorSide == 1 ? 0 : 1;
        game.CreatorId = player.Id;
        game.State = GameState.Waiting;
        games.Add(game);

        JsonObject reply = Ok();
        reply["gameid"] = game.Id;
        return reply;
    }

    // games/open -> gamelist of waiting games created by others: ID, GameTypeID, Player1ID, Player1Side, Player1DisplayName
    static JsonObject Open(Account player)
    {
        JsonArray list = new JsonArray();
        foreach (Game game in games)
        {
            if (game.State != GameState.Waiting || game.CreatorId == player.Id)
                continue;
            JsonObject row = new JsonObject();
            row["ID"] = game.Id;
            row["GameTypeID"] = game.Scenario;
            row["Ranked"] = 0;
            row["Player1ID"] = game.CreatorId;
            row["Player1Side"] = game.CreatorSide;
            row["Player1DisplayName"] = AccountById(game.CreatorId).DisplayName;
            list.Add(row);
        }
        JsonObject reply = Ok();
        reply["gamelist"] = list;
        return reply;
    }

    // games/join: gameid, side, startside
    static JsonObject Join(Account player, Dictionary<string, string> form)
    {
        Game game = GameById(IntField(form, "gameid"));
        if (game == null || game.State != GameState.Waiting)
            return Fail("That game is no longer open.");
        if (game.CreatorId == player.Id)
            return Fail("You cannot join your own game.");

        game.JoinerId = player.Id;
        if (form.ContainsKey("side"))
            game.JoinerSide = IntField(form, "side");
        int startSide = IntField(form, "startside");
        game.CurrentPlayerId = startSide == game.CreatorSide ? game.CreatorId : game.JoinerId;
        game.Round = 0;
        game.State = GameState.Active;

        JsonObject reply = Ok();
        reply["gameid"] = game.Id;
        return reply;
    }

    // games/current -> gamelist of the player's games: ID, GameTypeID, Ranked, State, Turn, CurrentPlayerID,
    // Player1ID, Player1Side, Player1DisplayName, Player2ID, Player2Side, Player2DisplayName
    static JsonObject Current(Account player)
    {
        JsonArray list = new JsonArray();
        foreach (Game game in games)
        {
            if (game.State == GameState.Cancelled || (game.CreatorId != player.Id && game.JoinerId != player.Id))
                continue;
            Account joiner = AccountById(game.JoinerId);
            JsonObject row = new JsonObject();
            row["ID"] = game.Id;
            row["GameTypeID"] = game.Scenario;
            row["Ranked"] = 0;
            row["State"] = (int)game.State;
            row["Turn"] = game.Round;
            row["CurrentPlayerID"] = game.CurrentPlayerId;
            row["Player1ID"] = game.CreatorId;
            row["Player1Side"] = game.CreatorSide;
            row["Player1DisplayName"] = AccountById(game.CreatorId).DisplayName;
            row["Player2ID"] = game.JoinerId;
            row["Player2Side"] = game.JoinerSide;
            row["Player2DisplayName"] = joiner != null ? joiner.DisplayName : "";
            list.Add(row);
        }
        JsonObject reply = Ok();
        reply["gamelist"] = list;
        return reply;
    }

    // games/info: gameid -> gameid, side (the asking player's), GameTypeID, State, Turn, CurrentPlayerID, gamedata
    static JsonObject Info(Account player, Dictionary<string, string> form)
    {
        Game game = GameById(IntField(form, "gameid"));
        if (game == null || (game.CreatorId != player.Id && game.JoinerId != player.Id))
            return Fail("No such game.");
        if (game.State != GameState.Active && game.State != GameState.Complete)
            return Fail("That game has not started.");

        JsonObject reply = Ok();
        reply["gameid"] = game.Id;
        reply["side"] = game.CreatorId == player.Id ? game.CreatorSide : game.JoinerSide;
        reply["GameTypeID"] = game.Scenario;
        reply["State"] = (int)game.State;
        reply["Turn"] = game.Round;
        reply["CurrentPlayerID"] = game.CurrentPlayerId;
        reply["gamedata"] = game.TurnData;
        return reply;
    }

    // games/update: gameid, turn, completing, gamedata
    static JsonObject Update(Account player, Dictionary<string, string> form)
    {
        Game game = GameById(IntField(form, "gameid"));
        if (game == null || (game.CreatorId != player.Id && game.JoinerId != player.Id))
            return Fail("No such game.");

        if (game.State == GameState.Complete)
        {
            // The other player has now seen the end too: nobody has a turn left.
            game.TurnData = Field(form, "gamedata");
            game.CurrentPlayerId = 0;
            return Ok();
        }
        if (game.State != GameState.Active)
            return Fail("That game is not in progress.");
        if (game.CurrentPlayerId != player.Id)
            return Fail("It is not your turn.");

        game.TurnData = Field(form, "gamedata");
        game.Round = IntField(form, "turn");
        game.CurrentPlayerId = player.Id == game.CreatorId ? game.JoinerId : game.CreatorId;
        if (Field(form, "completing") == "1")
            game.State = GameState.Complete;
        return Ok();
    }

    // games/cancel: gameid
    static JsonObject Cancel(Account player, Dictionary<string, string> form)
    {
        Game game = GameById(IntField(form, "gameid"));
        if (game == null || game.CreatorId != player.Id)
            return Fail("No such game.");
        if (game.State != GameState.Waiting)
            return Fail("Only a game still waiting for an opponent can be cancelled.");

        game.State = GameState.Cancelled;
        return Ok();
    }

    static Account Authenticate(Dictionary<string, string> form)
    {
        Account account = AccountById(IntField(form, "id"));
        if (account == null || account.Key == null || account.Key != Field(form, "key"))
            return null;
        return account;
    }

    static JsonObject LoggedIn(Account account)
    {
        JsonObject reply = Ok();
        reply["id"] = account.Id;
        reply["key"] = account.Key;
        reply["displayname"] = account.DisplayName;
        return reply;
    }

    static Account AccountById(int id) { return accounts.Find(a => a.Id == id); }
    static Game GameById(int id) { return games.Find(g => g.Id == id); }

    static string NewKey() { return Guid.NewGuid().ToString("N"); }

    static JsonObject Ok()
    {
        JsonObject reply = new JsonObject();
        reply["success"] = 1;
        return reply;
    }

    static JsonObject Fail(string error)
    {
        JsonObject reply = new JsonObject();
        reply["success"] = 0;
        reply["error"] = error;
        return reply;
    }

    static string Field(Dictionary<string, string> form, string name)
    {
        string value;
        return form.TryGetValue(name, out value) ? value : "";
    }

    static int IntField(Dictionary<string, string> form, string name)
    {
        int value;
        return int.TryParse(Field(form, name).Trim(), out value) ? value : 0;
    }

    // Form fields of a POST body, urlencoded or multipart/form-data.
    static Dictionary<string, string> ReadForm(HttpListenerRequest request)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        if (!request.HasEntityBody)
            return form;

        byte[] body;
        using (MemoryStream memory = new MemoryStream())
        {
            request.InputStream.CopyTo(memory);
            body = memory.ToArray();
        }

        string contentType = request.ContentType ?? "";
        if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
        {
            string boundary = null;
            foreach (string param in contentType.Split(';'))
            {
                string p = param.Trim();
                if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                    boundary = p.Substring("boundary=".Length).Trim('"');
            }
            if (boundary == null)
                return form;

            string text = Encoding.UTF8.GetString(body);
            foreach (string part in text.Split("--" + boundary))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0)
                    continue;
                string headers = part.Substring(0, headerEnd);
                string value = part.Substring(headerEnd + 4);
                if (value.EndsWith("\r\n"))
                    value = value.Substring(0, value.Length - 2);

                int nameAt = headers.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
                if (nameAt < 0)
                    continue;
                nameAt += "name=\"".Length;
                string name = headers.Substring(nameAt, headers.IndexOf('"', nameAt) - nameAt);
                form[name] = value;
            }
        }
        else
        {
            foreach (string pair in Encoding.UTF8.GetString(body).Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                form[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
            }
        }
        return form;
    }
}
