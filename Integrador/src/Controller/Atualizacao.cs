/*
 * Holds one nullable flag telling whether an update is in progress.
 */
using Integrador.Controller;
using MiveMex.DB.Model;

namespace Integrador.Controller
{
    public class Atualizacao
    {
        public bool? AtualizacaoEmAndamento { get; set; }
    }
}
