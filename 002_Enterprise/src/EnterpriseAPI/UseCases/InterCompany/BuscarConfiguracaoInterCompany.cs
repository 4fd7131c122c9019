/*
 * Reads the intercompany configuration row from the given database and returns it with both
 * database passwords passed through Criptografia.DescriptografarSenhaRenretraIni. Executar wraps
 * _ObterNoBanco so any exception becomes an error result. A missing row gives an ERRO status with
 * a message and no CodigoErro.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Enterprise.UseCases.InterCompany
{
    public class BuscarConfiguracaoInterCompany
    {
        public ResultadoOperacao<BuscarConfiguracaoInterCompanyOutput> Executar(EnterpriseDBContext dbContext)
        {
            try
            {
               return this._ObterNoBanco(dbContext);
            }
            catch (Exception e)
            {
                var resultadoOperacao = ObterResultadoOperacaoParaExcecao<BuscarConfiguracaoInterCompanyOutput>.Obter(e, e.Message);
                return resultadoOperacao;
            }
        }

       public ResultadoOperacao<BuscarConfiguracaoInterCompanyOutput> _ObterNoBanco(EnterpriseDBContext dbContext)
        {
            // AsNoTracking means the password values replaced below are not written back by
            // SaveChanges. FirstOrDefault takes the first row the query returns.
            ConfiguracaoInterCompany? configuracao = dbContext.ConfiguracoesInterCompany.AsNoTracking().FirstOrDefault();

            if (configuracao == null)
            {
                return new ResultadoOperacao<BuscarConfiguracaoInterCompanyOutput>
                {
                    Resultado = null,
                    Erro = new ErroSistema { Mensagem = "Não foi encontrada nenhuma configuração intercompany no banco de dados" },
                    Status = StatusOperacao.ERRO
                };
            }
            else if (configuracao != null)
            {
                // Both passwords are replaced only on the returned object.
                configuracao.SenhaBDContaPag = Criptografia.DescriptografarSenhaRenretraIni(configuracao?.SenhaBDContaPag);
                configuracao.SenhaBDContaRec = Criptografia.DescriptografarSenhaRenretraIni(configuracao?.SenhaBDContaRec);
            }

            BuscarConfiguracaoInterCompanyOutput output = new BuscarConfiguracaoInterCompanyOutput()
            {
                Configuracao = configuracao
            };

            return new ResultadoOperacao<BuscarConfiguracaoInterCompanyOutput>
            {
                Resultado = output,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
