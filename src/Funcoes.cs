using System;
using System.IO;
using System.Xml;

// Helpers shared by the city plug-ins: the configurator's settings and the rebuilt NFS-e.
namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// The provider's entry in Configurador.xml beside the assembly, or null.
        /// </summary>
        private static XmlElement BuscaPrestador(string cpfCnpj)
        {
            XmlDocument configurador = new XmlDocument();
            configurador.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configurador.xml"));
            foreach (XmlElement prestador in configurador.DocumentElement.GetElementsByTagName("Prestador"))
                if (prestador.GetAttribute("CpfCnpj") == cpfCnpj)
                    return prestador;
            return null;
        }

        /// <summary>
        /// The provider's complement of that name; null where the provider or the complement is
        /// not configured.
        /// </summary>
        public static string BuscaComplementosConfigurador(string cpfCnpj, string nome)
        {
            XmlElement prestador = BuscaPrestador(cpfCnpj);
            if (prestador != null)
                foreach (XmlElement complemento in prestador.GetElementsByTagName("Complemento"))
                    if (complemento.GetAttribute("Nome") == nome)
                        return complemento.InnerText;
            return null;
        }

        /// <summary>
        /// True where the provider keeps the city's NFS-e number shortened ("sim").
        /// </summary>
        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            XmlElement prestador = BuscaPrestador(cnpj);
            XmlElement parametro = prestador == null ? null : prestador["NumeroNotaPrefeitura"];
            return parametro != null && parametro.InnerText.Trim().Equals("sim", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rebuilds the content of the city's CompNfse as a CompNfse in the ABRASF namespace. Where
        /// the provider's NumeroNotaPrefeitura is set, InfNfse/Numero is shortened by the plug-in's
        /// rule.
        /// </summary>
        public static string MontaCompNfse(string xml, string cnpj)
        {
            XmlDocument compNfse = new XmlDocument();
            compNfse.LoadXml("<CompNfse xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + xml.Replace("http://nfse.pjf.mg.gov.br/Arquivos/nfseV202.xsd", "http://www.abrasf.org.br/nfse.xsd") + "</CompNfse>");
            XmlNamespaceManager ns = new XmlNamespaceManager(compNfse.NameTable);
            ns.AddNamespace("n", "http://www.abrasf.org.br/nfse.xsd");
            XmlNode numero = compNfse.SelectSingleNode("//n:InfNfse/n:Numero", ns);
            if (numero != null && CarregaParamNumeroNotaPrefeitura(cnpj))
                numero.InnerText = new plugins.plugin_fintel_juizdefora_rtc().retornaNumeroNfse(numero.InnerText);
            return compNfse.DocumentElement.OuterXml;
        }
    }
}
