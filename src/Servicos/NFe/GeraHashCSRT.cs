/*
 * Builds the technical-contact information group XML for an NF-e. The CNPJ is normalized by
 * TratarCNPJCPF, the phone is reduced to digits and the other fields are trimmed. The four contact
 * fields are required. The NFe utility's infRespTec then produces the XML returned in
 * XMLGrupoInformacao.
 */
using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFe
{
    class GeraHashCSRT
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool GerarHashCSRT(string CNPJ, string xContato, string email, string fone, string IdCSRT,
                                    string CSRT, string chaveNFes, out string msgResultado, out string XMLGrupoInformacao)
        {
            CNPJ = TrataDados.TratarCNPJCPF(CNPJ);
            xContato = xContato.Trim();
            email = email.Trim();
            // The phone is reduced to digits before validation, so a phone with no digits counts
            // as missing.
            fone = TrataDados.RetornaApenasNumeros(fone);
            IdCSRT = IdCSRT.Trim();
            chaveNFes = chaveNFes.Trim();
            CSRT = CSRT.Trim();

            msgResultado = "";
            XMLGrupoInformacao = "";

            // A true result means a contact field is empty. IdCSRT, CSRT and chaveNFes are not
            // checked and may be empty.
            if (ValidarGerarHashCSRT(ref msgResultado, CNPJ, xContato, email, fone))
                return false;

            // The result is returned with true without any check of its content.
            XMLGrupoInformacao = nfe.infRespTec(CNPJ,xContato, email, fone, IdCSRT, CSRT, chaveNFes);

            return true;
        }

        /// <summary>
        /// Checks CNPJ, contact, email and phone in that order and reports only the first empty
        /// one.
        /// </summary>
        private bool ValidarGerarHashCSRT(ref string msgResultado, string CNPJ, string xContato, string email, string fone)
        {
            if (string.IsNullOrEmpty(CNPJ))
            {
                msgResultado = "NFeGeraDANFe: parâmetro sCNPJ não foi informado!";
                return true;

            }

            if (string.IsNullOrEmpty(xContato))
            {
                msgResultado = "NFeGeraDANFe: parâmetro sxContato não foi informado!";
                return true;

            }

            if (string.IsNullOrEmpty(email))
            {
                msgResultado = "NFeGeraDANFe: parâmetro semail não foi informado!";
                return true;

            }

            if (string.IsNullOrEmpty(fone))
            {
                msgResultado = "NFeGeraDANFe: parâmetro sfone não foi informado!";
                return true;

            }

            return false;
        }
    }
}
