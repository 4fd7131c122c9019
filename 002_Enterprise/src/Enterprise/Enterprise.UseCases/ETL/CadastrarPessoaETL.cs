/*
 * Registers a new person (individual or company) from an ETL payload inside one database
 * transaction, after a chain of validations. Executar validates, then either stops (dry run) or
 * opens the transaction and calls _ContinuarAposValidacoes, which inserts the person, its
 * additional-data rows, addresses, communications and classifications, saves, and reads the stored
 * person back. Every new row takes its key from the caller's ListaOids, consumed in a fixed order
 * by one shared ConsumidorOids, so the list must be long enough and its order decides which entity
 * gets which OID. Any exception rolls back, and only SQL Server deadlocks escape to the caller.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using System.Globalization;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.InscricaoEstadual;
using Enterprise.Validacoes;
using Enterprise.UseCases.ETL.Conversores;
using System.Collections.Immutable;
using Enterprise.Exceptions;
using System.Text.RegularExpressions;
using Enterprise.UseCases.Erros;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.ETL
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...
    /// <summary>
    /// The three "Quantidade" constants must match how many OIDs the insertion steps below actually
    /// consume, because _ObterQuantidadeOidsNecessarios uses them to reject a short ListaOids
    /// before anything is written.
    /// </summary>
    public class CadastrarPessoaETL : ICadastrarPessoaETL
    {
        #region ATRIBUTOS PRIVADOS
        /// <summary>
        /// One OID for the person itself, four for the CPF/CNPJ, state registration, taxpayer and
        /// birth-date additional data, and three for the three communications created in
        /// _IncluirPessoa.
        /// </summary>
        private const int QuantidadeOidsFixosPessoa = 8;
        /// <summary>
        /// The extra OID taken by the Suframa additional-data row, which _CriarListaDeAditivos adds
        /// only for "PJ".
        /// </summary>
        private const int QuantidadeOidsAdicionaisPessoaJuridica = 1;
        /// <summary>
        /// Fixed OIDs per address; these are consumed inside ICadastrarEnderecoETL, which receives
        /// the same OID supplier, so this value only holds if that implementation takes exactly
        /// this many plus one per distinct address category.
        /// </summary>
        private const int QuantidadeOidsFixosPorEndereco = 3;
        #endregion

        #region MÉTODO EXECUTAR
        /// <summary>
        /// Validation failures come back as an E000A error result, not as an exception. With dryRun
        /// true the method returns SUCCESS with a null Resultado right after validation, without
        /// opening a transaction. Otherwise the whole insertion runs between BeginTransaction and
        /// Commit, so a failure in any step leaves nothing behind.
        /// </summary>
        public ResultadoOperacao<CadastrarPessoaETLOutput> Executar(CadastrarPessoaETLInput dados, EnterpriseDBContext dbContext, ICadastrarEnderecoETL cadastrarEndereco, ITransactionContext transactionContext, bool dryRun = false)
        {
            try
            {
                // Runs before the transaction is opened, so the duplicate-identifier and category
                // lookups read outside it.
                ResultadoValidacao<CadastrarPessoaETLInput> resultadoValidacao = _ExecutarValidacoes(dados, dbContext);

                // The pipeline message is placed into the E000A template through the "%mensagem"
                // placeholder.
                if (!resultadoValidacao.DadosValidos)
                {
                    return new ResultadoOperacao<CadastrarPessoaETLOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    };
                }

                // A dry run stops here, so Resultado is null even on success and no OIDs are
                // consumed.
                if (dryRun)
                {
                    return new ResultadoOperacao<CadastrarPessoaETLOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.SUCESSO,
                        Erro = null
                    };
                }

                // The transaction must be open before any Add or SaveChanges call in
                // _ContinuarAposValidacoes so that the person, addresses and related rows are
                // committed or rolled back together.
                transactionContext.BeginTransaction(dbContext);

                ResultadoOperacao<CadastrarPessoaETLOutput> resultado = _ContinuarAposValidacoes(dados, dbContext, transactionContext, cadastrarEndereco);

                if (dryRun)
                {
                    dbContext.ChangeTracker.Clear();
                    transactionContext.Rollback();
                }
                else
                {
                    // Commit only happens after SaveChanges and the read-back in
                    // _ContinuarAposValidacoes have both finished without throwing.
                    transactionContext.Commit();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                // Clearing the change tracker drops entities added before the failure, so they are
                // not saved later through the same context.
                if (dryRun)
                {
                    dbContext.ChangeTracker.Clear();
                }

                // Every failure path rolls back, including an exhausted OID queue, an address
                // error raised by _ValidarResultadosCadastroEnderecos and identifier format
                // exceptions.
                transactionContext.Rollback();

                // Deadlocks are rethrown unchanged, after the rollback, so the caller receives the
                // original SqlException instead of an error result.
                if (_EhDeadlockSqlServer(ex))
                {
                    throw;
                }

                // Any other exception becomes an error ResultadoOperacao built by
                // ObterResultadoOperacaoParaExcecao.
                return ObterResultadoOperacaoParaExcecao<CadastrarPessoaETLOutput>.Obter(ex);
            }
        }
        #endregion

        #region MÉTODOS AUXILIARES - EXECUTAR
        /// <summary>
        /// Builds a PipelineValidacoes over the input. Rules are added in a fixed order: person
        /// type, OID list, CPF/CNPJ, taxpayer flag, duplicate check, company name, commercial
        /// address, state registration, birth date, and then one rule per classification. Messages
        /// given as lambdas are built only when their rule is evaluated. The method returns
        /// whatever pipeline.Executar reports.
        /// </summary>
        public ResultadoValidacao<CadastrarPessoaETLInput> _ExecutarValidacoes(CadastrarPessoaETLInput dados, EnterpriseDBContext dbContext)
        {
            // State registration is checked only when one is given and it is not "ISENTO" or "EX"
            // in any letter case. For example, "isento" skips the check, while "123456" requires
            // validation.
            Func<bool> NecessarioValidarInscricaoEstadual = new MemoizeNoArguments<bool>(() =>
            {
                return !string.IsNullOrWhiteSpace(dados.InscricaoEstadual) &&
                    dados.InscricaoEstadual.ToUpper() != "ISENTO" &&
                    dados.InscricaoEstadual.ToUpper() != "EX";
            }).Memoize();

            // Commercial addresses are those whose CategoriasOids contain
            // Oid.Classificacao.Endereco.COMERCIAL. A null Enderecos list or null category arrays
            // give an empty list instead of throwing.
            Func<List<PessoaEnderecoETL>> ObterEnderecosComerciais = new MemoizeNoArguments<List<PessoaEnderecoETL>>(() =>
            {
                return dados.Enderecos?
                    .Where(e =>
                        (e.CategoriasOids ?? Array.Empty<int>())
                        .Any(c => c == Oid.Classificacao.Endereco.COMERCIAL)
                    ).ToList() ?? new List<PessoaEnderecoETL>();
            }).Memoize();


            // CPF/CNPJ rules pass automatically when _NecessarioValidarCpfOuCnpj is false, so a
            // blank or all-zero identifier is accepted. The duplicate rule compares the formatted
            // identifier from _ObterIndentificadorCorrigido, which is the same form
            // _CriarPessoaFisica and _CriarPessoaJuridica store in Identificador.
            PipelineValidacoes<CadastrarPessoaETLInput> pipeline = new PipelineValidacoes<CadastrarPessoaETLInput>(dados)
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.TipoPessoa) && (dados.TipoPessoa == "PF" || dados.TipoPessoa == "PJ"), "É obrigatório informar o Tipo de Pessoa (PF ou PJ).")
                .Adicionar(_ => _ValidarListaOidsUnicos(dados), "A ListaOids deve conter apenas OIDs únicos.")
                .Adicionar(_ => _ValidarQuantidadeListaOids(dados),
                    _ => $"Foram informados [{dados.ListaOids?.Count ?? 0}] OIDs em ListaOids, mas são necessários no mínimo [{_ObterQuantidadeOidsNecessarios(dados)}] para este payload.")
                .Adicionar(_ => !_NecessarioValidarCpfOuCnpj(dados) || _ValidarTamanhoCpfCnpj(dados), "CPF/CNPJ [" + dados.CpfCnpj + "] inválido (número de caracteres inconsistente).")
                .Adicionar(_ => !_NecessarioValidarCpfOuCnpj(dados) || (dados.TipoPessoa == "PJ" ? Validadores.ValidarCnpj(dados.CpfCnpj) : true), "CNPJ [" + dados.CpfCnpj + "] inválido.")
                .Adicionar(_ => !_NecessarioValidarCpfOuCnpj(dados) || (dados.TipoPessoa == "PF" ? Validadores.ValidarCpf(dados.CpfCnpj) : true), "CPF [" + dados.CpfCnpj + "] inválido.")
                .Adicionar(_ => dados.TipoPessoa == "PF" ? !(dados.Contribuinte ?? false) : true, "Uma pessoa FÍSICA não pode ser contribuinte.")
                .Adicionar(_ => _NecessarioValidarCpfOuCnpj(dados) ? dbContext.Pessoas.Where(i => i.Identificador == _ObterIndentificadorCorrigido(dados)).FirstOrDefault() == null : true,
                    "CPF/CNPJ [" + dados.CpfCnpj + "] já cadastrado.")
                .Adicionar(_ => dados.TipoPessoa == "PJ" ? !string.IsNullOrEmpty(dados.RazaoSocial) : true, "Razão Social deve ser informada para uma pessoa jurídica.");

            // Requires at least one commercial address; the state-registration rules below take
            // their UF from the first one.
            pipeline.Adicionar(_ => ObterEnderecosComerciais().Count > 0, "É necessário informar ao menos um endereço comercial para cadastro de pessoa.");

            // The first rule fails when the state-registration use case itself returns an error,
            // and shows that error's message. The second rule fails when the use case succeeds but
            // reports the number as invalid. Both call _ValidarInscricaoEstadual with the same
            // (registration, UF) tuple.
            pipeline.Adicionar(_ => !NecessarioValidarInscricaoEstadual() || ValidarResultadoOperacao.Executar(_ValidarInscricaoEstadual(
                (dados.InscricaoEstadual, ObterEnderecosComerciais()[0].Uf))), _ => _ValidarInscricaoEstadual(
                (dados.InscricaoEstadual, ObterEnderecosComerciais()[0].Uf)).Erro.Mensagem);

            pipeline.Adicionar(_ => !NecessarioValidarInscricaoEstadual() || _ValidarInscricaoEstadual(
                (dados.InscricaoEstadual, ObterEnderecosComerciais()[0].Uf)).Resultado.InscricaoEstadualValida,
                _ => $"Inscrição Estadual [{dados.InscricaoEstadual}] da UF [{ObterEnderecosComerciais()[0].Uf}] inválida.");

            // The date is turned into an invariant-culture string and parsed again with the same
            // culture; the rule is skipped when no birth date is given.
            pipeline.Adicionar(_ => !dados.DataNascimento.HasValue || _ValidarDataValida(dados.DataNascimento.Value.ToString(CultureInfo.InvariantCulture)), _ => $"A Data de Nascimento informada [{dados.DataNascimento}] é inválida.");

            // Adds one rule per entry, duplicates included. Each rule checks the category against
            // the list allowed for the person type, and its message shows the category's Item name
            // from _ObterNomeClassificacao.
            dados.Classificacoes?.ForEach(classificacao =>
            {
                pipeline.Adicionar(_ => ValidarOidCategoriaValido(dados.TipoPessoa, classificacao, dbContext),
                    _ => $"A classificação informada para o cadastro de pessoa [{_ObterNomeClassificacao(classificacao, dbContext)}] informado não é uma categoria válida para Pessoa {(dados.TipoPessoa == "PF" ? "Física" : "Jurídica")}.");
            });

            return pipeline.Executar();
        }

        /// <summary>
        /// A null ListaOids counts as an empty list and passes. For example, [5, 6, 5] fails
        /// because 3 entries reduce to 2 distinct values.
        /// </summary>
        private bool _ValidarListaOidsUnicos(CadastrarPessoaETLInput dados)
        {
            List<int> oids = (dados.ListaOids?.ToList() ?? new List<int>());

            return oids.Count == oids.Distinct().Count();
        }

        /// <summary>
        /// A longer list than needed is accepted; the OIDs left over are never consumed.
        /// </summary>
        private bool _ValidarQuantidadeListaOids(CadastrarPessoaETLInput dados)
        {
            return (dados.ListaOids?.Count ?? 0) >= _ObterQuantidadeOidsNecessarios(dados);
        }

        /// <summary>
        /// Adds the fixed OIDs for a person, the extra one for "PJ", one per distinct
        /// classification, and each address's share. For example, a PJ with classifications [10,
        /// 10, 11] and one address with categories [20] needs 8 + 1 + 2 + (3 + 1) = 15 OIDs.
        /// </summary>
        private int _ObterQuantidadeOidsNecessarios(CadastrarPessoaETLInput dados)
        {
            int quantidadeOidsClassificacoes = dados.Classificacoes?.Distinct().Count() ?? 0;
            int quantidadeOidsEnderecos = dados.Enderecos?.Sum(_ObterQuantidadeOidsNecessariosPorEndereco) ?? 0;

            return QuantidadeOidsFixosPessoa +
                (dados.TipoPessoa == "PJ" ? QuantidadeOidsAdicionaisPessoaJuridica : 0) +
                quantidadeOidsClassificacoes +
                quantidadeOidsEnderecos;
        }

        /// <summary>
        /// A null address or null CategoriasOids still counts the three fixed OIDs.
        /// </summary>
        private int _ObterQuantidadeOidsNecessariosPorEndereco(PessoaEnderecoETL endereco)
        {
            return QuantidadeOidsFixosPorEndereco + (endereco?.CategoriasOids?.Distinct().Count() ?? 0);
        }

        /// <summary>
        /// Returns a fallback message with the numeric value when no Item has that Oid.
        /// SingleOrDefault throws if more than one Item matches.
        /// </summary>
        private string _ObterNomeClassificacao(int classificacao, EnterpriseDBContext dbContext)
        {
            string NomeClassificacao = dbContext.Itens.Where(x => x.Oid == classificacao).SingleOrDefault()?.Nome
                ?? "Valor " + classificacao.ToString() + " não definido.";

            return NomeClassificacao;
        }

        /// <summary>
        /// Returns false when the string does not parse under the invariant culture. The catch
        /// blocks turn ArgumentException and FormatException into false as well.
        /// </summary>
        public bool _ValidarDataValida(string dataNascimento)
        {
            try
            {
                // The result of DateTime.TryParse itself is returned; the parsed value is
                // discarded.
                return DateTime.TryParse(dataNascimento, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Any tipoPessoa other than "PF" is checked against the company list.
        /// </summary>
        private bool ValidarOidCategoriaValido(string tipoPessoa, int categoria, EnterpriseDBContext dbContext)
        {
            if (tipoPessoa == "PF")
            {
                return _ListarOidsCategoriasValidasPessoaFisica(dbContext).Select(x => x.Oid).Contains(categoria);
            }

            return _ListarOidsCategoriasValidasPessoaJuridica(dbContext).Select(x => x.Oid).Contains(categoria);
        }

        /// <summary>
        /// Allowed individual-person categories are children of PESSOA or FISICA, excluding FISICA
        /// and JURIDICA themselves and any category that has an attribute whose CategoriaOid equals
        /// its own Oid. The query is wrapped by MemoizeOneArgument keyed on the context argument.
        /// </summary>
        private Func<EnterpriseDBContext, List<Categoria>> _ListarOidsCategoriasValidasPessoaFisica = new MemoizeOneArgument<EnterpriseDBContext, List<Categoria>>(dbContext =>
        {
            return dbContext.Categorias.Include(x => x.Atributos).Where(x =>
                (
                    x.CategoriaPaiOid == Oid.Classificacao.PESSOA ||
                    x.CategoriaPaiOid == Oid.Classificacao.Pessoa.FISICA
                ) &&
                x.Oid != Oid.Classificacao.Pessoa.FISICA &&
                x.Oid != Oid.Classificacao.Pessoa.JURIDICA &&
                !x.Atributos.Select(y => y.CategoriaOid).Contains(x.Oid)
            ).ToList();
        }).Memoize();

        /// <summary>
        /// Same filter as the individual-person list, except that the second allowed parent is
        /// JURIDICA instead of FISICA.
        /// </summary>
        private Func<EnterpriseDBContext, List<Categoria>> _ListarOidsCategoriasValidasPessoaJuridica = new MemoizeOneArgument<EnterpriseDBContext, List<Categoria>>(dbContext =>
        {
            return dbContext.Categorias.Include(x => x.Atributos).Where(x =>
                (
                    x.CategoriaPaiOid == Oid.Classificacao.PESSOA ||
                    x.CategoriaPaiOid == Oid.Classificacao.Pessoa.JURIDICA
                ) &&
                x.Oid != Oid.Classificacao.Pessoa.FISICA &&
                x.Oid != Oid.Classificacao.Pessoa.JURIDICA &&
                !x.Atributos.Select(y => y.CategoriaOid).Contains(x.Oid)
            ).ToList();
        }).Memoize();

        /// <summary>
        /// Calls the state-registration use case with the tuple (registration, UF). The wrapper is
        /// shared by the validation rule that reads Erro and the rule that reads Resultado.
        /// </summary>
        private Func<(string, string), ResultadoOperacao<ValidarInscricaoEstadual.Output>> _ValidarInscricaoEstadual = new MemoizeOneArgument<(string, string), ResultadoOperacao<ValidarInscricaoEstadual.Output>> (input =>
        {
            return (new ValidarInscricaoEstadual()).Executar(new ValidarInscricaoEstadual.Input
            {
                InscricaoEstadual = input.Item1,
                UF = input.Item2
            });
        }).Memoize();

        /// <summary>
        /// Runs only inside the transaction opened by Executar. It creates one ConsumidorOids so
        /// that every insertion step draws from the same queue, then adds all rows, saves once, and
        /// returns the person reloaded from the database.
        /// </summary>
        public ResultadoOperacao<CadastrarPessoaETLOutput> _ContinuarAposValidacoes(CadastrarPessoaETLInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext, ICadastrarEnderecoETL cadastrarEndereco)
        {
            // Builds one queue for the whole registration; a second instance would hand out the
            // same OIDs again.
            ConsumidorOids consumidorOids = new ConsumidorOids(dados.ListaOids);
            // Consumes the person OID, the additional-data OIDs, the address OIDs and the
            // communication OIDs, in that order.
            int oidPessoa = _IncluirPessoa(dados, dbContext, transactionContext, cadastrarEndereco, consumidorOids.ObterProximoOid);

            // Classifications take the OIDs left over after _IncluirPessoa, so moving this call
            // changes which entity receives which OID.
            _AdicionarClassificacoes(dados, oidPessoa, dbContext, consumidorOids.ObterProximoOid);

            // This is the single SaveChanges for the rows added here. Rows added by the address
            // use case through the same context are also flushed here if it has not saved them
            // already.
            dbContext.SaveChanges();

            // The read-back happens after SaveChanges so the includes load the persisted graph.
            PessoaETLOutput resultado = _ObterPessoaSalva(oidPessoa, dbContext);

            return new ResultadoOperacao<CadastrarPessoaETLOutput>
            {
                Resultado = new CadastrarPessoaETLOutput
                {
                    Pessoa = resultado
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Hands out the caller's OIDs in list order. It never generates keys, so running out
        /// throws InvalidOperationException, which Executar turns into a rollback.
        /// </summary>
        private sealed class ConsumidorOids
        {
            private readonly Queue<int> _oids;

            public ConsumidorOids(IEnumerable<int> oids)
            {
                // A null list gives an empty queue, so the first ObterProximoOid call throws.
                _oids = new Queue<int>(oids ?? Enumerable.Empty<int>());
            }

            public int ObterProximoOid()
            {
                if (_oids.Count == 0)
                {
                    throw new InvalidOperationException("A lista de OIDs informada foi consumida antes do término do cadastro de pessoa.");
                }

                return _oids.Dequeue();
            }
        }

        /// <summary>
        /// Insere uma nova pessoa na base "Enterprise" com base nos dados fornecidos ao método "Executar".
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="dbContext"></param>
        /// <param name="obterProximoOid"></param>
        /// <returns></returns>
        public int _IncluirPessoa(CadastrarPessoaETLInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext, ICadastrarEnderecoETL cadastrarEndereco, Func<int> obterProximoOid)
        {
            // The first OID in ListaOids always becomes the person's Oid, and it is also the
            // ItemOid of every row created afterward.
            int oidPessoa = obterProximoOid();
            // "PJ" creates a PessoaJuridica; any other type, which validation limits to "PF",
            // creates a PessoaFisica.
            dbContext.Add(dados.TipoPessoa == "PJ" ? _CriarPessoaJuridica(dados, dbContext, oidPessoa) : _CriarPessoaFisica(dados, dbContext, oidPessoa));
            // Additional data is created before addresses, so its OIDs come right after the
            // person's in ListaOids.
            List<Aditivo> aditivos = _CriarListaDeAditivos(dados, oidPessoa, dbContext, obterProximoOid);
            aditivos.ForEach(a => dbContext.Add(a));

            // The returned commercial address Oid is needed next, because the telephone
            // communication is linked to it.
            int oidEnderecoComercial = _CadastrarEnderecosPessoa(dados, oidPessoa, dbContext, transactionContext, cadastrarEndereco, obterProximoOid);

            // Telephone, cellular and e-mail are always created, even when their values are null,
            // which is why they are counted among the fixed OIDs.
            dbContext.Add(_CriarAtualizarComunicacaoTelefone(dados, oidPessoa, oidEnderecoComercial, dbContext, obterProximoOid));
            dbContext.Add(_CriarAtualizarComunicacaoCelular(dados, oidPessoa, dbContext, obterProximoOid));
            dbContext.Add(_CriarAtualizarComunicacaoEmail(dados, oidPessoa, dbContext, obterProximoOid));

            return oidPessoa;
        }

        /// <summary>
        /// Copies the address fields one to one and sets PessoaOid so the address is attached to
        /// the person being created.
        /// </summary>
        private CadastrarEnderecoETLInput _ConverterEnderecoPessoaParaEnderecoETL(int oidPessoa, PessoaEnderecoETL endereco)
        {
            return new CadastrarEnderecoETLInput
            {
                Bairro = endereco.Bairro,
                Cep = endereco.Cep,
                CidadeOid = endereco.CidadeOid,
                Complemento = endereco.Complemento,
                Numero = endereco.Numero,
                Rua = endereco.Rua,
                Referencia = endereco.Referencia,
                Uf = endereco.Uf,
                Latitude = endereco.Latitude,
                Longitude = endereco.Longitude,
                CategoriasOids = endereco.CategoriasOids,
                PessoaOid = oidPessoa,
                UsuarioOid = endereco.UsuarioOid
            };
        }

        /// <summary>
        /// Itera sobre a coleção de endereços da pessoa e os cadastra de acordo com o payload recebido na inclusão do registro.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidPessoa"></param>
        /// <param name="_dbContext"></param>
        private int _CadastrarEnderecosPessoa(CadastrarPessoaETLInput dados, int oidPessoa, EnterpriseDBContext _dbContext, ITransactionContext transactionContext, ICadastrarEnderecoETL cadastrarEndereco, Func<int> obterProximoOid)
        {
            // The address use case is called once per address and given the shared OID supplier,
            // so address OIDs come from the same ListaOids. Enderecos is not null-checked here;
            // validation already required a commercial address.
            List<ResultadoOperacao<CadastrarAtualizarEnderecoETLOutput>> ListaResultados = dados.Enderecos
                .Select(e => cadastrarEndereco.Executar(_ConverterEnderecoPessoaParaEnderecoETL(oidPessoa, e), _dbContext, transactionContext, false, obterProximoOid, false))
                .ToList();

            // Throws when any address failed, which aborts the whole registration through
            // Executar's catch.
            _ValidarResultadosCadastroEnderecos(ListaResultados);

            // Takes the first address whose stored classifications include COMERCIAL. If none
            // match, the default value 0 is returned.
            int idEnderecoComercial = ListaResultados
                .Select(e => e.Resultado)
                .Where(e => e.Endereco.Classificacoes.Any(c => c.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL))
                .Select(e => e.Endereco.Oid)
                .FirstOrDefault();

            return idEnderecoComercial;
        }

        /// <summary>
        /// Loads the person with addresses (city, province, classifications with category),
        /// additional data with definitions, communications and classifications with category. A
        /// missing Oid passes null to the converter.
        /// </summary>
        public PessoaETLOutput _ObterPessoaSalva(int oidPessoa, EnterpriseDBContext dbContext)
        {
            Pessoa? pessoa = dbContext.Pessoas.Select(c => c)
                                .Include(x => x.Enderecos)
                                .ThenInclude(x => x.Cidade)
                                .ThenInclude(x => x.Provincia)
                                .Include(x => x.Enderecos)
                                .ThenInclude(x => x.Classificacoes)
                                .ThenInclude(x => x.Categoria)
                                .Include(x => x.Aditivos)
                                .ThenInclude(x => x.DadoAdicional)
                                .Include(x => x.Comunicacoes)
                                .Include(x => x.Classificacoes)
                                .ThenInclude(x => x.Categoria)
                                .Where(c => c.Oid == oidPessoa).SingleOrDefault();

            // The conversion to the output shape is delegated to ConversorPessoaETLOutput.
            PessoaETLOutput pessoaOutput = ConversorPessoaETLOutput.ConverterObjetoPessoaEmPessoaOutput(pessoa);

            return pessoaOutput;
        }

        public bool _ValidarResultadosCadastroEnderecos(List<ResultadoOperacao<CadastrarAtualizarEnderecoETLOutput>> listaResultados)
        {
            // Collects the errors of failed results. The query is lazy and is evaluated again by
            // Count and by the message builder.
            IEnumerable<ErroSistema> erros = listaResultados
                .Where(r => r.Status == StatusOperacao.ERRO)
                .Select(e => e.Erro);

            if (erros.Count() > 0)
            {
                // Joins "code - message" pairs with " | ". Because the seed is an empty string,
                // the text begins with the separator; for example, one error gives "[ | E1 -
                // msg]".
                throw new Exception("Erro ao cadastrar endereços: [" + erros.Select(e => e.CodigoErro + " - " + e.Mensagem).Aggregate("", (erro1, erro2) => erro1 + " | " + erro2) + "]");
            }

            return true;
        }

        /// <summary>
        /// Cria um objeto do tipo "PessoaFisica" com base nos dados fornecidos e o retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="dbContext"></param>
        /// <param name="oidPessoa"></param>
        /// <returns></returns>
        public PessoaFisica _CriarPessoaFisica(CadastrarPessoaETLInput dados, EnterpriseDBContext dbContext, int oidPessoa)
        {
            // Both timestamps come from the database clock through ObterDataHoraBD, so CriadoEm
            // and AtualizadoEm are equal on insert.
            DateTime dataHoraBancoDados = (new ObterDataHoraBD()).Executar(dbContext);

            PessoaFisica pessoa = new()
            {
                Nome = dados.Nome,
                Codigo = dados.Codigo,
                CriadoEm = dataHoraBancoDados,
                AtualizadoEm = dataHoraBancoDados,
                EscopoOid = 7,
                CriadoPorOid = dados.UsuarioOid,
                AtualizadoPorOid = dados.UsuarioOid,
                Oid = oidPessoa,
                RazaoSocial = string.Empty,
                Identificador = _NecessarioValidarCpfOuCnpj(dados) ? _ObterIndentificadorCorrigido(dados) : string.Empty,
            };

            // Called after every audit field has been set on the new entity.
            pessoa.PreservarCamposDeAuditoriaPreenchidos();

            return pessoa;
        }

        private Func<CadastrarPessoaETLInput, bool> _NecessarioValidarCpfOuCnpj = new MemoizeOneArgument<CadastrarPessoaETLInput, bool>(dados =>
        {
            // Removes '.', '-' and '/' before comparing, so "000.000.000-00" and "00000000000" are
            // treated alike.
            string cpfCnpj = dados?.CpfCnpj?.Replace(".", "")?.Replace("-", "")?.Replace("/", "");

            // True only when an identifier is present and is not made entirely of zeros for its
            // type. When false, the CPF/CNPJ rules pass and an empty Identificador is stored.
            return !string.IsNullOrWhiteSpace(dados.CpfCnpj) &&
                (
                    dados.TipoPessoa == "PF" ?
                        cpfCnpj != "00000000000" :
                        cpfCnpj != "00000000000000"
                );
        }).Memoize();


        /// <summary>
        /// Cria um objeto do tipo "PessoaJuridica" com base nos dados fornecidos e o retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="dbContext"></param>
        /// <param name="oidPessoa"></param>
        /// <returns></returns>
        public PessoaJuridica _CriarPessoaJuridica(CadastrarPessoaETLInput dados, EnterpriseDBContext dbContext, int oidPessoa)
        {
            // Same construction as _CriarPessoaFisica, except that RazaoSocial comes from the
            // input; validation requires it for "PJ".
            DateTime dataHoraBancoDados = (new ObterDataHoraBD()).Executar(dbContext);

            PessoaJuridica pessoa = new()
            {
                Nome = dados.Nome,
                Codigo = dados.Codigo,
                CriadoEm = dataHoraBancoDados,
                AtualizadoEm = dataHoraBancoDados,
                EscopoOid = 7,
                CriadoPorOid = dados.UsuarioOid,
                AtualizadoPorOid = dados.UsuarioOid,
                Oid = oidPessoa,
                RazaoSocial = dados.RazaoSocial,
                Identificador = _NecessarioValidarCpfOuCnpj(dados) ? _ObterIndentificadorCorrigido(dados) : string.Empty
            };

            pessoa.PreservarCamposDeAuditoriaPreenchidos();

            return pessoa;
        }

        #region ADITIVOS
        /// <summary>
        /// Cria uma Lista de Aditivos com base em um objeto do tipo "CadastrarPessoaETLInput" informado e a retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidItem"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public List<Aditivo> _CriarListaDeAditivos(CadastrarPessoaETLInput dados, int oidItem, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            // The order of the initializer sets the order in which OIDs are consumed: CPF/CNPJ,
            // state registration, taxpayer, birth date.
            List<Aditivo> ListaAditivos = new List<Aditivo>
            {
                _CriarAtualizarAditivoCpfCnpj(dados, oidItem, dbContext, obterProximoOid),

                _CriarAtualizarAditivoInscricaoEstadual(dados, oidItem, dbContext, obterProximoOid),

                _CriarAtualizarAditivoContribuinte(dados, oidItem, dbContext, obterProximoOid),

                _CriarAtualizarAditivoDataNascimento(dados, oidItem, dbContext, obterProximoOid),
            };

            // Suframa is added last and only for companies, which matches
            // QuantidadeOidsAdicionaisPessoaJuridica.
            if (dados.TipoPessoa == "PJ")
            {
                ListaAditivos.Add(_CriarAtualizarAditivoInscricaoSuframa(dados, oidItem, dbContext, obterProximoOid));
            }

            return ListaAditivos;
        }

        /// <summary>
        /// Cria ou atualiza um Aditivo do tipo "CpfCnpj" com base no objeto "CadastrarPessoaETLInput" informado e o retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidItem"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public Aditivo _CriarAtualizarAditivoCpfCnpj(CadastrarPessoaETLInput dados, int oidItem, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            // The additional-data definition depends on the person type: the CNPJ definition for
            // "PJ" and the CPF definition otherwise.
            int oidDadoAdicional = dados.TipoPessoa == "PJ" ? Oid.DadoAdicional.PessoaJuridica.CNPJ : Oid.DadoAdicional.PessoaFisica.CPF;

            // A new OID is taken only when no row exists for this item and definition. For a newly
            // added person the lookup queries the database, where the row is not yet saved.
            Aditivo aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == oidDadoAdicional
                    && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = obterProximoOid(),
                    ItemOid = oidItem,
                    DadoAdicionalOid = oidDadoAdicional
                };

            // Stores the same formatted identifier as Pessoa.Identificador, or an empty string
            // when the identifier is absent or all zeros.
            aditivo.ValorTexto = _NecessarioValidarCpfOuCnpj(dados) ? _ObterIndentificadorCorrigido(dados) : string.Empty;

            return aditivo;
        }

        /// <summary>
        /// Cria ou atualiza um Aditivo do tipo "Inscrição Estadual" com base no objeto "CadastrarPessoaETLInput" informado e o retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidItem"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public Aditivo _CriarAtualizarAditivoInscricaoEstadual(CadastrarPessoaETLInput dados, int oidItem, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            // The person type picks the company or individual state-registration definition.
            int oidDadoAdicional = dados.TipoPessoa == "PJ" ? Oid.DadoAdicional.PessoaJuridica.INSCRICAO_ESTADUAL : Oid.DadoAdicional.PessoaFisica.INSCRICAO_ESTADUAL;

            Aditivo aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == oidDadoAdicional
                    && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = obterProximoOid(),
                    ItemOid = oidItem,
                    DadoAdicionalOid = oidDadoAdicional
                };

            // A blank state registration is stored as "ISENTO"; any other value, including "EX",
            // is stored as given.
            aditivo.ValorTexto = !string.IsNullOrWhiteSpace(dados.InscricaoEstadual) ? dados.InscricaoEstadual : "ISENTO";

            return aditivo;
        }

        /// <summary>
        /// Cria ou atualizar um Aditivo do tipo "Contribuinte" com base no objeto "CadastrarPessoaETLInput" enviado e o retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidItem"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public Aditivo _CriarAtualizarAditivoContribuinte(CadastrarPessoaETLInput dados, int oidItem, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            Aditivo aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisicaJuridica.CONTRIBUINTE
                    && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = obterProximoOid(),
                    ItemOid = oidItem,
                    DadoAdicionalOid = Oid.DadoAdicional.PessoaFisicaJuridica.CONTRIBUINTE
                };

            // A null Contribuinte is stored as "N".
            aditivo.ValorTexto = dados.Contribuinte.GetValueOrDefault() ? "S" : "N";

            return aditivo;
        }

        /// <summary>
        /// Cria ou atualiza um Aditivo do tipo "DataNascimento" com base em um objeto do tipo "CadastrarPessoaETLInput" informado e o retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidItem"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public Aditivo _CriarAtualizarAditivoDataNascimento(CadastrarPessoaETLInput dados, int oidItem, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            Aditivo aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisicaJuridica.DATA_NASCIMENTO
                    && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = obterProximoOid(),
                    ItemOid = oidItem,
                    DadoAdicionalOid = Oid.DadoAdicional.PessoaFisicaJuridica.DATA_NASCIMENTO
                };

            // A null birth date is stored as a null ValorDataHora.
            aditivo.ValorDataHora = dados.DataNascimento;

            return aditivo;
        }

        /// <summary>
        /// Cria ou atualiza um Aditivo do tipo "Inscrição Suframa" com base no objeto "CadastrarPessoaETLInput" informado e o retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidItem"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public Aditivo _CriarAtualizarAditivoInscricaoSuframa(CadastrarPessoaETLInput dados, int oidItem, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            Aditivo aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaJuridica.INSCRICAO_SUFRAMA
                    && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = obterProximoOid(),
                    ItemOid = oidItem,
                    DadoAdicionalOid = Oid.DadoAdicional.PessoaJuridica.INSCRICAO_SUFRAMA
                };

            // Stored as given, including null; no validation rule covers this field.
            aditivo.ValorTexto = dados.InscricaoSuframa;

            return aditivo;
        }
        #endregion

        #region COMUNICAÇÕES
        /// <summary>
        /// Cria ou atualiza uma instância do tipo "Comunicacao" com base no categoria "Telefone" e valor fornecidos
        /// no objeto "CadastrarPessoaETLInput" e a retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidItem"></param>
        /// <param name="oidEnderecoComercial"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public Comunicacao _CriarAtualizarComunicacaoTelefone(CadastrarPessoaETLInput dados, int oidItem, int oidEnderecoComercial, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            // The category value is fixed in this method. A new row is linked to the commercial
            // address Oid returned by _CadastrarEnderecosPessoa, which is 0 when no commercial
            // address was found.
            Comunicacao comunicacao = dbContext.Comunicacoes
                .Where(c => c.CategoriaOid == 1071
                    && c.ItemOid == oidItem)
                .FirstOrDefault() ?? new Comunicacao
                {
                    Oid = obterProximoOid(),
                    ItemOid = oidItem,
                    CategoriaOid = 1071,
                    EnderecoOid = oidEnderecoComercial
                };

            // Overwrites Valor on both found and new rows; a null Telefone is stored as null.
            comunicacao.Valor = dados.Telefone;

            return comunicacao;
        }

        /// <summary>
        /// Cria ou atualiza uma instância do tipo "Comunicacao" com base no categoria "Celular" e valor fornecidos
        /// no objeto "CadastrarPessoaETLInput" e a retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidItem"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public Comunicacao _CriarAtualizarComunicacaoCelular(CadastrarPessoaETLInput dados, int oidItem, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            // New rows here use a fixed EnderecoOid of 7 instead of the commercial address.
            Comunicacao comunicacao = dbContext.Comunicacoes
                .Where(c => c.CategoriaOid == 1075
                    && c.ItemOid == oidItem)
                .FirstOrDefault() ?? new Comunicacao
                {
                    Oid = obterProximoOid(),
                    ItemOid = oidItem,
                    EnderecoOid = 7,
                    CategoriaOid = 1075
                };

            comunicacao.Valor = dados.Celular;

            return comunicacao;
        }

        /// <summary>
        /// Cria ou atualiza uma instância do tipo "Comunicacao" com base na categoria "E-mail" e valor fornecidos
        /// no objeto "CadastrarPessoaETLInput" e a retorna.
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidItem"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public Comunicacao _CriarAtualizarComunicacaoEmail(CadastrarPessoaETLInput dados, int oidItem, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            // Built like the cellular row: its own fixed category and the same fixed EnderecoOid
            // of 7.
            Comunicacao comunicacao = dbContext.Comunicacoes
                .Where(c => c.CategoriaOid == 1073
                    && c.ItemOid == oidItem)
                .FirstOrDefault() ?? new Comunicacao
                {
                    Oid = obterProximoOid(),
                    ItemOid = oidItem,
                    EnderecoOid = 7,
                    CategoriaOid = 1073
                };

            comunicacao.Valor = dados.Email;

            return comunicacao;
        }
        #endregion

        #region CLASSIFICAÇÕES
        /// <summary>
        /// Verifica a quantidade de Classificações na lista do objeto "CadastrarPessoaETLInput" informado e cria um Classificação para cada um na base "Enterprise".
        /// </summary>
        /// <param name="dados"></param>
        /// <param name="oidPessoa"></param>
        /// <param name="dbContext"></param>
        public void _AdicionarClassificacoes(CadastrarPessoaETLInput dados, int oidPessoa, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            // Duplicate category OIDs are removed so each one is linked once, which matches the
            // distinct count in _ObterQuantidadeOidsNecessarios.
            List<int> classificacoesDistintas = dados.Classificacoes?.Distinct().ToList() ?? new List<int>();
            // Each category consumes one OID in list order, after all OIDs taken by
            // _IncluirPessoa.
            classificacoesDistintas.ForEach(oidCategoria => {
                _CriarClassificacao(oidPessoa, oidCategoria, dbContext, obterProximoOid);
            });
        }

        /// <summary>
        /// Cria um registro de Classificação para a pessoa em base "Enterprise" com base no oid fornecido.
        /// </summary>
        /// <param name="Oid"></param>
        /// <param name="categoriaOid"></param>
        /// <param name="dbContext"></param>
        public void _CriarClassificacao(int Oid, int categoriaOid, EnterpriseDBContext dbContext, Func<int> obterProximoOid)
        {
            // The Oid parameter is the person's OID and becomes ItemOid. The classification's own
            // key is the next OID from the queue.
            Classificacao Classificacao = new()
            {
                Oid = obterProximoOid(),
                CategoriaOid = categoriaOid,
                ItemOid = Oid,
            };

            dbContext.Add(Classificacao);
        }
        #endregion


        /// <summary>
        /// Valida se o tamanho do CpfCnpj condiz com o seu tipo: PF (11) ou PJ (14).
        /// </summary>
        /// <param name="dados"></param>
        /// <returns></returns>
        public bool _ValidarTamanhoCpfCnpj(CadastrarPessoaETLInput dados)
        {
            // Strips '.', '-' and '/' before measuring. For example, "12.345.678/0001-95" gives
            // 14, and a null CpfCnpj gives null, which never equals 11 or 14.
            int? tamanhoCpfCnpj = dados?.CpfCnpj?.Replace(".", "")?.Replace("-", "").Replace("/", "")?.Length;

            // Any type other than "PF" is held to the 14-character company length.
            if (dados.TipoPessoa == "PF")
            {
                return tamanhoCpfCnpj == 11;
            }
            else
            {
                return tamanhoCpfCnpj == 14;
            }
        }

        /// <summary>
        /// Accepts only text containing 14 consecutive digits bounded as a word, and throws
        /// FormatoIdentificadorInvalidoException otherwise. For example, "12345678000195" becomes
        /// "12.345.678/0001-95".
        /// </summary>
        public string _FormatarCNPJ(string cnpj)
        {
            string regexCNPJ = @"\b[0-9]{14}\b";

            Regex re = new Regex(regexCNPJ);
            // IsMatch looks for the pattern anywhere in the text, while the Substring calls below
            // assume the digits start at position 0.
            if (!re.IsMatch(cnpj))
            {
                throw new FormatoIdentificadorInvalidoException(regexCNPJ, cnpj);
            }

            return string.Format(@"{0}.{1}.{2}/{3}-{4}",
                cnpj.Substring(0, 2), cnpj.Substring(2, 3), cnpj.Substring(5, 3), cnpj.Substring(8, 4), cnpj.Substring(12, 2));
        }

        /// <summary>
        /// Same approach for 11 digits. For example, "12345678901" becomes "123.456.789-01", and
        /// any other shape throws FormatoIdentificadorInvalidoException.
        /// </summary>
        public string _FormatarCPF(string cpf)
        {
            string regexCPF = @"\b[0-9]{11}\b";

            Regex re = new Regex(regexCPF);
            if (!re.IsMatch(cpf))
            {
                throw new FormatoIdentificadorInvalidoException(regexCPF, cpf);
            }

            return string.Format(@"{0}.{1}.{2}-{3}", cpf.Substring(0, 3), cpf.Substring(3, 3), cpf.Substring(6, 3), cpf.Substring(9, 2));
        }

        /// <summary>
        /// Detects the punctuated company form so it is kept as given instead of being reformatted.
        /// </summary>
        public bool _CNPJJaFormatado(string cnpj)
        {
            string regexCNPJ = @"\b[0-9]{2}\.[0-9]{3}\.[0-9]{3}/[0-9]{4}-[0-9]{2}\b";

            Regex re = new Regex(regexCNPJ);
            return re.IsMatch(cnpj);
        }

        /// <summary>
        /// Detects the punctuated individual form so it is kept as given instead of being
        /// reformatted.
        /// </summary>
        public bool _CPFJaFormatado(string cpf)
        {
            string regexCPF = @"\b[0-9]{3}\.[0-9]{3}\.[0-9]{3}-[0-9]{2}\b";

            Regex re = new Regex(regexCPF);
            return re.IsMatch(cpf);
        }

        /// <summary>
        /// Gives the stored and compared form of the identifier. Already punctuated values pass
        /// through, while bare digits are formatted. Other shapes, such as "12.345678/0001-95",
        /// throw from the formatter.
        /// </summary>
        public string _ObterIndentificadorCorrigido(CadastrarPessoaETLInput dados)
        {
            if (dados.TipoPessoa == "PJ")
            {
                return !_CNPJJaFormatado(dados.CpfCnpj) ? _FormatarCNPJ(dados.CpfCnpj) : dados.CpfCnpj;
            }

            if (dados.TipoPessoa == "PF")
            {
                return !_CPFJaFormatado(dados.CpfCnpj) ? _FormatarCPF(dados.CpfCnpj) : dados.CpfCnpj;
            }

            // Reached only for a type other than "PJ" or "PF", which the first validation rule
            // rejects.
            return null;
        }

        /// <summary>
        /// Walks the exception and every InnerException, so a deadlock wrapped by Entity Framework
        /// or another layer is still detected.
        /// </summary>
        private bool _EhDeadlockSqlServer(Exception ex)
        {
            for (Exception? atual = ex; atual != null; atual = atual.InnerException)
            {
                // 1205 is the SQL Server error number reported to the session chosen as a deadlock
                // victim.
                if (atual is SqlException sqlException && sqlException.Number == 1205)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
