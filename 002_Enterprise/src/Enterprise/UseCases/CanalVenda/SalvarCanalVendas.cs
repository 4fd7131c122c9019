/*
 * Creates or updates a sales channel (CanalVenda) inside a transaction. The transaction is opened
 * before validation and committed after either outcome, whether the record was saved or an E000A
 * validation error was built. On any exception it rolls back and returns the converted error
 * instead. An Id greater than zero means update, and anything else means insert. Validation and
 * saving each derive that mode separately from the same input.
 */
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB.TransactionContext;
using Enterprise.DB;

namespace Enterprise.UseCases.CanalVenda
{
    public class SalvarCanalVenda
    {
        public ResultadoOperacao<SalvarCanalVendaOutput> Executar(SalvarCanalVendaInput dados,
                                                EnterpriseDBContext dBContext,
                                                ITransactionContext transactionContext)
        {
            try
            {
                // The transaction starts first, so the validation lookups and the save run within
                // it.
                transactionContext.BeginTransaction(dBContext);

                ResultadoValidacao<SalvarCanalVendaInput> validacoesResultado = _ExecutarValidacoes(dados, dBContext);

                ResultadoOperacao<SalvarCanalVendaOutput> statusOperacao;
                if (validacoesResultado.DadosValidos)
                {
                    statusOperacao = _SalvarNoBanco(dados, dBContext);
                }
                else
                {
                    statusOperacao = new ResultadoOperacao<SalvarCanalVendaOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", validacoesResultado?.Mensagem }
                            })
                        }
                    };
                }
                // Commit also runs when validation failed; nothing was written in that case.
                transactionContext.Commit();
                return statusOperacao;
            }
            catch (Exception e)
            {
                // SingleOrDefault throws when more than one row matches, so duplicate data also
                // ends up here and is rolled back.
                transactionContext.Rollback();
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<SalvarCanalVendaOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<SalvarCanalVendaInput> _ExecutarValidacoes(SalvarCanalVendaInput dados,
                                                                 EnterpriseDBContext dBContext)
        {
            // Id null or 0 means insert. For example, Id 7 means update, and it must find row 7.
            bool estaAtualizando = dados.Id.GetValueOrDefault() > 0;

            // The rules cover the update target existing, a unique description among other ids, a
            // non-blank description, a length of at most 254 characters, and Id 1 never being
            // modified.
            return new PipelineValidacoes<SalvarCanalVendaInput>(dados)
                .Adicionar(_ => !estaAtualizando || dBContext.CanaisVenda.Where(x=> x.Id == Convert.ToInt32(dados.Id)).SingleOrDefault() != null, $"CanalVenda de Id [{dados.Id}] não encontrado ou inativo.")
                .Adicionar(_ => dBContext.CanaisVenda.Where(x => x.Descricao == dados.Descricao && x.Id != dados.Id).SingleOrDefault() == null, "Já existe um registro com a descrição  " + dados.Descricao)
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Descricao), "Campo 'Descrição' não pode ser vazio.")
                .Adicionar(_ => dados.Descricao.Length < 255, "Campo 'Descrição' pode ter no máximo 254 caracteres.")
                .Adicionar(_ => dados.Id != 1, $"CanalVenda de Id 1 não pode ser modificado.")
                .Executar();

        }

        public ResultadoOperacao<SalvarCanalVendaOutput> _SalvarNoBanco(SalvarCanalVendaInput dados,
                                                     EnterpriseDBContext dBContext)
        {

            bool estaAtualizando = dados.Id.GetValueOrDefault() > 0;
            // For an update the entity is loaded again. Validation already confirmed that it
            // exists.
            Models.CanalVenda canalVenda = !estaAtualizando ? new Models.CanalVenda() : dBContext.CanaisVenda.Where(x => x.Id == dados.Id).SingleOrDefault();

            canalVenda.Descricao = dados.Descricao;
            // Inativo is a non-nullable byte in the input, so an unset value saves as 0.
            canalVenda.Inativo = dados.Inativo;

            // SaveOrUpdateEntity persists both new and loaded entities, and the outer Commit
            // finalises them.
            dBContext.SaveOrUpdateEntity(canalVenda);

            var output = new ResultadoOperacao<SalvarCanalVendaOutput>()
            {
                Resultado = new SalvarCanalVendaOutput() { CanalVenda = canalVenda },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

            return output;
        }
    }

    public record SalvarCanalVendaInput
    {
        public int? Id { get; set; }
        public string Descricao { get; set; }
        public byte Inativo { get; set; }
    }

    public record SalvarCanalVendaOutput
    {
        public Models.CanalVenda CanalVenda { get; set; }
    }
}
