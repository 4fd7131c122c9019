/*
 * Lists the non-deleted bank cash accounts in the branches authorized for a user, optionally
 * narrowed by account type and by a list of authorized account oids. Executar replaces a null
 * input with a default instance and runs the field checks. Only when those pass does it run the
 * checks that depend on the authorized-branch lookup, and only then does _ContinuarAposValidacoes
 * query the accounts. The results are ordered by name and projected to output records. The
 * validations and the query all get the branch list through the same _ObterFiliasAutorizadas
 * delegate.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Filial;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CaixaBancaria;

public class ListarCaixasBancarias
{
    public ResultadoOperacao<ListarCaixasBancariasOutput> Executar(ListarCaixasBancariasInput filtros, EnterpriseDBContext dbContext)
    {
        // Defaulting here lets the validators read filtros fields without a null check.
        filtros ??= new ListarCaixasBancariasInput();
        
        ResultadoValidacao<ListarCaixasBancariasInput> resultadoValidacoes = _ExecutarValidacoes(filtros, dbContext);

        // The branch checks run only after the field checks pass, so the branch lookup never
        // receives a user oid of zero or below.
        if (resultadoValidacoes.DadosValidos)
        {
            var resultadoValidacoesUseCase = _ExecutarValidacoesDeOutrosCasosDeUso(filtros, dbContext);

            if (!resultadoValidacoesUseCase.DadosValidos)
            {
                return new ResultadoOperacao<ListarCaixasBancariasOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = resultadoValidacoesUseCase.Mensagem
                    }
                };
            }
        }

        // A field-validation failure has its message inserted into the E000A template through
        // %mensagem. A branch-validation failure above returns its message as is, under the same
        // code.
        return resultadoValidacoes.DadosValidos
            ? _ContinuarAposValidacoes(filtros, dbContext)
            : 
            new ResultadoOperacao<ListarCaixasBancariasOutput>()
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new Erros.ObterMensagemErro().Executar(
                        "E000A", 
                        new Dictionary<string,string>
                        {
                            { "%mensagem", resultadoValidacoes.Mensagem }
                        }
                    )
                }
            };
    }

    public ResultadoValidacao<ListarCaixasBancariasInput> _ExecutarValidacoesDeOutrosCasosDeUso(
        ListarCaixasBancariasInput filtros,
        EnterpriseDBContext dbContext)
    {
        // The first rule accepts a successful branch lookup and, on failure, uses that result's
        // Erro message. The second rule requires at least one authorized branch.
        return new PipelineValidacoes<ListarCaixasBancariasInput>(filtros)
            .Adicionar(_ => ValidarResultadoOperacao.Executar(_ObterFiliasAutorizadas((filtros.oidUsuario, dbContext))), _ => _ObterFiliasAutorizadas((filtros.oidUsuario, dbContext)).Erro.Mensagem)
            .Adicionar(_ => _ObterFiliasAutorizadas((filtros.oidUsuario, dbContext)).Resultado.Filiais.Count > 0, "Erro na validação dos dados: Nenhuma filial autorizada para o usuário")
            .Executar();
    }

    public ResultadoValidacao<ListarCaixasBancariasInput> _ExecutarValidacoes(
        ListarCaixasBancariasInput filtros,
        EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<ListarCaixasBancariasInput>(filtros)
            .Adicionar(_ => filtros.oidUsuario > 0, "Oid do Usuário deve ser maior do que 0")
            .Adicionar(_ => filtros.Tipo < 3, "Tipo deve ser 0, 1 ou 2")
            .Executar();
    }

    private ResultadoOperacao<ListarCaixasBancariasOutput> _ContinuarAposValidacoes(
        ListarCaixasBancariasInput filtros,
        EnterpriseDBContext dbContext)
    {
        List<Enterprise.Models.CaixaBancaria> caixasBancarias;

        List<FilialAutorizadaOutput> filiais = _ObterFiliasAutorizadas((filtros.oidUsuario, dbContext)).Resultado.Filiais;

        var query = dbContext.CaixaBancaria.Select(x => x);

        // The list of authorized branch oids is used through Contains, so an account is kept only
        // if its ItemOid belongs to an authorized branch. When Tipo is 0, the type comparison is
        // short-circuited away.
        query = query.Where(x => x.Oid != 7 
        && x.Excluido == false 
        && filiais.Select(x => x.Oid).Contains(x.ItemOid)
        && (filtros.Tipo == 0 || (TipoDeCaixaBancaria)filtros.Tipo == x.Tipo));

        if (filtros.Autorizados)
        {
            // Loads into memory the ValorNumerico values of the Aditivos rows with this
            // DadoAdicionalOid, then keeps only accounts whose Oid is among them. If no rows
            // match, the list is empty and no account is returned.
            var aditivos = dbContext.Aditivos.Select(x => x).Where(x => x.DadoAdicionalOid == 16139).Select(x => x.ValorNumerico).ToList();
            query = query.Where(x => aditivos.Contains(x.Oid));
        }

        caixasBancarias = query.OrderBy(x => x.Nome).ToList();

        return new ResultadoOperacao<ListarCaixasBancariasOutput>
        {
            Resultado = new ListarCaixasBancariasOutput()
            {
                CaixaBancaria = _MontarListaCaixasBancariasOutput(caixasBancarias, dbContext)
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    private List<CaixaBancariaOutput> _MontarListaCaixasBancariasOutput(List<Enterprise.Models.CaixaBancaria> caixasBancarias, EnterpriseDBContext dbContext)
    {
        List<CaixaBancariaOutput> listaCaixasBancarias = new List<CaixaBancariaOutput>();

        // A null list yields an empty output list, and Tipo is exposed as the enum's integer
        // value.
        caixasBancarias?.ForEach((caixaBancaria) =>
        {
            CaixaBancariaOutput caixaBancariaOutput = new CaixaBancariaOutput()
            {
                Oid = caixaBancaria.Oid,
                Nome = caixaBancaria.Nome,
                Codigo = caixaBancaria.Codigo,
                Tipo = (int)caixaBancaria.Tipo,
            };

            listaCaixasBancarias.Add(caixaBancariaOutput);
        });

        return listaCaixasBancarias;
    }
    
    /// <summary>
    /// Wraps ListarFiliaisAutorizadasPorUsuario.Executar(user oid, context, 0) in
    /// MemoizeOneArgument keyed on the (user oid, context) tuple. Every branch lookup in this class
    /// calls through this delegate.
    /// </summary>
    private readonly Func<(int, EnterpriseDBContext), ResultadoOperacao<ListarFiliaisAutorizadasOutput>> _ObterFiliasAutorizadas = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ListarFiliaisAutorizadasOutput>>(input => 
        new ListarFiliaisAutorizadasPorUsuario().Executar(input.Item1, input.Item2, 0)
    ).Memoize();
}
