/*
 * Loads sample requests from the example folder beside the test assembly with XmlSerializer, opens
 * the sample PFX and parses reply strings into XmlDocument. Textos then collects element text by
 * local name, which is how the tests read replies whatever their namespace.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;

namespace plugin_fintel_juizdefora_rtc.Tests
{
    /// <summary>
    /// The example's sample requests and certificate, read as the example host reads them.
    /// </summary>
    internal static class Amostras
    {
        public static T Le<T>(string arquivo)
        {
            using (FileStream entrada = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example", arquivo)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(entrada);
        }

        public static X509Certificate2 Certificado()
        {
            return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example", "certificado.pfx"), "1234");
        }

        public static XmlDocument Xml(string resposta)
        {
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(resposta);
            return documento;
        }

        public static string[] Textos(XmlDocument documento, string elemento)
        {
            // With "*" as the namespace, any element with that local name matches, in document
            // order, so the tests' array comparisons depend on that order.
            XmlNodeList nos = documento.GetElementsByTagName(elemento, "*");
            string[] textos = new string[nos.Count];
            for (int i = 0; i < nos.Count; i++)
                textos[i] = nos[i].InnerText;
            return textos;
        }
    }
}
