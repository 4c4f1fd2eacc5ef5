// Example host: does the host program's part for trying the plug-in, and nothing more.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace exemplo
{
    /// <summary>
    /// Does the host's part: creates the plug-in, reads the operation's generic request from an
    /// XML file, loads the certificate when given, calls the operation and prints the reply.
    /// </summary>
    public static class Exemplo
    {
        /// <summary>
        /// Returns 1 for a wrong argument count or an unknown operation, and 0 after printing the
        /// reply. One argument suits Versao and RetornaURLs; three add the request file and the
        /// service URL; five add a PFX file and its password.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1 && args.Length != 3 && args.Length != 5)
            {
                Console.WriteLine("uso: mono Exemplo.exe <operacao> [arquivo.xml url [certificado.pfx senha]]");
                return 1;
            }
            // Only interface members are called below, so another IPluginSolucao can be created
            // here without changing the switch.
            IPluginSolucao plugin = new plugins.plugin_fintel_juizdefora_rtc();
            // With one or three arguments no certificate is loaded, and the operations receive
            // null.
            X509Certificate2 certificado = args.Length == 5 ? new X509Certificate2(args[3], args[4]) : null;
            string resposta = null, homologacao = null;
            switch (args[0])
            {
                case "Versao": plugin.Versao(ref resposta); break;
                // Both URLs come back through refs and are printed on two lines, producao first.
                case "RetornaURLs": plugin.RetornaURLs(ref resposta, ref homologacao); resposta += Environment.NewLine + homologacao; break;
                case "EnviarLoteRps": plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], certificado, ref resposta); break;
                // 3 and 10 go to the plug-in as tentativas and intervalo; how they are used is up
                // to the plug-in.
                case "EnviarLoteRpsSincrono": plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], certificado, 3, 10, ref resposta); break;
                case "ConsultarLoteRps": plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], certificado, ref resposta); break;
                case "ConsultarNfseRps": plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], certificado, ref resposta); break;
                case "ConsultarNfse": plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(args[1]), args[2], certificado, ref resposta); break;
                case "CancelarNfse": plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(args[1]), args[2], certificado, ref resposta); break;
                default: Console.WriteLine("operação desconhecida: " + args[0]); return 1;
            }
            Console.WriteLine(resposta);
            return 0;
        }

        /// <summary>
        /// Reads the whole file as T. The root element must carry T's name with no namespace,
        /// because the generic request types declare no XmlRoot; for EnviarLoteRps that is
        /// BeltaroEnviarLoteRpsEnvio. Malformed XML makes XmlSerializer throw
        /// InvalidOperationException.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (FileStream entrada = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(entrada);
        }
    }
}
