using System.Diagnostics.CodeAnalysis;
using Enterprise.Models;
using Enterprise.Utils;
using Aspose.Words;
using System.Collections.Concurrent;
using Enterprise.Extensions;
using Aspose.Words.Drawing;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.NotaFiscalEletronica;

public partial class GravarNotaDebitoPagamentoAntecipado : IGravarNotaDebitoPagamentoAntecipado
{
}
