/*
 * Generates the PDF of a DANFE for one note, identified by NumOrd, and returns its bytes. Executar
 * first runs a validation pipeline on the input and the database, then routes by model. Models
 * that GerarDanfeNt2026010Pdf supports go to that use case. Retrato is handled here through
 * DanfeRetratoDataSet, Paisagem and FrenteVerso go to their own use cases, and the simplified
 * model is handled here too. The local paths fill a Jasper report from a dataset and then ask the
 * caller's Input.Renderizador to export that filled report as PDF.
 */
using System;
using System.IO;
using System.Linq;
using Enterprise.Datasets.Danfe;
using Enterprise.UseCases.Relatorios;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    // Gera o PDF do DANFE: monta os datasets a partir do banco e os entrega ao Jasper, que preenche o
    // relatório; o motor de renderização entra como porta (IRenderizadorDeRelatorio), entregue pelo
    // chamador, e o UseCase devolve os bytes do PDF.
    //
    // Frente/verso sem a imagem do verso (parâmetro CAMINHO_ARQ_INFO_VERSO_DANFE) é um erro de
    // validação, com o motivo específico para o usuário resolver na origem.

    public class GerarDanfePdf
    {
        public record Input
        {
            /// <summary>
            /// Must be greater than zero, and the note must exist according to
            /// ConsultasDanfe.NotaExiste, or validation fails.
            /// </summary>
            public int NumOrd { get; set; }

            public ModeloDanfe Modelo { get; set; }

            /// <summary>
            /// Must be greater than zero; it is passed to the dataset constructors together with
            /// NumOrd.
            /// </summary>
            public int FilialOid { get; set; }

            public int CasasDecimaisQuantidade { get; set; }

            public int CasasDecimaisValorUnitario { get; set; }

            public byte[] Logotipo { get; set; }

            public int TipoLogotipo { get; set; }

            public bool DestacarDescontoPorItem { get; set; }

            /// <summary>
            /// Required only when the model resolves to FrenteVerso; the path must be non-blank and
            /// File.Exists must find it at validation time.
            /// </summary>
            public string CaminhoImagemVerso { get; set; }

            public string Origem { get; set; }

            public int UsuarioOid { get; set; }

            public decimal AjusteMargemInferiorCm { get; set; }

            public bool PreDanfe { get; set; }

            /// <summary>
            /// Supplies DiretorioDosModelos and PastaDeTrabalho for the Jasper fill, and exports
            /// the filled report to PDF bytes; validation rejects it when it is null or either
            /// folder is blank.
            /// </summary>
            public IRenderizadorDeRelatorio Renderizador { get; set; }
        }

        /// <summary>
        /// CodigoRelatorio is "R0053" for retrato and "R0002" for simplified; delegated models
        /// return whatever code their use case reports.
        /// </summary>
        public record Output
        {
            public byte[] Pdf { get; set; }

            public string CodigoRelatorio { get; set; }

            public int QuantidadeItens { get; set; }
        }

        // Modelos que este UseCase sabe gerar em PDF.
        public static bool ModeloEhSuportado(ModeloDanfe modelo)
        {
            // O simplificado (R0002) sai pelo ramo padrão; os modelos da NT 2026.010 são delegados.
            return modelo == ModeloDanfe.Simplificado
                   || modelo == ModeloDanfe.Retrato
                   || modelo == ModeloDanfe.Paisagem
                   || modelo == ModeloDanfe.FrenteVerso
                   || GerarDanfeNt2026010Pdf.ModeloEhSuportado(modelo);
        }

        /// <summary>
        /// Any exception thrown during validation, dataset loading, delegation or rendering is
        /// caught here and turned into a ResultadoOperacao, so callers receive a result object
        /// rather than an exception.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                var validacoes = _ExecutarValidacoes(input, dbContext);

                if (!validacoes.DadosValidos)
                {
                    return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<Output, Input>(validacoes);
                }

                return _ContinuarAposValidacoes(input, dbContext);
            }
            catch (Exception excecao)
            {
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        /// <summary>
        /// The rules are listed in order: the checks on input and Renderizador come before the rule
        /// that reads Renderizador's folders, the cheap field checks come before the database
        /// query, and the file-system check comes last; error E0022 is used both for an unsupported
        /// model and for the missing back-page image.
        /// </summary>
        public Enterprise.Validacoes.ResultadoValidacao<Input> _ExecutarValidacoes(Input input, DB.EnterpriseDBContext dbContext)
        {
            return new Enterprise.Validacoes.PipelineValidacoes<Input>(input)

                .Adicionar(
                    p => p != null,
                    ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)

                .Adicionar(
                    p => p.Renderizador != null,
                    ErrosMonitorImpressaoDanfe.RenderizadorNaoInformado)

                .Adicionar(
                    p =>
                        !string.IsNullOrWhiteSpace(p.Renderizador.DiretorioDosModelos)
                        && !string.IsNullOrWhiteSpace(p.Renderizador.PastaDeTrabalho),
                    "O renderizador precisa informar a pasta dos modelos e a pasta de trabalho.")

                .Adicionar(
                    p => p.NumOrd > 0,
                    ErrosMonitorImpressaoDanfe.NumOrdInvalido)

                .Adicionar(
                    p => p.FilialOid > 0,
                    ErrosMonitorImpressaoDanfe.FilialNaoInformada)

                .Adicionar(
                    p => ModeloEhSuportado(p.Modelo),
                    p => ErrosMonitorImpressaoDanfe.Mensagem("E0022", [("%mensagem", $"O layout {p.Modelo} do DANFE não é gerado em PDF por este UseCase ou ainda não é suportado.")]),
                    "E0022")

                .Adicionar(
                    p => Enterprise.Datasets.Danfe.ConsultasDanfe.NotaExiste(dbContext, p.NumOrd),
                    p => ErrosMonitorImpressaoDanfe.Mensagem("E0020", [("%mensagem", ErrosMonitorImpressaoDanfe.NotaNaoExisteEmSaidaNemEntrada(p.NumOrd))]),
                    "E0020")

                // Frente/verso sem a imagem do verso é erro: o motivo vai para o usuário resolver na origem.
                .Adicionar(
                    p => ModeloDanfeUtil.ModeloDoCaminhoAtual(p.Modelo) != ModeloDanfe.FrenteVerso
                         || (!string.IsNullOrWhiteSpace(p.CaminhoImagemVerso) && File.Exists(p.CaminhoImagemVerso)),
                    ErrosMonitorImpressaoDanfe.DoCatalogoComDetalhe<Input>("E0022", "Frente/verso (FrenteVerso) sem a imagem do verso (parâmetro CAMINHO_ARQ_INFO_VERSO_DANFE): o legado imprime o modelo normal."),
                    "E0022")

                .Executar();
        }

        /// <summary>
        /// Only inputs that passed validation reach this method, so the default branch is reached
        /// only by Simplificado. The delegation test runs before the switch, so any model that
        /// GerarDanfeNt2026010Pdf supports goes to it, even one that also has a case below.
        /// </summary>
        private static ResultadoOperacao<Output> _ContinuarAposValidacoes(Input input, DB.EnterpriseDBContext dbContext)
        {
            // Os modelos suportados pelo UseCase da NT 2026.010 são delegados a ele.
            if (GerarDanfeNt2026010Pdf.ModeloEhSuportado(input.Modelo))
            {
                return _DelegarParaNt2026010(input, dbContext);
            }

            switch (input.Modelo)
            {
                case ModeloDanfe.Retrato:
                    {
                        // The retrato dataset receives every presentation option through
                        // MontarOpcoes; the report code R0053 goes back to the caller in Output.
                        var dataset = new DanfeRetratoDataSet(dbContext, input.NumOrd, input.FilialOid, MontarOpcoes(input));

                        return GerarPdfDoDataset(dataset, input, "R0053");
                    }

                case ModeloDanfe.Paisagem:
                    return new GerarDanfePaisagemPdf().Executar(input, dbContext);

                case ModeloDanfe.FrenteVerso:
                    return new GerarDanfeFrenteVersoPdf().Executar(input, dbContext);

                default:
                    return _GerarSimplificado(input, dbContext);
            }
        }

        /// <summary>
        /// Copies every Input field, one to one, into the delegated use case's Input; a failed
        /// status passes its error through unchanged, and a success copies Pdf, CodigoRelatorio and
        /// QuantidadeItens back.
        /// </summary>
        private static ResultadoOperacao<Output> _DelegarParaNt2026010(Input input, DB.EnterpriseDBContext dbContext)
        {
            var resultado = new GerarDanfeNt2026010Pdf().Executar(new GerarDanfeNt2026010Pdf.Input
                                                                      {
                                                                          NumOrd = input.NumOrd,
                                                                          Modelo = input.Modelo,
                                                                          FilialOid = input.FilialOid,
                                                                          CasasDecimaisQuantidade = input.CasasDecimaisQuantidade,
                                                                          CasasDecimaisValorUnitario = input.CasasDecimaisValorUnitario,
                                                                          Logotipo = input.Logotipo,
                                                                          TipoLogotipo = input.TipoLogotipo,
                                                                          DestacarDescontoPorItem = input.DestacarDescontoPorItem,
                                                                          CaminhoImagemVerso = input.CaminhoImagemVerso,
                                                                          Origem = input.Origem,
                                                                          UsuarioOid = input.UsuarioOid,
                                                                          AjusteMargemInferiorCm = input.AjusteMargemInferiorCm,
                                                                          PreDanfe = input.PreDanfe,
                                                                          Renderizador = input.Renderizador

                                                                      },
                                                                  dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<Output>.Falha(resultado.Erro);
            }

            return ResultadoOperacao<Output>.Sucesso(
                new()
                {
                    Pdf = resultado.Resultado.Pdf,
                    CodigoRelatorio = resultado.Resultado.CodigoRelatorio,
                    QuantidadeItens = resultado.Resultado.QuantidadeItens

                });
        }

        /// <summary>
        /// Copies every Input field except NumOrd, FilialOid, Modelo and Renderizador, which reach
        /// the dataset as constructor arguments or are used only for routing and rendering.
        /// </summary>
        public static DanfeOpcoes MontarOpcoes(Input input)
        {
            return new()
                   {
                       CasasDecimaisQuantidade = input.CasasDecimaisQuantidade,
                       CasasDecimaisValorUnitario = input.CasasDecimaisValorUnitario,
                       Logotipo = input.Logotipo,
                       TipoLogotipo = input.TipoLogotipo,
                       DestacarDescontoPorItem = input.DestacarDescontoPorItem,
                       Origem = input.Origem,
                       UsuarioOid = input.UsuarioOid,
                       AjusteMargemInferiorCm = input.AjusteMargemInferiorCm,
                       CaminhoImagemVerso = input.CaminhoImagemVerso,

                       PreDanfe = input.PreDanfe
                   };
        }

        // O fluxo comum dos tipos que usam dataset de impressão: carrega o dataset, testa "sem dados",
        // "sem itens" e divergência de itens e renderiza no renderizador. codigoRelatorio identifica o
        // modelo do relatório ("R0053" retrato).
        public static ResultadoOperacao<Output> GerarPdfDoDataset(DanfeDataSetBase dataset, Input input, string codigoRelatorio)
        {
            // A load failure returns before any of the data checks; those checks read properties
            // that the load fills in.
            var carregamento = dataset.Carregar();

            if (carregamento.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<Output>.Falha(carregamento.Erro);
            }

            // "Dados para o DANFE não encontrados".
            if (!dataset.TemDadosDeDanfe)
            {
                return ErrosMonitorImpressaoDanfe.Falha<Output>(
                    "E0020",
                    ErrosMonitorImpressaoDanfe.Mensagem("E0020", [("%mensagem", ErrosMonitorImpressaoDanfe.NotaSemDadosDeDanfeDoRetrato(input.NumOrd))]));
            }

            // A nota não tem itens: falha na geração do DANFE.
            if (dataset.QuantidadeItensDaNota == 0)
            {
                return ErrosMonitorImpressaoDanfe.Falha<Output>(
                    "E0024",
                    ErrosMonitorImpressaoDanfe.Mensagem("E0024", [("%mensagem", $"A nota {input.NumOrd} não tem itens: falha ao gerar o DANFE (itens não encontrados, deve ser reimpressa).")]));
            }

            // Guards against a DANFE with missing or duplicated rows: for example, a note with 5
            // items whose dataset produced 4 rows fails with E000C and is not rendered.
            if (dataset.Itens.Count != dataset.QuantidadeItensDaNota)
            {
                return ErrosMonitorImpressaoDanfe.Falha<Output>(
                    "E000C",
                    ErrosMonitorImpressaoDanfe.Mensagem("E000C", [("%mensagem", $"Quantidade de itens divergente na nota {input.NumOrd}: a nota tem {dataset.QuantidadeItensDaNota} e o DANFE levaria {dataset.Itens.Count} (deve ser reimpressa).")]));
            }

            // Rendering happens only after all three data checks pass, and the reported
            // QuantidadeItens is the number of dataset rows, which at this point equals the note's
            // item count.
            var render = _RenderizarPdf(dataset, input);

            if (render.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<Output>.Falha(render.Erro);
            }

            return ResultadoOperacao<Output>.Sucesso(new()
                                                     {
                                                         Pdf = render.Resultado,
                                                         CodigoRelatorio = codigoRelatorio,
                                                         QuantidadeItens = dataset.Itens.Count
                                                     });
        }

        // O Jasper preenche o relatório a partir do dataset; o renderizador exporta o PDF.
        private static ResultadoOperacao<byte[]> _RenderizarPdf(Enterprise.Datasets.Lib.Dataset dataset, Input input)
        {
            // First step of two: Jasper fills the report from the dataset in the DLL environment,
            // using the renderer's folders, and returns a GUID that identifies the filled report.
            var preenchimento = new GerarRelatorioJasper<Enterprise.Datasets.Lib.Dataset>().@_(
                                    new GerarRelatorioJasper<Enterprise.Datasets.Lib.Dataset>.Input
                                    {
                                        Dataset = dataset,
                                        Ambiente = Enterprise.Ambiente.DLL,
                                        DiretorioDosModelos = input.Renderizador.DiretorioDosModelos,
                                        PastaDeTrabalho = input.Renderizador.PastaDeTrabalho
                                    });

            if (preenchimento.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<byte[]>.Falha(preenchimento.Erro);
            }

            // Second step: the renderer exports the report named by that GUID, and its result,
            // success or failure, is returned as is.
            return input.Renderizador.RenderizarPdf(preenchimento.Resultado.GUIDRelatorio);
        }

        private static ResultadoOperacao<Output> _GerarSimplificado(Input input, DB.EnterpriseDBContext dbContext)
        {
            // O simplificado R0002.
            var carregamento = new DanfeSimplificadoDataSet(
                dbContext,
                input.NumOrd,
                input.FilialOid,
                input.CasasDecimaisQuantidade,
                input.Logotipo).Carregar();

            if (carregamento.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<Output>.Falha(carregamento.Erro);
            }

            // The loaded result is itself the Dataset that is rendered below; when it holds no
            // rows, the method returns E0020 and skips rendering.
            if (carregamento.Resultado.Count() == 0)
            {
                return ErrosMonitorImpressaoDanfe.Falha<Output>(
                    "E0020",
                    ErrosMonitorImpressaoDanfe.Mensagem("E0020", [("%mensagem", ErrosMonitorImpressaoDanfe.NotaSemDadosDeDanfe(input.NumOrd))]));
            }

            var render = _RenderizarPdf(carregamento.Resultado, input);

            if (render.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<Output>.Falha(render.Erro);
            }

            // O dataset simplificado não conta itens; a quantidade vem do banco.
            var quantidadeItens = Enterprise.Datasets.Danfe.ConsultasDanfe.ContarItensDoDanfe(dbContext, input.NumOrd);

            return ResultadoOperacao<Output>.Sucesso(new()
                                                     {
                                                         Pdf = render.Resultado,
                                                         CodigoRelatorio = "R0002",
                                                         QuantidadeItens = quantidadeItens
                                                     });
        }
    }
}
