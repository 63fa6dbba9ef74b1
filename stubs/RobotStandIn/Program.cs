// Stand-in for the robot (a device, not rebuilt here). One process plays one robot, so that the
// selector's search, launch, authentication, ready and keep-alive messages have a peer on these
// machines. It writes every message it gets to standard output.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RobotStandIn
{
    /// <summary>
    /// 代役のロボット
    /// </summary>
    public static class Program
    {
        private const int RobotPort = 50070;
        private const int SelectorPort = 50071;
        private const int KeepAlivePort = 50089;
        private const string Version = "1.0";

        private static IPAddress address;
        private static string hostName, robotName, serialNo, launchAnswer, authCode;
        private static int appPort;
        // 認証の状態：未認証、認証済み、キャンセル後
        private static string authState = "NOTAUTHED";
        private static UdpClient replySock;

        /// <summary>
        /// 引数：アドレス ホスト名 名前 機体番号 起動の答え(ack|busy|version|old|none) 認証コード アプリケーションポート
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 7)
            {
                Console.Error.WriteLine("usage: RobotStandIn.exe ADDRESS HOST NAME SERIAL ack|busy|version|old|none AUTHCODE APPPORT");
                return 2;
            }
            address = IPAddress.Parse(args[0]);
            hostName = args[1];
            robotName = args[2];
            serialNo = args[3];
            launchAnswer = args[4];
            authCode = args[5];
            appPort = int.Parse(args[6]);

            // ブロードキャストは共有の0.0.0.0で、個別の要求は自分のアドレスで受け、答えは必ず自分のアドレスから送る
            replySock = Bind(new IPEndPoint(address, RobotPort));
            UdpClient broadcastSock = Bind(new IPEndPoint(IPAddress.Any, RobotPort));
            Start(() => Listen(broadcastSock));
            Start(KeepAliveServer);
            Console.WriteLine("robot " + serialNo + " at " + address + " ready");
            Listen(replySock);
            return 0;
        }

        private static UdpClient Bind(IPEndPoint endPoint)
        {
            UdpClient client = new UdpClient();
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(endPoint);
            return client;
        }

        private static void Start(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        private static void Listen(UdpClient sock)
        {
            while (true)
            {
                IPEndPoint sender = null;
                string message = Encoding.UTF8.GetString(sock.Receive(ref sender));
                Console.WriteLine("RECV " + sender.Address + " " + message);
                string reply = Answer(message, sender);
                if (reply != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    replySock.Send(bytes, bytes.Length, new IPEndPoint(sender.Address, SelectorPort));
                }
            }
        }

        /// <summary>
        /// 受信したメッセージへの答え（答えないときはnull）
        /// </summary>
        private static string Answer(string message, IPEndPoint sender)
        {
            lock (replySock)
            {
                if (message == "REQ HOSTNAME")
                {
                    return "ACK HOSTNAME " + hostName + " " + robotName + " " + serialNo;
                }
                if (message == "REQ CHECKAUTH")
                {
                    return "ACK CHECKAUTH " + authState;
                }
                if (message.StartsWith("REQ REQUESTAUTH "))
                {
                    if (message.Substring("REQ REQUESTAUTH ".Length) != authCode)
                    {
                        return "ACK REQUESTAUTH AUTHNG";
                    }
                    authState = "AUTHED";
                    return "ACK REQUESTAUTH AUTHOK";
                }
                if (message == "REQ CANCELAUTH")
                {
                    authState = "AUTHCANCEL";
                    return "ACK CANCELAUTH";
                }
            }
            // それ以外はランチャーコマンド
            switch (launchAnswer)
            {
                case "ack":
                    Start(() => SendReady(sender.Address));
                    return "ACK LAUNCH CTRP " + Version;
                case "busy":
                    return "NAK LAUNCH CTRP " + Version + " BUSY";
                case "version":
                    return "NAK LAUNCH CTRP " + Version + " VERSION";
                case "old":
                    return "ACK LAUNCH CTRP";
                default:
                    return null;
            }
        }

        /// <summary>
        /// 起動したアプリケーションの準備完了を、ACK READY CTRPが返るまで（最大10回）知らせる
        /// </summary>
        private static void SendReady(IPAddress selector)
        {
            using (UdpClient appSock = Bind(new IPEndPoint(address, appPort)))
            {
                appSock.Client.ReceiveTimeout = 1000;
                byte[] ready = Encoding.UTF8.GetBytes("REQ READY CTRP");
                for (int i = 0; i < 10; i++)
                {
                    appSock.Send(ready, ready.Length, new IPEndPoint(selector, SelectorPort));
                    try
                    {
                        IPEndPoint sender = null;
                        string message = Encoding.UTF8.GetString(appSock.Receive(ref sender));
                        Console.WriteLine("RECV " + sender.Address + " " + message);
                        if (message == "ACK READY CTRP")
                        {
                            return;
                        }
                    }
                    catch (SocketException)
                    {
                        // 1秒以内に答えがなければ送り直す
                    }
                }
            }
        }

        private static void KeepAliveServer()
        {
            TcpListener listener = new TcpListener(address, KeepAlivePort);
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Start(() => KeepAlive(client));
            }
        }

        /// <summary>
        /// 死活確認：4バイトのヘッダー（先頭バイトが全体の長さ）とUTF-8の本文を読み、1つずつ答える
        /// </summary>
        private static void KeepAlive(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] header = new byte[4];
                    while (ReadAll(stream, header))
                    {
                        byte[] body = new byte[Math.Max(header[0] - 4, 0)];
                        if (!ReadAll(stream, body))
                        {
                            break;
                        }
                        Console.WriteLine("RECV " + ((IPEndPoint)client.Client.RemoteEndPoint).Address + " " + Encoding.UTF8.GetString(body));
                        byte[] answer = Encoding.UTF8.GetBytes("ACK ALIVE");
                        byte[] frame = new byte[answer.Length + 4];
                        frame[0] = (byte)frame.Length;
                        Array.Copy(answer, 0, frame, 4, answer.Length);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (System.IO.IOException)
                {
                    // 接続が切れた
                }
            }
        }

        private static bool ReadAll(NetworkStream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
