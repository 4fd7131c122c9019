/*
 * Registers a new neighbourhood as a Categoria row under the BAIRRO parent category, inside a
 * transaction that Executar opens and commits. Executar runs the validation pipeline first. Only
 * when it passes does _ContinuarAposValidacoes create the category, link it to each of its
 * ancestors through Descendencia rows, and write an operation log entry whose status becomes the
 * returned status. The three lookup fields wrap queries in MemoizeOneArgument and take a (key,
 * context) tuple. Any exception rolls the transaction back and is mapped to an error result.
 */
using Enterprise.UseCases.Bairro.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Bairro
{
    public class CadastrarBairro
    {

        /// <summary>
        /// When a rule fails, returns an ERRO result with code E000A, whose message template gets
        /// the validation message through the %mensagem placeholder. Commit is called in both
        /// branches, so a failed validation still ends the transaction normally with nothing
        /// written.
        /// </summary>
        public ResultadoOperacao<DadosCadastrarBairroOutput> Executar(string nomeBairro, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var validacao = _ExecutarValidacoes(nomeBairro, oidUsuario, dbContext);

                ResultadoOperacao<DadosCadastrarBairroOutput> resultado;
                if (validacao.DadosValidos)
                {
                    resultado = _ContinuarAposValidacoes(nomeBairro, oidUsuario, dbContext, transactionContext);
                } 
                else
                {
                    resultado = new ResultadoOperacao<DadosCadastrarBairroOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacao.Mensagem } })
                        }
                    };
                }

                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                // Rollback undoes the category and Descendencia rows already saved in this
                // transaction before the exception is mapped to a result.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<DadosCadastrarBairroOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// The rules are added in order, and each reads the captured oidUsuario, nomeBairro and
        /// dbContext rather than the pipeline input. A null or empty name fails the third rule and
        /// gets the already-registered message, because the duplicate query only runs for a
        /// non-empty name.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(string nomeBairro, int oidUsuario, EnterpriseDBContext dbContext)
        {
            var pipe = new PipelineValidacoes<string>(nomeBairro)

                .Adicionar(
                        input => oidUsuario > 0,
                        input => "Não foi possível obter o OidUsuario através do Token.")

                .Adicionar(
                        input => _ObterUsuarioPorOid((oidUsuario, dbContext)) is not null,
                        input => $"Usuario Nao Encontrado.")

                .Adicionar(
                        input => !string.IsNullOrEmpty(nomeBairro) && _ObterBairroNoBanco((nomeBairro, dbContext)).Count == 0,
                        input => $"Bairro [{nomeBairro}] já cadastrado.");

            return pipe.Executar();
        }

        private ResultadoOperacao<DadosCadastrarBairroOutput> _ContinuarAposValidacoes(string nomeBairro, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var usuarioLogado = _ObterUsuarioPorOid((oidUsuario, dbContext));
            var dataHoraBaseDados = new ObterDataHoraBD().Executar(dbContext);

            // The new category's Oid also builds NomeInterno, so oid 1234 gives "CAT1234" both
            // here and in the output.
            int oidNumeracaoSequencialLinha = new GerarOid().Executar<Models.Categoria>(dbContext);

            // SingleOrDefault yields null when the BAIRRO category is missing and throws when more
            // than one row matches.
            var categoriaAux = dbContext.Categorias.Where(c => c.Oid == Oids.Oid.Categoria.BAIRRO).SingleOrDefault();

            var categoriaNova = new Models.Categoria
            {
                Oid = oidNumeracaoSequencialLinha,
                Nome = nomeBairro,
                Codigo = "",
                Observacao = "",
                Excluido = false,
                EscopoOid = 7,
                CriadoPorOid = oidUsuario,
                CriadoPor = usuarioLogado,
                AtualizadoPorOid = oidUsuario,
                AtualizadoPor = usuarioLogado,
                CriadoEm = dataHoraBaseDados,
                AtualizadoEm = dataHoraBaseDados,
                NomeInterno = "CAT" + oidNumeracaoSequencialLinha.ToString(),
                CategoriaPaiOid = Oids.Oid.Categoria.BAIRRO,
                CategoriaPai = categoriaAux
            };
            categoriaNova.PreservarCamposDeAuditoriaPreenchidos();

            dbContext.Add(categoriaNova);
            // Saved before the descendant walk, because that walk looks categories up by Oid
            // through the database query in _ObterCategoriaPorOid.
            dbContext.SaveChanges();

            categoriaNova = _ObterCategoriaPorOid((categoriaNova.Oid, dbContext));

            // The new category starts as its own superior, so the first Descendencia row links it
            // to itself before the walk moves up through its parents.
            cadastrarDescendenciasRecursivamente(categoriaNova, categoriaNova.Oid, dbContext);

            var dadosCadastrarBairro = new DadosCadastrarBairroOutput
            {
                Oid = oidNumeracaoSequencialLinha,
                NomeInterno = "CAT" + oidNumeracaoSequencialLinha.ToString()
            };

            var resultadoGravarLogOperacao = new GravarLogOperacao().Executar(_GerarDadosLog(nomeBairro, oidUsuario), dbContext, transactionContext);

            // The outcome follows the log write: if logging fails, Resultado is null and the log's
            // error and status are returned, while Executar still commits.
            return new ResultadoOperacao<DadosCadastrarBairroOutput>()
            {
                Resultado = resultadoGravarLogOperacao.Status == StatusOperacao.SUCESSO ? dadosCadastrarBairro : null,
                Erro = resultadoGravarLogOperacao.Erro,
                Status = resultadoGravarLogOperacao.Status
            };
        }

        /// <summary>
        /// Writes one Descendencia row pairing novaCategoria with the current superior, then
        /// recurses into that superior's CategoriaPaiOid. The walk stops right after writing the
        /// row for the first superior whose Oid is not above CATEGORIARAIZ. For a new category N
        /// under BAIRRO, if BAIRRO's Oid is above CATEGORIARAIZ and its parent R's is not, the rows
        /// are N→N, BAIRRO→N and R→N.
        /// </summary>
        private void cadastrarDescendenciasRecursivamente(Models.Categoria novaCategoria, int oidCategoriaSuperior, EnterpriseDBContext dbContext)
        {
            var categoriaSuperior = _ObterCategoriaPorOid((oidCategoriaSuperior, dbContext));

            // Each level gets its own Oid, and each row is saved before recursing.
            int oidNumeracaoSequencialLinha = new GerarOid().Executar<Descendencia>(dbContext);

            var descendencia = new Descendencia
            {
                Oid = oidNumeracaoSequencialLinha,
                OidCategoriaSuperior = categoriaSuperior.Oid,
                CategoriaSuperior = categoriaSuperior,
                OidCategoriaInferior = novaCategoria.Oid,
                CategoriaInferior = novaCategoria
            };

            dbContext.Add(descendencia);
            dbContext.SaveChanges();

            if (novaCategoria is not null && categoriaSuperior.Oid > Oids.Oid.Categoria.CATEGORIARAIZ)
            {
                cadastrarDescendenciasRecursivamente(novaCategoria, categoriaSuperior.CategoriaPaiOid, dbContext);
            }
        }

        private GravarLogOperacaoInput _GerarDadosLog(string nomeBairro, int oidUsuario)
        {
            return new GravarLogOperacaoInput
            {
                Tipo = Operacao.INCLUSAO,
                Historico = $"Inclusão - Bairro [{nomeBairro}].",
                Filial = string.Empty,
                Opcao = "Enterprise API - Bairros - Cadastro Bairro",
                Arquivo = "Categoria",
                UsuarioOid = oidUsuario
            };
        }

        /// <summary>
        /// Finds children of BAIRRO whose name exactly equals the given one, leaving out rows named
        /// "#Apagado#"; a non-empty list means the neighbourhood already exists.
        /// </summary>
        Func<(string, EnterpriseDBContext), List<Models.Categoria>> _ObterBairroNoBanco =
            new MemoizeOneArgument<(string, EnterpriseDBContext), List<Models.Categoria>>(
                (input) =>
                {

                    var categoriasBairro = input.Item2.Categorias
                        .Where(c => c.CategoriaPaiOid == Oids.Oid.Categoria.BAIRRO)
                        .Where(c => c.Nome == input.Item1)
                        .Where(c => c.Nome != "#Apagado#")
                        .OrderBy(x => x.Nome)
                        .ToList();

                    return categoriasBairro;
                })
                .Memoize();

        /// <summary>
        /// Returns null when no user has the Oid; SingleOrDefault throws if several do.
        /// </summary>
        Func<(int, EnterpriseDBContext), Models.Usuario> _ObterUsuarioPorOid =
            new MemoizeOneArgument<(int, EnterpriseDBContext), Models.Usuario>(
                (input) =>
                {
                    var usuarioLogado = input.Item2.Usuarios.Where(u => u.Oid == input.Item1)
                                                    .SingleOrDefault();

                    return usuarioLogado;
                })
                .Memoize();

        /// <summary>
        /// FirstOrDefault returns the first category with the Oid, or null when none has it.
        /// </summary>
        Func<(int, EnterpriseDBContext), Models.Categoria> _ObterCategoriaPorOid =
            new MemoizeOneArgument<(int, EnterpriseDBContext), Models.Categoria>(
                (input) =>
                {
                    var categoria = input.Item2.Categorias
                        .Where(c => c.Oid == input.Item1)
                        .FirstOrDefault();

                    return categoria;
                })
                .Memoize();
    }
}
