/*
 * Saves a named report filter for a user inside one transaction. Executar opens the transaction
 * and runs _ExecutarValidacoes. If validation fails, it rolls back and returns error E000A
 * carrying the validation message. Otherwise _ContinuarAposValidacao inserts the FiltroRelatorio
 * row and the transaction is committed. Any exception on this path also rolls back and is turned
 * into a result by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos;
using Enterprise.UseCases.CentralDeRelatorios.common;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros;

public class SalvarFiltroRelatorio
{
    public ResultadoOperacao<CadastrarFiltroRelatorioOutput> Executar(string nome, string codigoRelatorio, string filtro, int oidUsuarioFornecido, int oidUsuarioLogado, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // Opened before validating, so the user, report-code and duplicate-name lookups run in
            // the same transaction as the later insert.
            transactionContext.BeginTransaction(dbContext);

            ResultadoValidacao<string> validacoesResultado = _ExecutarValidacoes(nome, codigoRelatorio, filtro, oidUsuarioFornecido, oidUsuarioLogado, dbContext);

            if (!validacoesResultado.DadosValidos)
            {
                // A failed check has written nothing, but the open transaction still has to be
                // rolled back before returning.
                transactionContext.Rollback();

                // The validation text fills the %mensagem placeholder of message E000A, and
                // Resultado stays null, so callers must test Status.
                return new ResultadoOperacao<CadastrarFiltroRelatorioOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoesResultado.Mensagem } })
                    }
                };
            }

            ResultadoOperacao<CadastrarFiltroRelatorioOutput> resultado = _ContinuarAposValidacao(nome, codigoRelatorio, filtro, oidUsuarioFornecido, dbContext);

            // If Commit throws, the catch rolls back and the Id already placed in resultado is
            // dropped.
            transactionContext.Commit();

            return resultado;
        }
        catch (Exception exception)
        {
            // Handles exceptions from the lookups, SaveChanges or Commit, for example
            // SingleOrDefault finding two filters with the same name.
            transactionContext.Rollback();

            return ObterResultadoOperacaoParaExcecao<CadastrarFiltroRelatorioOutput>.Obter(exception);
        }
    }

    /// <summary>
    /// Returns null when no user has this Oid, which the validation pipeline reports as an
    /// unregistered user.
    /// </summary>
    public Models.Usuario ObterUsuarioPorOid(int oid, EnterpriseDBContext dbContext)
    {
        Models.Usuario usuario = dbContext.Usuarios.FirstOrDefault(x => x.Oid == oid);

        return usuario;
    }
    public ResultadoValidacao<string> _ExecutarValidacoes(string nome, string codigoRelatorio, string filtro, int oidUsuarioFornecido, int oidUsuarioLogado, EnterpriseDBContext dbContext)
    {
        // Each entry pairs a predicate with its message. The value passed in is codigoRelatorio,
        // but every predicate reads the captured parameters instead. The provided user must exist
        // and equal the logged-in one. Lengths count raw characters, so a 101-character name
        // yields the message that it has 101 characters; the name is measured untrimmed, while the
        // blank check uses Trim.
        PipelineValidacoes<string> resultado = new PipelineValidacoes<string>(codigoRelatorio)
            .Adicionar(_ => oidUsuarioFornecido > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
            .Adicionar(_ => ObterUsuarioPorOid(oidUsuarioFornecido, dbContext) != null, _ => "Usuário não cadastrado.")
            .Adicionar(_ => oidUsuarioFornecido == oidUsuarioLogado, _ => "Usuário não autorizado.")
            .Adicionar(_ => !String.IsNullOrEmpty(codigoRelatorio), _ => "Código do relatório não informado.")
            .Adicionar(_ => !String.IsNullOrEmpty(nome), _ => "Nome do filtro não informado.")
            .Adicionar(_ => new ValidarCodigoModeloRelatorio().Executar(codigoRelatorio, dbContext), _ => "Código do relatório inválido.")
            .Adicionar(_ => nome.Trim().Length > 0, _ => "Nome inválido.")
            .Adicionar(_ => !String.IsNullOrEmpty(filtro), _ => "Filtro não informado.")
            .Adicionar(_ => nome.Length <= 100, _ => $"Nome do filtro excede o limite de 100 caracteres. O nome fornecido tem {nome.Length} caracteres.")
            .Adicionar(_ => filtro.Length <= 4000, _ => $"Filtro excede o limite de 4000 caracteres. Tamanho atual {filtro.Length} caracteres.")
            .Adicionar(_ => Enterprise.Validacoes.Validadores.ValidarJSON(filtro), _ => "Filtro inválido.")
            .Adicionar(_ => _ObterFiltroRelatorio((nome, codigoRelatorio, oidUsuarioFornecido, dbContext)) == null, _ => $"Nome do filtro já existe para o mesmo relatório e usuário.");

        return resultado.Executar();
    }
    /// <summary>
    /// Stores the row under the provided user Oid, which validation required to equal the logged-in
    /// one.
    /// </summary>
    public ResultadoOperacao<CadastrarFiltroRelatorioOutput> _ContinuarAposValidacao(string nome, string codigoRelatorio, string filtro, int oidUsuario, EnterpriseDBContext dbContext)
    {
        // Both dates come from ObterDataHoraBD with this context, called once per field.
        var filtroModel = new FiltroRelatorio
        {
            CodigoRelatorio = codigoRelatorio,
            OidUsuario = oidUsuario,
            Nome = nome,
            Filtro = filtro,
            DataAtualizacao = new ObterDataHoraBD().Executar(dbContext),
            DataCriacao = new ObterDataHoraBD().Executar(dbContext)
        };

        dbContext.FiltrosRelatorios.Add(filtroModel);
        dbContext.SaveChanges();

        // Id is read after SaveChanges so it carries the key assigned by the save.
        return new ResultadoOperacao<CadastrarFiltroRelatorioOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new CadastrarFiltroRelatorioOutput
            {
                Id = filtroModel.Id
            }
        };
    }
    /// <summary>
    /// Finds a filter by user, report code and name. The wrapper is keyed on the whole tuple,
    /// dbContext included, and each SalvarFiltroRelatorio instance has its own.
    /// </summary>
    Func<(string nome, string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext), FiltroRelatorio> _ObterFiltroRelatorio = new MemoizeOneArgument<(string nome, string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext), FiltroRelatorio>(new Func<(string nome, string codigoRelatorio, int oidUsuario, EnterpriseDBContext dbContext), FiltroRelatorio>(input =>
    {
        // SingleOrDefault returns null when nothing matches and throws if more than one row does;
        // Executar's catch turns that into an error result.
        var filtroRelatorio = input.dbContext.FiltrosRelatorios.Where(f => f.OidUsuario == input.oidUsuario).Where(f => f.CodigoRelatorio == input.codigoRelatorio).Where(f => f.Nome == input.nome).SingleOrDefault();

        return filtroRelatorio;
    })).Memoize();
}
