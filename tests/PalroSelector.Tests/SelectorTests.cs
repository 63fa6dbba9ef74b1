/*
 * Drives the real selector dialog as a user would. ShowSelector runs on the test thread while a
 * background thread clicks and reads controls through Invoke. Results are checked against the log
 * files that the test robot processes write. Each robot logs every message it gets as a "RECV"
 * line. Tests therefore read a count before acting and compare it afterwards, so messages left by
 * earlier tests do not matter. Robot state such as authentication, and the static end flag,
 * outlive a single test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PalroSelector;
using Xunit;
using Selector = PalroSelector.PalroSelector;

// Every test shares the reply port 50071 and the stand-in robots.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelectorTests
{
    /// <summary>
    /// The selector's jobs, run inside the "pc" namespace against the stand-in robots of
    /// stubs/network.sh: S0001 and S0002 launch, S0003 is busy, S0004 wants an update, S0005 gives
    /// the old three-field answer, S0006 never answers a launch.
    /// </summary>
    public class SelectorTests
    {
        /// <summary>
        /// Each launch the robot gets is logged with this text at the end, so Count(serial, Cmd)
        /// counts launches.
        /// </summary>
        private const string Cmd = "launch test-app";
        /// <summary>
        /// This endpoint is passed as the first argument of every direct authentication call.
        /// </summary>
        private static readonly IPEndPoint AnyEP = new IPEndPoint(IPAddress.Any, 50070);
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with a fresh
        /// selector.
        /// </summary>
        private readonly Selector sel = new Selector();

        [Fact]
        public void SearchListsEachRobotOnceWithOtherLast()
        {
            string[] serials = null;
            string[] names = null;
            string ret = Show(sel, () => sel.ShowSelector(null, Cmd), form =>
            {
                // Once the robots' replies are being read: three replies that list nothing, the first
                // robot heard again, and a five-field reply from this address that lists S0099.
                Until(() => Ui(form, () => Items(form).Length > 1));
                using (UdpClient fake = new UdpClient())
                {
                    foreach (string reply in new[] { "ACK HOSTNAME palro-x Xavier", "NAK HOSTNAME palro-y Yuri S0098",
                                                     "ACK HOSTNAME palro-z Zed Zed S0097", "ACK HOSTNAME palro-a Alice S0001",
                                                     "ACK HOSTNAME palro-w Walter S0099" })
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(reply);
                        fake.Send(bytes, bytes.Length, "198.51.100.1", 50071);
                    }
                }
                // The Search button is enabled again when a search ends; the helpers use this as
                // the end of searching.
                UntilSearched(form);
                serials = Ui(form, () => Items(form).Select(i => i.SubItems[3].Text).ToArray());
                names = Ui(form, () => Items(form).Select(i => i.Text).ToArray());
                Click(form, "btnCancel");
            });
            Assert.Equal("", ret);
            // The first seven serials are sorted, so the order in which robots answered does not
            // matter.
            Assert.Equal(new[] { "S0001", "S0002", "S0003", "S0004", "S0005", "S0006", "S0099" }, serials.Take(7).OrderBy(s => s));
            // Eight rows are six robots, S0099 and the final "その他..." row. The repeated S0001
            // reply and the three other fake replies therefore added nothing.
            Assert.Equal(8, serials.Length);
            Assert.Equal("その他...", names.Last());
        }

        [Fact]
        public void OkLaunchesTheChosenRobotAndTheGettersDescribeIt()
        {
            int sent = Count("S0002", Cmd);
            string shownAtCallback = null;
            // The form exists before ShowSelector runs, so the callback can read its status label
            // at the moment it fires.
            SelectorForm form0 = FormOf(sel);
            sel.SetReadyMsg("アプリを起動しています。");
            sel.SetDialogTitle("テスト");
            sel.SetCallback(() => shownAtCallback = form0.Controls["label1"].Text);
            string title = null;
            string ip = Show(sel, () => sel.ShowSelector(null, Cmd), form =>
            {
                UntilSearched(form);
                title = Ui(form, () => form.Text);
                Ui(form, () => Item(form, "S0002").Selected = true);
                Click(form, "btnOK");
            });
            Assert.Equal("198.51.100.3", ip);
            Assert.Equal("テスト", title);
            // This proves the ready message was on the status label when the callback ran.
            Assert.Equal("アプリを起動しています。", shownAtCallback);
            Assert.True(Count("S0002", Cmd) > sent);
            // Both getter families describe the robot chosen in the list.
            Assert.Equal(new[] { "S0002", "palro-b", "Bob", "198.51.100.3" },
                         new[] { sel.GetSerialNum(), sel.GetHostName(), sel.GetPalroName(), sel.GetIpAddress() });
            Assert.Equal(new[] { "S0002", "palro-b", "Bob", "198.51.100.3" },
                         new[] { sel.GetFastSerialNum(), sel.GetFastHostName(), sel.GetFastPalroName(), sel.GetFastIpAddress() });
        }

        [Fact]
        public void TypedAddressIsPingedLaunchedAndItsReadyAnswered()
        {
            // The ready exchange below uses this application port.
            sel.SetApplicationPort(50080);
            int sent = Count("S0002", Cmd);
            // "ACK READY CTRP" is the selector's answer to the robot's ready message, so this
            // counts ready answers before the launch.
            int acked = Count("S0002", "ACK READY CTRP");
            bool emptyDisables = false;
            string ip = Show(sel, () => sel.ShowSelector(null, Cmd), form =>
            {
                OpenAddressEntry(form);
                Ui(form, () =>
                {
                    // Both texts are set in one Invoke, so the disabled state is read between them
                    // with the box empty.
                    form.Controls["textBox"].Text = "";
                    emptyDisables = !Button(form, "btnConn").Enabled;
                    form.Controls["textBox"].Text = "198.51.100.3";
                });
                Click(form, "btnConn");
            });
            Assert.True(emptyDisables);
            Assert.Equal("198.51.100.3", ip);
            Assert.True(Count("S0002", Cmd) > sent);
            // The launch to a typed address must still answer the robot's ready message.
            Until(() => Count("S0002", "ACK READY CTRP") > acked);
            // The ready thread keeps the reply port until 5 s after the robot's last message.
            Thread.Sleep(6000);
        }

        [Fact]
        public void UnansweredOrUnparsableAddressShowsAMessageAndKeepsTheEntry()
        {
            int noticesShownWithConnectDisabled = 0;
            bool entryKept = false, listBack = false;
            Show(sel, () => sel.ShowSelector(null, Cmd), form =>
            {
                OpenAddressEntry(form);
                // An address that does not answer, then one that Ping cannot parse and throws for.
                foreach (string address in new[] { "198.51.100.99", "198.51.100.3:50070" })
                {
                    Ui(form, () => form.Controls["textBox"].Text = address);
                    Click(form, "btnConn");
                    Form box = null;
                    // The first visible form other than the dialog is taken to be the notice box.
                    Until(() => (box = Ui(form, () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible))) != null);
                    // A notice counts only if it shows the ping error while Connect is still
                    // disabled.
                    if (Ui(box, () => Texts(box)).Any(t => t.Contains(sel.notice_err_ping_01)) && Ui(form, () => !Button(form, "btnConn").Enabled))
                    {
                        noticesShownWithConnectDisabled++;
                    }
                    Ui(box, () => box.Close());
                    // Connect is enabled again only after the notice is closed; the next address
                    // waits for that.
                    Until(() => Ui(form, () => Button(form, "btnConn").Enabled));
                    // Mono leaves a closed message box undisposed; its finalizer would lay out the dialog
                    // after the dialog's images are gone.
                    Ui(form, () => box.Dispose());
                }
                entryKept = Ui(form, () => form.Controls["textBox"].Visible);
                Click(form, "btnNotConn");
                listBack = Ui(form, () => form.Controls["lvSelectTarget"].Visible && !form.Controls["textBox"].Visible);
                Click(form, "btnCancel");
            });
            // One count per address means both the unanswered and the unparsable address gave the
            // notice.
            Assert.Equal(2, noticesShownWithConnectDisabled);
            Assert.True(entryKept);
            Assert.True(listBack);
        }

        [Fact]
        public void ResearchListsTheRobotsAgainAndCloseReturnsEmpty()
        {
            int cleared = -1;
            string[] again = null;
            string ret = Show(sel, () => sel.ShowSelector(null, Cmd), form =>
            {
                UntilSearched(form);
                Click(form, "btnSearch");
                // PerformClick runs on the UI thread inside Invoke, so the list is read right
                // after the click handler has cleared it.
                cleared = Ui(form, () => Items(form).Length);
                UntilSearched(form);
                again = Ui(form, () => Items(form).Select(i => i.SubItems[3].Text).ToArray());
                Click(form, "btnCancel");
            });
            Assert.Equal(0, cleared);
            // Seven rows are the six robots plus the "その他..." row; no fake replies are sent this
            // time.
            Assert.Equal(7, again.Length);
            Assert.Equal("", ret);
        }

        [Fact]
        public void DirectLaunchStartsTheRobotWithThatSerialInTheCompactDialog()
        {
            int sent = Count("S0001", Cmd);
            bool compact = false;
            string ip = Show(sel, () => sel.ShowSelector(null, Cmd, false, "S0001"),
                             form => compact = Ui(form, () => !Button(form, "btnOK").Visible && form.Height < 200));
            Assert.True(compact);
            Assert.Equal("198.51.100.2", ip);
            Assert.Equal("Alice", sel.GetPalroName());
            Assert.True(Count("S0001", Cmd) > sent);
        }

        [Fact]
        public void DirectLaunchOfAnUnknownSerialShowsLost()
        {
            string ret = Show(sel, () => sel.ShowSelector(null, Cmd, false, "S9999"),
                              form => CloseWhen(form, sel.notice_lost_01));
            Assert.Equal("", ret);
        }

        [Fact]
        public void DefaultRobotIsListedFirstAndSelected()
        {
            sel.SetDefaultPalro(LastSelectType.SerialNo, "S0004");
            string first = null;
            bool selected = false;
            Show(sel, () => sel.ShowSelector(null, Cmd), form =>
            {
                UntilSearched(form);
                // Column 3 holds the serial.
                first = Ui(form, () => Items(form)[0].SubItems[3].Text);
                selected = Ui(form, () => Items(form)[0].Selected);
                Click(form, "btnCancel");
            });
            Assert.Equal("S0004", first);
            Assert.True(selected);
        }

        [Fact]
        public void NoLauncherForTheDefaultRobotAndAnEmptyCommandSendNothing()
        {
            // Requests counts everything but searches and keep-alives, i.e. launches and
            // authentication messages.
            int heard1 = Requests("S0001"), heard2 = Requests("S0002");
            sel.SetDefaultPalro(LastSelectType.SerialNo, "S0001");
            // With the third argument true and the default robot named, the address comes back
            // without a launch being sent.
            Assert.Equal("198.51.100.2", Show(sel, () => sel.ShowSelector(null, Cmd, true, "S0001"), form => { }));
            // After this call CheckAuth gives 1, and the counts checked below show that no request
            // reached the robot for it.
            Assert.Equal(1, sel.CheckAuth(AnyEP, "198.51.100.2", "S0001"));
            Selector other = new Selector();
            // An empty launcher command still returns S0002's address but sends no launch.
            Assert.Equal("198.51.100.3", Show(other, () => other.ShowSelector(null, "", false, "S0002"), form => { }));
            Assert.Equal(new[] { heard1, heard2 }, new[] { Requests("S0001"), Requests("S0002") });
        }

        [Fact]
        public void CheckAuthThenRequestAuthWithTheRobotsCode()
        {
            // 0 here means the robot is not yet authenticated, and S0001's code "1234" is then
            // accepted.
            Assert.Equal(0, sel.CheckAuth(AnyEP, "198.51.100.2", "S0001"));
            Assert.Equal(0, sel.RequestAuth(AnyEP, "198.51.100.2", "S0001", "1234"));
        }

        [Fact]
        public void AuthReturnCodesFollowTheRobotsAnswer()
        {
            const string ip = "198.51.100.3";
            // A wrong code gives 2 and the right one gives 0. Afterwards CheckAuth gives 2 for the
            // authenticated state. After CancelAuth it gives 3 and leaves the busy notice on the
            // status label.
            Assert.Equal(2, sel.RequestAuth(AnyEP, ip, "S0002", "0000"));
            Assert.Equal(0, sel.RequestAuth(AnyEP, ip, "S0002", "5678"));
            Assert.Equal(2, sel.CheckAuth(AnyEP, ip, "S0002"));
            Assert.Equal(0, sel.CancelAuth(AnyEP, ip, "S0002"));
            Assert.Equal(3, sel.CheckAuth(AnyEP, ip, "S0002"));
            Assert.Equal(sel.notice_busy_01, FormOf(sel).Controls["label1"].Text);
            // An address that does not answer gives -1.
            Assert.Equal(-1, sel.CancelAuth(AnyEP, "198.51.100.99", "S0099"));
        }

        [Theory]
        [InlineData("S0003", "notice_busy_01")]
        [InlineData("S0004", "notice_olds_01")]
        [InlineData("S0005", "notice_olds_01")]
        [InlineData("S0006", null)]
        public void EachLaunchAnswerShowsItsNotice(string serial, string notice)
        {
            // The notice is named in InlineData and read by reflection; null means no notice is
            // expected.
            string expected = notice == null ? null : (string)typeof(Selector).GetField(notice).GetValue(sel);
            string ip = Show(sel, () => sel.ShowSelector(null, Cmd, false, serial), form =>
            {
                if (expected != null)
                {
                    CloseWhen(form, expected);
                }
            });
            // A robot that never answers is taken as launched.
            Assert.Equal(expected == null ? "198.51.100.7" : "", ip);
        }

        [Fact]
        public void AnotherProgramOnTheReplyPortStopsTheSearchAndTheReadyWait()
        {
            int searches = Count("S0001", "REQ HOSTNAME");
            ProcessStartInfo hold = new ProcessStartInfo("python3",
                "-c \"import socket, time; s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM); s.bind(('0.0.0.0', 50071)); print('bound', flush=True); time.sleep(60)\"");
            hold.UseShellExecute = false;
            hold.RedirectStandardOutput = true;
            using (Process holder = Process.Start(hold))
            {
                try
                {
                    // Waiting for "bound" ensures the port is already held when the dialog opens.
                    Assert.Equal("bound", holder.StandardOutput.ReadLine());
                    Assert.Equal("", Show(sel, () => sel.ShowSelector(null, Cmd), form => CloseWhen(form, sel.notice_addr_use_01)));
                    // The ready wait of a launch on a typed address cannot take the port either.
                    Selector waiting = new Selector();
                    // The ready wait is started directly, without a dialog.
                    waiting.AppWakeupReady(AnyEP, "198.51.100.2");
                    Until(() => FormOf(waiting).Controls["label1"].Text == waiting.notice_tout_01);
                }
                finally
                {
                    // Killing the holder in finally frees the port even when an assertion fails.
                    holder.Kill();
                }
            }
            // An unchanged count means no search message left the selector while the port was
            // taken.
            Assert.Equal(searches, Count("S0001", "REQ HOSTNAME"));
        }

        [Fact]
        public void KeepAliveRunsUntilTheEndFlag()
        {
            // Ends the keep-alive threads of earlier tests.
            SelectorForm.m_bEndFlag = true;
            // The flag is static, so keep-alive threads from earlier selectors are given time to
            // see it before it is cleared.
            Thread.Sleep(1500);
            SelectorForm.m_bEndFlag = false;
            try
            {
                int alive = Count("S0001", "REQ ALIVE");
                Assert.Equal("198.51.100.2", Show(sel, () => sel.ShowSelector(null, Cmd, false, "S0001"), form => { }));
                // The first keep-alive message may take up to 15 seconds to arrive.
                Until(() => Count("S0001", "REQ ALIVE") > alive, 15000);
                SelectorForm.m_bEndFlag = true;
                // The count is taken a moment after the flag is set, so a message already in
                // flight is not counted later.
                Thread.Sleep(300);
                alive = Count("S0001", "REQ ALIVE");
                Thread.Sleep(11000);
                // No keep-alive message may arrive in the 11 seconds after that.
                Assert.Equal(alive, Count("S0001", "REQ ALIVE"));
            }
            finally
            {
                // The flag is cleared again so later tests are not affected.
                SelectorForm.m_bEndFlag = false;
            }
        }

        [Fact]
        public void InfoIconOpensTheVersionForm()
        {
            string[] info = null;
            Show(sel, () => sel.ShowSelector(null, Cmd), form =>
            {
                OpenAddressEntry(form);
                Click(form, "btnNotConn");
                Control icon = form.Controls["picAppInformation"];
                // The icon is waited for after leaving the address entry and returning to the
                // list.
                Until(() => Ui(form, () => icon.Visible));
                // OnClick is protected, so it is called by reflection on the UI thread.
                // BeginInvoke returns at once, so the driver is not held while the version form is
                // open.
                form.BeginInvoke((Action)(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                                                               .Invoke(icon, new object[] { EventArgs.Empty })));
                AppInformationForm shown = null;
                Until(() => (shown = Ui(form, () => Application.OpenForms.OfType<AppInformationForm>().FirstOrDefault(f => f.Visible))) != null);
                info = Ui(shown, () => Texts(shown));
                Ui(shown, () => ((Button)shown.Controls["btnClose"]).PerformClick());
                Until(() => shown.IsDisposed);
                Click(form, "btnCancel");
            });
            // "PALRO Selector" is expected to come from the assembly title attribute read by the
            // version form.
            Assert.Contains("PALRO Selector", info);
            Assert.Contains(info, t => t.Contains(typeof(Selector).Assembly.GetName().Version.ToString()));
        }

        // ---- helpers ----

        private static readonly string LogDir = Environment.GetEnvironmentVariable("PALRO_LOG_DIR") ?? "/tmp/palro-robots";

        /// <summary>The messages the robot has logged.</summary>
        private static string[] Received(string serial)
        {
            return File.ReadAllLines(Path.Combine(LogDir, serial + ".log")).Where(l => l.StartsWith("RECV ")).ToArray();
        }

        /// <summary>How many messages the robot has logged that end with the text.</summary>
        private static int Count(string serial, string text)
        {
            return Received(serial).Count(l => l.EndsWith(" " + text));
        }

        /// <summary>How many messages other than the search and keep-alive the robot has logged.</summary>
        private static int Requests(string serial)
        {
            return Received(serial).Count(l => !l.EndsWith(" REQ HOSTNAME") && !l.EndsWith(" REQ ALIVE"));
        }

        private static SelectorForm FormOf(Selector selector)
        {
            // The dialog sits in the private field mainForm, so tests reach it by reflection.
            return (SelectorForm)typeof(Selector).GetField("mainForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(selector);
        }

        /// <summary>
        /// Runs ShowSelector on this thread while drive works the dialog from another, as a user would.
        /// </summary>
        private static string Show(Selector selector, Func<string> show, Action<SelectorForm> drive)
        {
            SelectorForm form = FormOf(selector);
            Exception error = null;
            Thread driver = new Thread(() =>
            {
                try
                {
                    // The driver starts only once the dialog's handle exists and it is visible,
                    // because Invoke needs the handle.
                    Until(() => form.IsHandleCreated && Ui(form, () => form.Visible));
                    drive(form);
                }
                catch (Exception e)
                {
                    error = e;
                    // On failure the dialog is closed so that show() returns and the error can be
                    // rethrown.
                    if (form.IsHandleCreated)
                    {
                        form.FormClose();
                    }
                }
            });
            driver.IsBackground = true;
            driver.Start();
            // This blocks the test thread for as long as the dialog is open.
            string ret = show();
            // After 30 seconds the test goes on without the driver; a failure is still reported if
            // one was recorded.
            driver.Join(30000);
            if (error != null)
            {
                throw new Exception("driving the dialog failed", error);
            }
            return ret;
        }

        /// <summary>
        /// Checks the condition every 100 ms and throws TimeoutException once the limit, 30 s by
        /// default, has passed.
        /// </summary>
        private static void Until(Func<bool> condition, int timeoutMs = 30000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    throw new TimeoutException("condition not met in " + timeoutMs + " ms");
                }
                Thread.Sleep(100);
            }
        }

        private static T Ui<T>(Control control, Func<T> work)
        {
            // Invoke runs the work on the control's UI thread and waits for its result.
            return (T)control.Invoke(work);
        }

        private static void Ui(Control control, Action work)
        {
            control.Invoke(work);
        }

        private static Button Button(Form form, string name)
        {
            return (Button)form.Controls[name];
        }

        private static void Click(Form form, string name)
        {
            Ui(form, () => Button(form, name).PerformClick());
        }

        private static ListViewItem[] Items(Form form)
        {
            return ((ListView)form.Controls["lvSelectTarget"]).Items.Cast<ListViewItem>().ToArray();
        }

        private static ListViewItem Item(Form form, string serial)
        {
            // First throws when no row has that serial.
            return Items(form).First(i => i.SubItems[3].Text == serial);
        }

        /// <summary>The texts a form shows: its controls' and its own string fields (a message box may draw its text).</summary>
        private static string[] Texts(Form form)
        {
            // String fields are included because a message box may keep its text in a field rather
            // than in a control.
            return form.Controls.Cast<Control>().Select(c => c.Text)
                .Concat(form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                            .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(form)))
                .Where(t => t != null).ToArray();
        }

        private static void UntilSearched(SelectorForm form)
        {
            Until(() => Ui(form, () => Button(form, "btnSearch").Enabled));
        }

        private static void OpenAddressEntry(SelectorForm form)
        {
            UntilSearched(form);
            // The row with an empty serial is "その他..."; choosing it and OK opens the address
            // entry.
            Ui(form, () => Item(form, "").Selected = true);
            Click(form, "btnOK");
            Until(() => Ui(form, () => form.Controls["textBox"].Visible));
        }

        /// <summary>Waits for the failure notice and its close button, then closes the dialog.</summary>
        private static void CloseWhen(SelectorForm form, string notice)
        {
            // The notice and an enabled, visible Cancel button are both waited for, so the click
            // is not lost.
            Until(() => Ui(form, () => form.Controls["label1"].Text == notice && Button(form, "btnCancel").Visible
                                        && Button(form, "btnCancel").Enabled));
            Click(form, "btnCancel");
        }
    }
}
