/*
 * Fetches one tax classification by its code and returns its header fields, its tax situation with
 * description, all of its detail rows, and the CBS and IBS reduction percentages from the detail
 * row in force at the current time. Executar first replaces null input and runs a validation
 * pipeline. The code must be longer than five characters and must exist. If validation fails, the
 * result carries error E000A with the pipeline message inserted; otherwise the output is
 * assembled. The classification lookup is used both by validation and by the assembly step, and
 * exceptions anywhere become an error result.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.ClassificacaoTributaria
{
    public class ObterClassificacaoTributaria
    {
        /// <summary>
        /// Substitutes for null validity dates, so a missing start or end date is treated as an
        /// open bound.
        /// </summary>
        static DateTime _DataMinima = new DateTime(1900,1,1);
        static DateTime _DataMaxima = new DateTime(2400,1,1);

        /// <summary>
        /// Returns null when no row matches; the extra comparison also rejects a row whose Codigo
        /// is not exactly equal, using C# ordinal string equality, to the requested code.
        /// </summary>
        Func<string,EnterpriseDBContext,Models.ClassificacaoTributaria> _ObterClassificacaoTributaria = new Memoize<string,EnterpriseDBContext,Models.ClassificacaoTributaria>((string codigo, EnterpriseDBContext dbContext)=>
            {
                Models.ClassificacaoTributaria registro = dbContext.ClassificacoesTributarias.Where(x=> x.Codigo == codigo).FirstOrDefault();
                if(registro == null || registro.Codigo != codigo)
                {
                    return null;
                }                
                return registro;
            }
        )._();

        Func<string,EnterpriseDBContext,List<ClassificacaoTributariaDetalheOutPut>> _ObterItensClassificacaoTributaria = new Memoize<string,EnterpriseDBContext,List<ClassificacaoTributariaDetalheOutPut>>((string codigo, EnterpriseDBContext dbContext)=>
            {
                // Projects every detail row for the code. The updater's name is resolved from
                // Usuarios by Oid and is null when no user matches.
                List<ClassificacaoTributariaDetalheOutPut> lista = dbContext.ClassificacaoTributariaDetalhes.Where(x=> x.Codigo == codigo).Select(x=> new ClassificacaoTributariaDetalheOutPut()
                                                                        {
                                                                            Id = x.Id,
                                                                            PercentualReducaoCBS = x.PercentualReducaoCBS,
                                                                            PercentualReducaoIBS = x.PercentualReducaoIBS,
                                                                            DataInicioVigencia = x.DataInicioVigencia,
                                                                            DataFimVigencia = x.DataFimVigencia,
                                                                            AtualizadoEm = x.AtualizadoEm,
                                                                            AtualizadoPorOid = x.AtualizadoPor,
                                                                            AtualizadoPorNome = dbContext.Usuarios.Where(u=> u.Oid == x.AtualizadoPor).Select(u=> u.Nome).FirstOrDefault()
                                                                        }).ToList();
                return lista;
            }
        )._();

        public ResultadoOperacao<ObterClassificacaoTributariaOutput> Executar(ObterClassificacaoTributariaInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                // Null input becomes an empty input, so validation reports a missing code instead
                // of throwing.
                input = input ?? new ObterClassificacaoTributariaInput();        
                
                // The pipeline message is what gets substituted for %mensagem in the E000A error
                // text.
                ResultadoValidacao<ObterClassificacaoTributariaInput> resultadoValidacoes = _ExecutarValidacoes(input, dbContext);

                return resultadoValidacoes.DadosValidos
                    ? _ContinuarAposValidacoes(input, dbContext)
                    : new ResultadoOperacao<ObterClassificacaoTributariaOutput>()
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema()
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>(){{"%mensagem", resultadoValidacoes.Mensagem}})
                            }
                        };
            }
            catch(Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<ObterClassificacaoTributariaOutput>.Obter(excecao);
            }
        }        

        /// <summary>
        /// Null Codigo counts as empty; for example, "12345" fails the length rule while "123456"
        /// passes it and goes on to the existence check.
        /// </summary>
        public ResultadoValidacao<ObterClassificacaoTributariaInput> _ExecutarValidacoes(ObterClassificacaoTributariaInput filtros, EnterpriseDBContext dbContext)
        {          
            return new PipelineValidacoes<ObterClassificacaoTributariaInput>(filtros)
                        .Adicionar(r=> (r.Codigo??"").Length > 5, "Informe o código da classificação tributária com todos os caracteres")
                        .Adicionar(r=> _ObterClassificacaoTributaria(r.Codigo, dbContext) != null, "Classificação Tributária não cadastrada")
                        .Executar();
        }        

        private ResultadoOperacao<ObterClassificacaoTributariaOutput> _ContinuarAposValidacoes(ObterClassificacaoTributariaInput input, EnterpriseDBContext dbContext)
        {
            // Relies on validation having confirmed the record exists; the fields of registro
            // below are read without a null check.
            var registro = _ObterClassificacaoTributaria(input.Codigo, dbContext);
            var itens = _ObterItensClassificacaoTributaria(input.Codigo, dbContext);
            // Picks the first detail row whose window contains now. For example, a row with both
            // dates null spans 1900 to 2400 and therefore matches.
            var dadosReformaTributaria = itens != null ? itens.Where(x=> (x.DataInicioVigencia??_DataMinima) <= DateTime.Now && (x.DataFimVigencia??_DataMaxima) >= DateTime.Now).FirstOrDefault() : null;
            // Descricao is null when no situation row has the classification's
            // CodigoSituacaoTributaria.
            SituacaoTributaria? situacaoTributaria = new SituacaoTributaria(){ Codigo = registro.CodigoSituacaoTributaria, Descricao = dbContext.SituacoesTributarias.Where(x=> x.Codigo == registro.CodigoSituacaoTributaria).Select(x=> x.Descricao).FirstOrDefault()};
            // Both percentages fall back to 0 when no detail row is currently in force, while the
            // full item list is still returned.
            return new ResultadoOperacao<ObterClassificacaoTributariaOutput>()
            {
                Resultado = new ObterClassificacaoTributariaOutput()
                {
                    ClassificacaoTributariaDetalhes = itens,
                    SituacaoTributaria = situacaoTributaria,
                    Codigo = registro.Codigo,
                    CodigoSituacaoTributaria = registro.CodigoSituacaoTributaria,
                    Descricao = registro.Descricao,
                    PercentualReducaoCBS = dadosReformaTributaria != null ? dadosReformaTributaria.PercentualReducaoCBS : 0,
                    PercentualReducaoIBS = dadosReformaTributaria != null ? dadosReformaTributaria.PercentualReducaoIBS : 0,
                    AtualizadoEm = registro.AtualizadoEm,
                    AtualizadoPor = registro.AtualizadoPor
                },                
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }

    /// <summary>
    /// Codigo must hold the full classification code, more than five characters, to pass
    /// validation.
    /// </summary>
    public record ObterClassificacaoTributariaInput()
    {
        public string Codigo {get;set;}
    }
}
