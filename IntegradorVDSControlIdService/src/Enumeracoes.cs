namespace IntegradorVDSControlIdService
{
    /// <summary>
    /// Credential kinds a ZKTeco terminal reports or holds, valued as the dispositivo tipo_id of the
    /// same credential (card 3, fingerprint 5, password 7, face 11).
    /// </summary>
    public enum CredencialTipo
    {
        Cartao = 3,
        Biometria = 5,
        Senha = 7,
        Facial = 11
    }

    /// <summary>
    /// Receptor number that a passage is recorded under; Intelbras events all come in on receptor 1.
    /// </summary>
    public enum ModoPassagem
    {
        ENTRADA = 1
    }

    /// <summary>
    /// Bravas event name codes the service acts on.
    /// </summary>
    public enum TipoEventoBravas
    {
        LIBERARPASSAGEM = 4,
        BIOMETRIAOK = 7,
        USUARIOIDENTIFICADO = 9
    }

    /// <summary>
    /// Credential type recorded with a Bravas event, valued as the dispositivo tipo_id
    /// (MiveMex.Enumeration.TipoDispositivo); a monitored event names no credential.
    /// </summary>
    public enum DispositivoIntegradorTipo
    {
        Biometria = (int)MiveMex.Enumeration.TipoDispositivo.BIOMETRIA,
        Visitante = (int)MiveMex.Enumeration.TipoDispositivo.CARTAO_VISITANTE,
        Monitoramento = (int)MiveMex.Enumeration.TipoDispositivo.NAO_DEFINIDO
    }

    /// <summary>
    /// Receptor number of a Bravas event: they all arrive on the controller's internal receptor 1.
    /// </summary>
    public enum OrigemTipo
    {
        Interno = 1
    }
}
