/*
 * Exception for an identifier in the wrong format, whose message names both the expected format
 * and the value received.
 */
using System;

namespace Enterprise.Exceptions
{
    public class FormatoIdentificadorInvalidoException : Exception
    {
        public FormatoIdentificadorInvalidoException(string formatoEsperado, string dadoInformado)
            : base($"formato esperado: {formatoEsperado}, dado informado: {dadoInformado}") { }
    }
}
