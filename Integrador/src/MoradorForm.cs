/*
 * Plain data holder: nullable integers Bloco, Unidade and MoradorTipo, plus Nome, all null until
 * set.
 */
namespace Integrador
{
    public class MoradorForm
    {
        public MoradorForm()
        {
        }

        public int? Bloco { get; set; }

        public int? Unidade { get; set; }

        public string Nome { get; set; }

        public int? MoradorTipo { get; set; }
    }
}
