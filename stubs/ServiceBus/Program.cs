// Stand-in for the Azure Service Bus namespace that library 003 sends refresh messages to. An AMQP 1.0
// listener on localhost:5672, the plain port the Azure SDK uses when the connection string holds
// UseDevelopmentEmulator=true. It accepts every CBS token and every message sent to any queue, and prints
// each message as one line: the queue name, a space, the body.
using System.Text;
using Amqp;
using Amqp.Framing;
using Amqp.Listener;
using Amqp.Sasl;
using Amqp.Types;

var host = new ContainerHost(new Uri("amqp://localhost:5672"));
// The SDK authenticates with the MSSBCBS mechanism, then puts its token on $cbs.
host.Listeners[0].SASL.EnableMechanism(new Symbol("MSSBCBS"), SaslProfile.Anonymous);
host.RegisterRequestProcessor("$cbs", new TokenProcessor());
host.RegisterLinkProcessor(new QueueLinkProcessor());
host.Open();
Console.Error.WriteLine("Service Bus stand-in listening on amqp://localhost:5672");
await Task.Delay(Timeout.Infinite);

class TokenProcessor : IRequestProcessor
{
    public int Credit => 100;

    public void Process(RequestContext requestContext)
    {
        var accepted = (string)requestContext.Message.ApplicationProperties["operation"] == "put-token";
        var response = new Message { ApplicationProperties = new ApplicationProperties() };
        response.ApplicationProperties["status-code"] = accepted ? 202 : 400;
        requestContext.Complete(response);
    }
}

class QueueLinkProcessor : ILinkProcessor
{
    public void Process(AttachContext attachContext)
    {
        if (!attachContext.Link.Role || attachContext.Attach.Target is not Target { Address: { } address })
        {
            attachContext.Complete(new Error(ErrorCode.NotImplemented) { Description = "Only senders to a queue are taken." });
            return;
        }

        // Left unset, the size reads as unlimited, which the SDK takes as -1 and then refuses every message.
        attachContext.Attach.MaxMessageSize = 256 * 1024;
        attachContext.Complete(new QueueEndpoint(address.TrimStart('/')), 100);
    }
}

class QueueEndpoint(string queue) : LinkEndpoint
{
    public override void OnMessage(MessageContext messageContext)
    {
        Console.WriteLine($"{queue} {Encoding.UTF8.GetString((byte[])messageContext.Message.Body)}");
        messageContext.Complete();
    }

    public override void OnFlow(FlowContext flowContext)
    {
    }

    public override void OnDisposition(DispositionContext dispositionContext) => dispositionContext.Complete();
}
