/*
 * Calls the plug-in's conversion and NFS-e number helpers and the static FunGenericas helpers
 * directly, with no web service running. Samples come from Amostras and are changed one field at a
 * time to reach other branches. SAMPLE is a prestador that has configuration and 99999999000191
 * has none, so comparing the two shows that shortening the NFS-e number depends on that
 * configuration.
 */
using System.Xml;
using Funcoes;
using nfsetipos;
using Xunit;
using static plugin_fintel_juizdefora_rtc.Tests.Amostras;

namespace plugin_fintel_juizdefora_rtc.Tests
{
    /// <summary>
    /// The rules the operations rest on: the lot conversion, the NFS-e number forms and the
    /// configurator.
    /// </summary>
    public class RegrasTests
    {
        private const string SAMPLE = "11222333000181";
        private readonly plugins.plugin_fintel_juizdefora_rtc plugin = new plugins.plugin_fintel_juizdefora_rtc();

        [Fact]
        public void ConverteEnviarLoteRpsEnvio_leva_cada_variante_do_grupo_IBSCBS()
        {
            // The sample's three RPS carry one variant each: a recipient with a national address,
            // a recipient abroad identified by NIF, and a recipient with a no-NIF code and no
            // address.
            nfse_fintel_rtc.tcDeclaracaoPrestacaoServico[] rps = plugin.ConverteEnviarLoteRpsEnvio(Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml")).LoteRps.ListaRps;
            nfse_fintel_rtc.TCRTCInfoIBSCBS nacional = rps[0].InfDeclaracaoPrestacaoServico.IBSCBS;
            nfse_fintel_rtc.TCRTCInfoIBSCBS exterior = rps[1].InfDeclaracaoPrestacaoServico.IBSCBS;
            nfse_fintel_rtc.TCRTCInfoIBSCBS semNif = rps[2].InfDeclaracaoPrestacaoServico.IBSCBS;

            Assert.Equal("rps1", rps[0].InfDeclaracaoPrestacaoServico.Id);
            Assert.Equal(nfse_fintel_rtc.TSRTCIndFinal.Item1, nacional.indFinal);
            Assert.Equal(nfse_fintel_rtc.TSRTCIndFinal.Item1, exterior.indFinal);
            Assert.Equal(nfse_fintel_rtc.TSRTCTpEnteGov.Item1, semNif.tpEnteGov);
            // XmlSerializer writes an optional value-type member only when its matching Specified
            // flag is true, so these flags decide whether tpEnteGov reaches the XML.
            Assert.True(semNif.tpEnteGovSpecified);
            Assert.False(exterior.tpEnteGovSpecified);
            Assert.Single(nacional.gRefNFSe.Items);

            Assert.IsType<nfse_fintel_rtc.TCEnderNac>(nacional.dest.end.Item);
            Assert.Equal("US", ((nfse_fintel_rtc.TCEnderExt)exterior.dest.end.Item).cPais);
            Assert.Equal(nfse_fintel_rtc.ItemChoiceType1.NIF, exterior.dest.ItemElementName);
            Assert.Equal(nfse_fintel_rtc.TSCodNaoNIF.Item1, semNif.dest.Item);
            Assert.Null(semNif.dest.end);

            nfse_fintel_rtc.TCRTCListaDoc[] documentos = nacional.valores.gReeRepRes;
            // ToString("d") gives the enum's underlying number, so this checks the numeric code
            // rather than the member name.
            Assert.Equal("1", ((nfse_fintel_rtc.TCRTCListaDocDFe)documentos[0].Item).tipoChaveDFe.ToString("d"));
            Assert.Equal(nfse_fintel_rtc.TSRTCTpReeRepRes.Item01, documentos[0].tpReeRepRes);
            Assert.Equal(nfse_fintel_rtc.TSCodNaoNIF.Item2, documentos[1].fornec.Item);
            Assert.IsType<nfse_fintel_rtc.TCRTCListaDocOutro>(documentos[2].Item);
            Assert.Equal("12.5", documentos[2].vlrReeRepRes);
            Assert.Equal("10.5", nacional.valores.trib.gIBSCBS.gDif.pDifUF);
            Assert.Equal("000001", nacional.valores.trib.gIBSCBS.gTribRegular.cClassTribReg);
            Assert.Null(exterior.valores.gReeRepRes);

            Assert.Equal("2496", rps[1].InfDeclaracaoPrestacaoServico.Servico.CodigoPais);
            Assert.Equal("2496", rps[1].InfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais);
            Assert.Null(rps[0].InfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais);
            Assert.Equal("00000000000000", rps[2].InfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item);

            BeltaroEnviarLoteRpsEnvio incompleto = Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml");
            // With IBSCBS removed from RPS 2 and valores removed from RPS 3, conversion still
            // produces an IBSCBS with a valores object. It leaves trib and dest null where the
            // source had none, and RPS 3 keeps its no-NIF code.
            incompleto.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.IBSCBS = null;
            incompleto.EnviarLoteRpsEnvio.LoteRps.ListaRps[2].InfDeclaracaoPrestacaoServico.IBSCBS.valores = null;
            rps = plugin.ConverteEnviarLoteRpsEnvio(incompleto).LoteRps.ListaRps;
            Assert.Null(rps[1].InfDeclaracaoPrestacaoServico.IBSCBS.dest);
            Assert.Null(rps[1].InfDeclaracaoPrestacaoServico.IBSCBS.valores.trib);
            Assert.Null(rps[2].InfDeclaracaoPrestacaoServico.IBSCBS.valores.trib);
            Assert.Equal(nfse_fintel_rtc.TSCodNaoNIF.Item1, rps[2].InfDeclaracaoPrestacaoServico.IBSCBS.dest.Item);
        }

        [Fact]
        public void Numeros_da_nfse_perdem_o_prefixo_ao_ir_e_voltar_da_cidade()
        {
            BeltaroConsultarNfseEnvio faixa = Le<BeltaroConsultarNfseEnvio>("ConsultarNfse.xml");
            // 2026100, 2026000100 and 202612345000000100 all come out as 100, and 00000000042 as
            // 42, whether the number is set on a query range, set on a cancellation or passed to
            // retornaNumeroNfse.
            faixa.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = "2026100";
            BeltaroCancelarNfseEnvio cancelamento = Le<BeltaroCancelarNfseEnvio>("CancelarNfse.xml");
            cancelamento.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = "2026000100";

            Assert.Equal("100", plugin.ConverteConsultarNfseEnvio(faixa).Faixa.NumeroNfseInicial);
            Assert.Equal("3", plugin.ConverteConsultarNfseEnvio(faixa).Faixa.NumeroNfseFinal);
            Assert.Equal("100", plugin.ConverteCancelarNfseEnvio(cancelamento).Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            Assert.Equal("100", plugin.retornaNumeroNfse("202612345000000100"));
            Assert.Equal("42", plugin.retornaNumeroNfse("00000000042"));
        }

        [Fact]
        public void Configurador_responde_pelo_prestador_e_nulo_para_o_desconhecido()
        {
            // UsaProtocoloTLS is read for the configured prestador; an unknown key or an unknown
            // CNPJ gives null.
            Assert.Equal("sim", FunGenericas.BuscaComplementosConfigurador(SAMPLE, "UsaProtocoloTLS"));
            Assert.Null(FunGenericas.BuscaComplementosConfigurador(SAMPLE, "Inexistente"));
            Assert.Null(FunGenericas.BuscaComplementosConfigurador("99999999000191", "UsaProtocoloTLS"));
            // This parameter is on only for SAMPLE, the prestador whose NFS-e numbers
            // MontaCompNfse shortens below.
            Assert.True(FunGenericas.CarregaParamNumeroNotaPrefeitura(SAMPLE));
            Assert.False(FunGenericas.CarregaParamNumeroNotaPrefeitura("99999999000191"));
        }

        [Fact]
        public void MontaCompNfse_traz_a_nota_para_o_namespace_abrasf_e_encurta_o_numero_so_com_o_parametro()
        {
            string daCidade = "<Nfse xmlns=\"http://nfse.pjf.mg.gov.br/Arquivos/nfseV202.xsd\"><InfNfse><Numero>202612345000000100</Numero><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>7</Numero></IdentificacaoRps></Rps></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse>";
            // The same city note, number 202612345000000100 with RPS 7, is wrapped once for a
            // prestador with the parameter and once for one without it.
            XmlDocument comParametro = Xml(FunGenericas.MontaCompNfse(daCidade, SAMPLE));
            XmlDocument semParametro = Xml(FunGenericas.MontaCompNfse(daCidade, "99999999000191"));

            Assert.Equal("CompNfse", comParametro.DocumentElement.LocalName);
            // Only the InfNfse Numero is shortened, from 202612345000000100 to 100; the RPS number
            // 7 stays, and without the parameter both numbers stay as received.
            Assert.Equal(new[] { "100", "7" }, Textos(comParametro, "Numero"));
            Assert.Equal(new[] { "202612345000000100", "7" }, Textos(semParametro, "Numero"));
            // GetElementsByTagName("*") includes the root, so the CompNfse wrapper and every moved
            // element must be in the ABRASF namespace.
            foreach (XmlElement elemento in comParametro.GetElementsByTagName("*"))
                Assert.Equal("http://www.abrasf.org.br/nfse.xsd", elemento.NamespaceURI);
        }
    }
}
