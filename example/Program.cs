/*
 * Runs the selector dialog from the command line under a hidden owner form, then prints the chosen
 * robot's address, serial, name and host. When an authentication code is given, it also checks
 * and, if needed, requests authentication on that robot. The end flag is set only after Enter.
 */
using System;
using System.Net;
using System.Windows.Forms;
using PalroSelector;

namespace Example
{
    /// <summary>
    /// 例：PalroSelectorを使うホストプログラム
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 引数：ランチャーコマンド [機体番号（無いときは -）] [認証コード]
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Only the launcher command is required; without it the usage is printed and the exit
            // code is 2.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe LAUNCHER-COMMAND [SERIAL|-] [AUTHCODE]");
                return 2;
            }

            PalroSelector.PalroSelector selector = new PalroSelector.PalroSelector();
            // 代役のロボットのアプリケーションポート（stubs/network.sh）
            selector.SetApplicationPort(50080);

            using (Form host = new Form())
            {
                string ip;
                // A "-" in place of the serial lets an authentication code be given while still
                // showing the robot list instead of launching one serial directly.
                if (args.Length > 1 && args[1] != "-")
                {
                    ip = selector.ShowSelector(host, args[0], false, args[1]);
                }
                else
                {
                    ip = selector.ShowSelector(host, args[0]);
                }
                Console.WriteLine("IP: " + ip);
                Console.WriteLine("Serial: " + selector.GetSerialNum());
                Console.WriteLine("Name: " + selector.GetPalroName());
                Console.WriteLine("Host: " + selector.GetHostName());

                // The tests show an empty address when the dialog is cancelled or a launch fails,
                // so authentication is tried only with a code and a chosen robot.
                if (args.Length > 2 && ip != "")
                {
                    IPEndPoint useEP = selector.palroFastInfo.selectedEP;
                    int auth = selector.CheckAuth(useEP, ip, selector.GetSerialNum());
                    Console.WriteLine("CheckAuth: " + auth);
                    // In the tests CheckAuth gives 0 for a robot not yet authenticated, so only
                    // then is the code sent.
                    if (auth == 0)
                    {
                        Console.WriteLine("RequestAuth: " + selector.RequestAuth(useEP, ip, selector.GetSerialNum(), args[2]));
                    }
                }
            }

            Console.WriteLine("Press Enter to end.");
            Console.ReadLine();
            SelectorForm.m_bEndFlag = true;
            return 0;
        }
    }
}
