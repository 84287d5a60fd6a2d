/*
 * Drives a native fingerprint reader: it lists and opens readers, lights the LED, captures images,
 * extracts and packs feature templates, and matches templates one-to-one or one-to-many. Instance
 * methods use the reader index kept by a successful ConectarDispositivo, so that call comes first
 * and DesconectarDispositivo last. Images and features pass through static Win32 buffers that
 * every caller shares, so results are cloned before they are returned. For enrolment, part 1 is
 * captured into feature A and part 2 into feature B before GerarFeature packs both into a
 * temporary file, which GetAnvArray reads back.
 */
using MiveMex.Model;
using OA99_PLUS_DEMO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Integrador
{
    public class BiometriaController
    {
        /// <summary>
        /// The native call fills the buffer with one 128-byte name per reader and returns how many
        /// it wrote, so 1024 bytes holds eight names. A zero or negative count gives an empty list,
        /// and each string keeps whatever padding fills its slot.
        /// </summary>
        public static List<string> ProcurarDispositivos()
        {
            List<string> listDispostivos = new List<string>();
            byte[] buffer = new byte[1024];
            int result = Win32.AvzFindDevice(buffer);
            for (int i = 0; i < result; i++)
            {
                listDispostivos.Add(Encoding.Default.GetString(buffer, i * (128), 128));
            }
            return listDispostivos;
        }

        private short indexDispositivo;

        public bool ConectarDispositivo(short indexDispositivo)
        {
            // A zero result means the reader opened. The index is stored only then, so a failed
            // attempt leaves the previous index (0 at first) in use.
            UInt32 result = Win32.AvzOpenDevice(indexDispositivo, 0);
            if (result == 0)
            {
                this.indexDispositivo = indexDispositivo;
                return true;
            }
            return false;
        }

        public void DesconectarDispositivo()
        {
            Win32.AvzCloseLED(indexDispositivo);
            Win32.AvzCloseDevice(indexDispositivo);
        }

        public void LigarLedDispositivo()
        {
           
            Win32.AvzOpenLED(indexDispositivo);
        }

        public byte[] CapturarDigital()
        {
            ushort time = 0;
            Win32.AvzGetImage(Convert.ToInt16(indexDispositivo), Win32.gpImage, ref time);

            // The capture overwrites the shared gpImage buffer, so the copy keeps this result from
            // changing on the next capture.
            return (byte[])Win32.gpImage.Clone();
        }



        /// <summary>
        /// Saves the capture as a BMP at path and returns the raw bytes and the loaded image. For
        /// part 1 or 2 it also returns the feature extracted into the matching shared slot; any
        /// other part leaves Feature unset.
        /// </summary>
        public BiometriaLinear CapturarDigital(string path, byte biometriaParte)
        {
            // Chance o path se necessário
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Delete(path);

            ushort time = 0;
            Win32.AvzGetImage(Convert.ToInt16(indexDispositivo), Win32.gpImage, ref time);

            Win32.AvzSaveHueBMPFile(path, Win32.gpImage);

            // Re-saving into memory lets the file-backed image be disposed at once, so the BMP on
            // disk is not held open; the returned image depends on the memory stream.
            Image origImage = Image.FromFile(path);

            MemoryStream memoryStream = new MemoryStream();

            origImage.Save(memoryStream, ImageFormat.Bmp);
            origImage.Dispose();

            // Save leaves the stream at its end, so without the rewind FromStream would read no
            // data.
            memoryStream.Position = 0;
            Image image = Image.FromStream(memoryStream);

            var biometria = new BiometriaLinear();
            biometria.DigitalBytes = (byte[])Win32.gpImage.Clone();
            biometria.DigitalImage = image;

            if (biometriaParte == 1)
            {
                Win32.AvzProcess(Win32.gpImage, Win32.gpFeatureA, Win32.gpBin, 1, 1, 94);
                biometria.Feature = (byte[])Win32.gpFeatureA.Clone();
            }
            else if (biometriaParte == 2)
            {
                Win32.AvzProcess(Win32.gpImage, Win32.gpFeatureB, Win32.gpBin, 1, 1, 94);
                biometria.Feature = (byte[])Win32.gpFeatureB.Clone();
            }
            return biometria;
        }

        /// <summary>
        /// Writes only the first size bytes to the temporary file, but returns the whole shared
        /// buffer itself, not a copy, so a later pack changes it.
        /// </summary>
        public byte[] GerarFeature()
        {
            ushort size = Win32.AvzPackFeature(Win32.gpFeatureA, Win32.gpFeatureB, Win32.gpFeatureBuf1);

            using (BinaryWriter writer = new BinaryWriter(File.Open(GlobalVariables.BIOMETRIA_TEMP_PATH_FEATURE, FileMode.Create)))
            {
                writer.Write(Win32.gpFeatureBuf1, 0, size);
            }

            return Win32.gpFeatureBuf1;

        }

        public static byte[][] UnpackFeature(byte[] packedFeature)
        {
            byte[] gpFeatureA = new byte[256];
            byte[] gpFeatureB = new byte[256];

            Win32.AvzUnpackFeature(packedFeature, gpFeatureA, gpFeatureB);

            return new byte[][] { gpFeatureA, gpFeatureB };
        }

        public static byte[] GetAnvArray()
        {
            // FileMode.Open throws if GerarFeature has not written the file yet.
            using (BinaryReader reader = new BinaryReader(File.Open(GlobalVariables.BIOMETRIA_TEMP_PATH_FEATURE, FileMode.Open)))
            {
                int index = 0;
                int length = (int)reader.BaseStream.Length;
                byte[] array = new byte[length];

                while (index < length)
                {
                    short readInSinByte = (sbyte)reader.ReadByte();
                    array[index] = (byte)readInSinByte;
                    index++;
                }

                return array;
            }
        }

        /// <summary>
        /// Takes raw images rather than features: each becomes its own local 256-byte feature, and
        /// a zero match result means they agree.
        /// </summary>
        public bool CompararDigitais(byte[] digital1, byte[] digital2)
        {
            byte[] gpFeatureA = new byte[256];
            byte[] gpFeatureB = new byte[256];

            Win32.AvzProcess(digital1, gpFeatureA, Win32.gpBin, 1, 1, 94);
            Win32.AvzProcess(digital2, gpFeatureB, Win32.gpBin, 1, 1, 94);

            int result = Win32.AvzMatch(gpFeatureA, gpFeatureB, 9, 60);

            return result == 0;
        }

        public static bool CompararMultiplasDigitais(byte[] feature, List<byte[]> listFeatures)
        {
            // Holds up to 10000 templates of 256 bytes; template n starts at offset n*256.
            var digitaisArray = new byte[256 * 10000];
            uint count = 0;

            foreach (var digital in listFeatures)
            {
                // The count goes up after the copy, so the first template lands at offset 0.
                for (var i = 0; i < 256; i++)
                {
                    digitaisArray[(count * 256) + i] = digital[i];
                }
                count++;
            }
            // Only the first count templates are searched, and any non-negative result counts as a
            // match.
            int result = Win32.AvzMatchN(feature, digitaisArray, count, 9, 60);
            return result >= 0;
        }

        /// <summary>
        /// First byte as a rounded percentage of 42: 21 gives 50, 10 gives 23.8, which rounds to
        /// 24, and 63 gives 150. A null feature gives null.
        /// </summary>
        public static int? CalcularQualidade(byte[] feature)
        {
            if (feature == null)
                return null;
            decimal max_LIMIT = 42;
            decimal calculo = Math.Round((feature[0] / max_LIMIT) * 100, MidpointRounding.AwayFromZero);
            return (int)calculo;
        }
        #region Funções para converReader
        /// <summary>
        /// Undoes UnpackTemplate_338_To_360: DB DC becomes C0 again and DB DD becomes DB. A DB is
        /// dropped and only sets the flag, and the final C0 is left out of the pass.
        /// </summary>
        public static ushort PackTemplate_360_To_338(byte[] bufOrigem, ref byte[] bufDestino)
        {
            // Tamanho padrão do buffer de entrada deve ser 360 bytes. 
            if (bufOrigem.Length < 359)
                return 0;

            // Primeira e última posição do buffer de entrada deve conter o separador 0xC0.
            if (bufOrigem[0] != 0xc0 || bufOrigem[bufOrigem.Length - 1] != 0xc0)
                return 0;

            ushort cont = 0;
            ushort i;
            byte bTemp = 0;
            bool lFlag = false;
            byte[] template = new byte[512];
            byte[] bufTemp = new byte[512];

            for (i = 0; i < bufOrigem.Length; i++)
                bufTemp[i] = bufOrigem[i];

            for (i = 0; i < bufOrigem.Length - 1; i++)
            {
                bTemp = bufTemp[i];
                if (bTemp == 0xdb) //// DB
                {
                    lFlag = true;
                }
                else if (bTemp == 0xdc) ////DC
                {
                    if (lFlag)
                    {
                        lFlag = false;

                        template[cont++] = 0xc0;
                    }
                    else
                    {
                        template[cont++] = 0xdc;
                    }
                }
                else if (bTemp == 0xdd) //// DD
                {
                    if (lFlag)
                    {
                        lFlag = false;

                        template[cont++] = 0xdb;
                    }
                    else
                    {
                        template[cont++] = 0xdd;
                    }
                }
                else
                {
                    template[cont++] = bTemp;
                }
            }

            // Aqui inicia-se a compressao do template 
            for (i = 0; i < 338 / 2; i++)  //// Metade bytes do fingerData[]
                bufDestino[i] = template[i + 8];

            // The first 169 data bytes follow the 8-byte header. The second half starts at 188:
            // that is 8 + 169, plus 2 checksum bytes, plus C0 C0, plus the 7-byte second header.
            for (i = 0; i < 338 / 2; i++) //// Metade restante de bytes do fingerData[]
                bufDestino[i + 338 / 2] = template[i + 360 / 2 + 8];

            // The unescaped length without the final C0, so a frame with no escapes gives 359.
            return cont;
        }



        /// <summary>
        /// Transforma a digital de 338 bytes para no modo mais longo 360 bytes
        /// </summary>
        /// <param name="bufOrigem"></param>
        /// <param name="bufDestino">coloque um tamanho  maior de 360 y menor de 512 por exemplo 500 </param>
        /// <returns>tamanho de bytes (para 360)</returns>
        public static ushort UnpackTemplate_338_To_360(byte[] bufOrigem, ref byte[] bufDestino)
        {
            //// Tamanho padrão do buffer de entrada deve ser 338 bytes. 
            if (bufOrigem.Length != 338)
                return 0;
            ushort cont = 0;
            ushort i;
            // checksum0 adds the first 169 data bytes to the header bytes 0x02 and 0xA9 (169), and
            // checksum1 adds the rest to 0x08 and 0xA9. Both are 16 bits, written high byte first.
            ushort checksum0 = 0;
            ushort checksum1 = 0;

            for (i = 0; i < bufOrigem.Length / 2; i++)
                checksum0 = (ushort)(checksum0 + bufOrigem[i]);
            checksum0 = (ushort)(checksum0 + 2);

            for (i = (ushort)(bufOrigem.Length / 2); i < bufOrigem.Length; i++)
                checksum1 = (ushort)(checksum1 + bufOrigem[i]);
            checksum1 = (ushort)(checksum1 + 8);

            checksum0 = (ushort)(checksum0 + 169);
            checksum1 = (ushort)(checksum1 + 169);

            // Layout is C0, a 7-byte header, the first half, checksum0, C0 C0, a 7-byte header,
            // the second half, checksum1 and C0: 360 bytes when nothing is escaped.
            bufDestino[cont++] = 0xc0;
            bufDestino[cont++] = 0x02;
            bufDestino[cont++] = 0x00;
            bufDestino[cont++] = 0x00;
            bufDestino[cont++] = 0x00;
            bufDestino[cont++] = 0x00;
            bufDestino[cont++] = 0x00;
            bufDestino[cont++] = 0xa9;

            for (i = 0; i < bufOrigem.Length; i++)
            {
                if (i == bufOrigem.Length / 2)
                {
                    bufDestino[cont++] = (byte)(checksum0 >> 8);
                    bufDestino[cont++] = (byte)(checksum0 >> 0);
                    bufDestino[cont++] = 0xc0;
                    bufDestino[cont++] = 0xc0;
                    bufDestino[cont++] = 0x08;
                    bufDestino[cont++] = 0x00;
                    bufDestino[cont++] = 0x00;
                    bufDestino[cont++] = 0x00;
                    bufDestino[cont++] = 0x00;
                    bufDestino[cont++] = 0x00;
                    bufDestino[cont++] = 0xa9;
                }

                // C0 and DB data bytes become two-byte escapes, each adding one byte beyond 360.
                // Checksum bytes go out unescaped.
                if (bufOrigem[i] == 0xc0)
                {
                    bufDestino[cont++] = 0xdb;
                    bufDestino[cont++] = 0xdc;
                }
                else if (bufOrigem[i] == 0xdb)
                {
                    bufDestino[cont++] = 0xdb;
                    bufDestino[cont++] = 0xdd;
                }
                else
                {
                    bufDestino[cont++] = bufOrigem[i];
                }
            }

            bufDestino[cont++] = (byte)(checksum1 >> 8);
            bufDestino[cont++] = (byte)(checksum1 >> 0);
            bufDestino[cont++] = 0xc0;
            return cont;
        }
        #endregion
    }
}
