using Enterprise.DB;
using Enterprise.UseCases.Mensageria.EventoMensageria;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Mensageria.Gerenciador
{
    /// <summary>
    /// Caso de uso para obter os detalhes completos de uma mensagem por ID.
    /// </summary>
    public partial class ObterDetalheControleMensageria
    {
        /// <summary>
        /// Executa o fluxo completo de validação e obtenção.
        /// </summary>
        public ResultadoOperacao<DetalheControleMensageriaOutput?> Executar(int id, EnterpriseDBContext dbContext)
        {
            // Any exception, including database failures raised during validation, is returned as
            // a failed ResultadoOperacao instead of propagating.
            try
            {
                var resultadoValidacoes = _ExecutarValidacoes(id, dbContext);

                if (!resultadoValidacoes.DadosValidos)
                {
                    return EventoMensageriaUtils.ErroValidacao<DetalheControleMensageriaOutput?>(
                        resultadoValidacoes.Mensagem);
                }

                // Reached only when the context is present, the id is positive and a record with
                // that id exists.
                return _ContinuarAposValidacao(id, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<DetalheControleMensageriaOutput?>.Obter(ex);
            }
        }

        /// <summary>
        /// Valida os dados de entrada para obter o detalhe da mensagem.
        /// </summary>
        public ResultadoValidacao<object?> _ExecutarValidacoes(int id, EnterpriseDBContext dbContext)
        {
            // The existence query runs before the pipeline so the rule can use its result. A null
            // dbContext skips the query and yields false, and the first rule reports that case. An
            // id of zero or below still queries the database.
            var existe = dbContext?.ControleMensageria
                .AsNoTracking()
                .Any(item => item.Id == id) ?? false;

            // The rules are registered in this order: context, id range, then existence. Each
            // message repeats the id as received.
            return new PipelineValidacoes<object?>(null)
                .Adicionar(_ => dbContext is not null, _ => "Não foi possível obter o DBContext.")
                .Adicionar(_ => id > 0, _ => $"ID [{id}] inválido.")
                .Adicionar(_ => existe, _ => $"ID [{id}] não cadastrado.")
                .Executar();
        }
    }

    /// <summary>
    /// Saída do detalhe da mensagem que consta na mensageria.
    /// </summary>
    public class DetalheControleMensageriaOutput
    {
        /// <summary>
        /// ID único da mensagem na fila.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// ID do registro de origem.
        /// </summary>
        public int Registro { get; set; }

        /// <summary>
        /// Status principal da mensagem.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Status detalhado da mensagem.
        /// </summary>
        public string StatusDetalhado { get; set; }

        /// <summary>
        /// Quantidade de tentativas realizadas.
        /// </summary>
        public int Tentativas { get; set; }

        /// <summary>
        /// Evento associado á mensagem.
        /// </summary>
        public string Evento { get; set; }

        /// <summary>
        /// ID do evento associado.
        /// </summary>
        public int? IdEvento { get; set; }

        /// <summary>
        /// Canal de envio da mensagem.
        /// </summary>
        public string Canal { get; set; }

        /// <summary>
        /// Data de criação da mensagem.
        /// </summary>
        public DateTime CriadoEm { get; set; }

        /// <summary>
        /// Data de envio da mensagem.
        /// </summary>
        public DateTime? EnviadoEm { get; set; }

        /// <summary>
        /// Data de entrega da mensagem.
        /// </summary>
        public DateTime? EntregueEm { get; set; }

        /// <summary>
        /// Observação registrada no atendimento.
        /// </summary>
        public string Observacao { get; set; }

        /// <summary>
        /// Payload original enviado ao provedor de mensagens.
        /// </summary>
        public string PayloadEnvio { get; set; }

        /// <summary>
        /// Retorno completo da requisição.
        /// </summary>
        public string RetornoRequisicao { get; set; }

        /// <summary>
        /// Destinatário extraído do payload.
        /// </summary>
        public string Destinatario { get; set; }

        /// <summary>
        /// Assunto extraído do payload.
        /// </summary>
        public string Assunto { get; set; }

        /// <summary>
        /// Mensagem principal para exibição.
        /// </summary>
        public string Mensagem { get; set; }

        /// <summary>
        /// Define se a mensagem pode ser cancelada.
        /// </summary>
        public bool PodeCancelar { get; set; }

        /// <summary>
        /// Define se a mensagem pode ser reprocessada.
        /// </summary>
        public bool PodeReprocessar { get; set; }

        /// <summary>
        /// Histórico de eventos da mensagem.
        /// </summary>
        public List<HistoricoControleMensageriaOutput> Historico { get; set; }
    }

    /// <summary>
    /// Saída de um item de histórico da mensagem.
    /// </summary>
    public class HistoricoControleMensageriaOutput
    {
        /// <summary>
        /// Data do evento no histórico.
        /// </summary>
        public DateTime CriadoEm { get; set; }

        /// <summary>
        /// Status registrado na mudança.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Status detalhado registrado na mudança.
        /// </summary>
        public string StatusDetalhado { get; set; }

        /// <summary>
        /// Observação registrada na mudança.
        /// </summary>
        public string Observacao { get; set; }

        /// <summary>
        /// Retorno da requisição daquela etapa.
        /// </summary>
        public string RetornoRequisicao { get; set; }
    }
}
