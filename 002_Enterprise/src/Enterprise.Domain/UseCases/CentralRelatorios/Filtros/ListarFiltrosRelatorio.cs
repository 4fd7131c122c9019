/*
 * Lists a user's saved filters for one report, or a single filter when an id is given, and maps
 * them to ObterFiltrosOutput. Executar validates its input and then queries with the same tuple
 * that the validation lookups use. It copies each row's fields into the output list. It runs
 * without a transaction. Validation failures return an E000A error with a null Resultado, and
 * exceptions are converted by ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.CentralDeRelatorios.common;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros
{
    public class ListarFiltrosRelatorio
    {
        /// <summary>
        /// oidUsuarioFornecido selects whose filters are listed. oidUsuarioLogado is only used in
        /// validation, which requires the two ids to be equal. For example, fornecido 5 with logado
        /// 8 fails with 'Usuario não autorizado.'.
        /// </summary>
        public ResultadoOperacao<List<ObterFiltrosOutput>> Executar(int? idFiltro, string codigoRelatorio, int oidUsuarioFornecido, int oidUsuarioLogado, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacaoResultado = _ExecutarValidacoes(idFiltro, codigoRelatorio, oidUsuarioFornecido, oidUsuarioLogado, dbContext);

                if (!validacaoResultado.DadosValidos)
                {

                    return new ResultadoOperacao<List<ObterFiltrosOutput>>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacaoResultado.Mensagem } })
                        }


                    };
                }

                var resultado = _ContinuarAposValidacao(idFiltro, codigoRelatorio, oidUsuarioFornecido, dbContext);
                return resultado;
            }
            catch (System.Exception ex)
            {
                       return ObterResultadoOperacaoParaExcecao<List<ObterFiltrosOutput>>.Obter(ex);
            }
        }
        /// <summary>
        /// Returns the first user with the given Oid, or null. Validation uses it to require that
        /// the requested user exists.
        /// </summary>
        public Models.Usuario ObterUsuarioPorOid(int oid, EnterpriseDBContext dbContext)
        {

            var usuario = dbContext.Usuarios.Where(x => x.Oid == oid).FirstOrDefault();
            return usuario;

        }
       
        /// <summary>
        /// A null idFiltro means the whole list is returned. A given idFiltro must be positive and
        /// must match at least one filter for that user and report.
        /// </summary>
        private ResultadoValidacao<string> _ExecutarValidacoes(int? idFiltro, string codigoRelatorio, int oidUsuarioFornecido, int oidUsuarioLogado, EnterpriseDBContext dbContext)
        {
            // For example, idFiltro 3 with no matching row for user 5 gives an empty list with
            // Count 0, so validation fails with 'Filtro não encontrado.'. When idFiltro is null
            // the Count rule is skipped, so a user with no filters for the report passes and
            // receives an empty list.
            var pipeline = new PipelineValidacoes<string>(codigoRelatorio)
                .Adicionar(
                        _ => idFiltro > 0 || !idFiltro.HasValue,
                        _ => "Id do filtro inválido.")
                .Adicionar(
                        _ => oidUsuarioFornecido > 0,
                        _ => "Não foi possível obter o OidUsuario através do Token.")
               .Adicionar(
                        _ => oidUsuarioLogado > 0,
                        _ => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(
                        _ => ObterUsuarioPorOid(oidUsuarioFornecido, dbContext) != null,
                        _ => "“Usuário não cadastrado.")
                .Adicionar(
                        _ => oidUsuarioFornecido == oidUsuarioLogado,
                        _ => "Usuario não autorizado.")
                .Adicionar(
                        _ => !string.IsNullOrEmpty(codigoRelatorio),
                        _ => "Código do relatório não informado.")
                .Adicionar(
                        _ => new ValidarCodigoModeloRelatorio().Executar(codigoRelatorio, dbContext),
                        _ => "Código do relatório inválido.")
                .Adicionar(
                        _ => !idFiltro.HasValue || _obterFiltroRelatorio((codigoRelatorio, idFiltro, oidUsuarioFornecido, dbContext)) != null,
                        _ => "Filtro não encontrado.")
                .Adicionar(
                        _ => !idFiltro.HasValue || _obterFiltroRelatorio((codigoRelatorio, idFiltro, oidUsuarioFornecido, dbContext)).Count > 0,
                        _ => "Filtro não encontrado.");
                
            return pipeline.Executar();

        }
        /// <summary>
        /// Copies the fields of each row one by one into a new output object. An empty query result
        /// still returns SUCESSO with an empty list.
        /// </summary>
        private ResultadoOperacao<List<ObterFiltrosOutput>> _ContinuarAposValidacao(int? idFiltro, string codigoRelatorio, int oidUsuarioFornecido, EnterpriseDBContext dbContext)
        {
            var filtrosRelatorio = _obterFiltroRelatorio((codigoRelatorio, idFiltro, oidUsuarioFornecido, dbContext));
            var output = new List<ObterFiltrosOutput>();
            filtrosRelatorio.ForEach(filtro =>
            {
                var filtrosOutput = new ObterFiltrosOutput
                {
                    Id = filtro.Id,
                    CodigoRelatorio = filtro.CodigoRelatorio,
                    OidUsuario = filtro.OidUsuario,
                    Nome = filtro.Nome,
                    Filtro = filtro.Filtro,
                    DataCriacao = filtro.DataCriacao,
                    DataAtualizacao = filtro.DataAtualizacao
                };
                output.Add(filtrosOutput);

            });
            return new ResultadoOperacao<List<ObterFiltrosOutput>>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = output
            };
        }
        /// <summary>
        /// The id predicate is chosen while the query is built. With a null idFiltro the
        /// always-true lambda keeps every id, and otherwise only the matching id is kept. ToList
        /// materializes the rows, so the lambda returns a list, which is possibly empty, rather
        /// than a single entity.
        /// </summary>
        private Func<(string codigoRelatorio, int? idFiltro, int oidUsuario, EnterpriseDBContext dbContext), List<FiltroRelatorio>> _obterFiltroRelatorio =
       new MemoizeOneArgument<(string codigoRelatorio, int? idFiltro, int oidUsuario, EnterpriseDBContext dbContext), List<FiltroRelatorio>>(input =>
       {
           var filtro =
                       input.dbContext.FiltrosRelatorios
                           .Where(x => x.CodigoRelatorio == input.codigoRelatorio)
                           .Where(input.idFiltro == null ? x => true : x => x.Id == input.idFiltro)
                           .Where(x => x.OidUsuario == input.oidUsuario)
                           .ToList();
           return filtro;

       }).Memoize();
    }


}
