/*
 * Checks certificate lookup in the NFe, CTe and NFSe wrappers, comparing the returned name, holder
 * and CNPJ with the values held by Ambiente. Each wrapper reports through its own status codes:
 * the NFe and NFSe ones have four digits and the CTe ones are small integers. A name missing from
 * the store must fail in both styles.
 */
using CTe_DLL.DLL;
using NFe_DLL.Dll;
using NFSe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class CertificadoTests
    {
        public CertificadoTests()
        {
            // xUnit creates a new instance for every test, so this runs before each one; the
            // returned folder is not needed here.
            Ambiente.Pasta();
        }

        [Fact]
        public void NFeEscolheCertificadoELeSeusDados()
        {
            NFeDLL nfe = new NFeDLL();
            // An empty name must give 5402 and come back holding the configured certificate name,
            // which the data call then reuses.
            string nome = "";
            Assert.Equal(5402, nfe.PegarNomeCertificado(ref nome, out string msg));
            Assert.Contains(Ambiente.NomeCertificado, nome);

            int cStat = nfe.PegarDadosCertificado(ref nome, out msg, out string titular, out string cnpj, out string serie,
                                                  out string emissor, out string inicio, out string fim);
            Assert.Equal(5401, cStat);
            Assert.Equal(Ambiente.Titular, titular);
            Assert.Equal(Ambiente.CNPJ, cnpj);
            Assert.NotEqual("", serie);
            Assert.Matches(@"^\d\d/\d\d/\d{4}", fim);
        }

        [Fact]
        public void CTeEscolheCertificadoELeSeusDados()
        {
            CTeDLL cte = new CTeDLL();
            // The CTe call starts from a single space and signals success with 1, then with 0 for
            // the data read.
            string nome = " ";
            Assert.Equal(1, cte.CTePegarNomeCertificado(ref nome, out string msg));
            Assert.Contains(Ambiente.NomeCertificado, nome);

            Assert.Equal(0, cte.CTePegarDadosCertificado(ref nome, out msg, out string titular, out string cnpj, out string serie,
                                                         out string emissor, out string inicio, out string fim));
            Assert.Equal(Ambiente.Titular, titular);
            Assert.Equal(Ambiente.CNPJ, cnpj);
        }

        [Fact]
        public void NFSeEscolheCertificado()
        {
            NFSeDLL nfse = new NFSeDLL();
            string nome = "";
            Assert.Equal(5402, nfse.PegarNomeCertificado(ref nome, out string msg));
            Assert.Contains(Ambiente.NomeCertificado, nome);

            // Passing a name instead of an empty string must give 5401 and a message with the
            // validity end.
            nome = Ambiente.NomeCertificado;
            Assert.Equal(5401, nfse.PegarNomeCertificado(ref nome, out msg));
            Assert.Contains("válido até", msg);
        }

        [Fact]
        public void NomeQueNaoExisteNoRepositorioFalha()
        {
            string nome = "CN=NINGUEM LTDA:99999999000199";
            Assert.Equal(5403, new NFeDLL().PegarNomeCertificado(ref nome, out string msg));
            Assert.Contains("não encontrado", msg);

            nome = "CN=NINGUEM LTDA:99999999000199";
            Assert.Equal(2, new CTeDLL().CTePegarDadosCertificado(ref nome, out msg, out string titular, out string cnpj, out string serie,
                                                                  out string emissor, out string inicio, out string fim));
            Assert.Equal("", titular);
        }
    }
}
