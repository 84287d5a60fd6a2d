namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));
        
        string IMigrationMetadata.Id
        {
            get { return "202405141832565_Initial"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "tbl_Cola_Sincronizacion",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Estado_Id = c.Int(),
                        Codigo_Peticion = c.Int(nullable: false),
                        SerieEquipo = c.String(nullable: false, maxLength: 4000),
                        SerieEquipoOrigen = c.String(maxLength: 4000),
                        Json = c.String(),
                        Intento = c.Boolean(),
                        Estado = c.Boolean(),
                        FechaIntento = c.DateTime(nullable: false),
                        Fecha_Creacion_Peticion = c.DateTime(),
                        FechaSincronizacion = c.DateTime(),
                        SincronizacionInversa = c.Boolean(nullable: false),
                        Tipo_Sincronizacion = c.Int(),
                        Cant_Intentos = c.Int(),
                        Codigo_Documento = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "tbl_Errores",
                c => new
                    {
                        Id = c.String(nullable: false, maxLength: 128),
                        ex = c.String(),
                        FechaRegistro = c.DateTime(nullable: false),
                        Referencia = c.String(),
                        TablaOrigen = c.String(maxLength: 128),
                        Sincronizacion = c.Boolean(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "tbl_Log",
                c => new
                    {
                        Id = c.String(nullable: false, maxLength: 128),
                        IdCola = c.Int(),
                        TablaOrigen = c.String(maxLength: 128),
                        Identificador = c.String(maxLength: 128),
                        FechaRegistro = c.DateTime(nullable: false),
                        MensajeWs = c.String(maxLength: 4000),
                        ObjJson = c.String(),
                        Json = c.String(),
                        MetodoTransaccion = c.String(maxLength: 128),
                        MensajeWs2 = c.String(),
                        Sincronizacion = c.Boolean(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "tbl_SincronizacionLog",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SincronizacionColaId = c.Int(nullable: false),
                        Procesado = c.Boolean(nullable: false),
                        MensajeProcesamiento = c.String(),
                        FechaProcesamiento = c.DateTime(),
                        FechaRegistro = c.DateTime(nullable: false),
                        CodigoDocumento = c.Int(),
                        CodigoPeticion = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("tbl_Cola_Sincronizacion", t => t.SincronizacionColaId)
                .Index(t => t.SincronizacionColaId);
            
            CreateTable(
                "tbl_ObjetoGlobal",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Indice = c.Int(nullable: false),
                        Tipo = c.Int(nullable: false),
                        Valor1 = c.Int(nullable: false),
                        Valor2 = c.Int(nullable: false),
                        Valor3 = c.Int(nullable: false),
                        Valor4 = c.Int(nullable: false),
                        Valor5 = c.Int(nullable: false),
                        Valor6 = c.Int(),
                        Valor7 = c.Int(),
                        FechaInsertado = c.DateTime(nullable: false),
                        FechaSincronizado = c.DateTime(),
                        FechaConfirmadoSincronizado = c.DateTime(),
                        ValorTexto1 = c.String(maxLength: 4000),
                        ValorTexto2 = c.String(maxLength: 4000),
                        peticion_id1 = c.Int(),
                        peticion_id2 = c.Int(),
                        peticion_id3 = c.Int(),
                        fechaTransaccion = c.DateTime(),
                        InfraccionTipoCodigo = c.Int(),
                        InfraccionClaseCodigo = c.Int(),
                        PapeletaSerie = c.Int(),
                        TarjetaSerie = c.Int(),
                        FechaIntento = c.DateTime(),
                        CantidadIntentos = c.Int(),
                        ErrorSincronizando = c.Boolean(),
                        GeolocalizacionNoRegularizada = c.Boolean(),
                        ImagenProcesada = c.Boolean(),
                        ImagenRetenidoAux = c.String(nullable: false, maxLength: 4000),
                        PeticionImagenRetenidoAuxRetornado = c.String(maxLength: 4000),
                        OTranspPersona_TipoDocumentoCodigo = c.Int(),
                        OTranspPersona_NumeroDocumento = c.String(maxLength: 4000),
                        OTranspPersona_Nombres = c.String(maxLength: 4000),
                        OTranspPersona_ApellidoPaterno = c.String(maxLength: 4000),
                        OTranspPersona_ApellidoMaterno = c.String(maxLength: 4000),
                        OTranspLicenciaConducir_NumeroLicencia = c.String(maxLength: 4000),
                        OTranspLicenciaConducir_CantidadIntentos = c.Int(),
                        OTranspVehiculo_Placa = c.String(maxLength: 4000),
                        OTranspVehiculo_CantidadIntentos = c.Int(),
                        OTranspPropietario_Placa = c.String(maxLength: 4000),
                        OTranspPropietario_TipoDocumentoCodigo = c.Int(),
                        OTranspPropietario_NumeroDocumento = c.String(maxLength: 4000),
                        Placa = c.String(maxLength: 4000),
                        NumeroIPVN = c.String(maxLength: 4000),
                        CoordenadaLatitud = c.String(maxLength: 4000),
                        CoordenadaLongitud = c.String(maxLength: 4000),
                        FechaInfraccion = c.DateTime(),
                        HoraInfraccion = c.String(maxLength: 4000),
                        GlobalId = c.String(maxLength: 4000),
                        CF_Infraccion_Codigo = c.Int(),
                        PermitirSoltarAr = c.Boolean(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.InfraccionTipoCodigo, name: "InfraccionTipoCodigo")
                .Index(t => new { t.InfraccionTipoCodigo, t.InfraccionClaseCodigo }, name: "InfraccionClaseCodigo");
            
            CreateTable(
                "tbl_SincronizacionServiciosError",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Peticion = c.Int(),
                        Ws_Id = c.Int(),
                        InfId = c.Int(),
                        Codigo = c.Int(),
                        Correcto = c.Boolean(),
                        Advertencia = c.Boolean(),
                        Error = c.Boolean(),
                        Excepcion = c.Boolean(),
                        UsuarioId = c.Int(),
                        FechaRegistro = c.DateTime(nullable: false),
                        Registro = c.String(maxLength: 4000),
                        RegistroIPVN = c.String(maxLength: 4000),
                        Placa = c.String(maxLength: 4000),
                        QR = c.String(),
                        Imagen = c.Binary(),
                        PeticionImagenRetenidoAuxRetornado = c.String(),
                        Latitud = c.String(maxLength: 4000),
                        Longitud = c.String(maxLength: 4000),
                        TarjetaUnica = c.Boolean(nullable: false),
                        RelIpvnId = c.Int(),
                        SincronizacionBajadaTipoId = c.Int(nullable: false),
                        Fecha_Insercion_Api = c.DateTime(),
                        Proceso_Finalizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "tbl_SincronizacionServiciosLog",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Peticion = c.Int(),
                        Ws_Id = c.Int(),
                        InfId = c.Int(),
                        Codigo = c.Int(),
                        Correcto = c.Boolean(),
                        Advertencia = c.Boolean(),
                        Error = c.Boolean(),
                        Excepcion = c.Boolean(),
                        UsuarioId = c.Int(),
                        FechaRegistro = c.DateTime(nullable: false),
                        Registro = c.String(maxLength: 4000),
                        RegistroIPVN = c.String(maxLength: 4000),
                        Placa = c.String(maxLength: 4000),
                        QR = c.String(),
                        Imagen = c.Binary(),
                        PeticionImagenRetenidoAuxRetornado = c.String(),
                        Latitud = c.String(maxLength: 4000),
                        Longitud = c.String(maxLength: 4000),
                        TarjetaUnica = c.Boolean(nullable: false),
                        RelIpvnId = c.Int(),
                        SincronizacionBajadaTipoId = c.Int(nullable: false),
                        Fecha_Insercion_Api = c.DateTime(),
                        Proceso_Finalizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "tbl_SincronizacionServiciosLogRespuesta",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PeticionId = c.Int(),
                        SincronizacionBajadaTipoId = c.Int(nullable: false),
                        Proceso_Finalizado = c.Boolean(),
                        Reenviado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "tbl_SincronizacionServicio",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Ws_Id = c.Int(),
                        PreguntarNumeroDocumentoIpvn = c.Int(),
                        Peticion = c.Int(),
                        BuscarTransportista = c.Int(),
                        ActualizarInfraccion = c.Int(),
                        Text1 = c.String(maxLength: 4000),
                        Peticion1 = c.Int(),
                        Peticion2 = c.Int(),
                        Peticion3 = c.Int(),
                        Placa = c.String(maxLength: 4000),
                        FechaRegistro = c.DateTime(nullable: false),
                        IpvnNoUnica = c.String(maxLength: 4000),
                        IpvnPersona = c.String(maxLength: 4000),
                        TicketDesconocido = c.Int(),
                        ValidarQR = c.Int(),
                        EnviarImagen = c.Int(),
                        Respuesta = c.String(maxLength: 4000),
                        Sincronizado = c.DateTime(),
                        Replanteo = c.Int(),
                        SincronizacionBajadaTipoId = c.Int(nullable: false),
                        ObtenerListaInfraccion = c.Int(),
                        PeticionBoleto_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "tbl_SincronizacionServicioDetalleDatosFiltros",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SincronizacionId = c.Int(nullable: false),
                        AperturaIpvnSerie = c.Int(nullable: false),
                        AperturaIpvnRelacionId = c.Int(nullable: false),
                        TipoFormulario = c.Int(nullable: false),
                        FormularioId = c.Int(),
                        TipoEquipo = c.Int(nullable: false),
                        Latitud = c.Int(),
                        Longitud = c.Int(),
                        PlacaVehiculo = c.Int(),
                        TipoConsulta = c.Int(nullable: false),
                        FechaRegistro = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("tbl_SincronizacionServicio", t => t.SincronizacionId)
                .Index(t => t.SincronizacionId);
            
            CreateTable(
                "tbl_Transporte_Infraccion",
                c => new
                    {
                        TI_Codigo = c.Int(nullable: false, identity: true),
                        TIP_Codigo = c.Int(nullable: false),
                        TIC_Codigo = c.Int(nullable: false),
                        TI_Placa = c.String(nullable: false, maxLength: 6),
                        TI_DocTransportista = c.String(nullable: false, maxLength: 8),
                        TI_PropietarioDocumento = c.String(nullable: false, maxLength: 8),
                        TI_Latitud = c.String(nullable: false, maxLength: 50),
                        TI_Longitud = c.String(nullable: false, maxLength: 50),
                        TI_Clasificador = c.String(nullable: false, maxLength: 50),
                        TI_CoordenadaGPS = c.String(nullable: false, maxLength: 5),
                        TI_Fecha = c.DateTime(nullable: false),
                        TI_Hora = c.String(nullable: false, maxLength: 500),
                        TI_Papeleta = c.Int(nullable: false),
                        TI_EquipoNroSerie = c.String(maxLength: 4000),
                        TI_GPSNroSerie = c.String(nullable: false, maxLength: 20),
                        TI_EstadoSincronizacionInfraccion = c.Int(nullable: false),
                        TI_EstadoSincronizacionInfraccionVehiculo = c.Int(nullable: false),
                        TI_EstadoSincronizacionInfraccionVehiculoImagenes = c.Int(nullable: false),
                        TI_EstadoSincronizacionInfraccionConductor = c.Int(nullable: false),
                        TI_SincronizacionInfraccionId = c.String(nullable: false, maxLength: 50),
                        TI_SincronizacionVehiculoId = c.String(maxLength: 50),
                        TI_SincronizacionVehiculoLicenciaId = c.String(maxLength: 50),
                        TI_SincronizacionVehiculoPropietarioId = c.String(maxLength: 50),
                        TI_SincronizacionVehiculoImagenesId = c.String(nullable: false, maxLength: 50),
                        TI_SincronizacionConductorId = c.String(nullable: false, maxLength: 50),
                        TI_SincronizacionConductorLicenciaId = c.String(nullable: false, maxLength: 50),
                        TI_FechaCarga = c.DateTime(nullable: false),
                        TI_CodigoDocumento = c.Int(nullable: false),
                        TI_Comentarios = c.String(maxLength: 500),
                        TI_CodigoPeticionIpvn = c.Int(nullable: false),
                        Peticion_Id1 = c.Int(),
                        Peticion_Id2 = c.Int(),
                        Peticion_Id3 = c.Int(),
                        TI_FechaTransaccion = c.DateTime(),
                        TI_CodigoPestanaWS = c.Int(nullable: false),
                        TI_CantIntentos = c.Int(nullable: false),
                        RegistroVDS = c.String(maxLength: 4000),
                        RegistroIPVN = c.String(maxLength: 4000),
                        Copia = c.Boolean(nullable: false),
                        PermitirSoltarAR = c.Boolean(),
                        QR = c.String(),
                        Imagen = c.Binary(),
                        Peticion_Id = c.Int(),
                        Ws_Id = c.Int(),
                        Excepcion = c.Boolean(),
                        Error = c.Boolean(),
                        Advertencia = c.Boolean(),
                        Correcto = c.Boolean(),
                        TipoServicio = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.TI_Codigo);
            
        }
        
        public override void Down()
        {
            DropForeignKey("tbl_SincronizacionServicioDetalleDatosFiltros", "SincronizacionId", "tbl_SincronizacionServicio");
            DropForeignKey("tbl_SincronizacionLog", "SincronizacionColaId", "tbl_Cola_Sincronizacion");
            DropIndex("tbl_SincronizacionServicioDetalleDatosFiltros", new[] { "SincronizacionId" });
            DropIndex("tbl_SincronizacionLog", new[] { "SincronizacionColaId" });
            DropIndex("tbl_ObjetoGlobal", "InfraccionClaseCodigo");
            DropIndex("tbl_ObjetoGlobal", "InfraccionTipoCodigo");
            DropTable("tbl_Transporte_Infraccion");
            DropTable("tbl_SincronizacionServicioDetalleDatosFiltros");
            DropTable("tbl_SincronizacionServicio");
            DropTable("tbl_SincronizacionServiciosLogRespuesta");
            DropTable("tbl_SincronizacionServiciosLog");
            DropTable("tbl_SincronizacionServiciosError");
            DropTable("tbl_ObjetoGlobal");
            DropTable("tbl_SincronizacionLog");
            DropTable("tbl_Log");
            DropTable("tbl_Errores");
            DropTable("tbl_Cola_Sincronizacion");
        }
    }
}
