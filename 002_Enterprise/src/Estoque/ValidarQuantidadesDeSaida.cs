/*
 * Decides whether an outgoing quantity of a product may leave stock, and how much stock is
 * available for it. Executar runs the validation pipeline first. On success it reads a second
 * balance through ApuraQuantidadeCDVinculado, then the branch balance, reserved amount, second
 * unit and conversion factor through a direct SQL query. Each read uses its own SqlConnection
 * built from the context's connection string. The figures may be converted into the second unit,
 * are compared with the requested quantity, and come back as a block flag, an optional user
 * message and the available stock.
 */
using System;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.Estoque
{
    public class ValidarQuantidadesDeSaida
    {
        /// <summary>
        /// Validations run before any database read. A failed check returns an ERRO result with
        /// code CTI0123 and the pipeline's message placed into the %mensagem slot. Any exception
        /// thrown along the way, including from the SQL reads, is turned into a result by
        /// ObterResultadoOperacaoParaExcecao instead of propagating.
        /// </summary>
        public ResultadoOperacao<ValidarQuantidadesDeSaidaOutput> Executar(ValidarQuantidadesDeSaidaInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacao = _ExecutarValidacoes(input, dbContext);
                if (validacao.DadosValidos)
                    return _ContinuarAposValidacoes(input, dbContext);
                return new ResultadoOperacao<ValidarQuantidadesDeSaidaOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema() { CodigoErro = "CTI0123", Mensagem = new ObterMensagemErro().Executar("CTI0123", new() { { "%mensagem", validacao.Mensagem } }) }
                };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ValidarQuantidadesDeSaidaOutput>.Obter(ex);
            }
        }
        public ResultadoValidacao<ValidarQuantidadesDeSaidaInput> _ExecutarValidacoes(ValidarQuantidadesDeSaidaInput input, EnterpriseDBContext dbContext)
        {
            // The only rule is a strictly positive Quantidade, so zero or a negative value fails
            // validation.
            var pipeline =
                new PipelineValidacoes<ValidarQuantidadesDeSaidaInput>(input)
                    .Adicionar(p => input.Quantidade > 0, "Quantidade inválida.");
            return pipeline.Executar();
        }

        private ResultadoOperacao<ValidarQuantidadesDeSaidaOutput> _ContinuarAposValidacoes(ValidarQuantidadesDeSaidaInput input, EnterpriseDBContext dbContext)
        {
            var log = new Logging.Log("Rauwww");
            log.Debug($" {input.Quantidade} {input.CodigoProduto} {input.exibirMensagem}");
            // This is read first, on its own connection that is closed before the main query
            // opens; a negative value lowers the blocking limit computed below.
            var estoqueCDvinculado = ApuraQuantidadeCDVinculado(input.CodigoProduto, dbContext);
            decimal estoqueDisponivel = 0.0M;
            decimal quantidadeNaFilial = 0.0M;
            decimal quantidadeReservadaNaFilial = 0.0M;
            // These are the defaults when the query returns no rows: every amount stays zero and
            // the factor is 1, so available stock comes out 0 and no unit conversion happens.
            var fatorConversao = 1.0M;
            var unidade2 = string.Empty;
            // A new SqlConnection is built from the context's connection string instead of reusing
            // the context's own connection.
            using (var con = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                con.Open();
                // Joins the product's branch stock rows with the product record and keeps only
                // branches that carry an Aditivo row for definition 38564 with value 'S'.
                var sql = @"SELECT i.Quant, i.QtdeReserv, p.unid2,p.faconv
                                FROM ItemFilEst i
                                INNER JOIN FilialCad f ON f.Filial = i.Filial
                                INNER JOIN ProdutoCad P ON P.Codpro = i.Codpro
                                INNER JOIN Aditivo a1 ON a1.rItem = f.Oid AND a1.rDefinicao = 38564 AND a1.sValor = 'S'
                                WHERE i.CodPro = @codigoProduto";
                using var cmd = new SqlCommand(sql, con);
                cmd.Parameters.AddWithValue("@codigoProduto", input.CodigoProduto ?? string.Empty);
                using (var reader2 = cmd.ExecuteReader())
                {
                    if (reader2.HasRows)
                    {
                        // Only the first returned row is read. A NULL in any of these columns
                        // makes the typed getter throw, which ends in Executar's catch.
                        reader2.Read();
                        quantidadeNaFilial = reader2.GetDecimal(reader2.GetOrdinal("Quant"));
                        quantidadeReservadaNaFilial = reader2.GetDecimal(reader2.GetOrdinal("QtdeReserv"));
                        fatorConversao = reader2.GetDecimal(reader2.GetOrdinal("faconv"));
                        unidade2 = reader2.GetString(reader2.GetOrdinal("unid2"));
                        log.Debug($"Entrou reader2.HasRows {estoqueCDvinculado} {quantidadeNaFilial} {quantidadeReservadaNaFilial}");
                    }
                    // Available stock is the branch quantity minus the reserved quantity, rounded
                    // to three decimals.
                    estoqueDisponivel = Math.Round(quantidadeNaFilial - quantidadeReservadaNaFilial, 3);
                    // The blocking limit starts from the branch quantity without subtracting
                    // reservations and adds the other balance only when it is negative. With 50 in
                    // the branch and -8 from ApuraQuantidadeCDVinculado the limit is 42, while 12
                    // instead of -8 leaves it at 50.
                    var quantidadeProibida = Math.Round(quantidadeNaFilial + (estoqueCDvinculado >= 0.0m ? 0.0m : estoqueCDvinculado), 3);
                    log.Debug($"Faconv: {fatorConversao} Unid2 : {unidade2} Unidade informada: {input.Unidade} ");
                    // Conversion applies only when the trimmed requested unit equals the product's
                    // second unit and the factor is neither 1 nor 0; the zero check keeps the
                    // division below valid.
                    if (input.Unidade?.Trim() == unidade2?.Trim() && fatorConversao != 1 && fatorConversao != 0)  // esse if é necessário pois se a unidade usada no fat. ped. for a unidade 2 a soma do estoque ficaria errada.
                    {
                        // Both figures are divided by the factor and cut, not rounded, to three
                        // decimals: 10 available with factor 3 gives 3.3333..., times 1000 is
                        // 3333.33, truncated to 3333, giving 3.333.
                        estoqueDisponivel = Math.Truncate((estoqueDisponivel / fatorConversao) * 1000) / 1000;
                        quantidadeProibida = Math.Truncate((quantidadeProibida / fatorConversao) * 1000) / 1000;
                    }

                    string mensagem = string.Empty;
                    // Blocking depends on the limit, not on available stock, and ignores
                    // exibirMensagem. With a limit of 42, a request of 45 blocks, while 40 does
                    // not, even if reservations leave less available.
                    var bloquear = quantidadeProibida - input.Quantidade < 0;
                    log.Debug($" {estoqueDisponivel} {quantidadeProibida} {input.Quantidade}  Bloquear: {bloquear}");
                    log.Debug($" {input.Quantidade} {input.CodigoProduto} {input.exibirMensagem}");
                    // The message compares against available stock instead, so a request can get a
                    // warning without being blocked; the message stays empty when exibirMensagem
                    // is false.
                    if (input.exibirMensagem && estoqueDisponivel - input.Quantidade < 0)
                    {
                        mensagem = $"Quantidade informada acima do disponível. Disponível = {estoqueDisponivel}";
                    }
                    log.Debug("Mensagem: " + mensagem);
                    return new ResultadoOperacao<ValidarQuantidadesDeSaidaOutput>
                    {
                        Status = StatusOperacao.SUCESSO,
                        Resultado = new ValidarQuantidadesDeSaidaOutput()
                        {
                            Bloquear = bloquear,
                            MensagemUsuario = mensagem,
                            EstoqueDisponivel = estoqueDisponivel
                        }
                    };
                }
            }

        }

        /// <summary>
        /// Returns the Quant of the first stock row of the product in a branch that carries an
        /// Aditivo row for definition 38562 with value 'S', or 0 when no such row exists; a null
        /// product code is sent as an empty string.
        /// </summary>
        public decimal ApuraQuantidadeCDVinculado(string codigoProduto, EnterpriseDBContext dbContext)
        {
            using (var con = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                con.Open();
                var sql = @"SELECT  i.Quant
                                FROM ItemFilEst i
                                INNER JOIN FilialCad f ON f.Filial = i.Filial
                                INNER JOIN Aditivo a1 ON a1.rItem = f.Oid AND a1.rDefinicao = 38562 AND a1.sValor = 'S'
                                WHERE i.CodPro = @codigoProduto";
                using var cmd = new SqlCommand(sql, con);
                cmd.Parameters.AddWithValue("@codigoProduto", codigoProduto ?? string.Empty);
                using (var reader3 = cmd.ExecuteReader())
                {
                    decimal qtdeCD = 0M;
                    if (reader3.HasRows)
                    {
                        reader3.Read();
                        qtdeCD = reader3.GetDecimal(reader3.GetOrdinal("Quant"));
                    }
                    return qtdeCD;
                }
            }
        }
    }

    /// <summary>
    /// Quantidade is read in the unit named by Unidade, and exibirMensagem only decides whether a
    /// warning text is produced.
    /// </summary>
    public record ValidarQuantidadesDeSaidaInput
    {
        public decimal Quantidade { get; set; }
        public string CodigoProduto { get; set; }
        public bool exibirMensagem { get; set; }

        public string Unidade { get; set; }
    }

    /// <summary>
    /// Bloquear comes from the limit check, EstoqueDisponivel is in the requested unit when a
    /// conversion applied, and MensagemUsuario is empty unless a warning applies.
    /// </summary>
    public record ValidarQuantidadesDeSaidaOutput
    {
        public bool Bloquear { get; set; }
        public string MensagemUsuario { get; set; }
        public decimal EstoqueDisponivel { get; set; }
    }

}
