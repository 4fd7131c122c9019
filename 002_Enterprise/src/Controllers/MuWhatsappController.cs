/*
 * Lists salespeople (Vendedores) or branches (Filiais) one page at a time and fills in the
 * WhatsApp phone number for each row whose session is known to the MuWhatsapp service. Executar
 * runs the validations first, then either runs the query path or returns an E000A error that
 * carries the validation message. _ContinuarAposValidacao loads the user's session lists, filters
 * and pages the database query, maps each row to a session name, and asks the service for that
 * session's number. A separate static store keeps a summary of the most recent diagnostic reading,
 * shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class SessaoConfiguradaWhatsapp
    {
        public string sessao { get; set; }
        public string tipoSessao { get; set; }
        public string codigo { get; set; }
        public string nomeEntidade { get; set; }
        public string numero { get; set; }

    }

    /// <summary>
    /// Holds a single process-wide summary of the last diagnostic reading; Obter returns null until
    /// Atualizar has run once. Reads and writes go through the same lock, so a reader sees either
    /// the previous summary or the new one.
    /// </summary>
    public static class UltimaLeituraDiagnosticoWhatsappStore
    {
        private static readonly object Lock = new();
        private static UltimaLeituraDiagnosticoWhatsappOutput ultimaLeitura;

        public static UltimaLeituraDiagnosticoWhatsappOutput Obter()
        {
            lock (Lock)
            {
                return ultimaLeitura;
            }
        }

        /// <summary>
        /// The diagnostic itself must not be null, because coletadoEm is read from it directly. A
        /// missing muWhatsapp, session list or orphan block counts as 0 rather than failing.
        /// </summary>
        public static void Atualizar(DiagnosticoWhatsappOutput diagnostico)
        {
            lock (Lock)
            {
                // A session counts as active only when pssBytes has a value. For example, three
                // sessions where two have pssBytes give sessoesAtivas = 2.
                ultimaLeitura = new UltimaLeituraDiagnosticoWhatsappOutput
                {
                    coletadoEm = diagnostico.coletadoEm,
                    sessoesAtivas = diagnostico.muWhatsapp?.sessoes?.Count(sessao => sessao.pssBytes.HasValue) ?? 0,
                    orfaos = diagnostico.muWhatsapp?.orfaos?.processCount ?? 0
                };
            }
        }
    }

    public class ObterListaNumeroWhatsapp
    {
        /// <summary>
        /// One output row. Numero stays "" unless the session has tokens, is active, and the number
        /// lookup succeeds.
        /// </summary>
        public record DadosNumeroWhatsapp
        {
            public string Nome { get; set; }
            public string Tipo { get; set; }
            public string Codigo { get; set; }
            public string Numero { get; set; }
        }

        public record ObterListaNumeroWhatsappOutput
        {
            public List<DadosNumeroWhatsapp> entities { get; set; }
        }

        /// <summary>
        /// Paging defaults to page 1 with 10 rows. When filtrarApenasComSessaoAtiva is true, only
        /// rows whose code appears in the configured session names are returned.
        /// </summary>
        public ResultadoOperacao<Enterprise.DB.Utils.PagedResult<DadosNumeroWhatsapp>> Executar(int oidUsuario,
             string tipo, string busca, Enterprise.DB.EnterpriseDBContext dbContext, int numeroPagina = 1, int tamanhoPagina = 10, bool filtrarApenasComSessaoAtiva = false)
        {
            try
            {
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();

                Enterprise.Validacoes.ResultadoValidacao<Object> resultadoValidacao = _ExecutarValidacoes(oidUsuario, tipo,
                    numeroPagina, tamanhoPagina, dbContext);

                // A failed validation does not reach the database. The validation message replaces
                // %mensagem in the E000A template.
                ResultadoOperacao<Enterprise.DB.Utils.PagedResult<DadosNumeroWhatsapp>> resultado = resultadoValidacao.DadosValidos
                                                                                                  ? _ContinuarAposValidacao(oidUsuario, tipo, busca, numeroPagina, tamanhoPagina, filtrarApenasComSessaoAtiva, dbContext)
                                                                                                  : new ResultadoOperacao<Enterprise.DB.Utils.PagedResult<DadosNumeroWhatsapp>>
                                                                                                  {
                                                                                                      Resultado = null,
                                                                                                      Status = StatusOperacao.ERRO,
                                                                                                      Erro = new ErroSistema
                                                                                                      {
                                                                                                          CodigoErro = "E000A",
                                                                                                          Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro().Executar("E000A",
                                                                                                                        new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                                                                                                      }
                                                                                                  };
                stopwatch.Stop();
                // The elapsed time is logged for successful and failed validation alike. An
                // exception skips this line.
                Console.WriteLine($"[ObterListaNumeroWhatsapp] tempo de execução: {stopwatch.ElapsedMilliseconds} ms");
                return resultado;
            }
            catch (Exception ex)
            {
                // Any exception thrown by validation, queries or service calls becomes an error
                // result instead of propagating to the caller.
                return Utils.ObterResultadoOperacaoParaExcecao<Enterprise.DB.Utils.PagedResult<DadosNumeroWhatsapp>>.Obter(ex);
            }
        }

        /// <summary>
        /// If the service is unavailable, this returns early with the service's own message, or a
        /// default one, before any other rule is checked.
        /// </summary>
        public Enterprise.Validacoes.ResultadoValidacao<Object> _ExecutarValidacoes(int OidUsuario, string tipo,
                                        int numeroPagina, int tamanhoPagina, Enterprise.DB.EnterpriseDBContext dbContext)
        {
            var muWhatsappEstaDisponivel = new ValidarDisponibilidadeMuWhatsapp().Executar();
            if (muWhatsappEstaDisponivel.Status != StatusOperacao.SUCESSO)
            {
                return new Enterprise.Validacoes.ResultadoValidacao<Object>
                {
                    DadosValidos = false,
                    Mensagem = muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível."
                };
            }

            var listaSessoesConfiguradas = new Enterprise.UseCases.MuWhatsapp.EndPoints.ListarSessoes().Executar("galraRoMuWhatsapp").Resultado;

            // tipo is compared after ToUpper, so "vendedor" and "Filial" are accepted. A null tipo
            // fails the last rule.
            var pipeline = new Enterprise.Validacoes.PipelineValidacoes<Object>(null)
               .Adicionar(_ => OidUsuario > 0, _ =>
                    "Não foi possível obter o OidUsuario através do Token.")
               .Adicionar(_ => numeroPagina > 0, _ =>
                    "O número da página deve ser maior que zero.")
               .Adicionar(_ => tamanhoPagina > 0, _ =>
                    "O tamanho da página deve ser maior que zero.")
               .Adicionar(_ => muWhatsappEstaDisponivel.Status == StatusOperacao.SUCESSO, _ =>
                    muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível.")
               .Adicionar(_ => (tipo?.ToUpper() == "VENDEDOR" || tipo?.ToUpper() == "FILIAL"), _ =>
                    "Tipo inválido. Os tipos aceitos são: VENDEDOR ou FILIAL");

               return pipeline.Executar();
        }

        /// <summary>
        /// Expects inputs that have already passed _ExecutarValidacoes. A tipo other than VENDEDOR
        /// or FILIAL would skip both branches and return an empty page with default counts.
        /// </summary>
        public ResultadoOperacao<Enterprise.DB.Utils.PagedResult<DadosNumeroWhatsapp>> _ContinuarAposValidacao(int oidUsuario,
             string tipo, string busca, int numeroPagina, int tamanhoPagina, bool filtrarApenasComSessaoAtiva, Enterprise.DB.EnterpriseDBContext dbContext)
        {
            var useCaseListarSessoesWhatsapp = new ListarSessoesWhatsapp().Executar(oidUsuario);

            /*  Realiza a busca por vendedor ou filial */
            var buscaNormalizada = busca?.Trim()
                                    .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                                    .Where(s => !string.IsNullOrWhiteSpace(s))
                                    .ToList() ?? new List<string>();

            // If the session listing fails or returns no result, both lists are empty. In that
            // case no numbers are looked up, and with the filter on, no rows match.
            var sessoesAtivas = useCaseListarSessoesWhatsapp.Status == StatusOperacao.SUCESSO && useCaseListarSessoesWhatsapp.Resultado != null
                                    ? useCaseListarSessoesWhatsapp.Resultado?.SessoesAtivas
                                    : new List<string>();
            var sessoesComTokens = useCaseListarSessoesWhatsapp.Status == StatusOperacao.SUCESSO && useCaseListarSessoesWhatsapp.Resultado != null
                               ? useCaseListarSessoesWhatsapp.Resultado?.SessoesComTokens
                               : new List<string>();

            // Union removes duplicates, so a session that has tokens and is also active appears
            // once. Names follow the pattern type prefix plus code, for example "Vendedor_00123".
            var sessoesConfiguradas = sessoesComTokens.Union(sessoesAtivas).ToList();

            List<Tuple<string, DadosNumeroWhatsapp>> listaNumeros = new List<Tuple<string, DadosNumeroWhatsapp>>();

            // Declared outside the branches because each branch projects to its own anonymous
            // type; the page counts are copied here so they can be used after the branch.
            Enterprise.DB.Utils.PagedResult<Object> pagedResult = new Enterprise.DB.Utils.PagedResult<Object>();

            if (tipo?.ToUpper() == "VENDEDOR")
            {
                // Strips the prefix to get bare codes. For example, "Vendedor_00123" becomes
                // "00123", and sessions with other prefixes are dropped.
                var listaCodigoVendedoresConfiguradas = sessoesConfiguradas
                                    .Where(s => s.StartsWith("Vendedor_"))
                                    .Select(s => s.Replace("Vendedor_", ""))
                                    .ToList();

                // Only five-character search words are tried as salesperson codes. For example, a
                // search of "Ana 00123" yields the words ["Ana", "00123"] and only "00123" is used
                // as a code.
                var termosBuscaCodigoVendedor = buscaNormalizada.Where(s => s.Length == 5).ToList();

                // monta campo de busca por nome substituindo os espaços por '%'
                string buscaPorNomeVendedor = (busca ?? string.Empty).Replace(" ", "%").Trim();
        
                // With a blank search, every salesperson not marked Inativo is returned. With a
                // search, a row matches on its trimmed code or on a name LIKE "%Ana%00123%", and
                // in that case inactive rows are not excluded. Ordering by code keeps pages
                // consistent between requests.
                var entidadeTemp = dbContext.Vendedores
                                     .Select(v => new { v.Codigo, v.Nome, v.Inativo })
                                     .Where(v => (v.Inativo != true && (string.IsNullOrWhiteSpace(busca))) || (termosBuscaCodigoVendedor.Any() && termosBuscaCodigoVendedor.Any(termo => v.Codigo.Trim() == termo)) || (!string.IsNullOrWhiteSpace(busca) && EF.Functions.Like(v.Nome, $"%{buscaPorNomeVendedor}%")))
                                     .Where(f => filtrarApenasComSessaoAtiva == false || listaCodigoVendedoresConfiguradas.Contains(f.Codigo))
                                     .OrderBy(v => v.Codigo);

                // Runs the count and the page query on the filtered, ordered query.
                var resultadoPaginado = Enterprise.DB.Utils.Paging.GetPaged(entidadeTemp, numeroPagina, tamanhoPagina);

                pagedResult = new Enterprise.DB.Utils.PagedResult<Object>
                {
                    ActualPage = resultadoPaginado.ActualPage,
                    PageSize = resultadoPaginado.PageSize,
                    RowsCount = resultadoPaginado.RowsCount,
                    PageCount = resultadoPaginado.PageCount,
                    Entities = resultadoPaginado.Entities.Cast<Object>().ToList()
                };

                // Pairs each row on the page with the session name from ObterSessaoWhatsapp, which
                // means one call per row.
                foreach (var entidade in resultadoPaginado.Entities)
                {
                    listaNumeros.Add(new Tuple<string, DadosNumeroWhatsapp>(new ObterSessaoWhatsapp().Executar(entidade.Codigo, "VENDEDOR"), new DadosNumeroWhatsapp
                    {
                        Nome = entidade.Nome,
                        Tipo = tipo,
                        Codigo = entidade.Codigo,
                        Numero = ""
                    }));
                }
            }
            else if (tipo?.ToUpper() == "FILIAL")
            {

                // Same prefix stripping as for salespeople. For example, "Filial_07" becomes "07".
                var listaCodigoFiliaisConfiguradas = sessoesConfiguradas
                                                  .Where(s => s.StartsWith("Filial_"))
                                                  .Select(s => s.Replace("Filial_", ""))
                                                  .ToList();

                Console.WriteLine($"Filiais com sessão ativa: {string.Join(", ", listaCodigoFiliaisConfiguradas)}");

                // Only two-character search words are tried as branch codes.
                var termosBuscaCodigoFilial = buscaNormalizada.Where(s => s.Length == 2).ToList();

                // monta campo de busca por nome substituindo os espaços por '%'
                string buscaPorNomeFilial = (busca ?? string.Empty).Replace(" ", "%").Trim();

                // Branches have no inactive filter here, so a blank search returns every branch.
                // Otherwise a row matches on its trimmed code or on a LIKE match of its name.
                var entidadeTemp = dbContext.Filiais
                                     .Select(f => new { f.CodigoFilial, f.Nome })
                                     .Where(v => ((string.IsNullOrWhiteSpace(busca))) || (termosBuscaCodigoFilial.Any() && termosBuscaCodigoFilial.Any(termo => v.CodigoFilial.Trim() == termo)) || (!string.IsNullOrWhiteSpace(busca) && EF.Functions.Like(v.Nome, $"%{buscaPorNomeFilial}%")))
                                     .Where(f => filtrarApenasComSessaoAtiva == false || listaCodigoFiliaisConfiguradas.Contains(f.CodigoFilial))
                                     .OrderBy(v => v.CodigoFilial);

                var resultadoPaginado = Enterprise.DB.Utils.Paging.GetPaged(entidadeTemp, numeroPagina, tamanhoPagina);

                pagedResult = new Enterprise.DB.Utils.PagedResult<Object>
                {
                    ActualPage = resultadoPaginado.ActualPage,
                    PageSize = resultadoPaginado.PageSize,
                    RowsCount = resultadoPaginado.RowsCount,
                    PageCount = resultadoPaginado.PageCount,
                    Entities = resultadoPaginado.Entities.Cast<Object>().ToList()
                };

                foreach (var entidade in resultadoPaginado.Entities)
                {
                    // The session name comes from the untrimmed CodigoFilial of each row on the
                    // page.
                    listaNumeros.Add(new Tuple<string, DadosNumeroWhatsapp>(new ObterSessaoWhatsapp().Executar(entidade.CodigoFilial, "FILIAL"), new DadosNumeroWhatsapp
                    {
                        Nome = entidade.Nome,
                        Tipo = tipo,
                        Codigo = entidade.CodigoFilial,
                        Numero = ""
                    }));
                }
            }

            var entidades = new List<DadosNumeroWhatsapp>();

            // Rows keep the database order. A row's number is requested only when its session is
            // in both lists, which means one service call for each such row.
            listaNumeros.ForEach(sessao =>
            {
                if (sessoesComTokens.Contains(sessao.Item1) && sessoesAtivas.Contains(sessao.Item1))
                {
                    var numeroSessao = new Enterprise.UseCases.MuWhatsapp.EndPoints.ObterNumeroTelefoneDaSessao().Executar(sessao.Item1);
                    Console.WriteLine($"Sessão: {sessao.Item1} - Resultado: {numeroSessao.Status} - Número: {numeroSessao.Resultado}");
                    Console.WriteLine($"Numero: {sessao.Item2.Numero}");
                    if (numeroSessao.Status == StatusOperacao.SUCESSO && numeroSessao.Resultado != null)
                    {
                        // The record inside the tuple is the same object that is added to
                        // entidades below, so setting Numero here changes the returned row.
                        sessao.Item2.Numero = numeroSessao.Resultado;
                    }
                }
                entidades.Add(sessao.Item2);
            });

             // Page and row counts come from the database query. Rows without a number are still
             // counted and returned.
             var resultado = new Enterprise.DB.Utils.PagedResult<DadosNumeroWhatsapp>
             {
                 Entities = entidades,
                 ActualPage = pagedResult.ActualPage,
                 PageSize = pagedResult.PageSize,
                 RowsCount = pagedResult.RowsCount,
                 PageCount = pagedResult.PageCount
             };

            // Reaching this point always reports success, even when the session listing or number
            // lookups failed; those rows simply keep Numero as "".
            return new ResultadoOperacao<Enterprise.DB.Utils.PagedResult<DadosNumeroWhatsapp>>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = resultado,
                Erro = null
            };
        }
    }
}
