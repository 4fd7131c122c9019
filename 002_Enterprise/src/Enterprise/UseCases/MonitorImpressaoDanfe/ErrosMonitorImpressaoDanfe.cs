using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Logging;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    public static class ErrosMonitorImpressaoDanfe
    {
        private static readonly Log Log = new Log(nameof(ErrosMonitorImpressaoDanfe), null, false, false);

        /// <summary>
        /// These read-only texts are literal messages used directly by validation rules. The
        /// constants below are catalog codes instead.
        /// </summary>
        public static readonly string DadosDeEntradaNaoInformados = "Os dados de entrada não foram informados.";

        public static readonly string NumOrdInvalido = "NumOrd inválido.";

        public static readonly string FilialNaoInformada = "Filial do documento não informada.";

        public static readonly string RenderizadorNaoInformado = "O renderizador de relatórios não foi informado.";

        /// <summary>
        /// These are catalog codes looked up through Mensagem. Changing a value changes which
        /// catalog entry is read.
        /// </summary>
        public const string ErroDeValidacao = "E000A";

        public const string ConfiguracaoFilialNaoInformada = "E001A";
        public const string ConfiguracaoFaixaNaoInformada = "E001B";
        public const string ConfiguracaoFaixaInvalida = "E001C";
        public const string LimiteSessoesExcedido = "E001D";
        public const string ChaveFilialEmUso = "E001E";
        public const string ItemFilaNaoEncontrado = "E001F";
        public const string NotaNaoEncontrada = "E0020";
        public const string ImpressoraNaoDefinida = "E0021";
        public const string LayoutDanfeNaoSuportado = "E0022";
        public const string BaseNaoPreparada = "E0023";
        public const string DanfeSemItens = "E0024";
        public const string QuantidadeItensDivergente = "E000C";

        /// Monta a mensagem da nota que não existe nem como saída nem como entrada
        public static string NotaNaoExisteEmSaidaNemEntrada(int numOrd)
        {
            return $"A nota {numOrd} não existe (nem como saída nem como entrada).";
        }

        /// Monta a mensagem da nota sem dados de DANFE com o número da ordem
        public static string NotaSemDadosDeDanfe(int numOrd)
        {
            return $"A nota {numOrd} não tem os dados de DANFE necessários (DadosNotaNFE, itens, transporte e complemento).";
        }

        /// Idem, para o layout retrato, que também exige a nota
        public static string NotaSemDadosDeDanfeDoRetrato(int numOrd)
        {
            return $"A nota {numOrd} não tem os dados de DANFE necessários (DadosNotaNFE, itens, transporte, complemento e nota).";
        }

        /// Obtém a mensagem do catálogo com os placeholders; se o catálogo estiver indisponível,
        /// devolve uma mensagem alternativa para não perder o erro original
        public static string Mensagem(string codigoErro, params (string Chave, string Valor)[] parametros)
        {
            try
            {
                // A repeated placeholder key makes ToDictionary throw inside this try, so that
                // case also falls back to the alternative message.
                return new ObterMensagemErro().Executar(
                    codigoErro,
                    parametros.ToDictionary(p => p.Chave, p => p.Valor));
            }
            catch (Exception e)
            {
                Log.Warn($"Catálogo de erros indisponível para o código {codigoErro}; usada a mensagem alternativa: {e.Message}");
                // The fallback keeps only the values and drops the placeholder keys. With E0021
                // and ("%mensagem", "sem papel"), it gives "E0021: sem papel".
                return parametros.Length == 0
                    ? codigoErro
                    : $"{codigoErro}: {string.Join(" ", parametros.Select(p => p.Valor))}";
            }
        }

        /// A mesma mensagem do código, ignorando o dado recebido
        public static Func<T, string> DoCatalogo<T>(string codigoErro)
        {
            // The catalog is read each time the returned function runs, which is when the rule
            // fails, not when the function is created.
            return _ => Mensagem(codigoErro);
        }

        /// Idem, com o detalhe no placeholder %mensagem
        public static Func<T, string> DoCatalogoComDetalhe<T>(string codigoErro, string detalhe)
        {
            return _ => Mensagem(codigoErro, ("%mensagem", detalhe));
        }

        public static ErroSistema Criar(string codigoErro, string mensagem)
        {
            return new ErroSistema
            {
                CodigoErro = codigoErro,
                Mensagem = mensagem
            };
        }

        public static ResultadoOperacao<T> Falha<T>(string codigoErro, string mensagem)
        {
            return ResultadoOperacao<T>.Falha(Criar(codigoErro, mensagem));
        }

        /// Converte o resultado do pipeline de validações numa falha com o código do erro e a mensagem;
        /// sem código, usa o erro geral de validação do catálogo
        public static ResultadoOperacao<T> FalhaDeValidacao<T, TDados>(ResultadoValidacao<TDados> resultadoValidacao)
        {
            // A code set by the pipeline is kept together with its message unchanged. Without a
            // code, the message is placed inside the general E000A entry.
            if (resultadoValidacao.CodigoErro != null)
            {
                return Falha<T>(resultadoValidacao.CodigoErro, resultadoValidacao.Mensagem);
            }

            return Falha<T>(ErroDeValidacao, _ObterMensagemDeValidacao(resultadoValidacao.Mensagem));
        }

        /// A regra geral já tem código no catálogo (E000A); sem catálogo, é devolvida
        /// a mensagem da própria validação para não se perder o motivo da falha
        private static string _ObterMensagemDeValidacao(string mensagem)
        {
            try
            {
                return new ObterMensagemErro().Executar(
                    ErroDeValidacao,
                    new Dictionary<string, string> { ["%mensagem"] = mensagem });
            }
            catch (Exception e)
            {
                Log.Warn($"Catálogo de erros indisponível para o código {ErroDeValidacao}; devolvida a mensagem da própria validação: {e.Message}");
                // Unlike the Mensagem fallback, this returns the validation text without the code,
                // because the failure already carries ErroDeValidacao as its code.
                return mensagem;
            }
        }
    }
}
