/*
 * Finds the process IDs that hold a TCP or UDP socket on a local port by running netstat and
 * parsing its text output. On Windows it runs "netstat -ano"; elsewhere it runs "netstat -anp".
 * One entry is added per matching line, so a process with several sockets on the port appears
 * several times. Lines whose ID cannot be read are skipped. An empty list means no readable match
 * was found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PalroSelector.Processes
{
    /// <summary>
    /// ポートを使用しているプロセス
    /// </summary>
    public class ProcessPort
    {
        /// <summary>プロセスID</summary>
        public int Id;
    }

    /// <summary>
    /// ポートを使用しているプロセスを調べる
    /// </summary>
    public static class ProcessPortHelper
    {
        /// <summary>
        /// 指定したポートにソケットを持つプロセスの一覧をnetstatで取得する
        /// </summary>
        /// <param name="port">調べるポート番号</param>
        /// <returns>ポートを使用しているプロセスの一覧</returns>
        public static List<ProcessPort> GetCurrentProccessPort(int port)
        {
            List<ProcessPort> list = new List<ProcessPort>();
            // Windowsは「プロトコル ローカル 外部 [状態] PID」、Linuxは「Proto Recv-Q Send-Q ローカル 外部 [状態] PID/名前」
            bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            ProcessStartInfo info = new ProcessStartInfo("netstat", isWindows ? "-ano" : "-anp");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.CreateNoWindow = true;

            using (Process netstat = Process.Start(info))
            {
                string line;
                while ((line = netstat.StandardOutput.ReadLine()) != null)
                {
                    string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // This drops headers, blank lines and other non-socket lines. Prefixes such as
                    // "tcp6" or "UDP" still pass.
                    if (fields.Length < 5 || !(fields[0].StartsWith("tcp", StringComparison.OrdinalIgnoreCase)
                                               || fields[0].StartsWith("udp", StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    if (!fields[isWindows ? 1 : 3].EndsWith(":" + port))
                    {
                        continue;
                    }
                    // Linuxの最後の欄は「PID/名前」だが、名前に空白を含むことがあるので「/」を含む欄を探す
                    string pid = isWindows ? fields[fields.Length - 1]
                                           : (Array.Find(fields, f => f.IndexOf('/') > 0) ?? "-").Split('/')[0];
                    int id;
                    if (int.TryParse(pid, out id))
                    {
                        list.Add(new ProcessPort { Id = id });
                    }
                }
                // This is called after standard output has been read to the end, so the wait
                // cannot block on a full output pipe.
                netstat.WaitForExit();
            }
            return list;
        }
    }
}
