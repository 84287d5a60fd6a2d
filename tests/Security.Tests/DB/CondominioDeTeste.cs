using System.Linq;
using MiveMex.DB;
using MiveMex.DB.Model;

namespace Security.Tests.DB
{
    internal static class CondominioDeTeste
    {
        /// <summary>
        /// Numa base vazia (uma vez por base): o condomínio 1 com o bloco 10 ("A1") e a unidade 101, o tipo de
        /// morador 1 e os tipos de credencial e de módulo dados.
        /// </summary>
        public static void Semear(int[] dispositivoTipos, params int[] moduloTipos)
        {
            using (var db = new IntegradorDbContext())
            {
                db.Database.Initialize(false);
                if (db.Condominio.Any())
                    return;
                db.Condominio.Add(new Condominio { condominio = 1, nome = "Residencial Teste" });
                db.Bloco.Add(new Bloco { bloco = 10, condominio_id = 1, nome = "A1", ativo = true });
                db.Unidade.Add(new Unidade { unidade = 101, bloco_id = 10, nome = "101", cond = 1, ativo = true });
                db.MoradorTipo.Add(new MoradorTipo { morador_tipo = 1 });
                foreach (var tipo in dispositivoTipos)
                    db.DispositivoTipo.Add(new DispositivoTipo { dispositivo_tipo = tipo });
                foreach (var tipo in moduloTipos)
                    db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo { modulo_tipo = tipo });
                db.SaveChanges();
            }
        }
    }
}
