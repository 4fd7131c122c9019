/*
 * Creates a favorite-report row for the logged-in user inside a transaction. Executar begins the
 * transaction and checks both user ids, that the user exists, that the two ids are equal, the
 * report code, and that the favorite does not already exist. On failure it rolls back and returns
 * error E000A with the validation message. On success it adds a row with the code upper-cased and
 * a creation time from ObterDataHoraBD, saves it and commits. Exceptions roll back and are
 * converted by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using static Enterprise.UseCases.Erros.ObterMensagemErro;
using Enterprise.UseCases.CentralDeRelatorios.common;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.CentralDeRelatorios.RelatoriosFavoritos;
public class FavoritarRelatorio
{

    /// <summary>
    /// oidUsuarioLogado and oidUsuarioFornecido must be positive and equal; a mismatch such as 3
    /// and 4 returns 'Usuário não autorizado.'
    /// </summary>
    public ResultadoOperacao<FavoritarRelatorioOutput> Executar(string codigoRelatorio, int oidUsuarioLogado, int oidUsuarioFornecido, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);
            var ResultadoValidacao = _ExecutarValidacoes(codigoRelatorio, oidUsuarioLogado, oidUsuarioFornecido, dbContext);
            if (!ResultadoValidacao.DadosValidos)
            {
                transactionContext.Rollback();
                return new ResultadoOperacao<FavoritarRelatorioOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A",
                          new(){ {"%mensagem", ResultadoValidacao.Mensagem}} )
                    }
                };
            }

            // Only oidUsuarioLogado is passed on; after validation it equals oidUsuarioFornecido,
            // so either one identifies the owner.
            var resultado = _ContinuarAposValidacao(codigoRelatorio, oidUsuarioLogado, dbContext);
            transactionContext.Commit();
            return resultado;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();
            var exception = ObterResultadoOperacaoParaExcecao<FavoritarRelatorioOutput>.Obter(ex);
            return exception;
        }
    }
    public bool relatorioJaFavoritado(string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext)
    {
        // True if the user already has any row with exactly this code; the validation negates it
        // to guard against duplicates.
        return dbContext.RelatoriosFavoritos.Any(x => x.CodigoRelatorio == codigoRelatorio && x.OidUsuario == oidUsuario);
    }

    public Models.Usuario ObterUsuarioPorOid(int oid, EnterpriseDBContext dbContext)
    {
        // Returns null when no user has this oid, and the validation reports that case as 'Usuário
        // não cadastrado.'
        var usuario = dbContext.Usuarios.FirstOrDefault(x => x.Oid == oid);
        return usuario;
    }

    public ResultadoValidacao<string> _ExecutarValidacoes(string codigoRelatorio, int oidUsuarioLogado, int oidUsuarioFornecido, EnterpriseDBContext dbContext)
    {
        // The existence check and the duplicate check both use oidUsuarioFornecido.
        return new PipelineValidacoes<string>(codigoRelatorio)
            .Adicionar(
                _ => oidUsuarioFornecido > 0,
                _ => "Não foi possível obter o OidUsuario através do Token."
            )
            .Adicionar(
                _ => oidUsuarioLogado > 0,
                _ => "Não foi possível obter o OidUsuario através do Token."
            )
            .Adicionar(
              _ => ObterUsuarioPorOid(oidUsuarioFornecido, dbContext) != null,
              _ => "Usuário não cadastrado."
            )
            .Adicionar(
                _ => oidUsuarioLogado == oidUsuarioFornecido,
                _ => "Usuário não autorizado."
            )
            .Adicionar(
                _ => new ValidarCodigoModeloRelatorio().Executar(codigoRelatorio, dbContext),
                _ => "Código do relatório inválido."
            )
            .Adicionar(
                _ => !relatorioJaFavoritado(codigoRelatorio, oidUsuarioFornecido, dbContext),
                _ => "Relatório já cadastrado como favorito."
            )
            .Executar();
    }

    public ResultadoOperacao<FavoritarRelatorioOutput> _ContinuarAposValidacao(string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext)
    {
        // The code is stored upper-cased, so input 'abc' is saved as 'ABC'.
        var favorito = new Models.RelatoriosFavoritos
        {
            CodigoRelatorio = codigoRelatorio.ToUpper(),
            OidUsuario = oidUsuario,
            DataCriacao = new ObterDataHoraBD().Executar(dbContext)
        };

        dbContext.RelatoriosFavoritos.Add(favorito);
        dbContext.SaveChanges();
        // favorito.Id is read after SaveChanges, once EF Core has written any store-generated key
        // back to the entity.
        return new ResultadoOperacao<FavoritarRelatorioOutput> { Status = StatusOperacao.SUCESSO, Resultado = new FavoritarRelatorioOutput { Id = favorito.Id } };
    }
}
/// <summary>
/// Output holding only the Id of the created favorite.
/// </summary>
public record FavoritarRelatorioOutput
{
    public int Id { get; set; }
}
