/*
 * Anonymizes the stored records tied to one CPF, but only after a set of checks passes. Executar
 * runs _ExecutarValidacoes, which reads the minimum-years parameter and checks the CPF, the user's
 * PERMITIR_ANONIMIZAR permission and the LGPD data; _ContinuarAposValidacao is called only when
 * every check holds. That method overwrites names, documents, addresses, phones and e-mails across
 * many tables with fixed placeholders, deletes some communication and additional-data rows, and
 * adds an operation log entry. It then persists everything in one SaveChanges call. Until that
 * call the changes stay in the change tracker, so every later query still sees the original CPF in
 * the database.
 */
using Enterprise.Oids;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComum;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.LGPD.Contratos;

namespace Enterprise.UseCases.LGPD
{
    public class Anonimizar
    {
        /// <summary>
        /// Failures are returned as ResultadoOperacao values rather than thrown. A failed check
        /// becomes error E000A carrying the pipeline's message, and any exception becomes the
        /// result built by ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<bool> Executar(string cpf, EnterpriseDBContext dbContext, int oidUsuario)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(cpf, oidUsuario, dbContext);

                if (resultadoValidacao.DadosValidos)
                {
                    return _ContinuarAposValidacao(cpf, dbContext, oidUsuario);
                }
                else
                {
                    // The pipeline's message is substituted into the E000A template through the
                    // %mensagem placeholder.
                    return new ResultadoOperacao<bool>()
                    {
                        Resultado = false,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } })
                        }
                    };
                }
            }
            catch (Exception e)
            {
                // This covers exceptions from every step, including the parameter conversion, the
                // queries and SaveChanges. When SaveChanges is not reached, nothing from the
                // anonymization is persisted.
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        /// <summary>
        /// Public so it can be run on its own. It returns DadosValidos plus the message of the
        /// check that failed, and it writes nothing.
        /// </summary>
        public ResultadoValidacao<bool> _ExecutarValidacoes(string cpf, int oidUsuario, EnterpriseDBContext dbContext)
        {
            int minimoAnos = _ObterParametroTempoAnonimizacaoLGPD(dbContext);
            // The parameter can raise the period but never lower it below 5 years. Parameter 3
            // gives 5, 8 gives 8, and an empty parameter (read as 0) gives 5.
            int anosParaAnonimizacao = minimoAnos > 5 ? minimoAnos : 5;

            // Every check below calls this with the same (cpf, oidUsuario) tuple, which is the key
            // handed to the MemoizeOneArgument wrapper. The year window passed in is the one
            // computed above.
            Func<(string, int), ResultadoOperacao<LGPDOutput>> ObterDadosLGPD = new MemoizeOneArgument<(string cpf, int oidUsuario), ResultadoOperacao<LGPDOutput>>(input =>
            {
                return new UseCases.LGPD.ObterDadosLGPD().Executar(input.cpf, input.oidUsuario, dbContext, anosParaAnonimizacao);
            }).Memoize();

            // Like ObterDadosLGPD, this is called several times below with one and the same input
            // object, which serves as the wrapper's key.
            Func<VerificarPermissaoUsuarioInput, ResultadoOperacao<bool>> ValidarPermissaoUsuario = new MemoizeOneArgument<VerificarPermissaoUsuarioInput, ResultadoOperacao<bool>>(input =>
            {
                return new UseCases.Seguranca.VerificarPermissaoUsuario().Executar(input, dbContext);
            }).Memoize();

            VerificarPermissaoUsuarioInput validarPermissaoUsuarioInput = new VerificarPermissaoUsuarioInput()
            {
                OidUsuario = oidUsuario,
                CodigoModulo = 3,
                SiglaFuncionalidade = "CONSULTA_LGPD",
                SiglaAcao = "PERMITIR_ANONIMIZAR"
            };

            var log = new Log("Anonimizar._ExecutarValidacoes", null, false, false);

            // The checks are listed in dependency order. CPF format comes first, then whether the
            // permission lookup succeeded, then its result, then whether the LGPD lookup
            // succeeded, then the legal-basis and data checks that read that result. The
            // legal-basis message reads BaseLegal[0], which exists exactly when that check fails,
            // because the check requires Count to be 0. The last check passes if any of the four
            // data lists is non-empty.
            return new PipelineValidacoes<bool>()
                .Adicionar(_ => Validadores.ValidarCpf(cpf), "CPF informado inválido.")
                .Adicionar(_ => ValidarPermissaoUsuario(validarPermissaoUsuarioInput).Status == StatusOperacao.SUCESSO, _ => $"Não foi possível validar permissão do usuário: {ValidarPermissaoUsuario(validarPermissaoUsuarioInput).Erro.Mensagem}.")
                .Adicionar(_ => ValidarPermissaoUsuario(validarPermissaoUsuarioInput).Resultado, _ => "Usuário não possui permissão de 'PERMITIR_ANONIMIZAR' LGPD.")
                .Adicionar(_ => ObterDadosLGPD((cpf, oidUsuario)).Status == StatusOperacao.SUCESSO, _ => $"Não foi possível obter dados LGPD: {ObterDadosLGPD((cpf, oidUsuario)).Erro.Mensagem}")
                .Adicionar(_ => ObterDadosLGPD((cpf, oidUsuario)).Resultado.BaseLegal.Count == 0, _ => $"Não será possível realizar a anonimização porque existem notas fiscais emitidas nos últimos {(anosParaAnonimizacao==0 ? "5" : (object)anosParaAnonimizacao)} anos. A última compra foi em {ObterDadosLGPD((cpf, oidUsuario)).Resultado.BaseLegal[0].DataEmissao} no valor de {ObterDadosLGPD((cpf, oidUsuario)).Resultado.BaseLegal[0].Valor}.")
                .Adicionar(_ => ObterDadosLGPD((cpf, oidUsuario)).Resultado.Nomes.Count > 0 || ObterDadosLGPD((cpf, oidUsuario)).Resultado.Enderecos.Count > 0 || ObterDadosLGPD((cpf, oidUsuario)).Resultado.DadosComunicacao.Count > 0 || ObterDadosLGPD((cpf, oidUsuario)).Resultado.OutrosDados.Count > 0, _ => $"Não existe registro para anonimização.")
                .Executar();
        }

        /// <summary>
        /// Only adds the entry to the context. It is persisted by the SaveChanges at the end of
        /// _ContinuarAposValidacao, so it commits together with the anonymization.
        /// </summary>
        private void _GravarLogOperacao(string oid, EnterpriseDBContext dbContext, int? oidUsuario)
        {
            // NumeroDocumento holds the Oid of the first matched Pessoa as text. UsuarioOid falls
            // back to 7 when no user is given.
            LogOperacao log = new LogOperacao()
            {
                Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                Data = new ObterDataHoraBD().Executar(dbContext),
                Arquivo = "Cliente",
                UsuarioOid = oidUsuario ?? 7,
                CodigoOperacao = "A",
                Opcao = "Central de Cadastros - Consulta LGPD",
                Sistema = "WEB",
                NumeroDocumento = oid,
                Referencia = "O cliente solicitou anonimização de seus dados",
                HistoricoAlteracao = "O cliente solicitou anonimização de seus dados"
            };
            dbContext.Add(log);
        }

        /// <summary>
        /// Runs only after validation. Some tables are matched on cpf as passed and others on
        /// cpfFormatado, following each table's comparison below. Every filter compares trimmed
        /// columns against these values.
        /// </summary>
        private ResultadoOperacao<bool> _ContinuarAposValidacao(string cpf, EnterpriseDBContext dbContext, int? oidUsuario)
        {
            string cpfFormatado = FormatarTexto.RemoverCaracteresEspeciais(cpf);

            // The first Pessoa with this identifier supplies the Oid used in every CLIENTE
            // placeholder and in the log entry, and its first address supplies the CEP.
            var pessoa = dbContext.Pessoas.Include(x => x.Enderecos).Where(x => x.Identificador.Trim() == cpf).FirstOrDefault();

            // Only the first address is considered. An 8-character CEP keeps its first five
            // characters followed by "000", so "12345678" becomes "12345000". Any other length, or
            // no address, gives an empty string.
            string cep = (pessoa.Enderecos.FirstOrDefault()?.Cep != null && pessoa.Enderecos.FirstOrDefault()?.Cep?.Length == 8) ? (pessoa.Enderecos.FirstOrDefault().Cep.Substring(0, 5) + "000") : string.Empty;

            // Every Pessoa with this identifier, not just the first, is renamed after the first
            // one's Oid. For example, Oid 42 gives "CLIENTE42".
            dbContext.Pessoas.Where(x => x.Identificador.Trim() == cpf).ToList().ForEach(x =>
            {
                x.Nome = $"CLIENTE{pessoa.Oid}";
                x.Identificador = "";
            });

            dbContext.ClienteNota.Where(x => x.Cnpj.Trim() == cpf).ToList().ForEach(x =>
            {
                x.Nome = $"CLIENTE{pessoa.Oid}";
                x.Telefone = "9999-9999";
                x.Cnpj = "";
            });

            dbContext.ComplementoNotaFiscalFaturamento.Where(x => x.Cgc.Trim() == cpf).ToList().ForEach(x =>
            {
                x.RazaoSocial = $"CLIENTE{pessoa.Oid}";
                x.EnderecoEntrega = "RUA";
                x.BairroEntrega = "CENTRO";
                x.CepEntrega = cep;
                x.Logradouro = "RUA";
                x.Numero = "1";
                x.Complemento = "";
                x.Bairro = "CENTRO";
                x.Cep = cep;
                x.Telefone = "9999-9999";
                x.Placa = "XXX-0000";
                x.Endereco = "RUA";
                x.Cgc = "";
            });

            // NFe destination data is matched on cpfFormatado, the CPF after special characters
            // are stripped, rather than on cpf.
            dbContext.DadosNotaNfe.Where(x => x.Cnpjd.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                x.NomeDestinatario = $"CLIENTE{pessoa.Oid}";
                x.LogradouroDestinatario = "RUA";
                x.NumeroDestinatario = "1";
                x.ComplementoDestinatraio = "";
                x.BairroDestinatario = "CENTRO";
                x.CepDestinatario = cep;
                x.Telefone = 99999999;
                x.Email = "";
                x.Cnpjd = "";
            });

            dbContext.Transportadoras.Where(x => x.CgcCpf.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                // Carriers are renamed from their own CodigoTran instead of the Pessoa Oid, so
                // CodigoTran 15 gives "CodTran15".
                x.Apelido = $"CodTran{x.CodigoTran.ToString()}";
                x.Nome = $"CodTran{x.CodigoTran.ToString()}";
                x.Endereco = "RUA";
                x.Bairro = "CENTRO";
                x.Cep = cep;
                x.Telefone = "9999-9999";
                x.Placa = "XXX-0000";
                x.CgcCpf = "";
            });

            dbContext.MUEFDPContabilista.Where(x => x.Cpf.Trim() == cpf).ToList().ForEach(x =>
            {
                x.Nome = $"CLIENTE{pessoa.Oid}";
                x.Rua = "RUA";
                x.Numero = "1";
                x.Complemento = "";
                x.Bairro = "CENTRO";
                x.Cep = cep;
                x.Telefone = "9999-9999";
                x.Email = "";
                x.Crc = "999999";
                x.Cpf = "";
            });

            dbContext.DadosTransporteNfe.Where(x => x.Cpf.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                x.Nome = $"CLIENTE{pessoa.Oid}";
                x.Endereco = "RUA";
                x.Placa = "XXX-0000";
                x.Rntc = "00000";
                x.Cpf = "";
            });

            dbContext.ManifestoCarga.Where(x => x.CgcCpfProprietario.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                x.NomeProprietario = $"CLIENTE{pessoa.Oid}";
                x.Placa = "XXX0000";
                x.RntrcProprietario = 0;
                x.ArquivoXml = "";
                x.CgcCpfProprietario = "";
            });

            dbContext.ManifestoCargaCondutor.Where(x => x.Cpf.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                x.Nome = $"CLIENTE{pessoa.Oid}";
                x.Cpf = "";
            });

            dbContext.ManifestoCargaReboque.Where(x => x.CgcCpfProprietario.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                x.NomeProprietario = $"CLIENTE{pessoa.Oid}";
                x.Placa = "XXX0000";
                x.RntrcProprietario = 0;
                x.CgcCpfProprietario = "";
            });

            dbContext.MUSPEDCTBSignatario.Where(x => x.Cpf.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                x.Nome = $"CLIENTE{pessoa.Oid}";
                x.Telefone = "9999-9999";
                x.Email = "";
                x.Crc = "000";
                x.NumeroSequenciaCrc = "XX/0000/000";
                x.Cpf = "";
            });

            dbContext.ReinfR1000.Where(x => x.ContatoCpf.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                x.ContatoNome = $"CLIENTE{pessoa.Oid}";
                x.ContatoCelular = "9999-9999";
                x.ContatoTelefone = "9999-9999";
                x.ContatoEmail = "";
                x.ContatoCpf = "";
            });

            dbContext.ReinfR2099.Where(x => x.ResponsavelCpf.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                x.ResponsavelNome = $"CLIENTE{pessoa.Oid}";
                x.ResponsavelTelefone = "9999-9999";
                x.ResponsavelEmail = "";
                x.ResponsavelCpf = "";
            });

            dbContext.TransportadoraCondutores.Where(x => x.Cpf.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                x.Nome = $"CLIENTE{pessoa.Oid}";
                x.Cpf = "";
            });

            dbContext.TransportadoraMotoristas.Where(x => x.CgcCpf.Trim() == cpf).ToList().ForEach(x =>
            {
                x.Nome = $"CLIENTE{pessoa.Oid}";
                x.Endereco = "RUA";
                x.Bairro = "CENTRO";
                x.Cep = cep;
                x.Telefone = "9999-9999";
                x.NumeroRegistro = "999999";
                x.NumeroHabilitacao = "00.000.000";
                x.Observacao = "";
                x.CgcCpf = "";
            });

            dbContext.MUSPEDCTBDadosAdicionais.Where(x => x.CpfCnpjAuditor.Trim() == cpf).ToList().ForEach(x =>
            {
                x.NomeAuditor = $"CLIENTE{pessoa.Oid}";
                x.RegistroAuditor = "000";
                x.CpfCnpjAuditor = "";
            });

            dbContext.MUSPEDCTBParticpante.Where(x => x.CpfCnpj.Trim() == cpf).ToList().ForEach(x =>
            {
                x.Nome = $"CLIENTE{pessoa.Oid}";
                x.CpfCnpj = "";
            });

            dbContext.Pedidos.Where(x => x.CpfCnpjCliente.Trim() == cpf).ToList().ForEach(x =>
            {
                x.RazaoCliente = $"CLIENTE{pessoa.Oid}";
                x.EnderecoCliente = "RUA";
                x.NumeroCliente = "1";
                x.BairroCliente = "CENTRO";
                x.CepCliente = cep;
                x.CpfCnpjCliente = "";
            });

            // Loads the related sale and order so the order's CPF can be blanked through the
            // navigation. The same rows are visited again further down to clear bank data.
            dbContext.LancamentosRecebimentosDocumentosAVista.Include(x => x.VendaRegistradaCaixa).ThenInclude(x => x.Pedido).Where(x => x.VendaRegistradaCaixa.Pedido.CpfCnpjCliente.Trim() == cpf).ToList().ForEach(x =>
            {
                x.NomeEmitente = $"CLIENTE{pessoa.Oid}";
                x.VendaRegistradaCaixa.Pedido.CpfCnpjCliente = "";
            });

            dbContext.DadosLocaisNFe.Where(x => x.Cnpj.Trim() == cpfFormatado).ToList().ForEach(x =>
            {
                int valor = 99999999;
                x.Logradouro = "RUA";
                x.Numero = "1";
                x.Complemento = "";
                x.Bairro = "CENTRO";
                x.Cep = cep;
                x.Email = "";
                x.Telefone = valor;
                x.Cnpj = "";
            });

            // These orders were already blanked in memory above. The query still finds them
            // because it runs against the database, which keeps the original CPF until
            // SaveChanges.
            var numeroPedidos = dbContext.Pedidos.Where(x => x.CpfCnpjCliente.Trim() == cpf).Select(x => x.NumeroPedido).ToList();

            dbContext.EntregasCliente.Where(x => numeroPedidos.Contains(x.NumeroPedido)).ToList().ForEach(x =>
            {
                x.Endereco = "RUA";
                x.Bairro = "CENTRO";
                x.Cep = cep;
            });

            // Order numbers of the CPF's orders that have deliveries. Their CpfCnpjCliente is set
            // to empty again below.
            var entregasCliente = dbContext.EntregasCliente.Where(x => numeroPedidos.Contains(x.NumeroPedido)).Select(x => x.NumeroPedido).ToList();
            dbContext.Pedidos.Where(x => entregasCliente.Contains(x.NumeroPedido)).ToList().ForEach(x =>
            {
                x.CpfCnpjCliente = "";
            });

            // Orders are found here through the client Oid of the matching PessoasFisicas rather
            // than through the CPF stored on the order. This reaches orders whose CpfCnpjCliente
            // does not match.
            var oidPessoasFisicas = dbContext.PessoasFisicas.Where(x => x.Identificador.Trim() == cpf).Select(x => x.Oid).ToList();

            var numeroPedidosTotais = dbContext.Pedidos.Where(x => oidPessoasFisicas.Contains(x.ClienteOid)).Select(x => x.NumeroPedido).ToList();

            dbContext.ClienteNota.Where(x => numeroPedidosTotais.Contains(x.NumeroPedido)).ToList().ForEach(x =>
            {
                x.Endereco = "RUA";
                x.Bairro = "CENTRO";
                x.Cep = cep;
            });

            // Selects the order numbers in memory after loading. The resulting collection is then
            // used as a Contains filter in the next query.
            var clienteNota = dbContext.ClienteNota.Where(x => numeroPedidosTotais.Contains(x.NumeroPedido)).ToList().Select(x => x.NumeroPedido);

            var pedidos = dbContext.Pedidos.Where(x => clienteNota.Contains(x.NumeroPedido)).Select(x => x.ClienteOid).ToList();

            // Blanks the identifier of every client Pessoa whose order has a ClienteNota row, as
            // found by the chain of lookups above.
            dbContext.Pessoas.Where(x => pedidos.Contains(x.Oid)).ToList().ForEach(x =>
            {
                x.Identificador = "";
            });

            // Only orders that have a complement with a billing address are loaded. The complement
            // comes through Include so it can be edited in place.
            dbContext.Pedidos.Include(p => p.ComplementoPedidoVenda).Where(p => p.CpfCnpjCliente.Trim() == cpf && p.ComplementoPedidoVenda.EnderecoFaturamento != null).ToList().ForEach(x =>
            {
                x.ComplementoPedidoVenda.EnderecoFaturamento = "RUA";
                x.ComplementoPedidoVenda.NumeroFaturamento = "1";
                x.ComplementoPedidoVenda.BairroFaturamento = "CENTRO";
                x.ComplementoPedidoVenda.CepFaturamento = cep;
                x.ComplementoPedidoVenda.Email = "";
                x.ComplementoPedidoVenda.Placa = "XXX-0000";
                x.CpfCnpjCliente = "";
            });


            // Still matches on the original CPF even though the Identificador was blanked above,
            // because nothing has been saved yet.
            var oidPessoas = dbContext.Pessoas.Where(x => x.Identificador.Trim() == cpf).Select(x => x.Oid).ToList();

            // Phone and mobile contacts get a placeholder value; the rows are kept.
            dbContext.Comunicacoes.Where(x => oidPessoas.Contains(x.ItemOid) && (x.CategoriaOid == Oid.Comunicacao.TELEFONE || x.CategoriaOid == Oid.Comunicacao.CELULAR)).ToList().ForEach(x =>
            {
                x.Valor = "9999-9999";
            });

            // Because the values changed above are unsaved, this re-query returns the same
            // contacts. Their owners' identifiers are then blanked.
            var comunicacoes = dbContext.Comunicacoes.Where(x => oidPessoas.Contains(x.ItemOid) && (x.CategoriaOid == Oid.Comunicacao.TELEFONE || x.CategoriaOid == Oid.Comunicacao.CELULAR)).ToList().Select(x => x.ItemOid);

            dbContext.Pessoas.Where(x => comunicacoes.Contains(x.Oid)).ToList().ForEach(x =>
            {
                x.Identificador = "";
            });

            // E-mail contacts of the three listed categories are cleared but kept.
            dbContext.Comunicacoes.Where(x => oidPessoas.Contains(x.ItemOid) && (x.CategoriaOid == Oid.Comunicacao.EMAIL || x.CategoriaOid == Oid.Comunicacao.EMAIL_NFE || x.CategoriaOid == Oid.Comunicacao.EMAIL_INTRANET)).ToList().ForEach(x =>
            {
                x.Valor = "";
            });

            comunicacoes = dbContext.Comunicacoes.Where(x => oidPessoas.Contains(x.ItemOid) && (x.CategoriaOid == Oid.Comunicacao.EMAIL || x.CategoriaOid == Oid.Comunicacao.EMAIL_NFE || x.CategoriaOid == Oid.Comunicacao.EMAIL_INTRANET)).ToList().Select(x => x.ItemOid);

            dbContext.Pessoas.Where(x => comunicacoes.Contains(x.Oid)).ToList().ForEach(x =>
            {
                x.Identificador = "";
            });



            // RemoveRange enumerates the query and marks the rows Deleted. They are removed from
            // the database only at SaveChanges.
            dbContext.RemoveRange(dbContext.Comunicacoes.Where(x => oidPessoas.Contains(x.ItemOid) && (x.CategoriaOid == Oid.Classificacao.ENDERECO || x.CategoriaOid == Oid.Comunicacao.FAX || x.CategoriaOid == Oid.Comunicacao.CAIXA_POSTAL || x.CategoriaOid == Oid.Comunicacao.INTERNET)));

            // The deletions are not yet saved, so this re-query still returns the rows marked for
            // removal, and their owners are blanked below.
            comunicacoes = dbContext.Comunicacoes.Where(x => oidPessoas.Contains(x.ItemOid) && (x.CategoriaOid == Oid.Classificacao.ENDERECO || x.CategoriaOid == Oid.Comunicacao.FAX || x.CategoriaOid == Oid.Comunicacao.CAIXA_POSTAL || x.CategoriaOid == Oid.Comunicacao.INTERNET)).ToList().Select(x => x.ItemOid);

            dbContext.Pessoas.Where(x => comunicacoes.Contains(x.Oid)).ToList().ForEach(x =>
            {
                x.Identificador = "";
            });

            // Looked up again by the original CPF, which the database still holds.
            var oidAditivos = dbContext.Pessoas.Where(x => x.Identificador.Trim() == cpf).Select(x => x.Oid).ToList();

            // Additional-data rows of the Pessoas found above are marked for deletion when they
            // match the category and id conditions of this filter.
            dbContext.RemoveRange(dbContext.Aditivos.Include(x => x.DadoAdicional).ThenInclude(x => x.Categoria).Where(x => x.DadoAdicional.Categoria.CategoriaPaiOid == 1012 && x.DadoAdicional.Categoria.NomeInterno.StartsWith("FICHA_") && x.DadoAdicionalOid > 100000 && oidAditivos.Contains(x.ItemOid)));

            // Also marks for deletion the rows with any of the three listed DadoAdicionalOid
            // values.
            dbContext.RemoveRange(dbContext.Aditivos.Include(x => x.DadoAdicional).ThenInclude(x => x.Categoria).Where(x => (x.DadoAdicionalOid == 9044 || x.DadoAdicionalOid == 16353 || x.DadoAdicionalOid == 17648) && oidAditivos.Contains(x.ItemOid)));

            // Same filter as the first removal. Since the deletions are unsaved, this returns the
            // owners of the removed rows.
            var aditivos = dbContext.Aditivos.Include(x => x.DadoAdicional).ThenInclude(x => x.Categoria).Where(x => x.DadoAdicional.Categoria.CategoriaPaiOid == 1012 && x.DadoAdicional.Categoria.NomeInterno.StartsWith("FICHA_") && x.DadoAdicionalOid > 100000 && oidAditivos.Contains(x.ItemOid)).ToList().Select(x => x.ItemOid);

            dbContext.Pessoas.Where(x => aditivos.Contains(x.Oid)).ToList().ForEach(x =>
            {
                x.Identificador = "";
            });

            // A second pass over the rows visited earlier, matched again through the order's CPF,
            // which the database still holds. It replaces the bank, branch and account numbers
            // with "000".
            dbContext.LancamentosRecebimentosDocumentosAVista.Include(x => x.VendaRegistradaCaixa).ThenInclude(x => x.Pedido).Where(x => x.VendaRegistradaCaixa.Pedido.CpfCnpjCliente.Trim() == cpf).ToList().ForEach(x =>
            {
                x.NumeroBanco = "000";
                x.NumeroAgencia = "000";
                x.NumeroConta = "000";
                x.VendaRegistradaCaixa.Pedido.CpfCnpjCliente = "";
            });

            // Pessoa is filtered on but not included. The matching Pessoas are already tracked by
            // this context from earlier queries, which EF Core uses to populate the navigation
            // written below.
            dbContext.Enderecos.Where(e => e.Pessoa.Identificador.Trim() == cpf).ToList().ForEach(x =>
            {
                x.Rua = "RUA";
                x.Numero = "1";
                x.Complemento = "";
                x.Bairro = "CENTRO";
                x.Cep = cep;
                x.Referencia = "";
                x.Pessoa.Identificador = "";
            });

            // The log entry is added after all the edits so it goes in with the same SaveChanges.
            _GravarLogOperacao(pessoa.Oid.ToString(), dbContext, oidUsuario);

            // The only save in the whole process. Every update, deletion and the log entry are
            // sent in this one call; if an exception is thrown before it, none of the tracked
            // changes are persisted.
            dbContext.SaveChanges();

            return new ResultadoOperacao<bool>()
            {
                Resultado = true,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }


        /// <summary>
        /// An instance field holding a memoized function, keyed by the context object. Its cache
        /// lives as long as this Anonimizar instance.
        /// </summary>
        public Func<EnterpriseDBContext, int> _ObterParametroTempoAnonimizacaoLGPD = new MemoizeOneArgument<EnterpriseDBContext, int>(dbContext =>
        {
            Enterprise.UseCases.Parametro.ObterParametroInput obterParametroInput = new Enterprise.UseCases.Parametro.ObterParametroInput()
            {
                NomeInterno = Geral.LGPD_MINIMO_ANOS_PARA_ANONIMIZACAO_CLIENTE,
                OidItem = 1
            };
            // A missing result or value falls back to an empty string instead of throwing.
            string minimoAnos = new ObterParametros().Executar(obterParametroInput, dbContext, true)?.Resultado?.Valor ?? string.Empty;

            // An empty or whitespace value yields 0, which _ExecutarValidacoes raises to 5.
            if (string.IsNullOrWhiteSpace(minimoAnos))
            {
                return 0;
            }

            // Convert.ToInt32 throws FormatException on non-numeric text, and Executar catches it.
            // A stored "7" gives 7.
            return Convert.ToInt32(minimoAnos);
        }).Memoize();
    }
}
