/*
 * Brings the database tables CBSIBS_CLASSTRIB and CLASSTRIB_DETALHE up to the catalogue embedded
 * in this class, and records the applied version in ControleScriptInterno. Executar turns any
 * exception into a failed ResultadoOperacao, while _Executar handles the two tables one after the
 * other, each with its own context and transaction. For each table it first compares the stored
 * version with VersaoSefazAtual. Only when they differ does it run the SQL batch built by the
 * matching _ObterScript method. That batch rechecks the version, stages rows in a global temporary
 * table, reconciles the real table with it and stamps the new version. The main table is always
 * processed first, because the detail batch prunes detail rows whose codes the main table no
 * longer holds.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.ClassificacaoTributaria
{
	/// <summary>
	/// Has no instance fields. Every member except Executar is static, and the only value shared
	/// between the C# side and the SQL batches is the constant VersaoSefazAtual, so a single
	/// instance can serve repeated calls.
	/// </summary>
	public class AtualizarTabelaClassificacaoTributaria : IAtualizarTabelaClassificacaoTributaria
	{
		/// <summary>
		/// Success payload that Executar wraps in ResultadoOperacao. It carries a single flag and
		/// no detail about which table, if any, was rewritten.
		/// </summary>
		public record Output
		{
			/// <summary>
			/// Set to true by _Executar whenever both table steps finish without an exception. That
			/// includes the case where both tables already held VersaoSefazAtual and no batch ran
			/// at all, so true does not mean any row changed.
			/// </summary>
			public bool Atualizou { get; set; }
		}

		public const int VersaoSefazAtual = 4;
		/// <summary>
		/// Entry point. Here dbContext only serves as the source for the fresh contexts that
		/// _Executar opens through ObterNovo; no query is made on it directly. A normal return from
		/// _Executar is wrapped by ResultadoOperacao&lt;Output&gt;.Sucesso. Any exception from
		/// either table step is passed to ObterResultadoOperacaoParaExcecao&lt;Output&gt;.Obter,
		/// and whatever that returns is what the caller receives.
		/// </summary>
		public ResultadoOperacao<Output> Executar(EnterpriseDBContext dbContext)
		{
			// The try covers both table steps and the building of Output. A failure in the second
			// step is therefore reported as a failure even though the first step has already
			// committed its changes.
			try
			{
				// Sucesso receives the Output built by _Executar, whose flag is always true when
				// this line is reached.
				return ResultadoOperacao<Output>.Sucesso(_Executar(dbContext));
			}
			catch (Exception ex)
			{
				// Reached only after the failing step's own catch in _Executar has rolled back its
				// transaction and rethrown. Any step that committed before the failure stays
				// committed.
				return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
			}
		}
		/// <summary>
		/// Runs the two table steps in a fixed order, main table first and detail table second.
		/// Each step opens a context with ObterNovo(false), begins a transaction, checks the stored
		/// version, sends the step's batch if needed and commits. On any exception it rolls back
		/// and rethrows, which also skips the step not yet run. Because the steps commit
		/// separately, a failure in the detail step leaves the main table at the new version. The
		/// next call then finds the main table current and retries only the detail step.
		/// </summary>
		private static Output _Executar(EnterpriseDBContext dbContext)
		{
			// The context from ObterNovo is disposed at the end of this using block, including
			// when the catch below rethrows. The version read and the batch both go through this
			// context, db, and not through the dbContext passed in.
			using (EnterpriseDBContext db = dbContext.ObterNovo(false))
			{
				// Each step gets its own TransactionContext paired with the context opened just
				// above, so committing or rolling back this step acts on this step's transaction
				// only.
				Enterprise.DB.TransactionContext.TransactionContext tc = new Enterprise.DB.TransactionContext.TransactionContext();
				// Everything from BeginTransaction to Commit sits inside this try. An exception
				// from the version query, from the batch or from the commit itself therefore
				// reaches the rollback below.
				try
				{
					// The transaction begins before the version check. The read of
					// ControleScriptInterno and the batch that rewrites that same control row are
					// thus issued on db after BeginTransaction and before Commit.
					tc.BeginTransaction(db);
					// The batch is skipped only when the stored version equals VersaoSefazAtual
					// exactly. A missing control row reads as 0, and a stored value above the
					// constant also counts as out of date. In both cases the batch is sent, and
					// its own version test decides whether anything is rewritten.
					if (!_VerificarVersaoTabelaEstaAtualizada("CBSIBS_CLASSTRIB", db))
					{
						// Builds the batch text for the main table. The only value interpolated
						// into it is the constant VersaoSefazAtual.
						string strSQL = _ObterScript_CBSIBS_CLASSTRIB();
						// Sends the whole multi-statement batch as one command on db. Any SQL
						// error, for example a MERGE conflict or a missing column, surfaces here
						// as an exception and takes the catch path. The affected-row count that
						// ExecuteSqlRaw returns is ignored.
						db.Database.ExecuteSqlRaw(strSQL);
					}
					// Commits even when the batch was skipped, which ends the transaction opened
					// at the start of this step.
					tc.Commit();
				}
				catch
				{
					// Rolls back this step's transaction, covering work the batch had started,
					// such as the control row it inserts or a partly applied MERGE. This happens
					// before the exception leaves the step.
					tc.Rollback();
					// A bare throw keeps the original exception and stack trace. It also leaves
					// _Executar at this point, so the detail step never runs against a main table
					// whose update just failed.
					throw;
				}
			}

			// Second step, for the detail table. It has to come after the main step because its
			// batch deletes detail rows whose cCLASSTRIB no longer appears in CBSIBS_CLASSTRIB.
			// Run against a stale main table, that delete would keep rows for codes the main
			// update is about to remove.
			using (EnterpriseDBContext db = dbContext.ObterNovo(false))
			{
				// Same pattern as the main step with a fresh TransactionContext. This step can
				// roll back on its own without undoing the main step, which has already committed.
				Enterprise.DB.TransactionContext.TransactionContext tc = new Enterprise.DB.TransactionContext.TransactionContext();
				// As in the first step, the version check, the batch and the commit all sit inside
				// the try, so any of them failing leads to the rollback below.
				try
				{
					// The version read and the detail batch share this transaction on the second
					// context.
					tc.BeginTransaction(db);
					// Checked independently of what the main step did. CLASSTRIB_DETALHE has its
					// own row in ControleScriptInterno, so after a partial failure the two tables
					// can record different versions, and each is brought up to date separately.
					if (!_VerificarVersaoTabelaEstaAtualizada("CLASSTRIB_DETALHE", db))
					{
						// Builds the detail batch. Like the main one, its only interpolated value
						// is VersaoSefazAtual.
						string strSQL = _ObterScript_CLASSTRIB_DETALHE();
						// The detail batch reads CBSIBS_CLASSTRIB as the first step committed it,
						// both for the NOT IN prune and for nothing else.
						db.Database.ExecuteSqlRaw(strSQL);
					}

					// Commits the detail step whether or not its batch ran.
					tc.Commit();
				}
				catch
				{
					// Undoes this step only. The main table's committed rows and its control
					// version stay in place.
					tc.Rollback();
					// The exception passes up through _Executar to the catch in Executar, which
					// turns it into the failed result.
					throw;
				}
			}

			// Reached only when neither step threw. The flag is set to true without regard to
			// whether either batch actually ran.
			return new Output { Atualizou = true };
		}

		private static string _ObterScript_CBSIBS_CLASSTRIB()
		{
			// This is a verbatim interpolated string. A double quote inside it must be written
			// twice, and literal braces must be doubled, since {VersaoSefazAtual} is the only
			// interpolation. An apostrophe inside a Nome or Descricao must be doubled for SQL.
			// Each VALUES row gives CST, cCLASSTRIB, Nome and Descricao, then eight 0/1 flags in
			// the INSERT column order. For example, the '620002' row ends 0, 0, 0, 1, 1, 0, 0, 0,
			// which sets indMono and indMonoReten to 1. SELECT INTO with WHERE 1=2 copies the
			// table's columns into the staging table with no rows.
			string script = $@"
		DECLARE @VERSAO INT, @VERSAOSEFAZ INT

		SET @VERSAOSEFAZ = {VersaoSefazAtual};

		SELECT @VERSAO = MAX(Versao) FROM ControleScriptInterno WHERE NomeInterno = 'CBSIBS_CLASSTRIB';
		IF @VERSAO IS NULL
			INSERT INTO ControleScriptInterno(NomeInterno, Versao) VALUES ('CBSIBS_CLASSTRIB', 0);
		IF @VERSAO IS NULL OR NOT EXISTS (SELECT 1 FROM CBSIBS_CLASSTRIB)
			SET @VERSAO = 0;

		IF @VERSAOSEFAZ > @VERSAO AND ISNULL(OBJECT_ID('##CBSIBS_CLASSTRIB_SEFAZ'),0) = 0
		BEGIN
			-- Criar temporária com a tabela da Sefaz
			SELECT * INTO ##CBSIBS_CLASSTRIB_SEFAZ FROM CBSIBS_CLASSTRIB WHERE 1=2;
		INSERT INTO ##CBSIBS_CLASSTRIB_SEFAZ(CST, cCLASSTRIB, Nome, Descricao, ind_RedutorBC, ind_gTribRegular, ind_CredPres, indMono, indMonoReten, indMonoRet, indMonoDif, ind_gEstornoCred)		
		VALUES
			('000', '000001', 'Situações tributadas integralmente pelo IBS e CBS.', 'Situações tributadas integralmente pelo IBS e CBS.', 0, 0, 0, 0, 0, 0, 0, 0),
			('000', '000002', 'Exploração de via', 'Exploração de via, observado o art. 11 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('000', '000003', 'Regime automotivo - projetos incentivados (art. 311)', 'Regime automotivo - projetos incentivados, observado o art. 311 da Lei Complementar nº 214, de 2025.', 0, 0, 1, 0, 0, 0, 0, 0),
			('000', '000004', 'Regime automotivo - projetos incentivados (art. 312)', 'Regime automotivo - projetos incentivados, observado o art. 312 da Lei Complementar nº 214, de 2025.', 0, 0, 1, 0, 0, 0, 0, 0),
			('000', '000005', 'Operação com EAC destinado à mistura com gasolina A, mas com saída do biocombustível com destinação diversa', 'Operação com EAC destinado à mistura com gasolina A, mas com saída do biocombustível com destinação diversa, observado o art. 179 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('010', '010001', 'Operações do FGTS não realizadas pela Caixa Econômica Federal', 'Operações do FGTS não realizadas pela Caixa Econômica Federal, observado o art. 212 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('010', '010002', 'Operações do serviço financeiro', 'Operações do serviço financeiro', 0, 0, 0, 0, 0, 0, 0, 0),
			('011', '011001', 'Planos de assistência funerária.', 'Planos de assistência funerária, observado o art. 236 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('011', '011002', 'Planos de assistência à saúde', 'Planos de assistência à saúde, observado o art. 237 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('011', '011003', 'Intermediação de planos de assistência à saúde', 'Intermediação de planos de assistência à saúde, observado o art. 240 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('011', '011004', 'Concursos e prognósticos', 'Concursos e prognósticos, observado o art. 246 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('011', '011005', 'Planos de assistência à saúde de animais domésticos', 'Planos de assistência à saúde de animais domésticos, observado o art. 243 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200001', 'Serviços de transporte de bens até as zonas de processamento de exportação e bens exportados a partir das zonas de processamento de exportação', 'Serviços de transporte de bens até as zonas de processamento de exportação e bens exportados a partir das zonas de processamento de exportação, observado o art. 103 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200002', 'Fornecimento ou importação para produtor rural não contribuinte ou TAC', 'Fornecimento ou importação de tratores, máquinas e implementos agrícolas, destinados a produtor rural não contribuinte, e de veículos de transporte de carga destinados a transportador autônomo de carga pessoa física não contribuinte, observado o art. 110 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200003', 'Vendas de produtos destinados à alimentação humana (Anexo I)', 'Vendas de produtos destinados à alimentação humana relacionados no Anexo I da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH, que compõem a Cesta Básica Nacional de Alimentos, criada nos termos do art. 8º da Emenda Constitucional nº 132, de 20 de dezembro de 2023, observado o art. 125 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200004', 'Fornecimento de dispositivos médicos (Anexo XII)', 'Fornecimento de dispositivos médicos com a especificação das respectivas classificações da NCM/SH previstas no Anexo XII da Lei Complementar nº 214, de 2025, observado o art. 144 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200005', 'Fornecimento de dispositivos médicos para órgãos da administração pública e entidades de saúde imunes (Anexo IV)', 'Fornecimento de dispositivos médicos com a especificação das respectivas classificações da NCM/SH previstas no Anexo IV da Lei Complementar nº 214, de 2025, quando adquiridos por órgãos da administração pública direta, autarquias, fundações públicas e entidades de saúde imunes, observado o art. 144 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200006', 'Situação de emergência de saúde pública reconhecida pelo Poder público ', 'Situação de emergência de saúde pública reconhecida pelo Poder Legislativo federal, estadual, distrital ou municipal competente, ato conjunto do Ministro da Fazenda e do Comitê Gestor do IBS poderá ser editado, a qualquer momento, para incluir dispositivos não listados no Anexo XII da Lei Complementar nº 214, de 2025, limitada a vigência do benefício ao período e à localidade da emergência de saúde pública, observado o art. 144 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200007', 'Fornecimento dos dispositivos de acessibilidade próprios para pessoas com deficiência (Anexo XIII)', 'Fornecimento dos dispositivos de acessibilidade próprios para pessoas com deficiência relacionados no Anexo XIII da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH, observado o art. 145 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200008', 'Fornecimento dos dispositivos de acessibilidade próprios para pessoas com deficiência adquiridos por órgãos da administração pública (Anexo V)', 'Fornecimento dos dispositivos de acessibilidade próprios para pessoas com deficiência relacionados no Anexo V da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH, quando adquiridos por órgãos da administração pública direta, autarquias, fundações públicas e entidades imunes, observado o art. 145 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200009', 'Fornecimento dos medicamentos registrados na Anvisa', 'Fornecimento dos medicamentos registrados na Anvisa, observado o art. 146 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200010', 'Fornecimento dos medicamentos registrados na Anvisa, adquiridos por órgãos da administração pública', 'Fornecimento dos medicamentos registrados na Anvisa, quando adquiridos por órgãos da administração pública direta, autarquias, fundações públicas e entidades imunes, observado o art. 146 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200011', 'Fornecimento das composições para nutrição enteral e parenteral quando adquiridas por órgãos da administração pública (Anexo VI)', 'Fornecimento das composições para nutrição enteral e parenteral, composições especiais e fórmulas nutricionais destinadas às pessoas com erros inatos do metabolismo relacionadas no Anexo VI da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH, quando adquiridas por órgãos da administração pública direta, autarquias e fundações públicas, observado o art. 146 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200012', 'Situação de emergência de saúde pública reconhecida pelo Poder público', 'Situação de emergência de saúde pública reconhecida pelo Poder Legislativo federal, estadual, distrital ou municipal competente, ato conjunto do Ministro da Fazenda e do Comitê Gestor do IBS poderá ser editado, a qualquer momento, limitada a vigência do benefício ao período e à localidade da emergência de saúde pública, observado o art. 146 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200013', 'Fornecimento de tampões higiênicos, absorventes higiênicos internos ou externos', 'Fornecimento de tampões higiênicos, absorventes higiênicos internos ou externos, descartáveis ou reutilizáveis, calcinhas absorventes e coletores menstruais, observado o art. 147 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200014', 'Fornecimento dos produtos hortícolas, frutas e ovos (Anexo XV)', 'Fornecimento dos produtos hortícolas, frutas e ovos, relacionados no Anexo XV da Lei Complementar nº 214 , de 2025, com a especificação das respectivas classificações da NCM/SH e desde que não cozidos, observado o art. 148 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200015', 'Venda de automóveis de passageiros de fabricação nacional adquiridos por motoristas profissionais ou pessoas com deficiência', 'Venda de automóveis de passageiros de fabricação nacional de, no mínimo, 4 (quatro) portas, inclusive a de acesso ao bagageiro, quando adquiridos por motoristas profissionais que exerçam, comprovadamente, em automóvel de sua propriedade, atividade de condutor autônomo de passageiros, na condição de titular de autorização, permissão ou concessão do poder público, e que destinem o automóvel à utilização na categoria de aluguel (táxi), ou por pessoas com deficiência física, visual, auditiva, deficiência mental severa ou profunda, transtorno do espectro autista, com prejuízos na comunicação social e em padrões restritos ou repetitivos de comportamento de nível moderado ou grave, nos termos da legislação relativa à matéria, observado o disposto no art. 149 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200016', 'Prestação de serviços de pesquisa e desenvolvimento por Instituição Científica, Tecnológica e de Inovação (ICT)', 'Prestação de serviços de pesquisa e desenvolvimento por Instituição Científica, Tecnológica e de Inovação (ICT) sem fins lucrativos para a administração pública direta, autarquias e fundações públicas ou para o contribuinte sujeito ao regime regular do IBS e da CBS, observado o disposto no art. 156 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200017', 'Operações relacionadas ao FGTS', 'Operações relacionadas ao FGTS, considerando aquelas necessárias à aplicação da Lei nº 8.036, de 1990, realizadas pelo Conselho Curador ou Secretaria Executiva do FGTS, observado o art. 212 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200018', 'Operações de resseguro e retrocessão', 'Operações de resseguro e retrocessão ficam sujeitas à incidência à alíquota zero, inclusive quando os prêmios de resseguro e retrocessão forem cedidos ao exterior, observado o art. 223 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200019', 'Importador dos serviços financeiros contribuinte', 'Importador dos serviços financeiros que seja contribuinte e tenha direito de apropriação de créditos na aquisição do mesmo serviço financeiro no País, observado o art. 231 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200020', 'Operação praticada por sociedades cooperativas optantes por regime específico do IBS e CBS', 'Operação praticada por sociedades cooperativas optantes por regime específico do IBS e CBS, quando o associado destinar bem ou serviço à cooperativa de que participa, e a cooperativa fornecer bem ou serviço ao associado sujeito ao regime regular do IBS e da CBS, observado o art. 271 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200021', 'Serviços de transporte público coletivo de passageiros ferroviário e hidroviário', 'Serviços de transporte público coletivo de passageiros ferroviário e hidroviário urbanos, semiurbanos e metropolitanos, observado o art. 285 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200022', 'Operação originada fora da ZFM que destine bem material industrializado a contribuinte estabelecido na ZFM', 'Operação originada fora da Zona Franca de Manaus que destine bem material industrializado de origem nacional a contribuinte estabelecido na Zona Franca de Manaus que seja habilitado nos termos do art. 442 da Lei Complementar nº 214, de 2025, e sujeito ao regime regular do IBS e da CBS ou optante pelo regime do Simples Nacional de que trata o art. 12 da Lei Complementar nº 123, de 2006, observado o art. 445 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('200', '200023', 'Operação realizada por indústria incentivada que destine bem material intermediário para outra indústria incentivada na ZFM', 'Operação realizada por indústria incentivada que destine bem material intermediário para outra indústria incentivada na Zona Franca de Manaus, desde que a entrega ou disponibilização dos bens ocorra dentro da referida área, observado o art. 448 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200024', 'Operação originada fora das Áreas de Livre Comércio destinadas a contribuinte estabelecido nas Áreas de Livre Comércio', 'Operação originada fora das Áreas de Livre Comércio que destine bem material industrializado de origem nacional a contribuinte estabelecido nas Áreas de Livre Comércio que seja habilitado nos termos do art. 456 da Lei Complementar nº 214, de 2025, e sujeito ao regime regular do IBS e da CBS ou optante pelo regime do Simples Nacional de que trata o art. 12 da Lei Complementar nº 123, de 2006, observado o art. 463 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('200', '200025', 'Fornecimento dos serviços de educação relacionados ao Programa Universidade para Todos (Prouni)', 'Fornecimento dos serviços de educação relacionados ao Programa Universidade para Todos (Prouni), instituído pela Lei nº 11.096, de 13 de janeiro de 2005, observado o art. 308 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200026', 'Locação de imóveis localizados nas zonas reabilitadas', 'Locação de imóveis localizados nas zonas reabilitadas, pelo prazo de 5 (cinco) anos, contado da data de expedição do habite-se, e relacionados a projetos de reabilitação urbana de zonas históricas e de áreas críticas de recuperação e reconversão urbanística dos Municípios ou do Distrito Federal, a serem delimitadas por lei municipal ou distrital, observado o art. 158 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200027', 'Operações de locação, cessão onerosa e arrendamento de bens imóveis', 'Operações de locação, cessão onerosa e arrendamento de bens imóveis, observado o art. 261 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200028', 'Fornecimento dos serviços de educação (Anexo II)', 'Fornecimento dos serviços de educação relacionados no Anexo II da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da Nomenclatura Brasileira de Serviços, Intangíveis e Outras Operações que Produzam Variações no Patrimônio (NBS), observado o art. 129 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200029', 'Fornecimento dos serviços de saúde humana (Anexo III)', 'Fornecimento dos serviços de saúde humana relacionados no Anexo III da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NBS, observado o art. 130 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200030', 'Venda dos dispositivos médicos (Anexo IV)', 'Venda dos dispositivos médicos relacionados no Anexo IV da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH, observado o art. 131 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200031', 'Fornecimento dos dispositivos de acessibilidade próprios para pessoas com deficiência (Anexo V)', 'Fornecimento dos dispositivos de acessibilidade próprios para pessoas com deficiência relacionados no Anexo V da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH, observado o art. 132 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200032', 'Fornecimento dos medicamentos registrados na Anvisa ou produzidos por farmácias de manipulação, ressalvados os medicamentos sujeitos à alíquota zero', 'Fornecimento dos medicamentos registrados na Anvisa ou produzidos por farmácias de manipulação, ressalvados os medicamentos sujeitos à alíquota zero de que trata o art. 146 da Lei Complementar nº 214, de 2025, observado o art. 133 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200033', 'Fornecimento das composições para nutrição enteral e parenteral (Anexo VI)', 'Fornecimento das composições para nutrição enteral e parenteral, composições especiais e fórmulas nutricionais destinadas às pessoas com erros inatos do metabolismo relacionadas no Anexo VI da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH, observado o art. 133 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200034', 'Fornecimento dos alimentos destinados ao consumo humano (Anexo VII)', 'Fornecimento dos alimentos destinados ao consumo humano relacionados no Anexo VII da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH, observado o art. 135 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200035', 'Fornecimento dos produtos de higiene pessoal e limpeza (Anexo VIII)', 'Fornecimento dos produtos de higiene pessoal e limpeza relacionados no Anexo VIII da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH, observado o art. 136 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200036', 'Fornecimento de produtos agropecuários, aquícolas, pesqueiros, florestais e extrativistas vegetais in natura', 'Fornecimento de produtos agropecuários, aquícolas, pesqueiros, florestais e extrativistas vegetais in natura, observado o art. 137 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200037', 'Fornecimento de serviços ambientais de conservação ou recuperação da vegetação nativa', 'Fornecimento de serviços ambientais de conservação ou recuperação da vegetação nativa, mesmo que fornecidos sob a forma de manejo sustentável de sistemas agrícolas, agroflorestais e agrossilvopastoris, em conformidade com as definições e requisitos da legislação específica, observado o art. 137 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200038', 'Fornecimento dos insumos agropecuários e aquícolas (Anexo IX)', 'Fornecimento dos insumos agropecuários e aquícolas relacionados no Anexo IX da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH e da NBS, observado o art. 138 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200039', 'Fornecimento dos bens e serviços relacionados com produções nacionais artísticas, culturais, de eventos, jornalísticas e audiovisuais (Anexo X)', 'Fornecimento dos bens e serviços listados no Anexo X da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NCM/SH e NBS, nos casos relacionados com produções nacionais artísticas, culturais, de eventos, jornalísticas e audiovisuais, observado o art. 139 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200040', 'Fornecimento de serviços de comunicação institucional à administração pública', 'Fornecimento dos seguintes serviços de comunicação institucional à administração pública direta, autarquias e fundações públicas: serviços direcionados ao planejamento, criação, programação e manutenção de páginas eletrônicas da administração pública, ao monitoramento e gestão de suas redes sociais e à otimização de páginas e canais digitais para mecanismos de buscas e produção de mensagens, infográficos, painéis interativos e conteúdo institucional, serviços de relações com a imprensa, que reúnem estratégias organizacionais para promover e reforçar a comunicação dos órgãos e das entidades contratantes com seus públicos de interesse, por meio da interação com profissionais da imprensa, e serviços de relações públicas, que compreendem o esforço de comunicação planejado, coeso e contínuo que tem por objetivo estabelecer adequada percepção da atuação e dos objetivos institucionais, a partir do estímulo à compreensão mútua e da manutenção de padrões de relacionamento e fluxos de informação entre os órgãos e as entidades contratantes e seus públicos de interesse, no País e no exterior, observado o art. 140 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200041', 'Fornecimento de serviço de educação desportiva (art. 141. I)', 'Operações relacionadas às seguintes atividades desportivas: fornecimento de serviço de educação desportiva, classificado no código 1.2205.12.00 da NBS, observado o art. 141 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200042', 'Fornecimento de serviço de gestão e exploração do desporto (art. 141. II)', 'Operações relacionadas às seguintes atividades desportivas: gestão e exploração do desporto por associações e clubes esportivos filiados ao órgão estadual ou federal responsável pela coordenação dos desportos, observado o art. 141 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200043', 'Fornecimento à administração pública dos serviços e dos bens relativos à soberania (Anexo XI)', 'Fornecimento à administração pública direta, autarquias e fundações púbicas dos serviços e dos bens relativos à soberania e à segurança nacional, à segurança da informação e à segurança cibernética relacionados no Anexo XI da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NBS e da NCM/SH, observado o art. 142 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200044', 'Operações e prestações de serviços de segurança da informação e segurança cibernética desenvolvidos por sociedade que tenha sócio brasileiro (Anexo XI)', 'Operações e prestações de serviços de segurança da informação e segurança cibernética desenvolvidos por sociedade que tenha sócio brasileiro com o mínimo de 20% (vinte por cento) do seu capital social, relacionados no Anexo XI da Lei Complementar nº 214, de 2025, com a especificação das respectivas classificações da NBS e da NCM/SH, observado o art. 142 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200045', 'Operações relacionadas a projetos de reabilitação urbana de zonas históricas e de áreas críticas de recuperação e reconversão urbanística', 'Operações relacionadas a projetos de reabilitação urbana de zonas históricas e de áreas críticas de recuperação e reconversão urbanística dos Municípios ou do Distrito Federal, a serem delimitadas por lei municipal ou distrital, observado o art. 158 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200046', 'Operações com bens imóveis', 'Operações com bens imóveis, observado o art. 261 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200047', 'Bares e Restaurantes', 'Bares e Restaurantes, observado o art. 275 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200048', 'Hotelaria, Parques de Diversão e Parques Temáticos', 'Hotelaria, Parques de Diversão e Parques Temáticos, observado o art. 281 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200049', 'Transporte coletivo de passageiros rodoviário, ferroviário e hidroviário', 'Transporte coletivo de passageiros rodoviário, ferroviário e hidroviário intermunicipais e interestaduais, observado o art. 286 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200050', 'Serviços de transporte aéreo regional coletivo de passageiros ou de carga', 'Serviços de transporte aéreo regional coletivo de passageiros ou de carga, observado o art. 287 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200051', 'Agências de Turismo', 'Agências de Turismo, observado o art. 289 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200052', 'Prestação de serviços de profissões intelectuais', 'Prestação de serviços das seguintes profissões intelectuais de natureza científica, literária ou artística, submetidas à fiscalização por conselho profissional: administradores, advogados, arquitetos e urbanistas, assistentes sociais, bibliotecários, biólogos, contabilistas, economistas, economistas domésticos, profissionais de educação física, engenheiros e agrônomos, estatísticos, médicos veterinários e zootecnistas, museólogos, químicos, profissionais de relações públicas, técnicos industriais e técnicos agrícolas, observado o art. 127 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200053', 'Fornecimento de medicamentos registrados na Anvisa, quando classificados como soros ou vacinas', 'Fornecimento de medicamentos registrados na Anvisa, quando classificados como soros ou vacinas, observado o art. 146 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('200', '200054', 'Fornecimento de bem material pela cooperativa de produção agropecuária a associado não sujeito ao regime regular do IBS e da CBS', 'Fornecimento de bem material pela cooperativa de produção agropecuária a associado não sujeito ao regime regular do IBS e da CBS com anulação de créditos referentes ao bem fornecido, observado o art. 271 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 1),
			('220', '220001', 'Incorporação imobiliária submetida ao regime especial de tributação', 'Incorporação imobiliária submetida ao regime especial de tributação, observado o art. 485 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('220', '220002', 'Incorporação imobiliária submetida ao regime especial de tributação', 'Incorporação imobiliária submetida ao regime especial de tributação, observado o art. 485 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('220', '220003', 'Alienação de imóvel decorrente de parcelamento do solo', 'Alienação de imóvel decorrente de parcelamento do solo, observado o art. 486 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('221', '221001', 'Locação, cessão onerosa ou arrendamento de bem imóvel com alíquota sobre a receita bruta', 'Locação, cessão onerosa ou arrendamento de bem imóvel com alíquota sobre a receita bruta, observado o art. 487 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('221', '221002', 'Incorporação imobiliária submetida ao regime especial de tributação', 'Incorporação imobiliária submetida ao regime especial de tributação, observado o art. 485 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('221', '221003', 'Incorporação imobiliária submetida ao regime especial de tributação', 'Incorporação imobiliária submetida ao regime especial de tributação, observado o art. 485 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('221', '221004', 'Alienação de imóvel decorrente de parcelamento do solo', 'Alienação de imóvel decorrente de parcelamento do solo, observado o art. 486 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('222', '222001', 'Transporte internacional de passageiros, caso os trechos de ida e volta sejam vendidos em conjunto', 'Transporte internacional de passageiros, caso os trechos de ida e volta sejam vendidos em conjunto, a base de cálculo será a metade do valor cobrado, observado o Art. 12 § 8º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('400', '400001', 'Fornecimento de serviços de transporte público coletivo de passageiros rodoviário e metroviário', 'Fornecimento de serviços de transporte público coletivo de passageiros rodoviário e metroviário de caráter urbano, semiurbano e metropolitano, sob regime de autorização, permissão ou concessão pública, observado o art. 157 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('400', '400002', 'Fornecimento de serviços de transporte público coletivo de passageiros rodoviário e metroviário com medição por quilômetro rodado', 'Fornecimento de serviços de transporte público coletivo de passageiros rodoviário e metroviário de caráter urbano, semiurbano e metropolitano, sob regime de autorização, permissão ou concessão pública, com medição por quilômetro rodado, observado o art. 157 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410001', 'Fornecimento de bonificações quando constem no documento fiscal e que não dependam de evento posterior', 'Fornecimento de bonificações quando constem do respectivo documento fiscal e que não dependam de evento posterior, observado o art. 5º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410002', 'Transferências entre estabelecimentos pertencentes ao mesmo contribuinte', 'Transferências entre estabelecimentos pertencentes ao mesmo contribuinte, observado o art. 6º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410003', 'Doações sem contraprestação em benefício do doador', 'Doações que não tenham por objeto bens ou serviços que tenham permitido a apropriação de créditos pelo doador, observado o art. 6º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410004', 'Exportações de bens e serviços', 'Exportações de bens e serviços, observado o art. 8º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410005', 'Fornecimentos realizados pela União, pelos Estados, pelo Distrito Federal e pelos Municípios', 'Fornecimentos realizados pela União, pelos Estados, pelo Distrito Federal e pelos Municípios, observado o art. 9º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410006', 'Fornecimentos realizados por entidades religiosas e templos de qualquer culto', 'Fornecimentos realizados por entidades religiosas e templos de qualquer culto, inclusive suas organizações assistenciais e beneficentes, observado o art. 9º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410007', 'Fornecimentos realizados por partidos políticos, entidades sindicais e instituições de educação e de assistência social', 'Fornecimentos realizados por partidos políticos, inclusive suas fundações, entidades sindicais dos trabalhadores e instituições de educação e de assistência social, sem fins lucrativos, observado o art. 9º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410008', 'Fornecimentos de livros, jornais, periódicos e do papel destinado a sua impressão', 'Fornecimentos de livros, jornais, periódicos e do papel destinado a sua impressão, observado o art. 9º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410009', 'Fornecimentos de fonogramas e videofonogramas musicais produzidos no Brasil', 'Fornecimentos de fonogramas e videofonogramas musicais produzidos no Brasil contendo obras musicais ou literomusicais de autores brasileiros e/ou obras em geral interpretadas por artistas brasileiros, bem como os suportes materiais ou arquivos digitais que os contenham, salvo na etapa de replicação industrial de mídias ópticas de leitura a laser, observado o art. 9º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410010', 'Fornecimentos de serviço de comunicação nas modalidades de radiodifusão sonora e de sons e imagens de recepção livre e gratuita', 'Fornecimentos de serviço de comunicação nas modalidades de radiodifusão sonora e de sons e imagens de recepção livre e gratuita, observado o art. 9º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410011', 'Fornecimentos de ouro, quando definido em lei como ativo financeiro ou instrumento cambial', 'Fornecimentos de ouro, quando definido em lei como ativo financeiro ou instrumento cambial, observado o art. 9º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410012', 'Fornecimento de condomínio edilício não optante pelo regime regular', 'Fornecimento de condomínio edilício não optante pelo regime regular, observado o art. 26 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410013', 'Exportações de combustíveis', 'Exportações de combustíveis, observado o art. 98 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410014', 'Fornecimento de produtor rural não contribuinte', 'Fornecimento de produtor rural não contribuinte, observado o art. 164 da Lei Complementar nº 214, de 2025.', 0, 0, 1, 0, 0, 0, 0, 0),
			('410', '410015', 'Fornecimento por transportador autônomo não contribuinte', 'Fornecimento por transportador autônomo não contribuinte, observado o art. 169 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410016', 'Fornecimento ou aquisição de resíduos sólidos', 'Fornecimento ou aquisição de resíduos sólidos, observado o art. 170 da Lei Complementar nº 214, de 2025.', 0, 0, 1, 0, 0, 0, 0, 0),
			('410', '410017', 'Aquisição de bem móvel com crédito presumido sob condição de revenda realizada', 'Aquisição de bem móvel com crédito presumido sob condição de revenda realizada, observado o art. 171 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410018', 'Operações relacionadas aos fundos garantidores e executores de políticas públicas', 'Operações relacionadas aos fundos garantidores e executores de políticas públicas, inclusive de habitação, previstos em lei, assim entendidas os serviços prestados ao fundo pelo seu agente operador e por entidade encarregada da sua administração, observado o art. 213 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410019', 'Exclusão da gorjeta na base de cálculo no fornecimento de alimentação', 'Exclusão da gorjeta na base de cálculo no fornecimento de alimentação, observado o art. 274 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410020', 'Exclusão do valor de intermediação na base de cálculo no fornecimento de alimentação', 'Exclusão do valor de intermediação na base de cálculo no fornecimento de alimentação, observado o art. 274 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410021', 'Contribuição de que trata o art. 149-A da Constituição Federal', 'Contribuição de que trata o art. 149-A da Constituição Federal, observado o art. 12 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410022', 'Consolidação da propriedade do bem pelo credor', 'Consolidação da propriedade pelo credor de bens móveis ou imóveis que tenham sido objeto de garantia, observado o art. 200 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410023', 'Alienação de bens móveis ou imóveis que tenham sido objeto de garantia em que o prestador da garantia não seja contribuinte', 'Alienação de bens móveis ou imóveis que tenham sido objeto de garantia constituída em favor de credor em que o prestador da garantia não seja contribuinte, observado o art. 200 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410024', 'Consolidação da propriedade do bem pelo grupo de consórcio', 'Consolidação da propriedade pelo grupo de consórcio de bem que tenha sido objeto de garantia, observado o art. 204 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410025', 'Alienação de bem que tenha sido objeto de garantia em que o prestador da garantia não seja contribuinte', 'Alienação de bem que tenha sido objeto de garantia constituída em favor do grupo de consórcio em que o prestador da garantia não seja contribuinte, observado o art. 204 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410026', 'Doação com anulação de crédito', 'Doações sem contraprestação em benefício do doador, com anulação de crédito apropriados pelo doador referente ao fornecimento doado, observado o art. 6º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 1),
			('410', '410027', 'Exportação de serviço ou de bem imaterial', 'Fornecimento de bens e serviços, desde que vinculados direta e exclusivamente à exportação de bens materiais ou associados à entrega no exterior de bens materiais, observado o art. 6º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410028', 'Operações com bens imóveis realizadas por pessoas físicas não consideradas contribuintes', 'Operações com bens imóveis realizadas por pessoas físicas não consideradas contribuintes do regime regular do IBS e da CBS, observado o art. 251 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410029', 'Operações acobertadas somente pelo ICMS', 'Operações não sujeitas à incidência de IBS e de CBS, alcançadas apenas por obrigação acessória do ICMS, observado o art. 4º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410030', 'Estorno de crédito por perecimento, deteriorização, roubo, furto ou extravio.', 'Estorno de crédito apropriado de bens adquiridos e venham a perecer, deteriorar-se ou ser objeto de roubo, furto ou extravio, observado o art. 47 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 1),
			('410', '410031', 'Fornecimento em período anterior ao início de vigência de incidências de CBS e IBS', 'Fornecimento em período anterior ao início de vigência de incidências de CBS e IBS, observado o art. 544 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410032', 'Tributos incidentes na operação que não integram a base de cálculo do IBS e da CBS', 'Tributos incidentes na operação que não integram a base de cálculo do IBS e da CBS, observado o art. 12 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410033', 'Operações de Fundos de Investimento Imobiliário (FII) e Fundos de Investimento nas Cadeias Produtivas do Agronegócio (Fiagro)', 'Operações com bens imóveis, inclusive operações com direitos reais sobre bens imóveis, realizadas por Fundos de Investimento Imobiliário (FII) e Fundos de Investimento nas Cadeias Produtivas do Agronegócio (Fiagro), observado o art. 26 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410034', 'Operações de fundos de investimento', 'Fundos de investimento cujo patrimônio seja constituído exclusivamente por aplicações em participações societárias, certificados, direitos, títulos, valores mobiliários e demais ativos financeiros permitidos pela Comissão de Valores Mobiliários, observado o art. 26 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410035', 'Fornecimento realizado por nanoempreendedor', 'Fornecimento realizado por nanoempreendedor, observado o art. 26 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410036', 'Descontos incondicionais', 'Descontos incondicionais, observado o art. 12 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410037', 'Importação os bens materiais sem incidência de IBS e CBS', 'Importação os bens materiais sem incidência de IBS e CBS, observado o art. 66 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('410', '410999', 'Operações não onerosas sem previsão de tributação, não especificadas anteriormente', 'Operações não onerosas sem previsão de tributação, não especificadas anteriormente, observado o art. 4º da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('510', '510001', 'Operações, sujeitas a diferimento, com energia elétrica, relativas à importação, geração, comercialização, distribuição e transmissão', 'Operações, sujeitas a diferimento, com energia elétrica ou com direitos a ela relacionados, relativas à importação, geração, comercialização, distribuição e transmissão, observado o art. 28 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('515', '515001', 'Operações, sujeitas a diferimento, com insumos agropecuários e aquícolas (Anexo IX)', 'Operações, sujeitas a diferimento, com insumos agropecuários e aquícolas, observado o art. 138 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('550', '550001', 'Exportações de bens materiais', 'Exportações de bens materiais, observado o art. 82 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550002', 'Regime de Trânsito', 'Regime de Trânsito, observado o art. 84 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550003', 'Regimes de Depósito (art. 85)', 'Regimes de Depósito, observado o art. 85 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550004', 'Regimes de Depósito (art. 87)', 'Regimes de Depósito, observado o art. 87 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550005', 'Regimes de Depósito (art. 87, Parágrafo único)', 'Regimes de Depósito, observado o art. 87 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550006', 'Regimes de Permanência Temporária', 'Regimes de Permanência Temporária, observado o art. 88 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550007', 'Regimes de Aperfeiçoamento', 'Regimes de Aperfeiçoamento, observado o art. 90 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550008', 'Importação de bens para o Regime de Repetro-Temporário', 'Importação de bens para o Regime de Repetro-Temporário, de que tratam o inciso I do art. 93 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550009', 'GNL-Temporário', 'GNL-Temporário, de que trata o inciso II do art. 93 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550010', 'Repetro-Permanente', 'Repetro-Permanente, de que trata o inciso III do art. 93 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550011', 'Repetro-Industrialização', 'Repetro-Industrialização, de que trata o inciso IV do art. 93 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550012', 'Repetro-Nacional', 'Repetro-Nacional, de que trata o inciso V do art. 93 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550013', 'Repetro-Entreposto', 'Repetro-Entreposto, de que trata o inciso VI do art. 93 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550014', 'Zona de Processamento de Exportação', 'Zona de Processamento de Exportação, observado os arts. 99, 100 e 102 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550015', 'Regime Tributário para Incentivo à Modernização e à Ampliação da Estrutura Portuária', 'Regime Tributário para Incentivo à Modernização e à Ampliação da Estrutura Portuária - Reporto, observado o art. 105 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550016', 'Regime Especial de Incentivos para o Desenvolvimento da Infraestrutura', 'Regime Especial de Incentivos para o Desenvolvimento da Infraestrutura - Reidi, observado o art. 106 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550017', 'Regime Tributário para Incentivo à Atividade Naval - Renaval (Art. 107, I)', 'Fornecimentos de embarcações registradas ou pré-registradas no Registro Especial Brasileiro - REB para incorporação ao ativo imobilizado de adquirente sujeito ao regime regular do IBS e da CBS, observado o art. 107 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550018', 'Desoneração da aquisição de bens de capital', 'Desoneração da aquisição de bens de capital, observado o art. 109 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550019', 'Importação de bem material por indústria incentivada para utilização na ZFM', 'Importação de bem material por indústria incentivada para utilização na Zona Franca de Manaus, observado o art. 443 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550020', 'Áreas de livre comércio', 'Áreas de livre comércio, observado o art. 461 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550021', 'Industrialização destinada a exportações', 'Fornecimento de produtos agropecuários in natura para contribuinte do regime regular que promova industrialização destinada a exportação, observado o art. 82 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550022', 'Regime Especial de Incentivos para a Produção de Hidrogênio de Baixa Emissão de Carbono (Rehidro)', 'Regime Especial de Incentivos para a Produção de Hidrogênio de Baixa Emissão de Carbono (Rehidro), observado o art. 106 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550023', 'Operações com hidrocarbonetos líquidos derivados de petróleo não combustíveis ou de gás natural, inclusive nafta', 'Operações com hidrocarbonetos líquidos derivados de petróleo não combustíveis ou de gás natural, inclusive nafta, observado o art. 172 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550024', 'Regime Tributário para Incentivo à Atividade Naval - Renaval (Art. 107, II)', 'Importações e nas aquisições no mercado interno de máquinas, equipamentos e veículos destinados a utilização nas atividades de que trata o inciso IIIdo art. 107 efetuadas para incorporação a seu ativo imobilizado, observado o art. 107 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('550', '550025', 'Regime Tributário para Incentivo à Atividade Naval - Renaval (Art. 107, III)', 'Importações e nas aquisições no mercado interno de matérias-primas, produtos intermediários, partes, peças e componentes para utilização na construção, conservação, modernização e reparo de embarcações pré-registradas ou registradas no REB, observado o art. 107 da Lei Complementar nº 214, de 2025.', 0, 1, 0, 0, 0, 0, 0, 0),
			('620', '620001', 'Tributação monofásica sobre combustíveis', 'Tributação monofásica sobre combustíveis, observados os art. 172 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 1, 0, 0, 0, 0),
			('620', '620002', 'Tributação monofásica com responsabilidade pela retenção sobre combustíveis', 'Tributação monofásica com responsabilidade pela retenção sobre combustíveis, observado o art. 178 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 1, 1, 0, 0, 0),
			('620', '620003', 'Tributação monofásica com responsabilidade de retenção de tributos por terceiros', 'Tributação monofásica com responsabilidade de retenção de tributos por terceiros, observado o art. 178 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('620', '620004', 'Tributação monofásica sobre mistura de EAC com gasolina A em percentual superior ao obrigatório', 'Tributação monofásica sobre mistura de EAC com gasolina A em percentual superior ou inferior ao obrigatório, observado o art. 179 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 1, 0, 0),
			('620', '620005', 'Tributação monofásica sobre mistura de EAC com gasolina A em percentual inferior ao obrigatório', 'Tributação monofásica sobre mistura de EAC com gasolina A em percentual superior ou inferior ao obrigatório, observado o art. 179 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 1, 0, 0),
			('620', '620006', 'Tributação monofásica sobre combustíveis cobrada anteriormente', 'Tributação monofásica sobre combustíveis cobrada anteriormente, observador o art. 180 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 1, 0, 0),
			('620', '620007', 'Perecimento, deteriorização, roubo, furto ou extravio no regime monofásico', 'Perecimento, deteriorização, roubo, furto ou extravio no regime monofásico sem estorno de crédito, observado o art. 47 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('800', '800001', 'Fusão, cisão ou incorporação', 'Fusão, cisão ou incorporação, observado o art. 55 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('800', '800002', 'Transferência de crédito do associado, inclusive as cooperativas singulares', 'Transferência de crédito do associado, inclusive as cooperativas singulares, para cooperativa de que participa das operações antecedentes às operações em que fornece bens e serviços e os créditos presumidos, observado o art. 272 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('810', '810001', 'Crédito presumido de IBS sobre o valor apurado nos fornecimentos a partir da ZFM', 'Crédito presumido de IBS sobre o valor apurado nos fornecimentos a partir da Zona Franca de Manaus, observado o art. 450 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('811', '811001', 'Anulação de Crédito por Saídas Imunes/Isentas', 'Anulação de crédito proporcional ao valor das operações imunes e isentas, observado o art. 51 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('811', '811002', 'Débitos de notas fiscais não processadas na apuração', 'Débitos de notas fiscais não processadas na apuração, observado o art. 45 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('811', '811003', 'Desenquadramento do Simples Nacional', 'Débitos apurados após o desenquadramento do regime Simples Nacional, observado o art. 41 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('820', '820001', 'Documento com informações de fornecimento de serviços de planos de assistência à saúde elencados no art. 234 da Lei Complementar nº214, de 2025', 'Documento com informações de fornecimento de serviços de planos de assistência à saúde elencados no art. 234 da Lei Complementar nº 214, de 2025, mas com tributação realizada por outro meio', 0, 0, 0, 0, 0, 0, 0, 0),
			('820', '820002', 'Documento com informações de fornecimento de serviços de planos de assistência funerária', 'Documento com informações de fornecimento de serviços de planos de assinstência funerária, mas com tributação realizada por outro meio, observado o art. 236 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('820', '820003', 'Documento com informações de fornecimento de serviços de planos de assistência à saúde de animais domésticos', 'Documento com informações de fornecimento de serviços de planos de assinstência à saúde de animais domésticos, mas com tributação realizada por outro meio, observado o art. 243 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('820', '820004', 'Documento com informações de prestação de serviços de consursos de prognósticos', 'Documento com informações de prestação de serviços de consursos de prognósticos, mas com tributação realizada por outro meio, observado o art. 248 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('820', '820005', 'Documento com informações de alienação de bens imóveis', 'Documento com informações de alienação de bens imóveis, mas com tributação realizada por outro meio, observado o art. 254 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('820', '820006', 'Documento com informações de fornecimento de serviços de exploração de via', 'Documento com informações de fornecimento de serviços de exploração de via, mas com tributação realizada por outro meio, observado o art. 11 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('820', '820007', 'Documento com informações de fornecimento de serviços financeiros', 'Documento com informações de fornecimento de serviços financeiros, mas com tributação realizada por outro meio, observado o art. 181 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('820', '820008', 'Documento com informações de fornecimento de serviço continuado, mas com tributação realizada em fatura anterior', 'Documento com informações de fornecimento de serviço continuado, mas com tributação realizada em fatura anterior, observado o art. 10 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('820', '820009', 'Cobrança relativa a fornecimentos declarados em outro documento', 'Cobrança relativa a fornecimentos declarados em outro documento, observado o art. 60 da Lei Complementar nº 214, de 2025.', 0, 0, 0, 0, 0, 0, 0, 0),
			('830', '830001', 'Documento com exclusão da BC da CBS e do IBS de energia elétrica fornecida pela distribuidora à UC', 'Documento com exclusão da base de cálculo da CBS e do IBS refrente à energia elétrica fornecida pela distribuidora à unidade consumidora, conforme Art 28, parágrafos 3° e 4°.', 0, 0, 0, 0, 0, 0, 0, 0);

			-- Deixar CBSIBS_CLASSTRIB igual a temporária
			MERGE INTO CBSIBS_CLASSTRIB AS T
			USING ##CBSIBS_CLASSTRIB_SEFAZ AS S
			ON (T.cCLASSTRIB = S.cCLASSTRIB)
			WHEN MATCHED THEN
				UPDATE SET T.CST = S.CST, T.Nome = S.Nome, T.DESCRICAO = S.DESCRICAO, 
						T.ind_RedutorBC = S.ind_RedutorBC, T.ind_gTribRegular = S.ind_gTribRegular, T.ind_CredPres = S.ind_CredPres, 
						T.indMono = S.indMono, T.indMonoReten = S.indMonoReten, T.indMonoRet = S.indMonoRet, T.indMonoDif = S.indMonoDif, 
						T.ind_gEstornoCred = S.ind_gEstornoCred, T.ATUALIZADOEM = GETDATE(), T.ATUALIZADOPOR = 1
			WHEN NOT MATCHED THEN
				INSERT (CST, cCLASSTRIB, Nome, Descricao, ind_RedutorBC, ind_gTribRegular, ind_CredPres, indMono, indMonoReten, indMonoRet, indMonoDif, ind_gEstornoCred, ATUALIZADOEM) 
				VALUES (S.CST, S.cCLASSTRIB, S.Nome, S.Descricao, S.ind_RedutorBC, S.ind_gTribRegular, S.ind_CredPres, S.indMono, S.indMonoReten, S.indMonoRet, S.indMonoDif, S.ind_gEstornoCred, GETDATE())
			WHEN NOT MATCHED BY SOURCE THEN
				DELETE;
			
			UPDATE ControleScriptInterno SET Versao = @VERSAOSEFAZ, ExecutadoEm = GetDate() WHERE NomeInterno = 'CBSIBS_CLASSTRIB';
			DROP TABLE ##CBSIBS_CLASSTRIB_SEFAZ;
		END";

			// After the MERGE, CBSIBS_CLASSTRIB holds exactly the staged codes. Matched rows get
			// every staged column overwritten, plus ATUALIZADOEM set to GETDATE() and
			// ATUALIZADOPOR set to 1. New codes are inserted with only ATUALIZADOEM stamped, and
			// rows missing from the list are deleted. cCLASSTRIB must stay unique in the list,
			// because MERGE raises an error when two source rows hit the same target row, and the
			// step then rolls back. The staging table is dropped only at the end of the block,
			// after Versao is set.
			return script;
		}

		/// <summary>
		/// Returns the batch for CLASSTRIB_DETALHE. It uses the same version preamble and staging
		/// guard as the main-table batch, keyed on the 'CLASSTRIB_DETALHE' control row and on
		/// whether CLASSTRIB_DETALHE is empty. Instead of a MERGE, it deletes detail rows whose
		/// code is gone from CBSIBS_CLASSTRIB, then deletes rows whose validity window contains the
		/// current time, and finally inserts every staged row. The result is that the currently
		/// valid detail rows are replaced wholesale, while rows valid only in the past or future
		/// are left alone.
		/// </summary>
		private static string _ObterScript_CLASSTRIB_DETALHE()
		{
			// Each staged row gives cCLASSTRIB, pRedAliqCBS and pRedAliqIBS, in that order.
			// '200025', with 100 and 60, is the only row where the two values differ. The final
			// insert copies every staged row without checking CBSIBS_CLASSTRIB; only rows already
			// present in the detail table are pruned against it. The same rules hold as in the
			// main batch: double the braces and double quotes for C#, and double the apostrophes
			// for SQL.
			string script = $@"
		DECLARE @VERSAO INT, @VERSAOSEFAZ INT

		SET @VERSAOSEFAZ = {VersaoSefazAtual};

		SELECT @VERSAO = MAX(Versao) FROM ControleScriptInterno WHERE NomeInterno = 'CLASSTRIB_DETALHE';
		IF @VERSAO IS NULL
			INSERT INTO ControleScriptInterno(NomeInterno, Versao) VALUES ('CLASSTRIB_DETALHE', 0);
		IF @VERSAO IS NULL OR NOT EXISTS (SELECT 1 FROM CLASSTRIB_DETALHE)
			SET @VERSAO = 0;

		IF @VERSAOSEFAZ > @VERSAO AND ISNULL(OBJECT_ID('##CLASSTRIB_DETALHE_SEFAZ'),0) = 0
		BEGIN
			-- Criar temporária com a tabela da Sefaz
			SELECT * INTO ##CLASSTRIB_DETALHE_SEFAZ FROM CLASSTRIB_DETALHE WHERE 1=2;
			
		INSERT INTO ##CLASSTRIB_DETALHE_SEFAZ (cCLASSTRIB, pRedAliqCBS, pRedAliqIBS)
			VALUES
				('011001', 60, 60),
				('011002', 60, 60),
				('011003', 60, 60),
				('011005', 30, 30),
				('200001', 100, 100),
				('200002', 100, 100),
				('200003', 100, 100),
				('200004', 100, 100),
				('200005', 100, 100),
				('200006', 100, 100),
				('200007', 100, 100),
				('200008', 100, 100),
				('200009', 100, 100),
				('200010', 100, 100),
				('200011', 100, 100),
				('200012', 100, 100),
				('200013', 100, 100),
				('200014', 100, 100),
				('200015', 100, 100),
				('200016', 100, 100),
				('200017', 100, 100),
				('200018', 100, 100),
				('200019', 100, 100),
				('200020', 100, 100),
				('200021', 100, 100),
				('200022', 100, 100),
				('200023', 100, 100),
				('200024', 100, 100),
				('200025', 100, 60),
				('200026', 80, 80),
				('200027', 70, 70),
				('200028', 60, 60),
				('200029', 60, 60),
				('200030', 60, 60),
				('200031', 60, 60),
				('200032', 60, 60),
				('200033', 60, 60),
				('200034', 60, 60),
				('200035', 60, 60),
				('200036', 60, 60),
				('200037', 60, 60),
				('200038', 60, 60),
				('200039', 60, 60),
				('200040', 60, 60),
				('200041', 60, 60),
				('200042', 60, 60),
				('200043', 60, 60),
				('200044', 60, 60),
				('200045', 60, 60),
				('200046', 50, 50),
				('200047', 40, 40),
				('200048', 40, 40),
				('200049', 40, 40),
				('200050', 40, 40),
				('200051', 40, 40),
				('200052', 30, 30),
				('200053', 100, 100),
				('200054', 100, 100),
				('515001', 60, 60);

			DELETE FROM CLASSTRIB_DETALHE WHERE cCLASSTRIB NOT IN (SELECT cCLASSTRIB FROM CBSIBS_CLASSTRIB);
			DELETE FROM CLASSTRIB_DETALHE 
			WHERE GetDate() BETWEEN ISNULL(DTINICIOVIGENCIA,'2000-01-01') 
								AND ISNULL(DTFIMVIGENCIA,'4000-01-01');

			INSERT INTO CLASSTRIB_DETALHE(cCLASSTRIB, pRedAliqCBS, pRedAliqIBS)
			SELECT cCLASSTRIB, pRedAliqCBS, pRedAliqIBS FROM ##CLASSTRIB_DETALHE_SEFAZ;

			UPDATE ControleScriptInterno SET Versao = @VERSAOSEFAZ, ExecutadoEm = GetDate() WHERE NomeInterno = 'CLASSTRIB_DETALHE';
			DROP TABLE ##CLASSTRIB_DETALHE_SEFAZ;
		END";
			// In the validity delete, a NULL DTINICIOVIGENCIA or DTFIMVIGENCIA is replaced by a
			// far-past or far-future literal. A row with both dates NULL therefore always counts
			// as current and is replaced, while rows whose window lies wholly in the past or
			// future survive beside the new rows. The insert sets only the three staged columns,
			// so the validity columns of new rows take their column defaults, or NULL when none is
			// defined. By SQL NOT IN rules, the prune deletes nothing if any
			// CBSIBS_CLASSTRIB.cCLASSTRIB is NULL.
			return script;
		}
		/// <summary>
		/// Returns true only when the Versao read for nomeTabela equals VersaoSefazAtual. It runs
		/// on the step's own context inside that step's transaction. The caller uses the answer
		/// only to decide whether to send the batch, and the batch then repeats its own version
		/// test with MAX(Versao) together with the empty-table check.
		/// </summary>
		private static bool _VerificarVersaoTabelaEstaAtualizada(string nomeTabela, EnterpriseDBContext dbContext)
		{
			// FirstOrDefault turns a missing control row into 0. On a database with no row for
			// nomeTabela, the check therefore fails, the batch runs, and the batch creates that
			// row.
			int versaoTabela = dbContext.ControleScriptInterno.Where(P => P.NomeInterno == nomeTabela).Select(P => P.Versao).FirstOrDefault();

			// The test is equality, not greater-or-equal. A stored 5 against a constant of 4
			// returns false and sends the batch, which then changes nothing unless the target
			// table is empty.
			return versaoTabela == VersaoSefazAtual;
		}
	}
}
