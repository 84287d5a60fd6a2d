/*
 * Serves a Hikvision-like ISAPI through StandInHttp. The handler passes the method, path and body
 * to Tratar, which routes on method plus path, sets the HTTP status and returns a JSON object.
 * Users are kept sorted by employeeNo so that search pages come back in a repeatable order. Cards,
 * remote checks and the event host XML are public fields that tests read directly, and Tratar
 * changes all of them under the lock on Usuarios.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Security.Tests.Devices
{
    /// <summary>
    /// A Hikvision face terminal's ISAPI on 127.0.0.1 for the tests: users (UserInfo/SetUp, UserInfo/Search
    /// with paging), cards (CardInfo/Record, refused for an unknown employee), user deletion and the event
    /// host (Event/notification/httpHosts, kept as the XML sent) and the answers to its online checks
    /// (AccessControl/remoteCheck, kept in RemoteChecks). Answers
    /// {"statusCode":1} on success and HTTP 400 with a statusCode/subStatusCode on a refusal.
    /// </summary>
    public sealed class StandInHikvision : IDisposable
    {
        private readonly StandInHttp servidor;
        /// <summary>
        /// Keys are ordered by the default string comparer, which is what makes paging by position
        /// repeatable.
        /// </summary>
        public readonly SortedDictionary<string, JObject> Usuarios = new SortedDictionary<string, JObject>();
        public readonly List<JObject> Cartoes = new List<JObject>();
        /// <summary>
        /// Starts as an empty list and is replaced whole by each PUT.
        /// </summary>
        public string HostEventos = "<HttpHostNotificationList/>";
        public readonly List<JObject> RemoteChecks = new List<JObject>();

        public StandInHikvision()
        {
            servidor = new StandInHttp((ctx, body) =>
            {
                var resposta = Tratar(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, body, out int status);
                ctx.Response.StatusCode = status;
                // A reply that carries an xml property is sent as that raw text, which is how the
                // stored host XML returns on GET. Any other reply is sent as JSON.
                return (string)resposta["xml"] ?? resposta.ToString();
            });
        }

        public int Port => servidor.Port;

        private static JObject Ok() => new JObject { ["statusCode"] = 1, ["statusString"] = "OK" };

        /// <summary>
        /// Returns statusCode 6 with the given subStatusCode; callers set status 400 or 404
        /// alongside it.
        /// </summary>
        private static JObject Erro(string sub) => new JObject { ["statusCode"] = 6, ["statusString"] = "Invalid Content", ["subStatusCode"] = sub };

        private JObject Tratar(string metodo, string caminho, string body, out int status)
        {
            status = 200;
            // An XML or empty body becomes an empty object, so only the JSON routes read dados.
            var dados = string.IsNullOrEmpty(body) || body[0] == '<' ? new JObject() : JObject.Parse(body);
            lock (Usuarios)
            {
                switch (metodo + " " + caminho)
                {
                    case "PUT /ISAPI/Event/notification/httpHosts":
                        HostEventos = body;
                        return Ok();
                    case "GET /ISAPI/Event/notification/httpHosts":
                        return new JObject { ["xml"] = HostEventos };
                    case "PUT /ISAPI/AccessControl/UserInfo/SetUp":
                        var usuario = (JObject)dados["UserInfo"];
                        Usuarios[(string)usuario["employeeNo"]] = usuario;
                        return Ok();
                    case "POST /ISAPI/AccessControl/CardInfo/Record":
                        var cartao = (JObject)dados["CardInfo"];
                        // A card is refused first if its employee is unknown, then if its cardNo
                        // is already stored.
                        if (!Usuarios.ContainsKey((string)cartao["employeeNo"])) { status = 400; return Erro("employeeNoNotExist"); }
                        if (Cartoes.Any(c => (string)c["cardNo"] == (string)cartao["cardNo"])) { status = 400; return Erro("cardNoAlreadyExist"); }
                        Cartoes.Add(cartao);
                        return Ok();
                    case "POST /ISAPI/AccessControl/UserInfo/Search":
                        var cond = (JObject)dados["UserInfoSearchCond"];
                        // Paging example: with 5 users, position 4 and max 2 give one user, and
                        // 4+1 equals 5, so the status is OK; position 0 gives two users and MORE.
                        int inicio = (int)cond["searchResultPosition"], max = (int)cond["maxResults"];
                        // numOfCard is counted from the stored cards, while fingerprints and faces
                        // are always reported as 0.
                        var pagina = Usuarios.Values.Skip(inicio).Take(max).Select(u => new JObject
                        {
                            ["employeeNo"] = u["employeeNo"],
                            ["name"] = u["name"],
                            ["userType"] = u["userType"],
                            ["numOfCard"] = Cartoes.Count(c => (string)c["employeeNo"] == (string)u["employeeNo"]),
                            ["numOfFP"] = 0,
                            ["numOfFace"] = 0
                        }).ToList();
                        return new JObject
                        {
                            ["UserInfoSearch"] = new JObject
                            {
                                ["searchID"] = cond["searchID"],
                                ["responseStatusStrg"] = inicio + pagina.Count < Usuarios.Count ? "MORE" : "OK",
                                ["numOfMatches"] = pagina.Count,
                                ["totalMatches"] = Usuarios.Count,
                                ["UserInfo"] = new JArray(pagina)
                            }
                        };
                    case "PUT /ISAPI/AccessControl/remoteCheck":
                        // Each remote check is appended in arrival order, repeats included.
                        RemoteChecks.Add((JObject)dados["RemoteCheck"]);
                        return Ok();
                    case "PUT /ISAPI/AccessControl/UserInfo/Delete":
                        // Each listed user is removed along with its cards. Unknown ids are
                        // ignored, and the call still answers OK.
                        foreach (var item in dados["UserInfoDelCond"]["EmployeeNoList"])
                        {
                            var id = (string)item["employeeNo"];
                            Usuarios.Remove(id);
                            Cartoes.RemoveAll(c => (string)c["employeeNo"] == id);
                        }
                        return Ok();
                }
            }
            // Any method and path not matched above answers 404 with notSupport.
            status = 404;
            return Erro("notSupport");
        }

        public void Dispose()
        {
            servidor.Dispose();
        }
    }
}
