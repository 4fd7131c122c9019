/*
 * Returns the paint components of one tinting system whose type occurs in a caller-supplied
 * string. Executar validates both inputs through _ExecutarValidacoes and, only when they pass,
 * calls _ContinuarAposValidacoes, which queries dbContext via _ListarDadosComponente and wraps the
 * mapped rows in a SUCESSO result. Invalid input produces an ERRO result with code E000A carrying
 * the validation message. Exceptions raised along the way are converted by
 * ObterResultadoOperacaoParaExcecao and returned as a result instead of propagating.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB;

namespace Enterprise.UseCases.Tintometrico
{
    //Classe principal, que recebe os dados iniciais da execução
    public class ObterComponentesTinta    {
        //Entrada de dados já tratada
        public ResultadoOperacao<ComponenteTintaOutput> Executar
        (int OidCategoriaTintometrico, string ListaTipoComponente, EnterpriseDBContext dbContext)
        {
            // Validation also runs inside this try, so an exception thrown while checking the
            // inputs reaches the catch below as well.
            try
            {
                //Primeiro passo, executar as validações
                var resValidacao = _ExecutarValidacoes(OidCategoriaTintometrico, ListaTipoComponente); 

                //Prepara o resultado conforme o resultado da validação
                ResultadoOperacao<ComponenteTintaOutput> res;

                if (resValidacao.DadosValidos)
                {
                    //Dados de entrada válidos
                    res = _ContinuarAposValidacoes(OidCategoriaTintometrico, ListaTipoComponente, dbContext);
                }
                else
                {
                    //Dados de entrada inválidos
                    res = new ResultadoOperacao<ComponenteTintaOutput>();
                    res.Resultado = null;
                    res.Status = StatusOperacao.ERRO;

                    // The validation message is passed as the %mensagem value for the text that
                    // ObterMensagemErro builds for E000A.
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
                return ObterResultadoOperacaoParaExcecao<ComponenteTintaOutput>.Obter(oErro);
            }
        }

        //Etapa de validações
        public ResultadoValidacao<string> _ExecutarValidacoes
        (int OidCategoriaTintometrico, string ListaTipoComponente)
        {
            // Both rules must hold: an OidCategoriaTintometrico below 7 (for example 0 or 6)
            // fails, and so does an empty ListaTipoComponente. The lambdas ignore their argument
            // and test the captured parameters directly.
            return
            new PipelineValidacoes<string>(null) 
                .Adicionar(_ => OidCategoriaTintometrico >= 7, "Oid Sistema Tintométrico deve ser informado")
                .Adicionar(_ => ListaTipoComponente.Length > 0, "Tipo de Componente deve ser informado")
                .Executar();
        }

        //Se a entrada de dados for válida, continuar a operação
        public ResultadoOperacao<ComponenteTintaOutput> _ContinuarAposValidacoes
        (int OidCategoriaTintometrico, string ListaTipoComponente, EnterpriseDBContext dbContext)
        {
            var DadosComponente = new List<ComponenteTintaOutputItem>();
            
            //Acessa o banco e obtém as informações
            DadosComponente = _ListarDadosComponente(OidCategoriaTintometrico, ListaTipoComponente, dbContext);

            return new ResultadoOperacao<ComponenteTintaOutput>
            {
                Resultado = new ComponenteTintaOutput
                {
                    DadosComponente = DadosComponente
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO

            };
        }

        //Lista com todos os Componentes disponíveis
        public List<ComponenteTintaOutputItem> _ListarDadosComponente
        (int OidCategoriaTintometrico, string ListaTipoComponente, EnterpriseDBContext dbContext)
        {
            var DadosComponente = new List<ComponenteTintaOutputItem>();

            // A component matches when its trimmed TipoComponente occurs anywhere inside
            // ListaTipoComponente as a substring. With ListaTipoComponente "AB,C", the types "AB",
            // "B" and "C" all match. Matching rows are sorted by CodigoComponente.
            var listaComponente = dbContext.ComponenteDasTintas
                .Where(t => (t.SistemaTintometrico == OidCategoriaTintometrico) && (ListaTipoComponente.IndexOf(t.TipoComponente.Trim()) != -1))
                .OrderBy(t => t.CodigoComponente).ToList();

            // With no matches the method returns an empty list rather than null, so a success
            // result always carries a list.
            if (listaComponente.Count() > 0)
            {
                //Se a lista não está vazia montar a lista de Componentes
                foreach (var Componente in listaComponente)
                {
                    // Each entity is copied field by field. ExigeFundoLoc becomes 1 only when it
                    // equals true, and any other value becomes 0.
                    ComponenteTintaOutputItem ComponenteItem = new()
                    {
                        CodigoComponente = Componente.CodigoComponente,
                        NomeComponente = Componente.NomeComponente,
                        SistemaTintometrico = Componente.SistemaTintometrico,
                        CodigoComponenteExterno = Componente.CodigoComponenteExterno,
                        TipoComponente = Componente.TipoComponente,
                        ExigeFundoLoc = Componente.ExigeFundoLoc == true ? 1 : 0
                    };

                    DadosComponente.Add(ComponenteItem);
                }
            }
            return DadosComponente;
       }
    }
    //Saída em JSON - Componente da Tinta
    public record ComponenteTintaOutput
    {
        /// <summary>
        /// Declared nullable, but the success path always sets it. On error, the whole Resultado is
        /// null instead.
        /// </summary>
        public List<ComponenteTintaOutputItem>? DadosComponente {get; set;}

    }
    /// <summary>
    /// One output row for each matching component. ExigeFundoLoc is carried as an int flag of 1 or
    /// 0.
    /// </summary>
    public record ComponenteTintaOutputItem
    {
        public int? CodigoComponente {get; set;}
        public string? NomeComponente {get; set;}
        public int? SistemaTintometrico {get; set;}
        public string? CodigoComponenteExterno {get; set;}
        public string? TipoComponente {get; set;}
        public int? ExigeFundoLoc {get; set;}
    }    
}
