/*
 * Holds one flat set of product values as a record with public setters and no logic of its own, so
 * every value is filled in and read by other code. String properties start as null unless
 * assigned. Non-nullable numbers and flags start at zero or false, while nullable ones start at
 * null.
 */
using System;

namespace Enterprise.UseCases.ETL.Contratos;
/// <summary>
/// Record equality compares every property, and strings compare case-sensitively, so two instances
/// are equal only if all fields match. The setters allow changes after creation, which alters the
/// hash code, so an instance should not be changed while it sits in a hash-based collection.
/// </summary>
public record ProdutoETLOutput
{
  public string IdentificadorProdutoOrigem { get; set; }     
  public string CodigoProduto { get; set; }                  
  public string ClasseProduto { get; set; }                  
  public string DescricaoCurta { get; set; }                 
  public string Referencia { get; set; }                     
  /// <summary>
  /// Null here is distinct from 0, unlike the non-nullable ints further down.
  /// </summary>
  public int? OidFornecedor { get; set; }                    
  public string Modelo { get; set; }                         
  public string Tipo { get; set; }                           
  public string Serie { get; set; }                          
  public int? OidDisponibilidade { get; set; }               
  public string Unidade1 { get; set; }                       
  public string Unidade2 { get; set; }                       
  public string Unidade3 { get; set; }                       
  /// <summary>
  /// If this is never assigned, it reads as 0, which looks the same as an explicit zero.
  /// </summary>
  public decimal FatorConversao { get; set; }                
  public decimal FatorConversao3 { get; set; }               
  public decimal PrecoVenda { get; set; }                    
  /// <summary>
  /// Null means no date was given, not DateTime.MinValue.
  /// </summary>
  public DateTime? DataCadastro { get; set; }                  
  public decimal PesoUnitario { get; set; }                  
  public decimal? MargemLucro { get; set; }                  
  public string CodigoMensagem { get; set; }                 
  public string CodigoClassificacaoFiscal { get; set; }      
  public decimal? PercentualBaseICMS { get; set; }           
  public decimal? AliquotaPis { get; set; }                  
  public decimal? AliquotaCofins { get; set; }               
  public string Origem { get; set; }                         
  public string CodigoNCM { get; set; }                      
  public string CodigoComprador { get; set; }                
  public string Status { get; set; }                         
  public string Status2 { get; set; }                        
  public string Status3 { get; set; }                        
  public string Status4 { get; set; }                        
  public string Status5 { get; set; }                        
  /// <summary>
  /// Defaults to 0 when unset.
  /// </summary>
  public int TipoEtiqueta { get; set; }                      
  /// <summary>
  /// These two flags have three states (null, true, false), while Bloqueado below has only two and
  /// defaults to false.
  /// </summary>
  public bool? VendaSemQuantidadeDisponivel { get; set; }    
  public bool? ConfereProduto { get; set; }                  
  public bool Bloqueado { get; set; }                        
  public string DigitoVerificador { get; set; }              
  public string DescricaoLonga { get; set; }                 
  public string CodigoProdutoNoFabricante { get; set; }      
  public bool? BloqueiaCadastroECommerce { get; set; }       
  public string UnidadePreferencialCompra { get; set; }      
  public decimal? PesoBruto { get; set; }                    
  public decimal? VendaMinima { get; set; }                  
  public string CodigoCEST { get; set; }                     
  public string CodigoBeneficioFiscal { get; set; }          
  public string CodigoFilialRetiradaPreferencial { get; set; }
  public int? OidFilialRetiraDefault { get; set; }           
  public string TipoEntrega { get; set; }                    
  public int DigitarQuantidadeItensNoCaixa { get; set; }     
  public int? OidSistemaTintometrico { get; set; }           
  public string TipoComponenteTintometrico { get; set; }     
  public int? CodigoComponenteTintometrico { get; set; }     
  public int? CodigoEmbalagemTintometrico { get; set; }      
  public int? CodigoColecaoTintometrico { get; set; }        
  public string TextoTecnico { get; set; }                   
  public bool? VendidoNoSite { get; set; }                   
  /// <summary>
  /// Defaults to 0 when unset, so a consumer cannot tell a missing value from an explicit 0.
  /// </summary>
  public int MetodoCalculoFrete { get; set; }                
}
