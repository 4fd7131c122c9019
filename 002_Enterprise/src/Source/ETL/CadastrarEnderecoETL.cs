/*
 * Registers an address for a person. It first runs a validation pipeline that checks the user, two
 * parameters, the pre-registered neighborhood list, the city, the person and the allowed
 * categories. It then builds the address entity, its latitude and longitude additive rows, and one
 * classification per distinct category. A failed validation returns error E000A before any entity
 * is added, and dryRun returns success with no result right after validation. With persistir true
 * the entity work runs in a transaction on the supplied transaction context, and an exception
 * clears tracked changes and rolls back. With persistir false, entities are only added to the
 * context and the unsaved address is returned with its classifications.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;
using static Enterprise.Utils.Parametros.NucleoComum;
using static Enterprise.Utils.Parametros.SistemaVendas;
using Enterprise.UseCases.Erros;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Cep;

namespace Enterprise.UseCases.ETL;
using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...

public class CadastrarEnderecoETL : ICadastrarEnderecoETL
{
    /// <summary>
    /// The transaction starts only after validation and the dryRun check, so the validation reads
    /// run outside it. When obterProximoOid is supplied, every new Oid created in this class comes
    /// from it instead of GerarOid.
    /// </summary>
    public ResultadoOperacao<CadastrarAtualizarEnderecoETLOutput> Executar(
        CadastrarEnderecoETLInput dados,
        EnterpriseDBContext dBContext,
        ITransactionContext transactionContext,
        bool dryRun = false,
        Func<int>? obterProximoOid = null,
        bool persistir = true
    )
    {
        new Log("CadastrarAtualizarEndereco.Executar").Debug(
            $"usuario oid: {dados.UsuarioOid}"
        );
        try
        {
            var validator = _ExecutarValidacoes(dados, dBContext);
            if (!validator.DadosValidos)
                return new ResultadoOperacao<CadastrarAtualizarEnderecoETLOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar(
                            "E000A",
                            new Dictionary<string, string>
                            {
                                { "%mensagem", validator.Mensagem }
                            }
                        )
                    }
                };

            // A dry run reports SUCCESSO with Resultado null, with no entity created and no
            // transaction opened.
            if (dryRun)
                return new ResultadoOperacao<CadastrarAtualizarEnderecoETLOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.SUCESSO,
                    Erro = null
                };
            // With persistir false the caller owns transaction and saving, and this method never
            // calls SaveChanges.
            if (persistir)
                transactionContext.BeginTransaction(dBContext);

            var resultado = _ContinuarAposValidacoes(
                dados,
                dBContext,
                obterProximoOid,
                persistir
            );

            if (persistir)
                transactionContext.Commit();

            return resultado;
        }
        catch (Exception e)
        {
            if (persistir)
            {
                // Tracked entities are cleared before the rollback, so entities added before the
                // failure are not saved by a later SaveChanges on the same context.
                dBContext.ChangeTracker.Clear();
                transactionContext.Rollback();
            }

            // A SQL Server deadlock is rethrown after the rollback instead of being turned into an
            // error result like other exceptions.
            if (_EhDeadlockSqlServer(e))
                throw;

            return Utils.ObterResultadoOperacaoParaExcecao<CadastrarAtualizarEnderecoETLOutput>.Obter(
                e
            );
        }
    }

    /// <summary>
    /// Wrapped in MemoizeOneArgument and keyed by the (UsuarioOid, context) tuple. The validation
    /// pipeline calls it up to five times per run for the same key.
    /// </summary>
    Func<(int? UsuarioOid, EnterpriseDBContext DB), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario =
        new MemoizeOneArgument<
            (int? UsuarioOid, EnterpriseDBContext DB),
            ResultadoOperacao<ObterDadosUsuarioOutput>
        >(input =>
            new ObterDadosUsuario().Executar(input.UsuarioOid, input.DB)
        ).Memoize();

    /// <summary>
    /// Keyed by the user's branch Oid and the context. Validation only requires this lookup to
    /// succeed, and its Valor is not read in this class.
    /// </summary>
    Func<(int FilialOid, EnterpriseDBContext DB), ResultadoOperacao<ObterParametroOutput>> _BuscarParametroCarregarEnderecoPorCep =
        new MemoizeOneArgument<
            (int FilialOid, EnterpriseDBContext DB),
            ResultadoOperacao<ObterParametroOutput>
        >(input =>
        {
            var parametroInput = new ObterParametroInput
            {
                NomeInterno = Parametros.NucleoComum.Filial.OBTER_ENDERECO_PELO_CEP,
                OidItem = input.FilialOid,
            };
            return new ObterParametros().Executar(
                parametroInput,
                input.DB,
                usarCache: true
            );
        }).Memoize();

    Func<(string Cep, EnterpriseDBContext DB), ResultadoOperacao<List<BuscarEnderecoPorCepOutput>>> _BuscarEnderecoPorCep =
        new MemoizeOneArgument<
            (string Cep, EnterpriseDBContext DB),
            ResultadoOperacao<List<BuscarEnderecoPorCepOutput>>
        >(input =>
            new BuscarEnderecoPorCep().Executar(
                new BuscarEnderecoPorCepInput { Cep = input.Cep },
                input.DB
            )
        ).Memoize();

    /// <summary>
    /// Keyed only by the context, with OidItem fixed to the GERAL category, so a single lookup
    /// serves every address validated on one context.
    /// </summary>
    Func<EnterpriseDBContext, ResultadoOperacao<ObterParametroOutput>> _BuscarParametroUsarBairrosPreCadastrados =
        new MemoizeOneArgument<
            EnterpriseDBContext,
            ResultadoOperacao<ObterParametroOutput>
        >(dbContext =>
        {
            var parametroInput = new ObterParametroInput
            {
                NomeInterno = Parametros.SistemaVendas.Geral.UTILIZAR_BAIRROS_PRE_CADASTRADOS,
                OidItem = Oid.Categoria.GERAL,
            };
            return new ObterParametros().Executar(
                parametroInput,
                dbContext,
                usarCache: true
            );
        }).Memoize();

    public ResultadoOperacao<CadastrarAtualizarEnderecoETLOutput> _ContinuarAposValidacoes(
        CadastrarEnderecoETLInput dados,
        EnterpriseDBContext dBContext,
        Func<int>? obterProximoOid = null,
        bool persistir = true
    )
    {
        // The address is built first because its Oid becomes the ItemOid of both additives and of
        // every classification.
        var endereco = _CriarEndereco(dados, dBContext, obterProximoOid);
        _AdicionarEntidadeSeNecessario(dBContext, endereco);
        // The latitude additive may be a row loaded from the database, which is already tracked,
        // so it is added only when detached.
        _AdicionarEntidadeSeNecessario(
            dBContext,
            _CriarAtualizarAditivoLatitude(dados, endereco.Oid, dBContext, obterProximoOid)
        );
        _AdicionarEntidadeSeNecessario(
            dBContext,
            _CriarAtualizarAditivoLongitude(dados, endereco.Oid, dBContext, obterProximoOid)
        );

        // Duplicate category Oids collapse, so [3, 3, 5] yields two classifications. A null list
        // becomes empty and yields none.
        var categorias = (dados.CategoriasOids?.Distinct().ToList())!;
        categorias ??= new();

        // ToList runs the Select immediately, so every classification is added to the context
        // before SaveChanges below.
        var classificacoes = categorias
            .Select(oidCategoria =>
                _AdicionarClassificacaoSemPersistir(endereco.Oid, oidCategoria, dBContext, obterProximoOid)
            )
            .ToList();

        if (persistir)
            dBContext.SaveChanges();

        return new ResultadoOperacao<CadastrarAtualizarEnderecoETLOutput>
        {
            Resultado = new CadastrarAtualizarEnderecoETLOutput
            {
                Endereco = _ObterEnderecoResultante(
                    endereco,
                    classificacoes,
                    dBContext,
                    persistir
                )
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO,
        };
    }

    /// <summary>
    /// Unlike _AdicionarClassificacaoSemPersistir, this saves the context immediately, which writes
    /// every pending change and not just this classification.
    /// </summary>
    public void _CriarClassificacao(
        int Oid,
        int categoriaOid,
        EnterpriseDBContext dbContext,
        Func<int>? obterProximoOid = null
    )
    {
        _AdicionarClassificacaoSemPersistir(Oid, categoriaOid, dbContext, obterProximoOid);
        dbContext.SaveChanges();
    }

    private Classificacao _AdicionarClassificacaoSemPersistir(
        int Oid,
        int categoriaOid,
        EnterpriseDBContext dbContext,
        Func<int>? obterProximoOid = null
    )
    {
        // ItemOid links the classification to the address Oid passed in, and CategoriaOid links it
        // to the chosen category.
        var classificacao = new Classificacao
        {
            Oid = _ObterOid<Classificacao>(dbContext, obterProximoOid),
            CategoriaOid = categoriaOid,
            ItemOid = Oid,
        };
        dbContext.Add(classificacao);
        return classificacao;
    }

    public ResultadoValidacao<CadastrarEnderecoETLInput> _ExecutarValidacoes(
        CadastrarEnderecoETLInput dados,
        EnterpriseDBContext dbContext
    )
    {
        // Loaded once, before the pipeline is built, and reused by every per-category stage added
        // below.
        var categoriasPermitidasEndereco = dbContext.Categorias
            .Where(x => x.CategoriaPaiOid == Oid.Categoria.ENDERECO)
            .ToList();

        Func<bool> ValidarBairroJaCadastrado = () =>
        {
            // A parameter value other than "S" skips the check, and a null value counts as "N".
            // Otherwise the upper-cased Bairro must equal the Nome of a child category of BAIRRO.
            if (
                (_BuscarParametroUsarBairrosPreCadastrados(dbContext).Resultado.Valor ?? "N") != "S"
            )
                return true;
            return (
                dbContext.Categorias.Where(
                    c =>
                        c.CategoriaPaiOid == Oid.Categoria.BAIRRO
                        && c.Nome == dados.Bairro.ToUpper()
                ).FirstOrDefault()
                != default
            );
        };
        // The user stage comes first because the CEP parameter stage reads the user's OidFilial.
        // The first three stages build their messages lazily from the Erro of the failed result.
        var pipeline = new PipelineValidacoes<CadastrarEnderecoETLInput>(dados)
            .Adicionar(
                _ =>
                    ValidarResultadoOperacao.Executar(
                        _ObterDadosUsuario((dados.UsuarioOid, dbContext))
                    ),
                _ => _ObterDadosUsuario((dados.UsuarioOid, dbContext)).Erro.Mensagem
            )
            .Adicionar(
                _ => ValidarResultadoOperacao.Executar(_BuscarParametroCarregarEnderecoPorCep(
                    (
                        _ObterDadosUsuario((dados.UsuarioOid, dbContext)).Resultado.OidFilial,
                        dbContext
                    )
                )),
                _ => _BuscarParametroCarregarEnderecoPorCep(
                    (
                        _ObterDadosUsuario((dados.UsuarioOid, dbContext)).Resultado.OidFilial,
                        dbContext
                    )
                )
                    .Erro.Mensagem
            )
            .Adicionar(
                _ => ValidarResultadoOperacao.Executar(
                    _BuscarParametroUsarBairrosPreCadastrados(dbContext)
                ),
                _ =>
                    _BuscarParametroUsarBairrosPreCadastrados(dbContext).Erro.Mensagem
            )
            .Adicionar(
                _ => ValidarBairroJaCadastrado(),
                _ =>
                    $"O 'Bairro' informado ({dados.Bairro}) não foi encontrado no registro de bairros pré-cadastrados [parâmetro 'Utilizar no Orçamento bairros pré-cadastrados' ativado]."
            )
            .Adicionar(
                _ =>
                    dbContext
                        .Cidades.Where(c => c.Oid == dados.CidadeOid)
                        .FirstOrDefault() != default,
                $"Cidade não encontrada para o Oid de Cidade informado [{dados.CidadeOid}]."
            )
            .Adicionar(
                _ => _PessoaExisteNoContextoOuNoBanco(dados.PessoaOid, dbContext),
                $"Pessoa de oid {dados.PessoaOid} não encontrada"
            );

        (dados.CategoriasOids ?? Array.Empty<int>()).ToList()
            .ForEach(c =>
            {
                // One stage per supplied category Oid, duplicates included. Each Oid must be among
                // the children of ENDERECO loaded above.
                pipeline.Adicionar(
                    _ =>
                        categoriasPermitidasEndereco.FirstOrDefault(x => x.Oid == c) != default,
                    $"Categoria [{c}] não é permitida para Endereços."
                );
            });

        return pipeline.Executar();
    }

    public Endereco _CriarEndereco(
        CadastrarEnderecoETLInput dados,
        EnterpriseDBContext dBContext,
        Func<int>? obterProximoOid = null
    )
    {
        // A single database timestamp fills both CriadoEm and AtualizadoEm, so the two are equal
        // on creation.
        var dataHora = new ObterDataHoraBD().Executar(dBContext);

        var endereco = new Endereco
        {
            Oid = _ObterOid<Endereco>(dBContext, obterProximoOid),
            EscopoOid = 7,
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
            CidadeOid = dados.CidadeOid,
        };

        endereco.PreservarCamposDeAuditoriaPreenchidos();

        return endereco;
    }

    public Aditivo _CriarAtualizarAditivoLatitude(
        CadastrarEnderecoETLInput dados,
        int oidItem,
        EnterpriseDBContext dBContext,
        Func<int>? obterProximoOid = null
    )
    {
        // Searches the database for an existing LATITUDE additive of this item and creates one
        // with a new Oid only if none exists. Either way ValorTexto is overwritten with
        // dados.Latitude, null included.
        var aditivoLatitude =
            dBContext.Aditivos.FirstOrDefault(a =>
                a.DadoAdicionalOid == Oid.DadoAdicional.Endereco.LATITUDE && a.ItemOid == oidItem
            ) ?? new Aditivo
            {
                Oid = _ObterOid<Aditivo>(dBContext, obterProximoOid),
                ItemOid = oidItem,
                DadoAdicionalOid = Oid.DadoAdicional.Endereco.LATITUDE,
            };

        aditivoLatitude.ValorTexto = dados.Latitude;
        return aditivoLatitude;
    }

    public Aditivo _CriarAtualizarAditivoLongitude(
        CadastrarEnderecoETLInput dados,
        int oidItem,
        EnterpriseDBContext dBContext,
        Func<int>? obterProximoOid = null
    )
    {
        // Same lookup-or-create as the latitude additive, keyed by LONGITUDE, with ValorTexto
        // taken from dados.Longitude.
        var aditivoLongitude =
            dBContext.Aditivos.FirstOrDefault(a =>
                a.DadoAdicionalOid == Oid.DadoAdicional.Endereco.LONGITUDE
                && a.ItemOid == oidItem
            ) ?? new Aditivo
            {
                Oid = _ObterOid<Aditivo>(dBContext, obterProximoOid),
                ItemOid = oidItem,
                DadoAdicionalOid = Oid.DadoAdicional.Endereco.LONGITUDE,
            };

        aditivoLongitude.ValorTexto = dados.Longitude;
        return aditivoLongitude;
    }

    private int _ObterOid<TEntity>(
        EnterpriseDBContext dbContext,
        Func<int>? obterProximoOid = null
    )
    {
        // Without a supplied generator, GerarOid produces the Oid for the entity type TEntity.
        if (obterProximoOid == null)
            return new GerarOid().Executar<TEntity>(dbContext);
        return obterProximoOid();
    }

    private void _AdicionarEntidadeSeNecessario<TEntity>(
        EnterpriseDBContext dbContext,
        TEntity entidade
    )
        where TEntity : class
    {
        // Detached means the context does not track the entity. A tracked additive is left as it
        // is, and its changed ValorTexto is picked up by change tracking.
        var entry = dbContext.Entry(entidade);
        if (entry.State == EntityState.Detached)
        {
            dbContext.Add(entidade);
        }
    }

    private Endereco _ObterEnderecoResultante(
        Endereco endereco,
        List<Classificacao> classificacoes,
        EnterpriseDBContext dBContext,
        bool persistir
    )
    {
        // After a save, the address is re-read from the database by Oid. Without a save, the
        // in-memory entity is returned with the new classifications attached.
        if (persistir)
            return dBContext.Enderecos.Where(e => e.Oid == endereco.Oid).FirstOrDefault()!;

        endereco.Classificacoes = classificacoes;
        return endereco;
    }

    private bool _PessoaExisteNoContextoOuNoBanco(int pessoaOid, EnterpriseDBContext dbContext)
    {
        // Entries in the change tracker are checked as well, so a person added earlier on the same
        // context but not yet saved still counts, while entries marked Deleted do not.
        var pessoaNoContexto = dbContext.ChangeTracker.Entries()
            .Any(entry =>
                entry.State != EntityState.Deleted
                && entry.Entity is Pessoa pessoa
                && pessoa.Oid == pessoaOid
            );

        return pessoaNoContexto || dbContext.Pessoas.Any(p => p.Oid == pessoaOid);
    }

    private bool _EhDeadlockSqlServer(Exception ex)
    {
        // Walks the whole InnerException chain, because the deadlock error (SQL Server number
        // 1205) may sit beneath wrapping exceptions.
        for (Exception? atual = ex; atual != null; atual = atual.InnerException)
        {
            if (atual is SqlException sqlException && sqlException.Number == 1205)
                return true;
        }

        return false;
    }
}
