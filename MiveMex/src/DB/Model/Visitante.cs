using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Spatial;
using MiveMex.DB.Persistence.Repositories;
using MiveMex.Support;

namespace MiveMex.DB.Model
{
    /// <summary>
    /// [VdsVWVisitante]
    /// 
    /// Visitantes
    /// </summary>
    public class Visitante
    {
        /// <summary>
        /// Chave primaria local
        /// </summary>
        [Key]
        public int id_local { get; set; }

        /// <summary>
        /// Chave primária
        /// </summary>
        [Index(IsUnique = true)]
        public int? visitante { get; set; }

        /// <summary>
        /// ID do condomínio ao qual o visitante pertence
        /// </summary>
        public int condominio_id { get; set; }

        /// <summary>
        /// [vdsVWVisitanteNome]
        /// 
        /// Nome
        /// </summary>
        public string nome { get; set; }

        /// <summary>
        /// Nome em maiusculo para realizar a busca, sem acentuação
        /// Nome que é classificado, tratado para realizar a busca no banco de dados
        /// </summary>
        public string nome_busca { get; set; }

        /// <summary>
        /// [vdsVWVisitanteFoto]
        /// 
        /// Foto
        /// </summary>
        public string foto { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDocumento]
        /// 
        /// Documento
        /// </summary>
        public string documento { get; set; }

        /// <summary>
        /// Enum dos documentos de identidade
        /// LogManager.TipoDocumentoIdentidadeColumns
        /// 
        /// Documento Tipo
        /// </summary>
        public string documento_tipo { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDocumentoUF]
        /// [string]
        /// 
        /// Documento UF
        /// </summary>
        [ForeignKey("documento_uf")]
        public string documento_uf_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'documento_uf_id' com Estado
        /// Local
        /// </summary>
        public virtual Estado documento_uf { get; set; }

        /// <summary>
        /// [vdsVWVisitantePais]
        /// [string]
        /// 
        /// Pais
        /// </summary>
        [ForeignKey("pais")]
        public string pais_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'pais_id' com Pais
        /// Local
        /// </summary>
        public virtual Pais pais { get; set; }

        /// <summary>
        /// [vdsVWVisitanteUltimaVisitaCondominio]
        ///
        /// Última Visita (chave estrangeira 'ultima_visita_unidade_id')
        /// </summary>
        [ForeignKey("ultima_visita_unidade")]
        public int? ultima_visita_unidade_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'ultima_visita_unidade_id' com ObjetoLocal
        /// </summary>
        public virtual Unidade ultima_visita_unidade { get; set; }

        /// <summary>
        /// Condomínio onde o visitante fez a última visita
        /// </summary>
        public int? ultima_visita_condominio_id { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEmpresa]
        /// 
        /// Empresa
        /// </summary>
        public string empresa { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTelefone1]
        /// 
        /// Telefone
        /// </summary>
        public string telefone1 { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTelefone2]
        /// 
        /// Telefone 2
        /// </summary>
        public string telefone2 { get; set; }

        /// <summary>
        /// [vdsVWVisitanteVisitanteTipo]
        /// 
        /// Tipo (chave estrangeira 'visitante_tipo_id')
        /// </summary>
        public int? visitante_tipo_id { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEmail]
        /// 
        /// E-mail
        /// </summary>
        public string email { get; set; }

        /// <summary>
        /// [vdsVWVisitanteObsMorador]
        /// 
        /// Observação Morador
        /// </summary>
        public string obs_morador { get; set; }

        /// <summary>
        /// [vdsVWVisitanteObsPortaria]
        /// 
        /// Observação Portaria
        /// </summary>
        public string obs_portaria { get; set; }

        /// <summary>
        /// [vdsVWVisitanteAtivo]
        /// [1|0]
        ///
        /// Ativo
        /// </summary>
        public bool? ativo { get; set; }

        /// <summary>
        /// Autoriza o uso de veiculo particular
        /// </summary>
        public bool? autoriza_veiculo { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDentroCondominio]
        /// [1|0]
        ///
        /// Dentro do Cond.
        /// </summary>
        public bool? dentro_condominio { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDataInsert]
        /// 
        /// Cadastro
        /// </summary>
        public DateTime dt_insert { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDataUpdate]
        /// 
        /// Alteração
        /// </summary>
        public DateTime? dt_update { get; set; }

        /// <summary>
        /// Sincronizado com o milatia
        /// true|false
        ///
        /// Sincronizado
        /// </summary>
        public bool sincronizado { get; set; }

        /// <summary>
        /// [vdsVWVisitanteVeiculoMarcaModelo]
        /// [string]
        /// 
        /// Marca/Modelo do veículo
        /// </summary>
        public string veiculo_marca_modelo { get; set; }

        /// <summary>
        /// [vdsVWVisitanteVeiculoCor]
        /// [string]
        /// 
        /// Cor do veículo
        /// </summary>
        public string veiculo_cor { get; set; }

        /// <summary>
        /// [vdsVWVisitanteVeiculoPlaca]
        /// [string]
        /// 
        /// Placa do veículo
        /// </summary>
        public string veiculo_placa { get; set; }

        /// <summary>
        /// Empresa (cadastro em pessoa)
        /// ID do cadastro na pessoa
        /// </summary>
        public int? pessoa { get; set; }

        /// <summary>
        /// Informação da última visita
        /// Dt iní
        /// </summary>
        public DateTime? ult_visita_dt_ini { get; set; }

        /// <summary>
        /// Informação da última visita
        /// Dt fim
        /// </summary>
        public DateTime? ult_visita_dt_fim { get; set; }

        /// <summary>
        /// Informação da última visita
        /// Finalizada
        /// </summary>
        public bool? ult_visita_finalizada { get; set; }

        /// <summary>
        /// Indica se o visitante irá interfonas ou aguarda para ser chamado
        /// </summary>
        public bool? interfonar { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDataNascimento]
        /// 
        /// Data de Nascimento
        /// </summary>
        public DateTime? dt_nascimento { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEndereco]
        /// 
        /// Endereço
        /// </summary>
        public string endereco { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEnderecoNumero]
        /// 
        /// Endereço Número
        /// </summary>
        public string endereco_numero { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEnderecoBairro]
        /// 
        /// Endereço Bairro
        /// </summary>
        public string endereco_bairro { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEnderecoCep]
        ///
        /// Endereço CEP
        /// </summary>
        public string endereco_cep { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEnderecoEstado]
        ///
        /// Endereço Estado
        /// </summary>
        public string endereco_estado { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEnderecoCidade]
        ///
        /// Endereço Cidade
        /// </summary>
        public string endereco_cidade { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEnderecoObservacao1]
        ///
        /// Endereço Observação 1
        /// </summary>
        public string endereco_observacao1 { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEnderecoObservacao2]
        /// 
        /// Endereço Observação 2
        /// </summary>
        public string endereco_observacao2 { get; set; }

        /// <summary>
        /// [vdsVWVisitanteEnderecoComplemento]
        /// 
        /// Complemento do Endereço
        /// </summary>
        public string endereco_complemento { get; set; }

        /// <summary>
        /// Galerias do visitante
        /// Local
        /// </summary>
        public virtual ICollection<Galeria> galeria { get; set; }

        /// <summary>
        /// Parameterless constructor required by Entity Framework; it skips the date check done in
        /// the full constructor.
        /// </summary>
        public Visitante() { }

        #region Construtor

        /// <summary>
        /// Server key visitante may be null for a record created locally and not yet synced;
        /// id_local is assigned by the database on insert.
        /// </summary>
        public Visitante(int? visitante, int condominio_id, string nome, string nomeBusca, string foto, string documento, string documento_tipo, string documento_uf_id, string documento_pais, int? ultima_visita_unidade_id, string empresa, string telefone1, string telefone2, int? visitante_tipo_id, string email, string obs_morador, string obs_portaria, bool? ativo, bool? autoriza_veiculo, bool? dentro_condominio, DateTime dt_insert, DateTime? dt_update, bool sincronizado, string veiculo_marca_modelo, string veiculo_cor, string veiculo_placa, int? pessoa, DateTime? ult_visita_dt_ini, DateTime? ult_visita_dt_fim, bool? ult_visita_finalizada, int? ultima_visita_condominio_id, bool? interfonar, DateTime? dt_nascimento, string endereco, string endereco_numero, string endereco_bairro, string endereco_cep, string endereco_estado, string endereco_cidade, string endereco_observacao1, string endereco_observacao2, string endereco_complemento)
        {
            this.visitante = visitante;
            this.condominio_id = condominio_id;
            this.nome = nome;
            // The parameter nomeBusca is stored as given; this constructor does not uppercase it
            // or strip accents.
            this.nome_busca = nomeBusca;
            this.foto = foto;
            this.documento = documento;
            this.documento_tipo = documento_tipo;
            this.documento_uf_id = documento_uf_id;
            // The documento_pais parameter fills pais_id, the foreign key to Pais.
            this.pais_id = documento_pais;
            this.ultima_visita_unidade_id = ultima_visita_unidade_id;
            this.empresa = empresa;
            this.telefone1 = telefone1;
            this.telefone2 = telefone2;
            this.visitante_tipo_id = visitante_tipo_id;
            this.email = email;
            this.obs_morador = obs_morador;
            this.obs_portaria = obs_portaria;
            this.ativo = ativo;
            this.autoriza_veiculo = autoriza_veiculo;
            this.dentro_condominio = dentro_condominio;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.veiculo_marca_modelo = veiculo_marca_modelo;
            this.veiculo_cor = veiculo_cor;
            this.veiculo_placa = veiculo_placa;
            this.pessoa = pessoa;
            this.ult_visita_dt_ini = ult_visita_dt_ini;
            this.ult_visita_dt_fim = ult_visita_dt_fim;
            this.ult_visita_finalizada = ult_visita_finalizada;
            this.ultima_visita_condominio_id = ultima_visita_condominio_id;
            this.interfonar = interfonar;
            this.dt_nascimento = dt_nascimento;
            this.endereco = endereco;
            this.endereco_numero = endereco_numero;
            this.endereco_bairro = endereco_bairro;
            this.endereco_cep = endereco_cep;
            this.endereco_estado = endereco_estado;
            this.endereco_cidade = endereco_cidade;
            this.endereco_observacao1 = endereco_observacao1;
            this.endereco_observacao2 = endereco_observacao2;
            this.endereco_complemento = endereco_complemento;

            // Equal start and end dates of the last visit are logged as an error but the object is
            // still built. id_local is still 0 here because it is only set after insert.
            if (this.ult_visita_dt_ini != null && this.ult_visita_dt_fim != null && this.ult_visita_dt_ini == this.ult_visita_dt_fim)
                LogManager.Add(null, Enumeration.LogTipo.danger, "Visitante com data de início e fim iguais " + this.id_local + "/" + this.visitante + " - Visitante construtor", null);
        }

        #endregion

        /// <summary>
        /// Visita em aberto
        /// </summary>
        /// <returns>false - Sem visita em aberta
        ///          true  - Com visita em aberto</returns>
        public bool VisitaEmAberto()
        {
            // A null flag counts as no open visit; only an explicit false means the last visit is
            // still open.
            if (this.ult_visita_finalizada != null)
                return this.ult_visita_finalizada == false;

            return false;
        }
    }
}
