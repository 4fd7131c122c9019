using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB;

namespace Enterprise.UseCases.Tintometrico
{
    //Classe principal, que recebe os dados iniciais da execução
    public class ObterEmbalagensTintas    {
        //Entrada de dados já tratada
        public ResultadoOperacao<EmbalagemTintaOutput> Executar
        (int OidCategoriaTintometrico, EnterpriseDBContext dbContext)
        {
            try
            {
                //Primeiro passo, executar as validações
                var resValidacao = _ExecutarValidacoes(OidCategoriaTintometrico); 

                //Prepara o resultado conforme o resultado da validação
                ResultadoOperacao<EmbalagemTintaOutput> res;

                if (resValidacao.DadosValidos)
                {
                    //Dados de entrada válidos
                    res = _ContinuarAposValidacoes(OidCategoriaTintometrico, dbContext);
                }
                else
                {
                    //Dados de entrada inválidos
                    res = new ResultadoOperacao<EmbalagemTintaOutput>();
                    res.Resultado = null;
                    res.Status = StatusOperacao.ERRO;

                    // E000A is returned for every validation failure, with the pipeline's message
                    // substituted for the %mensagem placeholder.
                    res.Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{ {"%mensagem", resValidacao.Mensagem}})
                    };
                }

                return res;
            }
            //Se ocorreu alguma exceção durante a operação, tratá-la aqui
            catch (Exception oErro)
            {
                // Any exception, including database errors, becomes an error result here and never
                // propagates to the caller.
                return ObterResultadoOperacaoParaExcecao<EmbalagemTintaOutput>.Obter(oErro);
            }
        }

        //Etapa de validações
        public ResultadoValidacao<string> _ExecutarValidacoes
        (int OidCategoriaTintometrico)
        {
            return
            new PipelineValidacoes<string>(null) 
                .Adicionar(_ => OidCategoriaTintometrico >= 7, "Oid Categoria Tintométrico deve ser informado")
                .Executar();
        }

        //Se a entrada de dados for válida, continuar a operação
        public ResultadoOperacao<EmbalagemTintaOutput> _ContinuarAposValidacoes
        (int OidCategoriaTintometrico, EnterpriseDBContext dbContext)
        {
            var DadosEmbalagem = new List<EmbalagemTintaOutputItem>();
            
            //Acessa o banco e obtém as informações
            DadosEmbalagem = _ListarDadosEmbalagem(OidCategoriaTintometrico, dbContext);

            return new ResultadoOperacao<EmbalagemTintaOutput>
            {
                Resultado = new EmbalagemTintaOutput
                {
                    DadosEmbalagem = DadosEmbalagem
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO

            };
        }

        //Lista com todas as Embalagens disponíveis
        public List<EmbalagemTintaOutputItem> _ListarDadosEmbalagem
        (int OidCategoriaTintometrico, EnterpriseDBContext dbContext)
        {
            var DadosEmbalagem = new List<EmbalagemTintaOutputItem>();

            // Only packagings of the requested system are returned, ordered by CodigoEmbalagem so
            // the output order is stable.
            var listaEmbalagem = dbContext.EmbalagensTintas
                .Where(a => a.SistemaTintometrico == OidCategoriaTintometrico)
                .OrderBy(a => a.CodigoEmbalagem).ToList();

            // With no matching rows the method returns an empty list, never null.
            if (listaEmbalagem.Count > 0)
            {
                //Se a lista não está vazia montar a lista de Embalagens
                foreach (var Embalagem in listaEmbalagem)
                {
                    EmbalagemTintaOutputItem EmbalagemItem = new()
                    {
                        CodigoEmbalagem = Embalagem.CodigoEmbalagem,
                        NomeEmbalagem = Embalagem.NomeEmbalagem,
                        SistemaTintometrico = Embalagem.SistemaTintometrico,
                        CodigoEmbalagemExterno = Embalagem.CodigoEmbalagemExterno,
                        Capacidade = Embalagem.Capacidade
                    };

                    DadosEmbalagem.Add(EmbalagemItem);
                }
            }

            return DadosEmbalagem;
        }
    }
    //Saída em JSON - Embalagem da Tinta
    public record EmbalagemTintaOutput
    {
        public List<EmbalagemTintaOutputItem>? DadosEmbalagem { get; set; }
    }

    public record EmbalagemTintaOutputItem
    {
        public int? CodigoEmbalagem { get; set; }
        public string? NomeEmbalagem {get; set;}
        public int? SistemaTintometrico {get; set;}
        public string? CodigoEmbalagemExterno { get; set; }
        public decimal? Capacidade {get; set;}
    }    
}
