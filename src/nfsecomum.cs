using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using nfsetipos;

// What every city plug-in shares with the host: the plug-in interface, the integrator's log,
// the generic replies, and XML signing and schema validation.
namespace nfsecomum
{
    /// <summary>
    /// The operations that the host calls on a city plug-in.
    /// </summary>
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    /// <summary>
    /// The integrator's log, integrador.log beside the assembly.
    /// </summary>
    public static class Log
    {
        private static readonly object trava = new object();

        public static void WriteLine(string linha)
        {
            lock (trava)
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "integrador.log"), DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss ") + linha + Environment.NewLine, Encoding.UTF8);
        }
    }

    public static class Rotinas
    {
        /// <summary>
        /// The ABRASF reply for an operation that the city does not offer.
        /// </summary>
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E900</Codigo><Mensagem>Operação " + operacao + " não implementada para este município.</Mensagem><Correcao>Utilize uma operação oferecida pelo município.</Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }

    public static class AssinadorXml
    {
        /// <summary>
        /// Signs each element named tag (RSA-SHA1, enveloped and C14N transforms, the certificate
        /// in KeyInfo). With tagFilha, the child of that name is signed by its atributoId and the
        /// signature is appended to the element; elements without that child are passed over.
        /// Without tagFilha, the element itself is signed and the signature follows it.
        /// </summary>
        public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string tagFilha, ref XmlDocument documento)
        {
            XmlNodeList elementos = documento.GetElementsByTagName(tag, "*");
            XmlElement[] copia = new XmlElement[elementos.Count];
            for (int i = 0; i < elementos.Count; i++)
                copia[i] = (XmlElement)elementos[i];
            foreach (XmlElement elemento in copia)
            {
                XmlElement alvo = elemento;
                if (tagFilha != null)
                {
                    alvo = null;
                    foreach (XmlNode filho in elemento.ChildNodes)
                        if (filho is XmlElement && filho.LocalName == tagFilha)
                            alvo = (XmlElement)filho;
                    if (alvo == null)
                        continue;
                }
                AssinaturaDoElemento assinatura = new AssinaturaDoElemento(documento, alvo, atributoId);
                assinatura.SigningKey = certificado.PrivateKey;
                assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                Reference referencia = new Reference("#" + alvo.GetAttribute(atributoId));
                referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.KeyInfo = keyInfo;
                assinatura.ComputeSignature();
                XmlElement xmlAssinatura = (XmlElement)documento.ImportNode(assinatura.GetXml(), true);
                if (tagFilha != null)
                    elemento.AppendChild(xmlAssinatura);
                else
                    elemento.ParentNode.InsertAfter(xmlAssinatura, elemento);
            }
        }

        /// <summary>
        /// The reference resolves to the element being signed, even where another element
        /// carries the same Id.
        /// </summary>
        private class AssinaturaDoElemento : SignedXml
        {
            private readonly XmlElement alvo;
            private readonly string atributoId;

            public AssinaturaDoElemento(XmlDocument documento, XmlElement alvo, string atributoId) : base(documento)
            {
                this.alvo = alvo;
                this.atributoId = atributoId;
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                return alvo.GetAttribute(atributoId) == idValue ? alvo : base.GetIdElement(document, idValue);
            }
        }
    }

    public static class ValidadorXml
    {
        /// <summary>
        /// Validates the document against the schema file beside the assembly and throws with
        /// every schema error in the message.
        /// </summary>
        public static void ValidaXML(string ns, string arquivoXsd, XmlDocument documento)
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            schemas.Add(ns, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivoXsd));
            documento.Schemas = schemas;
            StringBuilder erros = new StringBuilder();
            documento.Validate((sender, e) => erros.AppendLine(e.Message));
            if (erros.Length > 0)
                throw new XmlSchemaValidationException("XML inválido pelo schema " + arquivoXsd + ":" + Environment.NewLine + erros);
        }
    }
}
