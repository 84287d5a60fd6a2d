/*
 * Converts raw card and device serials into the string form kept for each device, choosing the
 * conversion from the device type, the target and registering manufacturers, the entry method and
 * settings read from GlobalVariables (CARTAO_TIPO, FACILITY_CODE, ID_CONDOMINIO,
 * CADASTRADORA_LINEAR). GetSerial holds the branching, and GetCartaoNumero and GetSerialWiegand
 * call it and post-process its hex output. GetSerialXpe is a separate byte-reversing hex
 * conversion. The Gerar methods read the condominium's existing devices through
 * IntegradorDbContext and return the next id above a fixed floor, and two helpers build uppercase,
 * accent-free name identifiers. Nothing here keeps state between calls, so GlobalVariables must be
 * set before any call.
 */
using MiveMex.DB.Model;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMexLibrary;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Integrador.Utility
{
    public static class Dispositivo
    {
        /// <summary>
        /// Decision order is: device type shortcuts first, then separator stripping, then
        /// CARTAO_TIPO, then manufacturer, then CADASTRADORA_LINEAR, entry method and serial
        /// length. The first matching branch returns, so moving a check changes which conversion
        /// wins. Several branches call Parse rather than TryParse, so a non-numeric serial reaching
        /// them throws FormatException instead of returning "".
        /// </summary>
        public static string GetSerial(TipoDispositivo tipoDispositivo, string serialTxt, EquipamentoFabricante equipamentoFabricante, EquipamentoFabricante cadastradoraFabricante, MetodoEntradaDispositivo? metodoEntrada)
        {
            // Interfone
            if (TipoDispositivo.DispositivoInterfone == tipoDispositivo || TipoDispositivo.LeitoraBluetooth == tipoDispositivo)
                return "";

            // Badge serials return before the comma, dot and space stripping below, so only
            // hyphens go: "12.34-56" becomes "12.3456".
            if (TipoDispositivo.Crachá == tipoDispositivo)
                return serialTxt.Replace("-", "");

            // Removes thousands and grouping separators typed with the number, e.g. "1.234 567"
            // becomes "1234567", so the length checks below count digits only.
            serialTxt = serialTxt.Replace(",", "").Replace(".", "").Replace(" ", "");

            // CARTAO_TIPO values other than the two handled here fall through to the final return
            // of "".
            if (GlobalVariables.CARTAO_TIPO == CartaoTipo.Condominio)
            {
                // These five manufacturer values share one conversion path. Any other value is
                // sent on to the PROXPRO check and, failing that, returns the cleaned serial
                // unchanged.
                if(equipamentoFabricante == EquipamentoFabricante.Control || 
                    equipamentoFabricante == EquipamentoFabricante.ControlIDRU ||
                    equipamentoFabricante == EquipamentoFabricante.Intelbras ||
                    equipamentoFabricante == EquipamentoFabricante.AnviandMesa ||
                    equipamentoFabricante == EquipamentoFabricante.ControlIDRemoto
                    )
                {
                    // The Condominio path splits on the CADASTRADORA_LINEAR flag: the true branch
                    // below handles 8 and 10 character serials, and the else branch turns the
                    // decimal serial into plain hex.
                    if (GlobalVariables.CADASTRADORA_LINEAR)
                    {                        

                        // The condominium id comparison forces the reader conversion for that one
                        // site even when the entry method is not LEITORA.
                        if (metodoEntrada == MetodoEntradaDispositivo.LEITORA || GlobalVariables.ID_CONDOMINIO == 1516)
                        {
                            if (tipoDispositivo == TipoDispositivo.Biometria || tipoDispositivo == TipoDispositivo.Leitora || tipoDispositivo == TipoDispositivo.DispositivoInterfone)
                            {
                                // Only an 8-character serial that Int32.TryParse accepts is
                                // converted. An 8-character serial that fails to parse returns ""
                                // at once instead of reaching the 10-character handling.
                                if (serialTxt.Length == 8)
                                {
                                    //converter de linear para controlid

                                    if (Int32.TryParse(serialTxt, out int resCard2))
                                        return IntegradorLib.ConverterDeWiegand(serialTxt).ToUpper();
                                    else
                                        return "";
                                }

                            }
                        }

                        // LEITORA
                        // Controla se o serial possui 8 ou 10 caracteres, apenas caso o dispositivo for uma Biometria ou Leitora
                        if (equipamentoFabricante == EquipamentoFabricante.ControlIDRU || serialTxt.Length == 10)
                        {
                            // Verifica se o dispositivo é do tipo Biometria ou LeitoraBiometria
                            if (TipoDispositivo.Biometria == tipoDispositivo || TipoDispositivo.LeitoraBiometria == tipoDispositivo)
                            {
                                // Converte de serial decimal 10 para serial hexadecimal

                                if(serialTxt.Length == 10 && serialTxt.StartsWith("0"))
                                {
                                    // A 10-digit serial with a leading zero is read as decimal and
                                    // written as at least eight hex digits, e.g. "0012345678"
                                    // gives 12345678, which is "00BC614E".
                                    long serialCard = long.Parse(serialTxt);
                                    return serialCard.ToString("X8");
                                }

                                // "X6" only sets a minimum width, so larger values keep every
                                // digit: "1234567890" gives "499602D2". long.Parse throws
                                // FormatException on a non-numeric 10-character serial.
                                if (serialTxt.Length == 10)
                                {
                                    long serialCard = long.Parse(serialTxt);
                                    return serialCard.ToString("X6");
                                }                                    
                                else
                                    return serialTxt.ToUpper();
                            }
                            // Caso não for Biometria, fica no formato HEXA
                            else if (TipoDispositivo.Controladora == tipoDispositivo)
                                return serialTxt.ToUpper();
                            else if (TipoDispositivo.DispositivoInterfone == tipoDispositivo || TipoDispositivo.DispositivoBiometriaFacial == tipoDispositivo)
                                return serialTxt;
                            else
                            {
                                // FACILITY_CODE is prefixed to the last six serial characters and
                                // the result is read as hex. With FACILITY_CODE "0A" and serial
                                // "12AB34CD", "0AAB34CD" becomes 178992333. Substring needs at
                                // least six characters, so a shorter serial throws
                                // ArgumentOutOfRangeException.
                                long serialCard = long.Parse(GlobalVariables.FACILITY_CODE + (serialTxt.Substring(serialTxt.Length - 6, 6)).PadLeft(6, '0'), NumberStyles.HexNumber);
                                return serialCard.ToString();
                            }
                                
                        }

                        // Se a Cadastradora do Condomínio for ControlIDRU, faz a conversão de serial decimal para serial hexadecimal
                        if (cadastradoraFabricante == EquipamentoFabricante.ControlIDRU)
                        {
                            // Reached only when the serial is neither 8 nor 10 characters long, or
                            // an 8-character serial skipped the earlier block. Int32.Parse throws
                            // above 2147483647. "x2" pads to two lowercase hex digits before
                            // ToUpper, so "5" becomes "05" and "255" becomes "FF".
                            int serialCard = Int32.Parse(serialTxt);
                            return serialCard.ToString("x2").ToUpper();
                        }

                        // Demais casos, retorna o serial em caixa alta
                        return serialTxt.ToUpper();
                    }
                    else
                    {
                        // Se o serialTxt for vazio, retornar vazio
                        if (string.IsNullOrWhiteSpace(serialTxt))
                            return "";

                        // Stays "" only when every branch below assigns it. Each branch does
                        // assign it, so the return always carries a converted or uppercased
                        // serial.
                        string serialWiegand = "";

                        // For this manufacturer's biometric devices, reader entries are converted
                        // by the library and then FACILITY_CODE is appended at the end rather than
                        // the start. Any other entry method keeps the cleaned serial as is.
                        if (equipamentoFabricante == EquipamentoFabricante.Intelbras && tipoDispositivo == TipoDispositivo.Biometria)
                        {
                            if (metodoEntrada == MetodoEntradaDispositivo.LEITORA)
                            {
                                return IntegradorLib.ConverterDeWiegandVirdi(serialTxt) + GlobalVariables.FACILITY_CODE;
                            }
                            else
                            {
                                return serialTxt;
                            }
                        }

                        // LEITORA
                        // Controla se o serial possui 8 ou 10 caracteres, apenas caso o dispositivo for uma Biometria ou Leitora
                        if (TipoDispositivo.Biometria == tipoDispositivo || TipoDispositivo.Leitora == tipoDispositivo)
                        {
                            // An 8-character reader serial uses the library's Wiegand conversion.
                            // Anything else is read as a decimal UInt32 and written as hex without
                            // padding, e.g. "3000000000" becomes "B2D05E00". A value above
                            // 4294967295 throws OverflowException.
                            if (metodoEntrada == MetodoEntradaDispositivo.LEITORA || GlobalVariables.ID_CONDOMINIO == 1516)
                            {
                                if (serialTxt.Length == 8)
                                {
                                    // Converte o serial WIEGAND para HEXADECIMAL
                                    serialWiegand = IntegradorLib.ConverterDeWiegand(serialTxt).ToUpper();
                                }
                                else
                                {
                                    // Converte o serial para no formato HEXA
                                    serialWiegand = Convert.ToInt64(UInt32.Parse(serialTxt)).ToString("X").ToUpper();
                                }

                            }
                            else
                            {
                                // Converte o serial para no formato HEXA
                                serialWiegand = Convert.ToInt64(UInt32.Parse(serialTxt)).ToString("X").ToUpper();
                            }

                        }
                        // Caso não for Biometria ou Leitora, fica no formato HEXA
                        else
                            serialWiegand = serialTxt.ToUpper();

                        // Device types other than the two above reach this return only uppercased,
                        // so an already-hex serial keeps its form.
                        return serialWiegand;
                    }                   
                }
                // Caso o px seja ProxPro faz a conversão para wiegand lincense control ID o serial Txt
                else if (equipamentoFabricante == EquipamentoFabricante.PROXPRO)
                {
                    // Se o serialTxt for vazio, retornar vazio
                    if (string.IsNullOrWhiteSpace(serialTxt))
                        return "";

                    // LEITORA
                    if (metodoEntrada == MetodoEntradaDispositivo.LEITORA)
                    {
                        // Controla se o serial possui 8 ou 10 caracteres, apenas caso o dispositivo for uma Biometria ou Leitora
                        if (TipoDispositivo.Biometria == tipoDispositivo || TipoDispositivo.Leitora == tipoDispositivo || TipoDispositivo.LeitoraBiometria == tipoDispositivo)
                        {
                            // For reader entries, an 8-character numeric serial is turned into its
                            // decimal number by the library and returned, and a non-numeric one
                            // returns "". Other lengths fall through to the conversions below.
                            if (serialTxt.Length == 8)
                            {
                                bool resCardP = Int32.TryParse(serialTxt, out int resCard);
                                if (resCardP)
                                {
                                    long resultCard = IntegradorLib.ConverterDeWiegandControlId(serialTxt);
                                    return resultCard.ToString();
                                }
                                else
                                    return "";

                            }
                        }

                        // Converte o serial para no formato CONTROL ID ASC
                        if (TipoDispositivo.LeitoraBiometria == tipoDispositivo)
                        {
                            // A biometric reader serial goes through both steps: first into
                            // Wiegand form, then into the decimal number that is returned.
                            long result = IntegradorLib.ConverterDeWiegandControlId(IntegradorLib.ConverterParaWiegand(serialTxt));
                            return result.ToString();
                        }
                        //Faz a conversão para Wiegang e depois para Control ID
                        else
                        {
                            // Only these condominium ids convert the serial: it is parsed as
                            // decimal, written as lowercase hex with at least two digits, and then
                            // passed through both library conversions. Every other id gets the
                            // cleaned serial back unchanged.
                            if (GlobalVariables.ID_CONDOMINIO == 1048 ||
                                GlobalVariables.ID_CONDOMINIO == 737 ||
                                GlobalVariables.ID_CONDOMINIO == 1446 ||
                                GlobalVariables.ID_CONDOMINIO == 635 ||
                                GlobalVariables.ID_CONDOMINIO == 132
                                )
                            {
                                long resultCard = long.Parse(serialTxt);
                                resultCard = IntegradorLib.ConverterDeWiegandControlId(IntegradorLib.ConverterParaWiegand(resultCard.ToString("x2")));

                                return resultCard.ToString();
                            }
                            else
                                return serialTxt;
                        }
                    }
                    // CADASTRADORA
                    else
                    {
                        // Caso o serial for menor ou igual 8 converte para CONTROL ID ASC
                        if (cadastradoraFabricante == EquipamentoFabricante.Control)
                        {
                            // When the registering device matches this manufacturer, serials of up
                            // to eight characters go straight into the Wiegand conversion. Longer
                            // ones are first parsed as decimal and written as hex, and Int32.Parse
                            // throws for ten-digit values above 2147483647.
                            if (serialTxt.Length <= 8)
                            {
                                long resultCard = IntegradorLib.ConverterDeWiegandControlId(IntegradorLib.ConverterParaWiegand(serialTxt));
                                return resultCard.ToString();
                            }
                            else
                            {
                                int serialCard = Int32.Parse(serialTxt);
                                long resultCard = IntegradorLib.ConverterDeWiegandControlId(IntegradorLib.ConverterParaWiegand(serialCard.ToString("x2")));

                                return resultCard.ToString();
                            }
                        }
                        else
                        {
                            // Other registering manufacturers pass the serial directly to the
                            // numeric conversion, without the Wiegand step.
                            long resultCard = IntegradorLib.ConverterDeWiegandControlId(serialTxt);
                            return resultCard.ToString();
                        }
                    }
                }
                else
                    return serialTxt;
            }
            else if (GlobalVariables.CARTAO_TIPO == CartaoTipo.Linear)
            {
                // In the Linear card type, this manufacturer expects plain uppercase hex of the
                // decimal serial, e.g. "12345678" gives "BC614E".
                if (equipamentoFabricante == EquipamentoFabricante.Control)
                {
                    // Se o serialTxt for vazio, retornar vazio
                    if (string.IsNullOrWhiteSpace(serialTxt))
                        return "";
                    
                    return Convert.ToInt64(UInt32.Parse(serialTxt)).ToString("X").ToUpper();
                }
                else if (equipamentoFabricante == EquipamentoFabricante.PROXPRO)
                {
                    // This manufacturer keeps the cleaned serial, and empty input is returned as
                    // "" rather than checked.
                    return serialTxt;
                }
                else if(equipamentoFabricante == EquipamentoFabricante.Intelbras)
                {
                    // Se o serialTxt for vazio, retornar vazio
                    if (string.IsNullOrWhiteSpace(serialTxt))
                        return "";

                    // Only reader entries are converted, and the library output is not uppercased
                    // here, unlike the Condominio branches.
                    if (metodoEntrada == MetodoEntradaDispositivo.LEITORA)
                    {
                        return IntegradorLib.ConverterDeWiegand(serialTxt);
                    }
                    else
                    {
                        return serialTxt;
                    }
                }
                else if(equipamentoFabricante == EquipamentoFabricante.ControlIDRU)
                {
                    // Reader entries for biometric types with an 8-character numeric serial are
                    // converted. A non-numeric 8-character serial returns "", and every other case
                    // is only uppercased.
                    if (metodoEntrada == MetodoEntradaDispositivo.LEITORA)
                    {
                        // Controla se o serial possui 8 ou 10 caracteres, apenas caso o dispositivo for uma Biometria ou LeitoraBiometria
                        if (TipoDispositivo.Biometria == tipoDispositivo || TipoDispositivo.LeitoraBiometria == tipoDispositivo)
                        {
                            if (serialTxt.Length == 8)
                            {
                                bool resCardP = Int32.TryParse(serialTxt, out int resCard);
                                if (resCardP)
                                {
                                    return IntegradorLib.ConverterDeWiegand(serialTxt).ToUpper();
                                }
                                else
                                    return "";

                            }
                        }
                    }                    

                    return serialTxt.ToUpper();
                }
                else
                    return serialTxt;
            }

            // Reached only when CARTAO_TIPO is neither Condominio nor Linear.
            return "";
        }

        public static string GetCartaoNumero(TipoDispositivo tipoDispositivo, string serialTxt, EquipamentoFabricante equipamentoFabricante, 
            EquipamentoFabricante cadastradoraFabricante,  MetodoEntradaDispositivo? metodoEntrada)
        {
            // The card number is derived from GetSerial's hex output, so any change to its
            // formatting also changes the numbers produced here.
            string serialHexa = GetSerial(tipoDispositivo, serialTxt, equipamentoFabricante, cadastradoraFabricante, metodoEntrada);

            if (!string.IsNullOrWhiteSpace(serialHexa))
            {
                // Only the two manufacturers listed produce a card number. Others, and an empty
                // serial, return null.
                if(equipamentoFabricante == EquipamentoFabricante.Control || equipamentoFabricante == EquipamentoFabricante.ControlIDRU)
                {
                    // Short hex values get FACILITY_CODE prefixed before parsing, e.g.
                    // FACILITY_CODE "01" and "BC614E" give "01BC614E", which is 29122894. Longer
                    // values already carry the prefix and are parsed alone. UInt32.Parse throws on
                    // more than eight significant hex digits or non-hex text.
                    if (serialHexa.Length <= 6)
                    {
                        return UInt32.Parse(GlobalVariables.FACILITY_CODE + serialHexa, NumberStyles.HexNumber).ToString();
                    }
                    else
                    {
                        return UInt32.Parse(serialHexa, NumberStyles.HexNumber).ToString();
                    }
                }
            }
            
            return null;
        }

        public static string GetSerialWiegand(TipoDispositivo tipoDispositivo, string serialTxt, EquipamentoFabricante equipamentoFabricante, EquipamentoFabricante cadastradoraFabricante, MetodoEntradaDispositivo? metodoEntrada)
        {
            // Only biometric device types with one of the two manufacturers below give a value.
            // Any other combination leaves the switch and returns null.
            switch (tipoDispositivo)
            {
                case TipoDispositivo.Biometria:
                case TipoDispositivo.LeitoraBiometria:

                    // Verifica se o equipamento do Fabricante é Intelbras
                    if (equipamentoFabricante == EquipamentoFabricante.Intelbras)
                        return GetSerial(tipoDispositivo, serialTxt, equipamentoFabricante, cadastradoraFabricante, metodoEntrada);
                    // Verifica se o equipamento do Fabricante é Control
                    else if (equipamentoFabricante == EquipamentoFabricante.Control)
                        return IntegradorLib.ConverterParaWiegand(GetSerial(tipoDispositivo, serialTxt, equipamentoFabricante, cadastradoraFabricante, metodoEntrada));

                    // Reached when the manufacturer matches neither check, and falls to the null
                    // return.
                    break;
            }

            return null;
        }

        /// <summary>
        /// Only controllers keep the counter text as given. Every other device type gets the fixed
        /// "000".
        /// </summary>
        public static string GetContador(TipoDispositivo tipoDispositivo, string contadorTxt)
        {
            if(TipoDispositivo.Controladora == tipoDispositivo)
                return contadorTxt;

            return "000";
        }

        /// <summary>
        /// Método para gerar o ID virtual do dispositivo
        /// </summary>
        /// <returns></returns>
        public static long GerarIdVirtual()
        {
            // The id is only reserved once a device row using it is saved, so two calls before a
            // save return the same value.
            using (var db = new MiveMex.DB.IntegradorDbContext())
            {
                // Takes the largest non-null device_id among the condominium's devices
                // (WhereCondominioId also receives COND_PAI). With no rows, FirstOrDefault gives
                // null and GetValueOrDefault gives 0.
                long idVirtual = db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                    .Where(x => x.device_id != null)
                    .Select(x => x.device_id)
                    .OrderByDescending(x => x)
                    .FirstOrDefault().GetValueOrDefault();

                // Apenas id maior que 5000000
                return idVirtual >= 5000000 ? (idVirtual + 1) : 5000000;
            }
        }

        public static long GerarIdQrCode()
        {
            using (var db = new MiveMex.DB.IntegradorDbContext())
            {
                // Only QR code devices with ids below 10000000 count, so ids produced by the other
                // generators outside that range do not move this sequence.
                long idVirtual = db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                    .Where(x => x.device_id != null && x.tipo_id == (int)TipoDispositivo.QrCode && x.device_id < 10000000)
                    .Select(x => x.device_id)
                    .OrderByDescending(x => x)
                    .FirstOrDefault().GetValueOrDefault();

                // Apenas id maior que 5000000
                return idVirtual >= 5000000 && idVirtual < 9999999 ? (idVirtual + 1) : 5000000;
            }
        }

        public static int GerarIdBiometriaLinear()
        {
            // Linear biometric ids are taken from the 1000 to 9999 range.
            return GerarIdBiometria(1000, 10000);
        }

        public static int GerarIdBiometriaGeral()
        {
            // General biometric ids are taken from the 5000000 to 9999999 range.
            return GerarIdBiometria(5000000, 10000000);
        }

        /// <summary>
        /// Serials are stored as text, so the next id is the highest serial that parses into
        /// [inicio, fim), plus one, or inicio when none exists.
        /// </summary>
        private static int GerarIdBiometria(int inicio, int fim)
        {
            using (var db = new MiveMex.DB.IntegradorDbContext())
            {
                uint serial;
                // ToList pulls the serials into memory before the parsing lambdas run, since
                // UInt32.TryParse cannot be evaluated by the query provider.
                var idBiometria = db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                             .Where(x => (x.tipo_id == (int)TipoDispositivo.DispositivoInterfone || x.tipo_id == (int)TipoDispositivo.DispositivoBiometriaFacial) && x.serial != null && x.serial.Trim() != "")
                             .Select(x => x.serial).ToList()
                             .Where(x => {

                                 // When IP biometrics is active and any listed biometric uses a
                                 // virtual card, serials are read as hex, otherwise as decimal.
                                 // Serials that fail the chosen parse are dropped, e.g. "3E8"
                                 // counts as 1000 in hex mode and is ignored in decimal mode.
                                 if (GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(y => y.CartaoVirtual))
                                     return UInt32.TryParse(x, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out serial);
                                 else                                     
                                        return UInt32.TryParse(x, out serial);

                             })
                             .Select(x => {
                                 // Must use the same hex or decimal choice as the filter above, or
                                 // Parse would throw on serials that filter accepted.
                                 if (GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(y => y.CartaoVirtual))
                                     return UInt32.Parse(x, NumberStyles.HexNumber);
                                 else                                     
                                     return UInt32.Parse(x);
                             })
                             .Where(x => x >= inicio && x < fim)
                             .Select(x => x)
                             .OrderByDescending(x => x)
                             .FirstOrDefault();

                // Apenas id maior que 1000(Dispositivo linear) ou maior que 5000000 (Dispositivo driver) os demais está reservado
                return idBiometria >= inicio ? (int)(idBiometria + 1) : inicio;
            }
        }

        /// <summary>
        /// Returns null for null, empty or whitespace names.
        /// </summary>
        public static string GerarIdentificadorPrimeiroUltimoNome(string nome)
        {
            if (String.IsNullOrWhiteSpace(nome))
                return null;

            // Remove os caracteres especiais e faz o SPLIT do nome
            string[] arrayNome = nome.Replace("-", "").Split(' ');

            // Nome
            string nomeIdentificador;

            // Caso o nome tenha apenas um nome
            if (arrayNome.Length == 1)
                nomeIdentificador = arrayNome[0];
            // Caso o nome tenha mais que 1 nome
            else if (arrayNome.Length >= 2)
                nomeIdentificador = arrayNome[0] + " " + (arrayNome[arrayNome.Length - 1]);
            else
                return null;

            //Remove os acentos do nome
            nomeIdentificador = Util.RemoverAcentos(nomeIdentificador);

            // Converte o nome em UpperCase (CAIXA ALTA)
            nomeIdentificador = nomeIdentificador.ToUpper();

            return nomeIdentificador;
        }

        /// <summary>
        /// Unlike the first and last name variant, this keeps the whole name, hyphens and spaces
        /// included, and only removes accents and uppercases.
        /// </summary>
        public static string GerarIdentificador(string nome)
        {
            if (String.IsNullOrWhiteSpace(nome))
                return null;

            //Remove os acentos do nome
            string nomeIdentificador = Util.RemoverAcentos(nome);

            // Converte o nome em UpperCase (CAIXA ALTA)
            nomeIdentificador = nomeIdentificador.ToUpper();

            return nomeIdentificador;
        }       


        /// <summary>
        /// Output is the hex serial with its byte order reversed, followed by FACILITY_CODE unless
        /// that setting is "0". Text that is neither an Int32 nor hex is returned unchanged, and an
        /// exception, such as a null input reaching ToString, is logged to the console and yields
        /// null.
        /// </summary>
        public static string GetSerialXpe(string serialInserido)
        {
            try
            {
                if (Int32.TryParse(serialInserido, out _))
                {
                    int valor = Int32.Parse(serialInserido);                   
                    // Negative numbers give their 32-bit two's complement form, e.g. "-1" becomes
                    // "FFFFFFFF".
                    string hexadecimal = valor.ToString("X");
                    // An odd-length value gets a leading zero so the pair-swapping loop always
                    // reads whole bytes.
                    if (hexadecimal.Length % 2 != 0)
                        hexadecimal = "0" + hexadecimal;

                    int comprimento = hexadecimal.Length;
                    char[] reverso = new char[comprimento];

                    // Copies two-character pairs from the end toward the front: "305419896" is
                    // "12345678" in hex and becomes "78563412".
                    for (int i = 0; i < comprimento; i += 2)
                    {
                        reverso[i] = hexadecimal[comprimento - i - 2];
                        reverso[i + 1] = hexadecimal[comprimento - i - 1];
                    }

                    string FACILITY_CODE = "";

                    if (GlobalVariables.FACILITY_CODE != "0")
                    {
                        FACILITY_CODE = GlobalVariables.FACILITY_CODE;
                    }

                    string resultadoReverso = new string(reverso);
                    return resultadoReverso + FACILITY_CODE;
                }
                else
                {

                    // Accepts only hex digits, so input with letters from G to Z, or with any
                    // separator, skips conversion and is returned unchanged.
                    bool isValidHex = System.Text.RegularExpressions.Regex.IsMatch(serialInserido.ToString(), @"\A\b[0-9a-fA-F]+\b\Z");


                    if(isValidHex )
                    {
                        string hexadecimal = serialInserido.ToUpper();

                        // For this condominium id, hex input is only uppercased and neither
                        // reversed nor given the facility code.
                        if (GlobalVariables.ID_CONDOMINIO == 1254)
                        {
                            return hexadecimal;
                        }

                        // The hex path mirrors the decimal path: "ABC" is padded to "0ABC" and
                        // reversed to "BC0A" before FACILITY_CODE is appended.
                        if (hexadecimal.Length % 2 != 0)
                            hexadecimal = "0" + hexadecimal;

                        int comprimento = hexadecimal.Length;
                        char[] reverso = new char[comprimento];

                        for (int i = 0; i < comprimento; i += 2)
                        {
                            reverso[i] = hexadecimal[comprimento - i - 2];
                            reverso[i + 1] = hexadecimal[comprimento - i - 1];
                        }

                        string FACILITY_CODE = "";

                        if (GlobalVariables.FACILITY_CODE != "0")
                        {
                            FACILITY_CODE = GlobalVariables.FACILITY_CODE;
                        }

                        string resultadoReverso = new string(reverso);
                        return resultadoReverso + FACILITY_CODE;
                    }
                    else
                        return serialInserido;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao converter para hexadecimal: " + ex.Message);
            }

            // Reached only after an exception has been caught and logged.
            return null;
        }
    }
}
