using MiveMex.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Security.Tests.Devices
{
    // Runs on an empty database of its own (the DB part's BancoVazio), one class of the collection at a time.
    [Collection("Banco de dados")]
    public class FenlazaIDKitControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        private const int Largura = 256, Altura = 288, GrupoFenlaza = 990501;
        private const string Prefixo = "FNLZ-TESTE-";

        /// <summary>A grey 256x288 ridge pattern of one finger (seed); noise adds a scan's pixel noise.</summary>
        private static byte[] Digital(int semente, int ruido)
        {
            var r = new Random(semente);
            var rn = new Random(semente * 31 + 7);
            double fx = 0.04 + r.NextDouble() * 0.12, fy = 0.04 + r.NextDouble() * 0.12, cx = r.Next(Largura), cy = r.Next(Altura), fase = r.NextDouble() * 6.28;
            var img = new byte[Largura * Altura];
            for (int y = 0; y < Altura; y++)
                for (int x = 0; x < Largura; x++)
                {
                    double d = Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                    double v = 128 + 60 * Math.Sin(fx * x + fy * y + fase) + 60 * Math.Cos(d * 0.03 + fase) + (ruido > 0 ? rn.Next(-ruido, ruido + 1) : 0);
                    img[y * Largura + x] = (byte)Math.Max(0, Math.Min(255, v));
                }
            return img;
        }

        // Four fingerprints are enrolled (templates made by the controller, stored as fingerprint1 of
        // active credentials of a group whose equipment maker is 2); a new scan of the third is
        // identified 1:N as that credential, a finger that was never enrolled matches nobody, and once
        // the third credential is made inactive its finger is no longer identified.
        [Fact]
        public void DigitalCadastradaEhIdentificadaEntreVarias()
        {
            using (var db = new IntegradorDbContext())
            {
                db.Dispositivo.RemoveRange(db.Dispositivo.Where(x => x.serial.StartsWith(Prefixo)));
                if (db.Grupo.Find(GrupoFenlaza) == null)
                    db.Grupo.Add(new Grupo { grupo = GrupoFenlaza, condominio_id = 1, nome = "Biometria Fenlaza", equipamento_fabricante = 2, cadastradora_fabricante = 2, ativo = true });
                if (db.DispositivoTipo.Find(5) == null)
                    db.DispositivoTipo.Add(new DispositivoTipo(5, "Biometria"));
                db.SaveChanges();
            }

            var ids = new List<int>();
            using (var db = new IntegradorDbContext())
            {
                var novos = new[] { 11, 12, 13, 14 }.Select(semente => new Dispositivo
                {
                    condominio_id = 1,
                    tipo_id = 5,
                    serial = Prefixo + semente,
                    identificador = "Usuario " + semente,
                    fingerprint1 = FenlazaIDKitController.GetTemplate(Digital(semente, 0), Largura, Altura),
                    grupo_id = GrupoFenlaza,
                    ativo = true,
                    dt_insert = DateTime.Now
                }).ToList();
                db.Dispositivo.AddRange(novos);
                db.SaveChanges();
                ids.AddRange(novos.Select(x => x.id_local));
            }

            var identificado = FenlazaIDKitController.ValidarBiometria(Digital(13, 40), Largura, Altura);

            Assert.NotNull(identificado);
            Assert.Equal(ids[2], identificado.id_local);
            Assert.Null(FenlazaIDKitController.ValidarBiometria(Digital(17, 0), Largura, Altura));

            // a credential made inactive leaves the matcher at the next identification
            using (var db = new IntegradorDbContext())
            {
                var terceiro = db.Dispositivo.Find(ids[2]);
                terceiro.ativo = false;
                terceiro.dt_update = DateTime.Now;
                db.SaveChanges();
            }
            Assert.Null(FenlazaIDKitController.ValidarBiometria(Digital(13, 40), Largura, Altura));
            Assert.Equal(ids[1], FenlazaIDKitController.ValidarBiometria(Digital(12, 40), Largura, Altura)?.id_local);
        }
    }
}
