// Stand-in for the game's web server: a small HTTP server on 127.0.0.1 answering the game's
// login, avatar, weekly and message requests, with its accounts kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public class GameServer
{
    class Account
    {
        public string name, pin, unlocked;
        public int avatar;

        public override string ToString()
        {
            return name + "|" + pin + "|0|0|" + avatar + "|" + unlocked;
        }
    }

    HttpListener listener = new HttpListener();
    Dictionary<string, Account> accounts = new Dictionary<string, Account>();
    Random random = new Random();

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        Start(port);
        Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static GameServer Start(int port)
    {
        GameServer s = new GameServer();
        s.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        s.listener.Start();
        new Thread(s.Loop) { IsBackground = true }.Start();
        return s;
    }

    public void Stop()
    {
        listener.Close();
    }

    public int AvatarOf(string name)
    {
        lock (accounts)
            return accounts[name].avatar;
    }

    void Loop()
    {
        while (true)
        {
            HttpListenerContext c;
            try
            {
                c = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Handle(c);
            }
            catch (Exception)
            {
                c.Response.Abort();
            }
        }
    }

    void Handle(HttpListenerContext c)
    {
        string file = c.Request.Url.AbsolutePath.Replace("/fivecards/server/", "");
        string reply = null;
        if (file == "weekly.txt" || file == "message.txt")
            reply = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file));
        else if (file == "requestname.php" || file == "avatarupdate.php")
        {
            NameValueCollection f = HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd());
            lock (accounts)
                reply = file == "requestname.php" ? RequestName(f) : AvatarUpdate(f);
        }
        if (reply == null)
        {
            c.Response.StatusCode = 404;
            reply = "Not Found";
        }
        byte[] bytes = Encoding.UTF8.GetBytes(reply);
        c.Response.ContentLength64 = bytes.Length;
        c.Response.OutputStream.Write(bytes);
        c.Response.Close();
    }

    static string Field(NameValueCollection f, string key)
    {
        return f[key] ?? "";
    }

    Account Find(string name, string pin)
    {
        Account a;
        return accounts.TryGetValue(name, out a) && a.pin == pin ? a : null;
    }

    string RequestName(NameValueCollection f)
    {
        string name = Field(f, "name"), pin = Field(f, "pin"), newname = Field(f, "newname"), newpin = Field(f, "newpin");
        if (newname == "" && !accounts.ContainsKey(name))
        {
            do
                name = "Player" + random.Next(100, 1000);
            while (accounts.ContainsKey(name));
            string order = string.Join(",", Enumerable.Range(1, 29).OrderBy(i => random.Next()));
            accounts[name] = new Account { name = name, pin = random.Next(1000, 10000).ToString(), unlocked = "0," + order };
            return accounts[name].ToString();
        }
        if (newname == "")
            return Find(name, pin)?.ToString() ?? "Wrong pin";
        if (newpin != "")
            return Find(newname, newpin)?.ToString() ?? "Wrong pin";
        Account caller = Find(name, pin);
        if (caller == null)
            return "Wrong pin";
        if (accounts.ContainsKey(newname))
            return "Name taken";
        accounts.Remove(name);
        caller.name = newname;
        accounts[newname] = caller;
        return newname;
    }

    string AvatarUpdate(NameValueCollection f)
    {
        Account a = Find(Field(f, "name"), Field(f, "pin"));
        int avatar;
        if (a == null || !int.TryParse(Field(f, "avatar"), out avatar))
            return "Wrong pin";
        a.avatar = avatar;
        return "OK";
    }
}
