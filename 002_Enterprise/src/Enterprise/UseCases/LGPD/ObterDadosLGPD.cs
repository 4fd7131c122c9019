using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.LGPD.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.LGPD
{
    /// <summary>
    /// Reúne os dados pessoais ligados a um CPF: nomes, endereços, comunicações, outros dados
    /// e a base legal (notas fiscais dos últimos anos, que obrigam a guarda dos dados).
    /// Um CPF sem cadastro devolve listas vazias.
    /// </summary>
    public class ObterDadosLGPD
    {
        public ResultadoOperacao<LGPDOutput> Executar(string cpf, int oidUsuario, EnterpriseDBContext dbContext, int? quantidadeAnosConsulta = null)
        {
            try
            {
                cpf = cpf?.Trim();

                if (string.IsNullOrWhiteSpace(cpf) || !Validadores.ValidarCpf(cpf))
                    return ResultadoOperacao<LGPDOutput>.ErroValidacao($"CPF [{cpf}] informado inválido.");

                var saida = new LGPDOutput
                {
                    Nomes = new BuscarNomes().Executar(cpf, dbContext).RBang() ?? new List<string>(),
                    Enderecos = new BuscarEnderecos().Executar(cpf, dbContext).RBang() ?? new List<BuscarEnderecosOutput>(),
                    DadosComunicacao = new BuscarDadosComunicacao().Executar(cpf, dbContext).RBang() ?? new List<BuscarDadosComunicacao.BuscarDadosComunicacaoOutput>(),
                    OutrosDados = new BuscarOutrosDados().Executar(cpf, dbContext).RBang() ?? new List<BuscarOutrosDadosOutput>(),
                    BaseLegal = _ObterBaseLegal(cpf, dbContext, quantidadeAnosConsulta)
                };

                return ResultadoOperacao<LGPDOutput>.Sucesso(saida);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<LGPDOutput>.Obter(ex);
            }
        }

        private static List<BuscarBaseLegalOutput> _ObterBaseLegal(string cpf, EnterpriseDBContext dbContext, int? quantidadeAnosConsulta)
        {
            // BuscarBaseLegal recusa CPF sem pessoa física cadastrada: nesse caso não há notas.
            if (!dbContext.PessoasFisicas.Any(x => x.Identificador.Trim() == cpf))
                return new List<BuscarBaseLegalOutput>();

            return new BuscarBaseLegal().Executar(cpf, dbContext, quantidadeAnosConsulta).RBang() ?? new List<BuscarBaseLegalOutput>();
        }
    }
}
