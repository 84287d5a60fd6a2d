using MiveMex.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Security.Tests.Devices
{
    // Runs on an empty database of its own (the DB part's BancoVazio), one class of the collection at a time.
    [Collection("Banco de dados")]
    public class FenlazaIDKitControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        private const int Largura = 272, Altura = 336, GrupoFenlaza = 990501;
        private const string Prefixo = "FNLZ-TESTE-";

        /// <summary>
        /// A grey 272x336 finger: ridges of one pattern (0 concentric rings, 1 arch, 2 diagonal wavy
        /// ridges, 3 spiral) 8 to 10 px apart inside an ellipse on a light background. A rescan is the
        /// same finger moved by (dx, dy), at 0.92 of the contrast and with noise of deviation 14.
        /// </summary>
        private static byte[] Digital(int padrao, int dx = 0, int dy = 0, bool novaLeitura = false)
        {
            var r = new Random(padrao + 1);
            var img = new byte[Largura * Altura];
            for (int y = 0; y < Altura; y++)
                for (int x = 0; x < Largura; x++)
                {
                    double px = x - dx - 136, py = y - dy - 170, raio = Math.Sqrt(px * px + py * py), angulo = Math.Atan2(py, px);
                    double fase = padrao == 0 ? raio / 9 : padrao == 1 ? (py - 70 * Math.Exp(-px * px / 8100)) / 10
                        : padrao == 2 ? ((px + py) / Math.Sqrt(2) + 12 * Math.Sin((px - py) / Math.Sqrt(2) / 25)) / 8 : raio / 9 + angulo / Math.PI;
                    double v = px * px / 14400 + py * py / 22500 > 1 ? 235 : 128 + 90 * Math.Cos(2 * Math.PI * fase);
                    if (novaLeitura)
                        v = 128 + (v - 128) * 0.92 + 14 * Math.Sqrt(-2 * Math.Log(1 - r.NextDouble())) * Math.Cos(2 * Math.PI * r.NextDouble());
                    img[y * Largura + x] = (byte)Math.Max(0, Math.Min(255, v));
                }
            return img;
        }

        // Three fingerprints are enrolled (templates made by the controller, stored as fingerprint1 of
        // active credentials of a group whose equipment maker is 2); a shifted, noisy rescan of the
        // second is identified 1:N as that credential, a spiral that was never enrolled matches nobody,
        // and once the second credential is made inactive its finger is no longer identified.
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
                var novos = new[] { 0, 1, 2 }.Select(padrao => new Dispositivo
                {
                    condominio_id = 1,
                    tipo_id = 5,
                    serial = Prefixo + padrao,
                    identificador = "Usuario " + padrao,
                    fingerprint1 = FenlazaIDKitController.GetTemplate(Digital(padrao), Largura, Altura),
                    grupo_id = GrupoFenlaza,
                    ativo = true,
                    dt_insert = DateTime.Now
                }).ToList();
                db.Dispositivo.AddRange(novos);
                db.SaveChanges();
                ids.AddRange(novos.Select(x => x.id_local));
            }

            var identificado = FenlazaIDKitController.ValidarBiometria(Digital(1, 6, -5, true), Largura, Altura);

            Assert.NotNull(identificado);
            Assert.Equal(ids[1], identificado.id_local);
            Assert.Null(FenlazaIDKitController.ValidarBiometria(Digital(3, 6, -5, true), Largura, Altura));

            // a credential made inactive leaves the matcher at the next identification
            using (var db = new IntegradorDbContext())
            {
                var segundo = db.Dispositivo.Find(ids[1]);
                segundo.ativo = false;
                segundo.dt_update = DateTime.Now;
                db.SaveChanges();
            }
            Assert.Null(FenlazaIDKitController.ValidarBiometria(Digital(1, 6, -5, true), Largura, Altura));
            Assert.Equal(ids[2], FenlazaIDKitController.ValidarBiometria(Digital(2, -9, 4, true), Largura, Altura)?.id_local);
        }

        // A credential whose end date passes after it was enrolled, with its row left unchanged, is no
        // longer identified once that date is past.
        [Fact]
        public void DigitalComValidadeVencidaDeixaDeSerIdentificada()
        {
            int id;
            using (var db = new IntegradorDbContext())
            {
                if (db.Grupo.Find(GrupoFenlaza) == null)
                    db.Grupo.Add(new Grupo { grupo = GrupoFenlaza, condominio_id = 1, nome = "Biometria Fenlaza", equipamento_fabricante = 2, cadastradora_fabricante = 2, ativo = true });
                if (db.DispositivoTipo.Find(5) == null)
                    db.DispositivoTipo.Add(new DispositivoTipo(5, "Biometria"));
                var digital = new Dispositivo
                {
                    condominio_id = 1,
                    tipo_id = 5,
                    serial = Prefixo + "validade",
                    identificador = "Usuario validade",
                    fingerprint1 = FenlazaIDKitController.GetTemplate(Digital(3), Largura, Altura),
                    grupo_id = GrupoFenlaza,
                    ativo = true,
                    dt_insert = DateTime.Now,
                    dt_fim = DateTime.Now.AddSeconds(3)
                };
                db.Dispositivo.Add(digital);
                db.SaveChanges();
                id = digital.id_local;
            }

            Assert.Equal(id, FenlazaIDKitController.ValidarBiometria(Digital(3, 6, -5, true), Largura, Altura)?.id_local);
            Thread.Sleep(3500);
            Assert.Null(FenlazaIDKitController.ValidarBiometria(Digital(3, 6, -5, true), Largura, Altura));
        }
    }
}
