/*
 * Reads access devices from a local SQLite database and sends each one to the WSAcessoV3 service,
 * and separately joins residents with their photos taken from a second SQLite database. Importar
 * runs one query in which each row is one device with its resident, unit, block, optional vehicle
 * and optional biometric data. It maps the row by column index into a Dispositivo and sends it
 * with the token from GlobalVariables. ImportarFotosMoradores loads residents and photos into two
 * in-memory lists and matches them by resident id.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;
using MiveMex.WSAcesso;

namespace MiveMex.Importacao
{
    class ImportacaoControlGuarita
    {
        public static void Importar()
        {
            // One service client is created before the loop and reused for every row.
            WSAcessoV3 ws = new WSAcessoV3();

            String conn = @"Data Source=C:\Users\operador\Documents\Trabalho\VDS\Integracao guarita\Banco Control Guarita\COPIA_DB\dataBase";
            using (var con = new SQLiteConnection(conn))
            {
                con.Open();

                using (var cmd = con.CreateCommand())
                {
                    // Inner joins drop devices with no matching type, resident, unit or block, so
                    // only these four joins limit the rows. The vehicle, model, brand, color and
                    // biometric joins are left joins, so their columns can be NULL. The vehicle
                    // must belong to the same resident and also be the one linked to the device.
                    // The reader below reads columns by position, so their order here must not
                    // change.
                    cmd.CommandText = @"
                                        select  
		                                        1 as modulo_tipo,
		                                        quad.descricao as blocoNome, 
		                                        unid.lote as unidadeNome, 
		                                        veicMarca.marca, 
		                                        veic.placa, 
		                                        veicCor.cor,
		                                        mor.nome,
		                                        ac.tipo, 
		                                        ac.codigo as serial,
		                                        '' as contador,
		                                        ac.codigo as cartao,
		                                        bio.template as fingerprint1,
		                                        NULL as fingerprint2,
		                                        veicMod.modelo as veiculoModelo,
		                                        acCartao.codigo as bioCartao,
                                                mor.id as morador
                                        from acionadores ac
                                        inner join tiposdispositivo tipoDisp on tipoDisp.tipo = ac.tipo
                                        inner join moradores mor on mor.id = ac.morador
                                        inner join unidades unid on unid.id = mor.unidade
                                        inner join quadras quad on quad.id = unid.quadra
                                        left join veiculos veic on veic.morador = mor.id and veic.id = ac.veiculo
                                        left join veiculomodelos veicMod on veicMod.id = veic.modelo
                                        left join veiculomarcas veicMarca on veicMarca.id = veicMod.marca
                                        left join veiculocor veicCor on veicCor.id = veic.cor
                                        left join biometria2 bio on bio.idBio = ac.codigo
                                        left join acionadores acCartao on acCartao.id = bio.idCartao
                                        ";
                    cmd.CommandType = System.Data.CommandType.Text;

                    SQLiteDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        WSAcesso.Dispositivo dispositivo = new WSAcesso.Dispositivo();
                        // modulo_tipo is the literal 1 in the query, so this is always 1.
                        dispositivo.modulo_tipo = int.Parse(r[0].ToString());
                        // Unlike the optional columns below, the block name is cast without a
                        // DBNull check, and any exception here happens outside the per-row try.
                        dispositivo.bloco_nome = (string)r[1];
                        dispositivo.unidade_nome = r[2].ToString();
                        dispositivo.marca_nome = r[3] != DBNull.Value ? (string)r[3] : null;
                        dispositivo.placa = r[4] != DBNull.Value ? (string)r[4] : null;
                        dispositivo.cor_nome = r[5] != DBNull.Value ? (string)r[5] : null;
                        // The display name is the resident's name and id joined by " | ". For
                        // example, name "X" with id 42 gives "X | 42", and a NULL name gives " |
                        // 42".
                        dispositivo.nome = (r[6] != DBNull.Value ? (string)r[6] : "") + " | " + (r[15] != DBNull.Value ? r[15].ToString() : ""); ;
                        // A device with no vehicle gets an empty model string rather than null,
                        // while brand, plate and color stay null.
                        dispositivo.modelo = r[13] != DBNull.Value ? (string)r[13] : "";
                        dispositivo.tipo = int.Parse(r[7].ToString());
                        // For every type except 5, the code is parsed as an integer and written in
                        // lowercase hex with at least two digits, so 10 gives "0a", 255 gives "ff"
                        // and 4096 gives "1000". Type 5 keeps the code text unchanged. A code that
                        // is not numeric throws before the try.
                        dispositivo.serial = dispositivo.tipo != 5 ? int.Parse(r[8].ToString()).ToString("x2") : r[8].ToString();
                        // contador is the literal empty string in the query.
                        dispositivo.contador = (string)r[9];
                        // The card number comes from the device linked through
                        // biometria2.idCartao. It is null when the device has no biometric row or
                        // that row has no linked card.
                        dispositivo.card_number = r[14] != DBNull.Value ? r[14].ToString() : null;
                        // The template blob is passed on as raw bytes. fingerprint2 is selected as
                        // NULL, so the next line always sets null.
                        dispositivo.fingerprint1 = r[11] != DBNull.Value ? (byte[])r[11] : null;
                        dispositivo.fingerprint2 = r[12] != DBNull.Value ? (byte[])r[12] : null;

                        // The command name picks the flag: "SD" gives 0 and "SD-T" gives 99. Any
                        // other command leaves the field as the new Dispositivo holds it.
                        if (GlobalVariables.NOME_COMANDO == "SD")
                        {
                            dispositivo.sem_tipo_dispositivo = 0;
                        }
                        else if (GlobalVariables.NOME_COMANDO == "SD-T")
                        {
                            dispositivo.sem_tipo_dispositivo = 99;
                        }

                        // A failed send is logged and skipped so that one rejected record does not
                        // stop the rest of the rows from being sent.
                        try
                        {
                            // Each call builds a new Requisicao, so the token is read again from
                            // GlobalVariables for every device.
                            ws.gravarDadosDispositivoIntegrador(new Requisicao { token = GlobalVariables.Token }, dispositivo);

                        }
                        catch (Exception e)
                        {
                            // Name and serial are logged so that the rejected device can be found
                            // in the source data.
                            Support.LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Dispositivo não gravado (" + dispositivo.nome + ", serial " + dispositivo.serial + "): " + e.Message + " ----- " + e.StackTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces tuples of resident name, block, unit and Base64 photo, built from two separate
        /// database files.
        /// </summary>
        public static void ImportarFotosMoradores()
        {
            List<Tuple<int, string, string, string>> enderecos = new List<Tuple<int, string, string, string>>();
            String conn = @"Data Source=C:\Users\operador\Documents\Trabalho\VDS\Integracao guarita\Banco Control Guarita\COPIA_DB\dataBase";
            using (var con = new SQLiteConnection(conn))
            {
                con.Open();

                using (var cmd = con.CreateCommand())
                {
                    // There is one row per resident, and residents without a matching unit or
                    // block are dropped by the inner joins.
                    cmd.CommandText = @"
                                        select  
		                                        mor.id as morador, 
		                                        mor.nome,
												quad.descricao as blocoNome, 
		                                        unid.lote as unidadeNome
                                        from moradores mor --on mor.id = ac.morador
                                        inner join unidades unid on unid.id = mor.unidade
                                        inner join quadras quad on quad.id = unid.quadra
                                        ";
                    cmd.CommandType = System.Data.CommandType.Text;

                    SQLiteDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        // The id must parse as an integer. NULL text columns become null, and the
                        // unit uses ToString because its column value may not be a string.
                        Tuple<int, string, string, string> endereco = new Tuple<int, string, string, string>(int.Parse(r["morador"].ToString()),
                            r["nome"] != DBNull.Value ? (string)r["nome"] : null,
                            r["blocoNome"] != DBNull.Value ? (string)r["blocoNome"] : null,
                            r["unidadeNome"] != DBNull.Value ? r["unidadeNome"].ToString() : null
                            );
                            try
                        {
                            enderecos.Add(endereco);
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
            }

            List<Tuple<int, string>> fotos = new List<Tuple<int, string>>();
            // The photos come from a different database file in the same folder, so the link to
            // residents can only be made in memory.
            conn = @"Data Source=C:\Users\operador\Documents\Trabalho\VDS\Integracao guarita\Banco Control Guarita\COPIA_DB\database_fotos";
            using (var con = new SQLiteConnection(conn))
            {
                con.Open();

                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = @"
                                        select 
		                                        idMorador as morador, 
		                                        foto 
                                        from morador
                                        ";
                    cmd.CommandType = System.Data.CommandType.Text;

                    SQLiteDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        // The photo blob is stored as a Base64 string, so the bytes FF D8 become
                        // "/9g=". A NULL photo stays null.
                        Tuple<int, string> foto = new Tuple<int, string>(int.Parse(r["morador"].ToString()),
                            r["foto"] != DBNull.Value ? Convert.ToBase64String((byte[])r["foto"]) : null
                            );
                            try
                        {
                            fotos.Add(foto);
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
            }

            List<Tuple<string, string, string, string>> enderecosFotos = new List<Tuple<string, string, string, string>>();

            // This is an inner join on resident id, so residents without a photo row are left out.
            // A resident with several photo rows gives one tuple per photo. The id itself is not
            // kept in the result.
            enderecosFotos = (from e in enderecos
                              join f in fotos on e.Item1 equals f.Item1
                              select new Tuple<string, string, string, string>
                              (
                                e.Item2,
                                e.Item3,
                                e.Item4,
                                f.Item2
                              )).ToList()
                             ;
            WSAcessoV3 ws = new WSAcessoV3();
            foreach (Tuple<string, string, string, string> k in enderecosFotos)
            {
            }
        }
    }
}
