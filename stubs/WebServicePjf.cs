// Stand-in for the Juiz de Fora city NFS-e web service, which cannot be reached here. It answers
// the plug-in's SOAP calls on http://127.0.0.1:<port>/ and keeps its lots and NFS-e in memory.
// Replies are in the city's namespace, with codes and wording of its own in ABRASF style.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;

namespace stubs
{
    public class WebServicePjf
    {
        private const string WEBSERVICE = "http://www.fintel.com.br/WebService";
        private const string ABRASF = "http://www.abrasf.org.br/nfse.xsd";
        private const string PJF = "http://nfse.pjf.mg.gov.br/Arquivos/nfseV202.xsd";

        private class Lote
        {
            public string Cnpj;
            public List<string> Erros = new List<string>();
            public List<Nota> Notas = new List<Nota>();
        }

        private class Nota
        {
            public long Numero;
            public string Cnpj, Rps, Nfse, Cancelamento;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Lote> lotes = new Dictionary<string, Lote>();
        private readonly List<Nota> notas = new List<Nota>();

        public WebServicePjf(int porta)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + porta + "/");
        }

        public static void Main(string[] args)
        {
            new WebServicePjf(int.Parse(args[0])).Inicia();
            Console.WriteLine("Web service de Juiz de Fora (stand-in) em http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Inicia()
        {
            listener.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            listener.Close();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try { contexto = listener.GetContext(); }
                catch (Exception) { return; }
                string operacao = (contexto.Request.Headers["SOAPAction"] ?? "").Trim('"').Replace(WEBSERVICE + "/", "");
                XmlDocument envelope = new XmlDocument();
                envelope.Load(contexto.Request.InputStream);
                XmlDocument pedido = new XmlDocument();
                pedido.PreserveWhitespace = true;
                pedido.LoadXml(envelope.GetElementsByTagName("xml", WEBSERVICE)[0].InnerText);
                string resposta = Processa(operacao, pedido);
                byte[] corpo = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + operacao + "Response xmlns=\"" + WEBSERVICE + "\"><" + operacao + "Result>" + SecurityElement.Escape(resposta) + "</" + operacao + "Result></" + operacao + "Response></soap:Body></soap:Envelope>");
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
                contexto.Response.Close();
            }
        }

        private string Processa(string operacao, XmlDocument pedido)
        {
            switch (operacao)
            {
                case "RecepcionarLoteRps": return RecepcionarLoteRps(pedido);
                case "ConsultarLoteRps": return ConsultarLoteRps(pedido);
                case "ConsultarNfsePorRps": return ConsultarNfsePorRps(pedido);
                case "ConsultarNfseFaixa": return ConsultarNfseFaixa(pedido);
                case "CancelarNfse": return CancelarNfse(pedido);
            }
            return Erro("Resposta", "E900", "Operação " + operacao + " não oferecida.", "Utilize uma operação do web service.");
        }

        private string RecepcionarLoteRps(XmlDocument pedido)
        {
            if (!AssinaturasConferem(pedido, pedido.DocumentElement))
                return Erro("EnviarLoteRpsResposta", "E160", "Lote sem assinatura ou com assinatura inválida.", "Assine o lote e cada RPS com o certificado do prestador.");
            Lote lote = new Lote { Cnpj = Texto(pedido, "//n:LoteRps/n:CpfCnpj/*") };
            string protocolo = (lotes.Count + 1).ToString();
            lotes[protocolo] = lote;
            XmlNodeList declaracoes = pedido.GetElementsByTagName("InfDeclaracaoPrestacaoServico", ABRASF);
            foreach (XmlElement declaracao in declaracoes)
            {
                string rps = IdentificacaoRps(declaracao);
                if (notas.Exists(n => n.Cnpj == lote.Cnpj && n.Rps == rps))
                    lote.Erros.Add("<MensagemRetorno>" + rps + "<Codigo>E10</Codigo><Mensagem>RPS já informado.</Mensagem></MensagemRetorno>");
            }
            if (lote.Erros.Count == 0)
                foreach (XmlElement declaracao in declaracoes)
                    lote.Notas.Add(GeraNota(lote.Cnpj, declaracao));
            return "<EnviarLoteRpsResposta xmlns=\"" + PJF + "\"><NumeroLote>" + Texto(pedido, "//n:LoteRps/n:NumeroLote") + "</NumeroLote><DataRecebimento>" + DateTime.Now.ToString("s") + "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo></EnviarLoteRpsResposta>";
        }

        private Nota GeraNota(string cnpj, XmlElement declaracao)
        {
            Nota nota = new Nota { Numero = notas.Count + 1, Cnpj = cnpj, Rps = IdentificacaoRps(declaracao) };
            decimal servicos = Valor(declaracao, "ValorServicos");
            decimal descontos = Valor(declaracao, "DescontoIncondicionado") + Valor(declaracao, "DescontoCondicionado");
            decimal baseCalculo = servicos - Valor(declaracao, "ValorDeducoes") - Valor(declaracao, "DescontoIncondicionado");
            decimal iss = Math.Round(baseCalculo * Valor(declaracao, "Aliquota") / 100, 2);
            decimal liquido = servicos - descontos - (Texto(declaracao, "n:Servico/n:IssRetido") == "1" ? iss : 0);
            foreach (string retencao in new[] { "ValorPis", "ValorCofins", "ValorInss", "ValorIr", "ValorCsll", "OutrasRetencoes" })
                liquido -= Valor(declaracao, retencao);
            nota.Nfse = "<Nfse versao=\"2.02\"><InfNfse Id=\"nfse" + nota.Numero + "\"><Numero>" + nota.Numero + "</Numero><CodigoVerificacao>" + Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper() +
                "</CodigoVerificacao><DataEmissao>" + DateTime.Now.ToString("s") + "</DataEmissao><ValoresNfse><BaseCalculo>" + Formata(baseCalculo) + "</BaseCalculo><Aliquota>" + Formata(Valor(declaracao, "Aliquota")) +
                "</Aliquota><ValorIss>" + Formata(iss) + "</ValorIss><ValorLiquidoNfse>" + Formata(liquido) + "</ValorLiquidoNfse></ValoresNfse><PrestadorServico><IdentificacaoPrestador>" +
                NaCidade(declaracao["Prestador", ABRASF].InnerXml) + "</IdentificacaoPrestador></PrestadorServico><OrgaoGerador><CodigoMunicipio>3136702</CodigoMunicipio><Uf>MG</Uf></OrgaoGerador><DeclaracaoPrestacaoServico>" +
                NaCidade(declaracao.OuterXml) + "</DeclaracaoPrestacaoServico></InfNfse></Nfse>";
            notas.Add(nota);
            return nota;
        }

        private string ConsultarLoteRps(XmlDocument pedido)
        {
            Lote lote;
            if (!lotes.TryGetValue(Texto(pedido, "//n:Protocolo"), out lote) || lote.Cnpj != Texto(pedido, "//n:Prestador/n:CpfCnpj/*"))
                return Erro("ConsultarLoteRpsResposta", "E86", "Protocolo de lote inexistente para este prestador.", "Informe o protocolo recebido no envio do lote.");
            if (lote.Erros.Count > 0)
                return "<ConsultarLoteRpsResposta xmlns=\"" + PJF + "\"><Situacao>3</Situacao><ListaMensagemRetornoLote>" + string.Concat(lote.Erros) + "</ListaMensagemRetornoLote></ConsultarLoteRpsResposta>";
            return "<ConsultarLoteRpsResposta xmlns=\"" + PJF + "\"><Situacao>4</Situacao><ListaNfse>" + string.Concat(lote.Notas.ConvertAll(CompNfse)) + "</ListaNfse></ConsultarLoteRpsResposta>";
        }

        private string ConsultarNfsePorRps(XmlDocument pedido)
        {
            string rps = IdentificacaoRps(pedido.DocumentElement), cnpj = Texto(pedido, "//n:Prestador/n:CpfCnpj/*");
            Nota nota = notas.Find(n => n.Cnpj == cnpj && n.Rps == rps);
            if (nota == null)
                return Erro("ConsultarNfseRpsResposta", "E92", "RPS não convertido em NFS-e para este prestador.", "Confira número, série e tipo do RPS.");
            return "<ConsultarNfseRpsResposta xmlns=\"" + PJF + "\">" + CompNfse(nota) + "</ConsultarNfseRpsResposta>";
        }

        private string ConsultarNfseFaixa(XmlDocument pedido)
        {
            long inicial = long.Parse(Texto(pedido, "//n:NumeroNfseInicial"));
            string final = Texto(pedido, "//n:NumeroNfseFinal"), cnpj = Texto(pedido, "//n:Prestador/n:CpfCnpj/*");
            long ultima = final == "" ? inicial : long.Parse(final);
            List<Nota> faixa = notas.FindAll(n => n.Cnpj == cnpj && n.Numero >= inicial && n.Numero <= ultima);
            if (faixa.Count == 0)
                return Erro("ConsultarNfseFaixaResposta", "E78", "Nenhuma NFS-e deste prestador na faixa informada.", "Confira a faixa de números.");
            return "<ConsultarNfseFaixaResposta xmlns=\"" + PJF + "\"><ListaNfse>" + string.Concat(faixa.ConvertAll(CompNfse)) + "</ListaNfse></ConsultarNfseFaixaResposta>";
        }

        private string CancelarNfse(XmlDocument pedido)
        {
            XmlElement pedidoCancelamento = (XmlElement)pedido.GetElementsByTagName("Pedido", ABRASF)[0];
            if (!AssinaturasConferem(pedido, pedidoCancelamento))
                return Erro("CancelarNfseResposta", "E160", "Pedido de cancelamento sem assinatura ou com assinatura inválida.", "Assine InfPedidoCancelamento com o certificado do prestador.");
            string numero = Texto(pedido, "//n:IdentificacaoNfse/n:Numero"), cnpj = Texto(pedido, "//n:IdentificacaoNfse/n:CpfCnpj/*");
            Nota nota = notas.Find(n => n.Numero.ToString() == numero && n.Cnpj == cnpj);
            if (nota == null)
                return Erro("CancelarNfseResposta", "E78", "NFS-e inexistente para este prestador.", "Confira o número da NFS-e e o prestador.");
            if (nota.Cancelamento != null)
                return Erro("CancelarNfseResposta", "E79", "NFS-e já cancelada.", "Nenhuma.");
            nota.Cancelamento = "<NfseCancelamento><Confirmacao>" + NaCidade(pedidoCancelamento.OuterXml) + "<DataHora>" + DateTime.Now.ToString("s") + "</DataHora></Confirmacao></NfseCancelamento>";
            return "<CancelarNfseResposta xmlns=\"" + PJF + "\"><RetCancelamento>" + nota.Cancelamento + "</RetCancelamento></CancelarNfseResposta>";
        }

        private static string CompNfse(Nota nota)
        {
            return "<CompNfse>" + nota.Nfse + nota.Cancelamento + "</CompNfse>";
        }

        /// <summary>
        /// Checks every signature under the element; none at all fails too. An Id resolves to
        /// the first element that carries it.
        /// </summary>
        private static bool AssinaturasConferem(XmlDocument documento, XmlElement elemento)
        {
            XmlNodeList assinaturas = elemento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            foreach (XmlElement assinatura in assinaturas)
            {
                AssinaturaPorId conferencia = new AssinaturaPorId(documento);
                conferencia.LoadXml(assinatura);
                if (!conferencia.CheckSignature())
                    return false;
            }
            return assinaturas.Count > 0;
        }

        private class AssinaturaPorId : SignedXml
        {
            public AssinaturaPorId(XmlDocument documento) : base(documento) { }

            public override XmlElement GetIdElement(XmlDocument documento, string id)
            {
                foreach (XmlElement elemento in documento.GetElementsByTagName("*"))
                    if (elemento.GetAttribute("Id") == id)
                        return elemento;
                return null;
            }
        }

        private static string Erro(string resposta, string codigo, string mensagem, string correcao)
        {
            return "<" + resposta + " xmlns=\"" + PJF + "\"><ListaMensagemRetorno><MensagemRetorno><Codigo>" + codigo + "</Codigo><Mensagem>" + SecurityElement.Escape(mensagem) + "</Mensagem><Correcao>" + SecurityElement.Escape(correcao) + "</Correcao></MensagemRetorno></ListaMensagemRetorno></" + resposta + ">";
        }

        private static string IdentificacaoRps(XmlElement elemento)
        {
            return "<IdentificacaoRps><Numero>" + Texto(elemento, ".//n:IdentificacaoRps/n:Numero") + "</Numero><Serie>" + SecurityElement.Escape(Texto(elemento, ".//n:IdentificacaoRps/n:Serie")) + "</Serie><Tipo>" + Texto(elemento, ".//n:IdentificacaoRps/n:Tipo") + "</Tipo></IdentificacaoRps>";
        }

        private static string Texto(XmlNode no, string caminho)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager((no as XmlDocument ?? no.OwnerDocument).NameTable);
            ns.AddNamespace("n", ABRASF);
            XmlNode encontrado = no.SelectSingleNode(caminho, ns);
            return encontrado == null ? "" : encontrado.InnerText.Trim();
        }

        private static decimal Valor(XmlElement declaracao, string valor)
        {
            string texto = Texto(declaracao, "n:Servico/n:Valores/n:" + valor);
            return texto == "" ? 0 : decimal.Parse(texto, CultureInfo.InvariantCulture);
        }

        private static string Formata(decimal valor)
        {
            return valor.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string NaCidade(string xml)
        {
            return xml.Replace(ABRASF, PJF);
        }
    }
}
