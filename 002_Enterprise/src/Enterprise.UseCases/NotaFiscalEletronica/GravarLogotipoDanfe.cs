/*
 * Works out the DANFE logo for a note and stores it in its DadosNotaNfe row inside a transaction,
 * rolling back and returning an error result on any exception. For output notes the logo is the
 * branch's "LOGOTIPO_DANFE" parameter. For entry notes it is copied from the sale note that the
 * entry's items point back to.
 */
using System;
using System.Linq;

using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using GalraRo.Core;
namespace Enterprise.UseCases.NotaFiscalEletronica
{
	public class GravarLogotipoDanfe
	{
		public ResultadoOperacao<bool> Executar(int NumeroOrdem, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
		{
			try
			{
				transactionContext.BeginTransaction(dbContext);

				var resultado = new ResultadoOperacao<bool>
				{
					Status = StatusOperacao.SUCESSO,
					Resultado = _AtualizarCampo(NumeroOrdem, dbContext),
					Erro = null
				};

				transactionContext.Commit();
				return resultado;
			}
			catch (Exception e)
			{
				transactionContext.Rollback();
				return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
			}
		}

		private bool _AtualizarCampo(int NumeroOrdem, EnterpriseDBContext dbContext)
		{
			// Returns false only when no DadosNotaNfe row exists; any other miss gives an empty
			// logo, which is still saved over the previous value.
			var dadosNota = dbContext.DadosNotaNfe.FirstOrDefault(p => p.NumeroDeOrdem == NumeroOrdem);

			if (dadosNota == null)
			{
				return false;
			}
			string logotipo = "";
			// TipoNota 1 takes the output-note path, and every other value takes the entry-note
			// path.
			if (dadosNota.TipoNota == 1)
			{
				logotipo = _ObterLogotipoNotaSaida(NumeroOrdem, dbContext);
			}
			else
			{
				logotipo = _ObterLogotipoNotaEntrada(NumeroOrdem, dbContext);
			}

			dadosNota.LogoDanfe = logotipo;
			dbContext.SaveChanges();
			return true;
		}

		private string _ObterLogotipoNotaSaida(int NumeroOrdem, EnterpriseDBContext dbContext)
		{
			string logotipo = "";
			var notaFiscalSaida = (from p in dbContext.NotasFiscaisSaidas
								   where (p.NumeroOrdem == NumeroOrdem)
								   select p).FirstOrDefault();
			if (notaFiscalSaida != null)
			{
				string codigoFilial;
				// The branch comes from the linked order when NumeroPedido is above 7 and TPO does
				// not start with "9"; otherwise the note's own CodigoFilial is used.
				if (notaFiscalSaida.NumeroPedido > 7 && notaFiscalSaida.TPO.Substring(0, 1) != "9")
				{
					codigoFilial = _ObterFilialPedido(notaFiscalSaida.NumeroPedido, dbContext);
				}
				else
				{
					codigoFilial = notaFiscalSaida.CodigoFilial;
				}
				logotipo = _ObterLogotipoFilial(codigoFilial, dbContext);
			}
			return logotipo;
		}

		private string _ObterFilialPedido(int NumeroPedido, EnterpriseDBContext dbContext)
		{
			var resultado = (from p in dbContext.Pedidos
							 where (p.NumeroPedido == NumeroPedido)
							 select new
							 {
								 p.Filial
							 }).FirstOrDefault();
			if (resultado != null)
				return resultado.Filial;
			// An unknown order gives an empty branch code, so the later branch lookup is done with
			// "" instead.
			return "";
		}

		private string _ObterLogotipoFilial(string CodigoFilial, EnterpriseDBContext dbContext)
		{
			string resultado = "";
			var filial = (from p in dbContext.Filiais
						  where (p.CodigoFilial == CodigoFilial)
						  select p).FirstOrDefault();
			if (filial != null)
			{
				var parametroInput = new ObterParametroInput
				{
					NomeInterno = "LOGOTIPO_DANFE",
					OidItem = filial.Oid,
				};

				// Reads the parameter scoped to the branch's Oid; a null or empty value becomes
				// "", and any other value is trimmed.
				var consulta = new ObterParametros().Executar(parametroInput, dbContext, true);
				resultado = consulta.Resultado.Valor;
			}
			if (!String.IsNullOrEmpty(resultado))
			{
				return resultado.Trim();
			}
			else
			{
				return "";
			}
		}

		private string _ObterLogotipoNotaEntrada(int NumeroOrdem, EnterpriseDBContext dbContext)
		{
			string logotipo = "";
			var notaEntrada = (from p in dbContext.NotasFiscaisEntradas
							   where (p.NumeroOrdem == NumeroOrdem)
							   select p).FirstOrDefault();
			if (notaEntrada != null)
			{
				// Only entry notes whose TPO starts with "6" get a logo; every other entry note
				// keeps an empty one.
				if (notaEntrada.TPO.Substring(0, 1) == "6")
				{
					int numeroOrdemVenda = _CarregarNumeroOrdemDevolucao(NumeroOrdem, dbContext);
					logotipo = _CarregarLogotipoNotaVendaDevolvida(numeroOrdemVenda, dbContext);
				}
			}
			return logotipo;
		}

		private int _CarregarNumeroOrdemDevolucao(int NumeroOrdem, EnterpriseDBContext dbContext)
		{
			int retorno = 0;
			// Only the first matching item is read; with no item, 0 is returned and then used as
			// the sale order number.
			var itemNotaEntrada = (from p in dbContext.ItensNotasFiscaisEntradas
								   where (p.NumeroOrdem == NumeroOrdem)
								   select p).FirstOrDefault();
			if (itemNotaEntrada != null)
			{
				retorno = itemNotaEntrada.NumeroOrdemDevolucao;
			}

			return retorno;
		}

		private string _CarregarLogotipoNotaVendaDevolvida(int NumeroOrdem, EnterpriseDBContext dbContext)
		{
			string retorno = "";
			var notaFiscalSaida = (from p in dbContext.NotasFiscaisSaidas
								   where (p.NumeroOrdem == NumeroOrdem)
								   select p).FirstOrDefault();
			if (notaFiscalSaida != null)
			{
				// The logo is copied only when the sale note's ModeloNF is "55", and it comes from
				// that note's own DadosNotaNfe row.
				if (notaFiscalSaida.ModeloNF == "55")
				{
					var dadosNota = (from p in dbContext.DadosNotaNfe
									 where (p.NumeroDeOrdem == notaFiscalSaida.NumeroOrdem)
									 select p).FirstOrDefault();
					if (dadosNota != null)
					{
						retorno = String.IsNullOrEmpty(dadosNota.LogoDanfe) ? "" : dadosNota.LogoDanfe.Trim();
					}
				}
			}
			return retorno;
		}
	}
}
