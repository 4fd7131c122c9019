/*
 * Updates an existing offer (Promocao) inside one database transaction. Executar opens the
 * transaction and runs _ExecutarValidacoes, and only when every rule passes does it call
 * _ContinuarAposValidacoes. It commits on success and rolls back on an ERRO status or any
 * exception. Validation loads the offer, its lock row in ChavesUnicas, its clients and its
 * products, runs one rule pipeline, and runs a second pipeline for overlapping offers only if the
 * first gave no messages. The update changes the end date, hours and flags on the tracked entity,
 * saves it, diffs it against an untracked snapshot by reflection, writes the diff to the operation
 * log in pieces of at most 254 characters, and finally deletes the offer's lock row through a
 * second context.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Oferta.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Reflection;

namespace Enterprise.UseCases.Oferta
{
    public partial class AtualizarOferta
    {
        public ResultadoOperacao<DadosOfertaOutput> Executar(AtualizarOfertaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The five-minute command timeout is set before the transaction starts, so every
                // query and save below runs under it.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));
                // Begun before validation so that the validation reads, the update and the log
                // writes share one transaction; every path below ends it with Commit or Rollback.
                transactionContext.BeginTransaction(dbContext);
                var resultadoValidacoes = _ExecutarValidacoes(input, dbContext);

                // Invalid input never reaches the update: the joined validation messages replace
                // %mensagem in the E000A message template.
                var resultado = resultadoValidacoes.DadosValidos ? _ContinuarAposValidacoes(input, dbContext, transactionContext) : new ResultadoOperacao<DadosOfertaOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacoes.Mensagem } })
                    }
                };

                // ERRO can come from validation or from the log write inside
                // _ContinuarAposValidacoes; in the second case the entity already saved is undone
                // by this rollback.
                if (resultado.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                // Exceptions from validation, including TimeSpan.Parse failures in the hour
                // comparisons, and those rethrown by _ContinuarAposValidacoes end here and become
                // an error result instead of propagating.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<DadosOfertaOutput>.Obter(ex);
            }
        }
        /// <summary>
        /// Returns one aggregate of one or two pipeline results: DadosValidos is true only when
        /// every pipeline passed, and Mensagem joins all messages with a newline and a space, or is
        /// null when there are none.
        /// </summary>
        public ResultadoValidacao<List<AtualizarOfertaInput>> _ExecutarValidacoes(AtualizarOfertaInput input, EnterpriseDBContext dbContext)
        {
            // Loaded before the pipeline because several rules compare the input with the stored
            // start date and hours.
            var promocao = dbContext.Promocoes.Find(input.OidOferta);
            
            // A ChavesUnicas row whose description is ##OFERTA## followed by the offer id marks
            // the offer as in use, and its presence fails the last rule.
            var existeChaveUnica = dbContext.ChavesUnicas.Any(x => x.Descricao == $"##OFERTA##{input.OidOferta}");
            // Grouped by client, so the count used below is the number of distinct clients linked
            // to the offer.
            var existeClientesOferta = dbContext.PromocoesCliente.Where(x => x.OidPromocao == input.OidOferta).GroupBy(x => x.OidCliente).ToList();
            // True when the offer's products have at most one distinct discount percentage,
            // including when the offer has no products.
            var existeProdutosComPercDescontoDiferente = dbContext.ProdutosPromocao.Where(x => x.OidPromocao == input.OidOferta).GroupBy(x => x.PercentualDesconto).Count() <= 1;
            // These product codes drive the overlap check, which runs only after the first
            // pipeline passes.
            var produtosNumeroExterno = dbContext.ProdutosPromocao.Where(x => x.OidPromocao == input.OidOferta).Select(x => x.CodigoExterno1).ToList();
            var existePromocaoCadastrada = dbContext.Promocoes.Any(x => x.Oid == input.OidOferta);
            var resultados = new List<ResultadoValidacao<AtualizarOfertaInput>>();
            // Hours pass when blank or parsable as TimeSpan. The hours-required rule fails only
            // when the stored offer lacks one of its hours (a Nullable TimeSpan without a value
            // prints as an empty string) and the input gives exactly one hour. When the stored
            // start equals DataTermino, missing input hours fall back to stored ones: HoraInicio
            // 08:00, blank HoraTermino and a stored end of 18:00 pass. A DataTermino before the
            // start fails. Setting ecommerce true needs at least one client and one discount
            // percentage, and setting venda identificada true needs no clients.
            var pipelineValidacoes = new PipelineValidacoes<AtualizarOfertaInput>(input)
            .Adicionar(_ => existePromocaoCadastrada, "Oferta não cadastrada")
            .Adicionar(_ => input.DataTermino.HasValue, "Campo DataTermino é uma obrigatório")
            .Adicionar(_ => input.DataTermino >= promocao.Inicio, "DataTermino deve ser maior ou igual a DataInicio.")
            .Adicionar(x => (string.IsNullOrWhiteSpace(input.HoraInicio) || !string.IsNullOrWhiteSpace(input.HoraInicio) && TimeSpan.TryParse(input.HoraInicio, out var _)), "HoraInicio deve ser um horário válido.")
            .Adicionar(x => (string.IsNullOrWhiteSpace(input.HoraTermino) || !string.IsNullOrWhiteSpace(input.HoraTermino) && TimeSpan.TryParse(input.HoraTermino, out var _)), "HoraTermino deve ser um horário válido.")
            .Adicionar(_ => (ValidarHorariosPreenchidos(promocao.HorarioInicio.ToString(), promocao.HorarioTermino.ToString()) || ValidarHorariosNulos(input.HoraInicio, input.HoraTermino)) || ValidarHorariosPreenchidos(input.HoraInicio, input.HoraTermino), "Obrigatório informar HoraInicio e HoraTermino")
            .Adicionar(_ => (promocao.Inicio != input.DataTermino || (!string.IsNullOrWhiteSpace(input.HoraInicio) ? (!string.IsNullOrWhiteSpace(input.HoraTermino) ? HoraInicioEhMenor(input.HoraInicio, input.HoraTermino) : HoraInicioEhMenor(input.HoraInicio, promocao.HorarioTermino?.ToString())) : HoraInicioEhMenor(promocao.HorarioInicio?.ToString(), input.HoraTermino))), "HoraInicio deve ser menor que HoraTermino.")
            .Adicionar(_ => (promocao.Inicio < input.DataTermino || (promocao.Inicio == input.DataTermino ? (string.IsNullOrWhiteSpace(input.HoraInicio) || string.IsNullOrWhiteSpace(input.HoraTermino) ? true : HoraInicioEhMenor(input.HoraInicio ?? promocao.HorarioInicio?.ToString(), input.HoraTermino ?? promocao.HorarioTermino?.ToString()) ) : false)), "HoraInicio deve ser menor que HoraTermino quando a DataInicio for igual à DataTermino.")
            .Adicionar(_ => !input.ValidaParaEcommerce.HasValue ? true : !(bool)input.ValidaParaEcommerce || (existeClientesOferta.Count() > 0 & existeProdutosComPercDescontoDiferente), "Existem produtos com percentual de desconto diferente, por isso esta oferta não pode ser alterada para ser enviada para o e-commerce.")
            .Adicionar(_ => !input.ValidaParaVendaIdentificada.HasValue ? true : !(bool)input.ValidaParaVendaIdentificada || (existeClientesOferta.Count() <= 0), "Existe cliente relacionado a esta oferta, por isso ela não poderá ser alterada para somente venda identificada.")
            .Adicionar(_ => !existeChaveUnica, "Oferta em uso por outro usuário.");
            // Executar on the pipeline yields one ResultadoValidacao whose Mensagem is non-null
            // when a rule failed.
            resultados.Add(pipelineValidacoes.Executar());

            
            var mensagensErro = resultados.Where(i => i.Mensagem != null).Select(x => x.Mensagem).ToList();
            // The overlap query runs only when the first pipeline produced no messages, so its
            // message never mixes with basic input errors.
            if(mensagensErro.Count == 0)
            {
                // ExisteProdutoNaOferta is called only when the offer has products. Item1 says
                // whether a conflict exists, and Item2 and Item3 list the conflicting offers and
                // product codes, which are joined with commas for the message. With no products
                // the flag stays false and the rule passes.
                var existeProdutosOfertados = produtosNumeroExterno.Count > 0 ? ExisteProdutoNaOferta(produtosNumeroExterno, input) : null;
                var existePromocaoMesmoPeriodoProduto = existePromocaoCadastrada && produtosNumeroExterno.Count > 0 && existeProdutosOfertados.Item1;
                var ofertasEncontradas = produtosNumeroExterno.Count > 0 ? string.Join(", ", existeProdutosOfertados.Item2) : null;
                var produtosNumeroExternoEncontradas = produtosNumeroExterno.Count > 0 ? string.Join(", ", existeProdutosOfertados.Item3) : null;
                
                pipelineValidacoes = new PipelineValidacoes<AtualizarOfertaInput>(input)
                .Adicionar(_ => !existePromocaoMesmoPeriodoProduto, $"Os produtos a seguir já foram cadastrados em outra oferta na mesma condição de pagamento, na mesma filial, para o mesmo cliente, dentro do mesmo período de validade: [Oferta(s): {ofertasEncontradas} | Produto(s): {produtosNumeroExternoEncontradas}]");
                resultados.Add(pipelineValidacoes.Executar());
            }

            var mensagens = resultados.Where(x => x.Mensagem != null).Select(x => x.Mensagem ?? "");
            return new ResultadoValidacao<List<AtualizarOfertaInput>>()
            {
                Dados = resultados.Select(x => x.Dados).ToList(),
                DadosValidos = resultados.TrueForAll(x => x.DadosValidos),
                Mensagem = mensagens.Any() ? string.Join("\n ", mensagens) : null
            };
        }

        /// <summary>
        /// Compares two hour strings as TimeSpan values strictly, so equal hours do not count as
        /// smaller. TimeSpan.Parse throws on null, empty or unparsable text, for example when a
        /// stored hour used as fallback has no value.
        /// </summary>
        static bool HoraInicioEhMenor(string hora1, string hora2)
        {
            var inicio = TimeSpan.Parse(hora1);
            var termino = TimeSpan.Parse(hora2);

            return inicio < termino;
        }
        /// <summary>
        /// True only when both strings have non-whitespace text. ValidarHorariosNulos is true only
        /// when both are blank, so exactly one filled hour fails both.
        /// </summary>
        static bool ValidarHorariosPreenchidos(string hora1, string hora2)
        {
            return !string.IsNullOrWhiteSpace(hora1) && !string.IsNullOrWhiteSpace(hora2);
        }
        static bool ValidarHorariosNulos(string hora1, string hora2)
        {
            return string.IsNullOrWhiteSpace(hora1) && string.IsNullOrWhiteSpace(hora2);
        }

        /// <summary>
        /// Compares every public property of Promocao between two instances with object.Equals and
        /// records each name that differs with its before and after values; a changed Termino
        /// yields one entry keyed Termino. Value types compare by value after boxing.
        /// </summary>
        private Dictionary<string, Tuple<object, object>> ObterAlteracoes(Promocao antes, Promocao depois)
        {
            var alteracoes = new Dictionary<string, Tuple<object, object>>();

            var propriedades = typeof(Promocao).GetProperties();
            foreach (var prop in propriedades)
            {
                var valorAntes = prop.GetValue(antes);
                var valorDepois = prop.GetValue(depois);

                if (!Equals(valorAntes, valorDepois))
                {
                    alteracoes[prop.Name] = new Tuple<object, object>(valorAntes, valorDepois);
                }
            }

            return alteracoes;
        }

        /// <summary>
        /// Runs only after validation passed and inside the caller's transaction. Exceptions
        /// propagate to Executar, and the finally block removes the lock row whether the update
        /// succeeded or not.
        /// </summary>
        public ResultadoOperacao<DadosOfertaOutput> _ContinuarAposValidacoes(AtualizarOfertaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var chaveUnica = dbContext.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{input.OidOferta}").SingleOrDefault();

            try
            {
                // Read with AsNoTracking so this snapshot keeps the stored values after datas_post
                // is modified; the diff below needs the two to be separate instances.
                var datas_antes = dbContext.Promocoes.AsNoTracking().Where(p => p.Oid == input.OidOferta).SingleOrDefault();
                // Find returns the tracked entity whose changes SaveChanges writes.
                var datas_post = dbContext.Promocoes.Find(input.OidOferta);
                
                datas_post.AtualizadoPorOid = input.OidUsuario;
                datas_post.AtualizadoEm = new ObterDataHoraBD().Executar(dbContext);

                // DataTermino has a value here because validation required it.
                datas_post.Termino = (DateTime)input.DataTermino;
                // Nullable flags follow one pattern: null keeps the stored value, true stores 1
                // and false stores 0. VendaIdentificada and ClienteCadastrado follow the same
                // pattern.
                datas_post.PermitidoEcommerce = !input.ValidaParaEcommerce.HasValue ? datas_post.PermitidoEcommerce : input.ValidaParaEcommerce.Value ? 1 : 0;
                datas_post.VendaIdentificada = !input.ValidaParaVendaIdentificada.HasValue ? datas_post.VendaIdentificada : input.ValidaParaVendaIdentificada.Value ? 1 : 0;

                // An hour is replaced only when text is given; otherwise the stored hour stays.
                datas_post.HorarioInicio = !string.IsNullOrEmpty(input.HoraInicio) ? TimeSpan.Parse(input.HoraInicio) : datas_post.HorarioInicio;
                datas_post.HorarioTermino = !string.IsNullOrEmpty(input.HoraTermino) ? TimeSpan.Parse(input.HoraTermino) : datas_post.HorarioTermino;
                datas_post.ClienteCadastrado = !input.ValidaParaClienteDoProgramaRelacionamento.HasValue ? datas_post.ClienteCadastrado : input.ValidaParaClienteDoProgramaRelacionamento.Value ? 1 : 0;
                
                datas_post.AtualizadoPorOid = input.OidUsuario;
                datas_post.PreservarCamposDeAuditoriaPreenchidos();

                dbContext.Update(datas_post);
                // Saved before logging, within the transaction, so if the log write returns ERRO,
                // Executar rolls this change back.
                dbContext.SaveChanges();

                var alteracoes = ObterAlteracoes(datas_antes, datas_post);

                var textoTamanhoExcedido = string.Empty;
                // Each changed property except the key AtualizadoPor is appended as "Name: before
                // para after, ", so the text ends with a comma and a space.
                foreach (var alteracao in alteracoes)
                {
                    if (alteracao.Key != "AtualizadoPor")
                    {
                        var valorAntesFormatado = alteracao.Value.Item1;
                        var valorDepoisFormatado = alteracao.Value.Item2;

                        // When either side is a DateTime, both are formatted as dd/MM/yyyy; the as
                        // cast turns a null or non-DateTime side into null, which prints as empty.
                        if (valorAntesFormatado is DateTime || valorDepoisFormatado is DateTime)
                        {
                            valorAntesFormatado = (valorAntesFormatado as DateTime?)?.ToString("dd/MM/yyyy");
                            valorDepoisFormatado = (valorDepoisFormatado as DateTime?)?.ToString("dd/MM/yyyy");
                        }

                        textoTamanhoExcedido += $"{alteracao.Key}: {valorAntesFormatado} para {valorDepoisFormatado}, ";
                    }
                }

                // The offer name is cut to its first 100 characters for the log header.
                string tamanhoIdentificacaoOferta = datas_post.Nome.Length > 100 ? datas_post.Nome.Substring(0, 100) : datas_post.Nome;
                var resultado = new ResultadoOperacao<bool>();
                // Text over 254 characters is split into 254-character pieces, each written as a
                // separate log entry with the same header; 600 characters give pieces of 254, 254
                // and 92. Only the last write's result is kept in resultado.
                if (textoTamanhoExcedido?.Length > 254)
                {
                    var partes = new List<string>();
                    for (int i = 0; i < textoTamanhoExcedido.Length; i += 254)
                    {
                        // The last piece takes only the remainder, so Substring never reads past
                        // the end.
                        int comprimento = Math.Min(254, textoTamanhoExcedido.Length - i);
                        partes.Add(textoTamanhoExcedido.Substring(i, comprimento));
                    }

                    foreach (var parte in partes)
                    {
                        // Filial is looked up again for every piece, and a branch that is not
                        // found leaves it null.
                        resultado = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                        {
                            Tipo = Operacao.ATUALIZACAO,
                            Historico = $"Alteração [{tamanhoIdentificacaoOferta}] - {datas_post.Inicio.ToString("dd/MM/yyyy")} {datas_post.HorarioInicio} a {datas_post.Termino.Value.ToString("dd/MM/yyyy")} {datas_post.HorarioTermino} V:{Utils.ObterVersao.@_()}",
                            HistoricoAlteracao = parte ?? "",
                            Filial = dbContext.Filiais.Find(input.OidFilialUsuario)?.CodigoFilial,
                            UsuarioOid = input.OidUsuario,
                            Opcao = $"API Enterprise - PATCH - Ofertas/{input.OidOferta}",
                            Arquivo = "PROMOCAO"
                        }, dbContext, transactionContext);
                    }
                }
                else resultado = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                {
                    Tipo = Operacao.ATUALIZACAO,
                    Historico = $"Alteração [{tamanhoIdentificacaoOferta}] - {datas_post.Inicio.ToString("dd/MM/yyyy")} {datas_post.HorarioInicio} a {datas_post.Termino.Value.ToString("dd/MM/yyyy")} {datas_post.HorarioTermino} V:{Utils.ObterVersao.@_()}",
                    HistoricoAlteracao = textoTamanhoExcedido ?? "",
                    Filial = dbContext.Filiais.Find(input.OidFilialUsuario)?.CodigoFilial,
                    UsuarioOid = input.OidUsuario,
                    Opcao = $"API Enterprise - PATCH - Ofertas/{input.OidOferta}",
                    Arquivo = "PROMOCAO"
                }, dbContext, transactionContext);

                // The updated entity is returned only when the log write succeeded; otherwise the
                // log's status and error pass through to Executar.
                return new ResultadoOperacao<DadosOfertaOutput>
                {
                    Resultado = resultado.Status != StatusOperacao.SUCESSO ? null : new DadosOfertaOutput
                    {
                        Promocao = datas_post
                    },
                    Erro = resultado.Erro,
                    Status = resultado.Status
                };
            }
            catch (Exception) {
                // Rethrown unchanged so that Executar's catch rolls back; the finally block still
                // runs first.
                throw;
            }
            finally
            {
                // The lock row is looked up and removed through the context returned by ObterNovo
                // and saved with that context's own SaveChanges, on both the success and the
                // exception path. When no row exists, nothing is removed.
                using (var dbRemover = dbContext.ObterNovo(false))
                {
                    chaveUnica = dbRemover.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{input.OidOferta}").SingleOrDefault();
                    if (chaveUnica != null)
                    {
                        dbRemover.Remove(chaveUnica);
                        dbRemover.SaveChanges();
                    }
                }
            }
        }
    }
}
