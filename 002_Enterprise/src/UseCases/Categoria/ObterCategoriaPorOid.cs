/*
 * Looks up one non-deleted category by oid and projects its oid, trimmed name and parent oid into
 * a ResultadoOperacao. If the oid check fails or no row matches, the result is an E000A error
 * whose text comes from ObterMensagemErro. Any exception is converted by the shared exception
 * helper.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Categoria;

/// <summary>
/// Obtém uma categoria (não excluída) pelo oid: oid, nome e categoria pai.
/// </summary>
public class ObterCategoriaPorOid
{
    public ResultadoOperacao<CategoriaPorTipoOutput> Executar(int oid, EnterpriseDBContext dbContext)
    {
        try
        {
            var validacao = new PipelineValidacoes<int>(oid)
                .Adicionar(_ => oid > 7, "Oid da categoria não informado.")
                .Executar();

            // The query runs only when validation passed, so categoria stays null on invalid
            // input; the message choice below must therefore test validation first.
            CategoriaPorTipoOutput categoria = null;
            if (validacao.DadosValidos)
            {
                // AsNoTracking fits because only a projection is read, and FirstOrDefault yields
                // null when nothing matches.
                categoria = dbContext.Categorias
                    .Where(x => x.Oid == oid && x.Excluido == false)
                    .AsNoTracking()
                    .Select(x => new CategoriaPorTipoOutput { Oid = x.Oid, Nome = x.Nome.TrimEnd(), CategoriaPaiOid = x.CategoriaPaiOid })
                    .FirstOrDefault();
            }

            // The validation message wins over not-found, and a null message means success: a
            // found category leads straight to the success return.
            var mensagem = !validacao.DadosValidos ? validacao.Mensagem : categoria == null ? $"Categoria [{oid}] não encontrada." : null;
            if (mensagem != null)
            {
                return new ResultadoOperacao<CategoriaPorTipoOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", mensagem } })
                    }
                };
            }

            return new ResultadoOperacao<CategoriaPorTipoOutput> { Status = StatusOperacao.SUCESSO, Resultado = categoria };
        }
        catch (Exception exception)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<CategoriaPorTipoOutput>.Obter(exception, exception.Message);
        }
    }
}
