/*
 * Authenticates each SignalR connection to the licensing hub by a token passed in the query
 * string, then records the connection in the shared tracker under the application session found
 * for that token. OnConnectedAsync reads tokenEnterprise and looks up the newest web.TokenUsuario
 * row with that hash and a non-null SessaoAplicativo. It aborts the connection when the token is
 * blank or no row matches. OnDisconnectedAsync removes the connection by id, so the tracker keeps
 * only live links. Ping replies Pong to the caller alone.
 */
using Enterprise.DB;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Enterprise.Utils.Licenciamento
{
    public class ControleLicenciamentoHub : Hub
    {
        private readonly ISessaoAplicativoConexaoTracker _tracker;
        private readonly EnterpriseDBContext _db;
        public ControleLicenciamentoHub(ISessaoAplicativoConexaoTracker tracker, EnterpriseDBContext db)
        {
            _tracker = tracker;
            _db = db;
        }
        public Task Ping() => Clients.Caller.SendAsync("Pong");
        public override async Task OnConnectedAsync()
        {
            // Surrounding whitespace and double quotes are stripped, so a token sent as a
            // JSON-quoted string still matches the stored hash.
            var query = Context.GetHttpContext()?.Request.Query["tokenEnterprise"].ToString()?.Trim().Replace("\"", "");
            if (string.IsNullOrWhiteSpace(query))
            {
                Context.Abort();
                return;
            }
            var sql = @"
            SELECT TOP 1 Codigo, Hash, SessaoAplicativo
            FROM web.TokenUsuario
            WHERE Hash = '" + query.Replace("'", "''") + @"'
              AND SessaoAplicativo IS NOT NULL
            ORDER BY Codigo DESC
        ";

            // Values go through GetIntValue, which turns a null or missing column into 0. The IS
            // NOT NULL filter keeps SessaoAplicativo from ever arriving as 0 here.
            var token = ExecutarSQL.DictAsObject(sql, _db)
                .Select(row => new
                {
                    Codigo = GetIntValue(row, "Codigo"),
                    Hash = GetStringValue(row, "Hash"),
                    SessaoAplicativo = GetIntValue(row, "SessaoAplicativo")
                }).FirstOrDefault();

            if (token == null)
            {
                Context.Abort();
                return;
            }
            else
            {
                _tracker.AdicionarConexao(token.SessaoAplicativo, Context.ConnectionId);
            }
            // Only the accepted path reaches the base call; both abort branches return before it.
            await base.OnConnectedAsync();
        }

        public override async Task OnDisconnectedAsync(System.Exception? exception)
        {
            _tracker.RemoverConexaoPorConnectionId(Context.ConnectionId);
            await base.OnDisconnectedAsync(exception);
        }
        private static string GetStringValue(Dictionary<string, object?> row, string key) =>
                row.ContainsKey(key) && row[key] != null ? row[key].ToString().Trim() : "";

        private static int GetIntValue(Dictionary<string, object?> row, string key) =>
            row.ContainsKey(key) && row[key] != null ? Convert.ToInt32(row[key]) : 0;
    }
}
