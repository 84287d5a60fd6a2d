using MiveMex.DB.Model;
using System;
using System.IO;

namespace Integrador.Controller.Bravas
{
    public partial class BravasController
    {
        public partial class Config
        {
            /// <summary>
            /// A user command for the controller. The user is known there by its holder: "P" and the person id,
            /// "V" and the visitor id, "A" and the authorization id, or "C" and the vehicle id; its unit by the
            /// unit id, with the block and unit names. A delete carries only the target user.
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
                if (!string.IsNullOrEmpty(fotoPath) && File.Exists(fotoPath))
                    picture = new Picture { type = "jpg", data = Convert.ToBase64String(File.ReadAllBytes(fotoPath)) };
            }
        }
    }
}
