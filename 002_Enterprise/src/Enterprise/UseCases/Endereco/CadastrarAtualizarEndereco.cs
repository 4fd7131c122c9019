/*
 * Creates or updates a person's address inside one transaction. It first runs a validation
 * pipeline: user lookup, branch and general parameters, pre-registered neighbourhood, city,
 * person, address ownership on update, and allowed categories. If validation passes, it saves the
 * address, upserts its latitude and longitude additive records, and syncs its category
 * classifications. The insert-or-update choice is derived from the input Oid by
 * _ObterTipoOperacao, which both validation and persistence consult. Lookups used several times
 * during validation go through MemoizeOneArgument wrappers keyed by the tuple of arguments passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.Cep;

namespace Enterprise.UseCases.Endereco
{
    public class CadastrarAtualizarEndereco : ICadastrarAtualizarEndereco
    {
        /// <summary>
        /// Chooses the operation from the input Oid, with null read as 0. For example, null or 5
        /// gives INCLUSAO, and 8 gives ATUALIZACAO. Validation, the save branch and the
        /// classification diff all call this, so they agree on the mode.
        /// </summary>
        private Func<CadastrarAtualizarEnderecoInput, Operacao> _ObterTipoOperacao = new MemoizeOneArgument<CadastrarAtualizarEnderecoInput, Operacao>(dados =>
        {
            return dados.Oid.GetValueOrDefault() <= 7 ? Operacao.INCLUSAO : Operacao.ATUALIZACAO;
        }).Memoize();

        /// <summary>
        /// Takes the user Oid and context as one tuple key, because the wrapper accepts a single
        /// argument. The pipeline calls it three times with the same tuple.
        /// </summary>
        private Func<(int? UsuarioOid, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int?, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(
            input => new ObterDadosUsuario().Executar(input.Item1, input.Item2)
        ).Memoize();

        /// <summary>
        /// Looks up the branch-level parameter using the user's OidFilial as OidItem. It is called
        /// only after the user lookup has been validated.
        /// </summary>
        private Func<(int FilialOid, EnterpriseDBContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametroCarregarEnderecoPorCep = new MemoizeOneArgument<(int FilialOid, EnterpriseDBContext), ResultadoOperacao<ObterParametroOutput>>(
            input => new ObterParametros().Executar(
                new ObterParametroInput
                {
                    NomeInterno = Parametros.NucleoComum.Filial.OBTER_ENDERECO_PELO_CEP,
                    OidItem = input.FilialOid
                },
                input.Item2,
                true)
        ).Memoize();

        /// <summary>
        /// Keyed by the context alone, since the parameter item is always the general category.
        /// </summary>
        private Func<EnterpriseDBContext, ResultadoOperacao<ObterParametroOutput>> _BuscarParametroUsarBairrosPreCadastrados = new MemoizeOneArgument<EnterpriseDBContext, ResultadoOperacao<ObterParametroOutput>>(
            dbContext => new ObterParametros()
                .Executar(
                    new ObterParametroInput
                    {
                        NomeInterno = Parametros.SistemaVendas.Geral.UTILIZAR_BAIRROS_PRE_CADASTRADOS,
                        OidItem = Oid.Categoria.GERAL
                    },
                    dbContext,
                    true
                )
        ).Memoize();

        /// <summary>
        /// Wraps BuscarEnderecoPorCep behind the same single-argument memoize helper, with CEP and
        /// context as the tuple key.
        /// </summary>
        private Func<(string Cep, EnterpriseDBContext dBContext), ResultadoOperacao<List<BuscarEnderecoPorCepOutput>>> _BuscarEnderecoPorCep = new MemoizeOneArgument<(string Cep, EnterpriseDBContext dBContext), ResultadoOperacao<List<BuscarEnderecoPorCepOutput>>>(
            input => new BuscarEnderecoPorCep()
                .Executar(
                    new BuscarEnderecoPorCepInput
                    {
                        Cep = input.Cep
                    },
                    input.dBContext
                )
        ).Memoize();


        /// <summary>
        /// Opens the transaction before validating, so reads and writes share it. Commit runs on
        /// both the success and the validation-error branch. Only an exception leads to rollback.
        /// </summary>
        public ResultadoOperacao<CadastrarAtualizarEnderecoOutput> Executar(CadastrarAtualizarEnderecoInput dados, EnterpriseDBContext dBContext, ITransactionContext transactionContext)
        {
            var log = new Log(nameof(CadastrarAtualizarEndereco) + "." + nameof(Executar));
            log.Debug($"usuario oid: {dados.UsuarioOid}");

            try
            {                
                transactionContext.BeginTransaction(dBContext);

                var resultadoValidacao = _ExecutarValidacoes(dados, dBContext);

                // A failed validation becomes an E000A error, with the pipeline's message
                // substituted for %mensagem. Nothing is persisted on this path.
                var resultado = resultadoValidacao.DadosValidos ?
                        _ContinuarAposValidacoes(dados, dBContext) :
                        new ResultadoOperacao<CadastrarAtualizarEnderecoOutput>
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema()
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar(
                                "E000A",
                                    new Dictionary<string, string>()
                                    {
                                        {"%mensagem", resultadoValidacao.Mensagem}
                                    }
                                )
                            }
                        };

                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                // The exception is converted into a ResultadoOperacao instead of being rethrown,
                // so callers always receive a result object.
                return ObterResultadoOperacaoParaExcecao<CadastrarAtualizarEnderecoOutput>.Obter(ex);
            }
        }   

        public ResultadoOperacao<CadastrarAtualizarEnderecoOutput> _ContinuarAposValidacoes(CadastrarAtualizarEnderecoInput dados, EnterpriseDBContext dBContext)
        {
            // The address is built or loaded first because its Oid is needed to link the additive
            // records and classifications that follow.
            Models.Endereco endereco = _ObterTipoOperacao(dados) == Operacao.INCLUSAO ? 
                _CriarEndereco(dados, dBContext) : 
                _AtualizarEndereco(dados, dBContext);            

            dBContext.SaveOrUpdateEntity(endereco);
            // The latitude and longitude records are keyed by the address Oid. For a new address,
            // that Oid is the one just generated in _CriarEndereco.
            dBContext.SaveOrUpdateEntity(_CriarAtualizarAditivoLatitude(dados, endereco.Oid, dBContext));
            dBContext.SaveOrUpdateEntity(_CriarAtualizarAditivoLongitude(dados, endereco.Oid, dBContext));

            // On inclusion there can be no stored classifications, so an empty list skips the
            // query. On update, the stored category Oids for this address are loaded.
            List<int> ClassificacoesJaCadastradasParaEndereco = _ObterTipoOperacao(dados) == Operacao.INCLUSAO ? new List<int>() :
                dBContext.Classificacoes
                .Where(cl => cl.ItemOid == dados.Oid)
                .Select(cl => cl.CategoriaOid)
                .Select(v => (int)v)
                .ToList();

            // Except works as a set difference and drops duplicates. For example, stored [10, 11]
            // and requested [11, 12] give 12 to insert and 10 to delete; 11 is left untouched.
            var categoriasParaInserir = dados.CategoriasOids.ToList().Except(ClassificacoesJaCadastradasParaEndereco).ToList();
            var categoriasParaExcluir = ClassificacoesJaCadastradasParaEndereco.Except(dados.CategoriasOids.ToList()).ToList();

            categoriasParaInserir.ForEach(oidCategoria => _CriarClassificacao(categoriaOid: oidCategoria, Oid: endereco.Oid, dbContext: dBContext));
            categoriasParaExcluir.ForEach(oidCategoria => _ExcluirClassificacao(categoriaOid: oidCategoria, Oid: endereco.Oid, dbContext: dBContext));

            // Flushes the pending additive and address changes before the address is read back.
            dBContext.SaveChanges();

            return new ResultadoOperacao<CadastrarAtualizarEnderecoOutput>
            {
                Resultado = new CadastrarAtualizarEnderecoOutput
                {
                    Endereco = dBContext.Enderecos.Where(e => e.Oid == endereco.Oid).FirstOrDefault()
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }


        /// <summary>
        /// Generates a new Oid for the classification and saves immediately, so each inserted
        /// category is written one at a time.
        /// </summary>
        public void _CriarClassificacao(int Oid, int categoriaOid, EnterpriseDBContext dbContext)
        {
            var classificacao = new Classificacao
            {
                Oid = new GerarOid().Executar<Classificacao>(dbContext),
                CategoriaOid = categoriaOid,
                ItemOid = Oid
            };

            dbContext.Add(classificacao);
            dbContext.SaveChanges();
        }

        /// <summary>
        /// A missing classification is ignored instead of treated as an error.
        /// </summary>
        public void _ExcluirClassificacao(int Oid, int categoriaOid, EnterpriseDBContext dbContext)
        {
            var classificacao = dbContext.Classificacoes
                .Where(cl => cl.CategoriaOid == categoriaOid && cl.ItemOid == Oid)
                .FirstOrDefault();

            if (classificacao != null)
            {
                dbContext.Remove(classificacao);
                dbContext.SaveChanges();
            }
        }

        public ResultadoValidacao<CadastrarAtualizarEnderecoInput> _ExecutarValidacoes(CadastrarAtualizarEnderecoInput dados, EnterpriseDBContext dbContext)
        {
            // Loads only the categories whose parent is the address category. These are the only
            // ones a request may assign.
            List<Models.Categoria> categoriasPermitidasEndereco = dbContext
                .Categorias
                .Where(x => x.CategoriaPaiOid == Oid.Categoria.ENDERECO)
                .ToList();

            // The neighbourhood check only applies when the parameter value is exactly "S"; a null
            // value counts as "N". When active, the neighbourhood name is upper-cased before
            // comparing. For example, "Centro" must match a neighbourhood category named "CENTRO".
            Func<bool> ValidarBairroJaCadastrado = () =>
             (_BuscarParametroUsarBairrosPreCadastrados(dbContext).Resultado.Valor ?? "N") != "S" ?
                   true :
                   dbContext
                     .Categorias
                     .Where(c => c.CategoriaPaiOid == Oid.Categoria.BAIRRO && c.Nome == dados.Bairro.ToUpper())
                     .FirstOrDefault() != null;

            // Rules are registered in order. The branch-parameter rule reads Resultado.OidFilial
            // from the user lookup, so it relies on the earlier user rule for that data. Error
            // messages are given as lambdas where they read a lookup's Erro, and as eager strings
            // otherwise.
            var pipelineValidacoes = new PipelineValidacoes<CadastrarAtualizarEnderecoInput>(dados)
                .Adicionar(_ =>
                    ValidarResultadoOperacao.Executar(
                    _ObterDadosUsuario((dados.UsuarioOid, dbContext))),
                    _ => _ObterDadosUsuario((dados.UsuarioOid, dbContext)).Erro.Mensagem
                )
                .Adicionar(_ =>
                    ValidarResultadoOperacao.Executar(
                    _BuscarParametroCarregarEnderecoPorCep(
                    (_ObterDadosUsuario(
                            (dados.UsuarioOid, dbContext)
                             ).Resultado.OidFilial, dbContext)
                )),
                    _ => _BuscarParametroCarregarEnderecoPorCep(
                    (_ObterDadosUsuario(
                            (dados.UsuarioOid, dbContext)
                             ).Resultado.OidFilial, dbContext)
                ).Erro.Mensagem)
                .Adicionar(_ =>
                    ValidarResultadoOperacao.Executar(
                        _BuscarParametroUsarBairrosPreCadastrados(dbContext)
                    ),
                    _ => _BuscarParametroUsarBairrosPreCadastrados(dbContext).Erro.Mensagem)
                .Adicionar(_ =>
                    ValidarBairroJaCadastrado(),
                    _ =>
                        $"O 'Bairro' informado ({dados.Bairro}) não foi encontrado no registro de bairros pré-cadastrados [parâmetro 'Utilizar no Orçamento bairros pré-cadastrados' ativado].")
                // VALIDAÇÃO: Verifica a cidade
                .Adicionar(_ =>
                        dbContext.Cidades.Where(c => c.Oid == dados.CidadeOid).FirstOrDefault() != null,
                    $"Cidade não encontrada para o Oid de Cidade informado [{dados.CidadeOid}].")
                // VALIDAÇÃO: Verifica pessoa
                .Adicionar(_ => dbContext.Pessoas.Where(p => p.Oid == dados.PessoaOid).FirstOrDefault() != null, $"Pessoa de oid {dados.PessoaOid} não encontrada")
                 // VALIDAÇÃO: Verifica se endereco foi passado em caso de Atualizacao
                 .Adicionar(
                    _ => _ObterTipoOperacao(dados) == Operacao.INCLUSAO ?
                            true :
                            dbContext.Enderecos.Where(i => i.Oid == dados.Oid && i.Pessoa.Oid == dados.PessoaOid).FirstOrDefault() != null,
                    $"Endereço de Oid [{dados.Oid}] para Pessoa Oid [{dados.PessoaOid}] não encontrado."
                 );

            // Adds one rule per requested category Oid, so every category is checked individually
            // against the allowed list.
            dados.CategoriasOids.ToList().ForEach(c => {
                pipelineValidacoes.Adicionar(
                    _ => categoriasPermitidasEndereco.Where(x => x.Oid == c).FirstOrDefault() != null,
                    $"Categoria [{c}] não é permitida para Endereços."
                );
            });
            
            return pipelineValidacoes.Executar();
        }

        public Models.Endereco _CriarEndereco(CadastrarAtualizarEnderecoInput dados, EnterpriseDBContext dBContext)
        {
            // Timestamps come from the database clock, not the application server. Created and
            // updated times share the same value.
            DateTime dataHora = new ObterDataHoraBD().Executar(dBContext);
            
            // Every new address gets this fixed scope value.
            var oidEscopoParaPreencher = 7;

            Models.Endereco endereco = new Models.Endereco
            {
                Oid = new GerarOid().Executar<Models.Endereco>(dBContext),
                EscopoOid = oidEscopoParaPreencher,
                PessoaOid = dados.PessoaOid,
                Bairro = dados.Bairro,
                CriadoPorOid = dados.UsuarioOid,
                AtualizadoPorOid = dados.UsuarioOid,
                CriadoEm = dataHora,
                AtualizadoEm = dataHora,
                Complemento = dados.Complemento, 
                Referencia = dados.Referencia,
                Cep = dados.Cep, 
                Rua = dados.Rua,
                Numero = dados.Numero,
                CidadeOid = dados.CidadeOid
            };
            // Called after the audit fields are set on the new entity.
            endereco.PreservarCamposDeAuditoriaPreenchidos();
            return endereco;
        }

        public Models.Endereco _AtualizarEndereco(CadastrarAtualizarEnderecoInput dados, EnterpriseDBContext dBContext)
        {
            // Filters by both address and person Oid, matching the ownership rule checked during
            // validation.
            var endereco = dBContext.Enderecos.Where(e => e.Oid == dados.Oid && e.PessoaOid == dados.PessoaOid).FirstOrDefault();
            endereco.Bairro = dados.Bairro;
            endereco.CriadoPorOid = dados.UsuarioOid;
            endereco.AtualizadoPorOid = dados.UsuarioOid;
            endereco.Complemento = dados.Complemento;
            endereco.Referencia = dados.Referencia;
            endereco.Rua = dados.Rua;
            endereco.Cep = dados.Cep;
            endereco.Numero = dados.Numero;
            endereco.CidadeOid = dados.CidadeOid;

            // Only the update timestamp is refreshed. CriadoEm keeps its stored value.
            endereco.AtualizadoEm = new ObterDataHoraBD().Executar(dBContext);

            endereco.PreservarCamposDeAuditoriaPreenchidos();

            return endereco;
        }


        /// <summary>
        /// Reuses the existing latitude record for this address if one exists; otherwise it creates
        /// one with a new Oid. In both cases ValorTexto is overwritten with the input, even when
        /// that input is null.
        /// </summary>
        public Aditivo _CriarAtualizarAditivoLatitude(CadastrarAtualizarEnderecoInput dados, int oidItem, EnterpriseDBContext dBContext)
        {
            var aditivo = dBContext.Aditivos.Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.Endereco.LATITUDE && a.ItemOid == oidItem).FirstOrDefault();
            aditivo ??= new Aditivo
            {
                Oid = new GerarOid().Executar<Aditivo>(dBContext),
                ItemOid = oidItem,
                DadoAdicionalOid = Oid.DadoAdicional.Endereco.LATITUDE
            };
            aditivo.ValorTexto = dados.Latitude;
            return aditivo;
        }

        /// <summary>
        /// Same upsert as the latitude method, keyed by the longitude additional-data Oid.
        /// </summary>
        public Aditivo _CriarAtualizarAditivoLongitude(CadastrarAtualizarEnderecoInput dados, int oidItem, EnterpriseDBContext dBContext)
        {
            var aditivo = dBContext.Aditivos.Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.Endereco.LONGITUDE && a.ItemOid == oidItem).FirstOrDefault();
            aditivo ??= new Aditivo
            {
                Oid = new GerarOid().Executar<Aditivo>(dBContext),
                ItemOid = oidItem,
                DadoAdicionalOid = Oid.DadoAdicional.Endereco.LONGITUDE
            };
            aditivo.ValorTexto = dados.Longitude;
            return aditivo;
        }
    }
}
