/*
 * Sends a WhatsApp text message, plus optional attachments and copies, through the MuWhatsapp API
 * inside one database transaction. Executar resolves the session key, runs _ExecutarValidacoes
 * and, only when every check passes, runs _ContinuarAposValidacao to do the sending. Validation
 * happens in stages: a PipelineValidacoes for input and session checks, seller-specific checks
 * when the type is VENDEDOR, and a second pipeline that asks the API whether copy numbers have
 * WhatsApp. Sending needs a connected session, which GarantirSessaoProntaParaEnvio reopens and
 * polls for when needed. After the text goes out, the code may send attachments and a copy to the
 * seller's manager, then record quote history in the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.MuWhatsapp.Contratos;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.UseCases.MuWhatsapp.Telemetria;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MuWhatsapp
{
    using Enterprise.Models;
    /// <summary>
    /// Envia mensagem para a API MuWhatsapp usando os dados no Token
    /// </summary>
    public class EnviarMensagemWhatsapp
    {
        /// <summary>
        /// Shared by the manager-copy branch and by GarantirSessaoProntaParaEnvio to record skipped
        /// copies and session reopen attempts.
        /// </summary>
        private Log log = new Log("MuWhatsapp");

        /// <summary>
        /// Caso de uso para enviar mensagem Whatsapp utilizando a API MuZap.
        /// Executa validações, envia a mensagem e realiza o tratamento completo do fluxo.
        /// </summary>
        /// <param name="dados">Objeto <see cref="EnviarMensagemWhatsappInput"/> contendo destinatário, conteúdo e configurações da mensagem.</param>
        /// <param name="usuario">Usuario logado no sistema.</param>
        /// <param name="codigo">Código do vendedor ou filial utilizado como identificador da sessão.</param>
        /// <param name="tipo">Tipo da sessão a ser utilizada (Vendedor, Filial ou SessaoPadrao).</param>
        /// <param name="dbContext">Contexto de banco de dados ativo para acesso de entidades e parametros.</param>
        /// <param name="transactionContext">Contexto de transações para garantir o commit ou rollback do fluxo.</param>
        /// <returns>Um <see cref="ResultadoOperacao{EnviarMensagemWhatsappOutput}"/> indicando o status da operação e possíveis erros.</returns>
        public ResultadoOperacao<EnviarMensagemWhatsappOutput> Executar(EnviarMensagemWhatsappInput dados, UsuarioLogado usuario, string codigo, string tipo, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // The transaction opens before any lookup so that the quote history written later is
            // committed or rolled back as one unit with the rest of the flow.
            try
            {
                transactionContext.BeginTransaction(dbContext);

                // The session key is computed once from codigo and tipo. It is then used by the
                // validations and by the sending step.
                string sessao = new ObterSessaoWhatsapp().Executar(codigo, tipo);

                // Validation failures do not throw. They come back as DadosValidos = false and are
                // turned below into an E000A error carrying the validation message.
                ResultadoValidacao<EnviarMensagemWhatsappInput> resultadoValidacao = _ExecutarValidacoes(dados, sessao, usuario, codigo, tipo, dbContext);

                // Sending is attempted only when validation passed. Otherwise Resultado is null
                // and the E000A template gets the validation text through the %mensagem
                // placeholder.
                ResultadoOperacao<EnviarMensagemWhatsappOutput> resultado =
                    resultadoValidacao.DadosValidos
                    ? _ContinuarAposValidacao(
                        dados,
                        sessao,
                        codigo,
                        tipo,
                        usuario,
                        dbContext,
                        transactionContext)
                    :
                    new ResultadoOperacao<EnviarMensagemWhatsappOutput>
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
                                    { "%mensagem", resultadoValidacao.Mensagem}
                                }
                            )
                        }
                    }
                ;

                // Commit runs for every returned result, including validation errors and failed
                // sends. Only an exception reaches the Rollback branch.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception e)
            {
                // Anything thrown along the way ends up here, including a SingleOrDefault that
                // finds more than one row. The transaction is rolled back and the exception
                // becomes a ResultadoOperacao, so callers never see the exception itself.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<EnviarMensagemWhatsappOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Valida se o número de Whatsapp da sessão está cadastrado para o vendedor.
        /// </summary>
        /// <param name="codigo">Código do vendedor.</param>
        /// <param name="tipo">Tipo (Vendedor, Filial ou SessaoPadrao).</param>
        /// <param name="oidUsuario">OID do usuário.</param>
        /// <param name="sessao">Chave da sessão.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>Indica se é válido e possível mensagem de erro.</returns>
        public (bool Valido, string Mensagem) validarNumeroVendedor(string codigo, string tipo, int oidUsuario, string sessao, EnterpriseDBContext dbContext)
        {
            // An empty or blank code skips every seller check and counts as valid, so this method
            // rejects only codes it can look up.
            if (string.IsNullOrWhiteSpace(codigo))
            {
                return (true, null);
            }

            // SingleOrDefault returns null when no seller has this code and throws when more than
            // one does. The Pessoa include is needed because the WhatsApp numbers are keyed by the
            // person's Oid.
            var vendedor = dbContext.Vendedores
                .AsNoTracking()
                .Where(x => x.Codigo == codigo)
                .Include(x => x.Pessoa)
                .SingleOrDefault();

            if (vendedor == null)
            {
                return (false, "Vendedor não encontrado.");
            }

            // Collects every WhatsApp-category contact value stored for the seller's person. Any
            // one of them may match the session number.
            var celularesVendedor = dbContext.Comunicacoes
                .AsNoTracking()
                .Where(c => c.ItemOid == vendedor.Pessoa.Oid
                         && c.CategoriaOid == Oids.Oid.Comunicacao.WHATSAPP)
                .Select(c => c.Valor)
                .ToList();

            if (celularesVendedor.Count == 0)
            {
                return (false, "Nenhum número de WhatsApp cadastrado para o vendedor.");
            }

            // Fetches the phone number configured for the session of this user, code and type. A
            // failed lookup or a blank number is rejected with the same message as an invalid
            // number.
            var sessaoResultado = new ObterNumeroConfiguradoWhatsapp().Executar(
                oidUsuario, codigo, tipo, dbContext);

            if (sessaoResultado.Status != StatusOperacao.SUCESSO || string.IsNullOrWhiteSpace(sessaoResultado.Resultado))
            {
                return (false, "Número de WhatsApp da sessão não configurado ou inválido.");
            }

            // The session number is normalized before validation and comparison, so stored numbers
            // in different formats can still match it.
            string numeroSessao = Validadores.NormalizarTelefoneWhatsapp(sessaoResultado.Resultado);
            if (!Validadores.ValidarTelefoneWhatsapp(numeroSessao))
            {
                return (false, "Número de WhatsApp da sessão não configurado ou inválido.");
            }

            // One compatible stored number is enough. The comparison rule itself belongs to
            // Validadores.TelefonesWhatsappSaoCompativeis.
            bool valid = celularesVendedor.Any(w =>
                Validadores.TelefonesWhatsappSaoCompativeis(w, numeroSessao));

            if (!valid)
            {
                // The error lists the normalized session number next to the stored numbers as they
                // are, to help spot a formatting mismatch.
                return (false, $"O número de WhatsApp [{numeroSessao}] não está cadastrado para o vendedor [{codigo}]. Os numeros cadastrados são [{string.Join(", ", celularesVendedor)}].");
            }

            return (true, null);
        }

        /// <summary>
        /// Executa validações para envio de mensagem
        /// </summary>
        /// <param name="dados">Dados informados para o envio da mensagem emviar</param>
        /// <param name="sessao">Chave da sessão do WhatsApp</param>
        /// <param name="usuario">Usuario logado no sistema</param>
        /// <param name="codigo">Código do vendedor ou filial utilizado como identificador da sessão</param>
        /// <param name="tipo">Tipo da sessão a ser utilizada (Vendedor, Filial ou SessaoPadrao)</param>
        /// <param name="dbContext">Contexto de banco de dados ativo para acesso de entidades e parametros</param>
        /// <returns>Indica se todas as validações passaram e possível mensagem de erro.</returns>
        public ResultadoValidacao<EnviarMensagemWhatsappInput> _ExecutarValidacoes(EnviarMensagemWhatsappInput dados, string sessao, UsuarioLogado usuario, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            // Verifica se a API MuWhatsapp está disponível
            ResultadoOperacao<bool> muWhatsappEstaDisponivel = new ValidarDisponibilidadeMuWhatsapp().Executar();
            // API availability is checked before anything else. When the API is down, the method
            // returns at once and makes no session status calls or database lookups.
            if (muWhatsappEstaDisponivel.Status != StatusOperacao.SUCESSO)
            {
                return new ResultadoValidacao<EnviarMensagemWhatsappInput>
                {
                    DadosValidos = false,
                    Mensagem = muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível."
                };
            }

            // status da sessão do usuario
            var statusSessaoUsuario =
                new StatusSessaoWhatsapp()
                .Executar(usuario.OidUsuario ?? 7, codigo, tipo?.ToUpper(), dbContext)
                .Resultado;

            // status da sessao padrao (apenas para verificação de validade do número)
            var statusSessaoPadrao =
                tipo?.ToUpper() == "SESSAOPADRAO"
                    ? null
                    : new StatusSessaoWhatsapp()
                        .Executar(usuario.OidUsuario ?? 7,
                            null,
                            "SESSAOPADRAO",
                            dbContext)
                        .Resultado;

            // A FILIAL request counts as configured when it has its own token or, failing that,
            // when the SessaoPadrao token exists. This matches the fallback
            // _ContinuarAposValidacao uses when it picks the sending session.
            bool sessaoConfigurada =
                TokenStorageWhatsapp.TokenExists(sessao) ||
                (tipo?.ToUpper() == "FILIAL" && TokenStorageWhatsapp.TokenExists("SessaoPadrao"));

            // Pipeline básico
            var pipeline = new PipelineValidacoes<EnviarMensagemWhatsappInput>(dados)
                .Adicionar(
                    _ => muWhatsappEstaDisponivel.Status == StatusOperacao.SUCESSO,
                    _ => muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível.")
                .Adicionar(                        
                    _ => usuario?.OidUsuario > 0,
                    _ => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(dados.Telefone),
                    _ => "O 'Telefone' não pode ser vazio.")
                .Adicionar(
                    _ => Validadores.ValidarTelefoneWhatsappParaEnvio(dados.Telefone),
                    $"Telefone [{dados.Telefone}] inválido.")
                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(dados.Mensagem),
                    _ => "A 'Mensagem' não pode ser vazia.")
                .Adicionar(
                    _ => string.IsNullOrWhiteSpace(dados.TipoMensagem) || Enum.IsDefined(typeof(TipoMensagem), dados.TipoMensagem),
                    _ => $"'TipoMensagem' [{dados.TipoMensagem}] inválido. Valores aceitos: [ORCAMENTO].")
                .Adicionar(
                    _ => string.IsNullOrWhiteSpace(dados.TipoMensagem) || dados.IdentificadorTipoMensagem > 0,
                    _ => $"O 'IdentificadorTipoMensagem' deve ser informado e ter valor diferente de 0.")
                .Adicionar(
                    _ => string.IsNullOrWhiteSpace(dados.TipoMensagem) || _ValidarIdentificadorTipoMensagem(dados, dbContext),
                    _ErroIdentificadorTipoMensagemInvalido(dados))
                .Adicionar(
                    _ => ConstantesMuWhatsapp.Tipos.validarTipo(tipo?.ToUpper()),
                    _ => $"Tipo inválido. Tipos válidos: [{string.Join(", ", ConstantesMuWhatsapp.Tipos.Listar())}]")
                .Adicionar(
                    a => (tipo?.ToUpper() == "SESSAOPADRAO" && string.IsNullOrEmpty(codigo)) ||
                         (tipo?.ToUpper() == "VENDEDOR" && new ValidarCodigoVendedor().Executar(codigo, dbContext)) ||
                         (tipo?.ToUpper() == "FILIAL" && new ValidarCodigoFilial().Executar(codigo, dbContext)),
                    _ => $"{System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tipo)} não encontrado ou código [{codigo}] inválido.")
                .Adicionar(
                    _ => sessaoConfigurada,
                    _ => $"A sessão [{sessao}] não está configurada. Configure novamente a sessão antes de enviar a mensagem.");

            // Validações dos Anexos
            dados.Anexos?.ForEach(anexo =>
            {
                // One rule is added per attachment. A null attachment fails this rule, and its
                // lambda never touches the null entry's fields.
                pipeline.Adicionar(
                    _ => anexo != null && !string.IsNullOrWhiteSpace(anexo.NomeArquivo),
                    _ => "Não é permitido informar anexos sem o nome do arquivo."
                );
            });

            // Base64 rules are added in a second pass, so every file-name rule comes before every
            // format rule in the pipeline.
            dados.Anexos?.ForEach(anexo =>
            {
                pipeline.Adicionar(
                    _ => anexo != null && Validadores.IsBase64String(anexo.Anexo),
                    _ => $"Anexo [{anexo.NomeArquivo}] não está em um formato válido (Base64)."
                );
            });

            // Validação dos telefones copia
            dados.ListaTelefoneCopia?.ForEach(celular =>
            {
                // The invalid-phone message is passed as an already built string, not a lambda, so
                // it is formatted when the rule is added.
                pipeline.Adicionar(
                    _ => Validadores.ValidarTelefoneWhatsappParaEnvio(celular),
                    $"Telefone [{celular}] inválido."
                );
            });

            // Runs the basic pipeline. The seller and API checks below only run when it succeeds,
            // so they never see malformed input.
            ResultadoValidacao<EnviarMensagemWhatsappInput> resultado = pipeline.Executar();
            if (!resultado.DadosValidos)
            {
                return resultado;
            }

            // Only VENDEDOR requests need the session connected at validation time and the session
            // number matched to the seller's registered WhatsApp numbers.
            if (tipo?.ToUpper() == "VENDEDOR")
            {
                // This may try to reopen a disconnected session and wait up to about nine seconds
                // for it to connect (see GarantirSessaoProntaParaEnvio).
                ResultadoOperacao<bool> sessaoVendedorPronta = GarantirSessaoProntaParaEnvio(sessao);
                if (sessaoVendedorPronta.Status != StatusOperacao.SUCESSO)
                {
                    return new ResultadoValidacao<EnviarMensagemWhatsappInput>
                    {
                        DadosValidos = false,
                        Mensagem = sessaoVendedorPronta.Erro?.Mensagem
                    };
                }

                // Validação do número de WhatsApp do vendedor com a sessão
                var validacaoNumero = validarNumeroVendedor(codigo, tipo, usuario?.OidUsuario ?? 1, sessao, dbContext);
                if (!validacaoNumero.Valido)
                {
                    return new ResultadoValidacao<EnviarMensagemWhatsappInput>
                    {
                        DadosValidos = false,
                        Mensagem = validacaoNumero.Mensagem
                    };
                }
            }

            // A fresh pipeline is built for the checks that call the external API. If there are no
            // copy numbers, or no configured session to query with, it has no rules and passes.
            pipeline = new PipelineValidacoes<EnviarMensagemWhatsappInput>(dados);

            // Telefones de cópia (Requer validação externa dos telefones informados)
            if (dados.ListaTelefoneCopia != null && dados.ListaTelefoneCopia.Count > 0)
            {
                // The user's session must be CONFIGURADO, or the default one must be, to query the
                // API. When the type is SESSAOPADRAO, statusSessaoPadrao is null, so only the
                // user's status counts.
                if ((statusSessaoPadrao != null && statusSessaoPadrao?.StatusSessao == "CONFIGURADO") || statusSessaoUsuario.StatusSessao == "CONFIGURADO")
                {
                    // Verifica na API se os telefones informados possuem Whatsapp
                    var resultadoVerificacaoTelefones = new Dictionary<string, StatusNumeroInfo>();
                    // Each copy number is formatted for sending before the lookup. The result is
                    // stored under the number as the caller typed it, so the error message shows
                    // the original text.
                    foreach (string telefone in dados.ListaTelefoneCopia)
                    {
                        // The user's own session is preferred. The default session is used only
                        // when the user's session is not CONFIGURADO.
                        string telefoneFormatado = Validadores.FormatarTelefoneWhatsappParaEnvio(telefone);
                        ResultadoOperacao<StatusNumeroInfo> consulta =
                            statusSessaoUsuario.StatusSessao == "CONFIGURADO" ?
                                new ConsultarNumeroTelefone().Execute(sessao, telefoneFormatado) :
                                statusSessaoPadrao?.StatusSessao == "CONFIGURADO" ?
                                    new ConsultarNumeroTelefone().Execute("SessaoPadrao", telefoneFormatado) :
                                    new ResultadoOperacao<StatusNumeroInfo> { Status = StatusOperacao.SUCESSO, Resultado = new StatusNumeroInfo { canReceiveMessage = true, isBusiness = true, numberExists = true } }
                        ;
                        // A failed lookup can leave a null Resultado here. In the filter below, a
                        // null entry counts as having none of the three flags set.
                        resultadoVerificacaoTelefones[telefone] = consulta?.Resultado;
                    }

                    // A number lands in the invalid list only when isBusiness, numberExists and
                    // canReceiveMessage are all not true. For example, a result with only
                    // numberExists = true is kept as valid.
                    List<string> listaTelefonesInvalidos = resultadoVerificacaoTelefones
                        .Where(x =>
                            x.Value?.isBusiness != true &&
                            x.Value?.numberExists != true &&
                            x.Value?.canReceiveMessage != true)
                        .Select(x => x.Key)
                        .ToList();

                    pipeline.Adicionar(
                        _ => listaTelefonesInvalidos.Count == 0,
                        $"Os seguintes telefones na lista de copia não possuem Whatsapp: [{string.Join(", ", listaTelefonesInvalidos)}]."
                    );
                }
            }

            return pipeline.Executar();
        }

        /// <summary>
        /// Valida se <see cref="EnviarMensagemWhatsappInput.IdentificadorTipoMensagem"/> é válido.
        /// Para o tipo ORCAMENTO, verifica se existe o pedido com o número informado.
        /// </summary>
        /// <param name="dados">Dados informados para o envio da mensagem emviar</param>
        /// <param name="dbContext">Contexto de banco de dados ativo</param>
        /// <returns></returns>
        public bool _ValidarIdentificadorTipoMensagem(EnviarMensagemWhatsappInput dados, EnterpriseDBContext dbContext)
        {
            // Only ORCAMENTO can pass. Any other TipoMensagem fails this check even if
            // Enum.IsDefined accepted its name earlier, and for ORCAMENTO the identifier must
            // match an existing order number.
            return dados.TipoMensagem == TipoMensagem.ORCAMENTO.ToString() && _ValidarOrcamento(dados.IdentificadorTipoMensagem, dbContext);
        }

        /// <summary>
        /// Retorna mensagem de error de acordo com o <paramref name="dados"/> informado.
        /// </summary>
        /// <param name="dados">Dados informados para o envio da mensagem emviar</param>
        /// <returns>Mensagem de error que ocorreu no envio dos dados</returns>
        public static string _ErroIdentificadorTipoMensagemInvalido(EnviarMensagemWhatsappInput dados)
        {
            // This text is built when the pipeline is set up, not when the rule fails, so it is
            // computed for every request, valid or not.
            string mensagem = "'IdentificadorMensagem' inválido";

            if (dados.TipoMensagem == TipoMensagem.ORCAMENTO.ToString())
            {
                mensagem += " - Orçamento não encontrado.";
            }

            return mensagem;
        }

        /// <summary>
        /// Verifica se existe um pedido com o número informado
        /// </summary>
        /// <param name="NumeroPedido">Número do Orçamento</param>
        /// <param name="dbContext">Contexto de banco de dados ativo</param>
        /// <returns>Caso o orçamento existir retorna True, caso não retorna False.</returns>
        public bool _ValidarOrcamento(int NumeroPedido, EnterpriseDBContext dbContext)
        {
            // SingleOrDefault throws if two orders share the same number. Executar's catch turns
            // that into an error result.
            return dbContext.Pedidos.AsNoTracking().Where(x => x.NumeroPedido == NumeroPedido).SingleOrDefault() != null;
        }

        /// <summary>
        /// Continua o fluxo da execução do envio da mensagem depois das validações realizadas
        /// </summary>
        /// <param name="dados">Dados informados para o envio da mensagem emviar</param>
        /// <param name="sessao">Chave da sessão do WhatsApp</param>
        /// <param name="codigo">Código do vendedor ou filial utilizado como identificador da sessão</param>
        /// <param name="tipo">Tipo da sessão a ser utilizada (Vendedor, Filial ou SessaoPadrao)</param>
        /// <param name="usuario">Usuario logado no sistema</param>
        /// <param name="dbContext">Contexto de banco de dados ativo</param>
        /// <param name="transactionContext">Contexto de transações para garantir o commit ou rollback do fluxo.</param>
        /// <returns></returns>
        public ResultadoOperacao<EnviarMensagemWhatsappOutput> _ContinuarAposValidacao(
            EnviarMensagemWhatsappInput dados,
            string sessao,
            string codigo,
            string tipo,
            UsuarioLogado usuario,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext
        )
        {
            // Formatar mensagem
            EnviarMensagemWhatsappInput dadosTratado = dados;
            // The HTML-to-WhatsApp conversion is written into the same input object, so every
            // later send, including the manager copy, uses the converted text.
            dadosTratado.Mensagem = HtmlFormatter.ConverterHtmlParaWhatsapp(dados.Mensagem);

            // By default the message goes out through the session resolved in Executar. Only
            // FILIAL changes this below.
            string sessaoEnvio = sessao;

            #region FILIAL
            // A branch without its own token sends through SessaoPadrao, the same fallback that
            // sessaoConfigurada accepted during validation.
            if (tipo?.ToUpper() == "FILIAL")
            {
                var parametroEnviarWhatsappFilial = new ObterParametroInput
                {
                    NomeInterno = "HABILITAR_WHATSAPP_POR_FILIAL",
                    OidItem = usuario.OidEmpresa ?? 1
                };

                // The parameter is looked up for the user's company, falling back to item 1 when
                // OidEmpresa is null.
                var _parametroEnviarWhatsappFilialResult = new ObterParametros().Executar(
                    parametroEnviarWhatsappFilial,
                    dbContext,
                    true
                );

                var _parametroEnviarWhatsappFilial = _parametroEnviarWhatsappFilialResult.Resultado?.Valor ?? string.Empty;

                // With the token, the session name is rebuilt as Filial_{codigo}, for example
                // Filial_12 for codigo "12". Without it, the shared default session is used.
                if (TokenStorageWhatsapp.TokenExists(sessao))
                {
                    sessaoEnvio = $"Filial_{codigo}";
                }
                else
                {
                    sessaoEnvio = "SessaoPadrao";
                }
            }
            #endregion

            // The sending session may differ from the validated one (FILIAL fallback), so it is
            // made ready again here. A failure stops the flow before anything is sent.
            ResultadoOperacao<bool> sessaoPronta = GarantirSessaoProntaParaEnvio(sessaoEnvio);
            if (sessaoPronta.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<EnviarMensagemWhatsappOutput>.Falha(sessaoPronta.Erro);
            }

            ResultadoOperacao<List<EnviarWhatsappOutput>> resultadoMensagem = new EnviarWhatsapp().Execute(sessaoEnvio, dadosTratado, new TelemetriaWhatsappContexto
            {
                origem = "ENVIO_DIRETO",
                documento = ObterDocumentoTelemetria(dadosTratado)
            });

            

            // One retry is allowed, and only when the error text contains "desconectada" in any
            // letter case. The session is made ready again and the text is sent once more with the
            // same telemetry context.
            if (resultadoMensagem.Status != StatusOperacao.SUCESSO)
            {
                var mensagemErro = resultadoMensagem.Erro;
                if (mensagemErro?.Mensagem?.IndexOf("desconectada", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ResultadoOperacao<bool> sessaoProntaReabertura = GarantirSessaoProntaParaEnvio(sessaoEnvio);
                    if (sessaoProntaReabertura.Status == StatusOperacao.SUCESSO)
                    {
                        resultadoMensagem = new EnviarWhatsapp().Execute(sessaoEnvio, dadosTratado, new TelemetriaWhatsappContexto
                        {
                            origem = "ENVIO_DIRETO",
                            documento = ObterDocumentoTelemetria(dadosTratado)
                        });
                    }
                }
            }

            if (resultadoMensagem.Status != StatusOperacao.SUCESSO)
            {
                // On a failed send, the output still carries whatever API responses were returned,
                // alongside the error.
                return new ResultadoOperacao<EnviarMensagemWhatsappOutput>()
                {
                    Status = StatusOperacao.ERRO,
                    Resultado = new EnviarMensagemWhatsappOutput()
                    {
                        respostasApi = resultadoMensagem.Resultado,
                        Sucesso = false,
                        Mensagem = resultadoMensagem.Erro?.Mensagem ?? "Erro ao enviar mensagem via MuWhatsapp API."
                    },
                    Erro = resultadoMensagem.Erro
                };
            }

            List<RespostaEnvioImagemOutput> resultadoAnexoLista = new List<RespostaEnvioImagemOutput>();
            // Attachments are sent only after the text succeeds, and only when at least one was
            // given. If this step fails, the result is an error with null Resultado even though
            // the text already went out.
            if (dados.Anexos != null && dados.Anexos.Count > 0)
            {
                ResultadoOperacao<List<RespostaEnvioImagemOutput>> resultadoAnexo = new EnviarArquivo().Execute(sessaoEnvio, dadosTratado, new TelemetriaWhatsappContexto
                {
                    origem = "ENVIO_DIRETO",
                    documento = ObterDocumentoTelemetria(dadosTratado)
                });

                if (resultadoAnexo.Status != StatusOperacao.SUCESSO)
                {
                    return new ResultadoOperacao<EnviarMensagemWhatsappOutput>
                    {
                        Status = StatusOperacao.ERRO,
                        Resultado = null,
                        Erro = resultadoAnexo.Erro
                    };
                }

                resultadoAnexoLista = resultadoAnexo.Resultado;
            }

            // Parâmetro - Enviar cópia ao gerente, caso tipo = VENDEDOR
            var parametroCopiaGerente = new ObterParametroInput
            {
                NomeInterno = "ENVIAR_COPIA_WHATSAPP_GERENTE_VENDEDOR",
                OidItem = usuario.OidEmpresa ?? 1
            };

            var _parametroCopiaGerenteResult = new ObterParametros().Executar(
                parametroCopiaGerente,
                dbContext,
                true
            );

            var _parametroCopiaGerente = _parametroCopiaGerenteResult.Resultado?.Valor ?? string.Empty;

            // A copy goes to the manager only for an ORCAMENTO with a positive identifier, sent as
            // VENDEDOR, with the parameter set to exactly "S".
            if (dadosTratado.TipoMensagem == TipoMensagem.ORCAMENTO.ToString() && _parametroCopiaGerente == "S" && dadosTratado.IdentificadorTipoMensagem > 0 && tipo?.ToUpper() == "VENDEDOR")
            {
                // The seller is taken from the quote's CodigoVendedor, not from the request's
                // codigo, so the manager found is the quote owner's manager.
                Pedido orcamento = dbContext.Pedidos.AsNoTracking().Where(x => x.NumeroPedido == dadosTratado.IdentificadorTipoMensagem).SingleOrDefault();
                Vendedor vendedor = dbContext.Vendedores.AsNoTracking().Where(x => x.Codigo == orcamento.CodigoVendedor).SingleOrDefault();
                // A blank or whitespace-only manager code means there is no manager, so the copy
                // step is skipped and the flow goes on to history.
                if (!string.IsNullOrWhiteSpace(vendedor?.CodigoGerente?.Trim()))
                {
                    Vendedor gerenteVendedor = dbContext.Vendedores.AsNoTracking()
                        .Where(x => x.Codigo == vendedor.CodigoGerente)
                        .Include(x => x.Pessoa)
                        .SingleOrDefault();

                    // If the manager row or its person is missing, the Oid is null. The WhatsApp
                    // query then finds no numbers and the code ends in the E000B branch.
                    var oidPessoaGerente = gerenteVendedor?.Pessoa?.Oid;

                    var celularesGerente = dbContext.Comunicacoes.AsNoTracking()
                        .Where(c => c.ItemOid == oidPessoaGerente && c.CategoriaOid == Oids.Oid.Comunicacao.WHATSAPP)
                        .Select(c => c.Valor)
                        .ToList();

                    // A seller who is their own manager gets no copy. This is only logged and not
                    // treated as an error.
                    if (vendedor.CodigoGerente == vendedor.Codigo)
                    {
                        Console.WriteLine("Gerente é o mesmo que o vendedor. Não será enviada a cópia da mensagem.");
                        log.Info($"Gerente é o mesmo que o vendedor. Não será enviada a cópia da mensagem. Vendedor: {vendedor.Codigo} - {vendedor.Nome}");
                    }
                    else if (!string.IsNullOrWhiteSpace(celularesGerente.FirstOrDefault()))
                    {
                        // Envia a mensagem para o Whatsapp do Gerente
                        string _telefonesCopia = dados.ListaTelefoneCopia != null ? string.Join(", ", dados.ListaTelefoneCopia) : string.Empty;
                        // The header names the seller, the main recipient and the copy numbers.
                        // The converted message text follows after a blank line.
                        string _MensagemGerente = $"*Orçamento enviado por {vendedor.Nome}[{vendedor.Codigo}] para o número [{dados.Telefone}] e cópias para [{_telefonesCopia}]:*\n\n" + dadosTratado.Mensagem;

                        // Only the first WhatsApp number stored for the manager is used. The
                        // original attachments and quote identifiers are carried over, so
                        // telemetry labels the copy with the same document.
                        var _dadosGerente = new EnviarMensagemWhatsappInput
                        {
                            Telefone = celularesGerente.FirstOrDefault(),
                            Mensagem = _MensagemGerente,
                            Anexos = dadosTratado.Anexos,
                            TipoMensagem = dadosTratado.TipoMensagem,
                            IdentificadorTipoMensagem = dadosTratado.IdentificadorTipoMensagem
                        };

                        // Envia a mensagem com o anexo
                        ResultadoOperacao<List<EnviarWhatsappOutput>> _resultadoMensagemGerente = new EnviarWhatsapp().Execute(sessaoEnvio, _dadosGerente, new TelemetriaWhatsappContexto
                        {
                            origem = "ENVIO_DIRETO_GERENTE",
                            documento = ObterDocumentoTelemetria(_dadosGerente)
                        });

                        // Envia os Anexos, caso haja
                        ResultadoOperacao<List<RespostaEnvioImagemOutput>> _resultadoAnexoGerente = new EnviarArquivo().Execute(sessaoEnvio, _dadosGerente, new TelemetriaWhatsappContexto
                        {
                            origem = "ENVIO_DIRETO_GERENTE",
                            documento = ObterDocumentoTelemetria(_dadosGerente)
                        });

                        // Only the text send decides this outcome. When the API gives no error
                        // object, E000C states that the main message was sent but the copy was
                        // not.
                        if (_resultadoMensagemGerente.Status != StatusOperacao.SUCESSO)
                            return new ResultadoOperacao<EnviarMensagemWhatsappOutput>
                            {
                                Status = StatusOperacao.ERRO,
                                Resultado = new EnviarMensagemWhatsappOutput
                                {
                                    Sucesso = false,
                                    respostasApi = resultadoMensagem.Resultado
                                },
                                Erro = _resultadoMensagemGerente.Erro ?? new ErroSistema
                                {
                                    CodigoErro = "E000C",
                                    Mensagem = "Mensagem Whatsapp Enviada Com Sucesso. Porém não foi possível enviar a cópia da mensagem para o gerente."
                                }
                            };
                    }
                    else
                    {
                        // When the manager has no usable WhatsApp number, an E000B error is
                        // returned even though the main message was sent. This return also skips
                        // the quote history step below.
                        return new ResultadoOperacao<EnviarMensagemWhatsappOutput>
                        {
                            Status = StatusOperacao.ERRO,
                            Resultado = new EnviarMensagemWhatsappOutput
                            {
                                Sucesso = false
                            },
                            Erro = new ErroSistema
                            {
                                CodigoErro = "E000B",
                                Mensagem = "Mensagem Whatsapp Enviada Com Sucesso. Mas não foi possível enviar a cópia para o gerente, pois o mesmo não possui número de WhatsApp cadastrado."
                            }
                        };
                    }
                }
            }

            // Inclui Histório do orçamento
            ResultadoOperacao<bool> resultadoHistorico = dados.TipoMensagem == TipoMensagem.ORCAMENTO.ToString()
                ? _IncluirHistoricoOrcamento(dados.IdentificadorTipoMensagem, usuario.OidUsuario ?? 7, dbContext)
                : ResultadoOperacao<bool>.Sucesso(true);
            // History is written only for ORCAMENTO. A failed write returns an error, and the
            // caller still commits the transaction because no exception was thrown.
            if (resultadoHistorico.Status != StatusOperacao.SUCESSO)
            {
                return new ResultadoOperacao<EnviarMensagemWhatsappOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Resultado = null,
                    Erro = resultadoHistorico.Erro
                };
            }

            // Success carries the API responses for both the text and the attachments. The
            // attachment list is empty when no attachments were sent.
            return new ResultadoOperacao<EnviarMensagemWhatsappOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new EnviarMensagemWhatsappOutput
                {
                    respostasApi = resultadoMensagem.Resultado,
                    respostasApiAnexos = resultadoAnexoLista,
                    Sucesso = true,
                    Mensagem = "Mensagem enviada com sucesso via MuWhatsapp API."
                }
            };
        }

        /// <summary>
        /// Writes a history entry for the order through GerarHistoricoPedido, on the caller's
        /// dbContext and therefore inside its transaction. The entry text includes the
        /// VERSAO_ENTERPRISE value read through Env.
        /// </summary>
        public ResultadoOperacao<bool> _IncluirHistoricoOrcamento(
            int numeroPedido,
            int oidUsuario,
            EnterpriseDBContext dbContext
        )
        {
            ResultadoOperacao<Enterprise.Models.HistoricoPedido> _historicoGerador = new GerarHistoricoPedido().Executar(
                new GerarHistoricoPedidoInput
                {
                    NumeroPedido = numeroPedido,
                    Historico = "Pedido enviado para serviço de mensageria via API - Envio Direto por Whatsapp - versão " + Env._("VERSAO_ENTERPRISE"),
                    OidUsuario = oidUsuario,
                    DbContext = dbContext
                }
            );

            // The status is passed through as it is. Resultado is true only on SUCESSO, and any
            // error keeps its code while its message gets a prefix about writing the order
            // history.
            return new ResultadoOperacao<bool>
            {
                Status = _historicoGerador.Status,
                Resultado = _historicoGerador.Status == StatusOperacao.SUCESSO,
                Erro = _historicoGerador.Erro == null ? null : new ErroSistema
                {
                    CodigoErro = _historicoGerador.Erro.CodigoErro,
                    Mensagem = "Erro ao gravar histórico pedido: " + _historicoGerador.Erro.Mensagem
                }
            };
        }

        /// <summary>
        /// Makes sure a session can send right now. A missing token fails at once with no network
        /// calls. A connected session passes. Otherwise the session is reopened and its connection
        /// is polled.
        /// </summary>
        private ResultadoOperacao<bool> GarantirSessaoProntaParaEnvio(string sessao)
        {
            if (!TokenStorageWhatsapp.TokenExists(sessao))
            {
                return ResultadoOperacao<bool>.ErroValidacao(
                    $"A sessão [{sessao}] não está configurada. Configure a sessão antes de enviar a mensagem."
                );
            }

            var statusResultado = new VerificarConexaoSessao().Executar(sessao);
            if (statusResultado.Status == StatusOperacao.SUCESSO && statusResultado.Resultado)
            {
                return ResultadoOperacao<bool>.Sucesso(true);
            }

            log.Info($"Sessão [{sessao}] está configurada, mas desconectada. Tentando reabri-la antes do envio.");

            // The second argument to IniciarSessao is false. A failed reopen returns E000C with
            // the API's message, without any polling.
            var abertura = new IniciarSessao().Executar(sessao, false);
            if (abertura.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<bool>.Falha(new ErroSistema
                {
                    CodigoErro = "E000C",
                    Mensagem = $"A sessão [{sessao}] está configurada, mas não foi possível reabri-la: {abertura.Erro?.Mensagem}"
                });
            }

            // Polls up to 10 times. The first check is immediate and each later one waits one
            // second, so the worst case is 9 seconds of sleep plus ten connection checks on the
            // calling thread.
            for (int tentativa = 0; tentativa < 10; tentativa++)
            {
                if (tentativa > 0)
                    System.Threading.Thread.Sleep(1000);

                statusResultado = new VerificarConexaoSessao().Executar(sessao);
                if (statusResultado.Status == StatusOperacao.SUCESSO && statusResultado.Resultado)
                {
                    return ResultadoOperacao<bool>.Sucesso(true);
                }
            }

            // Getting here means the reopen call succeeded but the session never reported itself
            // connected, which usually points to the QR code or the WhatsApp link.
            return ResultadoOperacao<bool>.Falha(new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = $"A sessão [{sessao}] está configurada, mas continua desconectada após a tentativa de reabertura. Verifique o QR Code e o vínculo do WhatsApp."
            });
        }

        private static string ObterDocumentoTelemetria(EnviarMensagemWhatsappInput dados)
        {
            // With no message type, or an identifier of zero or less, the telemetry context gets a
            // null document.
            if (dados == null || string.IsNullOrWhiteSpace(dados.TipoMensagem) || dados.IdentificadorTipoMensagem <= 0)
            {
                return null;
            }

            // For example, TipoMensagem "ORCAMENTO" with IdentificadorTipoMensagem 123 gives
            // "ORCAMENTO:123".
            return $"{dados.TipoMensagem}:{dados.IdentificadorTipoMensagem}";
        }
    }
}
