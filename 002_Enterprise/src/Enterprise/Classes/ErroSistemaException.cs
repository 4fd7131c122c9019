/*
 * Exception that carries an ErroSistema and uses that error's formatted text as its message.
 */
using System;

namespace Enterprise
{
	public class ErroSistemaException : Exception
	{
		public ErroSistema ErroSistema { get; private set; }

		public ErroSistemaException(ErroSistema erroSistema) : base(erroSistema.ToString())
		{
			ErroSistema = erroSistema;
		}
	}


}
