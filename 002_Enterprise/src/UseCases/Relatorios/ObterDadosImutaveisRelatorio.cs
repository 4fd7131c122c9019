/*
 * Assembles the fixed report parameters for one user: company, branch and user names, IDs, system
 * name and version, and a logo. Company data and user name come from delegates wrapped with
 * MemoizeNoArguments, and the company delegate is read five times below. Any exception is turned
 * into a result by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.Relatorios;

public class ObterDadosImutaveisRelatorio
{
    public record Input
    {
        public int OidUsuario { get; set; }
    }
    
    public ResultadoOperacao<Datasets.Lib.ParametrosImutaveis> @_(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            var empresaUsuarioLogado = new MemoizeNoArguments<Empresa.ObterEmpresaUsuarioLogadoOutput>(() =>
            {
                var resultado = new Empresa.ObterEmpresaUsuarioLogado()
                    .Executar(input.OidUsuario, dbContext);

                // A failed company lookup does not fail the operation: it falls back to an empty
                // company name and branch Oid 0.
                return resultado.Status == StatusOperacao.SUCESSO
                    ? resultado.Resultado!
                    : new Empresa.ObterEmpresaUsuarioLogadoOutput { NomeEmpresa = "", OidFilialPadraoUsuario = 0 };
            }).Memoize();
            
            // SingleOrDefault gives null when no user has this Oid, so NomeUsuario can be null;
            // several matches throw into the catch.
            var nomeUsuario = new MemoizeNoArguments<string?>(() =>
                dbContext.Usuarios
                .Where(x => x.Oid == input.OidUsuario)
                .SingleOrDefault()
                ?.Nome
            ).Memoize();
            
            // A missing logo result or image yields null, which selects the default header logo
            // below.
            var buscarImagemCliente = () =>
                new Logotipo.BuscarLogotipo()
                    .Executar(empresaUsuarioLogado().CodigoFilialPadraoUsuario, dbContext)
                    .Resultado?.ImagemCodificada;

            var output = new Datasets.Lib.ParametrosImutaveis
            {
                NomeCliente = empresaUsuarioLogado().NomeEmpresa,
                NomeUsuario = nomeUsuario(),
                NomeFilial = empresaUsuarioLogado().NomeFilial,
                NomeSistema = "Central Relatorios",
                VersaoSistema = ObterVersao.@_(),
                LogoMarcaCliente = buscarImagemCliente() ?? Datasets.Lib.LogoMarcaMU.ObterLogoMarcaCabecalho(),
                OidUsuario = input.OidUsuario,
                OidFilial = empresaUsuarioLogado().OidFilialPadraoUsuario,
                OidEmpresa = empresaUsuarioLogado().OidEmpresa
            };

            return ResultadoOperacao<Datasets.Lib.ParametrosImutaveis>.Sucesso(output);
        }
        catch (Exception e) {
            return ObterResultadoOperacaoParaExcecao<Datasets.Lib.ParametrosImutaveis>.Obter(e);
        }
    }
}
