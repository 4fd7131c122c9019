/*
 * Lists a user's favorite reports, newest first, optionally filtered by one report code, without
 * opening a transaction. Executar checks that the user ids are positive, registered and equal,
 * checks the code and the lookup result, and on failure returns error E000A with the validation
 * message. The lookup is a MemoizeOneArgument-wrapped query that the last validation step and the
 * mapping step call with the same tuple. Each entity is then copied field by field into
 * ListarRelatoriosFavoritadosOutput. Exceptions are converted by
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using static Enterprise.UseCases.Erros.ObterMensagemErro;
using Enterprise.UseCases.CentralDeRelatorios.RelatoriosFavoritos.Contratos;
using Enterprise.UseCases.CentralDeRelatorios.common;

namespace Enterprise.UseCases.CentralDeRelatorios.RelatoriosFavoritos;
public class ListarRelatoriosFavoritos
{
    /// <summary>
    /// The operation only reads, so unlike the favorite and unfavorite use cases there is no
    /// transaction to begin or roll back.
    /// </summary>
    public ResultadoOperacao<List<ListarRelatoriosFavoritadosOutput>> Executar(string codigoRelatorio, int oidUsuarioLogado, int oidUsuarioFornecido, EnterpriseDBContext dbContext)
    {
        try
        {
            var ResultadoValidacao = _ExecutarValidacoes(codigoRelatorio, oidUsuarioLogado, oidUsuarioFornecido, dbContext);
            if (!ResultadoValidacao.DadosValidos)
            {
                return new ResultadoOperacao<List<ListarRelatoriosFavoritadosOutput>>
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

            // The arguments go in as (oidUsuario, codigoRelatorio), the reverse of the validation
            // order, but the same values reach the lookup tuple.
            var resultado = _ContinuarAposValidacao(oidUsuarioFornecido, codigoRelatorio, dbContext);
            return resultado;
        }
        catch (Exception ex)
        {
            var exception = ObterResultadoOperacaoParaExcecao<List<ListarRelatoriosFavoritadosOutput>>.Obter(ex);
            return exception;
        }
    }
    public Models.Usuario ObterUsuarioPorOid(int oid, EnterpriseDBContext dbContext)
    {
        var usuario = dbContext.Usuarios.FirstOrDefault(x => x.Oid == oid);
        return usuario;
    }
    private ResultadoValidacao<string> _ExecutarValidacoes(string codigoRelatorio, int oidUsuarioLogado, int oidUsuarioFornecido, EnterpriseDBContext dbContext)
    {
        // An empty or null code passes the code check through the IsNullOrEmpty alternative, which
        // means no filter on code.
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
                _ => new ValidarCodigoModeloRelatorio().Executar(codigoRelatorio, dbContext) || string.IsNullOrEmpty(codigoRelatorio),
                _ => "Código do relatório inválido."
            )
            .Adicionar(
                _ => _obterListaRelatoriosFavoritadosUsuario((codigoRelatorio, oidUsuarioFornecido, dbContext)) is not null,
                _ => "Favorito não encontrado ou o código do relatório não corresponde."
            )
            .Executar();
    }

    private ResultadoOperacao<List<ListarRelatoriosFavoritadosOutput>> _ContinuarAposValidacao(int oidUsuario, string codigoRelatorio, EnterpriseDBContext dbContext)
    {
        // Built with the same code, user id and context as in validation, so the memoized lookup
        // receives the identical key.
        var relatorio = _obterListaRelatoriosFavoritadosUsuario((codigoRelatorio, oidUsuario, dbContext));
        List<ListarRelatoriosFavoritadosOutput> output = new List<ListarRelatoriosFavoritadosOutput>();
        // An empty list maps to an empty output with SUCESSO; the list comes from ToList, so it is
        // never null.
        relatorio!.ForEach(favorito =>
        {
            var item = new ListarRelatoriosFavoritadosOutput()
            {
                Id = favorito.Id,
                CodigoRelatorio = favorito.CodigoRelatorio,
                OidUsuario = favorito.OidUsuario,
                DataCriacao = favorito.DataCriacao
            };
            output.Add(item);
        });
        return new ResultadoOperacao<List<ListarRelatoriosFavoritadosOutput>> { Status = StatusOperacao.SUCESSO, Resultado = output };
    }

    /// <summary>
    /// The tuple element named idFavorito receives oidUsuarioFornecido and is compared with
    /// OidUsuario, not with the row Id.
    /// </summary>
    private readonly Func<(string codigoRelatorio, int idFavorito, EnterpriseDBContext dbContext), List<Models.RelatoriosFavoritos>> _obterListaRelatoriosFavoritadosUsuario = new MemoizeOneArgument<(string codigoRelatorio, int idFavorito, EnterpriseDBContext dbContext), List<Models.RelatoriosFavoritos>>((input) =>
     {
         // With codigoRelatorio '' or null the code filter is skipped, so user 7 gets all of their
         // favorites; with 'ABC' only rows whose code equals 'ABC' are returned, ordered by
         // DataCriacao descending.
         var relatorios = input.dbContext.RelatoriosFavoritos.
                           Where(x => (string.IsNullOrEmpty(input.codigoRelatorio) || x.CodigoRelatorio == input.codigoRelatorio) && x.OidUsuario == input.idFavorito)
                            .OrderByDescending(x => x.DataCriacao).ToList();
         return relatorios;
     }).Memoize();
}
