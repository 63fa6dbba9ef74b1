/*
 * Runs a Windows Forms dialog that lists discovered devices, lets the user pick one or type an IP
 * address by hand, asks the owning PalroSelector instance to launch the application on it, and
 * then watches the link with a background keep-alive thread. Search threads fill the list through
 * AddPalroList, AddPalro and CheckPalroList, and most public setters move themselves onto the UI
 * thread with Invoke, so worker threads can drive the form. A list click, double-click or OK goes
 * through OnListClick to LaunchPalroApplication. The manual path goes btnConn_Click, IsPing,
 * DirectConnect and LaunchPalro. Both paths call mainClass.LaunchPalroApplication and branch on
 * its return code. selectedPalro, selectedEP and selectInfo are filled at launch time, read back
 * through the getters, and selectedPalro is also the host that callback_KeepAilve connects to.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace PalroSelector
{
    /// <summary>
    /// PALRO選択画面
    /// </summary>
    public class SelectorForm : Form
    {
        // メインクラス参照
        private PalroSelector mainClass;
        // 選択されたPALRO
        private string selectedPalro;
        // PALRO情報取得用
        private IPEndPoint selectedEP;
        // ソフト起動開始判定
        private bool launchApp;
        // 再検索用選択PALRO名称記憶
        private string lastSelectPalro;
        // 再検索用選択PALROタイプ
        private LastSelectType lastSelectType;
        // 選択中PALRO情報記憶
        private PalroEntry selectInfo;
        // 再検索用前回アイコン記憶
        private Bitmap lastIcon;
        // 再検索用前回フォント
        private Font preFont;
        // 接続確認用スレッド
        private Thread thrdKeepAlive;

        // 形状保存用
        private int selectorHeight;

        // KeepAlive用
        public static int PORT_TCP_KEEPALIVE = 50089;
        public static int PORT_TCP_LAUNCH_WS = 50075;

        /// <summary>
        /// Keep-alive client and its stream, created and closed by callback_KeepAilve on its own
        /// thread; both are null before the first connection and after cleanup.
        /// </summary>
        public TcpClient tcpclilv;
        public NetworkStream netStrmlv;
        /// <summary>
        /// Static and volatile so that a write from another thread is seen by the running
        /// keep-alive loop, which checks it every 100 ms; being static, it is shared by every
        /// SelectorForm instance.
        /// </summary>
        public volatile static bool m_bEndFlag = false;

        //TCP接続リトライ回数
        public int TCP_CON_RETRY_MAX = 5;
        // Trace Source for logging
        private static TraceSource tracelog = new TraceSource("PalroSelectorFW");
        
        /// <summary>
        /// Set on the first key release in the manual IP box and reset when VisibleStatus(true)
        /// returns to the list view.
        /// </summary>
        private bool bISTextClick;
        /// <summary>
        /// Serial numbers already added by AddPalroList, used to drop duplicates across repeated
        /// search results; OnSearchBtnClick clears it together with the list so that rediscovered
        /// devices are shown again.
        /// </summary>
        private List<string> palroSerialNos = new List<string>();

        /// <summary>
        /// Each delegate matches the signature of the method that rebuilds it, so Invoke can
        /// re-enter that same method on the UI thread with the same arguments.
        /// </summary>
        private delegate void AddPalroListDelegate(ArrayList palroList);
        private delegate void EnableCancelDelegate();
        private delegate void EnableOKDelegate();
        private delegate void EnableReSearchDelegate();
        private delegate void FormCloseDelegate();
        private delegate void RetrySelectorDelegate();
        public delegate int SearchForListViewDelegate(string serialNum, ref int index);
        private delegate void SetDescriptionDelegate(string description, string errmsg, string errmsg2 = "", Bitmap icon = null);
        private delegate void SetErrorStatusDelegate();
        private delegate void SetFromStyleDirectLaunchDelegate();
        private delegate void SetFromStyleDirectLaunchEndFailureDelegate();
        private delegate void SetIconDelegate(int iconType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelectorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// メインクラスの指定
        /// </summary>
        /// <param name="parent">メインクラスのインスタンス参照</param>
        public void SetParent(PalroSelector parent)
        {
            mainClass = parent;
        }

        /// <summary>
        /// アイコンの設定
        /// </summary>
        /// <param name="iconType">アイコンの種類</param>
        public void SetIcon(int iconType)
        {
            // Called from worker threads as well as the UI thread; the call re-enters itself
            // through Invoke so the PictureBox is only touched by the thread that owns it.
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new SetIconDelegate(SetIcon), iconType);
            }
            else
            {
                // Values 0, 1 and 2 pick fixed resource images, 3 restores the bitmap stored by
                // SetLastIcon (null if it was never called), and any other value leaves the
                // current image as it is.
                switch (iconType)
                {
                    case 0:
                        pictureBox1.Image = Properties.Resources.palroledgr;
                        break;
                    case 1:
                        pictureBox1.Image =  Properties.Resources.palroleds;
                        break;
                    case 2:
                        pictureBox1.Image = Properties.Resources.palroled;
                        break;
                    case 3:
                        pictureBox1.Image = lastIcon;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// リストの表示アイコン設定
        /// </summary>
        /// <param name="listIcon">変更アイコン</param>
        public void SetListIcon(Bitmap listIcon)
        {
            // A fresh single-image list, so every item added with ImageIndex 0 shows this bitmap
            // scaled to 32x32 at 24-bit depth.
            ImageList tmpList = new ImageList();

            tmpList.ImageSize = new Size(32, 32);
            tmpList.ColorDepth = ColorDepth.Depth24Bit;
            tmpList.Images.Add(listIcon);

            // The height saved below is what VisibleStatus(true) restores; with MaximumSize
            // 463x420 set in InitializeComponent it becomes 420, so this must run before the user
            // can leave manual IP mode.
            lvSelectTarget.SmallImageList = tmpList;

            // 形状保存
            selectorHeight = MaximumSize.Height;
        }

        /// <summary>
        /// 表示文字列設定
        /// </summary>
        /// <param name="description">画面説明文</param>
        /// <param name="errmsg">エラーメッセージ</param>
        /// <param name="errmsg2">エラーメッセージ追加分(あれば)</param>
        /// <param name="icon">アイコン変更の有無</param>
        public void SetDescription(string description, string errmsg, string errmsg2 = "", Bitmap icon = null)
        {
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new SetDescriptionDelegate(SetDescription), description, errmsg, errmsg2, icon);
            }
            else
            {
                // The three labels are always overwritten together, so passing "" clears a line
                // left over from an earlier message.
                label1.Text = description;
                label2.Text = errmsg;
                label3.Text = errmsg2;
                // Only the null check matters here: any non-null bitmap switches the picture to
                // the palroleds resource, and the bitmap passed in is not itself displayed.
                if (icon != null)
                {
                    pictureBox1.Image = Properties.Resources.palroleds;
                }
            }
        }

        /// <summary>
        /// 直接起動用の画面変更
        /// </summary>
        public void SetFromStyleDirectLaunch()
        {
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new SetFromStyleDirectLaunchDelegate(SetFromStyleDirectLaunch));
            }
            else
            {
                // Compact layout for a launch without the list: the buttons are hidden and the
                // window shrinks to 443x126, so only the picture and the three labels stay in
                // view.
                btnCancel.Visible = false;
                // Moving Cancel to the Search button's position keeps it inside the small window
                // when SetFromStyleDirectLaunchEndFailure makes it visible again.
                btnCancel.Location = new Point(354, 71);
                btnOK.Visible = false;
                btnSearch.Visible = false;
                Size = new Size(443, 126);
            }
        }

        /// <summary>
        /// 直接起動用の画面変更（失敗版）
        /// </summary>
        public void SetFromStyleDirectLaunchEndFailure()
        {
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new SetFromStyleDirectLaunchEndFailureDelegate(SetFromStyleDirectLaunchEndFailure));
            }
            else
            {
                // Already on the UI thread here, so SetErrorStatus runs directly; it disables
                // Search, which the next line turns back on, leaving Search and Cancel as the only
                // ways forward.
                SetErrorStatus();
                btnSearch.Enabled = true;
                btnCancel.Visible = true;
                this.CancelButton = btnCancel;
            }
        }

        /// <summary>
        /// PALRO検索終了時判定
        /// </summary>
        public void CheckPalroList()
        {
            // The address-in-use case is checked first and returns, so its message takes priority
            // over the timeout message even when the list is also empty.
            if (mainClass.m_bAddressAlreadyInUse)
            {
                SetDescription(mainClass.notice_addr_use_01, mainClass.notice_addr_use_02, mainClass.notice_addr_use_03);
                SetFromStyleDirectLaunchEndFailure();
                return;
            }

            // An empty list at the end of the search means the timeout ran out with nothing found.
            if (lvSelectTarget.Items.Count == 0)
            {
                // タイムアウト時でPALROが見つからなかった時
                SetDescription(mainClass.notice_tout_01, mainClass.notice_tout_02, mainClass.notice_tout_03);
                SetFromStyleDirectLaunchEndFailure();
            }
        }

        /// <summary>
        /// ソフト選択画面にPALROの追加
        /// </summary>
        /// <param name="useIP">ソフト起動時に使用するIP</param>
        /// <param name="palroName">PALROの名前</param>
        /// <param name="hostName">PALROのホスト名</param>
        /// <param name="ipAddr">PALROのIPアドレス</param>
        /// <param name="serialNum">PALROの製造番号</param>
        public void AddPalro(IPEndPoint useIP, string palroName, string hostName, string ipAddr, string serialNum)
        {
            // Unlike AddPalroList this neither checks for duplicate serial numbers nor marshals to
            // the UI thread, so it has to be called on the thread that owns the form.
            SelectorListViewItem lvItem = new SelectorListViewItem();
            lvItem.ImageIndex = 0;
            lvItem.Text = palroName;
            // Subitem order is name (Text, index 0), host name 1, IP 2, serial 3;
            // LaunchPalroApplication and SearchForListView read the columns by these indexes.
            lvItem.SubItems.Add(hostName);
            lvItem.SubItems.Add(ipAddr);
            lvItem.SubItems.Add(serialNum);
            lvItem.hostIP = useIP;

            lvSelectTarget.Items.Add(lvItem);

            SetDescription(mainClass.notice_find_01, mainClass.notice_find_02, mainClass.notice_find_03);
        }

        /// <summary>
        /// 指定したシリアルNoと一致するアイテムを探す
        /// </summary>
        /// <param name="serialNum">探したいPALROのシリアルNo</param>
        /// <param name="index">一致した時の入れ物（見つからなかった時は初期値の-1）</param>
        /// <returns>見つかったリストのインデックス、見つからなかった場合は-1</returns>
        public int SearchForListView(string serialNum, ref int index)
        {
            int ret = -1;

            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                ret = (int)Invoke(new SearchForListViewDelegate(SearchForListView), serialNum, index);
            }
            else
            {
                // The serial number in subitem 3 is the match key; the first hit is selected and
                // launched straight away, and later duplicates are never looked at.
                foreach (ListViewItem lvt in lvSelectTarget.Items)
                {
                    if (lvt.SubItems[3].Text == serialNum)
                    {
                        index = lvt.Index;
                        // The selection has to be set before LaunchPalroApplication, which reads
                        // SelectedItems[0] and throws if nothing is selected.
                        lvSelectTarget.Items[lvt.Index].Selected = true;
                        LaunchPalroApplication();
                        ret = index;
                        break;
                    }
                }
            }

            // The returned value is the list index of the match, or -1 when no item has that
            // serial number.
            return ret;
        }

        /// <summary>
        /// PALRO選択画面クローズ
        /// </summary>
        public void FormClose()
        {
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new FormCloseDelegate(FormClose));
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// 再検索ボタン使用判定の設定
        /// </summary>
        public void EnableReSearchBtn()
        {
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new EnableReSearchDelegate(EnableReSearchBtn));
            }
            else
            {
                btnSearch.Enabled = true;
            }
        }

        /// <summary>
        /// 取消ボタン使用判定の設定
        /// </summary>
        public void EnableCancelBtn()
        {
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new EnableCancelDelegate(EnableCancelBtn));
            }
            else
            {
                btnCancel.Enabled = true;
                this.CancelButton = btnCancel;
            }
        }

        /// <summary>
        /// OKボタン使用判定の設定
        /// </summary>
        public void EnableOKBtn()
        {
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new EnableOKDelegate(EnableOKBtn));
            }
            else
            {
                btnOK.Enabled = true;
            }
        }

        /// <summary>
        /// 画面表示状態の設定
        /// </summary>
        /// <param name="status">表示状態</param>
        public void VisibleStatus(bool status)
        {
            // One flag toggles the list view as a whole; the manual-entry controls below are
            // always set to the opposite state.
            pictureBox1.Visible = status; // アイコン
            label1.Visible = status; // 説明テキスト
            label2.Visible = status; // エラーテキスト
            label3.Visible = status; // エラーテキスト（追加分）
            lvSelectTarget.Visible = status; // PALRO選択リスト

            // リスト有効時のみボタン押下可能とする
            btnSearch.Visible = status; // 再検索ボタン
            btnOK.Visible = status; // OKボタン
            btnCancel.Visible = status; // 取消ボタン

            picAppInformation.Visible = status; // PALRO選択ソフトウェアアイコン

            // false switches to manual IP entry: the window drops to 260 pixels high and the IP
            // box gets focus; true switches back to the list at the height saved by SetListIcon.
            if (!status)
            {
                // その他を押した場合リストを非表示して手動入力の欄を表示

                this.Height = 260;
                label4.Visible = true;
                label5.Visible = true;
                label6.Visible = true;
                textBox.Visible = true;
                btnConn.Visible = true;
                btnNotConn.Visible = true;
                textBox.Focus();

                //常に最前面表示をオフ
                TopMost = false;
            }
            else
            {
                // 手動入力欄から戻る場合
                this.Height = selectorHeight;
                label4.Visible = false;
                label5.Visible = false;
                label6.Visible = false;
                textBox.Visible = false;
                btnConn.Visible = false;
                btnNotConn.Visible = false;
                bISTextClick = false;

                //常に最前面表示をオン
                TopMost = true;
            }
        }

        /// <summary>
        /// PALRO一覧の設定
        /// </summary>
        /// <param name="palroList">検索結果のPALROリスト</param>
        public void AddPalroList(ArrayList palroList)
        {
            // Checked before any marshaling, so results that arrive after a launch has begun are
            // dropped without touching the list.
            if (launchApp) { return; }

            if (InvokeRequired)
            {
                Invoke(new AddPalroListDelegate(AddPalroList), palroList);
            }
            else
            {
                // Every element of palroList must be a PalroEntry, because the foreach casts each
                // one and an element of another type throws InvalidCastException.
                foreach (PalroEntry tmpEntry in palroList)
                {
                    SelectorListViewItem tmpLVItem = new SelectorListViewItem();
                    tmpLVItem.ImageIndex = 0;
                    tmpLVItem.Text = tmpEntry.strPalroName;
                    tmpLVItem.SubItems.Add(tmpEntry.strHostname);
                    tmpLVItem.SubItems.Add(tmpEntry.strIP);
                    tmpLVItem.SubItems.Add(tmpEntry.strSerialNo);
                    tmpLVItem.hostIP = tmpEntry.selectedEP;

                    // PALRO重複チェック
                    if (!palroSerialNos.Contains(tmpEntry.strSerialNo))
                    {
                        // 前回ソフト選択時のPALROだったか
                        if (lastSelectPalro == tmpLVItem.SubItems[(int)lastSelectType].Text)
                        {
                            // Only a remembered device that has an IP address is moved to the top
                            // and preselected with OK enabled; one without an address is appended
                            // like any other.
                            if (tmpEntry.strIP != "")
                            {
                                // IPが割り当てられていればトップに追加して選択を強制
                                lvSelectTarget.Items.Insert(0, tmpLVItem);
                                lvSelectTarget.Items[0].Selected = true;
                                btnOK.Enabled = true;
                            }
                            else
                            {
                                // IPが割り当てられていなければ通常通り追加するだけ
                                lvSelectTarget.Items.Add(tmpLVItem);
                            }
                        }
                        else
                        {
                            lvSelectTarget.Items.Add(tmpLVItem);
                        }
                        // Recorded only after the row is really added, so the set always matches
                        // the serial numbers shown in the list.
                        palroSerialNos.Add(tmpEntry.strSerialNo);
                    }
                }

                // 一覧が存在し検索完了直前でなければ
                if (lvSelectTarget.Items.Count > 0 && !mainClass.bIsPreset)
                {
                    SetDescription(mainClass.notice_find_01, mainClass.notice_find_02, mainClass.notice_find_03);
                    pictureBox1.Image = Properties.Resources.palroleds;
                }
            }
        }

        /// <summary>
        /// 指定したPALROの起動
        /// </summary>
        /// <param name="strIP">PALRROのIP</param>
        public void LaunchPalro(string strIP)
        {
            // Manual-entry launch path: the typed address replaces the stored IP, while name, host
            // name and serial number keep whatever selectInfo held from the last list selection.
            selectedPalro = strIP;
            selectInfo.strIP = strIP;
            selectedEP = new IPEndPoint(IPAddress.Any, mainClass.palroPort);
            // Return codes: 0 and 2 start the keep-alive thread and report readiness through
            // AppWakeupReady, 1 closes the dialog, and any other value puts the form into its
            // error state.
            int ret = mainClass.LaunchPalroApplication(selectedEP, strIP, selectInfo.strSerialNo);
            if (ret == 0)
            {
                // Set before the thread starts, so AddPalroList ignores any later search results
                // once a launch is under way.
                launchApp = true;
                (thrdKeepAlive = new Thread(callback_KeepAilve) { IsBackground = true }).Start();
                // OK
                pictureBox1.Image = Properties.Resources.palroled;
                mainClass.AppWakeupReady(selectedEP, strIP);
            }
            else if (ret == 1)
            {
                Close();
            }
            else if (ret == 2)
            {
                launchApp = true;
                (thrdKeepAlive = new Thread(callback_KeepAilve) { IsBackground = true }).Start();
                pictureBox1.Image = Properties.Resources.palroled;
                mainClass.AppWakeupReady(selectedEP, strIP);

            }
            else
            {
                SetErrorStatus(); // Error
            }
        }

        /// <summary>
        /// 再検索ボタン様に記憶しておく前回起動PALROを記憶
        /// </summary>
        /// <param name="palroName"></param>
        public void SetDefaultPalro(LastSelectType type, string palroName)
        {
            // The value is compared against the subitem that lastSelectType points to, so the two
            // must describe the same column.
            lastSelectPalro = palroName;
            lastSelectType = type;
        }

        /// <summary>
        /// 再検索ボタン用に前回アイコンを記憶
        /// </summary>
        /// <param name="lastBitmap"></param>
        public void SetLastIcon(Bitmap lastBitmap)
        {
            // Kept so that SetIcon(3) can later restore this image after other icons have replaced
            // it.
            pictureBox1.Image = lastBitmap;
            lastIcon = lastBitmap;
        }

        /// <summary>
        /// 選択したPALROの名称を返す
        /// </summary>
        /// <returns>選択したPALROの名称</returns>
        public string GetSelectedPalro()
        {
            return selectedPalro;
        }

        /// <summary>
        /// ソフト起動ポートを返す
        /// </summary>
        /// <returns>ソフト起動ポート</returns>
        public IPEndPoint GetEndPoint()
        {
            return selectedEP;
        }

        /// <summary>
        /// 対象のPALROの情報返す
        /// </summary>
        /// <returns>対象のPALROの情報</returns>
        public PalroEntry GetPalroInfo()
        {
            return selectInfo;
        }

        /// <summary>
        /// PALROに対してソフトを起動
        /// </summary>
        private void LaunchPalroApplication()
        {
            // Needs a selected item; SelectedItems[0] throws when the selection is empty, so every
            // caller selects a row first.
            SelectorListViewItem lvItem = (SelectorListViewItem)lvSelectTarget.SelectedItems[0];

            selectInfo.strPalroName = lvSelectTarget.SelectedItems[0].SubItems[0].Text;
            selectInfo.strHostname = lvSelectTarget.SelectedItems[0].SubItems[1].Text;
            // The IP column is zero width in the designer layout, yet its subitem still holds the
            // address used for launch and keep-alive.
            selectedPalro = lvSelectTarget.SelectedItems[0].SubItems[2].Text;
            selectInfo.strIP = selectedPalro;
            selectedEP = lvItem.hostIP;
            selectInfo.selectedEP = selectedEP;
            selectInfo.strSerialNo = lvSelectTarget.SelectedItems[0].SubItems[3].Text;

            // The main class gets the filled-in entry before the launch call below, including for
            // the "その他..." entry, where the launch waits for a typed address.
            mainClass.palroFastInfo = GetPalroInfo();


            // [その他]の場合はPALROのIP入力
            if (selectInfo.strPalroName == "その他...")
            {
                label4.Text = "IPアドレス";
                label5.Text = "接続するPALROのIPアドレスがわからないときは、PALROに\n「ネットワークを教えて。」と話しかけてください。\nPALROが、現在のIPアドレスを話します。";
                label6.Text = "接続するPALROのIPアドレスを入力してください";
                textBox.Text = "192.168.1.1";
                this.CancelButton = btnCancel;
                // リストの表示を消す
                VisibleStatus(false);
            }
            else
            {
                // Same return-code contract as LaunchPalro; on this path code 2 starts the
                // keep-alive thread and changes the icon but does not call AppWakeupReady.
                int ret = mainClass.LaunchPalroApplication(selectedEP, selectedPalro, selectInfo.strSerialNo);
                if (ret == 0)
                {
                    launchApp = true;
                    (thrdKeepAlive = new Thread(callback_KeepAilve) { IsBackground = true }).Start();
                    // OK
                    pictureBox1.Image = Properties.Resources.palroled;
                    mainClass.AppWakeupReady(selectedEP, selectedPalro);
                }
                else if (ret == 1)
                {
                    Close();
                }
                else if (ret == 2)
                {
                    launchApp = true;
                    (thrdKeepAlive = new Thread(callback_KeepAilve) { IsBackground = true }).Start();
                    // OK ただしソフトアプリ配布の際に送られてくる
                    pictureBox1.Image = Properties.Resources.palroled;
                }
                else
                {
                    SetErrorStatus(); // Error
                }
            }
        }

        /// <summary>
        /// エラー時の設定
        /// </summary>
        public void SetErrorStatus()
        {
            // The error state leaves only Cancel usable, and it clears selectedPalro and
            // selectedEP, so GetSelectedPalro and GetEndPoint then return "" and null.
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new SetErrorStatusDelegate(SetErrorStatus));
            }
            else
            {
                pictureBox1.Image = Properties.Resources.palroledgr;
                lvSelectTarget.Enabled = false;
                btnCancel.Enabled = true;
                this.CancelButton = btnCancel;
                btnOK.Enabled = false;
                btnSearch.Enabled = false;
                selectedPalro = "";
                selectedEP = null;
            }
        }

        /// <summary>
        /// 他のPALROを選びなおすために調整
        /// </summary>
        public void RetrySelector()
        {
            if (InvokeRequired)
            {
                // 設定ダイアログ表示スレッドからUIスレッドへの復帰
                Invoke(new RetrySelectorDelegate(RetrySelector));
            }
            else
            {

                // Cancel, OK, Search and the list are unlocked again so that another device can be
                // picked.
                SetFromStyleDirectLaunchEndFailure();
                EnableOKBtn();
                lvSelectTarget.Enabled = true;

                // Puts back the font that OnListClick saved before it made the row bold; a row
                // must still be selected, or SelectedItems[0] throws.
                lvSelectTarget.SelectedItems[0].Font = preFont;
            }
        }

        /// <summary>
        /// PALROリストクリック時
        /// </summary>
        private void OnListClick(object sender, EventArgs e)
        {
            // Shared by a single click path, OK (OnOkClick) and a left double-click; with no
            // selection it only shows the prompt in the else branch.
            if (lvSelectTarget.SelectedItems.Count > 0)
            {
                // Saved so that RetrySelector can undo the bold font applied next.
                preFont = lvSelectTarget.SelectedItems[0].Font;
                lvSelectTarget.SelectedItems[0].Font = new Font(lvSelectTarget.SelectedItems[0].Font,
                                                             lvSelectTarget.SelectedItems[0].Font.Style | FontStyle.Bold);
                // 誤操作防止にリストを押せなくする
                lvSelectTarget.Enabled = false;
                btnCancel.Enabled = false;
                this.CancelButton = null;
                btnOK.Enabled = false;
                btnSearch.Enabled = false;
                picAppInformation.Enabled = false;
                TopMost = true;
                // The running search is stopped before the launch, so results that arrive later
                // cannot change the list.
                mainClass.SearchCancel();

                // With several rows the launch uses the current selection; with exactly one row
                // that row is selected explicitly before the launch.
                if (lvSelectTarget.Items.Count > 1 && lvSelectTarget.SelectedItems.Count > 0)
                {
                    // リストが一つ以上ある場合アプリケーション起動
                    LaunchPalroApplication();
                }
                else if (lvSelectTarget.Items.Count == 1)
                {
                    // リストが一個だけの場合は強制的に選択(起動ソフトが他のPALRO実機に送られてしまうトラブル防止)
                    lvSelectTarget.Items[0].Selected = true;
                    LaunchPalroApplication();
                }
            }
            else
            {
                // Reached only when nothing is selected; the lock-down above is skipped, so the
                // user can still choose a row.
                label1.Text = "接続するPALROを選んでください。";
                label2.Text = "";
                label3.Text = "";
            }
        }

        /// <summary>
        /// リストビューのリサイズを禁止
        /// </summary>
        private void OnColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            // Keeping the old width and cancelling the change stops the user from resizing any
            // column, including the zero-width IP column.
            e.NewWidth = lvSelectTarget.Columns[e.ColumnIndex].Width;
            e.Cancel = true;
        }

        /// <summary>
        /// OKボタン押下時
        /// </summary>
        private void OnOkClick(object sender, EventArgs e)
        {
            // OK reuses the list-click logic, so it launches the selected row or shows the
            // selection prompt.
            OnListClick(sender, e);
        }

        /// <summary>
        /// 取消ボタン押下時
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            // The search is stopped before closing, so the search does not keep posting results to
            // a form that is closing.
            mainClass.SearchCancel();
            Close();
        }

        /// <summary>
        /// 再検索ボタン押下
        /// </summary>
        private void OnSearchBtnClick(object sender, EventArgs e)
        {
            btnSearch.Enabled = false;
            btnCancel.Enabled = false;
            this.CancelButton = null;
            btnOK.Enabled = false;
            lvSelectTarget.Enabled = true;

            // The list and the duplicate set are cleared together; clearing only the list would
            // make AddPalroList skip every device found again.
            lvSelectTarget.Items.Clear();
            palroSerialNos.Clear();
            mainClass.SearchCancel();

            SetDescription("PALROを探しています。", "", "");
            pictureBox1.Image = Properties.Resources.palroledgr;

            mainClass.SearchPalro();
        }

        /// <summary>
        /// Win32メッセージ処理
        /// </summary>
        [System.Security.Permissions.SecurityPermission(
        System.Security.Permissions.SecurityAction.LinkDemand,
        Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            // With the control box turned off and this close command ignored, the dialog can only
            // be closed by its own code paths.
            const int SC_CLOSE = 0xF060;
            const int WM_SYSCOMMAND = 0x0112;

            // ウィンドウズメッセージ
            switch (m.Msg)
            {
                case WM_SYSCOMMAND:
                    // The low four bits of the system-command value are masked off before the
                    // comparison, for example 0xF062 & 0xFFF0 gives 0xF060, which is SC_CLOSE.
                    var sc = m.WParam.ToInt64() & 0xFFF0;
                    if (sc == SC_CLOSE)
                    {
                        // 閉じるボタン操作の場合は抜ける
                        return;
                    }
                    break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Only the left button starts a launch; right and middle double-clicks are ignored.
        /// </summary>
        private void lvSelectTarget_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                OnListClick(sender, e);
            }
        }

        /// <summary>
        /// Background keep-alive loop: it connects to selectedPalro, then every 10 seconds sends a
        /// frame and waits for one reply until m_bEndFlag is set or a send fails.
        /// </summary>
        private void callback_KeepAilve()
        {
            // With TCP_CON_RETRY_MAX at 5 the connect is tried up to 6 times with 1 second between
            // tries, because the counter reaches 5 only after the sixth failure.
            int nRetry = 0;

            while (true)
            {
                try
                {
                    tcpclilv = new TcpClient();
                    tcpclilv.ReceiveTimeout = 10000;
                    tcpclilv.SendTimeout = 10000;

                    tcpclilv.NoDelay = true;
                    // selectedPalro must already hold the target address; every launch path sets
                    // it before starting this thread.
                    tcpclilv.Connect(selectedPalro, PORT_TCP_KEEPALIVE);
                    netStrmlv = tcpclilv.GetStream();
                }
                catch (Exception e)
                {
                    tcpclilv?.Close();
                    Console.WriteLine(e.Message);
                    Console.WriteLine("lv start failure.");

                    // timeoutまで一定時間置きに再接続を試みる
                    if (nRetry < TCP_CON_RETRY_MAX)
                    {
                        Thread.Sleep(1000);
                        nRetry++;
                        continue;
                    }

                    // After the last failed attempt the user sees the connection-lost message and
                    // the form falls back to its failure layout with Search and Cancel.
                    SetDescription(mainClass.notice_lost_01, mainClass.notice_lost_02, mainClass.notice_lost_03);
                    SetFromStyleDirectLaunchEndFailure();

                    // The failed client was closed above, so the loop returns without the socket
                    // cleanup at the end of the method.
                    return;
                }
                // Leaves the retry loop once the connection is up; the retry counter is not used
                // again.
                break;
            }

            byte[] fullResponseData;
            byte[] responseData;
            int resSize;

            // 10秒おきに死活チェック
            while (true)
            {
                // 10秒待つと同時に終了フラグをチェックする
                for (int i = 0; i < 100; i++)
                {
                    Application.DoEvents();
                    if (m_bEndFlag)
                    {
                        Console.WriteLine("thrd keepaliveloop break1");
                        break;
                    }
                    Thread.Sleep(100);
                }

                if (m_bEndFlag)
                {
                    Console.WriteLine("thrd keepaliveloop break2");
                    break;
                }
                // lvメッセージ作成
                try
                {
                    string aliveMsg = "REQ ALIVE";
                    byte[] aliveBytes = Encoding.UTF8.GetBytes(aliveMsg);
                    // Frame layout: the first byte is the payload length plus 4, followed by three
                    // zero bytes and then the text; "REQ ALIVE" is 9 UTF-8 bytes, so the header
                    // starts with 13 and the frame is 13 bytes long.
                    byte[] header = { Convert.ToByte(aliveBytes.Length + 4), Convert.ToByte(0), Convert.ToByte(0), Convert.ToByte(0) };
                    byte[] sendData = Enumerable.Empty<byte>().Concat(header).Concat(aliveBytes).ToArray();

                    if (netStrmlv == null)
                    {
                        Console.WriteLine("[TRC]KeepAlive    Write前確認でnetStrmlv == null");
                        return;
                    }

                    // A failed write is the only thing that ends the loop with the connection-lost
                    // message.
                    netStrmlv.Write(sendData, 0, sendData.Length);
                    Console.WriteLine("TR timer");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    SetDescription(mainClass.notice_lost_01, mainClass.notice_lost_02, mainClass.notice_lost_03);
                    SetFromStyleDirectLaunchEndFailure();
                    break;
                }

                // Ansチェック
                fullResponseData = new byte[0];

                netStrmlv.ReadTimeout = 10000;
                responseData = new byte[1024];
                resSize = 0;
                try
                {
                    Array.Clear(responseData, 0, responseData.Length);
                    if (netStrmlv == null)
                    {
                        Console.WriteLine("[TRC]KeepAlive    Read前確認でnetStrmlv == null");
                        return;
                    }

                    // A single Read per round with a 10 second timeout; a timeout or other read
                    // error is only logged and the loop carries on, and a Read that returns 0 adds
                    // nothing.
                    resSize = netStrmlv.Read(responseData, 0, responseData.Length);
                    // 受信したデータを蓄積する
                    int oldSize = fullResponseData.Length;
                    Array.Resize(ref fullResponseData, fullResponseData.Length + resSize);
                    Array.Copy(responseData, 0, fullResponseData, oldSize, resSize);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                System.Console.WriteLine(Encoding.UTF8.GetString(fullResponseData));
            }

            // TCPソケットを閉じる
            if (netStrmlv != null)
            {
                // Cleanup runs only after the end flag is set or a send fails; the early returns
                // above skip it.
                netStrmlv.Close();
                netStrmlv.Dispose();
                netStrmlv = null;
                System.Console.WriteLine("[TRC]KeepAlive    stream終了");
            }
            if (tcpclilv != null)
            {
                tcpclilv.Close();
                tcpclilv = null;
                System.Console.WriteLine("[TRC]KeepAlive    TCP接続終了");
            }
        }


        private void textBox_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 接続ボタンクリック時
        /// </summary>
        private void btnConn_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            //ping実行
            var task = new Task(() =>
            {
                // The ping runs on a pool thread so the window stays responsive for up to about 3
                // seconds of timeouts; the result is handled back on the UI thread through Invoke.
                bool bPingResult = IsPing(textBox.Text);

                Invoke((MethodInvoker)(() =>
                {
                    this.Cursor = Cursors.Default;
                    // 生存確認OK
                    if (bPingResult == true)
                    {
                        DirectConnect();
                    }
                    // ping失敗時
                    else
                    {
                        // Connect is disabled while the modal message box is open and enabled
                        // again once it is dismissed.
                        btnConn.Enabled = false;
                        MessageBox.Show(mainClass.notice_err_ping_01 + mainClass.notice_err_ping_02 + mainClass.notice_err_ping_03, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        btnConn.Enabled = true;
                    }
                }));
            });
            task.Start();
        }

        /// <summary>
        /// IP 疎通確認
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private bool IsPing(string address)
        {
            bool isSuccess = false;
            var ping = new System.Net.NetworkInformation.Ping();

            // Up to three attempts of 1000 ms each, stopping at the first success; other statuses
            // are logged and the next attempt is made.
            for (int i = 0; i < 3; i++)
            {
                // An address that cannot be parsed or resolved makes Send throw rather than return
                // a status; it counts as no answer and is not tried again.
                PingReply result;
                try
                {
                    result = ping.Send(address, 1000);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    break;
                }
                // Stays false unless a Success reply comes back, so an address that cannot be
                // reached, parsed or resolved counts as unreachable.
                if (result.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    isSuccess = true;
                    Console.WriteLine("Reply from {0}: bytes={1} time={2}ms TTL={3}", result.Address, result.Buffer.Length, result.RoundtripTime, result.Options.Ttl);
                    break;
                }
                else
                {
                    Console.WriteLine(result.Status);
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// 指定項目でソフト起動を開始
        /// </summary>
        private void DirectConnect()
        {
            //okボタンと同時押しされないように無効化
            CancelButton = null;

            // When called from btnConn_Click this already runs on the UI thread, and Invoke then
            // simply runs the delegate at once.
            this.Invoke((MethodInvoker)(() =>
            {
                // リストの表示を戻す
                VisibleStatus(true);
                LaunchPalro(textBox.Text);

            }));
        }

        /// <summary>
        /// キャンセルボタン押下時
        /// </summary>
        private void btnNotConn_Click(object sender, EventArgs e)
        {
            // Undoes the lock-down made by OnListClick so that another row can be chosen; the
            // selection made before entering manual mode must still exist.
            lvSelectTarget.Enabled = true;
            btnCancel.Enabled = true;
            this.CancelButton = btnCancel;
            btnOK.Enabled = true;
            btnSearch.Enabled = true;
            picAppInformation.Enabled = true;
            lvSelectTarget.SelectedItems[0].Font = new Font(lvSelectTarget.SelectedItems[0].Font, FontStyle.Regular);
            VisibleStatus(true);
        }

        /// <summary>
        /// IP手動入力でのキー入力時（Enterで接続）
        /// </summary>
        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (bISTextClick == false)
            {
                bISTextClick = true;
            }

            // Enter with a non-empty box acts like a click on Connect, so the same
            // ping-then-launch path runs.
            if ((e.KeyData == Keys.Return) &&
                (textBox.Text != ""))
            {
                btnConn.PerformClick();
                btnConn.Focus();
            }
        }

        /// <summary>
        /// テキストボックスのテキストが変更された時の処理
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            // Connect is enabled only when the box has text, so an empty address never reaches the
            // ping.
            if (0 < textBox.Text.Length)
            {
                btnConn.Enabled = true;
            }
            else
            {
                btnConn.Enabled = false;
            }
        }

        /// <summary>
        /// PALRO選択ソフトのバージョン確認
        /// </summary>
        private void picAppInformation_Click(object sender, EventArgs e)
        {
            // Shown modally and disposed right after it closes.
            AppInformationForm appinfo = new AppInformationForm();
            appinfo.ShowDialog();
            appinfo.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so it stays null and only the
            // base class disposal runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ColumnHeader clmSerialNo;
        private System.Windows.Forms.ColumnHeader clmIP;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ColumnHeader clmHostname;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ColumnHeader clmPalroName;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ListView lvSelectTarget;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox;
        private System.Windows.Forms.Button btnNotConn;
        private System.Windows.Forms.Button btnConn;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.PictureBox picAppInformation;

        /// <summary>
        /// Builds the layout: the four columns are name, host name, IP (zero width) and serial; OK
        /// is the AcceptButton, so Enter triggers it; the control box is off; the manual-entry
        /// controls start hidden; and Search, OK and Cancel start disabled until a search result or
        /// another caller enables them.
        /// </summary>
        private void InitializeComponent()
        {
            this.clmSerialNo = new System.Windows.Forms.ColumnHeader();
            this.clmIP = new System.Windows.Forms.ColumnHeader();
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.clmHostname = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.clmPalroName = new System.Windows.Forms.ColumnHeader();
            this.btnOK = new System.Windows.Forms.Button();
            this.lvSelectTarget = new System.Windows.Forms.ListView();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox = new System.Windows.Forms.TextBox();
            this.btnNotConn = new System.Windows.Forms.Button();
            this.btnConn = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.picAppInformation = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAppInformation)).BeginInit();
            this.SuspendLayout();
            // 
            // clmSerialNo
            // 
            this.clmSerialNo.DisplayIndex = 1;
            this.clmSerialNo.Text = "S/N";
            this.clmSerialNo.Width = 105;
            // 
            // clmIP
            // 
            this.clmIP.DisplayIndex = 3;
            this.clmIP.Text = "IPアドレス";
            this.clmIP.Width = 0;
            // 
            // btnSearch
            // 
            this.btnSearch.Enabled = false;
            this.btnSearch.Location = new System.Drawing.Point(354, 71);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(75, 23);
            this.btnSearch.TabIndex = 17;
            this.btnSearch.Text = "再検索(&S)";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.OnSearchBtnClick);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(354, 340);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Text = "閉じる";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.OnCancelClick);
            // 
            // clmHostname
            // 
            this.clmHostname.DisplayIndex = 2;
            this.clmHostname.Text = "ホスト名";
            this.clmHostname.Width = 140;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(128, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(180, 15);
            this.label1.TabIndex = 12;
            this.label1.Text = "XXXXXXXを準備しています。";
            // 
            // clmPalroName
            // 
            this.clmPalroName.Text = "名前";
            this.clmPalroName.Width = 150;
            // 
            // btnOK
            // 
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(273, 340);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 15;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.OnOkClick);
            // 
            // lvSelectTarget
            // 
            this.lvSelectTarget.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmPalroName,
            this.clmHostname,
            this.clmIP,
            this.clmSerialNo});
            this.lvSelectTarget.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lvSelectTarget.FullRowSelect = true;
            this.lvSelectTarget.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvSelectTarget.HideSelection = false;
            this.lvSelectTarget.Location = new System.Drawing.Point(8, 101);
            this.lvSelectTarget.MultiSelect = false;
            this.lvSelectTarget.Name = "lvSelectTarget";
            this.lvSelectTarget.Size = new System.Drawing.Size(421, 233);
            this.lvSelectTarget.TabIndex = 14;
            this.lvSelectTarget.UseCompatibleStateImageBehavior = false;
            this.lvSelectTarget.View = System.Windows.Forms.View.Details;
            this.lvSelectTarget.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.OnColumnWidthChanging);
            this.lvSelectTarget.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvSelectTarget_MouseDoubleClick);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label2.Location = new System.Drawing.Point(128, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 15);
            this.label2.TabIndex = 13;
            this.label2.Text = "ＸＸＸＸＸＸ";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::PalroSelector.Properties.Resources.palroledgr;
            this.pictureBox1.Location = new System.Drawing.Point(29, 21);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(91, 78);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label3.Location = new System.Drawing.Point(128, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 15);
            this.label3.TabIndex = 13;
            this.label3.Text = "ＸＸＸＸＸＸ";
            // 
            // textBox
            // 
            this.textBox.Location = new System.Drawing.Point(129, 145);
            this.textBox.Name = "textBox";
            this.textBox.Size = new System.Drawing.Size(285, 19);
            this.textBox.TabIndex = 30;
            this.textBox.Visible = false;
            this.textBox.Click += new System.EventHandler(this.textBox_Click);
            this.textBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            this.textBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyUp);
            // 
            // btnNotConn
            // 
            this.btnNotConn.Location = new System.Drawing.Point(280, 187);
            this.btnNotConn.Name = "btnNotConn";
            this.btnNotConn.Size = new System.Drawing.Size(134, 23);
            this.btnNotConn.TabIndex = 29;
            this.btnNotConn.Text = "キャンセル";
            this.btnNotConn.UseVisualStyleBackColor = true;
            this.btnNotConn.Visible = false;
            this.btnNotConn.Click += new System.EventHandler(this.btnNotConn_Click);
            // 
            // btnConn
            // 
            this.btnConn.Location = new System.Drawing.Point(15, 187);
            this.btnConn.Name = "btnConn";
            this.btnConn.Size = new System.Drawing.Size(134, 23);
            this.btnConn.TabIndex = 28;
            this.btnConn.Text = "接続";
            this.btnConn.UseVisualStyleBackColor = true;
            this.btnConn.Visible = false;
            this.btnConn.Click += new System.EventHandler(this.btnConn_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label4.Location = new System.Drawing.Point(12, 147);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(23, 12);
            this.label4.TabIndex = 27;
            this.label4.Text = "xxx";
            this.label4.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label5.Location = new System.Drawing.Point(12, 66);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(28, 15);
            this.label5.TabIndex = 26;
            this.label5.Text = "xxx";
            this.label5.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label6.Location = new System.Drawing.Point(32, 24);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(36, 19);
            this.label6.TabIndex = 25;
            this.label6.Text = "xxx";
            this.label6.Visible = false;
            // 
            // picAppInformation
            // 
            this.picAppInformation.Image = global::PalroSelector.Properties.Resources.AppInfo;
            this.picAppInformation.Location = new System.Drawing.Point(409, 12);
            this.picAppInformation.Name = "picAppInformation";
            this.picAppInformation.Size = new System.Drawing.Size(20, 20);
            this.picAppInformation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picAppInformation.TabIndex = 39;
            this.picAppInformation.TabStop = false;
            this.picAppInformation.Visible = false;
            this.picAppInformation.Click += new System.EventHandler(this.picAppInformation_Click);
            // 
            // SelectorForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(437, 371);
            this.ControlBox = false;
            this.Controls.Add(this.picAppInformation);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.btnNotConn);
            this.Controls.Add(this.btnConn);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lvSelectTarget);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(463, 420);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(442, 250);
            this.Name = "SelectorForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PALRO 一覧";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAppInformation)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
