/*
 * Validates an inter-company configuration request that links a receivables database (Rec, treated
 * as wholesale) and a payables database (Pag, treated as retail). Executar calls
 * _ExecutarValidacoes and wraps its outcome in a ResultadoOperacao with error code E000A. The
 * validations run in stages, and each stage returns as soon as it fails. The first stage checks
 * the input and the user. The second checks the current connection. The third opens both target
 * databases through _ConfigurarDbContext and checks them. The fourth checks parameters, users,
 * cash boxes and documents inside those databases. The last checks the branch lists.
 */
using Enterprise.Validacoes;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using GalraRo.Core;
using Enterprise.DB;
using System.Text.RegularExpressions;
using Enterprise.Models;
using Enterprise.Web;
using Enterprise.UseCases.Parametro;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Empresa;

namespace Enterprise.UseCases.InterCompany
{
    using CaixaBancaria = Enterprise.Models.CaixaBancaria;
    /// <summary>
    /// Holds no state of its own except the two delegate fields at the end, so each instance reuses
    /// the same delegates for every call.
    /// </summary>
    public class ValidarConfiguracaoInterCompany
    {
        /// <summary>
        /// Returns Resultado true with SUCCESS when every stage passes. Otherwise it returns false
        /// with ERRO, and the first failing stage's message is placed into the E000A text through
        /// the %mensagem placeholder.
        /// </summary>
        public ResultadoOperacao<bool> Executar(ConfiguracaoInterCompanyInput filtros, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultado = new ResultadoOperacao<bool>()
                {
                    Resultado = true,
                    Status = StatusOperacao.SUCESSO,
                    Erro = null,
                };
                ResultadoValidacao<bool> resultadoValidacoes = _ExecutarValidacoes(filtros, usuario, dbContext);
                if (!resultadoValidacoes.DadosValidos)
                {
                    resultado.Resultado = false;
                    resultado.Status = StatusOperacao.ERRO;
                    // The error text comes from the E000A template, with the validation message
                    // substituted for the %mensagem key.
                    resultado.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                        {
                            { "%mensagem", resultadoValidacoes.Mensagem}
                        })
                    };
                    return resultado;
                }
                return resultado;
            }
            catch (Exception ex)
            {
                // Any exception that escapes the validations, such as a failed parameter read, is
                // converted into an error result here instead of propagating.
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex, ex.Message)!;
            }
        }
        /// <summary>
        /// Atacado selects the four Rec connection fields; any other segment selects the Pag
        /// fields. For example, SegmentoAtuacao.Varejo uses HostBDContaPag, UsuarioBDContaPag,
        /// SenhaBDContaPag and NomeBDContaPag.
        /// </summary>
        public EnterpriseDBContext _ConfigurarDbContext(SegmentoAtuacao tipo, ConfiguracaoInterCompanyInput filtros)
        {
            //cria conexão com bancro de dados específico
            string? host = tipo == SegmentoAtuacao.Atacado ? filtros.HostBDContaRec : filtros.HostBDContaPag;
            string? user = tipo == SegmentoAtuacao.Atacado ? filtros.UsuarioBDContaRec : filtros.UsuarioBDContaPag;
            string? pass = tipo == SegmentoAtuacao.Atacado ? filtros.SenhaBDContaRec : filtros.SenhaBDContaPag;
            string? nome = tipo == SegmentoAtuacao.Atacado ? filtros.NomeBDContaRec : filtros.NomeBDContaPag;
            // Port "1433" is fixed here, so only host, database, user and password vary between
            // the two targets.
            var dbContext = new ObterDBContext().ObterBancoEspecifico(nome, host, user, pass, "1433", null);

            return dbContext;
        }
        /// <summary>
        /// Runs four pipelines that grow more expensive, from plain input checks to connections and
        /// queries on two extra databases, followed by a branch-list check. An early return after
        /// each stage means later stages can assume that the earlier stages' conditions hold.
        /// </summary>
        public ResultadoValidacao<bool> _ExecutarValidacoes(ConfiguracaoInterCompanyInput filtros, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            //valida operacao
            var operacaoExiste = filtros?.Operacao != null && Enum.IsDefined(typeof(Operacao), filtros?.Operacao);


            // Accepts one or more digit groups separated by single commas. "12,34" matches, while
            // "12,,34", ",12" and "" do not.
            Regex regex = new Regex(@"^\d+(,\d+)*$");
            // Spaces are removed before the regex check, so "12, 34" is accepted and stored back
            // on filtros as "12,34".
            filtros.ListaOidEmitenteContaRec = filtros.ListaOidEmitenteContaRec?.Replace(" ", "");
            filtros.ListaOidEmitenteContaPag = filtros.ListaOidEmitenteContaPag?.Replace(" ", "");

            // When ValidacaoParaGravar is true, null dates and null branch lists are accepted.
            // When it is false, they must be present. The first comparison rejects equal host+name
            // pairs: "SRV"+"A" against "SRV"+"B" gives "SRVA" versus "SRVB", so it passes. The
            // next check requires both hosts to be equal ignoring case. The user must exist, have
            // an OidUsuario above 0 that is not 7, and be above 100000.
            var resultadoValidacao = new PipelineValidacoes<bool>(true)

                //validações obrigatórias para gravar tabela ConfiguracaoInterCompany.
                .Adicionar(_ => filtros != null, "Filtros não informados.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(filtros?.HostBDContaRec), "Host do banco de dados da conta a receber não informado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(filtros?.NomeBDContaRec), "Nome do banco de dados da conta a receber não informado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(filtros?.UsuarioBDContaRec), "Usuário do banco de dados da conta a receber não informado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(filtros?.SenhaBDContaRec), "Senha do banco de dados da conta a receber não informado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(filtros?.HostBDContaPag), "Host do banco de dados da conta a pagar não informado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(filtros?.NomeBDContaPag), "Nome do banco de dados da conta a pagar não informado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(filtros?.UsuarioBDContaPag), "Usuário do banco de dados da conta a pagar não informado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(filtros?.SenhaBDContaPag), "Senha do banco de dados da conta a pagar não informado.")
                .Adicionar(_ => filtros?.HostBDContaRec?.ToUpper() + filtros?.NomeBDContaRec?.ToUpper() != filtros?.HostBDContaPag?.ToUpper() + filtros?.NomeBDContaPag?.ToUpper(), "Banco de Dados são os mesmos para \"Pag\" e \"Rec\".")
                .Adicionar(_ => filtros?.HostBDContaRec?.ToUpper() == filtros?.HostBDContaPag?.ToUpper(), "Servidor precisa ser o mesmo para os 2 bancos de dados")
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.EmissaoInicialContaRec == null) || filtros?.EmissaoInicialContaRec > DateTime.MinValue, "Data de emissão inicial da conta a receber não informada.")
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.VencimentoInicialContaRec == null) || filtros?.VencimentoInicialContaRec > DateTime.MinValue, "Data de vencimento final da conta a receber não informada.")
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.EmissaoInicialContaPag == null) || filtros?.EmissaoInicialContaPag > DateTime.MinValue, "Data de emissão inicial da conta a pagar não informada.")
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.VencimentoInicialContaPag == null) || filtros?.VencimentoInicialContaPag > DateTime.MinValue, "Data de vencimento inicial da conta a pagar não informada.")
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.ListaOidEmitenteContaRec! == null) || (filtros.ListaOidEmitenteContaRec != null && regex.IsMatch(filtros.ListaOidEmitenteContaRec)), "ListaOidEmitenteContaRec inválida, permitido somente números(oid) separados por vírgula.")
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.ListaOidEmitenteContaPag! == null) || (filtros.ListaOidEmitenteContaPag != null && regex.IsMatch(filtros.ListaOidEmitenteContaPag)), "ListaOidEmitenteContaPag inválida, permitido somente números(oid) separados por vírgula.")
                .Adicionar(_ => usuario != null, "Sessão do usuário é inválida ou não foi logado.")
                .Adicionar(_ => usuario!.OidUsuario != null && usuario!.OidUsuario > 0 && usuario!.OidUsuario != 7, "Usuário não logado.")
                .Adicionar(_ => usuario!.OidUsuario > 100000, "Usuário RENRETRA não pode ser usado.")
                .Executar();

            // This stops before any database access when the input is incomplete.
            if (!resultadoValidacao.DadosValidos)
                return resultadoValidacao;

            //Verificar se tem configurado registro na própria tabela InterCompany
            var configInterCompany = dbContext.ConfiguracoesInterCompany.AsNoTracking().FirstOrDefault();

            // The operation is checked against the single existing configuration row. INCLUSAO
            // needs no row, while ATUALIZACAO and EXCLUSAO need one. The message is only produced
            // here and is enforced later, in the third pipeline.
            string mensagem = filtros?.Operacao switch
            {
                Operacao.INCLUSAO when configInterCompany != null => "Não é permitido incluir mais de uma configuração InterCompany.",
                Operacao.ATUALIZACAO when configInterCompany == null => "Não existe registro para ser alterado na configuração InterCompany.",
                Operacao.EXCLUSAO when configInterCompany == null => "Não existe registro para ser excluido na configuração InterCompany.",
                _ => string.Empty
            };

            // Reads the wholesale flag from the current connection's parameters. Only the value
            // "S" counts as wholesale.
            var bancoAtacado = new ObterParametros().Executar(new ObterParametroInput()
            {
                NomeInterno = Parametros.SistemaVendas.Geral.ATACADO_VAREJO_PROCESSAMENTO_BANCO_ATACADO,
                OidItem = 1
            }, dbContext, true).Resultado.Valor == "S";

            // These stay empty if reading the connection details throws. The server and database
            // comparisons below treat an empty value as a pass.
            string bancoIntercompanyConectado = "";
            string servidorIntercompanyConectado = "";

            try
            {
                // DataSource is compared with HostBDContaRec, and Database with NomeBDContaRec.
                // The intercompany database must therefore be the receivables database itself.
                servidorIntercompanyConectado = dbContext.Database.GetDbConnection().DataSource;
                bancoIntercompanyConectado = dbContext.Database.GetDbConnection().Database;
            }
            catch (Exception)
            {
            }

            //os bancos informados precisam estar no mesmo servidor do banco intercompany antes de abrir conexão
            resultadoValidacao = new PipelineValidacoes<bool>(true)
                .Adicionar(_ => bancoAtacado, "Não está conectado no banco intercompany correto [ATACADO].")
                .Adicionar(_ => (string.IsNullOrWhiteSpace(servidorIntercompanyConectado)) || ((!string.IsNullOrWhiteSpace(servidorIntercompanyConectado)) && servidorIntercompanyConectado.ToUpper() == filtros?.HostBDContaRec?.ToUpper()), $"Servidor intercompany [{servidorIntercompanyConectado}] não pode ser diferente do Host do banco de dados da conta a receber [{filtros?.HostBDContaRec}].")
                .Executar();

            // This runs before the two extra contexts are created, so no new connection is
            // attempted against a server other than the current one.
            if (!resultadoValidacao.DadosValidos)
                return resultadoValidacao;

            // The first context receives the Rec credentials and the second the Pag credentials.
            // All later lookups depend on this pairing.
            EnterpriseDBContext dbContextAtacadoRec;
            EnterpriseDBContext dbContextVarejoPag;

            // A failure while building a context becomes a validation message naming which side
            // failed, instead of reaching the outer catch in Executar.
            try
            {
                dbContextAtacadoRec = _ConfigurarDbContext(SegmentoAtuacao.Atacado, filtros!);
            }
            catch (Exception ex)
            {
                return new ResultadoValidacao<bool>()
                {
                    DadosValidos = false,
                    Mensagem = $"Erro ao conectar no banco de dados da conta a receber: {ex.Message}"
                };
            }

            try
            {
                dbContextVarejoPag = _ConfigurarDbContext(SegmentoAtuacao.Varejo, filtros!);
            }
            catch (Exception ex)
            {
                return new ResultadoValidacao<bool>()
                {
                    DadosValidos = false,
                    Mensagem = $"Erro ao conectar no banco de dados da conta a pagar: {ex.Message}"
                };
            }

            // CanConnect runs here, so a context that was built but cannot reach its database
            // fails with host, database and user in the message. The row count enforces at most
            // one configuration row, and the last check enforces the operation message computed
            // earlier.
            resultadoValidacao = new PipelineValidacoes<bool>(true)

                //validações relacionadas aos bancos de dados
                .Adicionar(_ => bancoAtacado, "Não está conectado no banco intercompany correto [ATACADO].")
                .Adicionar(_ => dbContextAtacadoRec.Database.CanConnect(), $"Não foi possível conectar no banco atacado (Rec) - Host: {filtros!.HostBDContaRec}, Banco: {filtros.NomeBDContaRec}, Usuário: {filtros.UsuarioBDContaRec}")
                .Adicionar(_ => dbContextVarejoPag.Database.CanConnect(), $"Não foi possível conectar no banco varejo (Pag) - Host: {filtros!.HostBDContaPag}, Banco: {filtros.NomeBDContaPag}, Usuário: {filtros.UsuarioBDContaPag}")
                .Adicionar(_ => dbContext.ConfiguracoesInterCompany.AsNoTracking().Count() <= 1, "Tabela Configuração Intercompany possui mais de  registro, só é permitido 1 registro nessa tabela.")
                .Adicionar(_ => (string.IsNullOrWhiteSpace(servidorIntercompanyConectado)) || ((!string.IsNullOrWhiteSpace(servidorIntercompanyConectado)) && servidorIntercompanyConectado.ToUpper() == filtros?.HostBDContaRec?.ToUpper()), $"Servidor intercompany [{servidorIntercompanyConectado}] não pode ser diferente do Host do banco de dados da conta a receber [{filtros?.HostBDContaRec}].")
                .Adicionar(_ => (string.IsNullOrWhiteSpace(bancoIntercompanyConectado)) || ((!string.IsNullOrWhiteSpace(bancoIntercompanyConectado)) && bancoIntercompanyConectado.ToUpper() == filtros?.NomeBDContaRec?.ToUpper()), $"Banco intercompany [{bancoIntercompanyConectado}] não pode ser diferente do banco de dados da conta a receber [{filtros?.NomeBDContaRec}].")
                .Adicionar(_ => string.IsNullOrWhiteSpace(mensagem), mensagem)
                .Executar();


            if (!resultadoValidacao.DadosValidos)
                return resultadoValidacao;

            // The message is reset so that the operation message is not carried into the next
            // pipeline.
            mensagem = string.Empty;
            //valida se o banco de dados é específico de varejo/atacado
            var bancoAtacadoCorreto = new ObterParametros().Executar(new ObterParametroInput()
            {
                NomeInterno = Parametros.SistemaVendas.Geral.ATACADO_VAREJO_PROCESSAMENTO_BANCO_ATACADO,
                OidItem = 1
            }, dbContextAtacadoRec, true).Resultado.Valor == "S";
            // Uses the same parameter as the wholesale check but inverts it: the Pag database is
            // accepted as retail when its value is anything other than "S", including an empty
            // value.
            var bancoVarejoCorreto = new ObterParametros().Executar(new ObterParametroInput()
            {
                NomeInterno = Parametros.SistemaVendas.Geral.ATACADO_VAREJO_PROCESSAMENTO_BANCO_ATACADO,
                OidItem = 1
            }, dbContextVarejoPag, true).Resultado.Valor != "S";

            // Both cash boxes and both users are fetched before the pipeline, so its checks only
            // compare values already in memory. A null result from any lookup makes the matching
            // check fail.
            CaixaBancaria caixaBancariaPag = _ObterCaixaBancaria(filtros!.LocalPortadorContaPagOid.ToInt32(), dbContextVarejoPag);
            CaixaBancaria caixaBancariaRec = _ObterCaixaBancaria(filtros!.LocalPortadorContaRecOid.ToInt32(), dbContextAtacadoRec);
            // The user is looked up by the logged-in user's name in each target database, so the
            // same login must exist in both.
            UsuarioLogado usuarioAtacado = _ObterUsuarioVarejo(usuario.Nome, dbContextAtacadoRec);
            UsuarioLogado usuarioVarejo = _ObterUsuarioVarejo(usuario.Nome, dbContextVarejoPag);

            // A cash box is valid when its Oid equals the requested oid. Authorization is skipped
            // for oids up to 7; above that, the cash box's ItemOid must be among the user's
            // authorized branches. A document is valid when the lookup returns the same oid,
            // because a miss returns 0: if 120 is registered, it returns 120 and passes; if not, 0
            // versus 120 fails. The operation is only required when ValidacaoParaGravar is true.
            resultadoValidacao = new PipelineValidacoes<bool>(true)
                //validações relacionadas aos bancos de dados
                .Adicionar(_ => bancoAtacado, "Não está conectado no banco intercompany correto [ATACADO].")
                .Adicionar(_ => bancoAtacadoCorreto, "[" + filtros?.NomeBDContaRec + "] não está configurado como banco ATACADO.")
                .Adicionar(_ => bancoVarejoCorreto, "[" + filtros?.NomeBDContaPag + "] não está configurado como banco VAREJO.")
                .Adicionar(_ => (usuarioAtacado != null && usuarioAtacado.OidUsuario.ToInt32() > 0 && usuarioAtacado.OidUsuario.ToInt32() != 7), "Usuário [" + usuario?.Nome + "] não encontrado no banco ATACADO.")
                .Adicionar(_ => (usuarioVarejo != null && usuarioVarejo.OidUsuario.ToInt32() > 0 && usuarioVarejo.OidUsuario.ToInt32() != 7), "Usuário [" + usuario?.Nome + "] não encontrado no banco VAREJO.")
                //Valida se o caixa bancario informado existe no db
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.LocalPortadorContaPagOid == null) || (caixaBancariaPag?.Oid == filtros!.LocalPortadorContaPagOid.ToInt32()), "Local de portador da conta a pagar inválido.")
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.LocalPortadorContaRecOid == null) || (caixaBancariaRec?.Oid == filtros!.LocalPortadorContaRecOid.ToInt32()), "Local de portador da conta a receber inválido.")
                //Valida se o caixa bancário é autorizado no usuário apontado
                .Adicionar(_ => filtros!.LocalPortadorContaRecOid.ToInt32() <= 7 || usuarioAtacado.FiliaisAutorizadas.Select(x => x.Oid).Contains(caixaBancariaRec.ItemOid), $"Conta/Caixa REC [{caixaBancariaRec?.Nome?.TrimEnd()}] não autorizado para o usuário [{usuarioAtacado?.Nome}]")
                .Adicionar(_ => filtros!.LocalPortadorContaPagOid.ToInt32() <= 7 || usuarioVarejo.FiliaisAutorizadas.Select(x => x.Oid).Contains(caixaBancariaPag.ItemOid), $"Conta/Caixa PAG [{caixaBancariaPag?.Nome?.TrimEnd()}] não autorizado para o usuário [{usuarioVarejo?.Nome}]")
                //Validar documento baixa conta a pagar e receber
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.DocumentoContaPagOid == null) || _VerificarOidTipoDocumentoBaixa(filtros!.DocumentoContaPagOid.ToInt32(), dbContextVarejoPag) == filtros!.DocumentoContaPagOid.ToInt32(), "Documento Conta Pag inválido.")
                .Adicionar(_ => (filtros!.ValidacaoParaGravar && filtros!.DocumentoContaRecOid == null) || _VerificarOidTipoDocumentoBaixa(filtros!.DocumentoContaRecOid.ToInt32(), dbContextAtacadoRec) == filtros!.DocumentoContaRecOid.ToInt32(), "Documento Conta Rec inválido.")
                .Adicionar(_ => !filtros!.ValidacaoParaGravar || (filtros!.ValidacaoParaGravar && operacaoExiste), "Operação não definida.")
                .Adicionar(_ => _ExisteParametroATACADO_VAREJO_CLIENTE_PADRAOConfigurado(dbContextAtacadoRec), "Parâmetro [Atacado x Varejo - Cliente para geração pedido no atacado] não configurado no banco ATACADO..")
                .Adicionar(_ => string.IsNullOrWhiteSpace(mensagem), mensagem)
                .Executar();

            // Branch lists are only checked once both databases and users have been confirmed.
            if (!resultadoValidacao.DadosValidos)
                return resultadoValidacao;

            mensagem = string.Empty;
            // REC branches are checked in the wholesale database and PAG branches in the retail
            // database. Each call returns an empty string when its list has no problem.
            mensagem = _VerificarListaFiliais(filtros!.ListaOidEmitenteContaRec!, dbContextAtacadoRec, "REC");
            string mensagemAux = _VerificarListaFiliais(filtros!.ListaOidEmitenteContaPag!, dbContextVarejoPag, "PAG");

            // A newline is added only when both messages are non-empty, so a single message never
            // gets a stray separator.
            if (!string.IsNullOrWhiteSpace(mensagemAux) && !string.IsNullOrWhiteSpace(mensagem))
                mensagem += "\n";

            mensagem += mensagemAux;

            // The combined branch message becomes the final result, valid only when both lists
            // passed.
            resultadoValidacao = new PipelineValidacoes<bool>(true)
                .Adicionar(_ => string.IsNullOrWhiteSpace(mensagem), mensagem)
                .Executar();

            return resultadoValidacao;
        }
        /// <summary>
        /// Returns the oid when a non-deleted child of category 2331 with that oid exists.
        /// Otherwise SingleOrDefault yields 0. Oids of 7 or less never match, so they always return
        /// 0.
        /// </summary>
        protected int _VerificarOidTipoDocumentoBaixa(int oidTipoDocumento, EnterpriseDBContext dbContext)
        {
            var resultado = dbContext.Descendencias.AsNoTracking()
                                             .Where(x => x.OidCategoriaSuperior == 2331
                                                         && x.Oid != 2331
                                                         && x.CategoriaInferior.Excluido == false
                                                         && x.OidCategoriaInferior == oidTipoDocumento
                                                         && x.OidCategoriaInferior > 7)
                                             .Take(1)
                                             .Select(x => x.OidCategoriaInferior)
                                             .SingleOrDefault();
            // Callers compare this return value with the requested oid to decide validity.
            return resultado;
        }
        /// <summary>
        /// A null list returns an empty message, so no check is made. An empty string returns a
        /// "not informed" message. Any other list is checked against the branches stored in the
        /// given database.
        /// </summary>
        protected string _VerificarListaFiliais(string? listaOidEmitente, EnterpriseDBContext dbContext, string tipo)
        {
            string mensagem = string.Empty;
            // An empty list is reported, while a null one is not, which matches the pipelines that
            // accept null lists when saving.
            if (listaOidEmitente != null && listaOidEmitente == string.Empty)
                mensagem = "Lista de filiais [" + tipo + "] não informada.";
            else if (listaOidEmitente != null)
            {
                // Each comma-separated item is converted with ToInt32. Duplicates are kept, so
                // "3,3" reports 3 twice if it is missing.
                List<int> listaOid = (from c in listaOidEmitente.Split(',') select c.ToInt32()).ToList();
                //obter a lista de filiais no banco que o oid pertença a lista informada
                var listaFiliaisBanco = (from f in dbContext.Filiais.AsNoTracking()
                                         where listaOid.Contains(f.Oid)
                                         select f.Oid).ToList();

                // Missing branches are the requested oids not returned by the database. For
                // example, "3,9,15" against a database with branches 3 and 15 yields "[9]".
                var listaFiliaisNaoExisteBanco = (from f in listaOid
                                                  where !listaFiliaisBanco.Contains(f)
                                                  select f).ToList();
                // Only missing branches produce a message; branches that exist are not reported.
                if (listaFiliaisNaoExisteBanco.Count > 0)
                    mensagem = $"Filial(s) [{string.Join(",", listaFiliaisNaoExisteBanco)}] não encontrada(s) no banco de dados [{tipo}].";
            }

            return mensagem;
        }
        /// <summary>
        /// Builds a UsuarioLogado from another database, using the user's oid, the company's
        /// default branch, the company and the authorized branches. Any failure along the way
        /// returns null.
        /// </summary>
        protected UsuarioLogado? _ObterUsuarioVarejo(string nomeUsuario, EnterpriseDBContext dbContext)
        {
            // A blank name returns null without a query, which makes both user checks fail.
            if (string.IsNullOrWhiteSpace(nomeUsuario))
                return null;

            try
            {
                // Matching is by exact name, excluding oids of 0 or less and oid 7.
                var resultado = dbContext.Usuarios
                                .AsNoTracking()
                                .Where(u => u.Oid > 0
                                                     && u.Oid != 7
                                                     && u.Nome == nomeUsuario)
                                .FirstOrDefault();
                // When no user matched, resultado is null and this line throws. The catch below
                // then turns that into a null return.
                var empresaUsuario = new ObterEmpresaUsuarioLogado().Executar(resultado!.Oid, dbContext).Resultado!;

                // OidEmpresa falls back to 7 when no company data was returned. FiliaisAutorizadas
                // feeds the cash-box authorization checks.
                var usuario = new UsuarioLogado()
                {
                    OidUsuario = resultado.Oid,
                    Nome = resultado.Nome,
                    OidFilial = empresaUsuario.OidFilialPadraoUsuario,
                    OidEmpresa = empresaUsuario?.OidEmpresa ?? 7,
                    FiliaisAutorizadas = new Filial.ListarFiliaisAutorizadasPorUsuario().Executar(resultado.Oid, dbContext, 0).Resultado!.Filiais
                };
                return usuario;
            }
            catch (Exception ex)
            {
                // The exception is captured but not rethrown, so execution falls through to the
                // null return.
                var voOqueFiicouFaltando = ex.Message;
            }

            // This is reached only through the catch above.
            return null;
        }
        /// <summary>
        /// Looks up a cash box by oid in the given context, through the delegate that Memoize
        /// produces. Oids of 7 or less return null. A null oid also yields null, because no row can
        /// match it.
        /// </summary>
        protected Func<int?, EnterpriseDBContext, CaixaBancaria?> _ObterCaixaBancaria = new Memoize<int?, EnterpriseDBContext, CaixaBancaria?>((oid, dbContext) =>
        {
            //caixa/bancaria não precisa ser informado, na carga parcial vem em branco; está vindo oid < 7 também
            if (oid! <= 7)
                return null;

            // Only non-deleted rows with the exact oid are considered.
            var queryCaixaBancaria = dbContext.CaixaBancaria
                .Where(cx => cx.Oid == oid
                             && cx.Excluido == false);

            // Type 1 boxes are accepted directly. Type 2 boxes are accepted only when no other box
            // with an oid above 7 has this box as its EscopoOid. Other types yield null.
            var caixaBancaria = queryCaixaBancaria
                .Where(cx => (cx.Tipo > 0) &&
                             (((int)cx.Tipo == 1) ||
                             ((int)cx.Tipo == 2 && dbContext.CaixaBancaria.Count(xx => xx.EscopoOid == cx.Oid && xx.Oid > 7) == 0)))
                .Take(1)
                .AsNoTracking()
                .FirstOrDefault();

            return caixaBancaria;
        })._();
        /// <summary>
        /// Checks with raw SQL whether the given database has a non-empty value for definition
        /// 40676 on any row with oid above 7. The check runs through the delegate that Memoize
        /// produces.
        /// </summary>
        protected Func<EnterpriseDBContext, bool> _ExisteParametroATACADO_VAREJO_CLIENTE_PADRAOConfigurado = new Memoize<EnterpriseDBContext, bool>(_dbContext =>
        {
            //obter o valor do parâmetro ATACADO_VAREJO_CLIENTE_PADRAO está configurado com algum valor
            var resultado = ExecutarSQL.Dict(@"SELECT Count(1) as existe from aditivo (nolock) a where a.oid > 7 and a.RDEFINICAO = 40676 and svalor is not null and svalor<> ''", _dbContext!);
            // Returns true only when a row came back and its "existe" count is above zero. A null
            // or empty result counts as not configured.
            return resultado != null && resultado.Count > 0 && resultado[0]["existe"].ToInt32() > 0;
        })._();
    }
}
