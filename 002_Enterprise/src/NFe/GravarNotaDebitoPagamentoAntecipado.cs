using System.Diagnostics.CodeAnalysis;
using Enterprise.Models;
using Enterprise.Utils;
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.NotaFiscalEletronica;

public partial class GravarNotaDebitoPagamentoAntecipado : IGravarNotaDebitoPagamentoAntecipado
{
}
