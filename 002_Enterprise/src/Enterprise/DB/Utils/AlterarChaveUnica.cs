/*
 * Validates a request to create, delete or replace a row in ChavesUnicas, then applies it inside a
 * transaction on a fresh context derived from the caller's context. The stored description is the
 * prefix wrapped in "##" markers, unless it already starts with them, followed by the value. The
 * value is trimmed unless NaoRemoverEspacos is set. When the change succeeds and the prefix is an
 * invoice-number prefix, the value's first two characters are read as a branch code. If that
 * branch is flagged as a distribution centre and has a parent branch with the same CNPJ, the whole
 * operation is repeated for the value carrying the parent's code.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using System.Runtime.CompilerServices;
using Enterprise.Logging;
using Microsoft.EntityFrameworkCore;
using static Enterprise.UseCases.Parametro.ObterParametros;
using static Enterprise.Utils.Parametros.NucleoComercial.Filial;

namespace Enterprise.DB.Utils;

public class AlterarChaveUnica : IAlterarChaveUnica
{

    /// <summary>
    /// Oid is read only for Alterado, where it selects the row to replace, and for the
    /// parent-branch follow-up.
    /// </summary>
    public record Input
    {
        public string? Prefixo { get; set; }
        public string? Valor { get; set; }
        public EstadoObjeto EstadoObjeto { get; set; }
        public int Oid { get; set; }

        /// <summary>
        /// When false, Valor is passed through Trim(), so leading and trailing whitespace never
        /// reaches the description.
        /// </summary>
        public bool NaoRemoverEspacos { get; set; }
    }

    public record Output
    {
        /// <summary>
        /// Stays false when nothing matched, when _Atualizar threw and the transaction was rolled
        /// back, or when the parent-branch follow-up reported false.
        /// </summary>
        public bool Atualizou { get; set; }

        public int Oid { get; set; }

        /// <summary>
        /// Left unset (null) when no row was created, removed or replaced.
        /// </summary>
        public string Descricao { get; set; }
    }

    private const string caracterFormatadorPrefixo = "##";

    /// <summary>
    /// Validation failures become a Falha result. Exceptions escaping the transactional work are
    /// mapped to a result by ObterResultadoOperacaoParaExcecao.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            if (!_ExecutarValidacoes(input, out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
        // A blank prefix or value is rejected, and so is a prefix starting with "##" that is not
        // in the accepted list. The failing rule's message is inserted into error E000A through
        // the "%mensagem" placeholder.
        var validacoes = new Validacoes.PipelineValidacoes<Input>(input)
                                            .Adicionar(p => p.EstadoObjeto is EstadoObjeto.RecemCriado or EstadoObjeto.EmCriacao or EstadoObjeto.Alterado or EstadoObjeto.Excluido, "Estado do objeto é inválido.")
                                            .Adicionar(p => !string.IsNullOrWhiteSpace(p.Prefixo), p => "Campo \"Prefixo\" em branco.")
                                            .Adicionar(p => _VerificarPrefixoValido(p.Prefixo), p => $"Prefixo \"{p.Prefixo}\" é inválido.")
                                            .Adicionar(p => !string.IsNullOrWhiteSpace(p.Valor), p => "Campo \"Valor\" em branco.");

        var resultadoValidacoes = validacoes.Executar();

        if (!resultadoValidacoes.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new()
                {
                    ["%mensagem"] = resultadoValidacoes.Mensagem
                })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        // The transaction and SaveChanges run on a new context from ObterNovo. The caller's
        // dbContext is passed on later for the parent-branch lookup and recursive call.
        var dbContextLocal = dbContext.ObterNovo();

        ITransactionContext transactionContext = new TransactionContext.TransactionContext();

        var output = new Output();
        var chaveUnicaAtual = (ChaveUnica?)null;

        try
        {
            transactionContext.BeginTransaction(dbContextLocal);

            _Atualizar(input,
                       dbContextLocal,
                       out var chaveUnica,
                       out chaveUnicaAtual);

            // chaveUnica is non-null only when a row was added, removed or replaced.
            output.Atualizou = chaveUnica != null;
            if (chaveUnica != null)
            {
                output.Oid = chaveUnica.Oid;
                output.Descricao = chaveUnica.Descricao;
            }

            transactionContext.Commit();
        }
        catch (Exception)
        {
            // The exception is not rethrown. If it came from _Atualizar, Atualizou keeps its
            // default of false.
            transactionContext.Rollback();
        }

        // chaveUnicaAtual is filled only on the Alterado path, and only when the row with
        // input.Oid existed.
        if (output.Atualizou && _VerificarPrefixoNumeroNota(input.Prefixo))
        {
            // The parent result overwrites Atualizou, so a parent failure makes the output false
            // even though the local change was already committed.
            output.Atualizou = _AtualizarChaveUnicaFilialPai(input,
                                                             chaveUnicaAtual,
                                                             dbContext);
        }

        return output;
    }

    private static void _Atualizar(Input input,
                                   EnterpriseDBContext dbContext,
                                   out ChaveUnica chaveUnica,
                                   out ChaveUnica? chaveUnicaAtual)
    {
        chaveUnica = null!;
        chaveUnicaAtual = null!;

        string descricao;

        // Example: Prefixo "NE" with Valor " 050123 " and trimming gives "##NE##050123". Prefixo
        // "##NE##" is used unchanged.
        if (!input.Prefixo!.StartsWith(caracterFormatadorPrefixo))
        {
            descricao = $"{caracterFormatadorPrefixo}{input.Prefixo}{caracterFormatadorPrefixo}";
        }
        else
        {
            descricao = input.Prefixo;
        }

        descricao += input.NaoRemoverEspacos
                    ? input.Valor
                    : input.Valor!.Trim();

        switch (input.EstadoObjeto)
        {
            case EstadoObjeto.RecemCriado:
            case EstadoObjeto.EmCriacao:

                // New Oid is max(7, highest existing Oid or 7) + 1, so Oids up to 7 are never
                // generated. An empty table yields 8, and a highest Oid of 120 yields 121.
                chaveUnica = new()
                {
                    Oid = Math.Max(7, dbContext.ChavesUnicas.Max(p => (int?)p.Oid).GetValueOrDefault(7)) + 1,
                    Descricao = descricao
                };
                dbContext.ChavesUnicas.Add(chaveUnica);
                break;

            case EstadoObjeto.Excluido:

                // Deletion matches on the full built description; input.Oid is ignored here.
                chaveUnica = dbContext.ChavesUnicas.FirstOrDefault(p => p.Descricao == descricao);

                if (chaveUnica != null)
                {
                    dbContext.ChavesUnicas.Remove(chaveUnica!);
                }

                break;

            case EstadoObjeto.Alterado:
                // Oids of 7 or less are ignored, leaving chaveUnica null. Otherwise the row is
                // removed and re-added with the same Oid and the new description.
                if (input.Oid > 7)
                {
                    chaveUnicaAtual = dbContext.ChavesUnicas.FirstOrDefault(p => p.Oid == input.Oid);

                    if (chaveUnicaAtual != null)
                    {
                        dbContext.ChavesUnicas.Remove(chaveUnicaAtual);

                        chaveUnica = new()
                        {
                            Oid = input.Oid,
                            Descricao = descricao
                        };

                        dbContext.ChavesUnicas.Add(chaveUnica);
                    }
                }

                break;
        }

        // Nothing is saved when no row matched; the caller's Commit finishes the transaction.
        if (chaveUnica != null)
        {
            dbContext.SaveChanges();
        }
    }

    /// <summary>
    /// Returns true when there is nothing to propagate: the value is shorter than two characters,
    /// there is no parent branch, or an Alterado has no matching parent row above Oid 7. Otherwise
    /// it returns the Atualizou of a full Executar run for the parent's value.
    /// </summary>
    private static bool _AtualizarChaveUnicaFilialPai(Input input,
                                                      ChaveUnica chaveUnicaAnterior,
                                                      EnterpriseDBContext dbContext)
    {
        if (input.Valor.Length < 2)
        {
            return true;
        }

        var codigoFilialCentroDistribuicao = input.Valor!.Substring(0, 2);

        var codigoFilialPai = _ObterCodigoFilialPai(codigoFilialCentroDistribuicao, dbContext);

        if (!string.IsNullOrEmpty(codigoFilialPai) && !string.IsNullOrWhiteSpace(codigoFilialPai))
        {
            var oidChaveUnicaFilialPai = 0;

            if (input.EstadoObjeto == EstadoObjeto.Alterado && chaveUnicaAnterior is not null)
            {
                // Every occurrence of the prefix is stripped from the old description to recover
                // the old value. Example: old "##NE##05000123" with parent "01" looks up
                // "##NE##01000123".
                var valorAnterior = chaveUnicaAnterior.Descricao.Replace(input.Prefixo, string.Empty);
                
                var descricaoFilialPai = input.Prefixo + _TrocarFilialValor(codigoFilialPai, valorAnterior);

                // FirstOrDefault gives 0 when no row matches, which fails the > 7 test below.
                oidChaveUnicaFilialPai = dbContext.ChavesUnicas.Where(p => p.Descricao == descricaoFilialPai).Select(p => p.Oid).FirstOrDefault();
            }

            // Creation and deletion always propagate; the Oid of 0 is not read on those paths.
            if (input.EstadoObjeto != EstadoObjeto.Alterado || oidChaveUnicaFilialPai > 7)
            {
                var inputFilialPai = input with
                {
                    Valor = _TrocarFilialValor(codigoFilialPai, input.Valor),
                    Oid = oidChaveUnicaFilialPai
                };

                // The recursive call repeats validation, transaction and propagation. A parent
                // that is itself a distribution centre propagates one level further.
                var outputFilialPai = new AlterarChaveUnica().Executar(inputFilialPai, dbContext).RBang();

                return outputFilialPai.Atualizou;
            }
        }

        return true;
    }

    private static bool _VerificarPrefixoValido(string prefixo)
    {
        // Prefixes without the leading "##" are always accepted, since _Atualizar wraps them.
        // Prefixes with it must match one of the listed strings exactly.
        return
            !prefixo.StartsWith(caracterFormatadorPrefixo)
            ||
            prefixo switch
            {
                "##PF##" => true,
                "##PD##" => true,
                "##LI##" => true,
                "##NL##" => true,
                "##SL##" => true,
                "##TL##" => true,
                "##NO##" => true,
                "##CO##" => true,
                "##NE##" => true,
                "##NS##" => true,
                "##CP##" => true,
                "##PC##" => true,
                "##LT##" => true,
                "##AT##" => true,
                "##PR##" => true,
                "##OM##" => true,
                "##NENFE##" => true,
                "##SERIE##" => true,
                "##NSNFE##" => true,
                "##NFDEV##" => true,
                "##NFS##" => true,
                "##NFD##" => true,
                "##CGC##" => true,
                "##ORC##" => true,
                "##RCB##" => true,
                "##DUP##" => true,
                "##NUMNFCE##" => true,
                "##PRODUTO##" => true,
                "##SANGRIA##" => true,
                "##ITEMRMA##" => true,
                "##REQUISICAO##" => true,
                "##OIDHISTPED##" => true,
                "##NOSSONUM##" => true,
                "##TINTAPERSON##" => true,
                "##SOLICITACAO##" => true,
                "##RESERVALOTE##" => true,
                "##PORTARIACAT17CALC##" => true,
                "##CERTIFSEGURO##" => true,
                "##RGRCONDOFERTA##" => true,
                "##PCCONF##" => true,
                _ => false
            };
    }

    private static bool _VerificarPrefixoNumeroNota(string prefixo)
    {
        // Compared against the raw input.Prefixo, so only the "##"-wrapped forms trigger
        // parent-branch propagation.
        return prefixo switch
        {
            "##NE##" => true,
            "##NS##" => true,
            "##NENFE##" => true,
            "##NSNFE##" => true,
            "##NFS##" => true,
            "##NFD##" => true,
            "##NUMNFCE##" => true,
            _ => false
        };
    }

    private static string? _ObterCodigoFilialPai(string codigoFilialCentroDistribuicao,
                                                 EnterpriseDBContext dbContext)
    {
        // Finds the branch with this code whose additional-data row for CENTRO_DISTRIBUICAO has
        // the text value "S". Read without tracking.
        var filialCentroDistribuicao = dbContext.Filiais
                                                .AsNoTracking()
                                                .Where(p =>
                                                        p.CodigoFilial == codigoFilialCentroDistribuicao)
                                                .Join(dbContext.Aditivos,
                                                    a => a.Oid,
                                                    b => b.ItemOid,
                                                    (a, b) => new { Filial = a, Aditivo = b })
                                                .Where(p => p.Aditivo.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional.Filial.CENTRO_DISTRIBUICAO)
                                                .Where(p => p.Aditivo.ValorTexto == "S")
                                                .Select(p => p.Filial)
                                                .FirstOrDefault();

        var codigoFilialPai = (string?)null;

        if (filialCentroDistribuicao is not null)
        {
            var oidFiliaPai = _ObterParametroFilialIntegrarEstoqueMovimentacao(filialCentroDistribuicao.Oid,
                                                                               dbContext);

            if (oidFiliaPai > 0)
            {
                // The parent must also share the distribution centre's CNPJ; otherwise null is
                // returned.
                codigoFilialPai = dbContext.Filiais.Where(p => p.Oid == oidFiliaPai)
                                                   .Where(p => p.Cnpj == filialCentroDistribuicao.Cnpj)
                                                   .Select(p => p.CodigoFilial)
                                                   .FirstOrDefault();
            }
        }

        return codigoFilialPai;
    }

    private static string _TrocarFilialValor(string codigoFilial,
                                             string valor)
    {
        // Replaces the first two characters, so "05000123" with "01" becomes "01000123". A value
        // shorter than two characters throws.
        return $"{codigoFilial}{valor[2..]}";
    }

    /// <summary>
    /// Reads the FILIAL_INTEGRAR_ESTOQUE_MOVIMENTACAO parameter for the branch. A missing or
    /// non-numeric value yields 7, which still passes the &gt; 0 check in _ObterCodigoFilialPai.
    /// </summary>
    private static int _ObterParametroFilialIntegrarEstoqueMovimentacao(int oidFilial,
                                                                        EnterpriseDBContext dbContext)
    {
        var inputFilialPai = new ObterParametroInput()
        {
            NomeInterno = FILIAL_INTEGRAR_ESTOQUE_MOVIMENTACAO,
            OidItem = oidFilial
        };

        var outputFilialPai = new ObterParametros().Executar(inputFilialPai,
                                                             dbContext,
                                                             utilizarRegraOidMaiorQue400: true)
                                                   .RBang();

        var valor = outputFilialPai?.Valor;

        if (valor is not null && int.TryParse(valor, out var oid))
        {
            return oid;
        }

        return 7;
    }
}
