/*
 * Builds the data and header text for report R002E, which lists sales orders together with who
 * released each of their blocks. `_InicializaFiltros` wraps each raw value from
 * `FiltrosRelatorioR002E` in a filter object. `_InicializaParametros`, `ObterConsultaPrincipal`
 * and `_Carregar` all read those filter properties, so `_InicializaFiltros` must run before any of
 * them. `_Carregar` runs the SQL from `ObterConsultaPrincipal`, maps each row to
 * `ObjetoFinalPedidosComLiberacao`, and resolves release codes to names with one lookup in
 * `SenhaLiberacoes`. It then drops orders in memory by the release filters and stores the rest in
 * `Dados`.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Models;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using System.Data;
using System.Text;

namespace Enterprise.Datasets.Vendas.PedidosComLiberacao
{
    [Relatorio("R002E")]
    public class PedidosComLiberacaoDataSet : Dataset<PedidosComLiberacaoDataSet>
    {
        public PedidosComLiberacaoDataSet(
            EnterpriseDBContext dbContext,
            FiltrosRelatorioR002E filtros,
            ParametrosImutaveis parametrosImutaveis
        ) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "21";
        }

        /// <summary>
        /// Each filter property stays null until `_InicializaFiltros` assigns it, so reading one
        /// earlier throws `NullReferenceException` on `.Valor` or `FiltroPreenchido`.
        /// </summary>
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public FiltroIgual<string> LiberadoPor { get; set; }
        public FiltroIgual<string> NaoLiberado { get; set; }
        public FiltroIgual<string> TipoLiberacao { get; set; }
        public FiltroIn<int[]> ListaClientes { get; set; }
        public FiltroIn<string[]> ListaVendedores { get; set; }
        public FiltroIgual<string> SituacaoPedido { get; set; }

        /// <summary>
        /// Each `[Parametro]` string is header text for the report; most hold "Sim" or "Não", and
        /// the rest hold a readable description or list set in `_InicializaParametros`.
        /// </summary>
        [Parametro]
        public string ParamPeriodo { get; set; }

        [Parametro]
        public string ParamSelecionouLiberadoPor { get; set; }
        
        [Parametro]
        public string ParamSelecionouTipoLiberacao { get; set; }

        [Parametro]
        public string ParamSelecionouSituacaoPedido { get; set; }
        
        [Parametro]
        public string ParamSelecionouClientes { get; set; }
        
        [Parametro]
        public string ParamListaClientes { get; set; }
        
        [Parametro]
        public string ParamSelecionouVendedores { get; set; }
        
        [Parametro]
        public string ParamListaVendedores { get; set; }
        
        [Parametro]
        public string ParamImprimirDescricaoLonga { get; set; }
        
        [Parametro]
        public string ParamSelecionouNaoLiberado { get; set; }

        /// <summary>
        /// No check is made here: every filter combination is accepted with a null error.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            return true;
        }

        protected override void _InicializaFiltros()
        {
            // The cast expects `Filtros` to be a `FiltrosRelatorioR002E`; any other type makes it
            // throw `InvalidCastException`.
            var filtros = (FiltrosRelatorioR002E)Filtros;

            DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.DataInicial);
            DataFinal = new FiltroMenorOuIgual<DateTime?>(filtros.DataFinal);
            LiberadoPor = new FiltroIgual<string>(filtros.LiberadoPor);
            NaoLiberado = new FiltroIgual<string>(filtros.NaoLiberado);
            TipoLiberacao = new FiltroIgual<string>(filtros.TipoLiberacao);
            ListaClientes = new FiltroIn<int[]>(filtros.ListaClientes, dbContext);
            ListaVendedores = new FiltroIn<string[]>(filtros.ListaVendedores, dbContext);
            SituacaoPedido = new FiltroIgual<string>(filtros.SituacaoPedido);
        }

        protected override void _InicializaParametros()
        {
            // The keys "01" to "10" are the same `TipoLiberacao` codes that `ObterCampoLiberacao`
            // maps to order fields and that the SQL join checks for "09" and "10".
            Dictionary<string, string> opcoesTipoLiberacao = new()
            {
                {"01", "Quantidade Menor que a Disponível" },
                {"02", "Desconto Maior que o Permitido para Vendedor" },
                {"03", "Valor Acima do Limite"},
                {"04", "Clientes Bloqueados" },
                {"05", "Alteração de Limite de Crédito de Cliente" },
                {"06", "Maior Atraso Cliente" },
                {"07", "Alterações na Forma de Pagamento" },
                {"08", "Tipo de Documento" },
                {"09", "Bloqueio de Desdobramento" },
                {"10", "Bloqueio de Financeiro" }
            };

            // Any bound that is not set shows as __/__/____. For example, with only `DataFinal`
            // set, the text is "__/__/____ até " followed by that date in dd/MM/yyyy.
            if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
            {
                ParamPeriodo = $"{DataInicial.Valor!.Value:dd/MM/yyyy} até {DataFinal.Valor!.Value:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicial))
            {
                ParamPeriodo = $"{DataInicial.Valor!.Value:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinal))
            {
                ParamPeriodo = $"__/__/____ até {DataFinal.Valor!.Value:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodo = "__/__/____ até __/__/____";
            }

            // A code missing from the dictionary is shown as the raw code itself, and an unfilled
            // filter shows "Não".
            ParamSelecionouTipoLiberacao = TipoLiberacao.FiltroPreenchido() ? opcoesTipoLiberacao.GetValueOrDefault(TipoLiberacao.Valor!, TipoLiberacao.Valor!) : "Não";
            // Only the exact value "S" gives "Sim"; any other filled value, such as "s" or "N",
            // gives "Não".
            ParamSelecionouNaoLiberado = NaoLiberado.FiltroPreenchido() && NaoLiberado.Valor! == "S" ? "Sim" : "Não";

            // If no `SenhaLiberacoes` row has this code, `Nome` is null, so the parameter becomes
            // null rather than "Não".
            var senhaOperador = LiberadoPor.FiltroPreenchido() ? dbContext.SenhaLiberacoes.FirstOrDefault(p=>p.CodigoSenha == LiberadoPor.Valor)?.Nome : null;
            ParamSelecionouLiberadoPor = LiberadoPor.FiltroPreenchido() ? senhaOperador : "Não";

            ParamSelecionouSituacaoPedido = SituacaoPedido.FiltroPreenchido() ? "Sim" : "Não";
            // A filter that is filled but holds an empty array still counts as "Não".
            ParamSelecionouClientes = ListaClientes.FiltroPreenchido() && ListaClientes.Valor!.Any() ? "Sim" : "Não";
            ParamSelecionouVendedores = ListaVendedores.FiltroPreenchido() && ListaVendedores.Valor!.Any() ? "Sim" : "Não";

            // The name lists are queried only when the matching flag is not "Não"; otherwise the
            // list text is "Não" as well.
            ParamListaClientes = ParamSelecionouClientes == "Não" ? "Não" : MontarListaFiltro.NomesClientes(dbContext, ListaClientes);
            ParamListaVendedores = ParamSelecionouVendedores == "Não" ? "Não" : MontarListaFiltro.NomesVendedores(dbContext, ListaVendedores);
        }

        /// <summary>
        /// Works in three passes. It maps the query rows, gathers every release code for one name
        /// lookup, then walks the orders, skipping those the release filters reject and setting the
        /// user name and release type on the ones it keeps. It returns success for any result,
        /// including an empty list.
        /// </summary>
        public override ResultadoOperacao<PedidosComLiberacaoDataSet> _Carregar()
        {
            string consultaSql = ObterConsultaPrincipal();
            
            // `UsuarioLiberacao` and `TipoLiberacaoDescricao` start empty and are filled in the
            // loop below. `CODSEN` is read under its column name because the SELECT gives it no
            // alias.
            var listaIntermediaria = ExecutarSQL.DictAsObject(consultaSql, dbContext).Select(row => new ObjetoFinalPedidosComLiberacao
            {
                NumeroPedido = GetIntValue(row, "NumeroPedido"),
                DataPedido = GetDateTimeValue(row, "DataPedido"),
                ValorPedido = GetDecimalValue(row, "ValorPedido"),
                SituacaoPedido = MapearSituacaoPedido(GetStringValue(row, "SituacaoPedido")),
                CodigoCliente = GetIntValue(row, "CodigoCliente"),
                NomeCliente = GetStringValue(row, "NomeCliente"),
                CodigoVendedor = GetStringValue(row, "CodigoVendedor"),
                NomeVendedor = GetStringValue(row, "NomeVendedor"),
                FormaDePagamento = GetStringValue(row, "FormaDePagamento"),
                NumeroNota = GetStringValue(row, "NumeroNota"),
                SerieNota = GetStringValue(row, "SerieNota"),
                DataEmissaoNota = GetDateTimeValue(row, "DataEmissaoNota"),
                UsuarioLiberacao = "",
                LibQuant = GetStringValue(row, "LibQuant"),
                LibDesc = GetStringValue(row, "LibDesc"),
                LibLimi = GetStringValue(row, "LibLimi"),
                LibBloq = GetStringValue(row, "LibBloq"),
                LibCred = GetStringValue(row, "LibCred"),
                LibAtra = GetStringValue(row, "LibAtra"),
                LibForm = GetStringValue(row, "LibForm"),
                LibTpDoc = GetStringValue(row, "LibTpDoc"),
                TipoLiberacaoControle = GetIntValue(row, "TipoLiberacaoControle"),
                TipoLiberacaoDescricao = "",
                CodigoSenha = GetStringValue(row, "CODSEN"),
            }).ToList();

            // Empty codes and a bare "*" are left out of the lookup. Longer codes that start with
            // "*" still reach the query, but `TraduzirCodigoSenha` turns them into "Não liberado"
            // before the dictionary is used.
            var codigosSenha = listaIntermediaria
                .SelectMany(r => new[] {
                    r.LibQuant, r.LibDesc, r.LibLimi, r.LibBloq,
                    r.LibCred, r.LibAtra, r.LibForm, r.LibTpDoc,
                    r.CodigoSenha
                })
                .Where(c => !string.IsNullOrEmpty(c) && c != "*")
                .Distinct()
                .ToList();

            // `CodigoSenha` must be unique among the matched rows; a repeated code makes
            // `ToDictionary` throw `ArgumentException`.
            var senhas = dbContext.SenhaLiberacoes.Where(s => codigosSenha.Contains(s.CodigoSenha))
                .ToDictionary(s => s.CodigoSenha, s => s.Nome);

            var listaFinal = new List<ObjetoFinalPedidosComLiberacao>();
            foreach (var pedido in listaIntermediaria)
            {
                // True only when every release field and `CodigoSenha` are empty and
                // `TipoLiberacaoControle` is at most 7. An order with no `ControleLiberacao` match
                // reads 0 there, so it is dropped when all its fields are empty. A row carrying
                // 36420 is kept even with every field empty.
                bool libNaoConta = string.IsNullOrEmpty(pedido.LibDesc) && string.IsNullOrEmpty(pedido.LibLimi) &&
                           string.IsNullOrEmpty(pedido.LibBloq) && string.IsNullOrEmpty(pedido.LibCred) &&
                           string.IsNullOrEmpty(pedido.LibAtra) && string.IsNullOrEmpty(pedido.LibForm) &&
                           string.IsNullOrEmpty(pedido.LibTpDoc) && string.IsNullOrEmpty(pedido.LibQuant) &&
                           pedido.TipoLiberacaoControle <= 7 && string.IsNullOrEmpty(pedido.CodigoSenha);

                if (!libNaoConta)
                {
                    // With `NaoLiberado` set to "S", an order is kept only if at least one of the
                    // eight `Lib` fields starts with "*"; `CodigoSenha` is not checked in this
                    // branch.
                    if (NaoLiberado.Valor == "S")
                    {
                        var todosValoresVazios =
                            (pedido.LibDesc?.StartsWith("*") ?? false) ||
                            (pedido.LibLimi?.StartsWith("*") ?? false) ||
                            (pedido.LibBloq?.StartsWith("*") ?? false) ||
                            (pedido.LibCred?.StartsWith("*") ?? false) ||
                            (pedido.LibAtra?.StartsWith("*") ?? false) ||
                            (pedido.LibForm?.StartsWith("*") ?? false) ||
                            (pedido.LibTpDoc?.StartsWith("*") ?? false) ||
                            (pedido.LibQuant?.StartsWith("*") ?? false);

                        if (!todosValoresVazios)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // The `LiberadoPor` match is done here only when no release type is
                        // chosen, and a match in any of the nine code fields keeps the order. When
                        // a type is chosen, the check at the type filter below compares just that
                        // type's field.
                        if (string.IsNullOrEmpty(TipoLiberacao.Valor) && FiltroDefinido(LiberadoPor))
                        {
                            var pedidoPossuiSenha = pedido.LibDesc == LiberadoPor.Valor ||
                                       pedido.LibLimi == LiberadoPor.Valor ||
                                       pedido.LibBloq == LiberadoPor.Valor ||
                                       pedido.LibCred == LiberadoPor.Valor ||
                                       pedido.LibAtra == LiberadoPor.Valor ||
                                       pedido.LibForm == LiberadoPor.Valor ||
                                       pedido.LibTpDoc == LiberadoPor.Valor||
                                       pedido.LibQuant == LiberadoPor.Valor||
                                       pedido.CodigoSenha == LiberadoPor.Valor;
                            if (!pedidoPossuiSenha)
                            {
                                continue; // Pula este pedido
                            }
                        }
                    }

                    // The field for the chosen type must be non-empty, so a "*"-prefixed value
                    // also passes. For "09" and "10" the field is `CodigoSenha`, which the SQL
                    // join has already limited to the matching `RTIPOLIBERACAO`.
                    if (FiltroDefinido(TipoLiberacao))
                    {
                        string codigoNoPedido = ObterCampoLiberacao(pedido, TipoLiberacao.Valor!);

                        if (string.IsNullOrEmpty(codigoNoPedido))
                        {
                            continue; // Pula este pedido
                        }

                        // When `NaoLiberado` is "S", this comparison is skipped, so unreleased
                        // orders are not narrowed by `LiberadoPor`.
                        if (FiltroDefinido(LiberadoPor) && NaoLiberado.Valor != "S")
                        {
                            if (codigoNoPedido != LiberadoPor.Valor)
                            {
                                continue; // Pula este pedido
                            }
                        }
                    }

                    

                    // The array order decides which release is reported, because only the first
                    // entry with a translated name is used. For example, if `LibQuant` is empty
                    // and `LibDesc` is "*", the order gets "Desconto maior que o permitido para
                    // vendedor" with user "Não liberado".
                    var todasLiberacoes = new[]
                    {
                        ("Quantidade menor que a disponível",      pedido.LibQuant),
                        ("Desconto maior que o permitido para vendedor",    pedido.LibDesc),
                        ("Valor acima do limite",    pedido.LibLimi),
                        ("Clientes bloqueados",    pedido.LibBloq),
                        ("Alteração de limite de crédito de Cliente",    pedido.LibCred),
                        ("Maior atraso cliente",    pedido.LibAtra),
                        ("Alterações na forma de pagamento",    pedido.LibForm),
                        ("Tipo de documento",    pedido.LibTpDoc),
                        ("CodigoSenha",    pedido.CodigoSenha)
                    };

                    // Empty codes translate to "", so `FirstOrDefault` takes the first filled
                    // field. Because `Select` is lazy, translation stops at that entry.
                    var liberacaoEncontrada = todasLiberacoes
                        .Select(c => new
                        {
                            DescricaoTipoLiberacao = c.Item1,
                            CodSen = c.Item2,
                            NomeSenha = TraduzirCodigoSenha(c.Item2, senhas)
                        })
                        .FirstOrDefault(r => !string.IsNullOrEmpty(r.NomeSenha));

                    if (liberacaoEncontrada != null)
                    {
                        // Names are trimmed because the stored `Nome` values may carry padding.
                        pedido.UsuarioLiberacao = liberacaoEncontrada.NomeSenha.Trim();

                        // Se for bloqueio de Financeiro ou de Desdobramento
                        if (liberacaoEncontrada.DescricaoTipoLiberacao == "CodigoSenha")
                        {
                            // Only `CodigoSenha` comes from `ControleLiberacao`, so its label
                            // depends on the joined `RTIPOLIBERACAO` value rather than on a fixed
                            // text.
                            if (pedido.TipoLiberacaoControle == 36420)
                            {
                                pedido.TipoLiberacaoDescricao = "Bloqueio de Desdobramento";
                            }
                            else if (pedido.TipoLiberacaoControle == 36566)
                            {
                                pedido.TipoLiberacaoDescricao = "Bloqueio de Acréscimo Financeiro";
                            }
                            else
                            {
                                pedido.TipoLiberacaoDescricao = "Código de senha desconhecido";
                            }
                        }
                        else
                        {
                            pedido.TipoLiberacaoDescricao = liberacaoEncontrada.DescricaoTipoLiberacao;
                        }
                    }

                    // An order that passes the filters but has no filled release field is still
                    // listed, with an empty user and an empty release type.
                    listaFinal.Add(pedido);
                }
            }

           

            // The list keeps the row order set by the query's `ORDER BY`.
            Dados = listaFinal;

            return ResultadoOperacao<PedidosComLiberacaoDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Builds the SQL text with every filter value written as a literal. Single quotes in text
        /// values are doubled so that each value stays inside its quoted literal.
        /// </summary>
        public string ObterConsultaPrincipal()
        {
            var sql = new StringBuilder();

            // `DISTINCT` is needed because the inner join to `Itemclicad` yields one row per item
            // even though no item column is selected. The left join to notes can also repeat rows.
            sql.AppendLine("SELECT DISTINCT ");
            sql.AppendLine("    p.NumPed AS NumeroPedido,");
            sql.AppendLine("    p.DtPedido AS DataPedido,");
            sql.AppendLine("    p.sitven AS SituacaoPedido,");
            sql.AppendLine("    p.valped AS ValorPedido,");
            sql.AppendLine("    c.OID AS CodigoCliente,");
            sql.AppendLine("    c.Nome AS NomeCliente,");
            sql.AppendLine("    v.CodVend AS CodigoVendedor,");
            sql.AppendLine("    v.Nome AS NomeVendedor,");
            sql.AppendLine("    fp.Nome AS FormaDePagamento,");
            sql.AppendLine("    nf.NumNota AS NumeroNota,");
            sql.AppendLine("    nf.Serie AS SerieNota,");
            sql.AppendLine("    nf.DtEmis AS DataEmissaoNota,");
            sql.AppendLine("    0 AS DescMax,");
            // Item-level `LibQuant` values are reduced to their `MAX` per order, so each order row
            // carries a single value.
            sql.AppendLine("    (SELECT MAX(i2.LibQuant) FROM Itemclicad i2 WHERE i2.numped = p.numped) AS LibQuant,");
            sql.AppendLine("    p.LibDesc AS LibDesc,");
            sql.AppendLine("    p.LibLimi AS LibLimi,");
            sql.AppendLine("    p.LibBloq AS LibBloq,");
            sql.AppendLine("    p.LibCred AS LibCred,");
            sql.AppendLine("    p.LibAtra AS LibAtra,");
            sql.AppendLine("    p.LibForm AS LibForm,");
            sql.AppendLine("    p.LibTpDoc AS LibTpDoc,");
            sql.AppendLine("    L1.RTIPOLIBERACAO AS TipoLiberacaoControle,");
            sql.AppendLine("    L1.CODSEN");

            sql.AppendLine("FROM PediClicad p");
            sql.AppendLine("JOIN FormadePagar_V fp ON fp.OID = p.rFormadePagar");
            sql.AppendLine("JOIN Itemclicad i ON i.numped = p.numped");
            sql.AppendLine("JOIN Vendedocad v ON v.CodVend = p.CodVend");
            sql.AppendLine("LEFT JOIN NFSaidacad nf ON nf.NumPed = p.NumPed");
            sql.AppendLine("LEFT JOIN Clientecad c ON c.OID = p.CodClie");

            // Dependendo do filtro não vem a tabela do desdobramento
            var joinSql = new StringBuilder("L1.RNUMPED = p.NumPed AND L1.RITEM = 7");
            // Type "09" limits the join to 36420 and "10" limits it to 36566; any other type, or
            // no type, accepts both.
            if (TipoLiberacao.FiltroPreenchido())
            {
                if (TipoLiberacao.Valor == "09")
                {
                    joinSql.Append(" AND L1.RTIPOLIBERACAO = 36420");
                }
                else if (TipoLiberacao.Valor == "10")
                {
                    joinSql.Append(" AND L1.RTIPOLIBERACAO = 36566");
                }
                else
                {
                    joinSql.Append(" AND (L1.RTIPOLIBERACAO = 36420 OR L1.RTIPOLIBERACAO = 36566)");
                }
            }
            else
            {
                joinSql.Append(" AND (L1.RTIPOLIBERACAO = 36420 OR L1.RTIPOLIBERACAO = 36566)");
            }

            // The conditions sit in the `ON` clause of a `LEFT JOIN`, so orders without a matching
            // control row are still returned, with a null `CODSEN` and `RTIPOLIBERACAO`.
            sql.AppendLine($"LEFT JOIN ControleLiberacao L1 ON {joinSql}");

            // `WHERE 1=1` lets each optional filter below append its own "AND ..." line without
            // tracking whether it is the first.
            sql.AppendLine("WHERE 1=1");

            if (FiltroDefinido(DataInicial))
            {
                // The start bound is midnight and the end bound is 23:59:59, so both chosen days
                // are fully included.
                string dataInicio = DataInicial.Valor!.Value.ToString("yyyy-MM-dd") + " 00:00:00";
                sql.AppendLine($"AND p.DtPedido >= '{dataInicio}'");
            }

            if (FiltroDefinido(DataFinal))
            {
                string dataFim = DataFinal.Valor!.Value.ToString("yyyy-MM-dd") + " 23:59:59";
                sql.AppendLine($"AND p.DtPedido <= '{dataFim}'");
            }

            if (ListaClientes.FiltroPreenchido() && (ListaClientes.Valor?.Any() ?? false))
            {
                // The integer ids are joined without quotes; for example, [3, 15] gives "IN
                // (3,15)".
                string idsComVirgula = string.Join(",", ListaClientes.Valor!);
                sql.AppendLine($"AND p.CodClie IN ({idsComVirgula})");
            }

            if (ListaVendedores.FiltroPreenchido() && (ListaVendedores.Valor?.Any() ?? false))
            {
                // Each code is quoted with its inner quotes doubled; for example, ["07", "A'B"]
                // gives "IN ('07','A''B')".
                string codigosComVirgula = string.Join(",", ListaVendedores.Valor!.Select(v => "'" + v?.Replace("'", "''") + "'"));
                sql.AppendLine($"AND p.CodVend IN ({codigosComVirgula})");
            }

            if (SituacaoPedido.FiltroPreenchido())
            {
                sql.AppendLine($"AND p.SitVen = '{SituacaoPedido.Valor?.Replace("'", "''")}'");
            }

            // For types "09" and "10", `LiberadoPor` is also applied in SQL against `L1.CODSEN`.
            // The in-memory check in `_Carregar` then compares the same code against
            // `CodigoSenha`.
            if ((TipoLiberacao.Valor == "09" || TipoLiberacao.Valor == "10") && FiltroDefinido(LiberadoPor) && NaoLiberado.Valor != "S")
            {
                sql.AppendLine($"AND L1.CODSEN = '{LiberadoPor.Valor?.Replace("'", "''")}'");
            }

            sql.AppendLine("ORDER BY v.Nome, p.DtPedido, p.sitven");

            return sql.ToString();
        }

        /// <summary>
        /// A missing key or a null value gives 0. A value that `Convert` cannot turn into an int
        /// throws.
        /// </summary>
        private int GetIntValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
            {
                return 0;
            }

            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// Values are trimmed, so a blank-padded column becomes "" and counts as empty in the
        /// `IsNullOrEmpty` checks in `_Carregar`.
        /// </summary>
        private string GetStringValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
            {
                return "";
            }

            return row[key].ToString()!.Trim();
        }

        private decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
            {
                return 0;
            }

            return Convert.ToDecimal(row[key]);
        }

        private DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
            {
                return null;
            }

            return Convert.ToDateTime(row[key]);
        }

        /// <summary>
        /// Unknown codes, and "" from a missing column, are returned unchanged.
        /// </summary>
        private string MapearSituacaoPedido(string codigo)
        {
            return codigo switch
            {
                "A" => "Apenas em Orçamento",
                "0" => "Aguardando Liberação",
                "1" => "Aguardando Faturamento",
                "2" => "Faturado",
                "3" => "Cancelado",
                "4" => "Não Aprovado",
                "5" => "Pendente",
                "X" => "Aguardando Faturamento/Conferido",
                _ => codigo
            };
        }

        /// <summary>
        /// "09" and "10" both read `CodigoSenha`, and an unknown type returns "", which makes
        /// `_Carregar` skip the order.
        /// </summary>
        private string ObterCampoLiberacao(ObjetoFinalPedidosComLiberacao pedido, string tipoLiberacao)
        {
            return tipoLiberacao switch
            {
                "01" => pedido.LibQuant,
                "02" => pedido.LibDesc,
                "03" => pedido.LibLimi,
                "04" => pedido.LibBloq,
                "05" => pedido.LibCred,
                "06" => pedido.LibAtra,
                "07" => pedido.LibForm,
                "08" => pedido.LibTpDoc,
                "09" => pedido.CodigoSenha, // vem do JOIN com ControleLiberacao
                "10" => pedido.CodigoSenha, // vem do JOIN com ControleLiberacao
                _ => ""
            };
        }

        /// <summary>
        /// The checks run in a fixed order: empty gives "", any "*"-prefixed code gives "Não
        /// liberado", and a code not found in `senhas` is returned as the code itself.
        /// </summary>
        private string TraduzirCodigoSenha(string codigo, Dictionary<string, string> senhas)
        {
            if (string.IsNullOrEmpty(codigo)) return "";

            if (codigo == "*" || codigo.StartsWith('*')) return "Não liberado";

            return senhas.GetValueOrDefault(codigo, codigo);
        }
        /// <summary>
        /// This is the row type stored in `Dados`. The `Lib` fields and `CodigoSenha` keep the raw
        /// release codes, while `UsuarioLiberacao` and `TipoLiberacaoDescricao` hold the resolved
        /// text set by `_Carregar`.
        /// </summary>
        public sealed class ObjetoFinalPedidosComLiberacao
        {
            public int NumeroPedido { get; set; }
            public DateTime? DataPedido { get; set; }
            public string SituacaoPedido { get; set; }
            public decimal ValorPedido { get; set; }
            public int CodigoCliente { get; set; }
            public string NomeCliente { get; set; }
            public string CodigoVendedor { get; set; }
            public string NomeVendedor { get; set; }
            public string FormaDePagamento { get; set; }
            public string NumeroNota { get; set; }
            public string SerieNota { get; set; }
            public DateTime? DataEmissaoNota { get; set; }
            public string UsuarioLiberacao { get; set; }
            public string CodigoSenha { get; set; }
            public string LibQuant { get; set; }
            public string LibDesc { get; set; }
            public string LibLimi { get; set; }
            public string LibBloq { get; set; }
            public string LibCred { get; set; }
            public string LibAtra { get; set; }
            public string LibForm { get; set; }
            public string LibTpDoc { get; set; }
            public int TipoLiberacaoControle { get; set; }
            public string CodigoUsuarioLiberacao { get; set; }
            public string TipoLiberacaoDescricao { get; set; }
        }
    }


}
