// Stand-in for UC's account-verify web service (account.verifySession): answers the sid with an accountId.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

static class UCVerifyService
{
    static readonly object gate = new object();
    static bool started;

    public static void Start(string url)
    {
        lock (gate)
        {
            if (started)
                return;
            started = true;
        }
        HttpListener listener = new HttpListener();
        try
        {
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
        }
        catch (Exception e)
        {
            Debug.Log("UCGameSdk verify service not started on " + url + ": " + e.Message);
            return;
        }
        Debug.Log("UCGameSdk verify service on " + url);
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext ctx = await listener.GetContextAsync();
                try { Answer(ctx); }
                catch (Exception e) { Debug.LogWarning("UCGameSdk verify: " + e.Message); }
            }
        });
    }

    // body: {"id":..,"data":{"sid":".."},"game":{"gameId":..},"sign":".."}; the sign is not checked
    static void Answer(HttpListenerContext ctx)
    {
        string body;
        using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();
        JsonData reply = new JsonData();
        int status = 200;
        try
        {
            JsonData req = JsonMapper.ToObject(body);
            JsonData data = req.ContainsKey("data") ? req["data"] : null;
            string sid = data != null && data.IsObject && data.ContainsKey("sid") ? data["sid"].ToString() : "";
            reply["id"] = req.ContainsKey("id") ? req["id"] : new JsonData(0);
            reply["state"] = sid == "" ? State(10, "no sid") : State(1, "ok");
            reply["data"] = null;
            if (sid != "")
            {
                reply["data"] = new JsonData();
                reply["data"]["accountId"] = "acc-" + sid;
            }
        }
        catch (Exception)
        {
            status = 400;
            reply["state"] = State(10, "bad request");
        }
        byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJson());
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json;charset=utf-8";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.Close();
    }

    static JsonData State(int code, string msg)
    {
        JsonData state = new JsonData();
        state["code"] = code;
        state["msg"] = msg;
        return state;
    }
}
