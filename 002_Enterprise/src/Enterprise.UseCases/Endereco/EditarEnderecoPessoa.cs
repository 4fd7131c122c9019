/*
 * Edits an existing address of a person inside one database transaction. Executar opens the
 * transaction and runs _ExecutarValidacoes. Only when every rule passes does it call
 * _ContinuarAposValidacoes, which overwrites the address fields, saves the latitude and longitude
 * add-ons, syncs categories and writes an operation log; otherwise it builds an E000A error
 * result. The transaction is committed in both cases, and an exception rolls it back and is turned
 * into an error result instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Endereco.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.SistemaVendas;
using Enterprise.Validacoes;
using Enterprise.UseCases.Endereco.Helpers;
using Enterprise.UseCases.Endereco.Conversores;

namespace Enterprise.UseCases.Endereco
{
    public class EditarEnderecoPessoa : IEditarEnderecoPessoa
    {
        public ResultadoOperacao<EnderecoOutput> Executar(EditarEnderecoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Begun before validation so the validation queries and the later writes run on
                // the same transaction.
                transactionContext.BeginTransaction(dbContext);
                var validacoes = _ExecutarValidacoes(dados, oidPessoa, dbContext);

                ResultadoOperacao<EnderecoOutput> saida;
                if (validacoes.DadosValidos)
                {
                    saida = _ContinuarAposValidacoes(dados, oidPessoa, dbContext, transactionContext);
                }
                else
                {
                    // Validation failure: no entity has been changed, and the E000A message
                    // template receives the pipeline's message through the %mensagem key.
                    saida = new ResultadoOperacao<EnderecoOutput>();
                    saida.Resultado = null;
                    saida.Status = StatusOperacao.ERRO;
                    saida.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar(
                            "E000A",
                            new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } })
                    };
                }

                // Reached on both success and validation failure; in the failure path nothing was
                // written before the commit.
                transactionContext.Commit();
                return saida;
            }
            catch (Exception ex)
            {
                // Any exception, from the validation queries or the writes, undoes the changes
                // made so far and is returned as an error result rather than propagated.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<EnderecoOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<EditarEnderecoPessoaInput> _ExecutarValidacoes(EditarEnderecoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext)
        {
            // Loaded once with ToList so each per-category rule below checks this in-memory list
            // instead of querying again.
            var categoriasPermitidasEndereco = dbContext.Categorias
                .Where(x => x.CategoriaPaiOid == Oids.Oid.Categoria.ENDERECO).ToList();

            Func<bool> ValidarBairroJaCadastrado = delegate ()
            {
                var obterParametroBairros = _BuscarParametroUsarBairrosPreCadastrados(dbContext);
                // A missing parameter value counts as "N"; only the exact value "S" turns the
                // neighborhood check on.
                bool deveValidarBairroPreCadastrado = (obterParametroBairros.Resultado.Valor ?? "N") == "S";
                if (!deveValidarBairroPreCadastrado)
                {
                    // se o parâmetro estiver desativado, deve permitir cadastrar qualquer valor
                    return true;
                }

                // obter bairro preenchido
                var bairroCategoria = dbContext.Categorias.Where(
                    c => c.CategoriaPaiOid == Oids.Oid.Categoria.BAIRRO
                        && c.Nome == dados.Bairro!.ToUpper()
                ).FirstOrDefault();

                // The typed neighborhood is upper-cased before comparison, so "centro" passes only
                // if a child of the BAIRRO category is named "CENTRO"; stored names are not
                // upper-cased.
                return bairroCategoria != null;
            };

            // The rules are lambdas whose queries run only when Executar is called at the end, but
            // the messages are built now from the current input values.
            var validacoes = new PipelineValidacoes<EditarEnderecoPessoaInput>(dados)
                .Adicionar(_ => dados.Oid > 0, "Oid do endereço é obrigatório.")
                .Adicionar(_ => oidPessoa > 0, "Oid da pessoa é obrigatório.")
                .Adicionar(_ => dbContext.Pessoas.Any(p => p.Oid == oidPessoa),
                    "Pessoa de oid " + oidPessoa + " não encontrada")
                .Adicionar(_ => dbContext.Enderecos.Any(e => e.Oid == dados.Oid && e.PessoaOid == oidPessoa),
                    "Endereço de Oid [" + dados.Oid + "] para Pessoa Oid [" + oidPessoa + "] não encontrado.")
                .Adicionar(_ => dbContext.Cidades.Any(c => c.Oid == dados.CidadeOid),
                    "Cidade não encontrada para o Oid de Cidade informado [" + dados.CidadeOid + "].")
                .Adicionar(_ => ValidarBairroJaCadastrado(),
                    "O 'Bairro' informado (" + dados.Bairro + ") não foi encontrado no registro de bairros pré-cadastrados [parâmetro 'Utilizar no Orçamento bairros pré-cadastrados' ativado].");
            // Adds one rule per requested category: for CategoriasOids [3, 7] two rules are added,
            // each failing unless that id is a child of the ENDERECO category.
            foreach (var cat in dados.CategoriasOids)
            {
                // Each lambda captures its own loop variable, so every rule checks its own id.
                validacoes.Adicionar(_ => categoriasPermitidasEndereco.Any(x => x.Oid == cat),
                    "Categoria [" + cat + "] não é permitida para Endereços.");
            }

            return validacoes.Executar();
        }

        public ResultadoOperacao<EnderecoOutput> _ContinuarAposValidacoes(EditarEnderecoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            
            // Same filter as the existence rule, so once validation has passed the address is
            // expected to be found here.
            var endereco = dbContext.Enderecos
                .Where(e => e.Oid == dados.Oid && e.PessoaOid == oidPessoa).FirstOrDefault();

            // Preenche os campos do endereço com os valores da requisição
            endereco!.Bairro = dados.Bairro;
            endereco.Complemento = dados.Complemento;
            endereco.Referencia = dados.Referencia;
            endereco.Rua = dados.Rua;
            endereco.Cep = dados.Cep;
            endereco.Numero = dados.Numero;
            endereco.CidadeOid = dados.CidadeOid;
            // The update time comes from the database through ObterDataHoraBD rather than from the
            // application clock.
            endereco.AtualizadoEm = new ObterDataHoraBD().Executar(dbContext);
            endereco.AtualizadoPorOid = dados.UsuarioOid;
            endereco.PreservarCamposDeAuditoriaPreenchidos();
            dbContext.SaveOrUpdateEntity(endereco);

            // Aditivo tipo com valor Latitude
            var aditivoLatitude = EnderecoCommonHelper.CriarOuObterAditivoLatitude(dados, endereco.Oid, dbContext);
            dbContext.SaveOrUpdateEntity(aditivoLatitude);

            // Aditivo tipo com valor Longitude
            var aditivoLongitude = EnderecoCommonHelper.CriarOuObterAditivoLongitude(dados, endereco.Oid, dbContext);
            dbContext.SaveOrUpdateEntity(aditivoLongitude);

            // Sincroniza categorias (adicionando e removendo) de acordo com o que veio no request
            EnderecoCommonHelper.SincronizarCategorias(dados.CategoriasOids, endereco.Oid, dbContext);

            // Receives the same context and transaction as the writes above, after the address,
            // add-ons and categories are saved.
            new GravarLogOperacao().Executar(_GerarDadosLog(dados, oidPessoa, endereco.Oid, Operacao.ATUALIZACAO), dbContext, transactionContext);

            // The output is converted from the entity after all saves, so it reflects the values
            // just written.
            return new ResultadoOperacao<EnderecoOutput>()
            {
                Resultado = ConversorEnderecoOutput.ConverterObjetoEnderecoEmEnderecoOutput(endereco),
                Erro = null,
                Status = StatusOperacao.SUCESSO,
            };
        }

        /// <summary>
        /// Builds the log entry for this edit with Filial left empty, and a history text such as
        /// "Edição Endereço [12] - Pessoa [5]" for address 12 of person 5.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(EditarEnderecoPessoaInput dados, int oidPessoa, int oidEndereco, Operacao tipo)
        {
            return new GravarLogOperacaoInput()
            {
                Tipo = tipo,
                Historico = $"Edição Endereço [{oidEndereco}] - Pessoa [{oidPessoa}]",
                Filial = string.Empty,
                Opcao = "Enterprise API - Pessoa Endereço - Edição",
                Arquivo = "EnderecoEdi",
                UsuarioOid = dados.UsuarioOid
            };
        }

        /// <summary>
        /// Wraps the parameter lookup in MemoizeOneArgument over the context argument. As an
        /// instance field, one wrapper exists per EditarEnderecoPessoa object.
        /// </summary>
        private Func<EnterpriseDBContext, ResultadoOperacao<ObterParametroOutput>> _BuscarParametroUsarBairrosPreCadastrados = new MemoizeOneArgument<
            EnterpriseDBContext,
            ResultadoOperacao<ObterParametroOutput>
        >(
            (dbContext) =>
            {
                var obterParametroInput = new ObterParametroInput()
                {
                    NomeInterno = Geral.UTILIZAR_BAIRROS_PRE_CADASTRADOS,
                    OidItem = Enterprise.Oids.Oid.Categoria.GERAL
                };
                var obterParametro = new ObterParametros().Executar(obterParametroInput, dbContext, true);
                return obterParametro;
            }
        ).Memoize();
    }
}
