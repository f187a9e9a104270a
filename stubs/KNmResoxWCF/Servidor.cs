// Stand-in for the Kactus app server: listens on 127.0.0.1 and speaks just enough of the .NET
// Message Framing protocol (net.tcp, binary session encoding, no security) and of SOAP for the
// WCF client of KNmResoxBD to call IKNmResoxWCF on a Servicio, one per connection (the session).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Xml;
using KNmResoxBD.ServiceReference;

namespace KNmResoxWCF
{
    public static class Servidor
    {
        const string Ns = "http://kactus";

        public static void Main(string[] args)
        {
            int puerto = Start(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("KNmResoxWCF: net.tcp://localhost:" + puerto + "/KNmResoxWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static int Start(int port, int idleSeconds)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    socket.ReceiveTimeout = idleSeconds * 1000;
                    socket.NoDelay = true;
                    new Thread(() => Atender(socket)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Atender(Socket socket)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            Servicio servicio = new Servicio();
            using (NetworkStream stream = new NetworkStream(socket, true))
            {
                try
                {
                    while (true)
                    {
                        // Record types not handled in this switch end the session silently, where
                        // a WCF net.tcp listener first answers an unknown record with a fault
                        // record.
                        switch (stream.ReadByte())
                        {
                            case 0x00:
                                // The version record is skipped without any check, where a WCF
                                // net.tcp listener faults on a version it does not support.
                                stream.ReadExactly(new byte[2]);
                                break;
                            case 0x01:
                            case 0x03:
                                stream.ReadByte();
                                break;
                            case 0x02:
                                stream.ReadExactly(new byte[LeerTamano(stream)]);
                                break;
                            case 0x0C:
                                stream.WriteByte(0x0B);
                                break;
                            case 0x06:
                                int tamano = LeerTamano(stream);
                                byte[] buffer = buffers.TakeBuffer(tamano);
                                stream.ReadExactly(buffer, 0, tamano);
                                Message pedido = encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, tamano), buffers, encoder.ContentType);
                                ArraySegment<byte> respuesta = encoder.WriteMessage(Responder(servicio, pedido), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                for (tamano = respuesta.Count; tamano >= 0x80; tamano >>= 7)
                                    stream.WriteByte((byte)(tamano | 0x80));
                                stream.WriteByte((byte)tamano);
                                stream.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                                buffers.ReturnBuffer(respuesta.Array);
                                break;
                            case 0x07:
                                stream.WriteByte(0x07);
                                return;
                            default:
                                return;
                        }
                    }
                }
                catch (Exception)
                {
                    // Se supero el tiempo de inactividad, o el cliente corto: se aborta la conexion.
                    socket.LingerState = new LingerOption(true, 0);
                }
            }
        }

        static int LeerTamano(Stream stream)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = stream.ReadByte();
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80)
                    return tamano;
            }
        }

        static Message Responder(Servicio servicio, Message pedido)
        {
            // An action that matches no operation makes First throw here, outside the try, so the
            // connection is dropped, where a WCF service replies with an action-not-supported
            // fault.
            MethodInfo metodo = typeof(IKNmResoxWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] argumentos = new object[parametros.Length];
            Message respuesta;
            try
            {
                XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
                bool vacio = lector.IsEmptyElement;
                lector.ReadStartElement(metodo.Name, Ns);
                for (int i = 0; i < parametros.Length; i++)
                    if (!vacio && !parametros[i].IsOut && lector.IsStartElement(parametros[i].Name, Ns))
                        argumentos[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(lector);
                object resultado = metodo.Invoke(servicio, argumentos);
                StringBuilder cuerpo = new StringBuilder();
                using (XmlDictionaryWriter escritor = XmlDictionaryWriter.CreateDictionaryWriter(XmlWriter.Create(cuerpo)))
                {
                    escritor.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                    for (int i = 0; i < parametros.Length; i++)
                        if (parametros[i].ParameterType.IsByRef)
                            Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(escritor, argumentos[i]);
                    escritor.WriteEndElement();
                }
                string accion = metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
                respuesta = Message.CreateMessage(pedido.Version, accion, XmlReader.Create(new StringReader(cuerpo.ToString())));
            }
            catch (Exception e)
            {
                string motivo = (e is TargetInvocationException ? e.InnerException : e).Message;
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Receiver"), motivo, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new Type[] { typeof(object[]) });
        }
    }
}
