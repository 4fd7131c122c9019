/*
 * Holds an error code and message, formatted by ToString as "code - message".
 */
namespace Enterprise
{
	public class ErroSistema
	{
		public string CodigoErro { get; set; }

		public string Mensagem { get; set; }

		public override string ToString() => $"{CodigoErro} - {Mensagem}"; 
	}
}
