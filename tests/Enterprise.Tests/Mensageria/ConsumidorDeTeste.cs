using System.Reflection;
using Confluent.Kafka;

namespace Enterprise.Tests.Mensageria;

/// <summary>
/// Faz o papel do consumidor Kafka: Consume(...) entrega uma vez a mensagem que o broker entregaria
/// (depois, nada, como um tópico vazio). Os demais membros não são usados pelos handlers testados.
/// </summary>
public class ConsumidorDeTeste : DispatchProxy
{
    private string _mensagem;

    public static IConsumer<Ignore, string> Entregando(string mensagem)
    {
        // Create returns a proxy that implements the interface, and the cast reaches it to set the
        // message.
        var consumidor = Create<IConsumer<Ignore, string>, ConsumidorDeTeste>();
        ((ConsumidorDeTeste)(object)consumidor)._mensagem = mensagem;
        return consumidor;
    }

    protected override object Invoke(MethodInfo metodo, object[] args)
    {
        // Consume hands the message out once and then returns null.
        if (metodo.Name == nameof(IConsumer<Ignore, string>.Consume))
        {
            string valor = _mensagem;
            _mensagem = null;
            return valor == null ? null : new ConsumeResult<Ignore, string> { Message = new Message<Ignore, string> { Value = valor } };
        }
        if (metodo.Name == "Dispose")
            return null;
        // Any other member throws, so a handler using more than Consume and Dispose fails loudly.
        throw new NotSupportedException(metodo.Name);
    }
}
