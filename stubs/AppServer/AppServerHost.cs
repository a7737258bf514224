// Stand-in for the application server: serves ServiceReference.IBridgeWcfService over net.tcp (.NET Message
// Framing, duplex session mode, binary session encoding) on 127.0.0.1, with a BridgeService a connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using KNmParpuBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Any request whose action is not in Operations makes this lookup throw, and the catch in
    /// Serve then drops the connection, where a WCF service would answer with an ActionNotSupported
    /// fault.
    /// </summary>
    public class AppServerHost
    {
        const string Ns = "http://kactus";
        static readonly Dictionary<string, MethodInfo> Operations = typeof(IBridgeWcfService).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        readonly IDictionary<string, string> users;
        readonly Dictionary<string, List<object>> tables = new Dictionary<string, List<object>>();
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;

        public AppServerHost(IDictionary<string, string> users)
        {
            this.users = users;
        }

        /// <summary>Listens on the port (0 for a free one) and returns it.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Stops listening and closes the open connections.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
            }
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                // Preamble: version, mode, via and encoding records, up to the preamble end.
                for (int record = stream.ReadByte(); record != 0x0C; record = stream.ReadByte())
                {
                    // Any other record, such as an upgrade request, closes the connection without
                    // the fault record that a .NET Message Framing receiver sends back.
                    if (record == 0x00) stream.ReadExactly(new byte[2]);
                    else if (record == 0x01 || record == 0x03) stream.ReadByte();
                    else if (record == 0x02) stream.ReadExactly(new byte[ReadSize(stream)]);
                    else return;
                }
                stream.WriteByte(0x0B);

                var service = new BridgeService(users, tables);
                var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                for (int record = stream.ReadByte(); record == 0x06; record = stream.ReadByte())
                {
                    int size = ReadSize(stream);
                    byte[] buffer = buffers.TakeBuffer(size);
                    stream.ReadExactly(buffer, 0, size);
                    Message reply = Dispatch(encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, size), buffers, encoder.ContentType), service);
                    ArraySegment<byte> bytes = encoder.WriteMessage(reply, int.MaxValue, buffers);
                    stream.WriteByte(0x06);
                    for (uint n = (uint)bytes.Count; ; n >>= 7)
                    {
                        stream.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                        if (n < 0x80) break;
                    }
                    stream.Write(bytes.Array, bytes.Offset, bytes.Count);
                    buffers.ReturnBuffer(bytes.Array);
                }
                // The end record (or a closed connection) ends the session.
                stream.WriteByte(0x07);
            }
            catch (Exception)
            {
                // A broken connection, or a message that the stand-in can't read, ends that session.
            }
            finally
            {
                lock (clients)
                {
                    clients.Remove(client);
                }
                client.Close();
            }
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0, b = 0x80; (b & 0x80) != 0; shift += 7)
            {
                b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
            }
            return size;
        }

        static Message Dispatch(Message request, BridgeService service)
        {
            MethodInfo operation = Operations[request.Headers.Action];
            ParameterInfo[] parameters = operation.GetParameters();
            var args = new object[parameters.Length];
            XmlDictionaryReader reader = request.GetReaderAtBodyContents();
            if (reader.IsEmptyElement) reader.Read(); else reader.ReadStartElement();
            for (int i = 0; i < parameters.Length; i++)
            {
                if (!parameters[i].IsOut) args[i] = Serializer(parameters[i].ParameterType, parameters[i].Name).ReadObject(reader);
            }
            Console.WriteLine("{0} {1} {2}", service.User, operation.Name,
                args.Length == 0 ? "" : args[0] is object[] items ? string.Join(",", items) : args[0]);

            Message reply;
            try
            {
                if (service.User == null && operation.Name != "ProgramLogin" && operation.Name != "BuscarFechaServidor")
                    throw new FaultException("Sesión no iniciada");
                object result = operation.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, operation.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Body(w =>
                {
                    w.WriteStartElement(operation.Name + "Response", Ns);
                    if (operation.ReturnType != typeof(void)) Serializer(operation.ReturnType, operation.Name + "Result").WriteObject(w, result);
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        if (parameters[i].ParameterType.IsByRef) Serializer(parameters[i].ParameterType, parameters[i].Name).WriteObject(w, args[i]);
                    }
                    w.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                // The fault goes back as a SOAP 1.2 Fault with its message as the reason.
                string text = (e is TargetInvocationException ? e.InnerException : e).Message;
                reply = Message.CreateMessage(request.Version, "http://www.w3.org/2005/08/addressing/soap/fault", new Body(w =>
                {
                    const string Soap = "http://www.w3.org/2003/05/soap-envelope";
                    w.WriteStartElement("Fault", Soap);
                    w.WriteStartElement("Code", Soap);
                    w.WriteStartElement("Value", Soap);
                    w.WriteQualifiedName("Sender", Soap);
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteStartElement("Reason", Soap);
                    w.WriteStartElement("Text", Soap);
                    w.WriteAttributeString("xml", "lang", null, "es");
                    w.WriteString(text);
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                }));
            }

            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
