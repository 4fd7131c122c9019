/*
 * Produces a PDF report for a work phase by handing the whole input record, as report data, to the
 * generic template-based PDF generator with a fixed template name and a file prefix built from the
 * phase id. It then maps the generator's result into this use case's output type, and turns any
 * exception into an operation result.
 */
using System;

using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc.Rendering;

using Microsoft.AspNetCore.Hosting;

using Enterprise.Utils;



using Microsoft.EntityFrameworkCore;



using Enterprise.Models;
using Enterprise.UseCases.Relatorios;
using Enterprise.UseCases.FaseObra;

using GalraRo.OpenXml;
using DocumentFormat.OpenXml.Office2016.Drawing.ChartDrawing;

namespace Enterprise.UseCases.FaseObra;
/// <summary>
/// The whole record goes to the generator as ReportData.Data, so every property here is part of the
/// report's data.
/// </summary>
public record GerarRelatorioFaseObraInput() {
public string NomeUsuario { get; set; }
public string Empresa { get; set; }
public string Filial { get; set; }
public int IdFaseObra {get;set;}
public string DataAtual { get; set; }
public string Nome { get; set; }
public string Ativo { get; set; }
}

public record GerarRelatorioFaseObraOutput() {
public string EnderecoArquivoDocGerado{get;set;}
public byte[] BytesRelatorio{get;set;}
}

public class GerarRelatorioFaseObraPDF {
public ResultadoOperacao<GerarRelatorioFaseObraOutput> Executar(GerarRelatorioFaseObraInput input){//recupera o bytes do documento gerado no input para gerar pdf
 try {

 var nomeTemplate = "template_fase_obra.docx";
 // Output file prefix: for example, IdFaseObra 7 gives "fase_obra-7".
 var prefixoArquivoPara_Geracao = $"fase_obra-{input.IdFaseObra}";


 var resultadoGeracaoRelatorio = new GerarRelatorioBaseadoEmTemplatePDF().Executar(new GerarRelatorioBaseadoEmTemplateInput() { 
                  NomeTemplate = nomeTemplate,
                  PrefixoArquivoSaida = prefixoArquivoPara_Geracao,
                  Dados = new ReportData() { Data = input }
                });

                //preenchendo o resultado da operação
                return resultadoGeracaoRelatorio.PipeResultado((resultadoGeracaoRelatorio) => {
                // Copies both the bytes and the file location from the generic generator's result
                // into a success result with no error.
                return new ResultadoOperacao<GerarRelatorioFaseObraOutput>() {
                        Erro = null, 
                        Status = StatusOperacao.SUCESSO,
                        Resultado = new GerarRelatorioFaseObraOutput(){
                           BytesRelatorio = resultadoGeracaoRelatorio.Resultado.BytesRelatorio,
                           EnderecoArquivoDocGerado = resultadoGeracaoRelatorio.Resultado.EnderecoArquivoDocGerado
                        }
                    }; 
                });        

     
 } catch (Exception ex) {
  // Exceptions thrown during generation or mapping come back as a result object rather than
  // propagating to the caller.
  return ObterResultadoOperacaoParaExcecao<GerarRelatorioFaseObraOutput>.Obter(ex);
 }
}
}
