/*
 * Edits an existing person record inside one transaction. Executar opens the transaction and runs
 * _ExecutarValidacoes to build a validation pipeline. Only when the data is valid does it call
 * _ContinuarAposValidacoes, which updates the person, its additives and its classification links
 * and writes an operation log. Validation picks PF or PJ rules from the stored ClasseOid, not from
 * the input. It checks CPF/CNPJ, birth date, state registration against the UF of the commercial
 * address, and each requested classification against category lists queried per context. Any
 * exception rolls the transaction back and becomes an error result; otherwise the transaction is
 * committed, and on success the person is reloaded and converted for output.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.InscricaoEstadual;
using Enterprise.UseCases.Pessoa.Conversores;
using Enterprise.UseCases.Pessoa.Helpers;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa
{
    /// <summary>
    /// Use case behind IEditarPessoa; callers supply the DB context and the transaction context, so
    /// the same transaction spans validation, every SaveChanges call and the log write.
    /// </summary>
    public class EditarPessoa : IEditarPessoa
    {
        // PONTO DE ENTRADA.
        public ResultadoOperacao<PessoaOutput> Executar(EditarPessoaInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction starts before validation, so the existence and type lookups read
                // inside the same transaction as the later writes.
                transactionContext.BeginTransaction(dbContext);
                // When DadosValidos is false, the pipeline's Mensagem is placed into the
                // "%mensagem" placeholder of the message looked up for code E000A, and no entity
                // is touched.
                ResultadoValidacao<EditarPessoaInput> resultadoValidacao = _ExecutarValidacoes(dados, dbContext);
                ResultadoOperacao<PessoaOutput> resultadoOperacao = resultadoValidacao.DadosValidos ?
                     _ContinuarAposValidacoes(dados, dbContext, transactionContext) :
                     new ResultadoOperacao<PessoaOutput>
                     {
                         Resultado = null,

                         Status = StatusOperacao.ERRO,

                         Erro = new ErroSistema
                         {
                             CodigoErro = "E000A",
                             Mensagem =
                                 new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                                 {
                                    { "%mensagem", resultadoValidacao.Mensagem }
                                 })
                         },
                     };

                    // Commit runs on both branches, so a failed validation still ends with a
                    // commit of a transaction that wrote nothing.
                    transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // Any exception from validation, saving or logging lands here, so partial saves
                // made by the many SaveChanges calls are undone together.
                transactionContext.Rollback();

                return Utils.ObterResultadoOperacaoParaExcecao<PessoaOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Categories valid for a natural person: children of PESSOA or of FISICA, excluding the
        /// FISICA and JURIDICA categories themselves and any category listed as the CategoriaOid of
        /// one of its own Atributos. The query is wrapped by MemoizeOneArgument with the context as
        /// its only argument.
        /// </summary>
        private readonly Func<EnterpriseDBContext, List<Models.Categoria>> _ListarOidsCategoriasValidasPessoaFisica =
            new MemoizeOneArgument<EnterpriseDBContext, List<Models.Categoria>>(dbContext =>
                dbContext.Categorias
                .Include(x => x.Atributos)
                .Where(x => 
                    (x.CategoriaPaiOid == Oid.Classificacao.PESSOA || x.CategoriaPaiOid == Oid.Classificacao.Pessoa.FISICA) &&
                    x.Oid != Oid.Classificacao.Pessoa.FISICA &&
                    x.Oid != Oid.Classificacao.Pessoa.JURIDICA &&
                    !x.Atributos.Select(y => y.CategoriaOid).Contains(x.Oid))
                .ToList()
            ).Memoize();

        /// <summary>
        /// Same rule as the natural-person list but with JURIDICA as the second allowed parent, so
        /// a child of FISICA is rejected for a legal person and vice versa.
        /// </summary>
        private readonly Func<EnterpriseDBContext, List<Models.Categoria>> _ListarOidsCategoriasValidasPessoaJuridica =
            new MemoizeOneArgument<EnterpriseDBContext, List<Models.Categoria>>(dbContext =>
                dbContext.Categorias
                .Include(x => x.Atributos)
                .Where(x => 
                    (x.CategoriaPaiOid == Oid.Classificacao.PESSOA || x.CategoriaPaiOid == Oid.Classificacao.Pessoa.JURIDICA) &&
                    x.Oid != Oid.Classificacao.Pessoa.FISICA &&
                    x.Oid != Oid.Classificacao.Pessoa.JURIDICA &&
                    !x.Atributos.Select(y => y.CategoriaOid).Contains(x.Oid))
                .ToList()
            ).Memoize();

        /// <summary>
        /// Returns the province abbreviation (Sigla) of the first address of the person classified
        /// as COMERCIAL, or null when there is no such address or its city or province is absent;
        /// the argument is an (Oid, context) tuple.
        /// </summary>
        private readonly Func<(int OidPessoa, EnterpriseDBContext dbContext), string?> _ObterUfEnderecoComercial =
            new MemoizeOneArgument<(int OidPessoa, EnterpriseDBContext dbContext), string?>(input =>
                input.dbContext.Enderecos
                .FirstOrDefault(e => e.PessoaOid == input.OidPessoa && e.Classificacoes.Any(c => c.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL))?.Cidade?.Provincia?.Sigla
            ).Memoize();

        // VALIDAÇÃO.
        public ResultadoValidacao<EditarPessoaInput> _ExecutarValidacoes(EditarPessoaInput dados, EnterpriseDBContext dbContext)
        {
            // Data is valid only when every rule added to the pipeline passes. Rules are added as
            // delegates, so a DB query inside one runs when the pipeline calls it, while the
            // state-registration check further down runs immediately. The CPF/CNPJ checks are
            // skipped when the value is blank or, once unmasked, equals one of the two zero-only
            // literals; the state-registration checks are skipped when it is blank, "ISENTO" or
            // "EX", compared case-insensitively by upper-casing.
            Func<bool> NecessarioValidarCpfOuCnpj = () => !string.IsNullOrWhiteSpace(dados.CpfCnpj) && 
                        (IdentificadorPessoaHelper.RemoverMascara(dados.CpfCnpj!) != "00000000000" && 
                        IdentificadorPessoaHelper.RemoverMascara(dados.CpfCnpj!) != "00000000000000");
            Func<bool> temInscricaoEstadualValida = () => !string.IsNullOrWhiteSpace(dados.InscricaoEstadual) && dados.InscricaoEstadual.ToUpper() != "ISENTO" && dados.InscricaoEstadual.ToUpper() != "EX";
            PipelineValidacoes<EditarPessoaInput> pipelineValidacoes = new PipelineValidacoes<EditarPessoaInput>(dados)
                // Pessoa deve ter sido informada
                .Adicionar(_ => dados.Oid > 0, "Oid da pessoa é obrigatório para edição.")
                // Pessoa deve existir no BD
                .Adicionar(_ => dbContext.Pessoas.Any(p => p.Oid == dados.Oid), input => $"Pessoa de Oid [{dados.Oid}] não encontrada.")
                // Razão Social não pode ser apagada para PJ
                .Adicionar(_ =>
                    !dbContext.Pessoas.Any(p => p.Oid == dados.Oid && p.ClasseOid == Oid.Classificacao.Pessoa.JURIDICA) ||
                    dados.RazaoSocial is null ||
                    !string.IsNullOrEmpty(dados.RazaoSocial),
                    "Não é permitido apagar a Razão Social de uma pessoa jurídica.")
                ;

            // Loaded once outside the pipeline; when the Oid does not exist this is null and
            // tipoPessoa falls back to "PF".
            var pessoaExistente = dbContext.Pessoas.Where(p => p.Oid == dados.Oid).FirstOrDefault();
            string tipoPessoa = pessoaExistente?.ClasseOid == Oid.Classificacao.Pessoa.JURIDICA ? "PJ" : "PF";

            // Only a PF with Contribuinte explicitly true fails; null or false passes, and a PJ
            // always passes.
            pipelineValidacoes.Adicionar(_ => tipoPessoa == "PF" ? !dados.Contribuinte.HasValue || !dados.Contribuinte.Value : true,
                    "Uma pessoa FÍSICA não pode ser contribuinte.");

            // CpfCnpj
            if (!string.IsNullOrWhiteSpace(dados.CpfCnpj))
            {
                // The length, CNPJ and CPF rules each pass automatically when validation is not
                // needed; each of the last two applies to only one person type.
                pipelineValidacoes
                    .Adicionar(_ => !NecessarioValidarCpfOuCnpj() ? true : _ValidarTamanhoCpfCnpj(dados, tipoPessoa), input => $"CPF/CNPJ [{dados.CpfCnpj}] inválido (número de caracteres inconsistente).")
                    .Adicionar(_ => !NecessarioValidarCpfOuCnpj() ? true : tipoPessoa == "PJ" ? Validadores.ValidarCnpj(dados.CpfCnpj!) : true, input => $"CNPJ [{dados.CpfCnpj}] inválido.")
                    .Adicionar(_ => !NecessarioValidarCpfOuCnpj() ? true : tipoPessoa == "PF" ? Validadores.ValidarCpf(dados.CpfCnpj!) : true, input => $"CPF [{dados.CpfCnpj}] inválido.")
                    .Adicionar(_ => IdentificadorPessoaHelper.PodeAlterar(pessoaExistente!, dados, tipoPessoa) || (NecessarioValidarCpfOuCnpj()
                                    && !IdentificadorPessoaHelper.CpfCnpjFoiAlterado(pessoaExistente!, dados.CpfCnpj, tipoPessoa)), _ =>
                                        $"Não é possivel alterar o CPF/CNPJ da Pessoa de Oid [{dados.Oid}] pois ela já possui CPF/CNPJ válido cadastrado.");
            }

            // Data de nascimento válida (apenas quando fornecida)
            if (dados.DataNascimento.HasValue)
            {
                // The DateTime is turned into an invariant-culture string and parsed back by
                // _ValidarDataValida.
                pipelineValidacoes.Adicionar(_ => _ValidarDataValida(dados.DataNascimento!.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    _ => $"A Data de Nascimento informada [{dados.DataNascimento}] é inválida.");
            }

            // Inscrição Estadual, validada pela UF do endereço comercial.
            if (temInscricaoEstadualValida())
            {
                // Without a commercial address UF no state-registration rule is added, so such
                // input passes unchecked.
                string? ufEnderecoComercial = _ObterUfEnderecoComercial((dados.Oid, dbContext));
                if (!string.IsNullOrWhiteSpace(ufEnderecoComercial))
                {
                    ValidarInscricaoEstadual useCaseIE = new();
                    // Runs now, outside the pipeline; the two rules below only read its stored
                    // result.
                    var resultadoValidacaoIE = useCaseIE.Executar(
                        new ValidarInscricaoEstadual.Input { InscricaoEstadual = dados.InscricaoEstadual!, UF = ufEnderecoComercial });
                    // One rule fails when the validation call itself reported an error; the other
                    // fails when it succeeded but flagged the number as invalid.
                    pipelineValidacoes.Adicionar(_ => resultadoValidacaoIE.Status == StatusOperacao.SUCESSO,
                        _ => resultadoValidacaoIE.Erro?.Mensagem ?? "Erro ao validar Inscrição Estadual.");
                    pipelineValidacoes.Adicionar(_ => resultadoValidacaoIE.Resultado?.InscricaoEstadualValida == true,
                        _ => $"Inscrição Estadual [{dados.InscricaoEstadual}] da UF [{ufEnderecoComercial}] inválida.");
                }
            }

            // Valida Classificações caso tenham sido informadas
            if (null != dados.Classificacoes)
            {
                // One rule per requested classification; the message resolves the Oid to an item
                // name only when that rule is reported.
                foreach (var classificacao in dados.Classificacoes)
                {
                    pipelineValidacoes.Adicionar(_ => ValidarOidCategoriaValido(tipoPessoa, classificacao, dbContext), 
                        _ => $"A classificação informada para o cadastro/atualização de pessoa [{_ObterNomeClassificacao(tipoPessoa, classificacao, dbContext)}] informado não é uma categoria válida para Pessoa {(tipoPessoa == "PF" ? "Física" : "Jurídica")}.");


                }

            }

            // Runs the accumulated rules and returns the outcome read by Executar.
            return pipelineValidacoes.Executar();
        }
        /// <summary>
        /// Counts the unmasked characters: 11 for PF and 14 for PJ. Example: "123.456.789-09"
        /// becomes 11 digits and passes as PF but fails as PJ.
        /// </summary>
        private bool _ValidarTamanhoCpfCnpj(EditarPessoaInput dados, string tipoPessoa)
        {
            return tipoPessoa == "PF" ?
                   (IdentificadorPessoaHelper.RemoverMascara(dados.CpfCnpj!)?.Length == 11) :
                   (IdentificadorPessoaHelper.RemoverMascara(dados.CpfCnpj!)?.Length == 14);
        }

        /// <summary>
        /// Returns false instead of throwing when the text cannot be parsed as a date in the
        /// invariant culture.
        /// </summary>
        public bool _ValidarDataValida(string dataNascimento)
        {
            try
            {
                return DateTime.TryParse(dataNascimento, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _);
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
        /// Looks the Oid up in Itens for the error text, falling back to a "not defined" phrase;
        /// SingleOrDefault throws if more than one item shares the Oid.
        /// </summary>
        private string _ObterNomeClassificacao(string tipoPessoa, int classificacao, EnterpriseDBContext dbContext)
        {
            return dbContext.Itens.Where(x => x.Oid == classificacao).SingleOrDefault()?.Nome ?? "Valor " + classificacao.ToString() + " não definido.";
        }
        /// <summary>
        /// Membership test against the category list for the stored person type.
        /// </summary>
        private bool ValidarOidCategoriaValido(string tipoPessoa, int categoria, EnterpriseDBContext dbContext)
        {

            return tipoPessoa == "PF" ? 
                _ListarOidsCategoriasValidasPessoaFisica(dbContext).Select(x => x.Oid).Contains(categoria) :
                _ListarOidsCategoriasValidasPessoaJuridica(dbContext).Select(x => x.Oid).Contains(categoria);
        }
        // EXECUÇÃO APÓS VALIDAÇÕES.

        public ResultadoOperacao<PessoaOutput> _ContinuarAposValidacoes(EditarPessoaInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // Validation already confirmed the person exists; addresses are loaded along with it.
            Models.Pessoa pessoa = dbContext.Pessoas.Include(x => x.Enderecos).Where(i => i.Oid == dados.Oid).FirstOrDefault();

            string tipoPessoa = pessoa.ClasseOid == Oid.Classificacao.Pessoa.JURIDICA ? "PJ" : "PF";

            // ATUALIZAÇÃO PESSOA
            pessoa.Nome = dados.Nome ?? pessoa.Nome;
            pessoa.Codigo = dados.Codigo ?? pessoa.Codigo;

            // RazaoSocial is written only for PJ and only when non-empty; null leaves it
            // unchanged, and an empty value was already rejected by validation.
            if ((tipoPessoa == "PJ") && (!string.IsNullOrEmpty(dados.RazaoSocial)))
            {
                pessoa.RazaoSocial = dados.RazaoSocial;
            }

            // The corrected identifier is stored only when the helper permits a change, matching
            // the validation rule above.
            if (IdentificadorPessoaHelper.PodeAlterar(pessoa, dados, tipoPessoa))
            {
                pessoa.Identificador = IdentificadorPessoaHelper.ObterIdentificadorCorrigido(dados.CpfCnpj!, tipoPessoa);
            }

            // The update time comes from the database through ObterDataHoraBD, not from the local
            // clock.
            pessoa.AtualizadoEm = new ObterDataHoraBD().Executar(dbContext);
            pessoa.AtualizadoPorOid = dados.UsuarioOid;
            pessoa.PreservarCamposDeAuditoriaPreenchidos();

            dbContext.Update(pessoa);

            // Person changes are saved before additives and classifications are written.
            dbContext.SaveChanges();

            // ATUALIZAÇÃO DO ADITIVO
            List<Models.Aditivo> aditivosParaAtualizar = AditivosPessoaHelper.CriarListaDeAditivosParaAtualizar(dados, pessoa.Oid, tipoPessoa, dbContext);
            // Each additive built by the helper is saved or updated one by one.
            aditivosParaAtualizar.ForEach(a =>
                dbContext.SaveOrUpdateEntity(a));

            // SINCRONIZAÇÃO COM CLASSIFICAÇÕES (CATEGORIAS)

            _SincronizarClassificacoes(dados, pessoa.Oid, dbContext);

            // GRAVAÇÃO DO LOG
            new GravarLogOperacao().Executar(_GerarDadosLog(dados, pessoa.Oid, Operacao.ATUALIZACAO, dbContext), dbContext, transactionContext);

            // The person is reloaded with its full graph so the output reflects everything saved
            // above.
            return new ResultadoOperacao<PessoaOutput>
            {
                Resultado = _ObterPessoaSalva(pessoa.Oid, dbContext),

                Erro = null,

                Status = StatusOperacao.SUCESSO
            };
            
        }

        /// <summary>
        /// Diffs the requested Oids against the stored ones with Except, which also drops
        /// duplicates. Example: stored {1, 2} and requested {2, 3} adds 3 and deletes 1. Null
        /// Classificacoes adds and deletes nothing, while an empty list deletes every stored
        /// classification.
        /// </summary>
        public void _SincronizarClassificacoes(EditarPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext)
        {
            // Revisa se deve adicionar ou remover classificacoes
            List<int?> classificacoesAntigas = dbContext.Classificacoes.Where(cl => cl.ItemOid == oidPessoa).Select(cl => cl.CategoriaOid).ToList();
            List<int> classificacoesParaAdicionar = dados.Classificacoes?.Cast<int?>().Except(classificacoesAntigas.Cast<int?>()).ToList().Cast<int>().ToList() ?? new List<int>();
            List<int> classificacoesParaExcluir = dados.Classificacoes is null ? new List<int>() : classificacoesAntigas?.Cast<int?>().Except(dados.Classificacoes!.Cast<int?>()).ToList().Cast<int>().ToList() ?? new List<int>();

            foreach (var category in classificacoesParaAdicionar)
            {
                _CriarClassificacao(oidPessoa, category, dbContext);
            }

            foreach (var category in classificacoesParaExcluir)
            {
                _ExcluirClassificacao(oidPessoa, category, dbContext);
            }

            // Each create and delete already saves, so this call only flushes anything still
            // pending.
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Each link gets a new Oid from GerarOid and is saved right away.
        /// </summary>
        public void _CriarClassificacao(int oidPessoa, int categoriaOid, EnterpriseDBContext dbContext)
        {
            dbContext.Add(new Classificacao
            {
                Oid = new GerarOid().Executar<Classificacao>(dbContext),
                CategoriaOid = categoriaOid,
                ItemOid = oidPessoa,
            });

            dbContext.SaveChanges();
        }

        /// <summary>
        /// Only the first matching link is removed; a category that is not linked is ignored
        /// without error.
        /// </summary>
        public void _ExcluirClassificacao(int oidPessoa, int categoriaOid, EnterpriseDBContext dbContext)
        {
            Classificacao? classe = dbContext.Classificacoes.Where(cl => cl.CategoriaOid == categoriaOid && cl.ItemOid == oidPessoa).FirstOrDefault();

            if (classe != null)
            {
                dbContext.Remove(classe);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Loads the person with addresses (city, province, address categories), additives with
        /// their DadoAdicional, communications and classifications with their categories, then
        /// converts it. SingleOrDefault throws if the Oid matches more than one person.
        /// </summary>
        public PessoaOutput _ObterPessoaSalva(int oidPessoa, EnterpriseDBContext dbContext)
        {
            IIncludableQueryable<Models.Pessoa, Models.Categoria?> pessoas = dbContext.Pessoas
                .Select(c => c).Include(x => x.Enderecos).ThenInclude(x => x.Cidade).ThenInclude(x => x.Provincia)
                .Include(x => x.Enderecos).ThenInclude(x => x.Classificacoes).ThenInclude(x => x.Categoria)
                .Include(x => x.Aditivos).ThenInclude(x => x.DadoAdicional)
                .Include(x => x.Comunicacoes)
                .Include(x => x.Classificacoes).ThenInclude(x => x.Categoria);

            Models.Pessoa pessoa = pessoas.Where(c => c.Oid == oidPessoa).SingleOrDefault()!;

            return ConversorPessoaOutput.ConverterObjetoPessoaEmPessoaOutput(pessoa);
        }

        /// <summary>
        /// Builds the log entry from the name as now stored; a missing person gives an empty name.
        /// Example: Oid 42 named "Ana" yields "Edição Pessoa [42] - Ana".
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(EditarPessoaInput dados, int oidPessoa, Operacao tipo, EnterpriseDBContext dbContext)
        {
            Models.Pessoa? pessoa = dbContext.Pessoas.Where(p => p.Oid == oidPessoa).FirstOrDefault();


            string? nomePessoa = pessoa?.Nome ?? "";

            string historico = $"Edição Pessoa [{oidPessoa}] - {nomePessoa}";

            return new GravarLogOperacaoInput
            {
                Tipo = tipo,
                Historico = historico,
                Filial = string.Empty,
                Opcao = "Enterprise API - Pessoa - Edição",
                Arquivo = "PessoaEdi",
                UsuarioOid = dados.UsuarioOid
            };
        }
    }
}
