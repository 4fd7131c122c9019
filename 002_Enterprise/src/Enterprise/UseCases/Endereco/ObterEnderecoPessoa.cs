/*
 * Fetches one address that belongs to a given person and returns it as an EnderecoOutput inside a
 * ResultadoOperacao. Executar first runs a validation pipeline over both ids. It checks that each
 * id is positive, that the person exists, and that an address with that id is linked to that
 * person. Only when the data is valid does it load the address with its related data and convert
 * it. Invalid input yields an error result carrying the validation message, and any exception is
 * turned into a result by a shared helper.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Endereco.Contratos;
using Enterprise.UseCases.Endereco.Conversores;

namespace Enterprise.UseCases.Endereco
{
    public class ObterEnderecoPessoa : IObterEnderecoPessoa
    {
        public ResultadoOperacao<EnderecoOutput> Executar(int oidPessoa, int oidEndereco, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacoes = this._ExecutarValidacoes(oidPessoa, oidEndereco, dbContext);
                // On failed validation the result has a null Resultado and error code E000A, with
                // the pipeline's Mensagem filling the %mensagem placeholder of the error text.
                return validacoes.DadosValidos ?
                    _ContinuarAposValidacoes(oidPessoa, oidEndereco, dbContext)
                    :
                    new ResultadoOperacao<EnderecoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new()
                            {
                                { "%mensagem", validacoes.Mensagem }
                            })
                        }
                    };
            }
            catch (Exception ex)
            {
                // Exceptions raised by the database queries or by the conversion are caught here,
                // so callers receive a ResultadoOperacao instead of an exception.
                return ObterResultadoOperacaoParaExcecao<EnderecoOutput>.Obter(ex);
            }
        }
        public ResultadoValidacao<(int oidPesosoa, int oidEndereco)> _ExecutarValidacoes(int oidPessoa, int oidEndereco, EnterpriseDBContext dbContext)
        {
            var dadosValidar = (oidPessoa, oidEndereco);
            // The checks ignore the pipeline's tuple argument and use the captured parameters. The
            // last check needs both Oid and PessoaOid to match, so an existing address of another
            // person is reported as not found.
            var retornoValidacoes = new PipelineValidacoes<(int, int)>(dadosValidar)
            .Adicionar((_) => oidPessoa > 0, "Oid da pessoa é obrigatório.")
            .Adicionar((_) => oidEndereco > 0, "Oid do endereço é obrigatório.")
            .Adicionar((_) => dbContext.Pessoas.Any(p => p.Oid == oidPessoa), $"Pessoa de Oid [{oidPessoa}] não encontrada.")
            .Adicionar((_) => dbContext.Enderecos.Any(e => e.Oid == oidEndereco && e.PessoaOid == oidPessoa), $"Endereço de Oid [{oidEndereco}] para Pessoa Oid [{oidPessoa}] não encontrado.")
            .Executar();

            return retornoValidacoes;
        }
        public ResultadoOperacao<EnderecoOutput> _ContinuarAposValidacoes(int oidPessoa, int oidEndereco, EnterpriseDBContext dbContext)
        {
            // Uses the same ownership filter as validation, and eager-loads Cidade with Provincia,
            // Classificacoes with Categoria, and Aditivos in the same query.
            Models.Endereco? endereco = dbContext.Enderecos
                                        .Include(e => e.Cidade)
                                        .ThenInclude(c => c.Provincia)
                                        .Include(e => e.Classificacoes)
                                        .ThenInclude(cl => cl.Categoria)
                                        .Include(e => e.Aditivos)
                                        .Where(e => e.Oid == oidEndereco && e.PessoaOid == oidPessoa)
                                        .FirstOrDefault();
            return new()
            {
                Resultado = endereco.ConverterObjetoEnderecoEmEnderecoOutput(),
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
