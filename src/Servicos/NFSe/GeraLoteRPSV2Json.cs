/*
 * Turns a JSON RPS into a signed NFS-e batch-submission XML holding one RPS. The JSON is converted
 * to XML and the Rps element is signed. The provider's CNPJ/CPF and municipal registration are
 * then cut out of the signed text by plain string search. The RPS is wrapped into an
 * EnviarLoteRpsEnvio envelope, and the envelope is signed again. Both signatures go through the
 * same NFSe utility field, and a failure in either one returns an empty string.
 */
using Newtonsoft.Json;
using System;
using System.Xml;

namespace Garlerex.Servicos.NFSe
{
    public class GeraLoteRPSV2Json
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util();

        public string GerarLoteRPSV2Json(string codMunicipio, string nomeCertificado, string lote, string arquivoJSon)
        {
            int cStat = 0;
            string msgResultado = "";

            // DeserializeXmlNode needs the JSON to have a single root property. The same document
            // object is reused below to reparse the signed RPS.
            XmlDocument doc = JsonConvert.DeserializeXmlNode(arquivoJSon);
            // Signs the Rps element referenced by its Id attribute. Only status 5300 is taken as
            // success, and the utility's message is not passed to the caller.
            string XMLRPS = this.NFSe.Assinar(doc.OuterXml, "Rps", "Id", nomeCertificado, out cStat, out msgResultado);
            if (cStat != 5300)
                return "";

            // The provider's CpfCnpj content (Cnpj or Cpf) follows the 20-character tag sequence
            // and goes into the batch as it is; without that sequence it stays empty.
            int inicioCpfCnpj = XMLRPS.IndexOf("<Prestador><CpfCnpj>");
            string CpfCnpj = inicioCpfCnpj > -1 ? XMLRPS.Substring(inicioCpfCnpj + 20, XMLRPS.IndexOf("</CpfCnpj>", inicioCpfCnpj) - inicioCpfCnpj - 20) : "";
            string InscMunicipal = "";

            // The registration is taken only when it sits right after CpfCnpj and right before the
            // end of Prestador. The text is cut at the closing tag, and then the 30-character
            // '</CpfCnpj><InscricaoMunicipal>' run is skipped, so
            // '...</CpfCnpj><InscricaoMunicipal>123</InscricaoMunicipal></Prestador>' yields
            // '123'.
            if (XMLRPS.IndexOf("</InscricaoMunicipal></Prestador>")> -1 && XMLRPS.IndexOf("</CpfCnpj><InscricaoMunicipal>") > -1)
                InscMunicipal = XMLRPS.Substring(0, XMLRPS.IndexOf("</InscricaoMunicipal></Prestador>")).Substring(XMLRPS.IndexOf("</CpfCnpj><InscricaoMunicipal>") + 30);

            XMLRPS = "<Rps xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"+XMLRPS+"</Rps>";
            // Reloading the wrapped RPS makes malformed text throw an XmlException here, before
            // the batch is built.
            doc.LoadXml(XMLRPS);

            // The batch always declares version 2.03 and QuantidadeRps 1. InscricaoMunicipal is
            // left out entirely when none was found.
            string XMLENVLOTE = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"+
                           "<LoteRps versao=\"2.03\"><NumeroLote>"+lote+"</NumeroLote><CpfCnpj>"+
                           CpfCnpj+"</CpfCnpj>"+
                            (InscMunicipal != "" ?  "<InscricaoMunicipal>" + InscMunicipal + "</InscricaoMunicipal>" : "")+
                           "<QuantidadeRps>1</QuantidadeRps><ListaRps>"+
                           XMLRPS+"</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

            // The second signing call passes empty tag and attribute names, so the choice of what
            // to sign is left to Assinar.
            XMLENVLOTE = this.NFSe.Assinar(XMLENVLOTE, "", "", nomeCertificado, out cStat, out msgResultado);
            if (cStat != 5300)
                return "";
            return XMLENVLOTE;
        }
    }
}
