/*
 * Reads the identity data of one branch, chosen by its OID: its code, CNPJ, company name and two
 * registration values. Executar turns any exception from ObterNoBanco into a ResultadoOperacao.
 * ObterNoBanco maps each returned row to a FilialComRazaoSocialOutput and wraps the list in a
 * PAFNFCeListarFiliaisComRazaoSocialOutput.
 */
using Enterprise.DB;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using static System.Net.WebRequestMethods;
using static Enterprise.UseCases.OperadorCaixa.PAFNFCeListarFiliaisComRazaoSocial;

namespace Enterprise.UseCases.OperadorCaixa
{
    public class PAFNFCeListarFiliaisComRazaoSocial
    {
        public ResultadoOperacao<PAFNFCeListarFiliaisComRazaoSocialOutput>
            Executar(int oidFilial, EnterpriseDBContext dbContext)
        {
            // Any exception from the query or the parsing becomes the returned result, so callers
            // read its status.
            try
            {
                return ObterNoBanco(oidFilial, dbContext);
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarFiliaisComRazaoSocialOutput>.Obter(e);
            }
        }

        public ResultadoOperacao<PAFNFCeListarFiliaisComRazaoSocialOutput>
            ObterNoBanco(int OidFilial, EnterpriseDBContext dbContext)
        {
            // The OID is an int, so interpolating it adds only digits. Each scalar subquery reads
            // an ADITIVO value tied to the branch, and ISNULL turns a missing value into an empty
            // string. A subquery matching more than one row makes SQL Server raise an error, which
            // Executar's catch returns as the result. The inner join to FILIAL_R drops a branch
            // with no row there, leaving an empty list.
            List<Dictionary<string, string>> FiliaisComRazaoSocial = ExecutarSQL.Dict($@"SELECT FL.FILIAL CODIGOFILIAL, FL.OID, FL.CGC CNPJ, FLR.RAZAOSOCIAL,
                                                       ISNULL((SELECT A.SVALOR FROM ADITIVO A WHERE A.RITEM = FL.OID AND A.RDEFINICAO = 3009),'') INSCRICAOESTADUAL, 
                                                       ISNULL((SELECT A1.SVALOR FROM ADITIVO A1, DADOADICIONAL D1 WHERE D1.RTIPO = 10394 AND D1.OID = A1.RDEFINICAO AND A1.RITEM = FL.OID),'') INSCRICAOMUNICIPAL 
                                                FROM FILIALCAD FL 
                                                JOIN FILIAL_R FLR ON FLR.OID = FL.OID
                                                WHERE FL.OID = '{OidFilial}'",
                                                   dbContext);

            // OID is the only parsed column: int.Parse throws if it is null or not an integer,
            // while text columns fall back to "".
            List<FilialComRazaoSocialOutput> FiliaisComRazaoSocialList = FiliaisComRazaoSocial.Select(r => new FilialComRazaoSocialOutput
            {
                CodigoFilial = r["CODIGOFILIAL"]?.ToString() ?? "",
                RazaoSocial = r["RAZAOSOCIAL"]?.ToString() ?? "",
                Oid = int.Parse(r["OID"]),
                Cnpj = r["CNPJ"]?.ToString() ?? "",
                InscricaoEstadual = r["INSCRICAOESTADUAL"]?.ToString() ?? "",
                InscricaoMunicipal = r["INSCRICAOMUNICIPAL"]?.ToString() ?? ""


            }).ToList();



            // Status is SUCESSO even when no branch matched and the list is empty.
            return new ResultadoOperacao<PAFNFCeListarFiliaisComRazaoSocialOutput>
            {
                Resultado = new PAFNFCeListarFiliaisComRazaoSocialOutput
                {
                    Filiais = FiliaisComRazaoSocialList
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }


    }
}
