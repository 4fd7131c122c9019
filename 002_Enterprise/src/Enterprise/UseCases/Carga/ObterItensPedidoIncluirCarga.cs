/*
 * Lists the items of an order that may be added to a given load, after checking the request
 * against the load, the user and the order. Executar runs a validation pipeline first and builds
 * the output only when every rule passes; any exception is turned into a failed ResultadoOperacao
 * instead of escaping. The load lookup, user lookup and item query are static delegate fields
 * wrapped with MemoizeOneArgument and Memoize. The validation rules and the output step call them
 * with the same tuples, so both see the same load, user and item data. Validation must run before
 * _ContinuarAposValidacoes, because that step uses the user data without a null check.
 */
using Enterprise.Models;
using System;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Validacoes;
using static Enterprise.Utils.Parametros.NucleoComercial.Empresa;
using System.Linq;
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases;
using Enterprise.Utils;
using M = Enterprise.UseCases.Carga.ObterItensPedidoIncluirCarga;

namespace Enterprise.UseCases.Carga
{
   /// <summary>
   /// Entry point for the use case through IObterItensPedidoIncluirCarga; holds no instance state,
   /// so every input is passed through each call.
   /// </summary>
   public class ObterItensPedidoIncluirCarga : IObterItensPedidoIncluirCarga
   {
      /// <summary>
      /// Returns a failure with the validation error, a success with the item list, or the result
      /// ObterResultadoOperacaoParaExcecao builds for an exception thrown by validation or
      /// querying.
      /// </summary>
      public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario) 
      {
         try
         {
            if (!_ExecutarValidacoes(input, dbContext, obterDadosUsuario, out ErroSistema erroSistema))
            {
               return ResultadoOperacao<Output>.Falha(erroSistema);
            }

            var output = _ContinuarAposValidacoes(input, dbContext, obterDadosUsuario);

            return ResultadoOperacao<Output>.Sucesso(output);
         }
         catch (Exception excecao)
         {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
         }
      }

      /// <summary>
      /// Builds the rules in order: input present, order and load numbers positive, user ID
      /// accepted, load exists, user exists, items exist, order not already on the load, same
      /// branch, load not routed, load not in maintenance. The branch, routing and maintenance
      /// rules read the load and user lookups directly, so they only hold values when the existence
      /// rules earlier in the chain passed.
      /// </summary>
      private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario, out ErroSistema erroSistema)
      {
         ResultadoValidacao<Input> validacoes = new PipelineValidacoes<Input>(input).Adicionar(
               p => p != null,

               "Dados de entrada inválidos."
            ).Adicionar(
               p => p.NumeroPedido > 0 && p.NumeroCarga > 0,

               "Informe o Número do Pedido e o Número da Carga."
            ).Adicionar(
               p => p.UsuarioOid > 7 || p.UsuarioOid == 1,

               p => $"ID [{  p.UsuarioOid  }] do usuário é inválido."
            ).Adicionar(
               p => _ObterDadosCarga(  (p.NumeroCarga, dbContext)  ) is not null,

               p => $"Carga [{  p.NumeroCarga  }] não encontrada."
            ).Adicionar(
               p => _ObterDadosUsuario(  (p.UsuarioOid, dbContext, obterDadosUsuario)  ) is not null,

               p => $"Usuário ID [{  p.UsuarioOid  }] não encontrado."
            ).Adicionar(
               p => {
                  // The user lookup is repeated here and null-checked because the item query needs
                  // the user's company to choose the product description.
                  var dadosUsuario = _ObterDadosUsuario(  (p.UsuarioOid, dbContext, obterDadosUsuario)  );
                  return dadosUsuario is not null && _ObterItensPedido(  (p.NumeroPedido, p.NumeroCarga, dadosUsuario, dbContext)  ).Count > 0;
               },

              $"Nenhum item encontrado para inclusão na carga."
            ).Adicionar(
               p => !_VerificarPedidoJaIncluidoCarga(input, dbContext, obterDadosUsuario),
                  
              $"Pedido já está na carga."
            ).Adicionar(
               p => 
               (
                  (
                     _ObterDadosCarga(  (p.NumeroCarga, dbContext)  ).CodigoFilial ==
                     _ObterDadosUsuario(  (p.UsuarioOid, dbContext, obterDadosUsuario)  ).CodigoFilial
                  )
               ),
                   
               p => $"Carga {  p.NumeroCarga  } não pertence à filial padrão do usuário."
            ).Adicionar(
               p => !_VerificarCargaRoteirizada(input, dbContext, obterDadosUsuario),
                  
               p => $"Carga roteirizada não pode ser alterada."
            ).Adicionar(
               p => _ObterDadosCarga(  (p.NumeroCarga, dbContext)  ).SituacaoManutencao == null,
                  
               p => _FormatarMensagemEmManutencao(  _ObterDadosCarga(  (p.NumeroCarga, dbContext)  )  )
            ).Executar();

         // Any failed rule becomes error E000A, with the pipeline's message passed to
         // ObterMensagemErro under the key %mensagem; on success the out parameter is set to null.
         if (!validacoes.DadosValidos)
         {
            erroSistema = new ErroSistema
            {
               CodigoErro = "E000A",
               Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{ {"%mensagem", validacoes.Mensagem} })
            };

            return false;
         }

         erroSistema = null;
         return true;
      }

      /// <summary>
      /// Runs only after validation, so the user lookup is expected to return a value here. The
      /// items returned are the same list the "items exist" and "already on load" rules checked.
      /// </summary>
      private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
      {
         var dadosUsuario = _ObterDadosUsuario(  (input.UsuarioOid, dbContext, obterDadosUsuario)  );

         var itens = _ObterItensPedido(  (input.NumeroPedido, input.NumeroCarga, dadosUsuario, dbContext)  );

         return new Output
         {
            Itens = itens,
         };
      }


      /// <summary>
      /// Only reached when SituacaoManutencao is not null, since the maintenance rule builds this
      /// message only after its null check fails.
      /// </summary>
      private static string _FormatarMensagemEmManutencao(DadosCarga dadosCarga)
      {
         // The first line already ends in '\r' and Join adds another, so the header is followed by
         // two carriage returns. A blank user is shown as "Sem Registro de Usuário". With no date,
         // an empty string is formatted instead, and the date format has no effect on a string, so
         // the date text is empty.
         var linhas = new string[]
         {
            $"A carga {dadosCarga.NumeroCarga} está em uso.\r",
            "Usuário: " + (!string.IsNullOrWhiteSpace(  dadosCarga.SituacaoManutencao.Usuario  ) ? dadosCarga.SituacaoManutencao.Usuario : "Sem Registro de Usuário"),
            "Estação: " + dadosCarga.SituacaoManutencao.Estacao,
            "Programa: " + dadosCarga.SituacaoManutencao.Programa,
            $"Data: {(dadosCarga.SituacaoManutencao.Data.HasValue ? (object)dadosCarga.SituacaoManutencao.Data : string.Empty),0:dd/MM/yyyy HH:mm:ss}"
         };

         return string.Join( '\r', linhas );
      }

      /// <summary>
      /// Request data: both numbers must be positive and the user ID must be 1 or greater than 7.
      /// For example, 5 is rejected and 8 passes.
      /// </summary>
      public record Input
      {
         public int NumeroPedido { get; set; }
         public int NumeroCarga { get; set; }
         public int UsuarioOid { get; set; }
      }

      public record Output
      {
         /// <summary>
         /// Sorted by NumeroItem; never empty when returned by Executar, because an empty list
         /// fails validation.
         /// </summary>
         public List<OutputItem> Itens { get; set; }
      }

      public record OutputItem
      {
         public string CodigoFilialPedido { get; set; }
         public int NumeroPedido { get; set; }
         public int NumeroItem { get; set; }
         public string CodigoProduto { get; set; }
         public decimal Quantidade { get; set; }
         public string Descricao { get; set; }
         public string TipoEntrega { get; set; }
         public string TipoEntregaDescricao { get; set; }
         public string CodigoFilialRetirada { get; set; }
         public DateTime? DataPrevisaoEntrega { get; set; }
         /// <summary>
         /// Nullable because it comes from an invoiced item that may be missing in the left join.
         /// </summary>
         public int? NumeroCarga { get; set; }
         public string CodigoCarga { get; set; }
         public int SituacaoConferencia { get; set; }
         public string SituacaoVenda { get; set; }
         public bool SimplesRemessa { get; set; }
      }

      /// <summary>
      /// Summary of one load built from its invoiced items joined to their order items.
      /// </summary>
      private record DadosCarga
      {
         public int NumeroCarga { get; set; }
         public string TipoEntrega { get; set; }
         /// <summary>
         /// Null when no invoiced item of the load has a maintenance status, which the maintenance
         /// rule treats as free to change.
         /// </summary>
         public DadosCargaSituacaoManutencao SituacaoManutencao { get; set; }
         public string CodigoFilial { get; set; }
         public bool CargaRoteirizada { get; set; }
      }

      private record DadosCargaSituacaoManutencao
      {
         public string Usuario { get; set; }
         public string Estacao { get; set; }
         public string Programa { get; set; }
         public DateTime? Data { get; set; }
      }

      /// <summary>
      /// Filters invoiced items to the requested load number and groups them by that number, so
      /// there is at most one group. It returns null when the load has no invoiced item matching an
      /// order item.
      /// </summary>
      private static readonly Func<(int, EnterpriseDBContext), DadosCarga> _ObterDadosCarga = new MemoizeOneArgument<(int, EnterpriseDBContext), DadosCarga>((p) =>
      {
         var (numeroCarga, dbContext) = p;

         return
         (
            from x in dbContext.ItensFaturados
            join y in dbContext.ItensPedidos on x.Item equals y.NumeroItem
            where x.NumeroCarga == numeroCarga
            group new { ItemFaturado = x, ItemPedido = y } by x.NumeroCarga into grp
            select new DadosCarga
            {
               // Delivery type and branch are taken from the first joined row, which the code
               // treats as representative of the whole load.
               NumeroCarga = grp.Key,
               TipoEntrega = grp.First().ItemPedido.TipoEntrega,
               SituacaoManutencao =  ( dbContext.ItensFaturados.Where  (  q => q.NumeroCarga == grp.Key  ).Where  (  p => !string.IsNullOrWhiteSpace(  p.SituacaoManutencao  ) ).OrderBy  (  p => p.Item  ).Select  (  q => new DadosCargaSituacaoManutencao
               {
                  Usuario = q.UsuarioAlterouSitucaoManutencao.TrimEnd(  ),
                  Estacao = q.EstacaoAlterouSitucaoManutencao.TrimEnd(  ),
                  Programa = q.ProgramaAlterouSitucaoManutencao.TrimEnd(  ),
                  Data = q.DataAlterouSitucaoManutencao,
               } ).FirstOrDefault(  ) ),
               CodigoFilial = grp.First().ItemFaturado.CodigoFilial,
               CargaRoteirizada = grp.Any(q => q.ItemFaturado.CargaRoteirizador > 0),
            }
         ).FirstOrDefault();
      }).Memoize();

      /// <summary>
      /// Left-joins each order item with at most one invoiced item with the same item number. The
      /// invoiced item only qualifies if the order item is unbilled (SituacaoFaturamento 0) or the
      /// invoiced item has no billing date. With no match, ItemFaturado is null and NumeroCarga
      /// stays null.
      /// </summary>
      private static readonly Func<(int, int, Usuario.ObterDadosUsuarioOutput, EnterpriseDBContext), List<OutputItem>> _ObterItensPedido = new MemoizeOneArgument<(int, int, Usuario.ObterDadosUsuarioOutput, EnterpriseDBContext), List<OutputItem>>((p) =>
      {
         // The load number is part of the tuple but is not used by the query below.
         var (numeroPedido, numeroCarga, dadosUsuario, dbContext) = p;

         // Read once before the query and used as a constant inside the projection.
         bool utilizarDescricaoLongaProdutos = _ObterParametroUtilizarDescricaoLongaProdutos(dadosUsuario.OidEmpresa, dbContext);

         // Keeps items of the requested order that have Reserva "S" and are either unbilled, or
         // have status 1, the SimplesRemessa flag and a ControleSimplesRemessa row for the item
         // whose NumeroOrdemRemessa is 0.
         return
         (
            from x in dbContext.ItensPedidos
            from y in dbContext.ItensFaturados
               .Where(q => q.Item == x.NumeroItem)
               .Where(q => x.SituacaoFaturamento == decimal.Zero || q.DataFaturamento == null)
               .Take(1)
               .DefaultIfEmpty()
            select new { ItemPedido = x, ItemFaturado = y }
         ).Where
         (
            p => p.ItemPedido.NumeroPedido == numeroPedido
         ).Where
         (
            p => (p.ItemPedido.SituacaoFaturamento == decimal.Zero) ||
            (
               (p.ItemPedido.SituacaoFaturamento == decimal.One) && p.ItemPedido.Complemento.SimplesRemessa &&
               dbContext.ControleSimplesRemessa.Where(q => q.ItemPedido == (int?)p.ItemPedido.NumeroItem).Any(q => q.NumeroOrdemRemessa == (int?)0)
            )
         ).Where
         (
            p => p.ItemPedido.Reserva == ("S")
         ).Select(p => new OutputItem
            {
               CodigoFilialPedido = p.ItemPedido.Pedido.Filial,
               NumeroPedido = p.ItemPedido.NumeroPedido,
               NumeroItem = p.ItemPedido.NumeroItem,
               CodigoProduto = p.ItemPedido.CodigoProduto,
               Quantidade = p.ItemPedido.Quantidade,

               Descricao = (utilizarDescricaoLongaProdutos ? p.ItemPedido.Produto.Complemento.DescricaoLonga : p.ItemPedido.Produto.DescricaoCurta).TrimEnd(),

               TipoEntrega = p.ItemPedido.TipoEntrega,

               TipoEntregaDescricao =
                  (p.ItemPedido.TipoEntrega == "C" ? "Caixa" :
                  (p.ItemPedido.TipoEntrega == "E" ? "Expedição" :
                  (p.ItemPedido.TipoEntrega == "F" ? "Futura" : "")
                  )),

               CodigoFilialRetirada = p.ItemPedido.CodigoFilialRetirada.TrimEnd(),

               DataPrevisaoEntrega = p.ItemPedido.DataPrevisaoEntrega,
               NumeroCarga = p.ItemFaturado.NumeroCarga,
               CodigoCarga = p.ItemPedido.CodigoCarga,
               SituacaoConferencia = p.ItemPedido.Pedido.SituacaoConferencia,
               SituacaoVenda = p.ItemPedido.Pedido.SituacaoVenda,
               SimplesRemessa = p.ItemPedido.Complemento.SimplesRemessa,
            }
         ).OrderBy
         (
            p => p.NumeroItem
         ).ToList();
      }).Memoize();

      /// <summary>
      /// Turns any non-success result from IObterDadosUsuario into null, so lookup errors show up
      /// as "user not found" in validation.
      /// </summary>
      private static readonly Func<(int, EnterpriseDBContext, IObterDadosUsuario), Usuario.ObterDadosUsuarioOutput> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext, IObterDadosUsuario), Usuario.ObterDadosUsuarioOutput>((input) =>
      {
         var (usuarioOid, dbContext, obterDadosUsuario) = input;

         var resultado = obterDadosUsuario.Executar(usuarioOid, dbContext);
         if (resultado.Status == StatusOperacao.SUCESSO)
         {
            return resultado.Resultado;
         }

         return null;
      }).Memoize();
   
      /// <summary>
      /// True only when the company parameter's value equals "S", ignoring case. A null output, a
      /// null value or any other text gives false.
      /// </summary>
      private static readonly Func<(int, EnterpriseDBContext), bool> _ObterParametroUtilizaIntegracaoRoteirizadorEntregas = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>((p) => 
      {
         var (empresaOid, dbContext) = p;

         var input = new Parametro.ObterParametroInput
         {
            NomeInterno = "UTILIZA_INTEGRACAO_ROTEIRIZADOR_ENTREGAS",
            OidItem = empresaOid,
         };

         var output = new Parametro.ObterParametros().Executar(input, dbContext, true).RBang();

         var texto = output?.Valor;

         if (texto is not null && string.Compare(texto, "S", ignoreCase: true) == 0)
         {
            return true;
         }

         return false;
      }).Memoize();

      /// <summary>
      /// Same "S" test as the previous parameter, for another parameter name.
      /// </summary>
      private static readonly Func<(int, EnterpriseDBContext), bool> _ObterParametroUtilizaRoteirizadorVinculadoTransportadora = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>((p) => 
      {
         var (empresaOid, dbContext) = p;

         var input = new Parametro.ObterParametroInput
         {
            NomeInterno = "UTILIZA_ROTEIRIZADOR_VINCULADO_TRANSPORTADORA",
            OidItem = empresaOid,
         };

         var output = new Parametro.ObterParametros().Executar(input, dbContext, true).RBang();

         var texto = output?.Valor;

         if (texto is not null && string.Compare(texto, "S", ignoreCase: true) == 0)
         {
            return true;
         }

         return false;
      }).Memoize();

      /// <summary>
      /// Returns false when the load, the user or the item list is missing. Otherwise it keeps the
      /// items whose TipoEntrega matches the load's, ignoring case. It returns true only if there
      /// is at least one such item and all of them already carry the requested load number.
      /// </summary>
      public bool _VerificarPedidoJaIncluidoCarga(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
      {
         bool resultado = false;

         var dadosCarga = _ObterDadosCarga(  (input.NumeroCarga, dbContext)  );
         if (dadosCarga is not null)
         {
            var dadosUsuario = _ObterDadosUsuario(  (input.UsuarioOid, dbContext, obterDadosUsuario)  );
            if (dadosUsuario is not null)
            {
               var itens = _ObterItensPedido(  (input.NumeroPedido, input.NumeroCarga, dadosUsuario, dbContext)  );
               if (itens is not null)
               {
                  // For example, a load of type E with items E, E, C: only the two E items count.
                  // If one of them has a null NumeroCarga, the result is false.
                  var itensPedido = itens.Where(  p => string.Compare(p.TipoEntrega, dadosCarga.TipoEntrega, ignoreCase: true) == 0  );
                  
                  resultado = itensPedido.Any(  ) && itensPedido.All(  p => p.NumeroCarga == input.NumeroCarga  );
               }
            }
         }
   
         return resultado;
      }

      /// <summary>
      /// Reports a routed load only when the user is found, OidFilial is greater than 7, and either
      /// routing parameter is "S" for that OidFilial. Otherwise it returns false without reading
      /// the load.
      /// </summary>
      public bool _VerificarCargaRoteirizada(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
      {
         bool resultado = false;

         var dadosUsuario = _ObterDadosUsuario(  (input.UsuarioOid, dbContext, obterDadosUsuario)  );
         if (dadosUsuario is not null && dadosUsuario.OidFilial > 7)
         {
            var empresaOid = dadosUsuario.OidFilial;

            if (_ObterParametroUtilizaIntegracaoRoteirizadorEntregas(  (empresaOid, dbContext)  ) || _ObterParametroUtilizaRoteirizadorVinculadoTransportadora(  (empresaOid, dbContext)  ))
            {
               // The load is read without a null check, relying on the load-exists rule earlier in
               // the pipeline.
               var dadosCarga = _ObterDadosCarga(  (input.NumeroCarga, dbContext)  );
               
               resultado = dadosCarga.CargaRoteirizada;
               
            }
            
         }
   
         return resultado;
      }

      /// <summary>
      /// Not wrapped like the other parameter lookups, so each call reads the parameter again. It
      /// is only called from inside the item query delegate, and it returns true only for a value
      /// of "S", ignoring case.
      /// </summary>
      private static bool _ObterParametroUtilizarDescricaoLongaProdutos(int empresaOid, EnterpriseDBContext dbContext)
      {
         var parametroInput = new Parametro.ObterParametroInput
         {
            NomeInterno = UTILIZAR_DESCRICAO_LONGA_PRODUTOS,
            OidItem = empresaOid,
         };

         var parametroOutput = new Parametro.ObterParametros().Executar(  parametroInput, dbContext, true  ).RBang();

         string valorTexto = parametroOutput?.Valor;
         if (valorTexto != null && string.Compare(valorTexto, "S", ignoreCase: true) == 0)
         {
            return true;
         }

         return false;
      }
   }
}
