/*
 * Returns the non-deleted offers that match the optional filters, ordered by start and then by
 * name. Executar replaces a null input with an empty one and checks the two time strings in
 * _ExecutarValidacoes. Only then does it call _ContinuarAposValidacoes, which adds one Where for
 * each filled filter and runs the query once with ToList. That second step parses the times with
 * TimeSpan.Parse and relies on the first step having accepted them. A validation failure is
 * returned as error E000A, and any exception is turned into a failed result.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Oferta
{
    /// <summary>
    /// Lista as ofertas (promoções) cadastradas conforme os filtros informados (GET /api/Ofertas/listar).
    /// </summary>
    public class ListarOfertas
    {
        /// <summary>
        /// Lista as ofertas que atendem aos filtros. Filtros não informados são ignorados.
        /// </summary>
        /// <param name="filtros">Nome (parte), período de validade, horários e indicadores da oferta.</param>
        /// <param name="dbContext">Contexto de banco de dados.</param>
        public ResultadoOperacao<List<Promocao>> Executar(ListarOfertasInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // With an empty input every filter is skipped, so the whole list of non-deleted
                // offers is returned.
                filtros ??= new ListarOfertasInput();

                var resultadoValidacao = _ExecutarValidacoes(filtros);

                if (!resultadoValidacao.DadosValidos)
                {
                    return new ResultadoOperacao<List<Promocao>>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    };
                }

                return _ContinuarAposValidacoes(filtros, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<Promocao>>.Obter(ex);
            }
        }

        public ResultadoValidacao<ListarOfertasInput> _ExecutarValidacoes(ListarOfertasInput filtros)
        {
            // Blank times pass; otherwise TimeSpan.TryParse must accept them, as with 08:30 or
            // 08:30:00, and a bare integer such as 8 is read as eight days, not eight hours.
            return new PipelineValidacoes<ListarOfertasInput>(filtros)
                .Adicionar(f => string.IsNullOrWhiteSpace(f.HorarioInicio) || TimeSpan.TryParse(f.HorarioInicio, out _), "HorarioInicio deve ser um horário válido.")
                .Adicionar(f => string.IsNullOrWhiteSpace(f.HorarioTermino) || TimeSpan.TryParse(f.HorarioTermino, out _), "HorarioTermino deve ser um horário válido.")
                .Executar();
        }

        public ResultadoOperacao<List<Promocao>> _ContinuarAposValidacoes(ListarOfertasInput filtros, EnterpriseDBContext dbContext)
        {
            // AsNoTracking because the offers are only read and returned here, never changed
            // through this context.
            IQueryable<Promocao> consulta = dbContext.Promocoes.AsNoTracking().Where(p => !p.Excluido);

            if (!string.IsNullOrWhiteSpace(filtros.Nome))
            {
                // Trimmed so spaces around the filter don't prevent a substring match.
                var nome = filtros.Nome.Trim();
                consulta = consulta.Where(p => p.Nome.Contains(nome));
            }

            // Ofertas vigentes em algum momento do período informado
            if (filtros.ValidadeInicial != default)
            {
                var validadeInicial = filtros.ValidadeInicial.Date;
                // Together with the next filter, this keeps offers whose validity overlaps the
                // period. With a period from day 10 to day 20, an offer from day 5 to day 12
                // stays, and so does one with no end. One ending on day 8 drops, and so does one
                // starting on day 21. Only the date part of the filter is used.
                consulta = consulta.Where(p => p.Termino == null || p.Termino >= validadeInicial);
            }

            if (filtros.ValidadeFinal != default)
            {
                var validadeFinal = filtros.ValidadeFinal.Date;
                consulta = consulta.Where(p => p.Inicio <= validadeFinal);
            }

            if (!string.IsNullOrWhiteSpace(filtros.HorarioInicio))
            {
                // Parse can't throw for a filled value here, because validation already ran
                // TryParse on the same string.
                TimeSpan? horarioInicio = TimeSpan.Parse(filtros.HorarioInicio);
                consulta = consulta.Where(p => p.HorarioInicio == horarioInicio);
            }

            if (!string.IsNullOrWhiteSpace(filtros.HorarioTermino))
            {
                TimeSpan? horarioTermino = TimeSpan.Parse(filtros.HorarioTermino);
                consulta = consulta.Where(p => p.HorarioTermino == horarioTermino);
            }

            // Only true turns on a flag filter; false or null leaves offers of both kinds in the
            // list.
            if (filtros.SomenteClienteDoProgramaRelacionamento == true)
                consulta = consulta.Where(p => p.ClienteCadastrado == 1);

            if (filtros.SomenteParaEnvioEcommerce == true)
                consulta = consulta.Where(p => p.PermitidoEcommerce == 1);

            if (filtros.SomenteParaVendaIdentificada == true)
                consulta = consulta.Where(p => p.VendaIdentificada == 1);

            // The query reaches the database only here; offers that start together are ordered by
            // name.
            var ofertas = consulta.OrderBy(p => p.Inicio).ThenBy(p => p.Nome).ToList();

            return ResultadoOperacao<List<Promocao>>.Sucesso(ofertas);
        }
    }
}
