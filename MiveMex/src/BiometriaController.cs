/*
 * Wraps a fingerprint reader reached through the static Win32 calls: it lists and opens a device,
 * captures images, turns them into features, packs two features into one template and compares
 * features. Every call works on buffers held by Win32 (gpImage, gpFeatureA, gpFeatureB,
 * gpFeatureBuf1, gpBin), so results are cloned before they are returned. The order that works is
 * to capture part 1, then capture part 2, then call GerarFeature, whose packed bytes GetAnvArray
 * later reads back from the temp file. The two Template methods convert between a framed, escaped
 * 360-byte template and a plain 338-byte one.
 */
using MiveMex.Model;
using OA99_PLUS_DEMO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MiveMex
{
    public class BiometriaController
    {

        /// <summary>
        /// Set only by a successful ConectarDispositivo. Until then it holds the default 0, so
        /// every other method addresses device 0.
        /// </summary>
        private Int16 indexDispositivo;

        public static List<string> ProcurarDispositivos()
        {

            List<string> listaDispositivos = new List<string>();

            // The device list arrives as fixed 128-byte slots, so 1024 bytes hold at most 8 names.
            // Each string keeps whatever padding fills its slot.
            byte[] datos = new byte[1024];
            Int32 dispositivosEncontradas = Win32.AvzFindDevice(datos);
            for (int i = 0; i < dispositivosEncontradas; i++)
            {
                listaDispositivos.Add(System.Text.Encoding.Default.GetString(datos, (i * 128), 128));
            }
            return listaDispositivos;
        }

        public bool ConectarDispositivo(Int16 indexDispositivo)
        {
            // A return of 0 counts as success, and only then is the index stored for later calls.
            if (Win32.AvzOpenDevice(indexDispositivo, 0) == 0)
            {
                this.indexDispositivo = indexDispositivo;
                return true;
            } else
            {
                return false;
            }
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

            ushort dataLen = 0;

            // The image goes into the shared gpImage and dataLen is not read afterwards. The clone
            // keeps the returned array from changing on the next capture.
            Win32.AvzGetImage(Convert.ToInt16(indexDispositivo), Win32.gpImage, ref dataLen);

            return (byte[])Win32.gpImage.Clone();

        }

        public BiometriaLinear CapturarDigital(string path, byte biometriaParte)
        {
            // Criando diretório caso não exista
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // removendo arquivo biometria temporário passado caso já tenha sido criado
            File.Delete(path);

            ushort dataLen = 0;

            Win32.AvzGetImage(Convert.ToInt16(indexDispositivo), Win32.gpImage, ref dataLen);

            //salvando imagem capturada em disco físico
            Win32.AvzSaveHueBMPFile(path, Win32.gpImage);

            // Armazenando a imagem em memória para poder remover do disco

            Image imagemCarregadaDisco = Image.FromFile(path);
            // Image.FromFile keeps the file locked until it is disposed. Copying into memory and
            // disposing releases the file so the next call's File.Delete can remove it.
            var ms = new MemoryStream();
            imagemCarregadaDisco.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            imagemCarregadaDisco.Dispose();


            ms.Position = 0;
            Image imagemCarregada;
            using (Image imagemStream = Image.FromStream(ms))
            {
                // An image from FromStream needs its stream kept open. Copying it into a new
                // Bitmap lets the stream be closed.
                imagemCarregada = new Bitmap(imagemStream);
            }
            ms.Close();


            BiometriaLinear biometria = new BiometriaLinear();
            biometria.DigitalBytes = (byte[])Win32.gpImage.Clone();
            biometria.DigitalImage = imagemCarregada;

            // Part 1 fills gpFeatureA and part 2 fills gpFeatureB, which are the two inputs
            // GerarFeature packs. Any other value leaves Feature unset.
            if (biometriaParte == 1)
            {
                Win32.AvzProcess(Win32.gpImage, Win32.gpFeatureA, Win32.gpBin, 1, 1, 94);
                biometria.Feature = (byte[])Win32.gpFeatureA.Clone();
            } else if (biometriaParte == 2) {
                Win32.AvzProcess(Win32.gpImage, Win32.gpFeatureB, Win32.gpBin, 1, 1, 94);
                biometria.Feature = (byte[])Win32.gpFeatureB.Clone();
            }

            return biometria;
        }

        public byte[] GerarFeature()
        {
            // packNum is the packed length. Only that many bytes go to the file, which
            // FileMode.Create overwrites.
            ushort packNum = Win32.AvzPackFeature(Win32.gpFeatureA, Win32.gpFeatureB, Win32.gpFeatureBuf1);

            using (BinaryWriter binaryWriter1 = new BinaryWriter(File.Open(GlobalVariables.BIOMETRIA_TEMP_PATH_FEATURE, FileMode.Create)))
            {
                binaryWriter1.Write(Win32.gpFeatureBuf1, 0, packNum);
            }

            // The shared buffer itself is returned at full length, with no clone. The exact packed
            // bytes are the ones GetAnvArray reads from the file.
            return Win32.gpFeatureBuf1;
        }

        public static byte[][] UnpackFeature(byte[] packedFeature)
        {
            byte[] featureA = new byte[256];
            byte[] featureB = new byte[256];

            Win32.AvzUnpackFeature(packedFeature, featureA, featureB);

            return new byte[][] { featureA, featureB };
        }

        public static byte[] GetAnvArray()
        {
            // FileMode.Open throws if GerarFeature has not yet written the file.
            using (BinaryReader binaryReader = new BinaryReader(File.Open(GlobalVariables.BIOMETRIA_TEMP_PATH_FEATURE, FileMode.Open)))
            {
                int i = 0, length = (int)binaryReader.BaseStream.Length;
                byte[] bArrayRetorno = new byte[length];
                for (i = 0; i < length; i++)
                {
                    bArrayRetorno[i] = binaryReader.ReadByte();
                }
                
                return bArrayRetorno;
            }
        }

        public bool CompararDigitais(byte[] digital1, byte[] digital2)
        {
            byte[] Desc_Dedo = new byte[256];
            byte[] Desc_Dedo2 = new byte[256];
            // Both inputs are raw images, not features. Each is turned into a 256-byte feature
            // here, with gpBin used as scratch.
            Win32.AvzProcess(digital1, Desc_Dedo, Win32.gpBin, 1, 1, 94);
            Win32.AvzProcess(digital2, Desc_Dedo2, Win32.gpBin, 1, 1, 94);

            // A result of 0 is counted as a match.
            uint retorno = Win32.AvzMatch(Desc_Dedo, Desc_Dedo2, 9, 60);

            return retorno == 0;
        }

        public static bool CompararMultiplasDigitais(byte[] feature, List<byte[]> listFeatures)
        {
            // Holds up to 10000 features of 256 bytes. Only the first 256 bytes of each list entry
            // are copied, so a shorter entry, or more than 10000 entries, throws
            // IndexOutOfRangeException.
            byte[] Desc_Dedo2 = new byte[2560000];
            uint count = 0u;
            foreach (byte[] bytes in listFeatures)
            {
                // The counter is incremented after the copy, so the first feature lands at offset
                // 0; with 3 features the data fills bytes 0 to 767.
                for (int x = 0; x < 256; x++)
                {
                    Desc_Dedo2[(int)(count * 256u) + x] = bytes[x];
                }
                count += 1u;
            }
            // Any non-negative result counts as a match against some entry.
            return Win32.AvzMatchN(feature, Desc_Dedo2, count, 9, 60) >= 0;
        }



        public static int? CalcularQualidade(byte[] feature)
        {
            if (feature == null)
            {
                return null;
            }
            else
            {
                // The first byte is scaled so that 42 gives 100, rounded half away from zero. For
                // example, 21 gives 50 and 10 gives 23.81, which rounds to 24. Bytes above 42 give
                // more than 100.
                return (int)Math.Round((feature[0] / 42m) * 100, MidpointRounding.AwayFromZero);
            }

        }

        public static ushort PackTemplate_360_To_338(byte[] bufOrigem, ref byte[] bufDestino)
        {
            // The input must open and close with the 0xC0 frame byte, otherwise the method returns
            // 0.
            if (bufOrigem.Length < 359) return 0;
            if (bufOrigem[0] != 0xc0 || bufOrigem[bufOrigem.Length - 1] != 0xc0) return 0;

            ushort nDestinationIndex = 0;

            ushort index;

            byte bTemp = 0;
            bool escapePendente = false;

            byte[] bufTemp = new byte[512];
            byte[] bufSource = new byte[512];
            for (index = 0; index < bufOrigem.Length; index++)
                bufSource[index] = bufOrigem[index];

            // Removes the escaping while stopping before the closing 0xC0. 0xDB 0xDC becomes 0xC0
            // and 0xDB 0xDD becomes 0xDB. A 0xDB is never copied itself; it only changes how the
            // next 0xDC or 0xDD is read.
            for (index = 0; index < bufOrigem.Length - 1; index++)
            {
                bTemp = bufSource[index];
                if (bTemp == 0xDB)
                {
                    escapePendente = true;
                    continue;
                }
                if (bTemp == 0xDC)
                {
                    if (escapePendente)
                    {
                        escapePendente = false;
                        bufTemp[nDestinationIndex++] = 0xC0;
                    }
                    else
                    {
                        bufTemp[nDestinationIndex++] = 0xDC;
                    }
                    continue;
                }
                if (bTemp == 0xDD)
                {
                    if (escapePendente)
                    {
                        escapePendente = false;
                        bufTemp[nDestinationIndex++] = 0xDB;
                    }
                    else
                    {
                        bufTemp[nDestinationIndex++] = 0xDD;
                    }
                    continue;
                }

                bufTemp[nDestinationIndex++] = bTemp;
            }

            // In the unescaped frame, the first 169-byte block follows an 8-byte header at offset
            // 8. The second follows the first block, 2 sum bytes, a 0xC0 and another 8-byte
            // header: 8+169+2+1+8 = 188. bufDestino must hold 338 bytes.
            for (index = 0; index < 169; index++)
                bufDestino[index] = bufTemp[index + 8];

            for (index = 0; index < 169; index++)
                bufDestino[index + 169] = bufTemp[index + 188];

            // Returns the unescaped length, not 338.
            return nDestinationIndex;
        }


        public static ushort UnpackTemplate_338_To_360(byte[] bufOrigem, ref byte[] bufDestino)
        {
            ushort nDestinationIndex = 0;
            ushort index;

            ushort tempA = 0;
            ushort tempB = 0;

            byte[] bufTemp = new byte[512];
            byte[] bufSource = new byte[512];

            if (bufOrigem.Length != 338)
                return 0;

            // The 16-bit sums wrap on overflow. Each also adds its header's second and last bytes:
            // 0x02 or 0x08, plus 0xA9 = 169.
            for (index = 0; index < bufOrigem.Length / 2; index++)
                tempA += bufOrigem[index];
            tempA += 2;

            for (index = (ushort)(bufOrigem.Length / 2); index < bufOrigem.Length; index++)
                tempB += bufOrigem[index];
            tempB += 8;
            tempA += 169;
            tempB += 169;

            //Make the N-TEMPLATE image
            bufDestino[nDestinationIndex++] = 0xC0;
            bufDestino[nDestinationIndex++] = 0x02;
            bufDestino[nDestinationIndex++] = 0x00;
            bufDestino[nDestinationIndex++] = 0x00;
            bufDestino[nDestinationIndex++] = 0x00;
            bufDestino[nDestinationIndex++] = 0x00;
            bufDestino[nDestinationIndex++] = 0x00;
            // Each header is 8 bytes: 0xC0, a block number, five zeros and the block length 0xA9 =
            // 169.
            bufDestino[nDestinationIndex++] = 0xA9;

            for (index = 0; index < bufOrigem.Length; index++)
            {
                if (index == bufOrigem.Length / 2)
                {
                    // When the second half starts, this closes the first block with its sum
                    // written high byte first, followed by 0xC0, and then opens the second header.
                    // The sum and header bytes are written unescaped.
                    bufDestino[nDestinationIndex++] = (byte)((tempA >> 8) & 0x00FF);
                    bufDestino[nDestinationIndex++] = (byte)((tempA >> 0) & 0x00FF);
                    bufDestino[nDestinationIndex++] = (byte)(0xC0);
                    bufDestino[nDestinationIndex++] = 0xC0;
                    bufDestino[nDestinationIndex++] = 0x08;
                    bufDestino[nDestinationIndex++] = 0x00;
                    bufDestino[nDestinationIndex++] = 0x00;
                    bufDestino[nDestinationIndex++] = 0x00;
                    bufDestino[nDestinationIndex++] = 0x00;
                    bufDestino[nDestinationIndex++] = 0x00;
                    bufDestino[nDestinationIndex++] = 0xA9;
                }

                // Data bytes 0xC0 and 0xDB each become two bytes. With no such bytes the output is
                // 360 long, so bufDestino must be at least 360 plus one byte per escape.
                if (bufOrigem[index] == 0xC0)
                {
                    bufDestino[nDestinationIndex++] = 0xDB;
                    bufDestino[nDestinationIndex++] = 0xDC;
                    continue;
                }
                if (bufOrigem[index] == 0xDB)
                {
                    bufDestino[nDestinationIndex++] = 0xDB;
                    bufDestino[nDestinationIndex++] = 0xDD;
                    continue;
                }

                bufDestino[nDestinationIndex++] = bufOrigem[index];
            }


            bufDestino[nDestinationIndex++] = (byte)((tempB >> 8) & 0x00FF);
            bufDestino[nDestinationIndex++] = (byte)((tempB >> 0) & 0x00FF);
            bufDestino[nDestinationIndex++] = (byte)0xC0;

            // Returns the escaped length that was written.
            return nDestinationIndex;
        }
    }
}
