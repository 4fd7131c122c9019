/*
 * Runs the core average-cost rejection use case on behalf of a Fox caller and returns its outcome
 * as a Fox result. Each loosely typed argument becomes a nullable filter, with DBNull.Value read
 * as "no filter". The use case runs against a database context chosen by the testeUnitario flag.
 * On success, each returned item is flattened into a CursorPlanilha row, and the rows are
 * converted into a Fox cursor. Any exception becomes an exception result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Fox;
using System.Linq;
using Enterprise.UseCases.CustoMedio;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.CustoMedio
{
    public class ObterNotasFiscaisComRejeicaoCustoMedioExportacaoPlanilha
    {
        /// <summary>
        /// Row shape handed to ConverterListaParaCursorFox; some properties are renamed from the
        /// item fields they take, such as Inconsistencia from Motivo and Situacao from
        /// SituacaoDescricao.
        /// </summary>
        private record CursorPlanilha
        {
            public int NumeroOrdem {get; set;}
            
            public string Filial {get; set;}
            
            /// <summary>
            /// Data e hora da rejeição
            /// </summary>
            public System.DateTime? DataHora {get; set;}
            
            public string NotaFiscal {get; set;}
            
            public string Tipo {get; set;}
            
            public System.DateTime? DataNota {get; set;}
            
            public string Tpo {get; set;}
            
            public string CodigoNomeTpo {get; set;}
            
            public string Fornecedor {get; set;}
            
            public decimal ValorContabil {get; set;}
            
            public string Inconsistencia {get; set;}
            
            public string Situacao {get; set;}
            
            public string Item {get; set;}
            
            public string Produto {get; set;}
            
            public string Descricao {get; set;}
            
            public decimal Quantidade {get; set;}
            
            public string Unidade {get; set;}
            
            public decimal Preco {get; set;}
            
            public string Cst {get; set;}
            
            /// <summary>
            /// Holds the item's nullable boolean as an integer flag: 1 when it is true, 0 when it
            /// is false or null.
            /// </summary>
            public int AtualizacaoCusto {get; set;}
            
            public decimal? Custo {get; set;}
            
            public decimal? IcmsCusto {get; set;}
            
            public string Historico {get; set;}
            
            public string Usuario {get; set;}
        }
    
        public ResultadoOperacaoFox Executar(object dataInicial, object dataFinal, object situacao, object codigoMotivo, bool testeUnitario)
        {
            try
            {
                // The context is disposed when the using block ends, so the use case call and the
                // cursor conversion both happen inside it.
                using (var dbContext = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new Enterprise.UseCases.CustoMedio.ObterNotasFiscaisComRejeicaoCustoMedioExportacaoPlanilha();
                
                    // DBNull.Value becomes a null filter; any other value is unboxed directly, so
                    // a boxed value of another type (a string for dataInicial, for example) throws
                    // InvalidCastException, which the catch below turns into an exception result.
                    var input = new Enterprise.UseCases.CustoMedio.ObterNotasFiscaisComRejeicaoCustoMedioExportacaoPlanilha.Input
                    {
                        DataInicial = dataInicial == System.DBNull.Value? null: (System.DateTime?)dataInicial,
                        DataFinal = dataFinal == System.DBNull.Value? null: (System.DateTime?)dataFinal,
                        Situacao = situacao == System.DBNull.Value? null: (SituacaoRejeicaoCustoOnline?)situacao,
                        CodigoMotivo = codigoMotivo == System.DBNull.Value? null: (CodigoMotivoRejeicaoCustoMedio?)codigoMotivo,
                    };
                
                    var resultado = useCase.Executar(input, dbContext);

                    // Status and Erro are copied whatever the outcome; Resultado is filled only on
                    // SUCESSO and is otherwise left unset.
                    var resultadoFox = new ResultadoOperacaoFox {Status = resultado.Status, Erro = resultado.Erro};

                    if (resultado.Status == StatusOperacao.SUCESSO){ 
                        // CustoMedioAtualizado == true maps true to 1 and both false and null to
                        // 0.
                        resultadoFox.Resultado = CursorFox.ConverterListaParaCursorFox<CursorPlanilha>(
                            resultado.Resultado.Itens.Select(p => new CursorPlanilha {
                                Filial = p.CodigoFilial ,
			DataHora = p.DataHoraRejeicao ,
			NumeroOrdem = p.NumeroOrdem ,
			NotaFiscal = p.NotaFiscal ,
			Tipo = p.Tipo ,
			DataNota = p.DataNotaFiscal ,
			Tpo = p.Tpo ,
			CodigoNomeTpo = p.CodigoNomeTpo ,
			Fornecedor = p.Fornecedor ,
			ValorContabil = p.ValorContabil ,
			Inconsistencia = p.Motivo ,
			Situacao = p.SituacaoDescricao ,
			Item = p.Item ,
			Produto = p.CodigoProduto ,
			Descricao = p.Descricao ,
			Quantidade = p.Quantidade ,
			Unidade = p.Unidade ,
			Preco = p.Preco ,
			Cst = p.Cst ,
			AtualizacaoCusto = (p.CustoMedioAtualizado == true) ? 1 : 0 ,
			Custo = p.ValorCustoMedioAtualizado ,
			IcmsCusto = p.ValorICMSCustoMedioAtualizado ,
			Historico = p.Historico ,
			Usuario = p.Usuario 
                            })
                        );
                    }
                    return resultadoFox;
                }
            } 
            catch (System.Exception exception)
            {
                // Covers failures from the casts, the context, the use case and the conversion
                // alike.
                return Enterprise.Fox.ResultadoOperacaoFox.ObterResultadoExcecao(exception);            
            }
        }   
    }
}
