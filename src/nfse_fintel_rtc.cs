/*
 * Classes that XmlSerializer turns into the city's request XML, plus reply classes of the same
 * shape. Each of the five request roots is bound to the ABRASF namespace. The nested types set
 * element names, and their field order sets element order, so reordering fields changes the XML.
 * Optional values use the XxxSpecified pattern. Where an element can take one of several names,
 * either a choice-identifier enum or the runtime type of an object field picks the name. Coded
 * values in the IBS/CBS group are enums, and their XmlEnum text is what gets written.
 */
using System;
using System.Xml.Serialization;

// Juiz de Fora city layout: ABRASF 2.02 with the IBS/CBS group of the national NFS-e layout,
// as XmlSerializer writes it to nfse_fintel_juizdefora_rtc.xsd.
namespace nfse_fintel_rtc
{
    /// <summary>
    /// Root of the send request: serializing with typeof(EnviarLoteRpsEnvio) writes
    /// EnviarLoteRpsEnvio in the ABRASF namespace, and a null LoteRps leaves the root empty.
    /// </summary>
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class tcLoteRps
    {
        /// <summary>
        /// Kept as a string, so lot numbers longer than any C# integer type still fit.
        /// </summary>
        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// An int with no Specified flag, so it is always written, 0 when unset.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// Written as a ListaRps element holding one Rps element per array entry; a null array
        /// leaves ListaRps out.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
        /// <summary>
        /// Id and versao become attributes of LoteRps rather than child elements; a null string
        /// leaves the attribute out.
        /// </summary>
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public string versao;
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// The element name follows ItemElementName, not the value: Item "123" with ItemElementName
        /// Cpf is written as &lt;Cpf&gt;123&lt;/Cpf&gt;. Left unset, ItemElementName is Cnpj, the
        /// enum's first member.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// Only the serializer uses this enum, to choose the element name; IncludeInSchema false keeps
    /// it out of any schema exported from these types.
    /// </summary>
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
        /// <summary>
        /// DataType date writes only the date part of the DateTime, as yyyy-MM-dd; the time is
        /// dropped.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        /// <summary>
        /// Declared as object, so it has no fixed shape here; a null value leaves the element out.
        /// </summary>
        public object Intermediario;
        /// <summary>
        /// Written only when RegimeEspecialTributacaoSpecified is true; a value of 0 with the flag
        /// false produces no element.
        /// </summary>
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        /// <summary>
        /// sbyte holds -128 to 127; this code and IncentivoFiscal have no Specified flag, so they
        /// are always written, 0 by default.
        /// </summary>
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
        /// <summary>
        /// The IBS/CBS group from the national layout, written after the ABRASF fields because of
        /// its place in the field order; a null reference omits the whole group.
        /// </summary>
        public TCRTCInfoIBSCBS IBSCBS;
        [XmlAttribute]
        public string Id;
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
        [XmlElement(DataType = "nonNegativeInteger")]
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        /// <summary>
        /// Has no Specified flag in this layout, so it is always written, 0 when unset, while the
        /// generic model can mark it absent.
        /// </summary>
        public sbyte ResponsavelRetencao;
        public string ItemListaServico;
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string CodigoNbs;
        public string Discriminacao;
        /// <summary>
        /// Always written; MunicipioIncidencia below appears only when its flag is set.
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
        /// <summary>
        /// The only value in this group that is always written; each other decimal appears only
        /// when its Specified flag is true. Decimals are written in the invariant culture and keep
        /// their scale, e.g. 1500.50m as 1500.50.
        /// </summary>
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
        /// <summary>
        /// CodigoMunicipio needs CodigoMunicipioSpecified; CodigoPais below is text with no flag,
        /// while the generic address holds it as an int.
        /// </summary>
        public int CodigoMunicipio;
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        public string Uf;
        public string CodigoPais;
        public string Cep;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    /// <summary>
    /// finNFSe, indFinal and indDest have no Specified flag and are always written; tpOper and
    /// tpEnteGov appear only with their flags set.
    /// </summary>
    public class TCRTCInfoIBSCBS
    {
        /// <summary>
        /// TSRTCFinNFSe has a single member, so this element is always written as 0.
        /// </summary>
        public TSRTCFinNFSe finNFSe;
        public TSRTCIndFinal indFinal;
        public string cIndOp;
        public TSRTCTpOper tpOper;
        [XmlIgnore]
        public bool tpOperSpecified;
        public TCRTCInfoIBSCBSGRefNFSe gRefNFSe;
        public TSRTCTpEnteGov tpEnteGov;
        [XmlIgnore]
        public bool tpEnteGovSpecified;
        public TSRTCIndDest indDest;
        public TCRTCInfoDestAdq dest;
        public TCRTCInfoValoresIBSCBS valores;
    }

    public class TCRTCInfoIBSCBSGRefNFSe
    {
        /// <summary>
        /// XmlElement on an array writes one refNFSe element per entry directly inside gRefNFSe,
        /// with no extra wrapper.
        /// </summary>
        [XmlElement("refNFSe")]
        public string[] Items;
    }

    public class TCRTCInfoDestAdq
    {
        /// <summary>
        /// Object choice: CNPJ, CPF and NIF take a string Item and cNaoNIF a TSCodNaoNIF value.
        /// ItemElementName picks the name and must match the value's type, or serialization fails.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlElement("NIF", typeof(string))]
        [XmlElement("cNaoNIF", typeof(TSCodNaoNIF))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;
        [XmlIgnore]
        public ItemChoiceType1 ItemElementName;
        public string xNome;
        public TCEndereco end;
        public string fone;
        public string email;
    }

    public class TCEndereco
    {
        /// <summary>
        /// No choice identifier: Item's runtime type picks the element name, so a TCEnderNac is
        /// written as endNac and a TCEnderExt as endExt.
        /// </summary>
        [XmlElement("endNac", typeof(TCEnderNac))]
        [XmlElement("endExt", typeof(TCEnderExt))]
        public object Item;
        public string xLgr;
        public string nro;
        public string xCpl;
        public string xBairro;
    }

    public class TCEnderNac
    {
        public string cMun;
        public string CEP;
    }

    public class TCEnderExt
    {
        public string cPais;
        public string cEndPost;
        public string xCidade;
        public string xEstProvReg;
    }

    public class TCRTCInfoValoresIBSCBS
    {
        /// <summary>
        /// Written as gReeRepRes holding one documentos element per array entry.
        /// </summary>
        [XmlArrayItem("documentos", IsNullable = false)]
        public TCRTCListaDoc[] gReeRepRes;
        public TCRTCInfoTributosIBSCBS trib;
    }

    public class TCRTCListaDoc
    {
        /// <summary>
        /// Picked by runtime type as in TCEndereco; a TCRTCListaDocDFe is written as dFeNacional.
        /// </summary>
        [XmlElement("dFeNacional", typeof(TCRTCListaDocDFe))]
        [XmlElement("docFiscalOutro", typeof(TCRTCListaDocFiscalOutro))]
        [XmlElement("docOutro", typeof(TCRTCListaDocOutro))]
        public object Item;
        public TCRTCListaDocFornec fornec;
        [XmlElement(DataType = "date")]
        public DateTime dtEmiDoc;
        [XmlElement(DataType = "date")]
        public DateTime dtCompDoc;
        public TSRTCTpReeRepRes tpReeRepRes;
        public string xTpReeRepRes;
        /// <summary>
        /// Kept as text in this layout, so the value is written exactly as set; the generic model
        /// carries it as a decimal.
        /// </summary>
        public string vlrReeRepRes;
    }

    public class TCRTCListaDocDFe
    {
        public TSRTCTipoChaveDFe tipoChaveDFe;
        public string xTipoChaveDFe;
        public string chaveDFe;
    }

    public class TCRTCListaDocFiscalOutro
    {
        public string cMunDocFiscal;
        public string nDocFiscal;
        public string xDocFiscal;
    }

    public class TCRTCListaDocOutro
    {
        public string nDoc;
        public string xDoc;
    }

    public class TCRTCListaDocFornec
    {
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlElement("NIF", typeof(string))]
        [XmlElement("cNaoNIF", typeof(TSCodNaoNIF))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;
        [XmlIgnore]
        public ItemChoiceType2 ItemElementName;
        public string xNome;
    }

    public class TCRTCInfoTributosIBSCBS
    {
        public TCRTCInfoTributosSitClas gIBSCBS;
    }

    public class TCRTCInfoTributosSitClas
    {
        public string CST;
        public string cClassTrib;
        public string cCredPres;
        public TCRTCInfoTributosTribRegular gTribRegular;
        public TCRTCInfoTributosDif gDif;
    }

    public class TCRTCInfoTributosTribRegular
    {
        public string CSTReg;
        public string cClassTribReg;
    }

    public class TCRTCInfoTributosDif
    {
        /// <summary>
        /// Text here, while the generic tcGDif holds these percentages as decimals.
        /// </summary>
        public string pDifUF;
        public string pDifMun;
        public string pDifCBS;
    }

    public enum TSRTCFinNFSe
    {
        [XmlEnum("0")] Item0,
    }

    public enum TSRTCIndFinal
    {
        [XmlEnum("0")] Item0,
        [XmlEnum("1")] Item1,
    }

    /// <summary>
    /// Item1 = 1 makes each member's number equal its XML text, e.g. Item3 is 3 and is written as
    /// 3.
    /// </summary>
    public enum TSRTCTpOper
    {
        [XmlEnum("1")] Item1 = 1,
        [XmlEnum("2")] Item2,
        [XmlEnum("3")] Item3,
        [XmlEnum("4")] Item4,
        [XmlEnum("5")] Item5,
    }

    public enum TSRTCTpEnteGov
    {
        [XmlEnum("1")] Item1 = 1,
        [XmlEnum("2")] Item2,
        [XmlEnum("3")] Item3,
        [XmlEnum("4")] Item4,
    }

    public enum TSRTCIndDest
    {
        [XmlEnum("0")] Item0,
        [XmlEnum("1")] Item1,
    }

    public enum TSCodNaoNIF
    {
        [XmlEnum("0")] Item0,
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2,
    }

    /// <summary>
    /// Item9 = 9 skips 4 to 8, so casting 4 to this enum gives a value with no XmlEnum, and
    /// serializing it fails.
    /// </summary>
    public enum TSRTCTipoChaveDFe
    {
        [XmlEnum("1")] Item1 = 1,
        [XmlEnum("2")] Item2,
        [XmlEnum("3")] Item3,
        [XmlEnum("9")] Item9 = 9,
    }

    /// <summary>
    /// Number and text differ in width: Item01 is 1 but is written as 01, and Item99 is 99.
    /// </summary>
    public enum TSRTCTpReeRepRes
    {
        [XmlEnum("01")] Item01 = 1,
        [XmlEnum("02")] Item02,
        [XmlEnum("03")] Item03,
        [XmlEnum("04")] Item04,
        [XmlEnum("99")] Item99 = 99,
    }

    /// <summary>
    /// Has the same members as ItemChoiceType2; each choice field has its own enum, this one for
    /// TCRTCInfoDestAdq and the other for TCRTCListaDocFornec.
    /// </summary>
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType1
    {
        CNPJ,
        CPF,
        NIF,
        cNaoNIF,
    }

    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType2
    {
        CNPJ,
        CPF,
        NIF,
        cNaoNIF,
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        /// <summary>
        /// The page number; always written, 0 when unset.
        /// </summary>
        public int Pagina;
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroNfseInicial;
        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroNfseFinal;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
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
        public sbyte CodigoCancelamento;
        /// <summary>
        /// The generic tcInfPedidoCancelamento has no such flag, so here the code is written only
        /// when this is set.
        /// </summary>
        [XmlIgnore]
        public bool CodigoCancelamentoSpecified;
        [XmlAttribute]
        public string Id;
    }

    public class tcIdentificacaoNfse
    {
        [XmlElement(DataType = "nonNegativeInteger")]
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    // Reply types: only the plug-in's reply converters read them.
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
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        public bool ValorCreditoSpecified;
        public tcDadosPrestador PrestadorServico;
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

    public class tcDadosPrestador
    {
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        public tcEndereco Endereco;
    }

    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }
}
