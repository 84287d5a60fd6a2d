/*
 * Simulates an Intelbras face terminal for the tests. Each request reaching the StandInHttp server
 * goes to Tratar, which dispatches on the URL path plus the action query parameter and answers in
 * "key=value" lines or JSON. Access records are string field maps shared by the insert, remove,
 * find and search actions. A search is a list kept under a token from startFind, so doFind and
 * stopFind must be sent that token. An answer beginning "Error", including one built from an
 * exception, is returned with status 400.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Security.Tests.Devices
{
    /// <summary>
    /// An Intelbras face terminal's HTTP API on 127.0.0.1 for the tests: access records
    /// (recordUpdater.cgi insert, answering "RecNo=n", refusing a card number already used;
    /// recordFinder.cgi find by UserID or CardNo, answering "records[0].Field=value" lines) and the
    /// AccessUser / AccessCard searches (startFind with a condition, doFind by offset, stopFind),
    /// recordUpdater.cgi remove by recno, AccessCard.cgi insertMulti (cards as records of their UserID),
    /// global.cgi getCurrentTime and configManager.cgi setConfig (kept in Config). A refusal
    /// is HTTP 400 with "Error".
    /// </summary>
    public sealed class StandInIntelbrasFacial : IDisposable
    {
        private readonly StandInHttp servidor;
        /// <summary>
        /// Each record's RecNo is the list's count plus one at the time it is added, stored as a
        /// string.
        /// </summary>
        private readonly List<Dictionary<string, string>> registros = new List<Dictionary<string, string>>();
        /// <summary>
        /// Each search's matches are listed once at startFind, so records added afterwards never
        /// appear in its doFind pages.
        /// </summary>
        private readonly Dictionary<int, List<Dictionary<string, string>>> buscas = new Dictionary<int, List<Dictionary<string, string>>>();
        /// <summary>
        /// Public so tests can read what setConfig stored; a repeated key keeps the latest value.
        /// </summary>
        public readonly Dictionary<string, string> Config = new Dictionary<string, string>();

        public StandInIntelbrasFacial()
        {
            servidor = new StandInHttp((ctx, body) =>
            {
                string resposta;
                // Tratar runs under the lock on registros, which also covers buscas.
                try { lock (registros) resposta = Tratar(ctx.Request.Url, body); }
                catch (Exception ex) { resposta = "Error\r\n" + ex.Message; }
                if (resposta.StartsWith("Error")) ctx.Response.StatusCode = 400;
                return resposta;
            });
        }

        public int Port => servidor.Port;

        private static Dictionary<string, string> Query(Uri url)
        {
            // For "?action=find&condition.UserID=7" this gives {action: find, condition.UserID:
            // 7}. Pieces without '=' are dropped, so an empty query gives an empty map and the
            // action lookup then throws. A repeated key makes ToDictionary throw.
            return url.Query.TrimStart('?').Split('&').Where(p => p.Contains("="))
                .ToDictionary(p => WebUtility.UrlDecode(p.Substring(0, p.IndexOf('='))), p => WebUtility.UrlDecode(p.Substring(p.IndexOf('=') + 1)));
        }

        private string Tratar(Uri url, string body)
        {
            var q = Query(url);
            // For example, "/cgi-bin/recordFinder.cgi" with action=find becomes the key
            // "/cgi-bin/recordFinder.cgi?find".
            switch (url.AbsolutePath + "?" + q["action"])
            {
                case "/cgi-bin/recordUpdater.cgi?insert":
                    // Insert needs a CardNo parameter; without one this lookup throws and the
                    // request is refused.
                    if (registros.Any(r => r["CardNo"] == q["CardNo"])) return "Error\r\n";
                    // Every query parameter except action and name becomes a field of the record.
                    var novo = q.Where(p => p.Key != "action" && p.Key != "name").ToDictionary(p => p.Key, p => p.Value);
                    novo["RecNo"] = (registros.Count + 1).ToString();
                    registros.Add(novo);
                    return "RecNo=" + novo["RecNo"] + "\r\n";
                case "/cgi-bin/recordUpdater.cgi?remove":
                    // Recno is matched as text against RecNo; OK only when at least one record was
                    // removed.
                    return registros.RemoveAll(r => r["RecNo"] == q["recno"]) > 0 ? "OK\r\n" : "Error\r\n";
                case "/cgi-bin/AccessCard.cgi?insertMulti":
                    // The body's CardList entries are added with no check for a card number
                    // already in use.
                    foreach (var cartao in JObject.Parse(body)["CardList"])
                        registros.Add(new Dictionary<string, string> { ["UserID"] = (string)cartao["UserID"], ["CardNo"] = (string)cartao["CardNo"], ["RecNo"] = (registros.Count + 1).ToString() });
                    return "OK\r\n";
                case "/cgi-bin/global.cgi?getCurrentTime":
                    return "result=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
                case "/cgi-bin/configManager.cgi?setConfig":
                    foreach (var p in q.Where(p => p.Key != "action")) Config[p.Key] = p.Value;
                    return "OK\r\n";
                case "/cgi-bin/recordFinder.cgi?find":
                    // The first key starting with "condition." names the field; the 10-character
                    // prefix is stripped, so condition.CardNo=123 searches CardNo for "123".
                    var campo = q.Keys.First(k => k.StartsWith("condition.")).Substring(10);
                    var achados = registros.Where(r => r.TryGetValue(campo, out var v) && v == q["condition." + campo]).ToList();
                    // Both counts are the number of matches; each match then lists all its fields
                    // under its index.
                    var sb = new StringBuilder("totalCount=" + achados.Count + "\r\nfound=" + achados.Count + "\r\n");
                    for (int i = 0; i < achados.Count; i++)
                        foreach (var p in achados[i]) sb.Append("records[" + i + "]." + p.Key + "=" + p.Value + "\r\n");
                    return sb.ToString();
                case "/cgi-bin/AccessUser.cgi?startFind":
                case "/cgi-bin/AccessCard.cgi?startFind":
                    var cond = (JObject)JObject.Parse(body)["Condition"];
                    // A record matches when every property of Condition equals its field as text;
                    // an empty Condition matches every record.
                    var lista = registros.Where(r => cond.Properties().All(c => r.TryGetValue(c.Name, out var v) && v == (string)c.Value)).ToList();
                    // User searches keep only the first record of each UserID.
                    if (url.AbsolutePath.Contains("AccessUser")) lista = lista.GroupBy(r => r["UserID"]).Select(g => g.First()).ToList();
                    int token = buscas.Count + 1;
                    buscas[token] = lista;
                    return new JObject { ["Token"] = token, ["Total"] = lista.Count, ["Caps"] = 100 }.ToString();
                case "/cgi-bin/AccessUser.cgi?doFind":
                case "/cgi-bin/AccessCard.cgi?doFind":
                    // Offset 100 and Count 100 over 250 matches returns items 100 to 199; an
                    // unknown token throws and is refused.
                    var pagina = buscas[int.Parse(q["Token"])].Skip(int.Parse(q["Offset"])).Take(int.Parse(q["Count"]));
                    return new JObject { ["Info"] = new JArray(pagina.Select(r => JObject.FromObject(r))) }.ToString();
                case "/cgi-bin/AccessUser.cgi?stopFind":
                case "/cgi-bin/AccessCard.cgi?stopFind":
                    // An unknown token is still answered OK.
                    buscas.Remove(int.Parse(q["Token"]));
                    return "OK\r\n";
            }
            return "Error\r\nBad Request!\r\n";
        }

        public void Dispose()
        {
            servidor.Dispose();
        }
    }
}
