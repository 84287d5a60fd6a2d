using System.ServiceModel.Channels;

namespace IntegradorVDSControlIdService.Support
{
    /// <summary>
    /// Entrega todo corpo como Raw (Stream), seja qual for o Content-Type: os terminais Hikvision postam
    /// application/json e application/xml em operações que leem o Stream e tratam o conteúdo.
    /// </summary>
    public class RawContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Raw;
        }
    }
}
