/*
 * The generic request classes that the host reads with XmlSerializer and hands to every plug-in,
 * plus reply classes shaped like the city's. Each operation has a Beltaro wrapper, the root that
 * the host's XML file must carry, holding the ABRASF-shaped request; sending also carries service
 * complements. No type declares a namespace, so the host's XML uses none. Most groups match the
 * city layout field for field, but the IBS/CBS group keeps codes as text and some values as
 * decimals, and a few fields and flags exist on one side only.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

// The generic NFS-e model that the host hands to every plug-in. The host reads it with
// XmlSerializer, so choices and optional values follow the same conventions as the city layouts.
namespace nfsetipos
{
    /// <summary>
    /// Root of the host's send file: BeltaroEnviarLoteRpsEnvio, whose first child,
    /// EnviarLoteRpsEnvio, holds the lot.
    /// </summary>
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        /// <summary>
        /// A bare array: XmlSerializer reads a ComplementoServicos element whose items are named
        /// tcComplementoServico, each holding a Servico.
        /// </summary>
        public tcComplementoServico[] ComplementoServicos;
    }

    public class tcComplementoServico
    {
        public tcDadosServico Servico;
    }

    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class tcLoteRps
    {
        /// <summary>
        /// No DataType here, so the host may give any text, while the city type marks it
        /// nonNegativeInteger.
        /// </summary>
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int QuantidadeRps;
        /// <summary>
        /// Read from a ListaRps element with one Rps child per declaration.
        /// </summary>
        [XmlArrayItem("Rps")]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public string versao;
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// On reading, ItemElementName is set from the element found, Cnpj or Cpf, so a plug-in can
        /// tell which document Item holds.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        [XmlElement(DataType = "date")]
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public object Intermediario;
        /// <summary>
        /// Has no counterpart in the city's declaration type, which goes from Intermediario
        /// straight to RegimeEspecialTributacao.
        /// </summary>
        public object ConstrucaoCivil;
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
        /// <summary>
        /// Read as text codes into tcIBSCBS; the city type holds enums instead.
        /// </summary>
        public tcIBSCBS IBSCBS;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
        public sbyte Status;
        public tcIdentificacaoRps RpsSubstituido;
        [XmlAttribute]
        public string Id;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        /// <summary>
        /// sbyte: text outside -128 to 127, or text that is not a number, makes deserialization
        /// fail.
        /// </summary>
        public sbyte Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public sbyte ResponsavelRetencao;
        /// <summary>
        /// Exists only in the generic model; the city's tcDadosServico always writes
        /// ResponsavelRetencao.
        /// </summary>
        [XmlIgnore]
        public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string CodigoNbs;
        public string Discriminacao;
        /// <summary>
        /// No Specified flag, so an absent element reads as 0.
        /// </summary>
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        [XmlIgnore]
        public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        public string Uf;
        /// <summary>
        /// An int with its own flag here; the city address keeps CodigoPais as text with no flag.
        /// </summary>
        public int CodigoPais;
        [XmlIgnore]
        public bool CodigoPaisSpecified;
        public string Cep;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    /// <summary>
    /// The IBS/CBS group. Coded values are kept as text, with or without the "Item" prefix.
    /// </summary>
    public class tcIBSCBS
    {
        public string finNFSe;
        public string indFinal;
        public string cIndOp;
        public string tpOper;
        public tcGRefNFSe gRefNFSe;
        public string tpEnteGov;
        public string indDest;
        public tcDest dest;
        public tcValoresIBSCBS valores;
    }

    public class tcGRefNFSe
    {
        /// <summary>
        /// One refNFSe element per entry, directly under gRefNFSe.
        /// </summary>
        [XmlElement("refNFSe")]
        public List<string> refNFSe;
    }

    public class tcDest
    {
        /// <summary>
        /// cNaoNIF is read as a string here, while the city's TCRTCInfoDestAdq needs a TSCodNaoNIF
        /// value for that choice.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlElement("NIF", typeof(string))]
        [XmlElement("cNaoNIF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;
        /// <summary>
        /// Shared by tcDest and tcFornec; on reading, it records which of the four element names
        /// held Item.
        /// </summary>
        [XmlIgnore]
        public tcTipoDocumentoIdentificacao ItemElementName;
        public string xNome;
        public tcEnd end;
        public string fone;
        public string email;
    }

    public class tcEnd
    {
        /// <summary>
        /// The element name picks the type that is read: endNac gives a tcEndNac, endExt a
        /// tcEndExt.
        /// </summary>
        [XmlElement("endNac", typeof(tcEndNac))]
        [XmlElement("endExt", typeof(tcEndExt))]
        public object Item;
        public string xLgr;
        public string nro;
        public string xCpl;
        public string xBairro;
    }

    public class tcEndNac
    {
        public string cMun;
        public string CEP;
    }

    public class tcEndExt
    {
        public string cPais;
        public string cEndPost;
        public string xCidade;
        public string xEstProvReg;
    }

    public class tcValoresIBSCBS
    {
        /// <summary>
        /// A class holding a List of documentos elements; it reads the same gReeRepRes/documentos
        /// nesting that the city type writes through XmlArrayItem.
        /// </summary>
        public tcGReeRepRes gReeRepRes;
        public tcTrib trib;
    }

    public class tcGReeRepRes
    {
        [XmlElement("documentos")]
        public List<tcDocumentos> documentos;
    }

    public class tcDocumentos
    {
        /// <summary>
        /// The national-document choice is named chaveDFe in the host's XML, while the city layout
        /// names that element dFeNacional; ItemElementName records which of the three was read.
        /// </summary>
        [XmlElement("chaveDFe", typeof(tcDFeNacional))]
        [XmlElement("docFiscalOutro", typeof(tcDocFiscalOutro))]
        [XmlElement("docOutro", typeof(tcDocOutro))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;
        [XmlIgnore]
        public tcDocumentosChoiceType ItemElementName;
        public tcFornec fornec;
        /// <summary>
        /// Only the date part is read; an absent element leaves DateTime.MinValue.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime dtEmiDoc;
        [XmlElement(DataType = "date")]
        public DateTime dtCompDoc;
        public string tpReeRepRes;
        public string xTpReeRepRes;
        /// <summary>
        /// A decimal here and text in the city layout; an absent element reads as 0.
        /// </summary>
        public decimal vlrReeRepRes;
    }

    /// <summary>
    /// The member names match the XmlElement names above, which is how XmlSerializer pairs each
    /// name with its member.
    /// </summary>
    [XmlType(IncludeInSchema = false)]
    public enum tcDocumentosChoiceType
    {
        chaveDFe,
        docFiscalOutro,
        docOutro,
    }

    public class tcDFeNacional
    {
        public string tipoChaveDFe;
        public string xTipoChaveDFe;
        public string chaveDFe;
    }

    public class tcDocFiscalOutro
    {
        public string cMunDocFiscal;
        public string nDocFiscal;
        public string xDocFiscal;
    }

    public class tcDocOutro
    {
        public string nDoc;
        public string xDoc;
    }

    public class tcFornec
    {
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlElement("NIF", typeof(string))]
        [XmlElement("cNaoNIF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public tcTipoDocumentoIdentificacao ItemElementName;
        public string xNome;
    }

    [XmlType(IncludeInSchema = false)]
    public enum tcTipoDocumentoIdentificacao
    {
        CNPJ,
        CPF,
        NIF,
        cNaoNIF,
    }

    public class tcTrib
    {
        public tcGIBSCBS gIBSCBS;
    }

    public class tcGIBSCBS
    {
        public string CST;
        public string cClassTrib;
        public string cCredPres;
        public tcGTribRegular gTribRegular;
        public tcGDif gDif;
    }

    public class tcGTribRegular
    {
        public string CSTReg;
        public string cClassTribReg;
    }

    public class tcGDif
    {
        /// <summary>
        /// Decimals with no flags: absent percentages read as 0, and the city type holds them as
        /// text.
        /// </summary>
        public decimal pDifUF;
        public decimal pDifMun;
        public decimal pDifCBS;
    }

    /// <summary>
    /// Wrapper root of the host's lot query file; the other Beltaro classes below follow the same
    /// pattern for their operations.
    /// </summary>
    public class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    public class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    public class BeltaroConsultarNfseEnvio
    {
        /// <summary>
        /// The NFS-e query goes by number range, Faixa, with a page number.
        /// </summary>
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        public int Pagina;
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        /// <summary>
        /// Range bounds are text, with no numeric check on reading.
        /// </summary>
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    public class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        /// <summary>
        /// No Specified flag here, so an absent code reads as 0; the city request adds
        /// CodigoCancelamentoSpecified so it can be left out.
        /// </summary>
        public sbyte CodigoCancelamento;
        [XmlAttribute]
        public string Id;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    public class ListaMensagemRetorno
    {
        public tcMensagemRetorno[] MensagemRetorno;
    }

    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }

    public class ListaMensagemRetornoLote
    {
        public tcMensagemRetornoLote[] MensagemRetorno;
    }

    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string Codigo;
        public string Mensagem;
    }

    public class tcInfNfse
    {
        public string Id;
        public string Numero;
        public string CodigoVerificacao;
        public DateTime DataEmissao;
        /// <summary>
        /// NfseSubstituida and OutrasInformacoes exist only in this generic form.
        /// </summary>
        public string NfseSubstituida;
        public string OutrasInformacoes;
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        public bool ValorCreditoSpecified;
        /// <summary>
        /// The provider's address as a plain tcEndereco, where the city reply type has a
        /// tcDadosPrestador holding identification and address.
        /// </summary>
        public tcEndereco EnderecoPrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    public class tcValoresNfse
    {
        public decimal BaseCalculo;
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        public bool AliquotaSpecified;
        public decimal ValorIss;
        public bool ValorIssSpecified;
        public decimal ValorLiquidoNfse;
    }

    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }
}
