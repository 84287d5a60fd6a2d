namespace MiveMex.Support.DataBase
{
    /// <summary>
    /// Conteúdo do connection_string.json (GlobalVariables.CONNECTION_STRING_PATH): o servidor
    /// PostgreSQL e a base que os programas abrem.
    /// </summary>
    public class ConnectionStringJson
    {
        public string Server { get; set; }
        public string Port { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }
    }
}
