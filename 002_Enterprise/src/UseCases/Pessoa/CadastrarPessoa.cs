/*
 * Registers a new person, either an individual ("PF") or a company ("PJ"), inside one transaction.
 * Executar opens the transaction and runs the validation pipeline. If validation passes,
 * _ContinuarAposValidacoes writes the person, its additives and its classifications, records an
 * operation log entry, and returns the saved person reloaded with its related data. A validation
 * failure becomes an error result with code E000A, and the transaction is still committed. An
 * exception rolls the transaction back and is turned into an error result rather than rethrown.
 */
using System;
using System.Linq;
using Enterprise.Models;
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using Enterprise.Oids;
using Enterprise.UseCases.Pessoa.Helpers;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Pessoa.Conversores;
using Enterprise.Utils;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa
{
    public class CadastrarPessoa : ICadastrarPessoa
    {
        public ResultadoOperacao<PessoaOutput> Executar(CadastrarPessoaInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction is opened before validation, so the duplicate-identifier query
                // and every later insert run under the same transaction context.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = _ExecutarValidacoes(dados, dbContext);
                // When validation fails, the pipeline's message is placed into the E000A template
                // through the "%mensagem" placeholder, and Resultado stays null.
                var resultado = resultadoValidacao.DadosValidos
                        ? _ContinuarAposValidacoes(dados, dbContext, transactionContext)
                        : new ResultadoOperacao<PessoaOutput>()
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO, 
                            Erro = new ErroSistema()
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string>()
                                {
                                    {"%mensagem", resultadoValidacao.Mensagem},
                                })
                            }
                        };

                // Commit is reached on both branches. On a validation failure the validation code
                // itself adds nothing to the context, so the commit only closes the transaction.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                // Any exception thrown by the validation queries, the inserts or the log write
                // lands here. The transaction begun above is rolled back and the exception is
                // converted into a ResultadoOperacao instead of propagating.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<PessoaOutput>.Obter(ex);
            }
        }

        public Validacoes.ResultadoValidacao<CadastrarPessoaInput> _ExecutarValidacoes(CadastrarPessoaInput dados, EnterpriseDBContext dbContext)
        {
            // The CPF/CNPJ rules are skipped when the value is blank, or when the unmasked value
            // is eleven zeros for PF. For any other type it is compared with fourteen zeros. A
            // blank or all-zero document is therefore accepted without a format or duplicate
            // check.
            Func<bool> NecessarioValidarCpfOuCnpj = () => !string.IsNullOrWhiteSpace(dados.CpfCnpj)
                && (dados.TipoPessoa == "PF"
                    ? IdentificadorPessoaHelper.RemoverMascara(dados.CpfCnpj) != "00000000000"
                    : IdentificadorPessoaHelper.RemoverMascara(dados.CpfCnpj) != "00000000000000");

            // Each rule pairs a predicate with its message, and these messages are interpolated
            // here, when the pipeline is built. The first rule restricts TipoPessoa to "PF" or
            // "PJ". The later rules treat anything that is not "PF" like "PJ", for example when
            // expecting 14 digits. Because _ObterTipoOperacao returns INCLUSAO, the duplicate
            // check and the Razão Social requirement always apply. A PF with a null Contribuinte
            // passes, since GetValueOrDefault gives false. The duplicate check compares against
            // the corrected identifier, not the raw input.
            var pipeline = new Validacoes.PipelineValidacoes<CadastrarPessoaInput>(dados)
                .Adicionar(_ => (!string.IsNullOrWhiteSpace(dados.TipoPessoa) && (dados.TipoPessoa == "PF" || dados.TipoPessoa == "PJ")),"É obrigatório informar o Tipo de Pessoa (PF ou PJ).")
                .Adicionar(_ => NecessarioValidarCpfOuCnpj() == false || _ValidarTamanhoCpfCnpj(dados) == true, $"CPF/CNPJ [{dados.CpfCnpj}] inválido (número de caracteres inconsistente).")
                .Adicionar(_ => NecessarioValidarCpfOuCnpj() == false || ((dados.TipoPessoa == "PJ") ? Validacoes.Validadores.ValidarCnpj(dados.CpfCnpj) : true), $"CNPJ [{dados.CpfCnpj}] inválido.")
                .Adicionar(_ => NecessarioValidarCpfOuCnpj() == false || ((dados.TipoPessoa == "PF") ? Validacoes.Validadores.ValidarCpf(dados.CpfCnpj) : true), $"CPF [{dados.CpfCnpj}] inválido.")
                .Adicionar(_ => dados.TipoPessoa == "PF" ? !dados.Contribuinte.GetValueOrDefault() : true, "Uma pessoa FÍSICA não pode ser contribuinte.")
                .Adicionar(_ => _ObterTipoOperacao(dados) != Operacao.INCLUSAO || NecessarioValidarCpfOuCnpj() == false  
                                    ? true
                                    : dbContext.Pessoas.Any(p => p.Identificador == IdentificadorPessoaHelper.ObterIdentificadorCorrigido(dados.CpfCnpj, dados.TipoPessoa)) == false, $"CPF/CNPJ [{dados.CpfCnpj}] já cadastrado.")
                .Adicionar(_ => (_ObterTipoOperacao(dados) == Operacao.INCLUSAO && dados.TipoPessoa == "PJ") ? !string.IsNullOrEmpty(dados.RazaoSocial) : true, "Razão Social deve ser informada para uma pessoa jurídica.")
                .Adicionar(_ => (dados.DataNascimento == null) ? true : _ValidarDataValida(dados.DataNascimento.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)), $"A Data de Nascimento informada [{dados.DataNascimento}] é inválida.");

            // One rule is added per requested classification. Each lambda captures its own loop
            // variable, so every rule checks a different value. The message is passed as a
            // function, so the name lookup that builds it is not done here.
            if (dados.Classificacoes != null)
            {
                foreach (var classificacao in dados.Classificacoes)
                {
                    pipeline.Adicionar(_ => this.ValidarOidCategoriaValido(dados.TipoPessoa, classificacao, dbContext),
                        _ => $"A classificação informada para o cadastro/atualização de pessoa [{this._ObterNomeClassificacao(dados.TipoPessoa, classificacao, dbContext)}] informado não é uma categoria válida para Pessoa {(dados.TipoPessoa == "PF" ? "Física" : "Jurídica")}.");
                }
            }

            return pipeline.Executar();
        }

        /// <summary>
        /// This returns INCLUSAO unconditionally, so every comparison with Operacao.INCLUSAO in the
        /// rules takes the inclusion branch.
        /// </summary>
        private Operacao _ObterTipoOperacao(CadastrarPessoaInput dados)
        {
            return Operacao.INCLUSAO;
        }

        /// <summary>
        /// This measures the length after RemoverMascara. PF needs 11 characters and any other type
        /// needs 14. If RemoverMascara returns null, the length is null and both comparisons are
        /// false.
        /// </summary>
        private bool _ValidarTamanhoCpfCnpj(CadastrarPessoaInput dados)
        {
            var tamanhoCpfOuCnpj = IdentificadorPessoaHelper.RemoverMascara(dados.CpfCnpj)?.Length;

            return dados.TipoPessoa == "PF" ? tamanhoCpfOuCnpj == 11 : tamanhoCpfOuCnpj == 14;
        }

        /// <summary>
        /// DateTime.TryParse reports bad input by returning false. The two catch blocks also map
        /// ArgumentException and FormatException to false, so this method answers only true or
        /// false.
        /// </summary>
        public bool _ValidarDataValida(string dataNascimento)
        {
            try
            {
                DateTime parsedDate;
                return DateTime.TryParse(dataNascimento, System.Globalization.CultureInfo.InvariantCulture,
                                        System.Globalization.DateTimeStyles.None, out parsedDate);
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
        /// This looks up the Item whose Oid equals the classification and returns its Nome. When no
        /// Item matches, it returns a fallback, for example "Valor 42 não definido." for 42.
        /// SingleOrDefault throws if more than one Item shares the Oid.
        /// </summary>
        private string _ObterNomeClassificacao(string tipoPessoa, int classificacao, EnterpriseDBContext dbContext)
        {
            var nomeClassificacao = dbContext.Itens
                            .Where(x => x.Oid == classificacao)
                            .SingleOrDefault()?.Nome ?? $"Valor {classificacao} não definido.";
            return nomeClassificacao;
        }

        /// <summary>
        /// A PF is checked against the individual list. Every other type is checked against the
        /// company list. Membership is tested on the Oid of each returned category.
        /// </summary>
        private bool ValidarOidCategoriaValido(string tipoPessoa, int categoria, EnterpriseDBContext dbContext)
        {
            return tipoPessoa == "PF" 
                ? (this._ListarOidsCategoriasValidasPessoaFisica(dbContext).Select(x => x.Oid).Contains(categoria)) 
                : (this._ListarOidsCategoriasValidasPessoaJuridica(dbContext).Select(x => x.Oid).Contains(categoria));
        }
        /// <summary>
        /// This builds the categories a PF may receive. It takes those whose parent is the general
        /// person classification or the PF classification, and leaves out the PF and PJ
        /// classification nodes themselves. It also leaves out any category that appears as the
        /// CategoriaOid of one of its own Atributos. The query is wrapped by MemoizeOneArgument and
        /// Memoize, keyed on the context argument. It is an instance field, so each CadastrarPessoa
        /// object holds its own wrapper.
        /// </summary>
        private Func<EnterpriseDBContext, System.Collections.Generic.List<Models.Categoria>> _ListarOidsCategoriasValidasPessoaFisica
            = new MemoizeOneArgument<EnterpriseDBContext, System.Collections.Generic.List<Models.Categoria>>(
                    dbContext => dbContext.Categorias.Include(x => x.Atributos)
                                            .Where(x => (x.CategoriaPaiOid == Oid.Classificacao.PESSOA || x.CategoriaPaiOid == Oid.Classificacao.Pessoa.FISICA)
                                                        && x.Oid != Oid.Classificacao.Pessoa.FISICA
                                                        && x.Oid != Oid.Classificacao.Pessoa.JURIDICA
                                                        && !x.Atributos.Select(y => y.CategoriaOid).Contains(x.Oid))
                                            .ToList()).Memoize();
        /// <summary>
        /// This is the same filter as the PF list, but it accepts children of the PJ classification
        /// instead of the PF one.
        /// </summary>
        private Func<EnterpriseDBContext, System.Collections.Generic.List<Models.Categoria>> _ListarOidsCategoriasValidasPessoaJuridica
            = new MemoizeOneArgument<EnterpriseDBContext, System.Collections.Generic.List<Models.Categoria>>(
                    dbContext => dbContext.Categorias.Include(x => x.Atributos)
                                            .Where(x => (x.CategoriaPaiOid == Oid.Classificacao.PESSOA || x.CategoriaPaiOid == Oid.Classificacao.Pessoa.JURIDICA)
                                                        && x.Oid != Oid.Classificacao.Pessoa.FISICA
                                                        && x.Oid != Oid.Classificacao.Pessoa.JURIDICA
                                                        && !x.Atributos.Select(y => y.CategoriaOid).Contains(x.Oid))
                                            .ToList()).Memoize();

        /// <summary>
        /// The Oid is generated first because the person, the additives and the classifications all
        /// use it. The person is saved before the additives and classifications that point to it
        /// through oidPessoa. The log is written after them, and the result is read back from the
        /// database last.
        /// </summary>
        public ResultadoOperacao<PessoaOutput> _ContinuarAposValidacoes(CadastrarPessoaInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var oidPessoa = new GerarOid().Executar<Models.Pessoa>(dbContext);
            // Any TipoPessoa other than "PJ" produces a PessoaFisica. Validation has already
            // limited the value to PF or PJ.
            Models.Pessoa pessoaOuPessoaFisica =  dados.TipoPessoa == "PJ"
                                            ? this._CriarPessoaJuridica(dados, dbContext, oidPessoa)
                                            : this._CriarPessoaFisica(dados, dbContext, oidPessoa);
            dbContext.Add(pessoaOuPessoaFisica);
            dbContext.SaveChanges();

            var aditivos = AditivosPessoaHelper.CriarListaDeAditivos(dados, oidPessoa, dbContext);
            aditivos.ForEach((aditivo) => dbContext.Add(aditivo));
            dbContext.SaveChanges();

            this._CriarClassificacoes(dados, oidPessoa, dbContext);

            new GravarLogOperacao().Executar(this._GerarDadosLog(dados, oidPessoa, Operacao.INCLUSAO), dbContext, transactionContext);

            return new ResultadoOperacao<PessoaOutput>()
            {
                Resultado = this._ObterPessoaSalva(oidPessoa, dbContext),
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        public Models.PessoaFisica _CriarPessoaFisica(CadastrarPessoaInput dados, EnterpriseDBContext dbContext, int oidPessoa)
        {
            // One database timestamp fills both CriadoEm and AtualizadoEm, so the two are equal on
            // creation. A PF gets an empty RazaoSocial. Identificador is the corrected document
            // when NecessarioValidar says so, and an empty string otherwise.
            var dataHoraAgora = new ObterDataHoraBD().Executar(dbContext);
            var pessoaFisica = new Models.PessoaFisica()
            {
                Oid = oidPessoa,
                Nome = dados.Nome,
                Codigo = dados.Codigo,
                CriadoEm = dataHoraAgora,
                AtualizadoEm = dataHoraAgora,
                EscopoOid = 7,
                CriadoPorOid = dados.UsuarioOid,
                AtualizadoPorOid = dados.UsuarioOid,
                RazaoSocial = string.Empty ,
                Identificador = IdentificadorPessoaHelper.NecessarioValidar(dados.CpfCnpj, dados.TipoPessoa)
                                    ? IdentificadorPessoaHelper.ObterIdentificadorCorrigido(dados.CpfCnpj, dados.TipoPessoa)
                                    : string.Empty
            };
            pessoaFisica.PreservarCamposDeAuditoriaPreenchidos();
            return pessoaFisica;
        }

        public Models.PessoaJuridica _CriarPessoaJuridica(CadastrarPessoaInput dados, EnterpriseDBContext dbContext, int oidPessoa)
        {
            // This mirrors _CriarPessoaFisica, except that RazaoSocial comes from the input.
            // Validation requires it to be non-empty for PJ.
            var dataHoraAgora = new ObterDataHoraBD().Executar(dbContext);
            var pessoaJuridica = new Models.PessoaJuridica()
            {
                Oid = oidPessoa,
                Nome = dados.Nome,
                Codigo = dados.Codigo,
                CriadoEm = dataHoraAgora,
                AtualizadoEm = dataHoraAgora,
                EscopoOid = 7,
                CriadoPorOid = dados.UsuarioOid,
                AtualizadoPorOid = dados.UsuarioOid,
                RazaoSocial = dados.RazaoSocial,
                Identificador = IdentificadorPessoaHelper.NecessarioValidar(dados.CpfCnpj, dados.TipoPessoa)
                                    ? IdentificadorPessoaHelper.ObterIdentificadorCorrigido(dados.CpfCnpj, dados.TipoPessoa)
                                    : string.Empty
            };
            pessoaJuridica.PreservarCamposDeAuditoriaPreenchidos();
            return pessoaJuridica;
        }

        /// <summary>
        /// With no classifications the method returns without saving. Otherwise each entry is added
        /// as its own Classificacao row with a freshly generated Oid, ItemOid set to the person,
        /// and CategoriaOid set to the entry. All of them are then written with a single
        /// SaveChanges.
        /// </summary>
        public void _CriarClassificacoes(CadastrarPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext)
        {
            if (dados.Classificacoes == null)
                return;
                
            foreach (var classificacao in dados.Classificacoes)
            {
                dbContext.Add(new Models.Classificacao()
                {
                    Oid = new GerarOid().Executar<Models.Classificacao>(dbContext),
                    CategoriaOid = classificacao,
                    ItemOid = oidPessoa
                });
            }

            dbContext.SaveChanges();
        }

        public PessoaOutput _ObterPessoaSalva(int oidPessoa, EnterpriseDBContext dbContext)
        {
            // This eager-loads addresses with their city and province, address classifications
            // with their categories, additives with their additional data, communications, and the
            // person's classifications with their categories. The converter receives the person
            // with these loaded. SingleOrDefault yields null if the Oid is not found.
            var query = dbContext.Pessoas.Select(c => c)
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
                                            .ThenInclude(x => x.Categoria);
            var pessoa = query.Where(c => (c.Oid == oidPessoa)).SingleOrDefault();

            return ConversorPessoaOutput.ConverterObjetoPessoaEmPessoaOutput(pessoa);
        }

        /// <summary>
        /// This builds the log entry for the new person. For Oid 15 and Nome "Ana", Historico
        /// becomes "Cadastro Pessoa [15] - Ana". Filial is left empty, and Opcao and Arquivo are
        /// fixed texts for this use case.
        /// </summary>
        private Enterprise.UseCases.GravarLogOperacaoInput _GerarDadosLog(CadastrarPessoaInput dados, int oidPessoa, Enterprise.Operacao tipo)
        {
            return new Enterprise.UseCases.GravarLogOperacaoInput()
            {
                Tipo = tipo,
                Historico = $"Cadastro Pessoa [{oidPessoa}] - {dados.Nome}",
                Filial = string.Empty,
                Opcao = $"Enterprise API - Pessoa - Cadastro",
                Arquivo = "PessoaCad",
                UsuarioOid = dados.UsuarioOid
            };
        }
    }
}
