using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using nfsecomum;
using nfsetipos;
using stubs;
using Xunit;
using static plugin_fintel_juizdefora_rtc.Tests.Amostras;

namespace plugin_fintel_juizdefora_rtc.Tests
{
    /// <summary>
    /// Each operation through the plug-in, called as the example host calls it, against the
    /// city's stand-in started on a free loopback port.
    /// </summary>
    public class OperacoesTests : IDisposable
    {
        private readonly IPluginSolucao plugin = new plugins.plugin_fintel_juizdefora_rtc();
        private readonly WebServicePjf cidade;
        private readonly string url;

        public OperacoesTests()
        {
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            url = "http://127.0.0.1:" + porta + "/";
            cidade = new WebServicePjf(porta);
            cidade.Inicia();
        }

        public void Dispose()
        {
            cidade.Para();
        }

        private XmlDocument EnviaLote(BeltaroEnviarLoteRpsEnvio lote, X509Certificate2 certificado)
        {
            string resposta = null;
            plugin.BeltaroEnviarLoteRps(lote, url, certificado, ref resposta);
            return Xml(resposta);
        }

        private XmlDocument ConsultaLote(string protocolo)
        {
            BeltaroConsultarLoteRpsEnvio consulta = Le<BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps.xml");
            consulta.ConsultarLoteRpsEnvio.Protocolo = protocolo;
            string resposta = null;
            plugin.BeltaroConsultarLoteRps(consulta, url, null, ref resposta);
            return Xml(resposta);
        }

        private XmlDocument ConsultaRps(BeltaroConsultarNfseRpsEnvio consulta)
        {
            string resposta = null;
            plugin.BeltaroConsultarNfseRps(consulta, url, null, ref resposta);
            return Xml(resposta);
        }

        private XmlDocument Cancela()
        {
            string resposta = null;
            plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>("CancelarNfse.xml"), url, Certificado(), ref resposta);
            return Xml(resposta);
        }

        [Fact]
        public void Versao_e_RetornaURLs_respondem()
        {
            string versao = null, producao = null, homologacao = null;
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("1", versao);
            Assert.StartsWith("https://nfse.pjf.mg.gov.br", producao);
            Assert.StartsWith("http://", homologacao);
        }

        [Fact]
        public void EnviarLoteRps_devolve_protocolo_e_sem_certificado_a_cidade_recusa()
        {
            XmlDocument assinado = EnviaLote(Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"), Certificado());
            Assert.Equal(new[] { "1" }, Textos(assinado, "Protocolo"));
            Assert.Equal(new[] { "1" }, Textos(assinado, "NumeroLote"));

            XmlDocument semAssinatura = EnviaLote(Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"), null);
            Assert.Empty(Textos(semAssinatura, "Protocolo"));
            Assert.Equal(new[] { "E160" }, Textos(semAssinatura, "Codigo"));

            BeltaroEnviarLoteRpsEnvio semValores = Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml");
            semValores.EnviarLoteRpsEnvio.LoteRps.ListaRps[2].InfDeclaracaoPrestacaoServico.IBSCBS.valores = null;
            // This lot gets protocol 2 because the refused lot did not count and the first signed
            // lot took 1. It repeats the first lot's RPS, yet reception still returns a protocol,
            // because duplicates only show up in a later ConsultarLoteRps.
            Assert.Equal(new[] { "2" }, Textos(EnviaLote(semValores, Certificado()), "Protocolo"));
        }

        [Fact]
        public void EnviarLoteRps_sem_campo_obrigatorio_e_recusado_pelo_schema_sem_envio()
        {
            BeltaroEnviarLoteRpsEnvio lote = Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml");
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Servico.Discriminacao = null;
            XmlSchemaValidationException erro = Assert.Throws<XmlSchemaValidationException>(() => EnviaLote(lote, Certificado()));
            Assert.Contains("Discriminacao", erro.Message);
            Assert.Equal(new[] { "E86" }, Textos(ConsultaLote("1"), "Codigo"));
        }

        [Fact]
        public void EnviarLoteRpsSincrono_responde_operacao_nao_implementada()
        {
            string resposta = null;
            plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"), url, Certificado(), 3, 10, ref resposta);
            XmlDocument documento = Xml(resposta);
            Assert.Equal("EnviarLoteRpsSincronoResposta", documento.DocumentElement.LocalName);
            Assert.Contains("EnviarLoteRpsSincrono", Textos(documento, "Mensagem")[0]);
        }

        [Fact]
        public void ConsultarLoteRps_devolve_a_nfse_e_lote_que_repete_rps_fica_na_situacao_3()
        {
            EnviaLote(Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"), Certificado());
            XmlDocument processado = ConsultaLote("1");
            Assert.Equal(new[] { "4" }, Textos(processado, "Situacao"));
            Assert.Equal(new[] { "1", "1" }, Textos(processado, "Numero"));
            Assert.Equal(9, Textos(processado, "CodigoVerificacao")[0].Length);

            EnviaLote(Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"), Certificado());
            // Resending the same sample makes lot 2. Each of its three RPS already has a note for
            // that CNPJ, so one E10 is stored per RPS, no note is made and the lot reports
            // Situacao 3.
            XmlDocument recusado = ConsultaLote("2");
            Assert.Equal(new[] { "3" }, Textos(recusado, "Situacao"));
            Assert.Equal(new[] { "E10", "E10", "E10" }, Textos(recusado, "Codigo"));
            Assert.Equal("RPS já informado.", Textos(recusado, "Mensagem")[0]);
        }

        [Fact]
        public void ConsultarNfseRps_devolve_CompNfse_e_rps_desconhecido_a_mensagem_da_cidade()
        {
            EnviaLote(Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"), Certificado());
            XmlDocument nota = ConsultaRps(Le<BeltaroConsultarNfseRpsEnvio>("ConsultarNfseRps.xml"));
            XmlNamespaceManager ns = new XmlNamespaceManager(nota.NameTable);
            ns.AddNamespace("n", "http://www.abrasf.org.br/nfse.xsd");
            Assert.Equal("1", nota.SelectSingleNode("/n:ConsultarNfseRpsResposta/n:CompNfse/n:Nfse/n:InfNfse/n:Numero", ns).InnerText);
            Assert.Equal("896.50", nota.SelectSingleNode("//n:ValoresNfse/n:ValorLiquidoNfse", ns).InnerText);
            Assert.Equal("1", nota.SelectSingleNode("//n:InfDeclaracaoPrestacaoServico/n:Rps/n:IdentificacaoRps/n:Numero", ns).InnerText);

            BeltaroConsultarNfseRpsEnvio desconhecido = Le<BeltaroConsultarNfseRpsEnvio>("ConsultarNfseRps.xml");
            desconhecido.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = "99";
            Assert.Equal(new[] { "E92" }, Textos(ConsultaRps(desconhecido), "Codigo"));
        }

        [Fact]
        public void ConsultarNfse_por_faixa_devolve_a_nota()
        {
            EnviaLote(Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"), Certificado());
            string resposta = null;
            plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>("ConsultarNfse.xml"), url, null, ref resposta);
            XmlDocument faixa = Xml(resposta);
            Assert.Equal("ListaNfse", faixa.DocumentElement.FirstChild.LocalName);
            Assert.Equal("nfse1", ((XmlElement)faixa.GetElementsByTagName("InfNfse", "*")[0]).GetAttribute("Id"));
        }

        [Fact]
        public void CancelarNfse_confirma_e_segundo_cancelamento_recebe_a_mensagem_da_cidade()
        {
            EnviaLote(Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml"), Certificado());
            XmlDocument confirmacao = Cancela();
            Assert.Equal(new[] { "1" }, Textos(confirmacao, "Numero"));
            Assert.Equal(new[] { "11222333000181" }, Textos(confirmacao, "Cnpj"));
            Assert.Single(Textos(confirmacao, "DataHora"));

            // The first call stored the note's cancellation, so the second call finds it already
            // set and gets E79.
            Assert.Equal(new[] { "E79" }, Textos(Cancela(), "Codigo"));
        }
    }
}
