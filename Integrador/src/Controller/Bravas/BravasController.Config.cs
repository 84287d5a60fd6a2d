using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using System;
using System.IO;
using System.Linq;

namespace Integrador.Controller.Bravas
{
    public partial class BravasController
    {
        public partial class Config
        {
            /// <summary>
            /// A user command for the controller. The user is known there by its holder: "P" and the person id,
            /// "V" and the visitor id, "A" and the authorization id, or "C" and the vehicle id; its unit by the
            /// unit id, with the block and unit names, and its cards as the user's tags. A delete carries only the
            /// target user.
            /// </summary>
            public Config(string action, Unidade unidade, Condominio condominio, Pessoa pessoa, Veiculo veiculo, Visitante visitante, AutorizacaoAcesso autorizacao, string fotoPath)
            {
                this.action = action;
                string idUsuario = pessoa != null ? "P" + pessoa.pessoa
                    : visitante != null ? "V" + visitante.visitante
                    : autorizacao != null ? "A" + autorizacao.autorizacao_acesso
                    : veiculo != null ? "C" + veiculo.veiculo : null;
                target = new Target { uuid = idUsuario };
                if (action == "deleteUser")
                    return;

                uuid = idUsuario;
                name = pessoa?.nome ?? visitante?.nome ?? autorizacao?.nome ?? veiculo?.placa;
                enable = "true";
                if (unidade != null)
                    unit = new Unit { uuid = unidade.unidade.ToString(), add1 = unidade.bloco?.nome, add2 = unidade.nome };
                info = new Info
                {
                    cpf = pessoa?.cpf,
                    rg = pessoa?.rg ?? visitante?.documento ?? autorizacao?.documento,
                    email = pessoa?.email ?? visitante?.email,
                    phone = pessoa?.telefone1 ?? visitante?.telefone1
                };
                tags = Tags(pessoa, visitante, autorizacao);
                if (!string.IsNullOrEmpty(fotoPath) && File.Exists(fotoPath))
                    picture = new Picture { type = "jpg", data = Convert.ToBase64String(File.ReadAllBytes(fotoPath)) };
            }

            /// <summary>
            /// The serials of the holder's active, unexpired cards and tags (a vehicle has none), as the controller's
            /// reads give them back in the user's tags.
            /// </summary>
            public static string[] Tags(Pessoa pessoa, Visitante visitante, AutorizacaoAcesso autorizacao)
            {
                using (var db = new IntegradorDbContext())
                {
                    int cartao = (int)TipoDispositivo.CARTAO, tag = (int)TipoDispositivo.TAG_PASSIVA;
                    var agora = DateTime.Now;
                    var credenciais = db.Dispositivo.Where(x => x.ativo && (x.tipo_id == cartao || x.tipo_id == tag) && (x.dt_fim == null || x.dt_fim >= agora));
                    if (pessoa != null)
                    {
                        var moradores = db.Morador.Where(x => x.pessoa_id_local == pessoa.id_local).Select(x => (int?)x.id_local);
                        credenciais = credenciais.Where(x => moradores.Contains(x.morador_id_local));
                    }
                    else if (visitante != null)
                        credenciais = credenciais.Where(x => x.visitante_id_local == visitante.id_local);
                    else if (autorizacao != null)
                        credenciais = credenciais.Where(x => x.autorizacao_acesso_id_local == autorizacao.id_local);
                    else
                        return new string[0];
                    return credenciais.Select(x => x.serial).ToArray();
                }
            }
        }
    }
}
