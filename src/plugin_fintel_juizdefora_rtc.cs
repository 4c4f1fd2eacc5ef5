/*
 * Translates the host program's generic NFS-e requests into the request types of a municipal web
 * service and turns that service's replies back into the generic response layout. Each public
 * Beltaro* method takes the same path: read the UsaProtocoloTLS setting for the provider's
 * document, convert the request with a Converte* method, serialize it with XmlSerializer, sign the
 * required elements when a certificate is given, validate against the bundled schema, optionally
 * change the process-wide TLS settings, post it through Transmite and reshape the reply with the
 * matching TrataResposta* method. Converting a batch send is the largest job: it copies each RPS,
 * turns the IBS/CBS text codes into the service's enums and supplies a placeholder tomador when
 * none is given. ConverteNfse stores the last NFS-e number it converts in the sNumeroNota field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using nfsetipos;
using nfsecomum;
using Funcoes;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;
using System.IO;

namespace plugins
{
    /// <summary>
    /// Implements IPluginSolucao with one method per service operation. Between calls it keeps only
    /// sNumeroNota. The TLS switches it flips are static ServicePointManager properties, so they
    /// apply to every request in the process, not just to this instance.
    /// </summary>
    public class plugin_fintel_juizdefora_rtc : IPluginSolucao
    {
        private string protocolo;
        /// <summary>
        /// Written by ConverteNfse with the number it stores in the converted NFS-e. It therefore
        /// holds the value from the most recent conversion on this instance and is overwritten on
        /// each call.
        /// </summary>
        private string sNumeroNota;
        /// <summary>
        /// Returned by Versao to the host. It is separate from VERSAO, which only appears in log
        /// lines.
        /// </summary>
        private const string VERSAONOVA = "1";
        #region "instrucoes de modificacao"

        /// <summary>
        /// Appended to the first log line of each public operation, so every logged exchange
        /// records which plugin text handled it.
        /// </summary>
        private const string VERSAO = "v1 31/01/2026";
        /// <summary>
        /// Namespace passed to ValidadorXml.ValidaXML with the schema file name. The SOAP header in
        /// Transmite and every response rebuilt by the TrataResposta* methods use this same
        /// namespace, written out literally.
        /// </summary>
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";        
        private const string COMPLEMENTO = "";
        /// <summary>
        /// Transmite writes its header literal inline and does not read this constant, so editing
        /// CABECALHO alone does not change the header that is sent.
        /// </summary>
        private const string CABECALHO = "<cabecalho versao=\"2.02\"><versaoDados>2.02</versaoDados></cabecalho>";

        #endregion

        /// <summary>
        /// Returns VERSAONOVA to the host through the ref parameter and does nothing else.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Fills in the production and test endpoints through the ref parameters. When these are
        /// passed back as the url, the production one starts with https, so Transmite attaches the
        /// client certificate to it; the test one is plain http and gets no certificate.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "https://nfse.pjf.mg.gov.br:4431/WebService.asmx?wsdl";
            homologacao = "http://nfejf.portalfacil.com.br/homologacao/webservice/servicos?wsdl";
        }

        /// <summary>
        /// Server certificate callback that Transmite sets on each request. It logs the subject
        /// name and accepts the connection only when SslPolicyErrors is None, so a name mismatch or
        /// an untrusted chain makes GetResponse fail with a WebException.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Sends a batch of RPS. When a certificate is given, every Rps is signed first, with
        /// InfDeclaracaoPrestacaoServico passed to the signer, and LoteRps is signed last, so the
        /// Rps signatures are already in place when the batch is signed. Schema validation then
        /// runs on the signed DOM. Exceptions from conversion, signing, validation, transport or
        /// reply parsing all reach the caller, because nothing here catches them.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            // Configuration is looked up by the batch's provider document. Only the value "sim",
            // in any letter case, turns on the TLS block below; any other value leaves
            // ServicePointManager unchanged.
            string UsaProtocoloTLS = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "UsaProtocoloTLS");
            Log.WriteLine("plugin_fintel_juizdefora_rtc BeltaroEnviarLoteRps " + VERSAO);
            nfse_fintel_rtc.EnviarLoteRpsEnvio envioOK = ConverteEnviarLoteRpsEnvio(envio);
            // 512000 is only the starting capacity. A MemoryStream grows past it, so a large batch
            // still serializes in full.
            System.IO.Stream STR = new System.IO.MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer XMLS = new System.Xml.Serialization.XmlSerializer(typeof(nfse_fintel_rtc.EnviarLoteRpsEnvio));
            XMLS.Serialize(STR, envioOK);
            // Serialize leaves the stream positioned at its end, so it is rewound before its whole
            // length is copied into Blob and decoded as UTF-8.
            STR.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] Blob = new byte[STR.Length];
            STR.Read(Blob, 0, (int)STR.Length);
            string EnvioXML = System.Text.Encoding.UTF8.GetString(Blob);
            Log.WriteLine("ENVIO convertido\r\n" + EnvioXML);

            // Parsing into an XmlDocument lets AssinadorXml insert signatures into the tree.
            // EnvioXML is read back from Dom afterwards, so the text that is sent includes them.
            System.Xml.XmlDocument Dom = new System.Xml.XmlDocument();
            Dom.LoadXml(EnvioXML);
            if (certificado != null)
            {
                Log.WriteLine("certificado versao: " + certificado.Version);
                Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                // Two signing passes with different targets: first each Rps, naming
                // InfDeclaracaoPrestacaoServico and its Id attribute, then the LoteRps element
                // with no child named. Swapping the order would change what the second signature
                // covers.
                AssinadorXml.AssinaXML(certificado, "Rps", "Id", "InfDeclaracaoPrestacaoServico", ref Dom);
                AssinadorXml.AssinaXML(certificado, "LoteRps", "Id", null, ref Dom);
            }

            // Even without a certificate the text is taken again from Dom, so the request sent is
            // the DOM's serialization and not the serializer's output.
            EnvioXML = Dom.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + EnvioXML);

            // Validation works on the same Dom that EnvioXML was just read from, so the XML that
            // is checked is exactly the XML that is transmitted, signatures included.
            ValidadorXml.ValidaXML(
                 NAMESPACE,
                 "nfse_fintel_juizdefora_rtc.xsd",
                 Dom);

            // These ServicePointManager settings are process-wide and remain in effect after this
            // call, so enabling them for one provider also affects later requests made for others.
            // Turning Expect100Continue off sends the body with the headers instead of waiting for
            // a 100 Continue reply.
            if (UsaProtocoloTLS.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            }

            // The operation name must match the service's SOAP method, because Transmite uses it
            // both for the body element and for the SOAPAction header.
            resposta = Transmite(
                   url,
                   certificado,
                   "RecepcionarLoteRps",
                   EnvioXML);
            Log.WriteLine("RESPOSTA\r\n" + resposta);
            // The raw reply is logged before it is reshaped, so the log keeps it even if
            // TrataRespostaRecepcionarLoteRps throws.
            resposta = TrataRespostaRecepcionarLoteRps(resposta);
        }

        /// <summary>
        /// Synchronous sending is not offered. Every argument except resposta is ignored, and
        /// resposta receives whatever Rotinas.OperacaoNaoImplementada builds for the given
        /// operation name.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_fintel_juizdefora_rtc BeltaroEnviarLoteRpsSincrono " + VERSAO);
            resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }

        /// <summary>
        /// Queries a batch by its protocol. Nothing is signed on this path, so the certificate is
        /// used only by Transmite for an https connection. The reply handler catches its own
        /// exceptions and returns an E99 response instead of throwing.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            // Here the configuration key comes from the query's Prestador rather than from a
            // LoteRps, but it is read the same way and only "sim" enables TLS.
            string UsaProtocoloTLS = FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "UsaProtocoloTLS");
            Log.WriteLine("plugin_fintel_juizdefora_rtc BeltaroConsultarLoteRps " + VERSAO);
            nfse_fintel_rtc.ConsultarLoteRpsEnvio envioOK = ConverteConsultarLoteRpsEnvio(envio);
            System.IO.Stream STR = new System.IO.MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer XMLS = new System.Xml.Serialization.XmlSerializer(typeof(nfse_fintel_rtc.ConsultarLoteRpsEnvio));
            XMLS.Serialize(STR, envioOK);
            STR.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] Blob = new byte[STR.Length];
            STR.Read(Blob, 0, (int)STR.Length);
            string EnvioXML = System.Text.Encoding.UTF8.GetString(Blob);
            Log.WriteLine("ENVIO convertido\r\n" + EnvioXML);

            System.Xml.XmlDocument Dom = new System.Xml.XmlDocument();
            Dom.LoadXml(EnvioXML);
            ValidadorXml.ValidaXML(
                   NAMESPACE,
                   "nfse_fintel_juizdefora_rtc.xsd",
                   Dom);

            if (UsaProtocoloTLS.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            }

            resposta = Transmite(
                 url,
                 certificado,
                 "ConsultarLoteRps",
                 EnvioXML);
            Log.WriteLine("RESPOSTA\r\n" + resposta);
            // The batch reply handler receives no provider document. It builds its answer purely
            // from the tags it finds in the reply.
            resposta = TrataRespostaConsultarLoteRps(resposta);
        }

        /// <summary>
        /// Looks up the NFS-e issued for one RPS, identified by number, series and type, without
        /// signing anything. The provider document is read twice: once for the TLS setting and once
        /// for the reply handler, which passes it to FunGenericas.MontaCompNfse.
        /// </summary>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_fintel_juizdefora_rtc BeltaroConsultarNfseRps " + VERSAO);
            string UsaProtocoloTLS = FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "UsaProtocoloTLS");
            nfse_fintel_rtc.ConsultarNfseRpsEnvio envioOK = ConverteConsultarNfseRpsEnvio(envio);
            System.IO.Stream STR = new System.IO.MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer XMLS = new System.Xml.Serialization.XmlSerializer(typeof(nfse_fintel_rtc.ConsultarNfseRpsEnvio));
            XMLS.Serialize(STR, envioOK);
            STR.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] Blob = new byte[STR.Length];
            STR.Read(Blob, 0, (int)STR.Length);
            string EnvioXML = System.Text.Encoding.UTF8.GetString(Blob);
            Log.WriteLine("ENVIO convertido\r\n" + EnvioXML);

            System.Xml.XmlDocument Dom = new System.Xml.XmlDocument();
            Dom.LoadXml(EnvioXML);
            ValidadorXml.ValidaXML(
                   NAMESPACE,
                   "nfse_fintel_juizdefora_rtc.xsd",
                   Dom);

            if (UsaProtocoloTLS.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            }

            // The SOAP operation is ConsultarNfsePorRps, and TrataRespostaConsultarNfsePorRps
            // looks for ConsultarNfsePorRpsResult. These two names have to change together.
            resposta = Transmite(
                 url,
                 certificado,
                 "ConsultarNfsePorRps",
                  EnvioXML);
            Log.WriteLine("RESPOSTA\r\n" + resposta);
            resposta = TrataRespostaConsultarNfsePorRps(resposta, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
        }

        /// <summary>
        /// Always runs the range query. The generic ConsultarNfse request is read only through its
        /// ConsultarNfseFaixaEnvio part, whose start and end numbers ConverteConsultarNfseEnvio
        /// shortens before they are sent.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_fintel_juizdefora_rtc BeltaroConsultarNfse " + VERSAO);
            string UsaProtocoloTLS = FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "UsaProtocoloTLS");
            nfse_fintel_rtc.ConsultarNfseFaixaEnvio envioOK = ConverteConsultarNfseEnvio(envio);
            System.IO.Stream STR = new System.IO.MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer XMLS = new System.Xml.Serialization.XmlSerializer(typeof(nfse_fintel_rtc.ConsultarNfseFaixaEnvio));
            XMLS.Serialize(STR, envioOK);
            STR.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] Blob = new byte[STR.Length];
            STR.Read(Blob, 0, (int)STR.Length);
            string EnvioXML = System.Text.Encoding.UTF8.GetString(Blob);
            Log.WriteLine("ENVIO convertido\r\n" + EnvioXML);

            System.Xml.XmlDocument Dom = new System.Xml.XmlDocument();
            Dom.LoadXml(EnvioXML);
            ValidadorXml.ValidaXML(
                   NAMESPACE,
                   "nfse_fintel_juizdefora_rtc.xsd",
                   Dom);

            if (UsaProtocoloTLS.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            }

            // Operation ConsultarNfseFaixa pairs with the ConsultarNfseFaixaResult element that
            // TrataRespostaConsultarNfseFaixa searches for.
            resposta = Transmite(
                 url,
                 certificado,
                 "ConsultarNfseFaixa",
                  EnvioXML);
            Log.WriteLine("RESPOSTA\r\n" + resposta);
            resposta = TrataRespostaConsultarNfseFaixa(resposta, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item);
        }

        /// <summary>
        /// Cancels one NFS-e. Only InfPedidoCancelamento is signed, and EnvioXML is refreshed from
        /// Dom only inside the certificate branch, so without a certificate the serializer's text
        /// is sent unchanged. The raw reply is kept in Retorno, so resposta is assigned only once
        /// the handler has produced its answer.
        /// </summary>
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_fintel_juizdefora_rtc BeltaroCancelarNfse " + VERSAO);
            // For cancellation the configuration key is the CpfCnpj inside the NFS-e
            // identification of the request, and the same value later goes into the rebuilt
            // confirmation.
            string UsaProtocoloTLS = FunGenericas.BuscaComplementosConfigurador(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "UsaProtocoloTLS");
            nfse_fintel_rtc.CancelarNfseEnvio envioOK = ConverteCancelarNfseEnvio(envio);
            System.IO.Stream STR = new System.IO.MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer XMLS = new System.Xml.Serialization.XmlSerializer(typeof(nfse_fintel_rtc.CancelarNfseEnvio));
            XMLS.Serialize(STR, envioOK);
            STR.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] Blob = new byte[STR.Length];
            STR.Read(Blob, 0, (int)STR.Length);
            string EnvioXML = System.Text.Encoding.UTF8.GetString(Blob);
            Log.WriteLine("ENVIO convertido\r\n" + EnvioXML);

            System.Xml.XmlDocument Dom = new System.Xml.XmlDocument();
            Dom.LoadXml(EnvioXML);
            if (certificado != null)
            {
                AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "Id", null, ref Dom);
                EnvioXML = Dom.OuterXml;
            }

            Log.WriteLine("ENVIO assinado\r\n" + EnvioXML);
            ValidadorXml.ValidaXML(
                   NAMESPACE,
                   "nfse_fintel_juizdefora_rtc.xsd",
                   Dom);

            if (UsaProtocoloTLS.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            }

            // The SOAPAction becomes the service's WebService path followed by CancelarNfse, and
            // the reply must contain CancelarNfseResult for its inner XML to be parsed.
            string Retorno = Transmite(
                 url,
                 certificado,
                 "CancelarNfse",
                 EnvioXML);
            Log.WriteLine("RESPOSTA\r\n" + Retorno);
            resposta = TrataRespostaCancelarNfse(Retorno, envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);
        }

        /// <summary>
        /// Builds the service's batch request from the generic one, copying each RPS field by
        /// field. QuantidadeRps, not the length of the source list, sizes the output array and
        /// drives the loop, so the two must agree: a larger count indexes past the source list and
        /// throws, and a smaller one drops the trailing RPS. RpsSubstituido and Intermediario are
        /// always left null.
        /// </summary>
        public nfse_fintel_rtc.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            nfse_fintel_rtc.EnviarLoteRpsEnvio dest = new nfse_fintel_rtc.EnviarLoteRpsEnvio();
            dest.LoteRps = new nfse_fintel_rtc.tcLoteRps();
            dest.LoteRps.Id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.versao = orig.EnviarLoteRpsEnvio.LoteRps.versao;
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            dest.LoteRps.CpfCnpj = new nfse_fintel_rtc.tcCpfCnpj();
            // A source Cnpj choice stays Cnpj, and any other source choice becomes Cpf. This keeps
            // the mapping working even if the source enum has more members than the two here.
            dest.LoteRps.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_fintel_rtc.ItemChoiceType.Cnpj : nfse_fintel_rtc.ItemChoiceType.Cpf;
            dest.LoteRps.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.LoteRps.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;
            dest.LoteRps.ListaRps = new nfse_fintel_rtc.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new nfse_fintel_rtc.tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_fintel_rtc.tcInfDeclaracaoPrestacaoServico();

                nfse_fintel_rtc.tcInfDeclaracaoPrestacaoServico destInf = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                // destInf, destInfRps and destInfServ are aliases of the objects just placed into
                // dest.LoteRps.ListaRps[i], so assigning through them fills the output directly.
                tcInfDeclaracaoPrestacaoServico origInf = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                destInf.Rps = new nfse_fintel_rtc.tcInfRps();
                nfse_fintel_rtc.tcInfRps destInfRps = destInf.Rps;
                tcInfRps origInfRps = origInf.Rps;
                // Competencia is copied as is; the RPS's DataEmissao and Status are copied further
                // down.
                destInf.Competencia = origInf.Competencia;
                destInf.Servico = new nfse_fintel_rtc.tcDadosServico();
                nfse_fintel_rtc.tcDadosServico destInfServ = destInf.Servico;
                tcDadosServico origInfServ = origInf.Servico;
                destInfRps.Id = origInfRps.Id;
                destInfRps.IdentificacaoRps = new nfse_fintel_rtc.tcIdentificacaoRps();
                destInfRps.IdentificacaoRps.Numero = origInfRps.IdentificacaoRps.Numero;
                destInfRps.IdentificacaoRps.Serie = origInfRps.IdentificacaoRps.Serie;
                destInfRps.IdentificacaoRps.Tipo = origInfRps.IdentificacaoRps.Tipo;
                destInfRps.DataEmissao = origInfRps.DataEmissao;
                destInfRps.Status = origInfRps.Status;
                destInfRps.RpsSubstituido = null;
                // The Specified flag travels with RegimeEspecialTributacao, so a regime that the
                // source marks as absent stays out of the XML.
                destInf.RegimeEspecialTributacaoSpecified = origInf.RegimeEspecialTributacaoSpecified;
                destInf.RegimeEspecialTributacao = origInf.RegimeEspecialTributacao;
                destInf.OptanteSimplesNacional = origInf.OptanteSimplesNacional;
                destInf.IncentivoFiscal = origInf.IncentivoFiscal;
                // A new IBSCBS group is always created, even for an RPS whose source has none. The
                // fields below then fall back to enum defaults or null.
                destInf.IBSCBS = new nfse_fintel_rtc.TCRTCInfoIBSCBS();
                // An RPS without the group reads as an empty one, so its codes stay at their defaults.
                tcIBSCBS IBSCBS = origInf.IBSCBS ?? new tcIBSCBS();
                #region Bloco IBSCBS

                // Source codes are text, and the target enum member names are the codes prefixed
                // with Item. The value is trimmed, an existing Item prefix in any case is removed,
                // and Item is added back, so " 0 " and "item0" both become Item0. Enum.Parse
                // ignores case but throws for a code with no member, and that exception goes up
                // through BeltaroEnviarLoteRps. An empty code leaves the default.
                string finNFSeStr = IBSCBS.finNFSe;
                if (!string.IsNullOrEmpty(finNFSeStr))
                {
                    finNFSeStr = finNFSeStr.Trim();
                    if (finNFSeStr.StartsWith("Item", StringComparison.OrdinalIgnoreCase))
                        finNFSeStr = finNFSeStr.Substring(4);
                    destInf.IBSCBS.finNFSe =
                        (nfse_fintel_rtc.TSRTCFinNFSe)
                        Enum.Parse(typeof(nfse_fintel_rtc.TSRTCFinNFSe), "Item" + finNFSeStr, true);
                }

                // Same normalisation as finNFSe. As with finNFSe, and unlike tpOper and tpEnteGov,
                // no Specified flag is set after parsing.
                string indFinalStr = IBSCBS.indFinal;
                if (!string.IsNullOrEmpty(indFinalStr))
                {
                    indFinalStr = indFinalStr.Trim();
                    if (indFinalStr.StartsWith("Item", StringComparison.OrdinalIgnoreCase))
                        indFinalStr = indFinalStr.Substring(4);
                    destInf.IBSCBS.indFinal =
                        (nfse_fintel_rtc.TSRTCIndFinal)
                        Enum.Parse(typeof(nfse_fintel_rtc.TSRTCIndFinal), "Item" + indFinalStr, true);
                }

                // cIndOp is copied as given, without the Item normalisation applied to the other
                // codes.
                destInf.IBSCBS.cIndOp = IBSCBS.cIndOp;

                // tpOperSpecified is set only after a successful parse, so an empty source code
                // leaves tpOper out of the serialized XML instead of writing the enum default.
                string tpOperStr = IBSCBS.tpOper;
                if (!string.IsNullOrEmpty(tpOperStr))
                {
                    tpOperStr = tpOperStr.Trim();
                    if (tpOperStr.StartsWith("Item", StringComparison.OrdinalIgnoreCase))
                        tpOperStr = tpOperStr.Substring(4);
                    destInf.IBSCBS.tpOper =
                        (nfse_fintel_rtc.TSRTCTpOper)
                        Enum.Parse(typeof(nfse_fintel_rtc.TSRTCTpOper), "Item" + tpOperStr, true);
                    destInf.IBSCBS.tpOperSpecified = true;
                }

                // The reference group is created whenever the source has one. A null inner list
                // gives an empty Items array rather than null, so the group object exists with no
                // references.
                if (IBSCBS.gRefNFSe != null)
                {
                    List<string> listRefNFSe = IBSCBS.gRefNFSe.refNFSe;
                    destInf.IBSCBS.gRefNFSe = new nfse_fintel_rtc.TCRTCInfoIBSCBSGRefNFSe();
                    destInf.IBSCBS.gRefNFSe.Items = listRefNFSe != null ? listRefNFSe.ToArray() : new string[0];
                }

                // Same pattern as tpOper: the Item prefix is normalised and the Specified flag is
                // set only when there is a code.
                string tpEnteGovStr = IBSCBS.tpEnteGov;
                if (!string.IsNullOrEmpty(tpEnteGovStr))
                {
                    tpEnteGovStr = tpEnteGovStr.Trim();
                    if (tpEnteGovStr.StartsWith("Item", StringComparison.OrdinalIgnoreCase))
                        tpEnteGovStr = tpEnteGovStr.Substring(4);
                    destInf.IBSCBS.tpEnteGov =
                        (nfse_fintel_rtc.TSRTCTpEnteGov)
                        Enum.Parse(typeof(nfse_fintel_rtc.TSRTCTpEnteGov), "Item" + tpEnteGovStr, true);
                    destInf.IBSCBS.tpEnteGovSpecified = true;
                }

                // indDest follows the finNFSe pattern and sets no Specified flag.
                string indDestStr = IBSCBS.indDest;
                if (!string.IsNullOrEmpty(indDestStr))
                {
                    indDestStr = indDestStr.Trim();
                    if (indDestStr.StartsWith("Item", StringComparison.OrdinalIgnoreCase))
                        indDestStr = indDestStr.Substring(4);
                    destInf.IBSCBS.indDest =
                        (nfse_fintel_rtc.TSRTCIndDest)
                        Enum.Parse(typeof(nfse_fintel_rtc.TSRTCIndDest), "Item" + indDestStr, true);
                }

                // dest starts as an empty object and is recreated inside the branch. When the
                // source has no acquirer it is set to null, so the whole acquirer block is left
                // out.
                destInf.IBSCBS.dest = new nfse_fintel_rtc.TCRTCInfoDestAdq();
                if (origInf.IBSCBS != null && origInf.IBSCBS.dest != null)
                {

                    Log.WriteLine("entrei no if");

                    destInf.IBSCBS.dest = new nfse_fintel_rtc.TCRTCInfoDestAdq();
                    destInf.IBSCBS.dest.email = origInf.IBSCBS.dest.email;
                    destInf.IBSCBS.dest.fone = origInf.IBSCBS.dest.fone;
                    destInf.IBSCBS.dest.xNome = origInf.IBSCBS.dest.xNome;

                    object itemObj = origInf.IBSCBS.dest.Item;
                    // The target choice is found by the name of the source choice, so both enums
                    // must share member names. A name missing from ItemChoiceType1 makes
                    // Enum.Parse throw.
                    string choiceName = origInf.IBSCBS.dest.ItemElementName.ToString();

                    // Mapeia ItemChoiceType1 do Fintel
                    destInf.IBSCBS.dest.ItemElementName =
                        (nfse_fintel_rtc.ItemChoiceType1)
                        Enum.Parse(typeof(nfse_fintel_rtc.ItemChoiceType1), choiceName, true);

                    // With a null source item, ItemElementName has already been copied but Item
                    // stays unset.
                    if (itemObj != null)
                    {
                        // A cNaoNIF item has to become a TSCodNaoNIF enum value, not a string. The
                        // trimmed text is first parsed as it stands and, only if that throws,
                        // parsed again with the Item prefix. Any other choice, such as a document
                        // number, is copied as its string form.
                        if (string.Equals(choiceName, "cNaoNIF", StringComparison.OrdinalIgnoreCase))
                        {
                            string raw = itemObj.ToString().Trim();
                            object parsed;
                            try
                            {
                                parsed = Enum.Parse(typeof(nfse_fintel_rtc.TSCodNaoNIF), raw, true);
                            }
                            catch
                            {
                                parsed = Enum.Parse(typeof(nfse_fintel_rtc.TSCodNaoNIF), "Item" + raw, true);
                            }

                            destInf.IBSCBS.dest.Item = parsed;
                        }
                        else
                        {
                            destInf.IBSCBS.dest.Item = itemObj.ToString();
                        }
                    }

                    // The address is copied only when present. Its Item is rebuilt by runtime
                    // type, foreign (tcEndExt) or national (tcEndNac), and any other type,
                    // including null, leaves the detail empty.
                    if (origInf.IBSCBS.dest.end != null)
                    {
                        destInf.IBSCBS.dest.end = new nfse_fintel_rtc.TCEndereco();
                        destInf.IBSCBS.dest.end.xLgr = origInf.IBSCBS.dest.end.xLgr;
                        destInf.IBSCBS.dest.end.nro = origInf.IBSCBS.dest.end.nro;
                        destInf.IBSCBS.dest.end.xCpl = origInf.IBSCBS.dest.end.xCpl;
                        destInf.IBSCBS.dest.end.xBairro = origInf.IBSCBS.dest.end.xBairro;

                        object endItem = origInf.IBSCBS.dest.end.Item;

                        if (endItem is tcEndExt)
                        {
                            tcEndExt extOrig = (tcEndExt)endItem;
                            nfse_fintel_rtc.TCEnderExt extDest = new nfse_fintel_rtc.TCEnderExt();
                            extDest.cPais = extOrig.cPais;
                            extDest.cEndPost = extOrig.cEndPost;
                            extDest.xCidade = extOrig.xCidade;
                            extDest.xEstProvReg = extOrig.xEstProvReg;
                            destInf.IBSCBS.dest.end.Item = extDest;
                        }
                        else if (endItem is tcEndNac)
                        {
                            tcEndNac natOrig = (tcEndNac)endItem;
                            nfse_fintel_rtc.TCEnderNac natDest = new nfse_fintel_rtc.TCEnderNac();
                            natDest.cMun = natOrig.cMun;
                            natDest.CEP = natOrig.CEP;
                            destInf.IBSCBS.dest.end.Item = natDest;
                        }
                        else
                        {
                            destInf.IBSCBS.dest.end.Item = null;
                        }
                    }
                }
                else
                {
                    destInf.IBSCBS.dest = null;
                }

                // The condition always holds because IBSCBS was created new above. So valores
                // always exists, and when there is no source tax group only trib is cleared.
                if (destInf.IBSCBS.valores == null)
                    destInf.IBSCBS.valores = new nfse_fintel_rtc.TCRTCInfoValoresIBSCBS();

                // The tax group is copied only when every level down to gIBSCBS exists. CST,
                // cClassTrib and cCredPres are copied as they are, and the regular-taxation and
                // deferral subgroups are added only when the source has them.
                if (origInf.IBSCBS != null && origInf.IBSCBS.valores != null &&
                    origInf.IBSCBS.valores.trib != null &&
                    origInf.IBSCBS.valores.trib.gIBSCBS != null)
                {
                    destInf.IBSCBS.valores.trib = new nfse_fintel_rtc.TCRTCInfoTributosIBSCBS();
                    destInf.IBSCBS.valores.trib.gIBSCBS = new nfse_fintel_rtc.TCRTCInfoTributosSitClas();

                    destInf.IBSCBS.valores.trib.gIBSCBS.CST = origInf.IBSCBS.valores.trib.gIBSCBS.CST;
                    destInf.IBSCBS.valores.trib.gIBSCBS.cClassTrib = origInf.IBSCBS.valores.trib.gIBSCBS.cClassTrib;
                    destInf.IBSCBS.valores.trib.gIBSCBS.cCredPres = origInf.IBSCBS.valores.trib.gIBSCBS.cCredPres;

                    if (origInf.IBSCBS.valores.trib.gIBSCBS.gTribRegular != null)
                    {
                        destInf.IBSCBS.valores.trib.gIBSCBS.gTribRegular = new nfse_fintel_rtc.TCRTCInfoTributosTribRegular();
                        destInf.IBSCBS.valores.trib.gIBSCBS.gTribRegular.CSTReg =
                            origInf.IBSCBS.valores.trib.gIBSCBS.gTribRegular.CSTReg;

                        destInf.IBSCBS.valores.trib.gIBSCBS.gTribRegular.cClassTribReg =
                            origInf.IBSCBS.valores.trib.gIBSCBS.gTribRegular.cClassTribReg;
                    }

                    if (origInf.IBSCBS.valores.trib.gIBSCBS.gDif != null)
                    {
                        destInf.IBSCBS.valores.trib.gIBSCBS.gDif = new nfse_fintel_rtc.TCRTCInfoTributosDif();
                        // Deferral percentages are sent as text. With the invariant culture a
                        // decimal 12.5 already gives "12.5", and the Replace also turns a value
                        // whose text reads "12,5" into "12.5", so the service receives a dot
                        // separator.
                        destInf.IBSCBS.valores.trib.gIBSCBS.gDif.pDifCBS = Convert.ToString(origInf.IBSCBS.valores.trib.gIBSCBS.gDif.pDifCBS, CultureInfo.InvariantCulture).Replace(",", ".");
                        destInf.IBSCBS.valores.trib.gIBSCBS.gDif.pDifMun = Convert.ToString(origInf.IBSCBS.valores.trib.gIBSCBS.gDif.pDifMun, CultureInfo.InvariantCulture).Replace(",", ".");
                        destInf.IBSCBS.valores.trib.gIBSCBS.gDif.pDifUF = Convert.ToString(origInf.IBSCBS.valores.trib.gIBSCBS.gDif.pDifUF, CultureInfo.InvariantCulture).Replace(",", ".");
                    }
                }
                else
                {
                    destInf.IBSCBS.valores.trib = null;
                }

                // Reads through the IBSCBS local, which is never null, so a missing source group
                // simply yields no reimbursement list. The list is written only when it has at
                // least one document.
                tcGReeRepRes ree = IBSCBS.valores != null ? IBSCBS.valores.gReeRepRes : null;
                if (ree != null && ree.documentos != null && ree.documentos.Count > 0)
                {
                    Log.WriteLine("Entrou no if");
                    List<tcDocumentos> docOrigList = ree.documentos;
                    Log.WriteLine("Criou Documentos");
                    // The output array has the same length as the source list and is filled by
                    // index, so a null source entry still produces an empty TCRTCListaDoc at the
                    // same position.
                    nfse_fintel_rtc.TCRTCListaDoc[] docDestArray = new nfse_fintel_rtc.TCRTCListaDoc[docOrigList.Count];

                    for (int k = 0; k < docOrigList.Count; k++)
                    {
                        tcDocumentos docOrig = docOrigList[k];
                        // The source choice selects one of three document kinds: DFe key, other
                        // fiscal document or other document. A null entry or any other choice
                        // leaves Item unset. The cast of Item to the matching source type throws
                        // if Item holds a different type.
                        nfse_fintel_rtc.TCRTCListaDoc docDest = new nfse_fintel_rtc.TCRTCListaDoc();

                        // ===== Escolha de ramo =====
                        if (docOrig != null && docOrig.ItemElementName == tcDocumentosChoiceType.chaveDFe)
                        {
                            // DFe
                            tcDFeNacional dfeOrig = (tcDFeNacional)docOrig.Item;
                            // An empty key type leaves tipoChaveDFe at its default. Otherwise the
                            // trimmed code simply gets the Item prefix; unlike the IBSCBS codes,
                            // no existing prefix is removed first.
                            nfse_fintel_rtc.TCRTCListaDocDFe dfeDest = new nfse_fintel_rtc.TCRTCListaDocDFe();

                            if (dfeOrig != null && !string.IsNullOrEmpty(dfeOrig.tipoChaveDFe))
                            {
                                dfeDest.tipoChaveDFe =
                                (nfse_fintel_rtc.TSRTCTipoChaveDFe)Enum.Parse(typeof(nfse_fintel_rtc.TSRTCTipoChaveDFe), "Item" + dfeOrig.tipoChaveDFe.Trim(), true);
                            }

                            if (dfeOrig != null)
                            {
                                dfeDest.xTipoChaveDFe = dfeOrig.xTipoChaveDFe;
                                dfeDest.chaveDFe = dfeOrig.chaveDFe;
                            }

                            docDest.Item = dfeDest;
                        }
                        else if (docOrig != null && docOrig.ItemElementName == tcDocumentosChoiceType.docFiscalOutro)
                        {
                            // Fiscal Outro
                            tcDocFiscalOutro fiscalOrig = (tcDocFiscalOutro)docOrig.Item;
                            nfse_fintel_rtc.TCRTCListaDocFiscalOutro fiscalDest = new nfse_fintel_rtc.TCRTCListaDocFiscalOutro();

                            if (fiscalOrig != null)
                            {
                                fiscalDest.cMunDocFiscal = fiscalOrig.cMunDocFiscal;
                                fiscalDest.nDocFiscal = fiscalOrig.nDocFiscal;
                                fiscalDest.xDocFiscal = fiscalOrig.xDocFiscal;
                            }

                            docDest.Item = fiscalDest;
                        }
                        else if (docOrig != null && docOrig.ItemElementName == tcDocumentosChoiceType.docOutro)
                        {
                            // Documento Outro
                            tcDocOutro outroOrig = (tcDocOutro)docOrig.Item;
                            nfse_fintel_rtc.TCRTCListaDocOutro outroDest = new nfse_fintel_rtc.TCRTCListaDocOutro();

                            if (outroOrig != null)
                            {
                                outroDest.nDoc = outroOrig.nDoc;
                                outroDest.xDoc = outroOrig.xDoc;
                            }

                            docDest.Item = outroDest;
                        }

                        // ===== Fornecedor =====
                        if (docOrig != null && docOrig.fornec != null)
                        {
                            nfse_fintel_rtc.TCRTCListaDocFornec fornecDest = new nfse_fintel_rtc.TCRTCListaDocFornec();
                            fornecDest.xNome = docOrig.fornec.xNome;

                            // Copia a escolha (CNPJ / CPF / NIF / cNaoNIF)
                            fornecDest.ItemElementName =
                                (nfse_fintel_rtc.ItemChoiceType2)Enum.Parse(typeof(nfse_fintel_rtc.ItemChoiceType2), docOrig.fornec.ItemElementName.ToString(), true);

                            // The supplier's choice is mapped by name onto ItemChoiceType2. For
                            // cNaoNIF the raw text goes through the same two-step enum parse as
                            // the acquirer, but here without trimming; other identifiers are
                            // copied unchanged.
                            if (docOrig.fornec.ItemElementName == tcTipoDocumentoIdentificacao.cNaoNIF)
                            {
                                string raw = docOrig.fornec.Item;
                                object parsed;
                                try
                                {
                                    parsed = Enum.Parse(typeof(nfse_fintel_rtc.TSCodNaoNIF), raw, true);
                                }
                                catch
                                {
                                    parsed = Enum.Parse(typeof(nfse_fintel_rtc.TSCodNaoNIF), "Item" + raw, true);

                                }

                                fornecDest.Item = parsed;
                            }
                            else
                            {
                                fornecDest.Item = docOrig.fornec.Item;
                            }

                            docDest.fornec = fornecDest;
                        }

                        // ===== Campos do ListaDoc =====
                        if (docOrig != null)
                        {
                            docDest.dtEmiDoc = docOrig.dtEmiDoc;
                            docDest.dtCompDoc = docOrig.dtCompDoc;
                            docDest.xTpReeRepRes = docOrig.xTpReeRepRes;

                            // tpReeRepRes enum TSRTCTpReeRepRes
                            if (!string.IsNullOrEmpty(docOrig.tpReeRepRes))
                            {
                                // A one-digit code is left-padded to two digits before the prefix
                                // is added, so "1" becomes Item01 while "12" stays Item12. Longer
                                // codes are used as given and must match a member exactly, apart
                                // from letter case.
                                string tpOrig = docOrig.tpReeRepRes.Trim();
                                if (tpOrig.Length == 1) tpOrig = tpOrig.PadLeft(2, '0');
                                docDest.tpReeRepRes =
                                (nfse_fintel_rtc.TSRTCTpReeRepRes)Enum.Parse(typeof(nfse_fintel_rtc.TSRTCTpReeRepRes), "Item" + tpOrig, true);
                            }
                            // The amount is written with the invariant culture, so its decimal
                            // separator is a dot whatever the machine culture; 1234.5 becomes
                            // "1234.5".
                            docDest.vlrReeRepRes = docOrig.vlrReeRepRes.ToString(CultureInfo.InvariantCulture);
                        }

                        docDestArray[k] = docDest;
                    }

                    // Atribui no valores.gReeRepRes (RTCListaDocArray da TCRTCInfoValoresIBSCBS)
                    destInf.IBSCBS.valores.gReeRepRes = docDestArray;
                }
                #endregion

                // The declaration gets the same Id as its Rps, and BeltaroEnviarLoteRps signs each
                // Rps naming InfDeclaracaoPrestacaoServico and the Id attribute.
                destInf.Id = destInfRps.Id;
                // Each amount is copied together with its Specified flag, so an amount the source
                // marks as absent stays out of the XML. ValorServicos has no flag and is always
                // written.
                destInfServ.Valores = new nfse_fintel_rtc.tcValoresDeclaracaoServico();
                nfse_fintel_rtc.tcValoresDeclaracaoServico destInfServValores = destInfServ.Valores;
                tcValoresDeclaracaoServico origInfServValores = origInfServ.Valores;
                destInfServValores.ValorServicos = origInfServValores.ValorServicos;
                destInfServValores.ValorDeducoes = origInfServValores.ValorDeducoes;
                destInfServValores.ValorDeducoesSpecified = origInfServValores.ValorDeducoesSpecified;
                destInfServValores.ValorPis = origInfServValores.ValorPis;
                destInfServValores.ValorPisSpecified = origInfServValores.ValorPisSpecified;
                destInfServValores.ValorCofins = origInfServValores.ValorCofins;
                destInfServValores.ValorCofinsSpecified = origInfServValores.ValorCofinsSpecified;
                destInfServValores.ValorInss = origInfServValores.ValorInss;
                destInfServValores.ValorInssSpecified = origInfServValores.ValorInssSpecified;
                destInfServValores.ValorIr = origInfServValores.ValorIr;
                destInfServValores.ValorIrSpecified = origInfServValores.ValorIrSpecified;
                destInfServValores.ValorCsll = origInfServValores.ValorCsll;
                destInfServValores.ValorCsllSpecified = origInfServValores.ValorCsllSpecified;
                destInfServValores.OutrasRetencoes = origInfServValores.OutrasRetencoes;
                destInfServValores.OutrasRetencoesSpecified = origInfServValores.OutrasRetencoesSpecified;
                destInfServValores.ValorIss = origInfServValores.ValorIss;
                destInfServValores.ValorIssSpecified = origInfServValores.ValorIssSpecified;
                destInfServValores.Aliquota = origInfServValores.Aliquota;
                destInfServValores.AliquotaSpecified = origInfServValores.AliquotaSpecified;
                destInfServValores.DescontoIncondicionado = origInfServValores.DescontoIncondicionado;
                destInfServValores.DescontoIncondicionadoSpecified = origInfServValores.DescontoIncondicionadoSpecified;
                destInfServValores.DescontoCondicionado = origInfServValores.DescontoCondicionado;
                destInfServValores.DescontoCondicionadoSpecified = origInfServValores.DescontoCondicionadoSpecified;

                // Service fields are copied one to one. MunicipioIncidencia is not copied here; it
                // is derived from ExigibilidadeISS just below.
                destInfServ.IssRetido = origInfServ.IssRetido;
                destInfServ.ResponsavelRetencao = origInfServ.ResponsavelRetencao;
                destInfServ.ItemListaServico = origInfServ.ItemListaServico;
                destInfServ.CodigoCnaeSpecified = origInfServ.CodigoCnaeSpecified;
                destInfServ.CodigoCnae = origInfServ.CodigoCnae;
                destInfServ.CodigoTributacaoMunicipio = origInfServ.CodigoTributacaoMunicipio;
                destInfServ.CodigoNbs = origInfServ.CodigoNbs;
                destInfServ.Discriminacao = origInfServ.Discriminacao;
                destInfServ.CodigoMunicipio = origInfServ.CodigoMunicipio;
                destInfServ.CodigoPais = origInfServ.CodigoPais;
                destInfServ.ExigibilidadeISS = origInfServ.ExigibilidadeISS;
                destInfServ.MunicipioIncidenciaSpecified = false;

                // MunicipioIncidencia is sent only for ExigibilidadeISS 1, 6 or 7, and then equals
                // the service's CodigoMunicipio. For any other value, for example 3, the flag
                // stays false and the element is left out.
                if (origInfServ.ExigibilidadeISS == 1 ||
                    origInfServ.ExigibilidadeISS == 6 ||
                    origInfServ.ExigibilidadeISS == 7)
                {
                    destInfServ.MunicipioIncidenciaSpecified = true;
                    destInfServ.MunicipioIncidencia = origInfServ.CodigoMunicipio;
                }

                destInfServ.NumeroProcesso = origInfServ.NumeroProcesso;

                // The provider of each RPS is read from that RPS, not from the batch, so a batch
                // may list a different document than its RPS do.
                destInf.Prestador = new nfse_fintel_rtc.tcIdentificacaoPrestador();
                destInf.Prestador.CpfCnpj = new nfse_fintel_rtc.tcCpfCnpj();
                destInf.Prestador.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_fintel_rtc.ItemChoiceType.Cnpj : nfse_fintel_rtc.ItemChoiceType.Cpf;
                destInf.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
                destInf.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;

                // With a source tomador, each part (identification, address, contact) is copied
                // only when present.
                if (orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Tomador != null)
                {
                    destInf.Tomador = new nfse_fintel_rtc.tcDadosTomador();
                    nfse_fintel_rtc.tcDadosTomador destInfTomador = destInf.Tomador;
                    tcDadosTomador origInfTomador = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Tomador;
                    if (origInfTomador.IdentificacaoTomador != null)
                    {
                        destInfTomador.IdentificacaoTomador = new nfse_fintel_rtc.tcIdentificacaoTomador();
                        if (origInfTomador.IdentificacaoTomador.CpfCnpj != null)
                        {
                            destInfTomador.IdentificacaoTomador.CpfCnpj = new nfse_fintel_rtc.tcCpfCnpj();
                            destInfTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = origInfTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_fintel_rtc.ItemChoiceType.Cnpj : nfse_fintel_rtc.ItemChoiceType.Cpf;
                            destInfTomador.IdentificacaoTomador.CpfCnpj.Item = origInfTomador.IdentificacaoTomador.CpfCnpj.Item;
                        }
                        destInfTomador.IdentificacaoTomador.InscricaoMunicipal = origInfTomador.IdentificacaoTomador.InscricaoMunicipal;
                    }
                    destInfTomador.RazaoSocial = origInfTomador.RazaoSocial;
                    // For ExigibilidadeISS 4 the service country is replaced by the one in
                    // ComplementoServicos at the same index, when that one is not null.
                    // ComplementoServicos is read only in this case and only when a tomador
                    // exists.
                    if (origInfServ.ExigibilidadeISS == 4)
                    {
                        if (orig.ComplementoServicos[i].Servico.CodigoPais != null)
                            destInf.Servico.CodigoPais = orig.ComplementoServicos[i].Servico.CodigoPais;
                    }
                    if (origInfTomador.Endereco != null)
                    {
                        destInfTomador.Endereco = new nfse_fintel_rtc.tcEndereco();
                        destInfTomador.Endereco.Endereco = origInfTomador.Endereco.Endereco;
                        destInfTomador.Endereco.Numero = origInfTomador.Endereco.Numero;
                        destInfTomador.Endereco.Complemento = origInfTomador.Endereco.Complemento;
                        destInfTomador.Endereco.Bairro = origInfTomador.Endereco.Bairro;
                        destInfTomador.Endereco.CodigoMunicipioSpecified = origInfTomador.Endereco.CodigoMunicipioSpecified;
                        destInfTomador.Endereco.CodigoMunicipio = origInfTomador.Endereco.CodigoMunicipio;
                        destInfTomador.Endereco.Uf = origInfTomador.Endereco.Uf;
                        // The tomador's country code is written only when the service country is
                        // set and, once trimmed, differs from 1058. This check sees the service
                        // country as possibly replaced in the ExigibilidadeISS 4 branch above.
                        if (destInf.Servico.CodigoPais != null && destInf.Servico.CodigoPais.Trim() != "1058")
                            destInfTomador.Endereco.CodigoPais = origInfTomador.Endereco.CodigoPais.ToString();
                        destInfTomador.Endereco.Cep = origInfTomador.Endereco.Cep;
                    }
                    if (origInfTomador.Contato != null)
                    {
                        destInfTomador.Contato = new nfse_fintel_rtc.tcContato();
                        destInfTomador.Contato.Telefone = origInfTomador.Contato.Telefone;
                        destInfTomador.Contato.Email = origInfTomador.Contato.Email;
                    }
                }
                else
                {
                    // Without a source tomador a complete one is still built: a Cnpj choice with
                    // fixed digits, a fixed name, and an address holding only a municipality code
                    // and UF, with CodigoMunicipioSpecified set so the code is serialized.
                    destInf.Tomador = new nfse_fintel_rtc.tcDadosTomador();
                    nfse_fintel_rtc.tcDadosTomador destInfTomador = destInf.Tomador;
                    destInfTomador.IdentificacaoTomador = new nfse_fintel_rtc.tcIdentificacaoTomador();
                    destInfTomador.IdentificacaoTomador.CpfCnpj = new nfse_fintel_rtc.tcCpfCnpj();
                    destInfTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = nfse_fintel_rtc.ItemChoiceType.Cnpj;
                    destInfTomador.IdentificacaoTomador.CpfCnpj.Item = "00000000000000";//foi para "apenas" constar alguma coisa no xml, já que as exigibilidades q usam o item 7 tem o nome do municipio 
                                                                                        //tomador que deve ser fora do brasil
                    destInfTomador.RazaoSocial = "Tomador teste";
                    destInfTomador.Endereco = new nfse_fintel_rtc.tcEndereco(); //foi para "apenas" constar alguma coisa no xml, já que as exigibilidades q usam o item 7 tem o nome do municipio 
                                                                                                //tomador que deve ser fora do brasil
                    destInfTomador.Endereco.CodigoMunicipioSpecified = true;
                    destInfTomador.Endereco.CodigoMunicipio = 3136702;
                    destInfTomador.Endereco.Uf = "MG";
                }

                // No intermediary is ever sent, whatever the source RPS holds.
                destInf.Intermediario = null;
            }
            return dest;
        }

        /// <summary>
        /// Copies only the provider identification and the protocol, which together identify the
        /// batch being queried.
        /// </summary>
        public nfse_fintel_rtc.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio orig)
        {
            nfse_fintel_rtc.ConsultarLoteRpsEnvio dest = new nfse_fintel_rtc.ConsultarLoteRpsEnvio();
            dest.Prestador = new nfse_fintel_rtc.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_fintel_rtc.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_fintel_rtc.ItemChoiceType.Cnpj : nfse_fintel_rtc.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;
            return dest;
        }

        /// <summary>
        /// Copies the provider identification and the RPS number, series and type that select the
        /// NFS-e.
        /// </summary>
        public nfse_fintel_rtc.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(BeltaroConsultarNfseRpsEnvio orig)
        {
            nfse_fintel_rtc.ConsultarNfseRpsEnvio dest = new nfse_fintel_rtc.ConsultarNfseRpsEnvio();
            dest.Prestador = new nfse_fintel_rtc.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_fintel_rtc.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_fintel_rtc.ItemChoiceType.Cnpj : nfse_fintel_rtc.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new nfse_fintel_rtc.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;
            return dest;
        }

        /// <summary>
        /// The range numbers come with four leading characters that are dropped before parsing.
        /// Parsing as long and printing again also removes leading zeros, so "999900000123" becomes
        /// "123". A number of four characters or fewer, or with non-digits after them, throws.
        /// </summary>
        public nfse_fintel_rtc.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(BeltaroConsultarNfseEnvio orig)
        {
            nfse_fintel_rtc.ConsultarNfseFaixaEnvio dest = new nfse_fintel_rtc.ConsultarNfseFaixaEnvio();
            dest.Prestador = new nfse_fintel_rtc.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_fintel_rtc.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_fintel_rtc.ItemChoiceType.Cnpj : nfse_fintel_rtc.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
            dest.Faixa = new nfse_fintel_rtc.ConsultarNfseFaixaEnvioFaixa();
            dest.Faixa.NumeroNfseInicial = long.Parse(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial.Substring(4)).ToString();
            dest.Faixa.NumeroNfseFinal = long.Parse(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal.Substring(4)).ToString();
            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;
            return dest;
        }

        /// <summary>
        /// Builds the cancellation request. The NFS-e number is shortened the same way as in the
        /// range query, and CodigoCancelamentoSpecified is forced to true, so the code is always
        /// serialized, even when it is the default.
        /// </summary>
        public nfse_fintel_rtc.CancelarNfseEnvio ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig)
        {
            nfse_fintel_rtc.CancelarNfseEnvio dest = new nfse_fintel_rtc.CancelarNfseEnvio();
            dest.Pedido = new nfse_fintel_rtc.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_fintel_rtc.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_fintel_rtc.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_fintel_rtc.tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_fintel_rtc.ItemChoiceType.Cnpj : nfse_fintel_rtc.ItemChoiceType.Cpf;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = long.Parse(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(4)).ToString();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
            return dest;
        }

        /// <summary>
        /// Copies return messages into the generic list. A null or empty source returns early and
        /// leaves dest.MensagemRetorno as it was, so it may stay null.
        /// </summary>
        void ConverteListaMensagemRetorno(nfse_fintel_rtc.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            if (orig.MensagemRetorno == null)
                return;
            if (orig.MensagemRetorno.Length == 0)
                return;

            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Like ConverteListaMensagemRetorno, but it also copies each message's RPS identification.
        /// That identification is read without a null check, so every source message needs one.
        /// </summary>
        void ConverteListaMensagemRetornoLote(nfse_fintel_rtc.ListaMensagemRetornoLote orig, nfsetipos.ListaMensagemRetornoLote dest)
        {
            if (orig.MensagemRetorno == null)
                return;
            if (orig.MensagemRetorno.Length == 0)
                return;

            dest.MensagemRetorno = new tcMensagemRetornoLote[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetornoLote();
                dest.MensagemRetorno[i].IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
            }
        }

        /// <summary>
        /// Maps an NFS-e from the service's form to the generic one. PrestadorServico is read for
        /// the numbering setting before any null check, so it must be present. Other missing parts
        /// leave their counterparts null, and a missing DeclaracaoPrestacaoServico ends the copy
        /// early, after OrgaoGerador.
        /// </summary>
        void ConverteNfse(nfse_fintel_rtc.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.Id;
            // When the configuration for the provider's document asks for the prefecture number,
            // retornaNumeroNfse shortens it; otherwise the number is copied as is. Either result
            // is then kept in sNumeroNota.
            if (!FunGenericas.CarregaParamNumeroNotaPrefeitura(nfseOrig.PrestadorServico.IdentificacaoPrestador.CpfCnpj.Item)) nfseDest.Numero = nfseOrig.Numero;
            else nfseDest.Numero = retornaNumeroNfse(nfseOrig.Numero);
            sNumeroNota = nfseDest.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;
            if (nfseOrig.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo;
                nfseDest.ValoresNfse.BaseCalculoSpecified = nfseOrig.ValoresNfse.BaseCalculoSpecified;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota;
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
            }
            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;
            if (nfseOrig.PrestadorServico != null && nfseOrig.PrestadorServico.Endereco != null)
            {
                nfseDest.EnderecoPrestadorServico = new tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = false;
                if (nfseOrig.PrestadorServico.Endereco.CodigoPais != null)
                {
                    // CodigoPais is text in the reply and an int in the generic type. int.Parse
                    // throws on non-digit text, and the Specified flag is set only when a code was
                    // present.
                    nfseDest.EnderecoPrestadorServico.CodigoPais = int.Parse(nfseOrig.PrestadorServico.Endereco.CodigoPais);
                    nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = true;
                }
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep;
            }
            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }
            if (nfseOrig.DeclaracaoPrestacaoServico == null)
                return;
            nfseDest.DeclaracaoPrestacaoServico = new tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();
            tcInfDeclaracaoPrestacaoServico destInf = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            nfse_fintel_rtc.tcInfDeclaracaoPrestacaoServico origInf = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            destInf.Rps = new tcInfRps();
            destInf.Rps.IdentificacaoRps = new tcIdentificacaoRps();
            destInf.Rps.IdentificacaoRps.Numero = origInf.Rps.IdentificacaoRps.Numero;
            destInf.Rps.IdentificacaoRps.Serie = origInf.Rps.IdentificacaoRps.Serie;
            destInf.Rps.IdentificacaoRps.Tipo = origInf.Rps.IdentificacaoRps.Tipo;
            destInf.Rps.DataEmissao = origInf.Rps.DataEmissao;
            // RPS status is always set to 1 and RpsSubstituido to null, regardless of the reply.
            destInf.Rps.Status = 1;
            destInf.Rps.RpsSubstituido = null;
            destInf.Competencia = origInf.Competencia;
            if (origInf.Servico != null)
            {
                destInf.Servico = new tcDadosServico();
                nfse_fintel_rtc.tcDadosServico origInfServ = origInf.Servico;
                tcDadosServico destInfServ = destInf.Servico;
                if (origInfServ.Valores != null)
                {
                    destInf.Servico.Valores = new tcValoresDeclaracaoServico();
                    nfse_fintel_rtc.tcValoresDeclaracaoServico origInfServValores = origInfServ.Valores;
                    tcValoresDeclaracaoServico destInfServValores = destInfServ.Valores;
                    destInfServValores.ValorServicos = origInfServValores.ValorServicos;
                    destInfServValores.ValorDeducoesSpecified = origInfServValores.ValorDeducoesSpecified;
                    destInfServValores.ValorDeducoes = origInfServValores.ValorDeducoes;
                    destInfServValores.ValorPisSpecified = origInfServValores.ValorPisSpecified;
                    destInfServValores.ValorPis = origInfServValores.ValorPis;
                    destInfServValores.ValorCofinsSpecified = origInfServValores.ValorCofinsSpecified;
                    destInfServValores.ValorCofins = origInfServValores.ValorCofins;
                    destInfServValores.ValorInssSpecified = origInfServValores.ValorInssSpecified;
                    destInfServValores.ValorInss = origInfServValores.ValorInss;
                    destInfServValores.ValorIrSpecified = origInfServValores.ValorIrSpecified;
                    destInfServValores.ValorIr = origInfServValores.ValorIr;
                    destInfServValores.ValorCsllSpecified = origInfServValores.ValorCsllSpecified;
                    destInfServValores.ValorCsll = origInfServValores.ValorCsll;
                    destInfServValores.OutrasRetencoesSpecified = origInfServValores.OutrasRetencoesSpecified;
                    destInfServValores.OutrasRetencoes = origInfServValores.OutrasRetencoes;
                    destInfServValores.ValorIssSpecified = origInfServValores.ValorIssSpecified;
                    destInfServValores.ValorIss = origInfServValores.ValorIss;
                    destInfServValores.AliquotaSpecified = origInfServValores.AliquotaSpecified;
                    destInfServValores.Aliquota = origInfServValores.Aliquota;
                    destInfServValores.DescontoIncondicionadoSpecified = origInfServValores.DescontoIncondicionadoSpecified;
                    destInfServValores.DescontoIncondicionado = origInfServValores.DescontoIncondicionado;
                    destInfServValores.DescontoCondicionadoSpecified = origInfServValores.DescontoCondicionadoSpecified;
                    destInfServValores.DescontoCondicionado = origInfServValores.DescontoCondicionado;
                }
                destInfServ.IssRetido = origInfServ.IssRetido;
                // The city's layout has no Specified flag here: 0 means no retention responsible.
                destInfServ.ResponsavelRetencaoSpecified = origInfServ.ResponsavelRetencao != 0;
                destInfServ.ResponsavelRetencao = origInfServ.ResponsavelRetencao;
                destInfServ.ItemListaServico = origInfServ.ItemListaServico;
                destInfServ.CodigoCnaeSpecified = origInfServ.CodigoCnaeSpecified;
                destInfServ.CodigoCnae = origInfServ.CodigoCnae;
                destInfServ.CodigoTributacaoMunicipio = origInfServ.CodigoTributacaoMunicipio;
                destInfServ.Discriminacao = origInfServ.Discriminacao;
                destInfServ.CodigoMunicipio = origInfServ.CodigoMunicipio;
                destInfServ.CodigoPais = origInfServ.CodigoPais;
                destInfServ.ExigibilidadeISS = origInfServ.ExigibilidadeISS;
                destInfServ.MunicipioIncidenciaSpecified = origInfServ.MunicipioIncidenciaSpecified;
                destInfServ.MunicipioIncidencia = origInfServ.MunicipioIncidencia;
                destInfServ.NumeroProcesso = origInfServ.NumeroProcesso;
            }
            if (origInf.Prestador != null)
            {
                destInf.Prestador = new tcIdentificacaoPrestador();
                destInf.Prestador.CpfCnpj = new tcCpfCnpj();
                // The provider's document choice is always set to Cnpj, whatever the reply held.
                destInf.Prestador.CpfCnpj.ItemElementName = ItemChoiceType.Cnpj;
                destInf.Prestador.CpfCnpj.Item = origInf.Prestador.CpfCnpj.Item;
                destInf.Prestador.InscricaoMunicipal = origInf.Prestador.InscricaoMunicipal;
            }
            if (origInf.Tomador != null)
            {
                destInf.Tomador = new tcDadosTomador();
                destInf.Tomador.IdentificacaoTomador = new tcIdentificacaoTomador();
                destInf.Tomador.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
                // The tomador is read with IdentificacaoTomador and CpfCnpj assumed present. Any
                // source choice other than Cnpj becomes Cpf.
                destInf.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = origInf.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_fintel_rtc.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
                destInf.Tomador.IdentificacaoTomador.CpfCnpj.Item = origInf.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                destInf.Tomador.IdentificacaoTomador.InscricaoMunicipal = origInf.Tomador.IdentificacaoTomador.InscricaoMunicipal;
                destInf.Tomador.RazaoSocial = origInf.Tomador.RazaoSocial;
                if (origInf.Tomador.Endereco != null)
                {
                    destInf.Tomador.Endereco = new tcEndereco();
                    destInf.Tomador.Endereco.Endereco = origInf.Tomador.Endereco.Endereco;
                    destInf.Tomador.Endereco.Numero = origInf.Tomador.Endereco.Numero;
                    destInf.Tomador.Endereco.Complemento = origInf.Tomador.Endereco.Complemento;
                    destInf.Tomador.Endereco.Bairro = origInf.Tomador.Endereco.Bairro;
                    destInf.Tomador.Endereco.CodigoMunicipioSpecified = origInf.Tomador.Endereco.CodigoMunicipioSpecified;
                    destInf.Tomador.Endereco.CodigoMunicipio = origInf.Tomador.Endereco.CodigoMunicipio;
                    destInf.Tomador.Endereco.Uf = origInf.Tomador.Endereco.Uf;
                    destInf.Tomador.Endereco.CodigoPaisSpecified = false;
                    if (origInf.Tomador.Endereco.CodigoPais != null)
                    {
                        destInf.Tomador.Endereco.CodigoPais = int.Parse(origInf.Tomador.Endereco.CodigoPais);
                        destInf.Tomador.Endereco.CodigoPaisSpecified = true;
                    }
                    // Cep is converted with ToString, unlike the provider address above, where it
                    // is assigned directly.
                    destInf.Tomador.Endereco.Cep = origInf.Tomador.Endereco.Cep.ToString();
                }
                if (origInf.Tomador.Contato != null)
                {
                    destInf.Tomador.Contato = new tcContato();
                    destInf.Tomador.Contato.Email = origInf.Tomador.Contato.Email;
                    destInf.Tomador.Contato.Telefone = origInf.Tomador.Contato.Telefone;
                }
            }
            destInf.Intermediario = null;
            destInf.ConstrucaoCivil = null;
            destInf.RegimeEspecialTributacaoSpecified = origInf.RegimeEspecialTributacaoSpecified;
            destInf.RegimeEspecialTributacao = origInf.RegimeEspecialTributacao;
            destInf.OptanteSimplesNacional = origInf.OptanteSimplesNacional;
            destInf.IncentivoFiscal = origInf.IncentivoFiscal;
        }

        /// <summary>
        /// Formats with the pt-BR culture, so the decimal separator is a comma: 1234.5 becomes
        /// "1234,5". A new culture object is created on each call.
        /// </summary>
        private string valor(decimal valor)
        {
            CultureInfo ci = CultureInfo.CreateSpecificCulture("pt-BR");
            return valor.ToString(ci);
        }

        /// <summary>
        /// Shortens an NFS-e number. When the trimmed text has more than 11 characters, the first
        /// nine are dropped and the rest is parsed as a long, which removes leading zeros. The
        /// value is then parsed again as an int, so it must fit that range, and an empty string
        /// gives "0". Example: "12345678900057" has 14 characters, becomes "00057" and returns
        /// "57".
        /// </summary>
        public string retornaNumeroNfse(string numeroNfse)
        {
            int i = 0;
            // Length is tested on the trimmed text, but Substring runs on the untrimmed value, so
            // leading spaces shift which characters are dropped.
            if (numeroNfse.Trim().Length > 11)
                numeroNfse = long.Parse(numeroNfse.Substring(9)).ToString();
            if (numeroNfse != null)
                if (numeroNfse != "")
                    i = Int32.Parse(numeroNfse);
            return i.ToString();
        }

        /// <summary>
        /// Posts one SOAP request and returns the raw reply text. The operation name supplies the
        /// body element and the SOAPAction header. The fixed 2.02 header and the request XML each
        /// go inside CDATA, so the payload is not escaped and must not itself contain the sequence
        /// that closes a CDATA section.
        /// </summary>
        private string Transmite(string url, X509Certificate2 certificado, string operacao, string xml)
        {
            // The inner header declares version 2.02 in the same namespace as NAMESPACE. It is
            // written as literal text, so it changes only here.
            string soap = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:web=\"http://www.fintel.com.br/WebService\"><soapenv:Header/><soapenv:Body><web:" + operacao + "><web:cabecalho><![CDATA[<?xml version=\"1.0\" encoding=\"utf-8\"?><cabecalho versao=\"2.02\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>2.02</versaoDados></cabecalho>]]></web:cabecalho><web:xml><![CDATA[" + xml + "]]></web:xml></web:" + operacao + "></soapenv:Body></soapenv:Envelope>";
            Log.WriteLine("Soap: " + soap);
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)
            System.Net.WebRequest.Create(url);
            // The callback is set on this request rather than globally, so ValidaCertificado
            // applies only to connections made by Transmite.
            req.ServerCertificateValidationCallback = ValidaCertificado;
            // The client certificate is added only for URLs starting with https, in any letter
            // case; plain http requests go without one.
            if (url.ToLower().StartsWith("https"))
            {
                req.ClientCertificates.Add(certificado);
            }
            req.Method = "POST";
            req.ContentType = "text/xml;charset=UTF-8";
            string action = "http://www.fintel.com.br/WebService/" + operacao;
            req.Headers.Add("SOAPAction", action);
            System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();
            byte[] content = UTF8.GetBytes(soap);
            // ContentLength is the UTF-8 byte count, not the character count, so accented
            // characters in the XML are counted at their encoded size.
            req.ContentLength = content.Length;
            // The request stream is closed before GetResponse, so the body is complete before the
            // reply is awaited.
            System.IO.Stream stm = req.GetRequestStream();
            stm.Write(content, 0, content.Length);
            stm.Close();
            // GetResponse throws WebException on HTTP error statuses, including SOAP faults
            // returned as 500. That exception goes to the public Beltaro* caller, because
            // Transmite has no handler.
            System.Net.WebResponse resp = req.GetResponse();
            // Closing the reader also closes the response stream it wraps.
            System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream());
            string respStr = sr.ReadToEnd();
            sr.Close();
            return respStr;
        }

        /// <summary>
        /// Turns the send reply into the generic EnviarLoteRpsResposta. The result element's text
        /// holds the service's own XML, so it is parsed again into the same document, and tags are
        /// then found by local name in any namespace. Messages are passed through; otherwise
        /// NumeroLote, DataRecebimento and Protocolo are copied. A missing one leaves a null list
        /// entry whose InnerText read throws to the caller.
        /// </summary>
        private string TrataRespostaRecepcionarLoteRps(string resp)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With a null XmlResolver the DOM does not fetch external resources, such as a DTD,
            // while parsing the reply.
            doc.XmlResolver = null;
            doc.LoadXml(resp);
            // When the result element is absent the envelope itself is searched, so the later
            // lookups still find the tags in a reply without that wrapper.
            System.Xml.XmlNodeList Este = doc.GetElementsByTagName("RecepcionarLoteRpsResult", "*");
            if (Este != null)
                if (Este.Count > 0)
                {
                    // Loading the InnerText throws if the inner text is not well-formed XML. This
                    // method has no catch, so the exception goes to BeltaroEnviarLoteRps.
                    doc.LoadXml(Este[0].InnerText);
                }
            System.Xml.XmlNodeList numerolote = doc.GetElementsByTagName("NumeroLote", "*");
            System.Xml.XmlNodeList datarecebimento = doc.GetElementsByTagName("DataRecebimento", "*");
            System.Xml.XmlNodeList protocolo = doc.GetElementsByTagName("Protocolo", "*");
            System.Xml.XmlNodeList erros = doc.GetElementsByTagName("ListaMensagemRetorno", "*");
            // Only this exact opening tag in the service's namespace is rewritten, which moves the
            // messages into the generic namespace. The inner XML is inserted as is, without
            // escaping.
            if (erros != null)
                if (erros.Count > 0)
                    return "<EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + erros[0].InnerXml.Replace("<MensagemRetorno xmlns=\"http://nfse.pjf.mg.gov.br/Arquivos/nfseV202.xsd\">", "<MensagemRetorno>") + "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
                else
                    return "<EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + numerolote[0].InnerText + "</NumeroLote><DataRecebimento>" + datarecebimento[0].InnerText + "</DataRecebimento><Protocolo>" + protocolo[0].InnerText + "</Protocolo></EnviarLoteRpsResposta>";
            // Reached only when the node list is null. The else above pairs with the inner Count
            // check, so a present but empty list takes the success branch.
            return resp;
        }

        /// <summary>
        /// Rebuilds the batch query reply as ConsultarLoteRpsResposta. Messages give Situacao 3
        /// with each code and text. Otherwise Situacao 4 with a single CompNfse built from the
        /// first Numero, CodigoVerificacao and DataEmissao, with the second Numero as RPS number
        /// and fixed Serie 1, Tipo 1 and Status 0. Competencia repeats DataEmissao.
        /// </summary>
        private string TrataRespostaConsultarLoteRps(string resp)
        {
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(resp);
                System.Xml.XmlNodeList Este = doc.GetElementsByTagName("ConsultarLoteRpsResult", "*");
                if (Este != null)
                    if (Este.Count > 0)
                    {
                        doc.LoadXml(Este[0].InnerText);
                    }
                // These lookups match the qualified name without a namespace wildcard, so they
                // find only unprefixed tags; MensagemRetorno is searched in any namespace.
                System.Xml.XmlNodeList listaIdentificacaoRps = doc.GetElementsByTagName("IdentificacaoRps");
                System.Xml.XmlNodeList listaNumero = doc.GetElementsByTagName("Numero");
                System.Xml.XmlNodeList listaDataEmissao = doc.GetElementsByTagName("DataEmissao");
                System.Xml.XmlNodeList listaCodigoVerificacao = doc.GetElementsByTagName("CodigoVerificacao");
                System.Xml.XmlNodeList listaMsgsRetorno = doc.GetElementsByTagName("MensagemRetorno", "*");
                // The opening Situacao 3 text is used only when messages exist. The success path
                // returns a separate literal and discards it.
                string retorno = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                     "<Situacao>3</Situacao><ListaMensagemRetorno>";
                if (listaMsgsRetorno != null)
                    if (listaMsgsRetorno.Count > 0)
                    {
                        // Children are read by position. If the reply contains any
                        // IdentificacaoRps, each message is taken to start with it, so code and
                        // text are the second and third children; otherwise they are the first and
                        // second. The text is inserted without escaping.
                        foreach (System.Xml.XmlNode msgRetorno in listaMsgsRetorno)
                        {
                            if (listaIdentificacaoRps != null)
                                if (listaIdentificacaoRps.Count > 0)
                                    retorno += "<MensagemRetorno><Codigo>" + msgRetorno.ChildNodes.Item(1).InnerText + "</Codigo><Mensagem>" + msgRetorno.ChildNodes.Item(2).InnerText + "</Mensagem></MensagemRetorno>";
                                else
                                    retorno += "<MensagemRetorno><Codigo>" + msgRetorno.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + msgRetorno.ChildNodes.Item(1).InnerText + "</Mensagem></MensagemRetorno>";
                        }
                        return retorno + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                    }
                // Only one NFS-e is reported even if the batch produced several. A reply with
                // fewer than two Numero tags makes listaNumero[1] null, and the catch turns that
                // into an error response.
                return "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"nfse.xsd\">" +
                    "<Situacao>4</Situacao><ListaNfse>\n" +
                    "<CompNfse><Nfse><InfNfse><Numero>" + listaNumero[0].InnerText +
                    "</Numero><CodigoVerificacao>" + listaCodigoVerificacao[0].InnerText +
                    "</CodigoVerificacao><DataEmissao>" + listaDataEmissao[0].InnerText +
                    "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + listaNumero[1].InnerText +
                    "</Numero><Serie>1</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + listaDataEmissao[0].InnerText +
                    "</DataEmissao> <Status>0</Status></Rps><Competencia>" + listaDataEmissao[0].InnerText +
                    "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
            }
            catch (Exception ex)
            {
                // The catch also covers an unexpected reply shape, since a missing tag leaves a
                // null list entry whose InnerText read throws. The caller therefore gets a
                // response string rather than an exception.
                Log.WriteLine("ERRO TrataRespostaConsultarLoteRps(): " + ex.Message);
                // Any exception becomes Situacao 1 with code E99 and the exception text, escaped,
                // as the message.
                return "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(ex.Message) + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Reshapes the NFS-e by RPS reply. Messages are passed through exactly as in the send
        /// handler. Otherwise the first CompNfse's inner XML and the provider document go to
        /// FunGenericas.MontaCompNfse, and its output becomes the body of ConsultarNfseRpsResposta
        /// under an XML declaration.
        /// </summary>
        private string TrataRespostaConsultarNfsePorRps(string resp, string cnpj)
        {
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(resp);
                System.Xml.XmlNodeList Este = doc.GetElementsByTagName("ConsultarNfsePorRpsResult", "*");
                if (Este != null)
                    if (Este.Count > 0)
                    {
                        doc.LoadXml(Este[0].InnerText);
                    }
                System.Xml.XmlNodeList listaIdentificacaoRps = doc.GetElementsByTagName("IdentificacaoRps");
                System.Xml.XmlNodeList listaNumero = doc.GetElementsByTagName("Numero");
                System.Xml.XmlNodeList listaDataEmissao = doc.GetElementsByTagName("DataEmissao");
                System.Xml.XmlNodeList listaCodigoVerificacao = doc.GetElementsByTagName("CodigoVerificacao");
                System.Xml.XmlNodeList listaMsgsRetorno = doc.GetElementsByTagName("ListaMensagemRetorno", "*");
                System.Xml.XmlNodeList listaCompNfse = doc.GetElementsByTagName("CompNfse", "*");
                // Any ListaMensagemRetorno, even one with no messages inside, takes the error
                // branch ahead of the NFS-e.
                if (listaMsgsRetorno != null)
                    if (listaMsgsRetorno.Count > 0)
                    {
                        return "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + listaMsgsRetorno[0].InnerXml.Replace("<MensagemRetorno xmlns=\"http://nfse.pjf.mg.gov.br/Arquivos/nfseV202.xsd\">", "<MensagemRetorno>") + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                    }
                // With no CompNfse in the reply, listaCompNfse[0] is null, and the exception from
                // reading it is turned into an E99 response by the catch.
                return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"nfse.xsd\">" +
                    FunGenericas.MontaCompNfse(listaCompNfse[0].InnerXml, cnpj) +
                    "</ConsultarNfseRpsResposta>";
            }
            catch (Exception ex)
            {
                Log.WriteLine("ERRO TrataRespostaConsultarNfsePorRps(): " + ex.Message);
                return "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(ex.Message) + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }
        }

        /// <summary>
        /// Same flow as the RPS query, but the result is wrapped in ListaNfse and only the first
        /// CompNfse is passed on, even when the range matched several notes.
        /// </summary>
        private string TrataRespostaConsultarNfseFaixa(string resp, string cnpj)
        {
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(resp);
                System.Xml.XmlNodeList Este = doc.GetElementsByTagName("ConsultarNfseFaixaResult", "*");
                if (Este != null)
                    if (Este.Count > 0)
                    {
                        doc.LoadXml(Este[0].InnerText);
                    }
                System.Xml.XmlNodeList listaListaNfse = doc.GetElementsByTagName("ListaNfse");
                System.Xml.XmlNodeList listaIdentificacaoRps = doc.GetElementsByTagName("IdentificacaoRps");
                System.Xml.XmlNodeList listaNumero = doc.GetElementsByTagName("Numero");
                System.Xml.XmlNodeList listaDataEmissao = doc.GetElementsByTagName("DataEmissao");
                System.Xml.XmlNodeList listaCodigoVerificacao = doc.GetElementsByTagName("CodigoVerificacao");
                System.Xml.XmlNodeList listaMsgsRetorno = doc.GetElementsByTagName("ListaMensagemRetorno", "*");
                System.Xml.XmlNodeList listaCompNfse = doc.GetElementsByTagName("CompNfse", "*");
                if (listaMsgsRetorno != null)
                    if (listaMsgsRetorno.Count > 0)
                    {
                        return "<ConsultarNfseFaixaResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + listaMsgsRetorno[0].InnerXml.Replace("<MensagemRetorno xmlns=\"http://nfse.pjf.mg.gov.br/Arquivos/nfseV202.xsd\">", "<MensagemRetorno>") + "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
                    }
                // MontaCompNfse gets the provider document given to this handler, the same value
                // BeltaroConsultarNfse used to read the TLS setting.
                return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                     "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"nfse.xsd\">" +
                    "<ListaNfse>" + FunGenericas.MontaCompNfse(listaCompNfse[0].InnerXml, cnpj) + "</ListaNfse>" +
                    "</ConsultarNfseFaixaResposta>";
            }
            catch (Exception ex)
            {
                Log.WriteLine("ERRO TrataRespostaConsultarNfseFaixa(): " + ex.Message);
                return "<ConsultarNfseFaixaResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(ex.Message) + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
            }
        }

        /// <summary>
        /// On success, builds a cancellation confirmation from the first InscricaoMunicipal,
        /// CodigoMunicipio, Numero, CodigoCancelamento and DataHora found anywhere in the reply.
        /// The provider goes out under a Cnpj element holding the caller's document, whatever its
        /// length.
        /// </summary>
        private string TrataRespostaCancelarNfse(string resp, string cnpj)
        {
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(resp);
                System.Xml.XmlNodeList Este = doc.GetElementsByTagName("CancelarNfseResult", "*");
                if (Este != null)
                    if (Este.Count > 0)
                    {
                        doc.LoadXml(Este[0].InnerText);
                    }
                // All lookups here use the namespace wildcard, so Numero is the first element with
                // that local name in the whole reply, wherever it sits.
                System.Xml.XmlNodeList listaInscricaoMunicipal = doc.GetElementsByTagName("InscricaoMunicipal", "*");
                System.Xml.XmlNodeList listaDataHora = doc.GetElementsByTagName("DataHora", "*");
                System.Xml.XmlNodeList listaNumero = doc.GetElementsByTagName("Numero", "*");
                System.Xml.XmlNodeList listaCodigoCancelamento = doc.GetElementsByTagName("CodigoCancelamento", "*");
                System.Xml.XmlNodeList listaCodigoMunicipio = doc.GetElementsByTagName("CodigoMunicipio", "*");
                System.Xml.XmlNodeList listaSucesso = doc.GetElementsByTagName("Sucesso", "*");
                System.Xml.XmlNodeList listaMsgsRetorno = doc.GetElementsByTagName("ListaMensagemRetorno", "*");
                if (listaMsgsRetorno != null)
                    if (listaMsgsRetorno.Count > 0)
                    {
                        return "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + listaMsgsRetorno[0].InnerXml.Replace("<MensagemRetorno xmlns=\"http://nfse.pjf.mg.gov.br/Arquivos/nfseV202.xsd\">", "<MensagemRetorno>") + "</ListaMensagemRetorno></CancelarNfseResposta>";
                    }
                // The confirmation declares versao 2.00 on NfseCancelamento as fixed text,
                // independent of the 2.02 header that was sent.
                return "<?xml version=\"1.0\" ?>" +
                  "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                  "<RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + listaNumero[0].InnerText + "</Numero>" +
                  "<CpfCnpj><Cnpj>" + cnpj + "</Cnpj></CpfCnpj>" + "<InscricaoMunicipal>" + listaInscricaoMunicipal[0].InnerText + "</InscricaoMunicipal><CodigoMunicipio>" + listaCodigoMunicipio[0].InnerText +
                  "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + listaCodigoCancelamento[0].InnerText + "</CodigoCancelamento></InfPedidoCancelamento>" +
                  "</Pedido><DataHora>" + listaDataHora[0].InnerText + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
            }
            catch (Exception ex)
            {
                Log.WriteLine("ERRO TrataRespostaCancelarNfse(): " + ex.Message);
                return "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(ex.Message) + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
        }
    }
}
